/*
 * Declares a four-method logger interface whose line parameter the compiler fills with the
 * caller's line, and a plain mutable message holder of a format string and its argument array.
 */
using System.Runtime.CompilerServices;

namespace WelreLio.WebSite.Logging
{
    public interface ILogger
    {
        void e(LogMessage message, [CallerLineNumber] int line = 0);
        void i(LogMessage message, [CallerLineNumber] int line = 0);
        void w(LogMessage message, [CallerLineNumber] int line = 0);
        void d(LogMessage message, [CallerLineNumber] int line = 0);
    }

    public class LogMessage
    {
        public string Format { get; set; }
        public object[] Args { get; set; }
    }
}
