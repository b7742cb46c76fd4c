/*
 * Writes log lines to standard output for one named source, with the caller's line number filled
 * in by the compiler. Each level method passes a fixed level label to Write. Write expands the
 * message's format with its arguments, and prints the raw format instead when there are no
 * arguments or formatting fails.
 */
using System.Runtime.CompilerServices;
using NLog;

namespace WelreLio.Sys.Logging;

public class ConsoleLogger : ILogger
{

    private string _name = "";
    
    public ConsoleLogger( string name )
    {
        _name = name;
    }       
    
    public void Debug( LogMessage message,
        [CallerLineNumber]int lineNumber = default )
    {        
        Write( Decode("ÄÂÌÀÛ", "®g\u008BÞ\u007F1n"), lineNumber, message );
    }

    public void Info( LogMessage message,
        [CallerLineNumber]int lineNumber = default )
    {       
        Write( Decode("\\Ree", "\u0088iÔN\u008F"), lineNumber, message );
    }

    public void Warn( LogMessage message,
        [CallerLineNumber]int lineNumber = default )
    {       
        Write( Decode("1ÃÏÐìÜ©<\u001f¾ñ", "Î\\ÑöÞ\u0099Ï{U"), lineNumber, message );
    }

    public void Error( LogMessage message, [CallerLineNumber]int lineNumber = default )
    {       
        Write( Decode("ÇÛÂØÌ", "\u0099t§ÌzFOå"), lineNumber, message );
    }

    private static string Decode( string text, string key )
    {
        // The seed is the sum of the key's first four characters, kept to 16 bits by the char
        // cast, so the key needs at least four characters.
        char seed = (char)( key[ 0 ] + key[ 1 ] + key[ 2 ] + key[ 3 ] );
        var chars = text.ToCharArray( );
        for( int i = 0; i < chars.Length; i++ )
        {
		    // The modulo binds before the XOR: with seed 100 and i = 2 the mask is (100 + 14) %
		    // 255 = 114.
		    chars[ i ] = (char)( chars[ i ] ^ ( seed + i * 7 ) % 255 );
        }
		return new string( chars );
    }

    private void Write( string level, int lineNumber, LogMessage message )
    {
        bool written = false;
        if( message.Args != null && message.Args.Length > 0 )
        {
            try
            {
                Console.WriteLine( Decode("¤ÁÖá\u000e2±ò\u0019n\u001cµéaÕ\u000f\u0093ª¼*`®Üê÷³\u009fåzãÖC6ù·zuÝÃÿ\u0011$[A\u0015s", "ï_mß#Fö\u0015\rÄ"), level.PadRight( 5 ), _name, lineNumber,
                    string.Format( message.Format, message.Args ) );

                written = true;
            }
            catch( Exception e )
            {
                // A bad format or a wrong argument count ends up here; written stays false, so the
                // raw format is still printed below.
                Console.WriteLine( Decode("<øäëåèÊÅß\u0098Û³¿½µ\u0085É\u009C\u0098\u0099adz|\u0018\t", "\u000f½¨A\u001e^8R") + e.Message );
            }
        }

        if( !written )
        {
            Console.WriteLine( Decode("øºì¸ã\u0086Ö\u0085Æâµð\u008C¥×\u0091®Úy:m", "ë\u000F-[\rÊ"), level.PadRight( 5 ), _name, lineNumber, message.Format );
        }
    }
}
