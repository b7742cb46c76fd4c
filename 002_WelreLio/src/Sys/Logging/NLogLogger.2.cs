/*
 * Forwards log calls to an NLog logger of the same name, mapping each method to the matching NLog
 * level. The text is built inside a LogMessageGenerator, so formatting runs only if NLog emits the
 * event at that level. Each message starts with the caller's line number, followed by the
 * formatted message, or by the raw format when there are no arguments or formatting throws.
 */
using System.Runtime.CompilerServices;
using CoreFx.System.Drawing;
using NLog;
using NLog.Layouts;
using NLog.Targets;

namespace WelreLio.Sys.Logging;

public class NLogLogger : ILogger
{

    private Logger _logger;

    public NLogLogger( string name )
    {
        _logger = NLog.LogManager.GetLogger(name);
    }

    public void Debug( LogMessage message,
        [CallerLineNumber]int lineNumber = default )
    {        
        Write( LogLevel.Debug, lineNumber, message );
    }

    public void Info( LogMessage message,
        [CallerLineNumber]int lineNumber = default )
    {        
        Write( LogLevel.Info, lineNumber, message );
    }   

    public void Warn( LogMessage message,
        [CallerLineNumber]int lineNumber = default )
    {        
        Write( LogLevel.Warn, lineNumber, message );
    }

    public void Error( LogMessage message, [CallerLineNumber]int lineNumber = default )
    {        
        Write( LogLevel.Error, lineNumber, message );
    }

    private void Write( LogLevel level, int lineNumber, LogMessage message )
    {
        _logger.Log( level,
            new LogMessageGenerator(() =>
            {
                // Without arguments the format is used verbatim, so braces in it are not treated
                // as placeholders.
                if( message.Args == null || message.Args.Length == 0 )
                {            
                    return Decode("\v", "sREE§V¹´§§") + lineNumber + Decode("'¡", "=T!ÄµåÓO«1lImëzIÅ") + message.Format;
                }

                try
                {
                    return Decode("\u001e", "A(ÙÀg*\u001fîÆ¾þ±z\u0085Ë÷Ë\fÏ¡1½ö±\u008c%\\ñ¦ \u009eJC]¤ßÿÙ") + lineNumber + Decode("Ç\u0081", "£ Y}Ö«rÐ¬\u0004¦ü\u00AD)\u0010>`") + string.Format( message.Format, message.Args );
                }
                catch
                {
                    // Any formatting exception is swallowed here, so a bad format never escapes
                    // from the logging call; the raw format is logged instead.
                    return Decode("¥", "ÚûOØ\u0005Ò2\u008Di2\u0003i\u000bÂ") + lineNumber + Decode("ë\u009D", "N\u0015õnôØû\u0002*Ì\u0093c­EÞís¤Í¦ù4\u009a&{)ÆÆïR>*\u0002\\ÝØD") + message.Format + Decode("", "K`%ºFÆÆDA\u0018\u0090¦#\u0006¼-!4\u0081\u0019m*È\u0015[Pôù4x\rYÓ3÷m15äÉÛx{å%EÃã\u0099Fæ¸\u009a\u0003ª");
                }
            } ) );
    }
    
    private static string Decode( string text, string key )
    {
        // The seed is formed the same way as in the other Decode helpers, so the key needs at
        // least four characters.
        char seed = (char)( key[ 0 ] + key[ 1 ] + key[ 2 ] + key[ 3 ] );
        var chars = text.ToCharArray( );
        for( int i = 0; i < chars.Length; i++ )
        {
		    chars[ i ] = (char)( chars[ i ] ^ ( seed + i * 7 ) % 255 );
        }
		return new string( chars );
    }
}
