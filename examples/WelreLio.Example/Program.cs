using SkiaSharp;
using WelreLio.Common.Logging;
using WelreLio.SkiaCommon;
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

// Breaking a short text into lines of at most 30 characters with WordBreaker, drawn into a PNG with SkiaSharp.
Directory.CreateDirectory( output );
var lines = new List<string>( );
for ( var rest = "WelreLio breaks this short text into lines that fit, then draws each line into a picture."; rest.Length > 0; )
{
    var line = rest.Length <= 30 ? rest : WordBreaker.BreakText( rest, 30, true, out _ );
    lines.Add( line.Trim( ) );
    rest = rest.Substring( line.Length ).TrimStart( );
}
var textPng = Path.Combine( output, "text.png" );
using ( var bitmap = new SKBitmap( 360, 30 * lines.Count + 20 ) )
{
    using ( var canvas = new SKCanvas( bitmap ) )
    using ( var paint = new SKPaint { Typeface = SKTypeface.Default, TextSize = 20, Color = SKColors.Black, IsAntialias = true } )
    {
        canvas.Clear( SKColors.White );
        for ( var i = 0; i < lines.Count; i++ )
            canvas.DrawShapedTextFix( lines[ i ], 10, 30 * ( i + 1 ), paint );
    }
    using var png = File.Create( textPng );
    bitmap.Encode( png, SKEncodedImageFormat.Png, 100 );
}
Console.WriteLine( "text picture: " + textPng );

// Rendering a small SVG file to a PNG 100 pixels wide.
var svgFile = Path.Combine( output, "shape.svg" );
File.WriteAllText( svgFile, "<svg xmlns='http://www.w3.org/2000/svg' width='200' height='100'>" +
    "<rect width='200' height='100' rx='20' fill='#3060c0'/><circle cx='100' cy='50' r='30' fill='#ffd040'/></svg>" );
var svgPng = Path.Combine( output, "shape.png" );
using ( var bitmap = SvgLoader.LoadSvg( svgFile, 100, 100 ) )
using ( var png = File.Create( svgPng ) )
    bitmap.Encode( png, SKEncodedImageFormat.Png, 100 );
Console.WriteLine( "SVG picture: " + svgPng );
