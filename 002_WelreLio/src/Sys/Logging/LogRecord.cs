using System.Runtime.CompilerServices;


namespace WelreLio.Sys.Logging
{
	/// <summary>
	/// A structured record for logging messages
	/// Format documentation:
	/// https://msdn.microsoft.com/en-us/library/estk7363(v=vs.110).aspx
	/// https://msdn.microsoft.com/en-us/library/txafckwd(v=vs.110).aspx
	/// </summary>
	public class LogRecord
	{
		public string? Format { get; set; }
		public object[]? Args { get; set; }

		public static LogRecord Create
			(string? format, params object[]? args)
			=> new LogRecord {Format = format, Args = args};
	}
}
