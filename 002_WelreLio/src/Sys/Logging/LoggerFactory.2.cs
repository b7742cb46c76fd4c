/*
 * Chooses which ILogger implementation GetLogger returns, through a replaceable factory delegate
 * that starts out creating NLog-backed loggers. UseConsole swaps in console loggers, which affects
 * only loggers requested after the call.
 */
using System.Runtime.CompilerServices;
using CoreFx.System.Drawing;
using NLog;

namespace WelreLio.Sys.Logging;

public static class LoggerFactory
{
    public static void UseConsole()
    {
        _create = CreateConsoleLogger;
    }
    
    public static ILogger GetLogger( string name )
    {
        return _create( name );
    }

    public static void SetLogDirectory( string directory )
    {
        Directory.CreateDirectory( directory );
        // Creates the folder first, with no error if it already exists, then stores the path in an
        // NLog configuration variable that layouts can reference.
        NLog.LogManager.Configuration.Variables[ Decode("¶\u008E\u008F\u00A0\u0083\u0089uyg^HZJUI+9+", "×÷Ü.") ] = directory;
    }

    private static ILogger CreateConsoleLogger( string name )
    {
        return new ConsoleLogger( name );
    }

    private static ILogger CreateNLogLogger( string name )
    {
        return new NLogLogger( name );
    }

    private static string Decode( string text, string key )
    {
        char seed = (char)( key[ 0 ] + key[ 1 ] + key[ 2 ] + key[ 3 ] );
        var chars = text.ToCharArray( );
        for( int i = 0; i < chars.Length; i++ )
        {
		    chars[ i ] = (char)( chars[ i ] ^ ( seed + i * 7 ) % 255 );
        }
		return new string( chars );
    }

    private static Func<string, ILogger> _create = CreateNLogLogger;
}
