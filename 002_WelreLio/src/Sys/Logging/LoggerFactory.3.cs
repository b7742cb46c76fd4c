/*
 * Hands out ILogger instances through a swappable creator delegate, which is NLog-backed by
 * default. UseAlternateLogger replaces the delegate, so only loggers obtained afterwards use the
 * other implementation. SetLogDirectory creates the folder and publishes it as an NLog
 * configuration variable.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Targets;


namespace WelreLio.Sys.Logging
{
	public static class LoggerFactory
	{
		public static void UseAlternateLogger ()
			=> loggerCreator =
			   CreateAlternateLogger;

		public static ILogger GetLogger(string name)
			=> loggerCreator(name);

		public static void SetLogDirectory(string directory)
		{
			Directory.CreateDirectory(directory);
			// The folder is created first, then stored as a layout variable whose name comes from
			// Decode.
			LogManager.Configuration.Variables[Decode("", "\x0083?\u00d0\x0007!")] = (NLog.Layouts.SimpleLayout)directory;
		}

		/// <summary>
		/// Each char is XORed with (seed + 7i) mod 255, where seed is the sum of key's first four
		/// chars, so key needs at least four characters.
		/// </summary>
		private static string Decode(string text, string key)
		{
			var seed = (char)(key[0] + key[1] + key[2] + key[3]);
			var chars = text.ToCharArray();
			for (var i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)(chars[i] ^ (seed + i * 7) % 0xff);
			}

			return new string(chars);
		}

		#region private static

		// Factory methods
		private static ILogger CreateAlternateLogger(string? name)
			=> new _____xx__x_xx__xx_xxx__(name);

		private static ILogger CreateNLogLogger(string? name)
			=> new NLogLogger(name);

		/// <summary>
		/// GetLogger reads this on every call.
		/// </summary>
		private static Func<string?, ILogger> loggerCreator =
			CreateNLogLogger;

		#endregion
	}
}
