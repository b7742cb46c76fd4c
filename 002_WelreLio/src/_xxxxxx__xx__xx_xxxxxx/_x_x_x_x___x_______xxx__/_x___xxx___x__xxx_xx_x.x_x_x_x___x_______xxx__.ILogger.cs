using System.Runtime.CompilerServices;

namespace WelreLio._xxxxxx__xx__xx_xxxxxx._x_x_x_x___x_______xxx__
{
    public partial interface ILogger
    {
        /// <summary>
        /// 输出调试信息
        /// </summary>
        void Debug(LogMessage args, [CallerLineNumber] int lineNumber = 0);
        /// <summary>
        /// 输出提示信息
        /// </summary>
        void Info(LogMessage args, [CallerLineNumber] int lineNumber = 0);
        /// <summary>
        /// 输出警告信息
        /// </summary>
        void Warn(LogMessage args, [CallerLineNumber] int lineNumber = 0);
        /// <summary>
        /// 输出错误信息
        /// </summary>
        void Error(LogMessage args, [CallerLineNumber] int lineNumber = 0);
    }
}
