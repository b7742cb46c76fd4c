/*
 * Contract for a view that reports readiness and takes a Skia background colour.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon;

public interface ISkiaTestView
{
    bool IsReady();
    void SetBackgroundColor(SKColor color);
}
