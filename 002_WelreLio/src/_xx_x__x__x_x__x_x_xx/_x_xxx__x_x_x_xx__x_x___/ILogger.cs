/*
 * Declares a four-method logger interface over its own message type, plus a factory whose private
 * SysLogger adapts that interface to a WelreLio.Sys.Logging logger found by name. Each call
 * converts the message into a Sys.Logging message and forwards it, with the line captured at the
 * interface call, to one of that logger's level methods.
 */
using System.Runtime.CompilerServices;

namespace WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___
{
    /// <summary>
    /// The logger this folder's console logger and its callers use.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// SysLogger maps this method to Info, the next to Warn, then Debug, then Error.
        /// </summary>
        void _x_x__xxxxx_xxxxxxx(__xxxxxxxx_____x_x_x__xx message, [CallerLineNumber] int lineNumber = 0);
        void _xxxxx_lorlerix___x__xxx__(__xxxxxxxx_____x_x_x__xx message, [CallerLineNumber] int lineNumber = 0);
        void ____xxxxx___xx__xx_x__x_(__xxxxxxxx_____x_x_x__xx message, [CallerLineNumber] int lineNumber = 0);
        void __xx__x_xxxxx_x_xxx__x_(__xxxxxxxx_____x_x_x__xx message, [CallerLineNumber] int lineNumber = 0);
    }

    /// <summary>
    /// A log message: a format and its arguments.
    /// </summary>
    public class __xxxxxxxx_____x_x_x__xx
    {
        public string _______x_x__x_xxx__x { get; set; }
        public object[] _x_lorlerix___x__x_x__xx_x_ { get; set; }

        /// <summary>
        /// Called with the format alone, params stores an empty argument array rather than null.
        /// </summary>
        public static __xxxxxxxx_____x_x_x__xx __xxxxxx_xx__x_xx_lorlerix_(string format, params object[] args)
        {
            return new __xxxxxxxx_____x_x_x__xx { _______x_x__x_xxx__x = format, _x_lorlerix___x__x_x__xx_x_ = args };
        }
    }

    /// <summary>
    /// Hands out loggers that write through WelreLio.Sys.Logging.
    /// </summary>
    public static class __x__x__x_xxx_lorlerix_x_x__
    {
        /// <summary>
        /// Builds a new SysLogger on every call; nothing is cached here.
        /// </summary>
        public static ILogger __x_x__xxx___x_xx_xx_xx(string name)
        {
            return new SysLogger(name);
        }

        private class SysLogger : ILogger
        {
            private readonly Sys.Logging.ILogger _logger;

            /// <summary>
            /// The Sys.Logging logger is looked up once, in the constructor, and kept for the
            /// adapter's life.
            /// </summary>
            public SysLogger(string name) { _logger = Sys.Logging.LoggerFactory.GetLogger(name); }

            /// <summary>
            /// The line is passed on explicitly so the Sys.Logging logger gets the caller's line,
            /// not a line inside this adapter.
            /// </summary>
            public void _x_x__xxxxx_xxxxxxx(__xxxxxxxx_____x_x_x__xx m, [CallerLineNumber] int line = 0) => _logger.Info(Convert(m), line);
            public void _xxxxx_lorlerix___x__xxx__(__xxxxxxxx_____x_x_x__xx m, [CallerLineNumber] int line = 0) => _logger.Warn(Convert(m), line);
            public void ____xxxxx___xx__xx_x__x_(__xxxxxxxx_____x_x_x__xx m, [CallerLineNumber] int line = 0) => _logger.Debug(Convert(m), line);
            public void __xx__x_xxxxx_x_xxx__x_(__xxxxxxxx_____x_x_x__xx m, [CallerLineNumber] int line = 0) => _logger.Error(Convert(m), line);

            /// <summary>
            /// Passes format and argument array on unchanged; this adapter does no formatting.
            /// </summary>
            private static Sys.Logging.LogMessage Convert(__xxxxxxxx_____x_x_x__xx m) => Sys.Logging.LogMessage.Create(m._______x_x__x_xxx__x, m._x_lorlerix___x__x_x__xx_x_);
        }
    }
}
