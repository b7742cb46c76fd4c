using SkiaSharp;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// 跨平台字体管理器
    /// </summary>
    public interface ISkiaTypefaceManager
    {
        /// <summary>
        /// 返回空白字体
        /// </summary>
        /// <returns>字体</returns>
        SKTypeface GetBlankTypeface(string familyName);

        /// <summary>
        /// 匹配字体，找不到时返回默认字体
        /// </summary>
        /// <param name="familyName">匹配字体名</param>
        /// <param name="bold">是否加粗</param>
        /// <param name="character">匹配字符</param>
        /// <returns>匹配的字体</returns>
        SKTypeface MatchTypeface(string familyName, bool bold, char character);
    }
}
