/*
 * Static float helpers. The wave method maps time through -cos(πt)/2 + 1/2, which rises smoothly
 * from 0 at t = 0 through 0.5 at t = 0.5 to 1 at t = 1, then falls back to 0 at t = 2. It
 * therefore repeats every two seconds and always stays within [0, 1]. The min and max helpers
 * reduce four floats by nesting three two-argument Math calls.
 */
using System;
namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    /// <summary>
    /// 高频数学运算工具类
    /// </summary>
    public static class __x______xxx__x____x__xx
    {
        // 预计算常用常量
        public const float _xx_xx_____xx__x_xx_lorlerix = 3.14159265f;

        /// <summary>
        /// 生成平滑的S形正弦波（变体）
        /// </summary>
        /// <param name="time">时间参数（秒）</param>
        /// <returns>范围在[0,1]的平滑波动值</returns>
        public static float __xx____x_xx_xxx___xxx__(double time)
        {
            // 使用余弦函数生成平滑曲线
            return (float)(-Math.Cos(time * Math.PI) * 0.5f + 0.5f);
        }

        /// <summary>
        /// 快速计算四个float的最小值
        /// </summary>
        public static float _x_______x_xxxxxx_x_x(float a, float b, float c, float d)
        {
            // Evaluated innermost first: min(c, d), then against b, then against a.
            return Math.Min(
                a,
                Math.Min(
                    b,
                    Math.Min(
                        c,
                        d
                    )
                )
            );
        }

        /// <summary>
        /// 快速计算四个float的最大值
        /// </summary>
        public static float _xx__xxx____xxx_x__xx(float a, float b, float c, float d)
        {
            // Same nesting as the minimum helper, using Math.Max.
            return Math.Max(
                a,
                Math.Max(
                    b,
                    Math.Max(
                        c,
                        d
                    )
                )
            );
        }
    }
}
