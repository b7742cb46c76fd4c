/*
 * Declares two checks on a Skia view: whether it is ready, and setting its colour.
 */
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        bool IsReady();
        void SetColor(SKColor color);
    }
}
