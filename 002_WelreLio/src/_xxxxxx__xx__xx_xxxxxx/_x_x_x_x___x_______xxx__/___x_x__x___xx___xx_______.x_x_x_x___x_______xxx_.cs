/*
 * Hands out ILogger instances through a replaceable static factory that creates NLog-backed
 * loggers by default. UseFallbackLogger swaps in a different factory, so it has to be called
 * before the loggers it should affect are requested. SetRootDirectory creates a folder and stores
 * its path in an NLog configuration variable whose name is kept encoded. NLogLogger builds each
 * message lazily and puts the caller's line number in front of it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using WelreLio._xxxxxx__xx__xx_xxxxxx._x_x_x_x___x_______xxx__;
using WelreLio._xxxxxx__xx__xx_xxxxxx;
using System.IO;

namespace WelreLio._xxxxxx__xx__xx_xxxxxx._x_x_x_x___x_______xxx__
{
    public static class LoggerProvider
    {
        /// <summary>
        /// Only loggers requested after this call use the fallback; instances already returned keep
        /// their NLog backing.
        /// </summary>
        public static void UseFallbackLogger()
        {
            s_loggerFactory = CreateFallbackLogger;
        }

        public static ILogger GetLogger(string classType)
        {
            return s_loggerFactory(classType);
        }

        public static void SetRootDirectory(string rootPath)
        {
            // Creating the folder first, which does nothing if it already exists, means the path
            // stored below always names an existing directory.
            System.IO.Directory.CreateDirectory(rootPath);
            NLog.LogManager.Configuration.Variables[DecodeString("\u009F\u0095eFecnPXwS3-,\"2\u0016\u0012", "%8+kwÔq")] = rootPath;
        }

        private static ILogger CreateFallbackLogger(string name)
        {
            return new _xx__x_x_lorlerix_xxx__x_xx(name);
        }

        private static ILogger CreateNLogLogger(string name)
        {
            return new NLogLogger(name);
        }

        private static string DecodeString(string text, string key)
        {
            // The mask base is the sum of the key's first four chars, so each key must have at
            // least four characters.
            char s = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (Int32 i = 0; i < chars.Length; i++)
            {
                // Each char is XORed with (s + 7·i) % 255; with s = 100 the masks for i = 0, 1, 2
                // are 100, 107, 114. Running the same key over the output again restores the
                // input.
                chars[i] = (Char)(chars[i] ^ (s + i*7)%255);
            }
            return new String(chars);
        }

        /// <summary>
        /// Default factory; GetLogger calls whichever delegate is stored here at the moment of the
        /// call.
        /// </summary>
        private static Func<string, ILogger> s_loggerFactory = CreateNLogLogger;
    }

    public class LogMessage
    {
        public string Format { get; set; }
        public object[] Args { get; set; }

        public static LogMessage Create(string format, params object[] args)
        {
            return new LogMessage {Format = format, Args = args};
        }
    }

    /// <summary>
    /// ILogger that forwards every level to a named NLog logger through one shared Write path.
    /// </summary>
    public class NLogLogger : ILogger
    {
        private NLog.Logger m_logger = null;

        public NLogLogger(string name)
        {
            this.m_logger = NLog.LogManager.GetLogger(name);
        }

        /// <summary>
        /// CallerLineNumber makes the compiler supply the calling line, which Write places in front
        /// of the text.
        /// </summary>
        public void Debug(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] Int32 lineNumber = 0)
        {
            this.Write(NLog.LogLevel.Debug, lineNumber, message);
        }

        public void Info(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] Int32 lineNumber = 0)
        {
            this.Write(NLog.LogLevel.Info, lineNumber, message);
        }

        public void Warn(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] Int32 lineNumber = 0)
        {
            this.Write(NLog.LogLevel.Warn, lineNumber, message);
        }

        public void Error(LogMessage message, [System.Runtime.CompilerServices.CallerLineNumber] Int32 lineNumber = 0)
        {
            this.Write(NLog.LogLevel.Error, lineNumber, message);
        }

        private void Write(NLog.LogLevel level, Int32 lineNumber, LogMessage message)
        {
            // The generator delegate runs only when NLog actually emits at this level, so filtered
            // messages are never formatted.
            this.m_logger.Log(level,
                new NLog.LogMessageGenerator(() =>
                                             {
                                                 // With no arguments Format is used word for word, so
                                                 // braces in it need no escaping.
                                                 if (message.Args == null || message.Args.Length == 0)
                                                     return Decode("U", "\u0094k\u001BòÃ") + (lineNumber).ToString() + Decode("x\u000C", "M\u0099ÊsG\u008ExQ%3ú^") + message.Format;
                                                 // A format string that does not match Args makes
                                                 // String.Format throw FormatException.
                                                 try
                                                 {
                                                     return Decode("p", "") + (lineNumber).ToString() + Decode("y\u000B", "ÕÞê\u0084¡Iþü") + String.Format(message.Format, message.Args);
                                                 }
                                                 catch
                                                 {
                                                     // Instead of losing the entry, the raw format text
                                                     // is logged with an encoded suffix added to it.
                                                     return Decode("á", "") + (lineNumber).ToString() + Decode("\u000Fy", "êË>]Õ") + message.Format + Decode("\u009Fìçôº\u0090\u008E\u0085\u009A\u009Bhyg;AFE[Ze\"<.A\n\nV\u0011ëìõüÄ\u0087ÊÀÙã¾¾ø¾\u0088Í\u0091\u0083`oalvIC\u0014_7;999E?\u0007\u0008èæè¸ÛËÙßØ´çäÿ", "\u000C¸#×");
                                                 }
                                             }));
        }

        /// <summary>
        /// Same scheme as LoggerProvider.DecodeString, so text and key pairs can be used in either
        /// class.
        /// </summary>
        private static string Decode(string text, string key)
        {
            char s = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (Int32 i = 0; i < chars.Length; i++)
            {
                chars[i] = (Char)(chars[i] ^ (s + i*7)%255);
            }
            return new String(chars);
        }
    }
}
