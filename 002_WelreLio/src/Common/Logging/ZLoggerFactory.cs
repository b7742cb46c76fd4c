using System;
using System.IO;

namespace WelreLio.Common.Logging;

/// <summary>
/// This is added for performance. It's a simple factory class that calls the NLog Logger
/// if NLog is enabled. It tries to minimize the overhead of logging.
/// </summary>
public static class ZLoggerFactory
{
    static Func<string, ILogger> CreateLogger = new Func<string, ILogger>(CreateNLogger);

    /// <summary>
    /// Switches the factory to loggers that write to the console.
    /// </summary>
    public static void UseConsoleLogger()
    {
        CreateLogger = new Func<string, ILogger>(CreateZLogger);
    }

    /// <summary>
    /// Returns a logger with the name provided. 
    /// </summary>
    /// <param name="loggerName">Often use the name of the class or method calling the logger.</param>
    public static ILogger GetLogger(string loggerName)
    {
        return CreateLogger(loggerName);
    }

    /// <summary>
    /// Creates the directory if it doesn't exist, and sets the NLog
    /// logging directory variable to it.
    /// </summary>
    public static void ConfigureNLogDir(string cfgDir)
    {
        Directory.CreateDirectory(cfgDir);
        global::NLog.LogManager.Configuration.Variables["logdir"] = cfgDir;
    }

    private static ILogger CreateZLogger(string name)
    {
        return new ZLogger(name);
    }

    private static ILogger CreateNLogger(string name)
    {
        return new ZNLogger(name);
    }
}
