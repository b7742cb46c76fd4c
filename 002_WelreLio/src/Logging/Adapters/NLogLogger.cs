/*
 * Adapts ILogger to a named NLog logger and tags each entry with the caller's line number. The
 * four level methods pass their level and the compiler-supplied line to Write, which gives NLog a
 * callback, so the message text is built only when NLog invokes it.
 */
using NLog;
using System.Runtime.CompilerServices;

namespace WelreLio.Logging.Adapters;
public class NLogLogger(string name) : ILogger
{
    Logger logger = LogManager.GetLogger(name);

    public void Debug(LogMessage message, [CallerLineNumber] int line = default)
        => Write(LogLevel.Debug, line, message);
    public void Info(LogMessage message, [CallerLineNumber] int line = default)
        => Write(LogLevel.Info, line, message);
    public void Warn(LogMessage message, [CallerLineNumber] int line = default)
        => Write(LogLevel.Warn, line, message);
    public void Error(LogMessage message, [CallerLineNumber] int line = default)
        => Write(LogLevel.Error, line, message);


    void Write(LogLevel level, int line, LogMessage message)
        => logger.Log(level, () =>
        {
            // With no arguments the format is written verbatim, so literal braces in it need no
            // escaping.
            if (message.Args == null || message.Args.Length == 0)
            {
                return Decode("«", "\u0019\u0013VnQºH»Ë") + line.ToString() + Decode("\u001Ch", "yJ<Axü°ù") + message.Format;
            }

            try
            {
                return Decode("ç", "Vù#I\u0093m[\u0084") + line.ToString() + Decode("áã", "&¦¯@.|þè") +
                    string.Format(message.Format, message.Args);
            }
            catch
            {
                // If string.Format throws, for example on a malformed placeholder or an index past
                // the argument count, the raw format is logged so a bad format does not throw from
                // the log call.
                return Decode("\u0006", "") + line.ToString() + Decode("Q3", "¢Î÷¢r«ûcÖ\u0013xË´") +
                    message.Format + Decode("", "÷Z\u007FÆ\u0015;");
            }
        });

    static string Decode(string text, string key)
    {
        char seed=(char)(key[0]+key[1]+key[2]+key[3]);
        char[] chars=text.ToCharArray();
        for (int i=0;i<chars.Length;i++) {
            chars[i]=(char)(chars[i]^(seed+i*7)%255);
        }
        return new string(chars);
    }
}
