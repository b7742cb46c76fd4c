/*
 * Pairs a composite format string with its arguments; Create normalizes the format's line endings
 * to the platform's and needs a non-null format.
 */
namespace WelreLio.Sys.Logging;

public class LogMessage
{ 
    public string Format { get; set; }
    
    public object[] Args { get; set; }

    public static LogMessage Create(
        string format, params object[] args)
    {
        return new LogMessage
        { 
            Format = format.ReplaceLineEndings( ),
            Args = args
        };
    }
}
