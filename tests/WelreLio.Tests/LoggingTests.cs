/*
 * Tests the logging layer against NLog's global configuration: each test installs its own
 * configuration, logs through LoggerFactory or ZLoggerFactory under a logger name no other test
 * uses, flushes, and then inspects a memory target, a log file or captured console output. The
 * console switch runs inside a separate collectible load context, so its effect stays out of the
 * other tests. PointZeroTests at the end checks packed construction, rounding, addition and
 * equality of PointZero.
 */
using System.Runtime.Loader;
using CoreFx.System.Drawing;
using NLog;
using NLog.Config;
using NLog.Targets;
using WelreLio.Common.Logging;
using WelreLio.Sys.Logging;
using Xunit;
using LogMessage = WelreLio.Sys.Logging.LogMessage;
using LoggerFactory = WelreLio.Sys.Logging.LoggerFactory;

namespace WelreLio.Tests;

// NLog's configuration and the console are global: these tests run apart from the others.
[Collection( "NLog configuration" )]
public class LoggingTests
{
    /// <summary>
    /// Replaces the whole global NLog configuration with one rule from minLevel up to Fatal for a
    /// single logger name, so a later call wipes what an earlier test set.
    /// </summary>
    static MemoryTarget Configure( string loggerName, NLog.LogLevel minLevel )
    {
        // The layout carries no line field, so any line number seen in a rendered entry has to
        // come from the message text itself.
        var target = new MemoryTarget { Layout = "${level}|${logger}|${message}" };
        var config = new LoggingConfiguration( );
        config.AddRule( minLevel, NLog.LogLevel.Fatal, target, loggerName );
        NLog.LogManager.Configuration = config;
        return target;
    }

    [Fact]
    public void NamedLoggerWritesThroughNLogWithLineAndFormattedMessage()
    {
        var target = Configure( "J1", NLog.LogLevel.Info );

        LoggerFactory.GetLogger( "J1" ).Info( LogMessage.Create( "x={0}", 5 ), 84 );
        // Flushes before target.Logs is read, so any buffered event has reached the memory target.
        NLog.LogManager.Flush( );

        // Assert.Single also proves the call produced exactly one event.
        var line = Assert.Single( target.Logs );
        Assert.StartsWith( "Info|J1|", line );
        Assert.Contains( "84", line );
        Assert.EndsWith( "x=5", line );
    }

    [Fact]
    public void NLogLoggerKeepsTheFormatWithoutArgsOrWhenFormattingFailsAndSkipsLowerLevels()
    {
        var target = Configure( "J1b", NLog.LogLevel.Info );
        var logger = LoggerFactory.GetLogger( "J1b" );

        // "plain {0}" with no arguments must come out verbatim instead of failing on the missing
        // argument.
        logger.Warn( LogMessage.Create( "plain {0}" ) );
        // "x={1}" with one argument asks for index 1, which does not exist, so formatting fails
        // and the raw format is expected.
        logger.Error( LogMessage.Create( "x={1}", 5 ) );
        // Debug lies below the Info minimum, so no entry may appear; ToString would throw if the
        // message were formatted anyway.
        logger.Debug( LogMessage.Create( "{0}", new ThrowsOnToString( ) ) );
        NLog.LogManager.Flush( );

        // Only the Warn and Error calls count, in call order.
        Assert.Equal( 2, target.Logs.Count );
        Assert.StartsWith( "Warn|", target.Logs[ 0 ] );
        Assert.EndsWith( "plain {0}", target.Logs[ 0 ] );
        Assert.StartsWith( "Error|", target.Logs[ 1 ] );
        Assert.EndsWith( "x={1}", target.Logs[ 1 ] );
        // On Windows the text stays the same; on other platforms the CR LF pair must become the
        // platform newline.
        Assert.Equal( "a" + Environment.NewLine + "b", LogMessage.Create( "a\r\nb" ).Format );
    }

    /// <summary>
    /// An argument whose ToString always throws, used to show that a filtered message is never
    /// formatted.
    /// </summary>
    class ThrowsOnToString
    {
        public override string ToString() => throw new InvalidOperationException( "formatted below the minimum level" );
    }

    [Fact]
    public void UseConsoleMakesLaterLoggersWriteToTheConsoleInsteadOfNLog()
    {
        // Debug is the minimum here, so any write reaching NLog for J2 would show up, and the
        // empty assertion proves none did.
        var target = Configure( "J2", NLog.LogLevel.Debug );
        // A fresh copy of the library, so that the one-way switch does not reach the other tests.
        var context = new AssemblyLoadContext( "console-switch", isCollectible: true );
        // Loading the same assembly file again gives distinct types with their own static state,
        // so UseConsole changes only this copy.
        var library = context.LoadFromAssemblyPath( typeof( LoggerFactory ).Assembly.Location );
        // The types are fetched by name through reflection because they differ from the
        // compile-time types of the test assembly.
        var factory = library.GetType( "WelreLio.Sys.Logging.LoggerFactory" );
        var create = library.GetType( "WelreLio.Sys.Logging.LogMessage" ).GetMethod( "Create" );
        var output = new StringWriter( );
        var previous = Console.Out;
        Console.SetOut( output );
        try
        {
            factory.GetMethod( "UseConsole" ).Invoke( null, null );
            // dynamic is needed since the returned logger's interface type belongs to the other
            // load context and cannot be cast to the test's ILogger.
            dynamic logger = factory.GetMethod( "GetLogger" ).Invoke( null, new object[] { "J2" } );
            // Create takes a format and a params array, so the 5 is wrapped in its own object
            // array for Invoke.
            dynamic message = create.Invoke( null, new object[] { "x={0}", new object[] { 5 } } );
            logger.Info( message, 7 );
        }
        finally
        {
            // Console output is restored before unloading, even if a call threw, so later tests
            // write to the real console.
            Console.SetOut( previous );
            context.Unload( );
        }
        NLog.LogManager.Flush( );

        Assert.NotEmpty( output.ToString( ).Trim( ) );
        // Nothing reached the NLog memory target, so the later logger went only to the console.
        Assert.Empty( target.Logs );
    }

    [Fact]
    public void ConfigureNLogDirSendsTheNextLineToAFileInThatFolder()
    {
        // A GUID in "N" format (32 hex digits, no hyphens) gives each run its own folder.
        var folder = Path.Combine( Path.GetTempPath( ), "welrelio-logs-" + Guid.NewGuid( ).ToString( "N" ) );
        var config = new LoggingConfiguration( );
        // The file name depends on the logdir variable; KeepFileOpen false lets the test read and
        // delete the file right after logging.
        config.AddRule( NLog.LogLevel.Info, NLog.LogLevel.Fatal,
            new FileTarget { FileName = "${var:logdir}/test.log", Layout = "${message}", KeepFileOpen = false }, "J3" );
        NLog.LogManager.Configuration = config;

        // The file is expected in folder, so ConfigureNLogDir must point the logdir variable at it
        // before the next log call.
        ZLoggerFactory.ConfigureNLogDir( folder );
        ZLoggerFactory.GetLogger( "J3" ).Info( WelreLio.Common.Logging.LogMessage.Create( "to the file" ) );
        NLog.LogManager.Flush( );

        // Trim drops the newline the file target appends after the message.
        Assert.EndsWith( "to the file", File.ReadAllText( Path.Combine( folder, "test.log" ) ).Trim( ) );
        Directory.Delete( folder, true );
    }

    [Fact]
    public void SetLogDirectoryCreatesTheFolderAndSetsAConfigurationVariable()
    {
        var folder = Path.Combine( Path.GetTempPath( ), "welrelio-logs-" + Guid.NewGuid( ).ToString( "N" ) );
        var config = new LoggingConfiguration( );
        // An empty configuration, so any variable found afterwards was added by SetLogDirectory.
        NLog.LogManager.Configuration = config;

        LoggerFactory.SetLogDirectory( folder );

        Assert.True( Directory.Exists( folder ) );
        // The variable name is not fixed; any variable whose layout renders to the folder path
        // passes.
        Assert.Contains( config.Variables.Values, layout => layout.Render( LogEventInfo.CreateNullEvent( ) ) == folder );
        // A non-recursive delete, which works only because SetLogDirectory left the folder empty.
        Directory.Delete( folder );
    }
}

/// <summary>
/// Checks PointZero's packed constructor, its three float-to-int conversions, addition of a Size
/// and equality.
/// </summary>
public class PointZeroTests
{
    [Fact]
    public void PackedConstructorRoundingAdditionAndEquality()
    {
        // The low 16 bits 0x0001 give X = 1 and the high 16 bits 0x0002 give Y = 2.
        var packed = new PointZero( 0x00020001 );
        Assert.Equal( ( 1, 2 ), ( packed.X, packed.Y ) );
        // The low half 0xFFFF is read as a signed 16-bit value, so X = -1, while the high half 0
        // gives Y = 0.
        var negative = new PointZero( 0xFFFF );
        Assert.Equal( ( -1, 0 ), ( negative.X, negative.Y ) );

        var value = new PointFZero( 1.5f, -1.5f );
        // 1.5 rounds to 2 and -1.5 to -2; both results are even.
        Assert.Equal( new PointZero( 2, -2 ), PointZero.Round( value ) );
        // Ceiling rounds toward positive infinity: 1.5 to 2 and -1.5 to -1.
        Assert.Equal( new PointZero( 2, -1 ), PointZero.Ceiling( value ) );
        // Truncate drops the fraction toward zero: 1.5 to 1 and -1.5 to -1.
        Assert.Equal( new PointZero( 1, -1 ), PointZero.Truncate( value ) );
        // 2.5 giving 2 shows halves go to the even neighbour; rounding away from zero would give
        // 3.
        Assert.Equal( 2, PointZero.Round( new PointFZero( 2.5f, 0 ) ).X );

        // Adds the Size component-wise: (1 + 3, 2 + 4) = (4, 6).
        Assert.True( new PointZero( 1, 2 ) + new Size( 3, 4 ) == new PointZero( 4, 6 ) );
        Assert.False( new PointZero( 1, 2 ) == new PointZero( 2, 1 ) );
    }
}
