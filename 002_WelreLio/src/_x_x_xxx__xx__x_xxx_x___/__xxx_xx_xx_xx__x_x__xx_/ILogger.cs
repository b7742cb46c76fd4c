/*
 * Logging contract with four severity methods, each taking a LogMessage and the caller's line
 * number.
 */
using System.Runtime.CompilerServices;

using __x_xx_x_xxxxxxx_xx___ = WelreLio.Sys.Logging.LogMessage;

namespace WelreLio._x_x_xxx__xx__x_xxx_x___.__xxx_xx_xx_xx__x_x__xx_;

public interface ILogger
{
    /// <summary>
    /// The compiler fills lineNumber with the calling source line unless the caller passes a value
    /// explicitly, so callers normally leave it out.
    /// </summary>
    void Debug(__x_xx_x_xxxxxxx_xx___ message,
        [CallerLineNumber] int lineNumber = 0);

    void Info(__x_xx_x_xxxxxxx_xx___ message,
        [CallerLineNumber] int lineNumber = 0);

    void Warning(__x_xx_x_xxxxxxx_xx___ message,
        [CallerLineNumber] int lineNumber = 0);

    void Error(__x_xx_x_xxxxxxx_xx___ message,
        [CallerLineNumber] int lineNumber = 0);
}
