namespace WelreLio.SkiaCommon;

using SkiaSharp;

/// <summary>
/// A Skia typefaces interface.
/// </summary>
public interface ISkiaTypefaceManager
{
	/// <summary>
	/// Resolves the typeface by name.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <returns>The typeface.</returns>
	SKTypeface GetTypeface(string name);

	/// <summary>
	/// Resolves the typeface by name, cursive value and character to be drawn.
	/// </summary>
	/// <param name="name">The name.</param>
	/// <param name="cursive">If the typeface is cursive or not.</param>
	/// <param name="character">The character.</param>
	/// <returns>The typeface.</returns>
	SKTypeface GetTypeface(string name, bool cursive, char character);
}
