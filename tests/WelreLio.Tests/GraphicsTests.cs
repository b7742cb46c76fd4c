/*
 * Tests the image, SVG, canvas and text helpers of WelreLio.SkiaCommon against SkiaSharp. Covered:
 * JPEG loading with an EXIF orientation, fallback loaders for undecodable input, speech-bubble
 * paths, SVG rasterising within size limits, per-canvas metadata, shaped and image-based text, and
 * font matching. Inputs are built in memory: a JPEG with a segment spliced in, SVG strings and raw
 * bytes. Results are checked by bitmap size, sampled pixels and path geometry. The static fallback
 * hooks are reset in a finally block, so a failed assert does not leave them set for other tests.
 */
using System.Text;
using System.Xml;
using SkiaSharp;
using WelreLio.SkiaCommon;
using Xunit;

namespace WelreLio.Tests;

// Graphics, fonts and SVG of WelreLio.SkiaCommon. The font tests need fontconfig and DejaVu.
public class GraphicsTests
{
    /// <summary>
    /// The rectangle fills the whole 200 × 100 canvas, so the centre pixel is red at any scale.
    /// </summary>
    const string RedSvg = "<svg xmlns='http://www.w3.org/2000/svg' width='200' height='100'><rect width='200' height='100' fill='#ff0000'/></svg>";

    static MemoryStream Bytes( string text ) => new MemoryStream( Encoding.UTF8.GetBytes( text ) );

    // A 40x20 JPEG with a black block top-left and an APP1 Exif segment holding only the orientation tag.
    static MemoryStream Jpeg( int orientation )
    {
        // White 40 × 20 image with a black 10 × 10 block in the top-left corner, so each
        // orientation moves the block to a corner that can be checked.
        using var bitmap = new SKBitmap( 40, 20 );
        using ( var canvas = new SKCanvas( bitmap ) )
        {
            canvas.Clear( SKColors.White );
            canvas.DrawRect( 0, 0, 10, 10, new SKPaint { Color = SKColors.Black } );
        }
        var jpeg = bitmap.Encode( SKEncodedImageFormat.Jpeg, 100 ).ToArray( );
        byte[] exif = { 0xFF, 0xE1, 0, 34, ( byte ) 'E', ( byte ) 'x', ( byte ) 'i', ( byte ) 'f', 0, 0,
            ( byte ) 'M', ( byte ) 'M', 0, 42, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, ( byte ) orientation, 0, 0, 0, 0, 0, 0 };
        // The segment goes right after the two-byte JPEG start-of-image marker, which makes it the
        // first segment of the file.
        return new MemoryStream( jpeg.Take( 2 ).Concat( exif ).Concat( jpeg.Skip( 2 ) ).ToArray( ) );
    }

    /// <summary>
    /// Counts pixels with non-zero alpha; the bitmaps it is used on start out transparent, so any
    /// drawn pixel counts.
    /// </summary>
    static int Inked( SKBitmap bitmap ) => bitmap.Pixels.Count( p => p.Alpha > 0 );

    // Load an image from a stream into a bitmap, applying its EXIF orientation.
    [Theory]
    [InlineData( 1, 40, 20, 2, 2 )]
    [InlineData( 3, 40, 20, 37, 17 )]
    [InlineData( 6, 20, 40, 17, 2 )]
    [InlineData( 8, 20, 40, 2, 37 )]
    public void LoadImageFromStreamTurnsTheBitmapByItsExifOrientation( int orientation, int width, int height, int blockX, int blockY )
    {
        // Orientation 1 keeps the block at the top left; 3 turns it to the bottom right of the
        // same 40 × 20 size; 6 and 8 swap the sides to 20 × 40 and put the block at the top right
        // and bottom left.
        using var bitmap = SkiaUtilities.LoadImageFromStream( Jpeg( orientation ) );

        Assert.Equal( ( width, height ), ( bitmap.Width, bitmap.Height ) );
        Assert.True( bitmap.GetPixel( blockX, blockY ).Red < 64 );
        // The point mirrored through the centre must be white, which shows the block sits only in
        // the expected corner.
        Assert.True( bitmap.GetPixel( width - 1 - blockX, height - 1 - blockY ).Red > 192 );
    }

    [Fact]
    public void LoadImageFromStreamGivesNullOrTheFallbackBitmapForGarbageAndDisposesTheStream()
    {
        var garbage = new MemoryStream( new byte[] { 1, 2, 3 } );
        Assert.Null( SkiaUtilities.LoadImageFromStream( garbage ) );
        // The stream is disposed even when decoding fails, so CanRead is false afterwards.
        Assert.False( garbage.CanRead );

        var fromHook = new SKBitmap( 3, 3 );
        BitmapLoader.FallbackImageLoader = stream => fromHook;
        // Skia opens this 1x1 GIF but cannot decode it (LZW code size 12): the fallback reads it from the start.
        byte[] gif = { ( byte ) 'G', ( byte ) 'I', ( byte ) 'F', ( byte ) '8', ( byte ) '9', ( byte ) 'a', 1, 0, 1, 0, 0x80, 0, 0,
            0, 0, 0, 255, 255, 255, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 12, 4, 2, 0x44, 1, 0, 0, 0x3B };
        // This hook returns the bitmap only if the first byte it reads is 'G', which checks that
        // the stream was rewound to its start before the hook received it.
        SkiaUtilities.FallbackImageLoader = stream => stream.ReadByte( ) == 'G' ? fromHook : null;
        try
        {
            // Three bytes that no codec opens reach the BitmapLoader hook, and its bitmap instance
            // is returned.
            Assert.Same( fromHook, BitmapLoader.LoadBitmap( new MemoryStream( new byte[] { 1, 2, 3 } ) ) );
            Assert.Same( fromHook, SkiaUtilities.LoadImageFromStream( new MemoryStream( gif ) ) );
        }
        finally
        {
            BitmapLoader.FallbackImageLoader = null;
            SkiaUtilities.FallbackImageLoader = null;
        }
    }

    // The speech-bubble path, its pointer on one side, the centre clamped to the edge.
    [Theory]
    [InlineData( BitmapLoader.ArrowPosition.Bottom, 50, 0, 0, 100, 60, 50, 60 )]
    [InlineData( BitmapLoader.ArrowPosition.Left, 25, -10, 0, 100, 50, -10, 25 )]
    [InlineData( BitmapLoader.ArrowPosition.Right, 25, 0, 0, 110, 50, 110, 25 )]
    [InlineData( BitmapLoader.ArrowPosition.Top, -100, 0, -10, 100, 50, 10, -10 )]
    public void BubblePathPutsThePointerOnItsSideWithinTheCorners( BitmapLoader.ArrowPosition side, float centre,
        float left, float top, float right, float bottom, float tipX, float tipY )
    {
        // In each row the pointer adds 10 beyond one side of the 100 × 50 rectangle; for Top, a
        // centre of −100 is clamped so the tip lands at x = 10, inside the corners, rather than
        // off the rectangle.
        using var path = BitmapLoader.CreateBubblePath( new SKRect( 0, 0, 100, 50 ), 5, 10, 5, centre, side );

        Assert.Equal( new SKRect( left, top, right, bottom ), path.Bounds );
        Assert.Contains( new SKPoint( tipX, tipY ), path.Points );
    }

    // Render an SVG to a bitmap at a requested size, keeping the aspect ratio.
    [Theory]
    [InlineData( RedSvg, -1, -1, 200, 100 )]
    [InlineData( RedSvg, 100, 100, 100, 50 )]
    [InlineData( RedSvg, 300, 100, 200, 100 )]
    [InlineData( "<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 50 25'/>", -1, -1, 50, 25 )]
    public void LoadSvgKeepsTheAspectRatioWithinTheLimits( string svg, int maxWidth, int maxHeight, int width, int height )
    {
        // -1 means no limit, so the natural 200 × 100 is kept. A 100 × 100 limit halves the image
        // to 100 × 50, keeping the 2:1 ratio. A 300 × 100 limit leaves it at 200 × 100. An SVG
        // with only a viewBox takes its 50 × 25 size from that viewBox.
        using var bitmap = SvgLoader.LoadSvg( Bytes( svg ), maxWidth, maxHeight, out var error );

        Assert.Null( error );
        Assert.Equal( ( width, height ), ( bitmap.Width, bitmap.Height ) );
        if ( svg == RedSvg )
            Assert.Equal( SKColors.Red, bitmap.GetPixel( width / 2, height / 2 ) );
    }

    [Fact]
    public void BrokenSvgGivesNullWithTheErrorAndAMissingFileThrows()
    {
        Assert.Null( SvgLoader.LoadSvg( new MemoryStream( new byte[] { 1, 2, 3 } ), -1, -1, out var notXml ) );
        // Bytes that are not XML come back as an XmlException through the out parameter, not as a
        // thrown exception.
        Assert.IsType<XmlException>( notXml );
        Assert.Null( SvgLoader.LoadSvg( Bytes( "<html/>" ), -1, -1, out var notSvg ) );
        // XML that is not SVG also gives null, with a non-null error.
        Assert.NotNull( notSvg );

        var file = Path.GetTempFileName( );
        try
        {
            File.WriteAllText( file, "<html/>" );
            Assert.Null( SvgLoader.LoadSvg( file, 100, 100 ) );
        }
        finally
        {
            File.Delete( file );
        }
        // Once the file is deleted, the path overload throws FileNotFoundException instead of
        // returning null.
        Assert.Throws<FileNotFoundException>( ( ) => SvgLoader.LoadSvg( file, 100, 100 ) );
    }

    [Fact]
    public void SvgRasterizerMultipliesByTheAspectRatio()
    {
        using var bitmap = SvgRasterizer.RenderSvg( Bytes( RedSvg ), 100, 100, out _ );

        // A 100 × 100 request for a 2:1 image gives 100 × 50.
        Assert.Equal( ( 100, 50 ), ( bitmap.Width, bitmap.Height ) );
    }

    // Per-canvas metadata, shaped text, supersampled text, rect scale, colour to hex.
    [Fact]
    public void CanvasMetadataIsKeptPerCanvasAndKeyInItsOwnStore()
    {
        using var bitmap = new SKBitmap( 4, 4 );
        using var canvas = new SKCanvas( bitmap );
        // A second canvas over the same bitmap shows that metadata belongs to the canvas object,
        // not the bitmap.
        using var other = new SKCanvas( bitmap );

        canvas.SetMetadata( "k", 3 );

        Assert.Equal( 3, canvas.GetMetadata( "k" ) );
        Assert.Null( canvas.GetMetadata( "missing" ) );
        Assert.Null( other.GetMetadata( "k" ) );
        // Tags live in a store of their own, so a key set as metadata is not found as a tag.
        Assert.Null( canvas.GetTag( "k" ) );

        // a later canvas reads nothing that an earlier one left, even where their hash codes meet
        for( int i = 0; i < 30000; i++ ) { using var old = new SKCanvas( bitmap ); old.SetMetadata( "k", i ); old.SetTag( "k", i ); }
        // Each fresh canvas must find both stores empty for "k", although every earlier canvas set
        // both before it was disposed.
        for( int i = 0; i < 30000; i++ ) { using var fresh = new SKCanvas( bitmap ); Assert.Null( fresh.GetMetadata( "k" ) ?? fresh.GetTag( "k" ) ); }
    }

    static SKPaint TextPaint( ) => new SKPaint { Typeface = SKTypeface.FromFamilyName( "DejaVu Sans" ), TextSize = 20, Color = SKColors.Black, IsAntialias = true };

    [Fact]
    public void ShapedTextMeasuresLikePlainTextAndDraws()
    {
        using var paint = TextPaint( );

        // For Latin text, the shaped width must be within half a unit of the plain measurement.
        Assert.InRange( paint.MeasureShapedText( "Hello" ), paint.MeasureText( "Hello" ) - 0.5f, paint.MeasureText( "Hello" ) + 0.5f );
        Assert.True( paint.MeasureShapedText( "مرحبا" ) > 0 );
        // Empty text must measure exactly zero.
        Assert.Equal( 0, paint.MeasureShapedText( "" ) );
        Assert.True( paint.MeasureMarginalSpace( "Hello" ) > 0 );

        using var bitmap = new SKBitmap( 100, 40 );
        using ( var canvas = new SKCanvas( bitmap ) )
            canvas.DrawShapedTextFix( "Hello", 5, 30, paint );
        Assert.True( Inked( bitmap ) > 0 );
    }

    [Theory]
    [InlineData( false )]
    [InlineData( true )]
    public void TextAsImageDrawsWithinTheBoundsAndKeepsTheTextSize( bool shaped )
    {
        using var paint = TextPaint( );
        using var bitmap = new SKBitmap( 100, 40 );
        using ( var canvas = new SKCanvas( bitmap ) )
            canvas.DrawTextAsImage( "Hello", 5, 30, paint, shaped );

        Assert.True( Inked( bitmap ) > 0 );
        // TextSize must still be 20 after drawing, so whatever scaling the image path applies to
        // the paint has to be undone.
        Assert.Equal( 20, paint.TextSize );
    }

    [Fact]
    public void RectScalesAboutTheOriginAndColourGivesRgbaHex()
    {
        // Scale multiplies every coordinate, so the rectangle scales about the origin, not about
        // its centre.
        Assert.Equal( new SKRect( 20, 20, 40, 40 ), new SKRect( 10, 10, 20, 20 ).Scale( 2 ) );
        // Only the suffix is checked, so any prefix such as '#' is allowed; the channels come out
        // in R, G, B, A order.
        Assert.EndsWith( "11223344", new SKColor( 0x11, 0x22, 0x33, 0x44 ).ToRgbaHex( ) );
    }

    // Emoji/script runs and font fallback.
    [Fact]
    public void FontMatcherFindsScriptRunsJoinedOverSpacesAndMatchesFamilies()
    {
        var matcher = SystemFontMatcher.Instance;

        // Plain Latin text gives no runs at all.
        Assert.Empty( matcher.FindTextRuns( "abc" ) );
        var run = Assert.Single( matcher.FindTextRuns( "Привет мир" ) );
        // The two Cyrillic words and the space between them join into one run covering all 10
        // characters.
        Assert.Equal( ( SystemFontMatcher.TextRunType.ComplexScript, 0, 10 ), ( run.Type, run.Start, run.Length ) );
        // A family that is installed is matched to itself.
        Assert.Equal( "DejaVu Serif", matcher.MatchTypeface( null, "DejaVu Serif", 400, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, null, "Hello" ).FamilyName );
        Assert.NotNull( matcher.GetEmojiTypeface( ) );
    }

    [Fact]
    public void FontMixingAndEmojiHelperFindScriptRuns()
    {
        var run = Assert.Single( FontMixing.Instance.DetermineAllCharacterTypes( "Привет" ) );
        var emojiHelperRun = Assert.Single( WelreLio.__xxxxxxx______xx_xx__xx.EmojiHelper.Instance.GetRuns( "Привет мир" ) );

        // FontMixing is expected to report the Cyrillic word as CHARACTERTYPE_TYPE_LATIN, covering
        // all 6 characters.
        Assert.Equal( ( FontMixing.CHARACTERTYPE_TYPE.CHARACTERTYPE_TYPE_LATIN, 0, 6 ), ( run.CharacterType, run.CharacterIndex, run.CharacterLength ) );
        Assert.Equal( ( 0, 10 ), ( emojiHelperRun.Start, emojiHelperRun.Length ) );
        Assert.True( FontMixing.Instance.HasAllGlyphs( "ab" ) );
        // A character from a supplementary private-use plane makes HasAllGlyphs false.
        Assert.False( FontMixing.Instance.HasAllGlyphs( "a\U00100000" ) );
    }
}
