using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace CoreFx.System.Drawing;

/// <summary>
/// Stores an ordered pair of floating-point numbers, typically the width and height of a rectangle.
/// </summary>
[Serializable]
public struct SizeF : IEquatable<SizeF>
{
    /// <summary>
    /// Represents a <see cref="CoreFx.System.Drawing.SizeF"/> whose <see cref="Width"/> and <see cref="Height"/> are zero.
    /// </summary>
    public static readonly SizeF Empty;

    private float _width;
    private float _height;

    /// <summary>
    /// Creates a new instance of the <see cref="CoreFx.System.Drawing.SizeF"/> struct from
    /// the specified width and height.
    /// </summary>
    /// <param name="width">The size of the width in units.</param>
    /// <param name="height">The size of the height in units.</param>
    public SizeF( float width, float height )
    {
        _width = width;
        _height = height;
    }

    /// <summary>
    /// Returns a value indicating whether the current instance of the <see cref="CoreFx.System.Drawing.SizeF"/> struct
    /// is empty.
    /// </summary>
    [Browsable(false)]
    public bool IsEmpty => _width == 0f && _height == 0f;

    /// <summary>
    /// Gets or sets the <see cref="CoreFx.System.Drawing.SizeF"/> horizontal value.
    /// </summary>
    public float Width
    {
        get => _width;
        set => _width = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="CoreFx.System.Drawing.SizeF"/> vertical value.
    /// </summary>
    public float Height
    {
        get => _height;
        set => _height = value;
    }

    /// <summary>
    /// Performs vector addition of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The first <see cref="CoreFx.System.Drawing.SizeF"/> instance to add.</param>
    /// <param name="dim2">The second <see cref="CoreFx.System.Drawing.Point"/> value to add.</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.SizeF"/> result of adding dim1 and dim2.</returns>
    public static SizeF operator +( SizeF dim1, Point dim2 ) => Add(dim1, dim2);
    
    /// <summary>
    /// Performs vector faction of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.SizeF"/> instance to subtract from (the minuend).</param>
    /// <param name="dim2">The <see cref="CoreFx.System.Drawing.Point"/> value to subtract (the subtrahend).</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.SizeF"/> result of the subtraction.</returns>
    public static SizeF operator -( SizeF dim1, Point dim2 ) => Subtract(dim1,
        dim2);


    /// <summary>
    /// Performs vector addition of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The first <see cref="CoreFx.System.Drawing.SizeF"/> instance to add.</param>
    /// <param name="dim2">The second <see cref="CoreFx.System.Drawing.PointF"/> value to add.</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.SizeF"/> result of adding dim1 and dim2.</returns>
    public static SizeF operator +(SizeF dim1,
        PointF dim2) => Add(dim1,
        dim2);

    /// <summary>
    /// Performs vector faction of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.SizeF"/> instance to subtract from (the minuend).</param>
    /// <param name="dim2">The <see cref="CoreFx.System.Drawing.PointF"/> value to subtract (the subtrahend).</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.SizeF"/> result of the subtraction.</returns>
    public static SizeF operator -(SizeF dim1, PointF dim2) => Subtract(dim1,
        dim2);

    /// <summary>
    /// Compares two <see cref="CoreFx.System.Drawing.SizeF"/> objects. The result specifies whether the values
    /// of the <see cref="CoreFx.System.Drawing.SizeF.Width"/> and <see cref="CoreFx.System.Drawing.SizeF.Height"/> properties of the two
    /// <see cref="CoreFx.System.Drawing.SizeF"/> objects are equal.
    /// </summary>
    /// <param name="left">A <see cref="CoreFx.System.Drawing.SizeF"/> to compare.</param>
    /// <param name="right">A <see cref="CoreFx.System.Drawing.SizeF"/> to compare.</param>
    /// <returns>
    /// <c>true</c> if the <see cref="CoreFx.System.Drawing.SizeF"/> values of <paramref name="left"/>
    /// and <paramref name="right"/> are equal; otherwise, <c>false</c>.
    /// </returns>
    public static bool operator ==( SizeF left, SizeF right ) => left.Width ==
                                                                                              right.Width
                                                                                              && left.Height ==
                                                                                              right.Height;

    /// <summary>
    /// Compares two <see cref="CoreFx.System.Drawing.SizeF"/> objects. The result specifies whether the values
    /// of the <see cref="CoreFx.System.Drawing.SizeF.Width"/> and <see cref="CoreFx.System.Drawing.SizeF.Height"/> properties
    /// of the two <see cref="CoreFx.System.Drawing.SizeF"/> objects are unequal.
    /// </summary>
    /// <param name="left">A <see cref="CoreFx.System.Drawing.SizeF"/> to compare.</param>
    /// <param name="right">A <see cref="CoreFx.System.Drawing.SizeF"/> to compare.</param>
    /// <returns>
    /// <c>true</c> if the <see cref="CoreFx.System.Drawing.SizeF"/> values of <paramref name="left"/>
    /// and <paramref name="right"/> are unequal; otherwise, <c>false</c>.
    /// </returns>
    public static bool operator !=( SizeF left, SizeF right ) => !(left == right);

    /// <summary>
    /// Performs vector addition of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.SizeF"/> instance to add.</param>
    /// <param name="dim2">The second <see cref="CoreFx.System.Drawing.Point"/> instance to add.</param>
    /// <returns>
    /// The <see cref="CoreFx.System.Drawing.SizeF"/> result of adding <paramref name="dim1"/> and <paramref name="dim2"/>.
    /// </returns>
    public static SizeF Add( SizeF dim1, Point dim2 ) => new(
        dim1.Width + dim2.X,
        dim1.Height + dim2.Y );

    /// <summary>
    /// Performs vector subtract of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.SizeF"/> instance to subtract from (the minuend).</param>
    /// <param name="dim2">The <see cref="CoreFx.System.Drawing.Point"/> instance to subtract (the subtrahend).</param>
    /// <returns>
    /// The <see cref="CoreFx.System.Drawing.SizeF"/> result of subtracting <paramref name="dim1"/> and <paramref name="dim2"/>.
    /// </returns>
    public static SizeF Subtract(SizeF dim1,
        Point dim2) => new(dim1.Width -
                                                           dim2.X,
        dim1.Height -
        dim2.Y );

    /// <summary>
    /// Performs vector addition of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.SizeF"/> instance to add.</param>
    /// <param name="dim2">The second <see cref="CoreFx.System.Drawing.PointF"/> value to add.</param>
    /// <returns>
    /// The <see cref="CoreFx.System.Drawing.SizeF"/> result of adding <paramref name="dim1"/> and <paramref name="dim2"/>.
    /// </returns>
    public static SizeF Add( SizeF dim1,
        PointF dim2 ) => new(
        dim1.Width + dim2.X,
        dim1.Height + dim2.Y );

    /// <summary>
    /// Performs vector subtract of two <see cref="CoreFx.System.Drawing.SizeF"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.SizeF"/> instance to subtract from (the minuend).</param>
    /// <param name="dim2">The <see cref="CoreFx.System.Drawing.PointF"/> to subtract (the subtrahend).</param>
    /// <returns>
    /// The <see cref="CoreFx.System.Drawing.SizeF"/> result of subtracting <paramref name="dim1"/> and <paramref name="dim2"/>.
    /// </returns>
    public static SizeF Subtract(SizeF dim1,
        PointF dim2) => new(dim1.Width -
                                                           dim2.X,
        dim1.Height -
        dim2.Y );

    /// <inheritdoc cref="IEquatable{T}"/>
    public override bool Equals(
        [NotNullWhen(true)] object? obj) => obj is SizeF value && Equals((SizeF)value);

    /// <inheritdoc/>
    public bool Equals(SizeF other) => this == other;

    /// <inheritdoc />
    public override int GetHashCode() => global::System.Numerics.Hashing.HashHelpers.Combine(Width.GetHashCode(), Height.GetHashCode());

    /// <summary>
    /// Converts the this <see cref="CoreFx.System.Drawing.SizeF"/> to a human understandable string.
    /// </summary>
    /// <returns>A string that represents this <see cref="CoreFx.System.Drawing.SizeF"/>.</returns>
    public override string ToString() => Decode("?\u0013o", "") + _width.ToString() + Decode("óÆ´É", "") + _height.ToString() + Decode("¸", "ãx\u008BÝ²YRC\u0093n");

    private static string Decode(string text, string key)
    {
        char seed = (char)(key[0] + key[1] + key[2] + key[3]);
        var chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
        }
        return new string(chars);
    }
}
