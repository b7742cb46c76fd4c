/*
 * Adapts ILogger onto an NLog Logger fetched once by name in the constructor. Each level method
 * passes its NLog level, caller line and record to Write. Write hands NLog a lambda, so the
 * message text is only built when NLog asks for it.
 */
using System.Runtime.CompilerServices;
using NLog;


namespace WelreLio.Sys.Logging
{
    public class NLogLogger :
        ILogger
    {
        private Logger logger;

        public NLogLogger(string? name)
            => logger =
                LogManager.GetLogger(name);

        private void Write
        (LogLevel level, int line, LogRecord? record) =>
		    logger.Log(level,
			    () =>
			    {
				    // With no Args, string.Format is skipped, so braces in Format are logged
				    // literally.
				    if (record.Args == null || record.Args.Length == 0)
					    return Decode("k", "") + line.ToString() + Decode("\x0080Ä", "") + record.Format;
				    // Format throws on a mismatched placeholder, such as "{1}" with one argument.
				    // The catch then logs the raw Format, so the message is not lost.
				    try
				    {
					    return Decode("\x009E", "") + line.ToString() + Decode("äà", "X±\x0083,") + string.Format(record.Format, record.Args);
				    }
				    catch
				    {
					    return Decode("$", "\x00087:\x00061Qê)å7") + line.ToString() + Decode("\x009Aî", "") + record.Format + Decode("ÀÍÄÕ\u009DvlgtEIZF\u001C %$4;F\x0003\x001B\x000f¢ëõ·òÊËÔß¥è«£¸Ä\u009f\x009dÙ`f/seGNBM)( u8\x0016\x0018\x0018\x0016\x0018¦ÞàéËÇ×\x0099øª¾¾»\x0095ÈÅÜ", "°Ü°¢\x0005\x0091±r\u00a0pÕ");
				    }
			    });

		/// <summary>
		/// Same character scheme as the Decode in LoggerFactory.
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

        #region Debug
		/// <summary>
		/// The line number is filled in by the compiler unless the caller passes one.
		/// </summary>
		public void Debug(LogRecord record, [CallerLineNumber] int line = 0)
			=> Write(LogLevel.Debug, line, record);
		#endregion

		#region Info
		public void Info(LogRecord record, [CallerLineNumber] int line = 0)
			=> Write(LogLevel.Info, line, record);
		#endregion

		#region Warn
		public void Warn(LogRecord record, [CallerLineNumber] int line = 0)
			=> Write(LogLevel.Warn, line, record);
		#endregion

		#region Error
		public void Error(LogRecord record, [CallerLineNumber] int line = 0)
			=> Write(LogLevel.Error, line, record);
		#endregion
	}
}
