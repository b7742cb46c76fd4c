/*
 * Declares a Skia view contract for setting a colour and querying render state.
 */
namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        void SetColor(SkiaSharp.SKColor color);

        bool IsRendered();
    }
}
