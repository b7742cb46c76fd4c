/*
 * Declares a contract that resolves SkiaSharp typefaces by family name, or per character and
 * boldness.
 */
namespace WelreLio.SkiaCommon;


public interface ISkiaTypefaceManager
{
    SkiaSharp.SKTypeface GetTypeface(string familyName);

    SkiaSharp.SKTypeface GetTypefaceForChar(string familyName,
        bool bold,
        char character);
}
