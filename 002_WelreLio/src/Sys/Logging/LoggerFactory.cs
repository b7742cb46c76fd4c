/*
 * Hands out ILogger instances by name through a replaceable creator delegate, and can point an
 * NLog configuration variable at a folder. GetLogger uses NLogLogger until UseAlternativeLoggers
 * switches later calls to the other implementation; loggers created earlier keep their type.
 * SetLogDirectory creates the folder first and then stores it as a layout under a variable name
 * produced by DecodeString.
 */
using System;
using System.IO;
using NLog;
using NLog.Layouts;

namespace WelreLio.Sys.Logging
{
    public static class LoggerFactory
    {
        public static void UseAlternativeLoggers() => loggerCreator = CreateAlternativeLogger;
        public static ILogger GetLogger(string name) => loggerCreator(name);
        public static void SetLogDirectory(string directory)
        {
            Directory.CreateDirectory(directory);
            LogManager.Configuration.Variables[DecodeString("Õ¯\u00A0\u0081\u00A0¨\u0093\u009F\u0085¼iukvhLXH", "è\u001F@q1\u008D{ìrÛj")] = (SimpleLayout)directory;
        }
        /// <summary>
        /// Sums the key's first four chars into a char seed, so the key needs at least four chars
        /// and the sum wraps at 65536. It then XORs char i with (seed + 7i) mod 255; for example,
        /// seed 300 gives masks 45, 52 and 59 for i = 0, 1 and 2.
        /// </summary>
        static string DecodeString(string text, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = text.ToCharArray();
            for(var i = 0;i < chars.Length;i++)
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            return new string(chars);
        }
        static ILogger CreateAlternativeLogger(string name) => new ___x_x___x____xxx__x__x(name);
        static ILogger CreateNLogLogger(string name) => new NLogLogger(name);
        /// <summary>
        /// Initialized to the NLog-backed creator, and replaced only by UseAlternativeLoggers.
        /// </summary>
        static Func<string, ILogger> loggerCreator = CreateNLogLogger;
    }
}
