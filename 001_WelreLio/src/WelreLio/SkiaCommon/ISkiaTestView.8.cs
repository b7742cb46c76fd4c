/*
 * Declares a view that takes a Skia background colour and reports whether it has rendered.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        void SetBackgroundColor(SKColor color);
        bool IsRendered();
    }
}
