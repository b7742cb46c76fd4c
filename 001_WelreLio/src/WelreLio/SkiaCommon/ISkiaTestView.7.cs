using SkiaSharp;

namespace WelreLio.SkiaCommon;

/// <summary>
/// Lets callers fill a view's background and ask whether it has drawn.
/// </summary>
public interface ISkiaTestView
{
    void FillBackground(SKColor color);

    bool HasDrawn();
}
