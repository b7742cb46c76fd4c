using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using WelreLio.Sys;
using Xunit;
using A = WelreLio._____x__x__x_xx___x_x_;
using B = WelreLio.___x_xxx_x__x_x_____xxx;
using C = WelreLio.__x__x_xx_xx_xx___x__x_;
using D = WelreLio._xx___x___xxxxxx_xxxxxx;
using H = WelreLio._x__x_xx___x___xxx__xxx_;

namespace WelreLio.Tests;

public class ZipGuidHttpTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own temporary root
    /// and no files are shared between tests.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory( "welrelio-i6-" ).FullName;

    /// <summary>
    /// Removes the whole temporary tree once the test ends.
    /// </summary>
    public void Dispose( )
    {
        // One test marks a.txt read-only, and a recursive delete can fail on a read-only file, so
        // every attribute is reset first.
        foreach( var f in Directory.GetFiles( _root, "*", SearchOption.AllDirectories ) )
            File.SetAttributes( f, FileAttributes.Normal );
        Directory.Delete( _root, true );
    }

    /// <summary>
    /// CreateDirectory also succeeds when the folder already exists, so calling Dir twice with one
    /// name gives back the same path.
    /// </summary>
    private string Dir( string name ) => Directory.CreateDirectory( Path.Combine( _root, name ) ).FullName;

    // {a.txt="hello", sub/b.txt="world"}
    private string Source( )
    {
        // Five bytes per file, so the tree holds 10 uncompressed bytes, which the size assertion
        // in the first test relies on.
        var src = Dir( "src" );
        Directory.CreateDirectory( Path.Combine( src, "sub" ) );
        File.WriteAllText( Path.Combine( src, "a.txt" ), "hello" );
        File.WriteAllText( Path.Combine( src, "sub", "b.txt" ), "world" );
        return src;
    }

    private string Zip( string name, params string[] entries )
    {
        // Entry names are written exactly as given and each entry holds the single character "x",
        // so a test can build archives with names such as "a:b.txt" or "../outside.txt".
        var path = Path.Combine( _root, name );
        using var za = ZipFile.Open( path, ZipArchiveMode.Create );
        foreach( var e in entries )
            using( var w = new StreamWriter( za.CreateEntry( e ).Open( ) ) )
                w.Write( "x" );
        return path;
    }

    private static void AssertTree( string dir )
    {
        Assert.Equal( "hello", File.ReadAllText( Path.Combine( dir, "a.txt" ) ) );
        Assert.Equal( "world", File.ReadAllText( Path.Combine( dir, "sub", "b.txt" ) ) );
    }

    [Fact]
    public void SharpZipLibRoundTripHonoursSkipFlagAndOverwritesReadOnlyTarget( )
    {
        var zip = Path.Combine( _root, "j1.zip" );
        ZipUtility.CreateFromDirectory( zip, Source( ) );
        // 5 bytes of "hello" plus 5 bytes of "world" give 10.
        Assert.Equal( 10, ZipUtility.GetUncompressedSize( zip ) );
        using( var s = File.OpenRead( zip ) )
            Assert.Equal( new[] { "sub/b.txt" }, ZipUtility.GetTooLongEntries( s, 255 ) );

        var dst = Dir( "dst" );
        ZipUtility.ExtractToDirectory( zip, dst );
        AssertTree( dst );

        var a = Path.Combine( dst, "a.txt" );
        File.WriteAllText( a, "mine" );
        // A last-write time one day ahead makes the local copy newer than its archive entry, so
        // extracting with the third argument true must leave "mine" in place.
        File.SetLastWriteTime( a, DateTime.Now.AddDays( 1 ) );
        ZipUtility.ExtractToDirectory( zip, dst, true );
        Assert.Equal( "mine", File.ReadAllText( a ) );

        // With the third argument false, the file is overwritten even though it is read-only, and
        // its content goes back to "hello".
        new FileInfo( a ).IsReadOnly = true;
        ZipUtility.ExtractToDirectory( zip, dst, false );
        Assert.Equal( "hello", File.ReadAllText( a ) );
    }

    [Fact]
    public void DotNetZipRoundTripAndOverwriteOfLongerFileLeavesNoOldTail( )
    {
        var src = Source( );
        var zip = Path.Combine( _root, "j1n.zip" );
        ZipUtils.CreateZipFile( zip, src, null );
        var dst = Dir( "dst" );
        ZipUtils.ExtractZipFile( zip, dst );
        AssertTree( dst );

        // SharpZipLib half of the same partial class, and the D variant (both opened with OpenOrCreate before)
        foreach( var extract in new Action<string, string>[] { ( z, d ) => ZipUtils.Extract( z, d ), ( z, d ) => D.ZipArchiveHelper.Extract( z, d ) } )
        {
            // A fresh folder for each extractor, named by a GUID with no hyphens, keeps one
            // variant's output from affecting the next.
            var over = Dir( Guid.NewGuid( ).ToString( "N" ) );
            // The old text is longer than "hello", so if the file were written without being
            // truncated, old bytes would remain after it and the exact comparison in AssertTree
            // would fail.
            File.WriteAllText( Path.Combine( over, "a.txt" ), "an old text, longer than the new one" );
            extract( zip, over );
            AssertTree( over );
        }
    }

    [Fact]
    public void ExtractSanitizesEntryNamesAndRefusesEntriesOutsideTarget( )
    {
        var logs = new List<string>( );
        var dst = Dir( "dst" );
        // The colon in "a:b.txt" has to become an underscore, and exactly one log line is expected
        // for the two entries.
        ZipRoutines.Extract( Zip( "bad.zip", "a:b.txt", "ok.txt" ), dst, logs.Add, false );
        Assert.True( File.Exists( Path.Combine( dst, "a_b.txt" ) ) );
        Assert.True( File.Exists( Path.Combine( dst, "ok.txt" ) ) );
        Assert.Single( logs );

        // s1, s2 and s3 sit directly under _root, so "../outside.txt" would resolve to _root
        // itself, which is the place the last assertion checks.
        var slip = Zip( "slip.zip", "../outside.txt" );
        // Each of the three extractors must throw IOException for the escaping entry rather than
        // skip it.
        Assert.Throws<IOException>( ( ) => ZipRoutines.Extract( slip, Dir( "s1" ), logs.Add, false ) );
        Assert.Throws<IOException>( ( ) => ZipUtils.ExtractZipFile( slip, Dir( "s2" ), logs.Add, false ) );
        Assert.Throws<IOException>( ( ) => BrainCom.ZipHelper.ExtractBrainZip( slip, Dir( "s3" ), 200, _ => { } ) );
        Assert.False( File.Exists( Path.Combine( _root, "outside.txt" ) ) );
    }

    [Fact]
    public void ArchiveSharpZipLibRejectsIsLoggedThenExtractedByTheDotNetZipFallback( )
    {
        var zip = Path.Combine( _root, "v99.zip" );
        using( var za = ZipFile.Open( zip, ZipArchiveMode.Create ) )
        using( var w = new StreamWriter( za.CreateEntry( "a.txt", CompressionLevel.NoCompression ).Open( ) ) )
            w.Write( "hello" );
        // "version needed to extract" = 99 in the local and central headers: SharpZipLib refuses, DotNetZip does not
        var bytes = File.ReadAllBytes( zip );
        // The bound i + 8 keeps the write at i + 6 inside the array. The test matches a pair (n, n
        // + 1) with n at most 3 after the two marker bytes. When n is 3 it patches offset 4, and
        // otherwise offset 6.
        for( int i = 0; i + 8 < bytes.Length; i++ )
            if( bytes[ i ] == 0x50 && bytes[ i + 1 ] == 0x4b && bytes[ i + 2 ] <= 3 && bytes[ i + 3 ] == bytes[ i + 2 ] + 1 )
                bytes[ i + ( bytes[ i + 2 ] == 3 ? 4 : 6 ) ] = 99;
        File.WriteAllBytes( zip, bytes );

        var logs = new List<string>( );
        var dst = Dir( "dst" );
        // Exactly one log line is expected, and it must report the refused version. The file must
        // still come out with its stored content.
        ZipUtility.ExtractToDirectory( zip, dst, logs.Add, false );
        Assert.EndsWith( "not supported (99)", Assert.Single( logs ) );
        Assert.Equal( "hello", File.ReadAllText( Path.Combine( dst, "a.txt" ) ) );
    }

    [Fact]
    public void LegacyImportWithNothingToShortenKeepsPathsAndReportsFullProgress( )
    {
        var zip = Path.Combine( _root, "j3.zip" );
        ZipUtility.CreateFromDirectory( zip, Source( ) );
        var dst = Dir( "dst" );
        var progress = new List<int>( );
        // Every path in the source tree is short, so no renames are returned, and the last
        // progress value reported must be 100.
        var renames = BrainCom.ZipHelper.ExtractBrainZip( zip, dst, 200, progress.Add );
        Assert.Empty( renames );
        Assert.Equal( 100, progress.Last( ) );
        AssertTree( dst );
    }

    [Fact]
    public void FileHelpersCompareFilesAndFindFreeNames( )
    {
        var x = Path.Combine( _root, "x.txt" );
        var y = Path.Combine( _root, "y.txt" );
        File.WriteAllText( x, "abc" );
        File.WriteAllText( y, "abd" );
        // The same path in a different case counts as equal. Files with the same length but
        // different bytes count as unequal, and empty paths give false.
        Assert.True( ZipUtility.AreFilesEqual( x, x.ToUpperInvariant( ) ) );
        Assert.False( ZipUtility.AreFilesEqual( x, y ) );
        File.WriteAllText( y, "abc" );
        Assert.True( ZipUtility.AreFilesEqual( x, y ) );
        Assert.False( ZipUtility.AreFilesEqual( "", "" ) );

        // When nothing exists under the name, it is returned unchanged.
        Assert.Equal( "free.txt", ZipUtility.GetUniqueName( _root, "free.txt" ) );
        // "a\nb\nc" holds two newline characters.
        Assert.Equal( 2, ZipRoutines.CountCharacter( '\n', WriteText( "c.txt", "a\nb\nc" ) ) );
    }

    private string WriteText( string name, string text )
    {
        var path = Path.Combine( _root, name );
        File.WriteAllText( path, text );
        return path;
    }

    /// <summary>
    /// Nine implementations, each taking a namespace GUID and a name, are run through the same
    /// expected value.
    /// </summary>
    public static TheoryData<Func<Guid, string, Guid>> NameBased => new( )
    {
        GuidUtility.CreateNameBased, GuidRoutines.CreateDeterministic, GuidUtils.Combine, Guidex.CreateDeterministic,
        GuidExtensions.CreateV5, A.GuidHelper.CreateNameBased, B.GuidUtility.CreateNameBased,
        C.GuidTools.CreateNameBased, D.GuidHelper.CreateNameBased,
    };

    [Theory]
    [MemberData( nameof( NameBased ) )]
    public void NameBasedGuidIsUuidV5( Func<Guid, string, Guid> create )
    {
        // This is the DNS namespace from RFC 4122. The expected result has version nibble 5 in its
        // third group ("5372"), which marks a name-based SHA-1 UUID.
        var dns = new Guid( "6ba7b810-9dad-11d1-80b4-00c04fd430c8" );
        Assert.Equal( new Guid( "886313e1-3b8a-5372-9b90-0c9aee199e5d" ), create( dns, "python.org" ) );
    }

    [Fact]
    public void NameBasedGuidRejectsNullName( )
    {
        Assert.Throws<ArgumentNullException>( ( ) => GuidUtility.CreateNameBased( Guid.Empty, null ) );
    }

    [Fact]
    public void ShortAndUrlSafeGuidForms( )
    {
        var g = new Guid( "0f8fad5b-d9cb-469f-a165-70867728950e" );
        // Sixteen GUID bytes make 24 Base64 characters, two of them padding, so the short form is
        // 22 characters long and must round-trip to the same GUID.
        Assert.Equal( "W62PD8vZn0ahZXCGdyiVDg", GuidUtility.ToShortString( g ) );
        Assert.Equal( g, GuidUtility.FromShortString( "W62PD8vZn0ahZXCGdyiVDg" ) );

        var abbreviation = GuidUtility.ToAbbreviatedString( g );
        Assert.StartsWith( "0f8f", abbreviation );
        Assert.EndsWith( "950e", abbreviation );

        // One hundred random samples check that the raw bytes of each GUID never encode to '+' or
        // '/' in standard Base64.
        for( int i = 0; i < 100; i++ )
        {
            var base64 = Convert.ToBase64String( GuidUtility.NewUrlSafeGuid( ).ToByteArray( ) );
            Assert.DoesNotContain( '+', base64 );
            Assert.DoesNotContain( '/', base64 );
        }
    }

    [Fact]
    public void HtmlToPlainTextDropsNestedTags( )
    {
        foreach( var toText in new Func<string, string>[] { Utilities.HtmlText.StripHtml, H.HtmlText.ToPlainText } )
        {
            // Null input gives null instead of an empty string. StartsWith allows trailing
            // whitespace after "xy".
            Assert.Null( toText( null ) );
            Assert.StartsWith( "xy", toText( "<p>x<b>y</b></p>" ) );
            // "a<<b>c>d" must lose the whole nested tag, leaving only "a" and "d".
            Assert.Equal( "ad", toText( "a<<b>c>d" ) );
        }
    }
    [Fact]
    public async Task HttpGetWithTimeoutAnswersFromLocalServer( )
    {
        // Binding to port 0 lets the operating system pick a free port. Stopping the listener
        // releases that port so HttpListener can claim it.
        var probe = new TcpListener( IPAddress.Loopback, 0 );
        probe.Start( );
        int port = ( (IPEndPoint)probe.LocalEndpoint ).Port;
        probe.Stop( );
        using var server = new HttpListener( );
        server.Prefixes.Add( $"http://127.0.0.1:{port}/" );
        server.Start( );
        // The server answers exactly one request with a small HTML page and then closes the
        // response.
        var serve = Task.Run( async ( ) =>
        {
            var context = await server.GetContextAsync( );
            var body = System.Text.Encoding.UTF8.GetBytes( "<html><head><title>t</title></head></html>" );
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.OutputStream.Write( body );
            context.Response.Close( );
        } );

        using var response = await HttpHelper.GetResponseAsync( $"http://127.0.0.1:{port}/t.html", 5000 );
        // Awaiting the server task brings any exception raised while serving into the test.
        await serve;
        Assert.Equal( HttpStatusCode.OK, response.StatusCode );
    }
}
