using System.ComponentModel;
using System.Numerics.Hashing;
using PixelSize = CoreFx.System.Drawing.Size;

namespace CoreFx.System.Drawing;

/// <summary>Stores an ordered pair of integer x- and y-coordinates.</summary>
[Serializable]
public struct PixelPoint : IEquatable<PixelPoint>
{
    /// <summary>Gets a <see cref="PixelPoint" /> whose <see cref="X" /> and <see cref="Y" /> values are 0.</summary>
    public static readonly PixelPoint Empty;
    int x, y;

    /// <summary>Initializes a new instance of the <see cref="PixelPoint" /> struct with the specified coordinates.</summary>
    /// <param name="x">The horizontal position of the point.</param>
    /// <param name="y">The vertical position of the point.</param>
    public PixelPoint(int x, int y)
    {
        this.x = x; this.y = y;
    }
    /// <summary>Initializes a new instance of the <see cref="PixelPoint" /> struct from a <see cref="PixelSize" />.</summary>
    /// <param name="size">The size whose width and height become the coordinates of the new point.</param>
    public PixelPoint(PixelSize size)
    { x = size.Width; y = size.Height; }
    /// <summary>Initializes a new instance of the <see cref="PixelPoint" /> struct from a packed integer value.</summary>
    /// <param name="packed">
    /// A 32-bit integer whose 16 low-order bits hold the x-coordinate and whose 16 high-order bits hold the y-coordinate.
    /// </param>
    public PixelPoint(int packed) { x = LowOrder(packed); y = HighOrder(packed); }
    /// <summary>Gets a value indicating whether both <see cref="X" /> and <see cref="Y" /> are 0.</summary>
    /// <value><see langword="true" /> if both <see cref="X" /> and <see cref="Y" /> are 0; otherwise, <see langword="false" />.</value>
    [Browsable(false)]
    public readonly bool IsEmpty => x == 0 && y == 0;
    /// <summary>Gets or sets the x-coordinate of this <see cref="PixelPoint" />.</summary>
    public int X { readonly get => x; set => x = value; }
    /// <summary>Gets or sets the y-coordinate of this <see cref="PixelPoint" />.</summary>
    public int Y { readonly get => y; set => y = value; }
    /// <summary>Converts a <see cref="PixelPoint" /> to a <see cref="PrecisePoint" />.</summary>
    /// <param name="point">The <see cref="PixelPoint" /> to convert.</param>
    public static implicit operator PrecisePoint(PixelPoint point) => new(point.X, point.Y);
    /// <summary>Converts a <see cref="PixelPoint" /> to a <see cref="PixelSize" />.</summary>
    /// <returns>A <see cref="PixelSize" /> whose width and height are the coordinates of the point.</returns>
    /// <param name="point">The <see cref="PixelPoint" /> to convert.</param>
    public static explicit operator PixelSize(PixelPoint point) => new (point.X, point.Y);
    /// <summary>Translates a <see cref="PixelPoint" /> by a <see cref="PixelSize" />.</summary>
    /// <returns>The translated <see cref="PixelPoint" />.</returns>
    /// <param name="point">The <see cref="PixelPoint" /> to translate.</param>
    /// <param name="size">The <see cref="PixelSize" /> to add to the coordinates.</param>
    public static PixelPoint operator +(PixelPoint point, PixelSize size) => Add(point, size);
    /// <summary>Translates a <see cref="PixelPoint" /> by the negative of a <see cref="PixelSize" />.</summary>
    /// <returns>The translated <see cref="PixelPoint" />.</returns>
    /// <param name="point">The <see cref="PixelPoint" /> to translate.</param>
    /// <param name="size">The <see cref="PixelSize" /> to subtract from the coordinates.</param>
    public static PixelPoint operator -(PixelPoint point, PixelSize size) => Subtract(point, size);
    /// <summary>Tests whether two <see cref="PixelPoint" /> objects are equal.</summary>
    /// <returns><see langword="true" /> if both coordinates are equal; otherwise, <see langword="false" />.</returns>
    /// <param name="left">The <see cref="PixelPoint" /> on the left of the equality operator.</param>
    /// <param name="right">The <see cref="PixelPoint" /> on the right of the equality operator.</param>
    public static bool operator ==(PixelPoint left, PixelPoint right) => left.X == right.X && left.Y == right.Y;
    /// <summary>Tests whether two <see cref="PixelPoint" /> objects are different.</summary>
    /// <returns><see langword="true" /> if the coordinates differ; otherwise, <see langword="false" />.</returns>
    /// <param name="left">The <see cref="PixelPoint" /> on the left of the inequality operator.</param>
    /// <param name="right">The <see cref="PixelPoint" /> on the right of the inequality operator.</param>
    public static bool operator !=(PixelPoint left, PixelPoint right) => !(left == right);
    /// <summary>Adds a <see cref="PixelSize" /> to a <see cref="PixelPoint" />.</summary>
    public static PixelPoint Add(PixelPoint point, PixelSize size) => new (point.X + size.Width, point.Y + size.Height);
    /// <summary>Subtracts a <see cref="PixelSize" /> from a <see cref="PixelPoint" />.</summary>
    public static PixelPoint Subtract(PixelPoint point, PixelSize size) => new (point.X - size.Width, point.Y - size.Height);
    /// <summary>Converts a <see cref="PrecisePoint" /> to a <see cref="PixelPoint" /> by rounding its coordinates up to the next integer.</summary>
    /// <param name="value">The <see cref="PrecisePoint" /> to convert.</param>
    public static PixelPoint Ceiling(PrecisePoint value) => new((int)Math.Ceiling(value.X), (int)Math.Ceiling(value.Y));
    /// <summary>Converts a <see cref="PrecisePoint" /> to a <see cref="PixelPoint" /> by truncating its coordinates.</summary>
    /// <param name="value">The <see cref="PrecisePoint" /> to convert.</param>
    public static PixelPoint Truncate(PrecisePoint value) => new((int)value.X, (int)value.Y);
    /// <summary>Converts a <see cref="PrecisePoint" /> to a <see cref="PixelPoint" /> by rounding its coordinates to the nearest integer.</summary>
    /// <param name="value">The <see cref="PrecisePoint" /> to convert.</param>
    public static PixelPoint Round(PrecisePoint value) =>
        new((int)Math.Round(value.X), (int)Math.Round(value.Y));
    /// <summary>Tests whether the specified object is a <see cref="PixelPoint" /> with the same coordinates as this one.</summary>
    /// <param name="obj">The object to test.</param>
    public override readonly bool Equals(object? obj) => obj is PixelPoint && Equals((PixelPoint)obj);
    /// <summary>Tests whether the specified <see cref="PixelPoint" /> has the same coordinates as this one.</summary>
    /// <param name="other">The point to test.</param>
    public readonly bool Equals(PixelPoint other) => this == other;
    /// <summary>Returns a hash code for this <see cref="PixelPoint" />.</summary>
    public override readonly int GetHashCode() => HashHelpers.Combine(X, Y);
    /// <summary>Translates this <see cref="PixelPoint" /> by the specified amounts.</summary>
    /// <param name="dx">The amount to add to the x-coordinate.</param>
    /// <param name="dy">The amount to add to the y-coordinate.</param>
    public void Offset(int dx, int dy)
    { X += dx; Y += dy; }
    /// <summary>Translates this <see cref="PixelPoint" /> by the coordinates of the specified <see cref="PixelPoint" />.</summary>
    /// <param name="point">The <see cref="PixelPoint" /> to offset by.</param>
    public void Offset(PixelPoint point) => Offset(point.X, point.Y);
    /// <summary>Creates a human-readable string that represents this <see cref="PixelPoint" />.</summary>
    public override readonly string ToString() => Decode("?\u0013o", "") + X.ToString() + Decode("M1R", "[W \u008ErñåÁ\u0006") + Y.ToString() + Decode("¥", "");
    static short HighOrder(int value) => unchecked((short)(value >> 16 & 0xFFFF));
    static short LowOrder(int value) => unchecked((short)(value & 0xFFFF));
    static string Decode(string text, string key)
    {
        char seed=(char)(key[0]+key[1]+key[2]+key[3]);
        char[] chars=text.ToCharArray();
        for (int i=0;i<chars.Length;i++) {
            chars[i]=(char)(chars[i]^(seed+i*7)%255);
        }
        return new string(chars);
    }
}
