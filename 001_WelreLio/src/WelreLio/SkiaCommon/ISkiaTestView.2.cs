using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// 测试接口，一般来说此接口对外不可用
    /// </summary>
    public interface ISkiaTestView
    {
        /// <summary>
        /// 设置背景色
        /// </summary>
        /// <param name="color">背景色</param>
        void SetBackgroundColor(SKColor color);

        /// <summary>
        /// 更新视图
        /// </summary>
        /// <returns>刷新是否成功</returns>
        bool Refresh();
    }
}
