using System;
using System.ComponentModel;
using System.Numerics.Hashing;
using SizeZero = CoreFx.System.Drawing.Size;
using SizeFZero = CoreFx.System.Drawing.SizeF;

namespace WelreLio.Common.Logging
{
    public class ZNLogger : ILogger
    {
        NLog.Logger _logger;

        public ZNLogger(string name)
        {
            _logger = NLog.LogManager.GetLogger(name);
        }

        public void LogDebug(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            Save(NLog.LogLevel.Debug, lineNumber, zMsg);
        }

        public void LogInfo(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            Save(NLog.LogLevel.Info, lineNumber, zMsg);
        }

        public void LogWarning(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            Save(NLog.LogLevel.Warn, lineNumber, zMsg);
        }

        public void LogError(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            Save(NLog.LogLevel.Error, lineNumber, zMsg);
        }

        public void Debug(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogDebug(ZLogMessage.C(message.Format, message.Args), lineNumber);
        public void Info(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogInfo(ZLogMessage.C(message.Format, message.Args), lineNumber);
        public void Warn(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogWarning(ZLogMessage.C(message.Format, message.Args), lineNumber);
        public void Error(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogError(ZLogMessage.C(message.Format, message.Args), lineNumber);

        private void Save(NLog.LogLevel level, int lineNumber, ZLogMessage zMsg)
        {
            _logger.Log(level, () =>
            {
                if (zMsg.Parameters == null ||  zMsg.Parameters.Length == 0)
                {
                    return Decode("î", "H+ñP\u009C?E¿") + lineNumber.ToString() + Decode("Ä\u0080", "\u0011©àý\u0081É") + zMsg.Format;
                }
                try
                {
                    return Decode("\u000B", "e\u00A0\u009D¬OÅ\u008A") + lineNumber.ToString() + Decode("Ò¶", "\u0099i*b@B-\u0098Ì8è\u00A0s") + string.Format(zMsg.Format, zMsg.Parameters);
                }
                catch
                {
                    return Decode("¦", "") + lineNumber.ToString() + Decode("Ê¾", "°4¥\r") + zMsg.Format + Decode("ÌÙÐ\"hbpkHI]N2h,9(\u0008\u000FR\u0017ïó®÷ù\u0083ÆÞßØ£©ô¿\u0097\u008CÐ\u0083\u0091&lz;GQSRN1%<4A\u000C\u001A\u0004\u0014êì²ÊÔÕÇÛÛí\u008C¾ª²\u0087\u0099ÔÑ)", "\u0084UÔ>²");
                }
            });
        }

        private static string Decode(string text, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }
    }
}

namespace CoreFx.System.Drawing
{
    /// <summary>
    /// Stores an ordered pair of int.
    /// </summary>
    [Serializable]
    public struct PointZero : IEquatable<PointZero>
    {
        /// <summary>
        /// A point whose coordinates are both zero.
        /// </summary>
        public static readonly PointZero Zero;

        private int _x; // Do not rename (binary serialization)
        private int _y; // Do not rename (binary serialization)

        /// <summary>
        /// Initializes a new instance of the <see cref='Point'/> class with the specified coordinates.
        /// </summary>
        public PointZero(int x, int y) { _x = x; _y = y; }

        /// <summary>
        /// Initializes a new instance of the <see cref='Point'/> class from a <see cref='Size'/>.
        /// </summary>
        public PointZero(SizeZero sz) { _x = sz.Width; _y = sz.Height; }

        /// <summary>
        /// Initializes a new instance of the <see cref='Point'/> class using coordinates specified by an integer value.
        /// </summary>
        public PointZero(int dw) { _x = SignedLoWord(dw); _y = SignedHiWord(dw); }

        /// <summary>
        /// Gets a value indicating whether this <see cref='Point'/> is empty.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty => _x == 0 && _y == 0;

        /// <summary>
        /// Gets the x-coordinate of this <see cref="Point"/>.
        /// </summary>
        public int X { get => _x; set => _x = value; }

        /// <summary>
        /// Gets the y-coordinate of this <see cref="Point"/>.
        /// </summary>
        public int Y { get => _y; set => _y = value; }

        /// <summary>
        /// Translates a <see cref='Point'/> to a <see cref='PointF'/>.
        /// </summary>
        public static implicit operator PointFZero(PointZero p) => new PointFZero(p.X, p.Y);

        /// <summary>
        /// Converts the specified <see cref='Point'/> to a <see cref='Size'/>.
        /// </summary>
        public static explicit operator SizeZero(PointZero p) => new SizeZero(p.X, p.Y);

        /// <summary>
        /// Translates a <see cref='Point'/> by a given <see cref='Size'/> .
        /// </summary>
        public static PointZero operator +(PointZero pt, SizeZero sz) => Add(pt, sz);

        /// <summary>
        /// Translates a <see cref='Point'/> by the negative of a given <see cref='Size'/> .
        /// </summary>
        public static PointZero operator -(PointZero pt, SizeZero sz) => Subtract(pt, sz);

        /// <summary>
        /// Compares two <see cref='Point'/> objects. The result specifies whether the values of the <see cref='Point.X'/>
        /// and <see cref='Point.Y'/> properties of the two <see cref='Point'/> objects are equal.
        /// </summary>
        public static bool operator ==(PointZero left, PointZero right) => left.X == right.X && left.Y == right.Y;

        /// <summary>
        /// Compares two <see cref='Point'/> objects. The result specifies whether the values of the <see cref='Point.X'/>
        /// or <see cref='Point.Y'/> properties of the two
        /// <see cref='Point'/> objects are unequal.
        /// </summary>
        public static bool operator !=(PointZero left, PointZero right) => !(left == right);

        /// <summary>
        /// Translates a given <see cref='Point'/> by a <see cref='Size'/> .
        /// </summary>
        public static PointZero Add(PointZero pt, SizeZero sz) => new PointZero(pt.X + sz.Width, pt.Y + sz.Height);

        /// <summary>
        /// Translates a <see cref='Point'/> by the negative of a given <see cref='Size'/> .
        /// </summary>
        public static PointZero Subtract(PointZero pt, SizeZero sz) => new PointZero(pt.X - sz.Width, pt.Y - sz.Height);

        /// <summary>
        /// Converts a <see cref='PointF'/> to a <see cref='Point'/> by performing a ceiling operation on all the coordinates.
        /// </summary>
        public static PointZero Ceiling(PointFZero value) => new PointZero((int)Math.Ceiling(value.X), (int)Math.Ceiling(value.Y));

        /// <summary>
        /// Converts a <see cref='PointF'/> to a <see cref='Point'/> by performing a truncate operation on all the coordinates.
        /// </summary>
        public static PointZero Truncate(PointFZero value) => new PointZero((int)value.X, (int)value.Y);

        /// <summary>
        /// Converts a <see cref='PointF'/> to a <see cref='Point'/> by performing a round operation on all the coordinates.
        /// </summary>
        public static PointZero Round(PointFZero value) => new PointZero((int)Math.Round(value.X), (int)Math.Round(value.Y));

        /// <summary>
        /// Specifies whether this <see cref='Point'/> contains the same coordinates as the specified
        /// <see cref='object'/>.
        /// </summary>
        public override bool Equals(object? obj) => obj is PointZero && Equals((PointZero)obj);

        public bool Equals(PointZero other) => this == other;

        /// <summary>
        /// Returns a hash code for this <see cref='Point'/>.
        /// </summary>
        public override int GetHashCode() => HashHelpers.Combine(X, Y);

        /// <summary>
        /// Translates this <see cref='Point'/> by the specified amount.
        /// </summary>
        public void Offset(int dx, int dy) { X += dx; Y += dy; }

        /// <summary>
        /// Translates this <see cref='Point'/> by the specified amount.
        /// </summary>
        public void Offset(PointZero p) => Offset(p.X, p.Y);

        /// <summary>
        /// Converts this <see cref='Point'/> to a human readable string.
        /// </summary>
        public override string ToString() => Decode("ùÑ\u00AD", "òè³ò\u008A£ýn\u0087MzE$`$") + X.ToString() + Decode("î\u0090í", "cwÜ\u000Bw") + Y.ToString() + Decode("ß", "¤®D\u000B½MÊ§TL¨)");

        private static short SignedHiWord(int n) => (short)((n >> 16) & 0xffff);
        private static short SignedLoWord(int n) => (short)(n & 0xFFFF);

        private static string Decode(string text, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }
    }

    /// <summary>
    /// Stores an ordered pair of floating-point numbers.
    /// </summary>
    [Serializable]
    public struct PointFZero : IEquatable<PointFZero>
    {
        /// <summary>
        /// A point whose coordinates are both zero.
        /// </summary>
        public static readonly PointFZero Zero;

        private float _x; // Do not rename (binary serialization)
        private float _y; // Do not rename (binary serialization)

        /// <summary>
        /// Initializes a new instance of the <see cref='PointF'/> class with the specified coordinates.
        /// </summary>
        public PointFZero(float x, float y) { _x = x; _y = y; }

        /// <summary>
        /// Gets a value indicating whether this <see cref='PointF'/> is empty.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty => _x == 0f && _y == 0f;

        /// <summary>
        /// Gets the x-coordinate of this <see cref='PointF'/>.
        /// </summary>
        public float X { get => _x; set => _x = value; }

        /// <summary>
        /// Gets the y-coordinate of this <see cref='PointF'/>.
        /// </summary>
        public float Y { get => _y; set => _y = value; }

        /// <summary>
        /// Translates a <see cref="PointF"/> by a given <see cref="Size"/> .
        /// </summary>
        public static PointFZero operator +(PointFZero left, SizeZero right) => Add(left, right);

        /// <summary>
        /// Translates a <see cref="PointF"/> by the negative of a given <see cref="Size"/> .
        /// </summary>
        public static PointFZero operator -(PointFZero left, SizeZero right) => Subtract(left, right);

        /// <summary>
        /// Translates a <see cref="PointF"/> by a given <see cref="SizeF"/> .
        /// </summary>
        public static PointFZero operator +(PointFZero left, SizeFZero right) => Add(left, right);

        /// <summary>
        /// Translates a <see cref="PointF"/> by the negative of a given <see cref="SizeF"/> .
        /// </summary>
        public static PointFZero operator -(PointFZero left, SizeFZero right) => Subtract(left, right);

        /// <summary>
        /// Compares two <see cref='PointF'/> objects. The result specifies whether the values
        /// of the <see cref='PointF.X'/> and <see cref='PointF.Y'/> properties of the two
        /// <see cref='PointF'/> objects are equal.
        /// </summary>
        public static bool operator ==(PointFZero left, PointFZero right) => left.X == right.X && left.Y == right.Y;

        /// <summary>
        /// Compares two <see cref='PointF'/> objects. The result specifies whether the values
        /// of the <see cref='PointF.X'/> or <see cref='PointF.Y'/> properties of the two
        /// <see cref='PointF'/> objects are unequal.
        /// </summary>
        public static bool operator !=(PointFZero left, PointFZero right) => !(left == right);

        /// <summary>
        /// Translates a <see cref="PointF"/> by a given <see cref="Size"/> .
        /// </summary>
        public static PointFZero Add(PointFZero pt, SizeZero sz) =>
            new PointFZero(pt.X + sz.Width, pt.Y + sz.Height);

        /// <summary>
        /// Translates a <see cref='PointF'/> by the negative of a given <see cref='Size'/> .
        /// </summary>
        public static PointFZero Subtract(PointFZero pt, SizeZero sz) =>
            new PointFZero(pt.X - sz.Width, pt.Y - sz.Height);

        /// <summary>
        /// Translates a <see cref="PointF"/> by a given <see cref="SizeF"/> .
        /// </summary>
        public static PointFZero Add(PointFZero pt, SizeFZero sz) =>
            new PointFZero(pt.X + sz.Width, pt.Y + sz.Height);

        /// <summary>
        /// Translates a <see cref='PointF'/> by the negative of a given <see cref='SizeF'/> .
        /// </summary>
        public static PointFZero Subtract(PointFZero pt, SizeFZero sz) =>
            new PointFZero(pt.X - sz.Width, pt.Y - sz.Height);

        /// <summary>
        /// Specifies whether this <see cref='PointF'/> contains the same coordinates as the specified
        /// <see cref='PointF'/>.
        /// </summary>
        public override bool Equals(object? obj) => obj is PointFZero && Equals((PointFZero)obj);

        public bool Equals(PointFZero other) => this == other;

        /// <summary>
        /// Returns a hash code for this <see cref='PointF'/>.
        /// </summary>
        public override int GetHashCode() => HashHelpers.Combine(X.GetHashCode(), Y.GetHashCode());

        /// <summary>
        /// Converts this <see cref='PointF'/> to a human-readable string.
        /// </summary>
        public override string ToString() => Decode("/\u0003_", "\u00A0eWö\u009E`ð\u0090Äc1ö") + _x.ToString() + Decode("qD2O", "\u0082t¿¦È²J\u0015") + _y.ToString() + Decode("\0", "\u001D¾ø¨Äø");

        private static string Decode(string text, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }
    }
}
