/*
 * Adapts NLog's Logger to ILogger. Each level method forwards to Write, which gives NLog a
 * generator that builds the text, prefixed with the caller's line number, only when that level is
 * written. If string.Format throws, the generator falls back to the raw format text.
 */
using System.Runtime.CompilerServices;
using NLog;


namespace WelreLio.Common.Logging {
    public class NLogLogger : ILogger {
        private Logger logger;

        public NLogLogger(string name) {
            logger = LogManager.GetLogger(name);
        }
        public void Debug(LogMessage message, [CallerLineNumber] int lineNumber = 0) {
            Write(LogLevel.Debug, lineNumber, message);
        }
        public void Info(LogMessage message, [CallerLineNumber] int lineNumber = 0) {
            Write(LogLevel.Info, lineNumber, message);
        }

        public void Warn(LogMessage message, [CallerLineNumber] int lineNumber = 0) {
            Write(LogLevel.Warn, lineNumber, message);
        }

        public void Error(LogMessage message, [CallerLineNumber] int lineNumber = 0) {
            Write(LogLevel.Error, lineNumber, message);
        }

        private void Write(LogLevel level, int lineNumber, LogMessage message) {
            logger.Log(level, new LogMessageGenerator(() => {
                // With no arguments, Format is used as it stands, so braces in it need no
                // escaping.
                if(message.Args == null || message.Args.Length == 0)
                    return DecodeString("æ", "") + lineNumber + DecodeString("ce", "h¡¹zb'\u0005ZººÀÈ") + message.Format;
                try {
                    return DecodeString("·", "") + lineNumber + DecodeString("\u0003E", "¥agï¶8$\u0015Pù") + string.Format(message.Format, message.Args);
                } catch {
                    return DecodeString("&", "\nÚ¢õ\u000Bgý\u001B\u0084Q!÷") + lineNumber + DecodeString("´Ð", "îoc(É²á]÷í") + message.Format + DecodeString("c`{x>\u0014\n\u0001\u0016ççää¾ÆÃÆÖ¥è¡¹©Ä\u0089\u0097Ùmghqx@\u000BVL%g::|\u0002\u0004Q\u001D\u0007åèäïËÆÞ\u0097Ú°¾º´\u0086È¼\u0082\u008Flbt4gG][\\0kxs", "62ª0´8\u0091á\u0084");
                }
            }));
        }

        /// <summary>
        /// Same XOR scheme as LoggerProvider: char i is XORed with (seed + 7·i) % 255, where seed
        /// is the sum of the first four key chars.
        /// </summary>
        private static string DecodeString(string value, string key) {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);

            return new string(chars);
        }
    }
}
