/*
 * Contract for a view that takes a Skia background color and reports readiness.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        void SetBackground(SKColor color);
        bool IsReady();
    }
}
