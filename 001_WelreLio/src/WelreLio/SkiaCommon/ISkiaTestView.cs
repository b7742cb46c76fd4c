/*
 * Lets callers ask whether an implementer is active and set its SkiaSharp color.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        bool IsActive();

        void SetColor(SKColor color);
    }
}
