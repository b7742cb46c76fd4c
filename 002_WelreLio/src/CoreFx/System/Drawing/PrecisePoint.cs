using System.ComponentModel;
using System.Numerics.Hashing;
using PixelSize = CoreFx.System.Drawing.Size;
using FloatSize = CoreFx.System.Drawing.SizeF;

namespace CoreFx.System.Drawing;

/// <summary>Stores an ordered pair of floating-point x- and y-coordinates.</summary>
[Serializable]
public struct PrecisePoint : IEquatable<PrecisePoint>
{
    /// <summary>Gets a <see cref="PrecisePoint" /> whose <see cref="X" /> and <see cref="Y" /> values are 0.</summary>
    public static readonly PrecisePoint Empty;
    float x, y;
    /// <summary>Initializes a new instance of the <see cref="PrecisePoint" /> struct with the specified coordinates.</summary>
    /// <param name="x">The horizontal position of the point.</param>
    /// <param name="y">The vertical position of the point.</param>
    public PrecisePoint(float x, float y)
    {
        this.x = x; this.y = y;
    }
    /// <summary>Gets a value indicating whether both coordinates of this <see cref="PrecisePoint" /> are 0.</summary>
    /// <value><see langword="true" /> if both <see cref="X" /> and <see cref="Y" /> are 0; otherwise, <see langword="false" />.</value>
    [Browsable(false)]
    public readonly bool IsEmpty => x == 0f && y == 0f;
    /// <summary>Gets or sets the x-coordinate of this <see cref="PrecisePoint" />.</summary>
    public float X { readonly get => x; set => x = value; }
    /// <summary>Gets or sets the y-coordinate of this <see cref="PrecisePoint" />.</summary>
    public float Y { readonly get => y; set => y = value; }
    /// <summary>Translates a <see cref="PrecisePoint" /> by a <see cref="PixelSize" />.</summary>
    /// <returns>The translated <see cref="PrecisePoint" />.</returns>
    /// <param name="point">The <see cref="PrecisePoint" /> to translate.</param>
    /// <param name="size">The <see cref="PixelSize" /> to add to the coordinates.</param>
    public static PrecisePoint operator +(PrecisePoint point, PixelSize size) => Add(point, size);
    /// <summary>Translates a <see cref="PrecisePoint" /> by the negative of a <see cref="PixelSize" />.</summary>
    /// <returns>The translated <see cref="PrecisePoint" />.</returns>
    /// <param name="point">The <see cref="PrecisePoint" /> to translate.</param>
    /// <param name="size">The <see cref="PixelSize" /> to subtract from the coordinates.</param>
    public static PrecisePoint operator -(PrecisePoint point, PixelSize size) => Subtract(point, size);
    /// <summary>Translates a <see cref="PrecisePoint" /> by a <see cref="FloatSize" />.</summary>
    /// <returns>The translated <see cref="PrecisePoint" />.</returns>
    /// <param name="point">The <see cref="PrecisePoint" /> to translate.</param>
    /// <param name="size">The <see cref="FloatSize" /> to add to the coordinates.</param>
    public static PrecisePoint operator +(PrecisePoint point, FloatSize size) => Add(point, size);
    /// <summary>Translates a <see cref="PrecisePoint" /> by the negative of a <see cref="FloatSize" />.</summary>
    /// <returns>The translated <see cref="PrecisePoint" />.</returns>
    /// <param name="point">The <see cref="PrecisePoint" /> to translate.</param>
    /// <param name="size">The <see cref="FloatSize" /> to subtract from the coordinates.</param>
    public static PrecisePoint operator -(PrecisePoint point, FloatSize size) => Subtract(point, size);
    /// <summary>Tests whether two <see cref="PrecisePoint" /> objects are equal.</summary>
    /// <returns><see langword="true" /> if both coordinates are equal; otherwise, <see langword="false" />.</returns>
    /// <param name="left">The <see cref="PrecisePoint" /> on the left of the equality operator.</param>
    /// <param name="right">The <see cref="PrecisePoint" /> on the right of the equality operator.</param>
    public static bool operator ==(PrecisePoint left, PrecisePoint right) => left.X == right.X && left.Y == right.Y;
    /// <summary>Tests whether two <see cref="PrecisePoint" /> objects are different.</summary>
    /// <returns><see langword="true" /> if the coordinates differ; otherwise, <see langword="false" />.</returns>
    /// <param name="left">The <see cref="PrecisePoint" /> on the left of the inequality operator.</param>
    /// <param name="right">The <see cref="PrecisePoint" /> on the right of the inequality operator.</param>
    public static bool operator !=(PrecisePoint left, PrecisePoint right) => !(left == right);
    /// <summary>Adds a <see cref="PixelSize" /> to a <see cref="PrecisePoint" />.</summary>
    public static PrecisePoint Add(PrecisePoint point, PixelSize size) => new (point.X + size.Width, point.Y + size.Height);
    /// <summary>Subtracts a <see cref="PixelSize" /> from a <see cref="PrecisePoint" />.</summary>
    public static PrecisePoint Subtract(PrecisePoint point, PixelSize size) => new (point.X - size.Width, point.Y - size.Height);
    /// <summary>Adds a <see cref="FloatSize" /> to a <see cref="PrecisePoint" />.</summary>
    public static PrecisePoint Add(PrecisePoint point, FloatSize size) => new (point.X + size.Width, point.Y + size.Height);
    /// <summary>Subtracts a <see cref="FloatSize" /> from a <see cref="PrecisePoint" />.</summary>
    public static PrecisePoint Subtract(PrecisePoint point, FloatSize size) => new (point.X - size.Width, point.Y - size.Height);
    /// <summary>Tests whether the specified object is a <see cref="PrecisePoint" /> with the same coordinates as this one.</summary>
    /// <param name="obj">The object to test.</param>
    public override readonly bool Equals(object? obj) => obj is PrecisePoint && Equals((PrecisePoint)obj);
    /// <summary>Tests whether the specified <see cref="PrecisePoint" /> has the same coordinates as this one.</summary>
    /// <param name="other">The point to test.</param>
    public readonly bool Equals(PrecisePoint other) => this == other;
    /// <summary>Returns a hash code for this <see cref="PrecisePoint" />.</summary>
    public override readonly int GetHashCode() => HashHelpers.Combine(X.GetHashCode(), Y.GetHashCode());
    /// <summary>Creates a human-readable string that represents this <see cref="PrecisePoint" />.</summary>
    public override readonly string ToString() => Decode("µ\u008Dá", "yUe\u009A\u0017º") + x.ToString() + Decode("9<z\u0017", "") + y.ToString() + Decode("r", "øëú/5F®&K");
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
