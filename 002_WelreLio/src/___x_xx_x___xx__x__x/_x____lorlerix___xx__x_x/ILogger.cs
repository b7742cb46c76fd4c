/*
 * Declares a four-method logger interface over its own message type, plus a factory whose private
 * SysLogger adapts that interface to a WelreLio.Sys.Logging logger looked up by name. Each call
 * converts the message into a Sys.Logging message and forwards it, with the line captured at the
 * interface call, to one of that logger's level methods.
 */
using System.Runtime.CompilerServices;

namespace WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x
{
    /// <summary>
    /// The logger this folder's console logger and its callers use.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// SysLogger maps this method to Info, the next to Debug, then Warn, then Error.
        /// </summary>
        void _xx_x_lorlerix_xx___x____xx(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0);
        void __xxx_xxx_x_xxxxx_xx__xx(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0);
        void _lorlerix_x_xxxxxxx__x_x_x_(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0);
        void ________x_xxx___x__xxxxx(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0);
    }

    /// <summary>
    /// A log message: a format and its arguments.
    /// </summary>
    public class _____xx__x___x_x__x_x
    {
        public string _xxx_x_x__xx_xxxxxx_lorlerix { get; set; }
        public object[] ___x____xxx_x__x_xx_xxx_ { get; set; }

        /// <summary>
        /// Called with the format alone, params stores an empty argument array rather than null.
        /// </summary>
        public static _____xx__x___x_x__x_x _x___xx_x_x_x_xx__xxxxxx(string format, params object[] args)
        {
            return new _____xx__x___x_x__x_x { _xxx_x_x__xx_xxxxxx_lorlerix = format, ___x____xxx_x__x_xx_xxx_ = args };
        }
    }

    /// <summary>
    /// Hands out loggers that write through WelreLio.Sys.Logging.
    /// </summary>
    public static class _x_lorlerix_xxxxxxxxx_x__x_x
    {
        /// <summary>
        /// Builds a new SysLogger on every call; nothing is cached here.
        /// </summary>
        public static ILogger _x___xx__x___x_xx_xx__x(string name)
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
            public void _xx_x_lorlerix_xx___x____xx(_____xx__x___x_x__x_x m, [CallerLineNumber] int line = 0) => _logger.Info(Convert(m), line);
            public void __xxx_xxx_x_xxxxx_xx__xx(_____xx__x___x_x__x_x m, [CallerLineNumber] int line = 0) => _logger.Debug(Convert(m), line);
            public void _lorlerix_x_xxxxxxx__x_x_x_(_____xx__x___x_x__x_x m, [CallerLineNumber] int line = 0) => _logger.Warn(Convert(m), line);
            public void ________x_xxx___x__xxxxx(_____xx__x___x_x__x_x m, [CallerLineNumber] int line = 0) => _logger.Error(Convert(m), line);

            /// <summary>
            /// Passes format and argument array on unchanged; this adapter does no formatting.
            /// </summary>
            private static Sys.Logging.LogMessage Convert(_____xx__x___x_x__x_x m) => Sys.Logging.LogMessage.Create(m._xxx_x_x__xx_xxxxxx_lorlerix, m.___x____xxx_x__x_xx_xxx_);
        }
    }
}
