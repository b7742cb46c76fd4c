/*
 * Resolves SkiaSharp typefaces by family name, with a fallback lookup that also takes boldness and
 * the character to render.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon;

public interface ISkiaTypefaceManager
{
	SKTypeface GetTypeface(string familyName);

	SKTypeface GetFallbackTypeface(string familyName, bool bold, char character);
}
