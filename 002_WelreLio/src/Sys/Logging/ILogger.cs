/*
 * Declares a four-level logging contract in which each method takes a LogMessage and the caller's
 * line number, filled in automatically when the argument is left out.
 */
using System.Runtime.CompilerServices;

namespace WelreLio.Sys.Logging
{
    public interface ILogger
    {
        void Debug(LogMessage message, [CallerLineNumber] int line = 0);
        void Info(LogMessage message, [CallerLineNumber] int line = 0);
        void Warn(LogMessage message, [CallerLineNumber] int line = 0);
        void Error(LogMessage message, [CallerLineNumber] int line = 0);
    }
}
