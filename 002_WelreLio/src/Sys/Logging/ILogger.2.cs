/*
 * Declares four level-specific logging methods taking a LogRecord; the compiler fills line with
 * the caller's source line through CallerLineNumber.
 */
using System.Runtime.CompilerServices;


namespace WelreLio.Sys.Logging
{
	public interface ILogger
	{
        void Debug(LogRecord record, [CallerLineNumber] int line = 0);
        void Info(LogRecord record, [CallerLineNumber] int line = 0);
        void Warn(LogRecord record, [CallerLineNumber] int line = 0);
        void Error(LogRecord record, [CallerLineNumber] int line = 0);
	}
}
