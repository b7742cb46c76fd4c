/*
 * Resolves SkiaSharp typefaces by family name, or for a given character with a bold flag.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string familyName);

        SKTypeface FindTypefaceForChar(string familyName, bool bold, char character);
    }
}
