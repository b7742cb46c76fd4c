/*
 * Hands out ILogger instances through a static factory that defaults to NLogLogger and can be
 * switched to ZLogger. SetLogFolder creates the folder and stores its path as a variable in the
 * active NLog configuration.
 */
using System;
using System.IO;
using NLog;
using NLog.Layouts;


namespace WelreLio.Common.Logging
{
    public static class LoggerProvider
    {
        /// <summary>
        /// Only loggers created after this call are affected, because GetLogger calls the factory
        /// each time it runs.
        /// </summary>
        public static void UseAlternateLogger()
        {
            loggerFactory = CreateAlternateLogger;
        }

        public static ILogger GetLogger(string name)
        {
            return loggerFactory(name);
        }

        public static void SetLogFolder(string folderPath)
        {
            Directory.CreateDirectory(folderPath);

            LogManager.Configuration.Variables[DecodeString("*\"3\u0014\u0017\u001D\0\u0002\nÁåáÿÂÜÀÄÄ", "")] = new SimpleLayout(folderPath);
        }

        private static ILogger CreateAlternateLogger(string name)
        {
            return new ZLogger(name);
        }

        /// <summary>
        /// XORs each char with (seed + 7·i) % 255, where seed is the sum of the first four key
        /// chars; with seed 100, index 2 is XORed with 114.
        /// </summary>
        private static string DecodeString(string value, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);

            return new string(chars);
        }

        private static ILogger CreateNLogLogger(string name)
        {
            return new NLogLogger(name);
        }

        private static Func<string, ILogger> loggerFactory = CreateNLogLogger;
    }
}
