/*
 * Pairs a composite format string with its arguments; Create normalizes the format's line endings
 * first.
 */
namespace WelreLio.Logging.Adapters;

public class LogMessage
{
    public string Format { get; set; } = default!;
    public object[] Args { get; set; } = default!;

    public static LogMessage Create(string format, params object[] args)
        => new() { Format = format.ReplaceLineEndings(), Args = args };
}
