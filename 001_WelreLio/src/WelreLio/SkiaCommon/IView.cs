/*
 * Two contracts for Skia-based code: a test view that fills itself with a color and concludes with
 * a boolean, and typeface lookup by family name.
 */
using SkiaSharp;
using Topten.RichTextKit;
using WelreLio.Core;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        void Fill(SKColor color);
        bool ConcludeTest();
    }

    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string fontFamily);
        SKTypeface GetTypefaceForUnusualCharacter(string fontFamily, bool isEmoji, char firstChar);
    }
}
