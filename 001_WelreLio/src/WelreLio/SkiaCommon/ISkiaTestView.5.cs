namespace WelreLio.SkiaCommon;

using SkiaSharp;

/// <summary>
/// Interface for Skia test view.
/// </summary>
public interface ISkiaTestView
{
	/// <summary>
	/// Renders the view.
	/// </summary>
	/// <param name="color">The Skia canvas color.</param>
	void Render(SKColor color);

	/// <summary>
	/// Determines if the view has support for transparency.
	/// </summary>
	/// <returns>True if transparency is supported, otherwise false.</returns>
	bool SupportsTransparency();
}
