/*
 * Declares how to look up a typeface by family name, or match one by boldness and character.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string fontFamily);
        SKTypeface MatchTypeface(string fontFamily, bool bold,
            char character);
    }
}
