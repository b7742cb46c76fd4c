/*
 * Creates loggers through a replaceable factory: GetLogger calls whichever factory is current,
 * which is the NLog-backed one by default and FallbackLogger after UseFallbackLogger. NLogLogger
 * prefixes each message with the caller's line number and formats a LogMessage lazily, only when
 * NLog asks for the text. LogMessage carries a composite format string and its arguments.
 * SetLogDirectory creates the folder and stores its path in an NLog configuration variable.
 */
using System.IO;

namespace WelreLio.Sys.Logging;

public static class LoggingService
{
    /// <summary>
    /// Affects only later GetLogger calls; loggers already handed out keep their type.
    /// </summary>
    public static void UseFallbackLogger()
    {
loggerFactory = CreateFallbackLogger;
    }
    public static ILogger GetLogger(string name)
    {
        return loggerFactory(name);
    }
    public static void SetLogDirectory(string directory)
    {
        // CreateDirectory also succeeds when the folder already exists, and it runs first so NLog
        // is pointed at a folder that exists.
        Directory.CreateDirectory(directory);
        NLog.LogManager.Configuration.Variables[Unscramble("\u0098\u0094dEdloSYpR0,3#1\u0017\u0015", "\u001Fü,¬=Ê\u0007")] = (NLog.Layouts.Layout)directory;
    }
    private static ILogger CreateFallbackLogger(string name)
    {
        return new FallbackLogger(name);
    }
    private static ILogger CreateNLogLogger(string name)
    {
        return new NLogLogger(name);
    }
    private static string Unscramble(string text, string key)
    {
        char a = (char) ((int) key[0] + (int) key[1] + (int) key[2] + (int ) key[3]);
        char[] c = text.ToCharArray();
        for (int i = 0; i < c.Length; i++)
            c[i] = (char) ((int) c[i] ^ ((int) a + i * 7) % 255);
        return new string(c);
    }
    /// <summary>
    /// Starts as the NLog factory, so GetLogger returns NLog loggers until UseFallbackLogger
    /// replaces it.
    /// </summary>
    private static System.Func<string, ILogger> loggerFactory = CreateNLogLogger;
}
public class LogMessage
{
    public string Format { get; set; }
    public object[] Args { get; set; }

    /// <summary>
    /// Line endings in format are normalised to Environment.NewLine; when args is empty, Write
    /// never calls string.Format.
    /// </summary>
    public static LogMessage Create(string format, params object[] args)
    {
        return new LogMessage
        {
            Format = format.ReplaceLineEndings(),
            Args = args
        };
    }
}
public class NLogLogger : ILogger
{
    private NLog.Logger logger;

    public NLogLogger(string name)
    {
        logger = NLog.LogManager.GetLogger(name);
    }
    /// <summary>
    /// CallerLineNumber fills line with the caller's source line, so callers pass only the message.
    /// </summary>
    public void Debug(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        Write(NLog.LogLevel.Debug, line, message);
    }
    public void Info(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        Write(NLog.LogLevel.Info, line, message);
    }
    public void Warn(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        Write(NLog.LogLevel.Warn, line, message);
    }
    public void Error(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {
        Write(NLog.LogLevel.Error, line, message);
    }
    private void Write(NLog.LogLevel level, int line, LogMessage message)
    {
        // NLog runs the lambda only when it emits at this level, so a filtered level never pays
        // for formatting.
        logger.Log(level, () =>
        {
            // Without args the format is used verbatim, so braces in it are not read as
            // placeholders.
            if(message.Args == null || message.Args.Length == 0)
                return Unscramble("\u0096", "\u0006Ù\u0018ÕDéþÌ$\u0097&wfF") + line.ToString() + Unscramble("J>", "") + message.Format;
            try
            {
                return Unscramble("$", "\u007FÖÃe÷û/\u008FG&«`¯") + line.ToString() + Unscramble("*^", "") +
                    string.Format(message.Format, message.Args);
            }
            catch
            {
                // Any exception from string.Format, such as a placeholder index beyond the length
                // of Args, ends up here; the raw format is then logged with a fixed suffix, and
                // the exception does not reach the caller.
                return Unscramble("J", "«h\u0085wì") + line.ToString() + Unscramble("Ì¸", "aF.»\u008F£ýæ;ÃQßÒW") +
                    message.Format + Unscramble("×Ô,-uiE\\]RP1?s9\u000E\u001D\u0003\u0012]êäæ¹ÂÂ\u008EÙÓ¤\u00AD´¼ÿ\u0082\u0098\u0091Ûwe1yq\u0006HLX'9$>1\u000BL\u0017\u000Fóááñ½÷ßÀÐ®\u00A0à\u0093³\u0091\u0087\u0090\u008C -$", "\u0006SÀÝ");
            }
        });
    }
    private static string Unscramble(string text, string key)
    {
        char a = (char) ((int) key[0] + (int) key[1] + (int) key[2] +
            (int) key[3]);
        char[] c = text.ToCharArray();
        for (int i = 0; i < c.Length; i++)
            c[i] = (char) ((int) c[i] ^ ((int) a + i * 7) % 255);
        return new string(c);
    }
}
