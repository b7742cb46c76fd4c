/*
 * Contract that resolves Skia typefaces by family name, or by family, boldness and character.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string familyName);
        SKTypeface MatchCharacter(string familyName, bool bold, char character);
    }
}
