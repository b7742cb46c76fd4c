/*
 * Contract for getting Skia typefaces by family name, with a fallback chosen per character and
 * boldness.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon;

public interface ISkiaTypefaceManager
{
    SKTypeface GetTypeface(string fontFamily);
    SKTypeface GetFallbackTypeface(string fontFamily, bool bold, char ch);
}
