/*
 * Contract for a view that reports whether it is available and takes a color.
 */
using SkiaSharp;


namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        bool IsAvailable();
        void SetColor(SKColor color);
    }
}
