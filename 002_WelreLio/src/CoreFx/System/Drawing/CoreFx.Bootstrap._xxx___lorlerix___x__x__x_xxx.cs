using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace CoreFx.System.Drawing;

/// <summary>
/// Stores an ordered pair of integers, which specify the <see cref="Width"/> and <see cref="Height"/> of an ordered pair.
/// </summary>
[Serializable]
public struct Size : IEquatable<Size>
{
    /// <summary>
    /// Represents a <see cref="CoreFx.System.Drawing.Size"/> whose <see cref="Width"/> and <see cref="Height"/> are zero.
    /// </summary>
    public static readonly Size Empty;

    private int _width;
    private int _height;

    /// <summary>
    /// Creates a new instance of the <see cref="CoreFx.System.Drawing.Size"/> struct from
    /// a specified <see cref="System.Int32"/> width and height.
    /// </summary>
    /// <param name="width">The size of the width in units.</param>
    /// <param name="height">The size of the height in units.</param>
    public Size(int width, int height)
    {
        _width = width;
        _height = height;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="CoreFx.System.Drawing.Size"/> struct from
    /// a specified <see cref="CoreFx.System.Drawing.Point"/> instance.
    /// </summary>
    /// <param name="point">A <see cref="CoreFx.System.Drawing.Point"/> instance that specifies the <see cref="CoreFx.System.Drawing.Size.Width"/>
    /// and <see cref="CoreFx.System.Drawing.Size.Height"/> of the new <see cref="CoreFx.System.Drawing.Size"/>.</param>
    public Size(Point point)
    {
        _width = point.X;
        _height = point.Y;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="CoreFx.System.Drawing.Size"/> struct using values
    /// assigned from another value.
    /// </summary>
    /// <param name="dimension">Specifies the <see cref="Int32"/> values to assign to <see cref="Width"/> and
    /// <see cref="Height"/>.
    /// <para>The first <see cref="Int16"/> value is assigned to <see cref="Width"/>, and the second <see cref="Int16"/>
    /// value is assigned to <see cref="Height"/>.</para></param>
    public Size(int dimension)
    {
        _width = LowInt16(dimension);
        _height = HighInt16(dimension);
    }
    private static short HighInt16(int dimension)
    {
        return (short)((dimension >> 16) & 65535);
    }
    private static short LowInt16(int dimension)
    {
        return (short)(dimension & 65535);
    }
    
    /// <summary>
    /// Returns a value indicating whether the current instance of the <see cref="CoreFx.System.Drawing.Size"/> struct
    /// is empty.
    /// </summary>
    [Browsable(false)]
    public bool IsEmpty => _width == 0 && _height == 0;

    /// <summary>
    /// Gets or sets the <see cref="CoreFx.System.Drawing.Size"/> horizontal value.
    /// </summary>
    public int Width
    {
        get => _width;
        set => _width = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="CoreFx.System.Drawing.Size"/> vertical value.
    /// </summary>
    public int Height
    {
        get => _height;
        set => _height = value;
    }

    /// <summary>
    /// Converts a <see cref="CoreFx.System.Drawing.Size"/> to a <see cref="CoreFx.System.Drawing.SizeF"/>
    /// </summary>
    public static implicit operator SizeF( Size size ) => new( size.Width , size.Height );


    /// <summary>
    /// Explicit converts the specified <see cref="CoreFx.System.Drawing.Size"/> to a <see cref="CoreFx.System.Drawing.Point"/>.
    /// </summary>
    public static explicit operator Point( Size size ) => new( size.Width , size.Height );
        

    /// <summary>
    /// Performs vector add of two <see cref="CoreFx.System.Drawing.Size"/> objects, by adding two <see cref="CoreFx.System.Drawing.Size.Width"/> value 
    /// and then two <see cref="CoreFx.System.Drawing.Size.Height"/> value objects.
    /// </summary>
    /// <param name="dim1">The first <see cref="CoreFx.System.Drawing.Size"/> value to add.</param>
    /// <param name="dim2">The second <see cref="CoreFx.System.Drawing.Point"/> instance to add.</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.Size"/> result of adding dim1 and dim2.</returns>
    public static Size operator +(Size dim1,
        Point dim2) => Add(dim1,
        dim2);

    /// <summary>
    /// Performs vector subtract of two <see cref="CoreFx.System.Drawing.Size"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.Size"/> value to subtract from (the minuend).</param>
    /// <param name="dim2">The <see cref="CoreFx.System.Drawing.Point"/> instance to subtract (the subtrahend).</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.Size"/> result of the subtraction.</returns>
    public static Size operator -(Size dim1,
        Point dim2) => Subtract(
        dim1, dim2);

    /// <summary>
    /// Compares two <see cref="CoreFx.System.Drawing.Size"/> objects. The result specifies whether the values
    /// of the Width and Height properties of the two objects are equal.
    /// </summary>
    /// <param name="left">A <see cref="CoreFx.System.Drawing.Size"/> to compare.</param>
    /// <param name="right">A <see cref="CoreFx.System.Drawing.Size"/> to compare.</param>
    /// <returns><c>true</c> if the <see cref="CoreFx.System.Drawing.Size.Width"/> and <see cref="CoreFx.System.Drawing.Size.Height"/> values
    /// of <paramref name="left"/> and <paramref name="right"/> are equal;
    /// otherwise,<c>false</c></returns>
    public static bool operator ==(Size left, Size right) =>
        left.Width == right.Width
        && left.Height ==
        right.Height;

    /// <summary>
    /// Compares two <see cref="CoreFx.System.Drawing.Size"/> objects. The result specifies whether the values
    /// of the Width and Height properties of the two objects are unequal.
    /// </summary>
    /// <param name="left">A <see cref="CoreFx.System.Drawing.Size"/> to compare.</param>
    /// <param name="right">A <see cref="CoreFx.System.Drawing.Size"/> to compare.</param>
    /// <returns><c>true</c> if the <see cref="CoreFx.System.Drawing.Size.Width"/> and <see cref="CoreFx.System.Drawing.Size.Height"/> values
    /// of <paramref name="left"/> and <paramref name="right"/> are unequal;
    /// otherwise,<c>false</c></returns>
    public static bool operator !=(Size left, Size right) => !(left == right);


    /// <summary>
    /// Performs vector addition of two <see cref="CoreFx.System.Drawing.Size"/> objects.
    /// </summary>
    /// <param name="dim1">The first <see cref="CoreFx.System.Drawing.Size"/> value to add.</param>
    /// <param name="dim2">The second <see cref="CoreFx.System.Drawing.Point"/> instance to add.</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.Size"/> result of adding dim1 and dim2.</returns>
    public static Size Add(Size dim1,
        Point dim2) => new(
        dim1.Width + dim2.X,
        dim1.Height +
        dim2.Y);

    /// <summary>
    /// Performs vector subtraction of two <see cref="CoreFx.System.Drawing.Size"/> objects.
    /// </summary>
    /// <param name="dim1">The <see cref="CoreFx.System.Drawing.Size"/> value to subtract from (the minuend).</param>
    /// <param name="dim2">The <see cref="CoreFx.System.Drawing.Point"/> instance to subtract (the subtrahend).</param>
    /// <returns>The <see cref="CoreFx.System.Drawing.Size"/> result of the subtraction.</returns>
    public static Size Subtract(Size dim1,
        Point dim2) => new(dim1.Width -
                                                            dim2.X,
        dim1.Height -
        dim2.Y);

    /// <summary>
    /// Converts the specified <see cref="CoreFx.System.Drawing.SizeF"/> to a <see cref="CoreFx.System.Drawing.Size"/>
    /// by rounding the <see cref="CoreFx.System.Drawing.SizeF.Width"/> and <see cref="CoreFx.System.Drawing.SizeF.Height"/> values up.
    /// </summary>
    /// <param name="value">The <see cref="CoreFx.System.Drawing.SizeF"/> to convert.</param>
    /// <returns>The resulting <see cref="CoreFx.System.Drawing.Size"/>.</returns>
    public static Size Ceiling(SizeF value) => new(
        (int)global::System.Math.Ceiling(value.Width), (int)global::System.Math.Ceiling(value.Height));

    /// <summary>
    /// Converts the specified <see cref="CoreFx.System.Drawing.SizeF"/> to a <see cref="CoreFx.System.Drawing.Size"/>
    /// by truncating the <see cref="CoreFx.System.Drawing.SizeF.Width"/> and <see cref="CoreFx.System.Drawing.SizeF.Height"/> values.
    /// </summary>
    /// <param name="value">The <see cref="CoreFx.System.Drawing.SizeF"/> to convert.</param>
    /// <returns>The resulting <see cref="CoreFx.System.Drawing.Size"/>.</returns>
    public static Size Truncate(SizeF value) =>
        new((int)value.Width, (int)value.Height);

    /// <summary>
    /// Converts the specified <see cref="CoreFx.System.Drawing.SizeF"/> to a <see cref="CoreFx.System.Drawing.Size"/>
    /// by rounding the <see cref="CoreFx.System.Drawing.SizeF.Width"/> and <see cref="CoreFx.System.Drawing.SizeF.Height"/> values to the nearest integer.
    /// </summary>
    /// <param name="value">The <see cref="CoreFx.System.Drawing.SizeF"/> to convert.</param>
    /// <returns>The resulting <see cref="CoreFx.System.Drawing.Size"/>.</returns>
    public static Size Round(SizeF value) => new(
        (int)global::System.Math.Round(value.Width), (int)global::System.Math.Round(value.Height));

    /// <inheritdoc cref="IEquatable{T}"/>
    public override bool Equals(
        [NotNullWhen(true)] object? obj) => obj is Size value && Equals((Size)value);

    /// <inheritdoc cref="IEquatable{T}"/>
    public bool Equals(Size other) => this == other;
    
    /// <inheritdoc />
    public override int GetHashCode() => global::System.Numerics.Hashing.HashHelpers.Combine(Width, Height);

    /// <summary>
    /// Converts this <see cref="CoreFx.System.Drawing.Size"/> to a human readable string.
    /// </summary>
    /// <returns>A string that represents this <see cref="CoreFx.System.Drawing.Size"/>.</returns>
    public override string ToString() => Decode("¿\u0093ï", "") + Width.ToString() + Decode("_#¼", "\u001E¶£ú") + Height.ToString() + Decode("´", "");

    /// <summary>
    /// Increases the current <see cref="CoreFx.System.Drawing.Size"/> by the specified amount.
    /// </summary>
    /// <param name="width">The amount to increase <see cref="CoreFx.System.Drawing.Size.Width"/>.</param>
    /// <param name="height">The amount to increase <see cref="CoreFx.System.Drawing.Size.Height"/>.</param>
    public void Inflate(int width, int height)
    {
        Width += width;
        Height += height;
    }

    /// <summary>
    /// Increases the current <see cref="CoreFx.System.Drawing.Size"/> by the specified <see cref="CoreFx.System.Drawing.Size"/>.
    /// </summary>
    /// <param name="size">The amount to increase by.</param>
    public void Inflate(Size size) =>
        Inflate(size.Width, size.Height);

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
