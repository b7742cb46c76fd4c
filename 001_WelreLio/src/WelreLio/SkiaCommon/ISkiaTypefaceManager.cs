/*
 * Declares SkiaSharp typeface lookup by family name, or by family name plus boldness and a
 * character.
 */
using SkiaSharp;
namespace WelreLio.SkiaCommon
{
    public interface ISkiaTypefaceManager
    {
        SKTypeface MatchTypeface(string familyName, bool bold, char character);
        SKTypeface GetTypeface(string familyName);
    }
}
