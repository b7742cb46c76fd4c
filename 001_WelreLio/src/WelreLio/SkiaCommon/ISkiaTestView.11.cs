using Microsoft.Extensions.Caching.Memory;

using SkiaSharp;


/// <summary>
/// Skia 测试类。 出发渲染绘制， 这个并不是必要的。
/// </summary>
namespace WelreLio.SkiaCommon
{
    public interface ISkiaTestView
    {
        void Draw(SKColor backgroundColor);

        bool IsReady();
    }
}
