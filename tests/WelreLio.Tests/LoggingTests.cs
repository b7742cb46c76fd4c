using NLog;
using NLog.Config;
using NLog.Targets;
using WelreLio.Sys.Logging;
using Xunit;

namespace WelreLio.Tests;

public class LoggingTests
{
    [Fact]
    public void NamedLoggerWritesThroughNLogWithLineAndFormattedMessage()
    {
        var target = new MemoryTarget { Layout = "${level}|${logger}|${message}" };
        var config = new LoggingConfiguration();
        config.AddRule( NLog.LogLevel.Info, NLog.LogLevel.Fatal, target, "J1" );
        NLog.LogManager.Configuration = config;

        LoggerFactory.GetLogger( "J1" ).Info( LogMessage.Create( "x={0}", 5 ), 84 );
        NLog.LogManager.Flush( );

        var line = Assert.Single( target.Logs );
        Assert.StartsWith( "Info|J1|", line );
        Assert.Contains( "84", line );
        Assert.EndsWith( "x=5", line );
    }
}
