/*
 * Adds short-named members to the logging API of this namespace: three default interface methods
 * forwarding to Error, Warn and Info, a shortcut for a message without arguments, and a shortcut
 * for LoggerProvider.GetLogger. A console-backed ILogger converts each message into a
 * WelreLio.Sys.Logging message and hands it to a ConsoleLogger with the caller's line.
 */
using System.Runtime.CompilerServices;

namespace WelreLio._xxxxxx__xx__xx_xxxxxx._x_x_x_x___x_______xxx__
{
    public partial interface ILogger
    {
        /// <summary>
        /// Default interface methods are reachable only through an ILogger-typed reference;
        /// lineNumber is handed on so the target records the shortcut's caller, not this line.
        /// </summary>
        void _x___x_x_xxx_xxx_xxx_x(LogMessage message, [CallerLineNumber] int lineNumber = 0) => Error(message, lineNumber);
        void _xxxxxx_xxx____________x(LogMessage message, [CallerLineNumber] int lineNumber = 0) => Warn(message, lineNumber);
        void ___xx__x__xx___x__x_x_x(LogMessage message, [CallerLineNumber] int lineNumber = 0) => Info(message, lineNumber);
    }

    /// <summary>
    /// Short name for <see cref="LogMessage.Create"/> without arguments.
    /// </summary>
    public static class _xx_x_x___x_xxx_xx_x_
    {
        /// <summary>
        /// Creates the message with the format alone, so it carries no arguments.
        /// </summary>
        public static LogMessage _xx_x___xx_____xxxxx_(string format) => LogMessage.Create(format);
    }

    /// <summary>
    /// Short name for <see cref="LoggerProvider.GetLogger"/>.
    /// </summary>
    public static class __x_xx__x_x____x____x_x_
    {
        public static ILogger ____x_______xx___x_xx_x(string name) => LoggerProvider.GetLogger(name);
    }

    /// <summary>
    /// The fallback logger: writes to the console through WelreLio.Sys.Logging.ConsoleLogger.
    /// </summary>
    public class _xx__x_x_lorlerix_xxx__x_xx : ILogger
    {
        private readonly Sys.Logging.ConsoleLogger _console;

        /// <summary>
        /// One console logger per instance, built from the given name at construction.
        /// </summary>
        public _xx__x_x_lorlerix_xxx__x_xx(string name) { _console = new Sys.Logging.ConsoleLogger(name); }

        public void Debug(LogMessage m, [CallerLineNumber] int lineNumber = 0) => _console.Debug(Convert(m), lineNumber);
        public void Info(LogMessage m, [CallerLineNumber] int lineNumber = 0) => _console.Info(Convert(m), lineNumber);
        public void Warn(LogMessage m, [CallerLineNumber] int lineNumber = 0) => _console.Warn(Convert(m), lineNumber);
        public void Error(LogMessage m, [CallerLineNumber] int lineNumber = 0) => _console.Error(Convert(m), lineNumber);

        /// <summary>
        /// Builds a fresh Sys.Logging message per call from the same format and argument array;
        /// nothing is formatted here.
        /// </summary>
        private static Sys.Logging.LogMessage Convert(LogMessage m) => Sys.Logging.LogMessage.Create(m.Format, m.Args);
    }
}
