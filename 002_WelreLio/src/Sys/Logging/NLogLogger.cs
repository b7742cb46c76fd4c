/*
 * Adapts ILogger to NLog: each level method passes its level, caller line and message to Write.
 * Write hands NLog a callback, so the text is built only when NLog calls it. The callback joins
 * decoded strings, the line number and the message. It uses Format as is when there are no
 * arguments and applies string.Format otherwise. If formatting throws, it uses the raw Format
 * followed by an extra decoded text.
 */
using System.Runtime.CompilerServices;
using NLog;

namespace WelreLio.Sys.Logging
{
    public class NLogLogger : ILogger
    {
        Logger logger;
        public NLogLogger(string name) => logger = LogManager.GetLogger(name);
        public void Debug(LogMessage message, [CallerLineNumber] int line = 0) => Write(LogLevel.Debug, line, message);
        public void Info(LogMessage message, [CallerLineNumber] int line = 0) => Write(LogLevel.Info, line, message);
        public void Warn(LogMessage message, [CallerLineNumber] int line = 0) => Write(LogLevel.Warn, line, message);
        public void Error(LogMessage message, [CallerLineNumber] int line = 0) => Write(LogLevel.Error, line, message);
        void Write(LogLevel level, int line, LogMessage message) => logger.Log(level, () =>
        {
            // With null or empty Args, string.Format is skipped, so braces in Format are printed
            // as they are instead of being parsed.
            if (message.Args == null || message.Args.Length == 0)
                return DecodeString("¼", "µ\u0097ó¦ûEJ\u0003EçoPY") + line.ToString() + DecodeString("ß©", "BSP\u009Cï\u0095") + message.Format;
            // string.Format throws when Format is malformed or refers to an index past the end of
            // Args. The catch turns that into a fallback text, so the logging call still succeeds.
            try
            {
                return DecodeString("=", "") + line.ToString() + DecodeString("³Õ", "°Y-·\\m\u0082") + string.Format(message.Format, message.Args);
            }
            catch
            {
                return DecodeString("c", "") + line.ToString() + DecodeString("Ú®", "6\u009B@u\t\u009C\"") + message.Format + DecodeString("æçþû\u0083\u009B\u0097\u0082\u0093cc`h\u0002J_BR!l=5\u0015H\r\u0013]èäõþÅÃ\u008EÑÉ¦ê¥·ÿ\u0087\u0083Ô\u009E{ithkOBZ\u001B&<\">0\u0002L \u000Eóááñ³âÄÀÔ¡³îÿö", "Ò®ôPv%Cæ\u008D\u0089");
            }
        });
        /// <summary>
        /// Uses the same transform as LoggerFactory.DecodeString: the seed is the sum of the key's
        /// first four chars, and char i is XORed with (seed + 7i) mod 255.
        /// </summary>
        static string DecodeString(string text, string key) {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = text.ToCharArray();
            for(var i = 0;i < chars.Length;i++)
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            return new string(chars);
        }
    }
}
