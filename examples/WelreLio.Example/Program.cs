using WelreLio.Common.Logging;
using WelreLio.Sys.Logging;
using LogMessage = WelreLio.Sys.Logging.LogMessage;
using LoggerFactory = WelreLio.Sys.Logging.LoggerFactory;

// The one short example program: it calls the real classes of both libraries.
var output = Path.Combine( Path.GetTempPath( ), "welrelio-example" );

// Logging through NLog (NLog.config ships with the library): the line appears on the console.
var log = LoggerFactory.GetLogger( "Example" );
log.Info( LogMessage.Create( "WelreLio example started, writing to {0}", output ) );

// Setting the log folder: the next line also lands in a file there.
ZLoggerFactory.ConfigureNLogDir( Path.Combine( output, "logs" ) );
ZLoggerFactory.GetLogger( "Example" ).Info( WelreLio.Common.Logging.LogMessage.Create( "this line goes to the log folder" ) );
NLog.LogManager.Flush( );
Console.WriteLine( "log file: " + Path.Combine( output, "logs", "WelreLio.log" ) );

// Switching to console loggers: later loggers write to the console without NLog.
LoggerFactory.UseConsole( );
LoggerFactory.GetLogger( "Example" ).Info( LogMessage.Create( "written by the console logger" ) );
