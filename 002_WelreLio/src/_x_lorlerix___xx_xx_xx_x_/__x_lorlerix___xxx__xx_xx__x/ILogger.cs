/*
 * Declares a four-method logger interface over its own message type, plus a factory whose private
 * SysLogger adapts that interface to a WelreLio.Sys.Logging logger found by name. Every call
 * converts the message into a Sys.Logging message and forwards it, with the line captured at the
 * interface call, to one of that logger's level methods.
 */
using System.Runtime.CompilerServices;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x
{
    /// <summary>
    /// The logger this folder's ConsoleLogger and its callers use.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// SysLogger maps this method to Info, the next to Error, then Debug, then Warn.
        /// </summary>
        void ___x_x_x___xx_x_xxx___x_(_x__x_lorlerix__xx_x__x_xx_ message, [CallerLineNumber] int line = 0);
        void _x__xxx___xx_xxx_x__xx_x(_x__x_lorlerix__xx_x__x_xx_ message, [CallerLineNumber] int line = 0);
        void _xx_x_xx____xxxxxx_x_xx_(_x__x_lorlerix__xx_x__x_xx_ message, [CallerLineNumber] int line = 0);
        void ___xx_____xx__xx_x_xx_x_(_x__x_lorlerix__xx_x__x_xx_ message, [CallerLineNumber] int line = 0);
    }

    /// <summary>
    /// A log message: a format and its arguments.
    /// </summary>
    public class _x__x_lorlerix__xx_x__x_xx_
    {
        public string __x____xx__x_x_xx_xxxxxx { get; set; }
        public object[] _x____x__x_xx___xx__xxx_ { get; set; }

        /// <summary>
        /// Called with the format alone, params stores an empty argument array rather than null.
        /// </summary>
        public static _x__x_lorlerix__xx_x__x_xx_ ________x___xx_____x_x_(string format, params object[] args)
        {
            return new _x__x_lorlerix__xx_x__x_xx_ { __x____xx__x_x_xx_xxxxxx = format, _x____x__x_xx___xx__xxx_ = args };
        }
    }

    /// <summary>
    /// Hands out loggers that write through WelreLio.Sys.Logging.
    /// </summary>
    public static class ______xx_x__x__lorlerix_xxx
    {
        /// <summary>
        /// Builds a new SysLogger on every call; nothing is cached here.
        /// </summary>
        public static ILogger _lorlerix_x_lorlerix_xx_x__xx(string name)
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
            public void ___x_x_x___xx_x_xxx___x_(_x__x_lorlerix__xx_x__x_xx_ m, [CallerLineNumber] int line = 0) => _logger.Info(Convert(m), line);
            public void _x__xxx___xx_xxx_x__xx_x(_x__x_lorlerix__xx_x__x_xx_ m, [CallerLineNumber] int line = 0) => _logger.Error(Convert(m), line);
            public void _xx_x_xx____xxxxxx_x_xx_(_x__x_lorlerix__xx_x__x_xx_ m, [CallerLineNumber] int line = 0) => _logger.Debug(Convert(m), line);
            public void ___xx_____xx__xx_x_xx_x_(_x__x_lorlerix__xx_x__x_xx_ m, [CallerLineNumber] int line = 0) => _logger.Warn(Convert(m), line);

            /// <summary>
            /// Passes format and argument array on unchanged; no formatting happens in this
            /// adapter.
            /// </summary>
            private static Sys.Logging.LogMessage Convert(_x__x_lorlerix__xx_x__x_xx_ m) => Sys.Logging.LogMessage.Create(m.__x____xx__x_x_xx_xxxxxx, m._x____x__x_xx___xx__xxx_);
        }
    }
}
