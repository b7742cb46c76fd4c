/*
 * Four logging methods, one for each severity level, each taking a LogMessage.
 */
namespace WelreLio.Common.Logging {
    public interface ILogger {
        /// <summary>
        /// CallerLineNumber makes the compiler fill in the caller's source line, so callers
        /// normally leave lineNumber out.
        /// </summary>
        void Debug(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0);
         void Info(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0);
         void Warn(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0);
         void Error(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0);
    }
}
