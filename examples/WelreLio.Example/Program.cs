using WelreLio.Sys.Logging;

// The one short example program: it calls the real classes of both libraries.
var log = LoggerFactory.GetLogger( "Example" );
log.Info( LogMessage.Create( "WelreLio example started: {0}", DateTime.Now ) );
