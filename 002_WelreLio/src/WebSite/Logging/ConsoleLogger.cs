/*
 * Writes log messages to the console, one method per level. Each method passes a fixed level label
 * and the caller's line number, filled in by CallerLineNumber, to write. Each line carries the
 * level padded to five characters, the name given to the constructor, that line number and the
 * message.
 */
using System;
using System.Runtime.CompilerServices;

namespace WelreLio.WebSite.Logging
{
    public class ConsoleLogger : ILogger
    {
        private string _name = "";

        public ConsoleLogger(string name)
        {
            _name = name;
        }

        public void e(LogMessage message, [CallerLineNumber] int line = 0)
        {
            write(toOrigin("LJTHc", "m¦3À"), line, message);
        }

        public void i(LogMessage message, [CallerLineNumber] int line = 0)
        {
            write(toOrigin("", ""), line, message);
        }

        public void w(LogMessage message, [CallerLineNumber] int line = 0)
        {
            write(toOrigin("\u0004\u001B3&", ""), line, message);
        }

        public void d(LogMessage message, [CallerLineNumber] int line = 0)
        {
            write(toOrigin("3/ÖÄÀ", "l¡X\u0010Äó°\u008A"), line, message);
        }

        /// <summary>
        /// Formats Format with Args when Args is non-empty. If string.Format throws, the error is
        /// printed and the unformatted Format is written as well, so each call writes at least one
        /// line.
        /// </summary>
        private void write(string level, int line, LogMessage message)
        {
            bool written = false;
            if (message.Args != null && message.Args.Length != 0)
            {
                try
                {
                    Console.WriteLine(toOrigin("Z\u0018R\u0016Ad0c$@\u001BN.\u0007±÷Ì¸ä\u0095Ð", ""),
                        new object[] { level.PadRight(5), _name, line, string.Format(message.Format, message.Args) });
                    written = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(toOrigin("\u008F©»º\u0096\u0099\u009D\u0094m*ummOCS\u001B.&707\u000B\u000BIZ", "") + ex.Message);
                }
            }
            if (!written)
            {
                Console.WriteLine(toOrigin("³ÿ«ý\u0098Ë\u0089È|(s6F_\u0019Od`<}(", "Çøõ\u0012¯\u009A,¥"),
                    new object[] { level.PadRight(5), _name, line, message.Format });
            }
        }

        /// <summary>
        /// Same transform as in Link: character i is XORed with (sum of the key's first four
        /// characters + 7*i) % 255.
        /// </summary>
        private static string toOrigin(string text, string key)
        {
            char shift = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((shift + i * 7) % 255));
            }
            return new string(chars);
        }
    }
}
