/*
 * Writes log lines to the console, each tagged with a level name, the logger's name and the
 * caller's line number. Info, Error, Debug and Catch differ only in the level string they pass to
 * Write, which fills the message template with its arguments when there are any.
 */
using System.Runtime.CompilerServices;

namespace WelreLio.Sys.Logging;

public class ConsoleLogger : ILogger
{
    private string _name = "";

    public ConsoleLogger(string name)
    {
        this._name = name;
    }

    /// <summary>
    /// Information 日志 Information logging
    /// </summary>
    /// <param name="message"></param>
    /// <param name="line"></param>
    public void Info(LogMessage message, [CallerLineNumber] int line = 0)
    {
        // The compiler supplies line from the call site, so callers normally leave it out.
        this.Write(Decrypt("®´ºU@", "ý!üÎ'\u0017[p2\u0005gª"), line, message);
    }

    /// <summary>
    /// Same routine as in HttpHelper: four key characters form a seed, and each position i is XORed
    /// with (seed + 7*i) % 255.
    /// </summary>
    private static string Decrypt(string text, string key)
    {
        char c = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] array = text.ToCharArray();
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = (char)(array[i] ^ (c + i * 7) % 255);
        }
        return new string(array);
    }

    /// <summary>
    /// Error 日志 Error logging
    /// </summary>
    /// <param name="message"></param>
    /// <param name="line"></param>
    public void Error(LogMessage message, [CallerLineNumber] int line = 0)
    {
        this.Write(Decrypt("àþññ", ":hM¹®\u0003"), line, message);
    }

    /// <summary>
    /// Debug 日志 Debug日志
    /// </summary>
    /// <param name="message"></param>
    /// <param name="line"></param>
    public void Debug(LogMessage message, [CallerLineNumber] int line = 0)
    {
        this.Write(Decrypt("0/'2", "âZaÈ:óm\r¯x^"), line, message);
    }

    /// <summary>
    /// 捕获日志 catch logging
    /// </summary>
    /// <param name="message"></param>
    /// <param name="line"></param>
    public void Catch(LogMessage message, [CallerLineNumber] int line = 0)
    {
        this.Write(Decrypt("jdo\u000B\u0019", "Ç8x¶Ù{ir\u0012q"), line, message);
    }

    private void Write(string level, int line, LogMessage message)
    {
        // flag records whether the formatted line was written. Without it, a failed format would
        // print nothing.
        bool flag = false;
        if (message.Args != null && message.Args.Length != 0)
        {
            try
            {
                // level is padded to five characters so the columns line up. string.Format throws
                // FormatException when the template refers to more arguments than were given, and
                // the catch below handles that.
                Console.WriteLine(Decrypt("l.X\u000CO\u001A:y2v!D0\tKýÚ®î¯Þ", ""), level.PadRight(5), this._name, line, string.Format(message.Template, message.Args));
                flag = true;
            }
            catch (Exception ex)
            {
                // Reports the formatting error, and the raw template is still printed below.
                Console.WriteLine(Decrypt(">úêõçêÌÃÝ\u009A¥½½¿³\u0083Ë\u009E\u0096fofxz\u001E\u000B", "Núñ@,ñs\u0088ç`URØ") + ex.Message);
            }
        }
        // Messages without arguments, and those whose formatting failed, print the raw template
        // instead.
        if (!flag)
        {
            Console.WriteLine(Decrypt("Dv0t'B\u0012A\n^ù¬Èá\u0093Õò\u0096Æ÷¶", "Å\u008CÅ'©z®Â"), level.PadRight(5), this._name, line, message.Template);
        }
    }
}
