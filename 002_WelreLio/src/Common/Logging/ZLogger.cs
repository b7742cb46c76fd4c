/*
 * Writes log entries to the console for one named logger. Each level method passes a decoded level
 * label, the caller's line number and the message to Save, which prints one line: the label padded
 * to five characters, the logger name, the line and the text. Parameters are substituted only when
 * present and formatting succeeds; otherwise the raw format string is printed.
 */
using System;

namespace WelreLio.Common.Logging;

public class ZLogger : ILogger
{
    /// <summary>
    /// Set once by the constructor and printed in every line.
    /// </summary>
    private string _logName = "";

    public ZLogger(string name)
    {
        _logName = name;
    }

    public void LogDebug(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        Save(Decode("±¹F^U", "¶22ÚüXüÔ\u0099ÍB\u0013"), lineNumber, zMsg);
    }

    public void LogInfo(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        Save(Decode("\u001F\u0013\"$", "_\u009E8 \u0016y"), lineNumber, zMsg);
    }

    public void LogWarning(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        Save(Decode("ex\u0012\t", "_øÓ\u0006_c"), lineNumber, zMsg);
    }

    public void LogError(ZLogMessage zMsg, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
        Save(Decode("³¯WCA", "»\u009AÉÖ\u0086."), lineNumber, zMsg);
    }

    /// <summary>
    /// The caller's line number is passed on explicitly; otherwise the inner call would record this
    /// line instead.
    /// </summary>
    public void Debug(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogDebug(ZLogMessage.C(message.Format, message.Args), lineNumber);
    public void Info(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogInfo(ZLogMessage.C(message.Format, message.Args), lineNumber);
    public void Warn(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogWarning(ZLogMessage.C(message.Format, message.Args), lineNumber);
    public void Error(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) => LogError(ZLogMessage.C(message.Format, message.Args), lineNumber);

    private void Save(string logMsg, int lineNumber, ZLogMessage zMsg)
    {
        var success = false;
        // Null or empty parameters skip string.Format, so braces in a plain message are never
        // parsed.
        if (zMsg.Parameters != null &&  zMsg.Parameters.Length > 0)
        {
            try
            {
                Console.WriteLine(Decode("§Ó\u0097Ñ\u0084 |?h<_\njC\r;\u0010t Q\u0014", ""),
                logMsg.PadRight(5),
                _logName,
                lineNumber,
                string.Format(zMsg.Format, zMsg.Parameters)
                );
                success = true;
            }
            catch (Exception ex)
            {
                // After a format failure this line is printed and success stays false, so the
                // unformatted message is printed after it.
                Console.WriteLine(Decode("äÐÌÓÍ°¢½·À\u0083\u009B\u0087\u0095jl2uO@I\\R$pq", "6ë6IÓX") + ex.Message);
            }
        }

        if (!success)
        {
            Console.WriteLine("{0} {1}:{2}: {3}",
                logMsg.PadRight(5),
                _logName,
                lineNumber,
                zMsg.Format);
        }
    }

    /// <summary>
    /// Each character is XORed with (seed + 7*i) % 255, where seed is the sum of the key's first
    /// four characters; for i = 2 the mask is (seed + 14) % 255.
    /// </summary>
    private static string Decode(string text, string key)
    {
        var seed = (char)(key[0] + key[1] + key[2] + key[3]);
        var chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
        }
        return new string(chars);
    }
}
