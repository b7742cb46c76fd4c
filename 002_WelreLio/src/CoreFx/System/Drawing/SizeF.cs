/*
 * Holds a float width and height as a mutable value type. Adding or subtracting either the pixel
 * or the precise point type produces a new size. Equality compares both dimensions after widening
 * them to double. ToString puts the two numbers between text pieces that Unscramble produces at
 * runtime.
 */
using System;
using System.ComponentModel;
using System.Numerics.Hashing;
using Point = CoreFx.System.Drawing.PixelPoint;
using PointF = CoreFx.System.Drawing.PrecisePoint;

namespace CoreFx.System.Drawing
{
    [Serializable]
    public struct SizeF : IEquatable<SizeF>
    {
        public static readonly SizeF Empty;
        private float width;
        private float height;

        public SizeF(
          float width,
          float height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Negative zero counts as empty here, because -0.0 == 0.0 is true.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty => width == 0.0 && height == 0.0;

        public float Width
        {
            get => width;
            set => width = value;
        }

        public float Height
        {
            get => height;
            set => height = value;
        }

        public static SizeF operator +(
          SizeF size,
          Point point)
        {
            return Add(size, point);
        }

        public static SizeF operator -(
          SizeF size,
          Point point)
        {
            return Subtract(size, point);
        }

        public static SizeF operator +(
          SizeF size,
          PointF point)
        {
            return Add(size, point);
        }

        public static SizeF operator -(
          SizeF size,
          PointF point)
        {
            return Subtract(size, point);
        }

        public static bool operator ==(
          SizeF left,
          SizeF right)
        {
            // A NaN dimension never compares equal, so a size holding NaN is not equal to itself
            // under == or Equals.
            return (double)left.Width == (double)right.Width && (double)left.Height == (double)right.Height;
        }

        public static bool operator !=(
          SizeF left,
          SizeF right)
        {
            return !(left == right);
        }

        public static SizeF Add(
          SizeF size,
          Point point)
        {
            // The integer point coordinates are converted to float before they are added.
            return new SizeF(size.Width + point.X, size.Height + point.Y);
        }

        public static SizeF Subtract(
          SizeF size,
          Point point)
        {
            return new SizeF(size.Width - point.X, size.Height - point.Y);
        }

        public static SizeF Add(
          SizeF size,
          PointF point)
        {
            // Float plus float can round, so a large width plus a small point coordinate may leave
            // the width unchanged.
            return new SizeF(size.Width + point.X, size.Height + point.Y);
        }

        public static SizeF Subtract(
          SizeF size,
          PointF point)
        {
            return new SizeF(size.Width - point.X, size.Height - point.Y);
        }

        /// <summary>
        /// The is check makes null and boxed values of any other type, including Size, return
        /// false.
        /// </summary>
        public override bool Equals(object obj) => obj is SizeF && Equals((SizeF) obj);

        public bool Equals(SizeF other) => this == other;

        public override int GetHashCode() => HashHelpers.Combine(Width.GetHashCode(), Height.GetHashCode());

        public override string ToString() => Unscramble("÷Ë§", "") + width.ToString() + Unscramble("äï\u008Fà", "iX\u008DyO\u001E°") + height.ToString() + Unscramble("~", "\u0007a\u001E|ó¥Ëç");

        private static string Unscramble(string text, string key)
        {
            // Uses the same scheme as in Size: the first four key characters are summed into a
            // char, and each text character is XORed with (sum + 7 * i) % 255.
            char a = (char) ((int) key[0] + (int) key[1] + (int) key[2] + (int) key[3]);
            char[] c = text.ToCharArray();
            for (int i = 0; i < c.Length; i++)
                c[i] = (char) ((int) c[i] ^ ((int) a + i * 7) % 255);
            return new string(c);
        }
    }
}
