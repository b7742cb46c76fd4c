namespace WelreLio.Common.Logging;

/// <summary>
/// Turns our custom log messages into single strings.
/// </summary>
public class ZLogMessage
{
    /// <summary>
    /// This formats the non-interpolated message, containing replacable
    /// parameters. All loggers should use this in order to create just
    /// one string.
    /// </summary>
    public string Format { get; set; }

    /// <summary>
    /// The loggers apply this to format. This is called precisely once, and
    /// so we can test to help verify we have only one log message per statement,
    /// i.e. no repetitive formatting and string concatinations going on.
    /// </summary>
    public object[] Parameters { get; set; }

    public static ZLogMessage C(string msg, params object[] args)
    {
        return new ZLogMessage()
        {
            Format = msg.ReplaceLineEndings(),
            Parameters = args
        };
    }
}
