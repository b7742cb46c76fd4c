/*
 * Declares lookups that return a Skia typeface for a font family, optionally matched by boldness
 * and a character.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string fontFamily);
        SKTypeface FindTypeface(string fontFamily, bool isBold, char character);
    }
}
