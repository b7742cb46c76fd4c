/*
 * Declares the four-level logger interface of this namespace, whose line parameter the compiler
 * fills with the caller's line number, and a console-backed implementation that rebuilds each
 * message as a WelreLio.Sys.Logging message before handing it on with that same line.
 */
using System.Runtime.CompilerServices;

namespace WelreLio.Logging.Adapters;

public interface ILogger
{
    void Debug(LogMessage message, [CallerLineNumber] int line = default);
    void Info(LogMessage message, [CallerLineNumber] int line = default);
    void Warn(LogMessage message, [CallerLineNumber] int line = default);
    void Error(LogMessage message, [CallerLineNumber] int line = default);
}

/// <summary>
/// The logger <see cref="NLogBootstrap.UseNamedLoggers"/> switches to: writes to the console
/// through WelreLio.Sys.Logging.ConsoleLogger.
/// </summary>
public class NamedLogger(string name) : ILogger
{
    /// <summary>
    /// One console logger per instance, created from the primary-constructor name when the instance
    /// is built.
    /// </summary>
    readonly Sys.Logging.ConsoleLogger console = new(name);

    public void Debug(LogMessage message, [CallerLineNumber] int line = default) => console.Debug(Convert(message), line);
    public void Info(LogMessage message, [CallerLineNumber] int line = default) => console.Info(Convert(message), line);
    public void Warn(LogMessage message, [CallerLineNumber] int line = default) => console.Warn(Convert(message), line);
    public void Error(LogMessage message, [CallerLineNumber] int line = default) => console.Error(Convert(message), line);

    /// <summary>
    /// Copies format and argument array as they are into a new message on every call; no formatting
    /// happens here.
    /// </summary>
    static Sys.Logging.LogMessage Convert(LogMessage message) => Sys.Logging.LogMessage.Create(message.Format, message.Args);
}
