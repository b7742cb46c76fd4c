/*
 * Declares a typeface source: lookup by family name, and a match that also weighs boldness and one
 * character.
 */
using Microsoft.Extensions.Caching.Memory;

using SkiaSharp;


/// <summary>
/// Skia 字体管理类。 方便项目需要统一管理字体设置。 这个并不是必要的。
/// </summary>
namespace WelreLio.SkiaCommon
{
    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string familyName);
        SKTypeface MatchTypeface(string familyName, bool bold, char character);
    }
}
