/*
 * Holds an integer width and height as a mutable value type, with arithmetic against the pixel
 * point type, conversions to SizeF and to the point type, and value equality. A size can also be
 * unpacked from one int whose low 16 bits give the width and whose high 16 bits give the height.
 * ToString puts the two numbers between text pieces that Unscramble produces at runtime.
 */
using System;
using System.ComponentModel;
using System.Numerics.Hashing;
using Point = CoreFx.System.Drawing.PixelPoint;

namespace CoreFx.System.Drawing
{
    [Serializable]
    public struct Size : IEquatable<Size>
    {
        /// <summary>
        /// Left at its default value, so both dimensions are zero and IsEmpty is true.
        /// </summary>
        public static readonly Size Empty;
        private int width;
        private int height;

        public Size(
          int width,
          int height)
        {
            this.width = width;
            this.height = height;
        }

        public Size(Point point)
        {
            width = point.X;
            height = point.Y;
        }

        /// <summary>
        /// Splits packed into signed 16-bit halves: 0x00050003 gives width 3 and height 5, and a
        /// half holding 0xFFFF becomes -1 because of the short cast.
        /// </summary>
        public Size(int packed)
        {
            width = LowWord(packed);
            height = HighWord(packed);
        }

        [Browsable(false)]
        public bool IsEmpty => width == 0 && height == 0;

        public int Width
        {
            get => width;
            set => width = value;
        }

        public int Height
        {
            get => height;
            set => height = value;
        }

        /// <summary>
        /// Converting int to float loses precision above 16,777,216, so a width of 16,777,217
        /// arrives as 16,777,216.
        /// </summary>
        public static implicit operator SizeF(
          Size size)
        {
            return new SizeF(size.Width, size.Height);
        }

        public static explicit operator Point(Size size)
        {
            return new Point(size.Width, size.Height);
        }

        public static Size operator +(
          Size size,
          Point point)
        {
            return Add(size, point);
        }

        public static Size operator -(
          Size size,
          Point point)
        {
            return Subtract(size, point);
        }

        public static bool operator ==(
          Size left,
          Size right)
        {
            return left.Width == right.Width && left.Height == right.Height;
        }

        public static bool operator !=(
          Size left,
          Size right)
        {
            return !(left == right);
        }

        public static Size Add(
          Size size,
          Point point)
        {
            // Sums are unchecked unless the build enables overflow checking, so int.MaxValue plus
            // 1 wraps to int.MinValue instead of throwing.
            return new Size(size.Width + point.X, size.Height + point.Y);
        }

        public static Size Subtract(
          Size size,
          Point point)
        {
            return new Size(size.Width - point.X, size.Height - point.Y);
        }

        /// <summary>
        /// For 2.5, Ceiling gives 3, Truncate gives 2 and Round gives 2, because Math.Round sends
        /// midpoints to the even neighbour; for -1.7, Ceiling and Truncate both give -1.
        /// </summary>
        public static Size Ceiling(
          SizeF value)
        {
            return new Size((int)Math.Ceiling(value.Width), (int)Math.Ceiling(value.Height));
        }

        public static Size Truncate(
          SizeF value)
        {
            return new Size((int)value.Width, (int)value.Height);
        }

        public static Size Round(
          SizeF value)
        {
            return new Size((int)Math.Round(value.Width), (int)Math.Round(value.Height));
        }

        public override bool Equals(object obj) => obj is Size && Equals((Size) obj);

        public bool Equals(Size other) => this == other;

        public override int GetHashCode() => HashHelpers.Combine(Width, Height);

        /// <summary>
        /// Changes this instance in place, so calling it on a copy, such as one read from a
        /// property, leaves the original unchanged.
        /// </summary>
        public void Inflate(int dx, int dy)
        {
            Width += dx;
            Height += dy;
        }

        public void Inflate(Size size) => Inflate(size.Width, size.Height);

        public override string ToString() => Unscramble("\r%¹", "o£V\r,`^Û") + Width.ToString() + Unscramble("Ç«Ä", "w\u0080\u000Cç0\u000C!·") + Height.ToString() + Unscramble("\n", "M{<rßë.AP");

        /// <summary>
        /// Shifts the value as unsigned so the sign bit is not carried into the result, then masks
        /// to 16 bits and reinterprets them as a signed short.
        /// </summary>
        private static short HighWord(int value) => (short) ((uint) value >> 16 & ushort.MaxValue);

        private static short LowWord(int value) => (short) (value & ushort.MaxValue);

        private static string Unscramble(string text, string key)
        {
            // Sums the first four key characters into one char, which wraps modulo 65536, and XORs
            // each text character with (sum + 7 * index) % 255; with a sum of 300, index 0 uses 45
            // and index 1 uses 52. Applying it twice with the same key gives back the input.
            char a = (char) ((int) key[0] + (int) key[1] + (int) key[2] + (int) key[3]);
            char[] c = text.ToCharArray();
            for (int i = 0; i < c.Length; i++)
                c[i] = (char) ((int) c[i] ^ ((int) a + i * 7) % 255);
            return new string(c);
        }
    }
}
