/*
 * Checks the string, file, URL, hash, emoji, date and delay helpers spread over StringUtils,
 * Utils, Utility, Helper and StringHelper, each through small fixed inputs whose expected outputs
 * are written out. The folder and temp-file tests work on real paths under the system temp
 * directory, and the delay test waits on real time. Several helpers exist in more than one class,
 * and the tests check the copies side by side.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using S = WelreLio.Sys.S;
using StringHelper = WelreLio._x_lorlerix___xx_xx_xx_x_.StringHelper;
using StringUtils = WelreLio.Sys.StringUtils;
using Utility = WelreLio.Sys.Utility;
using Utils = WelreLio.Utilities.Utils;

namespace WelreLio.Tests;

using Helper = WelreLio.Sys.Helper; // inside the namespace, so that it wins over namespace WelreLio.Helper

// Only paths that meet no damaged hidden string are tested (see the README).
public class StringUtilitiesTests
{
    [Fact]
    public void BlankFirstWordCountAndNoteContent()
    {
        // Whitespace only, here a space and a tab, counts as blank.
        Assert.True( StringUtils.IsBlank( " \t" ) );
        Assert.False( StringUtils.IsBlank( "a" ) );
        Assert.Equal( "hello", StringUtils.FirstWord( "  hello world " ) );
        // A null input gives an empty string rather than null.
        Assert.Equal( "", StringUtils.FirstWord( null ) );
        // A newline ends the first word just as a space does.
        Assert.Equal( "hello", Utils.FirstWord( "hello\nworld" ) );
        Assert.Null( StringUtils.FormatCount( 0 ) );
        Assert.False( StringUtils.HasNoteContent( null ) );
        // 1001 characters of plain text count as note content.
        Assert.True( StringUtils.HasNoteContent( new string( 'a', 1001 ) ) );
    }

    [Fact]
    public void SortPrefixIsStrippedAndRecognised()
    {
        // ".1.2 " is a dotted numeric prefix and goes together with its space, leaving "Name".
        Assert.Equal( "Name", StringUtils.StripSortPrefix( ".1.2 Name" ) );
        // Only the parentheses go; the digits stay, giving "12Name".
        Assert.Equal( "12Name", StringUtils.StripSortPrefix( "(12)Name" ) );
        Assert.Equal( "Name", StringUtils.StripSortPrefix( "Name" ) );
        // The prefix needs a leading dot followed by a digit: ".1 x" qualifies, "1 xx" and ".a x"
        // do not.
        Assert.True( StringUtils.HasNumericPrefix( ".1 x" ) );
        Assert.False( StringUtils.HasNumericPrefix( "1 xx" ) );
        Assert.False( StringUtils.HasNumericPrefix( ".a x" ) );
        Assert.True( StringUtils.IsAllDigits( "123" ) );
        Assert.False( StringUtils.IsAllDigits( "12a" ) );
        // A null on one side compares as equal instead of throwing.
        Assert.Equal( 0, StringUtils.NaturalCompare( null, "a" ) );
    }

    [Fact]
    public void TruncateMiddleKeepsBothEnds()
    {
        // A string already within the limit comes back unchanged.
        Assert.Equal( "abc", StringUtils.TruncateMiddle( "abc", 5 ) );
        // Ten characters cut to a limit of 6 keep the start "ab" and the end "ij", and the middle
        // "e" is gone.
        string cut = Utility.TruncateMiddle( "abcdefghij", 6 );
        Assert.StartsWith( "ab", cut );
        Assert.EndsWith( "ij", cut );
        Assert.DoesNotContain( "e", cut );
        // A limit of 1 leaves no room for both ends and throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>( () => Utility.TruncateMiddle( "abcdefghij", 1 ) );
    }

    [Fact]
    public void TruncateAtInvalidCharCutsAtFirstBadChar()
    {
        // A high surrogate followed by a letter is unpaired, so the text is cut right before it.
        Assert.Equal( "ab", StringUtils.TruncateAtInvalidChar( "ab\uD800cd" ) );
        // U+FDD0 is a Unicode noncharacter and also ends the text.
        Assert.Equal( "ab", StringUtils.TruncateAtInvalidChar( "ab\uFDD0cd" ) );
        // A low surrogate with no high surrogate in front is cut as well, even at the very end.
        Assert.Equal( "ab", StringUtils.TruncateAtInvalidChar( "ab\uDC00" ) );
        Assert.Equal( "a", StringUtils.TruncateAtInvalidChar( "a\uFFFEb" ) );
        // A proper surrogate pair, here an emoji, is kept.
        Assert.Equal( "a😀b", StringUtils.TruncateAtInvalidChar( "a😀b" ) );
    }

    [Fact]
    public void DistancesAndEmptyGuids()
    {
        // kitten to sitting takes three edits: k to s, e to i and an added g; from empty to "abc"
        // takes three insertions.
        Assert.Equal( 3, StringUtils.LevenshteinDistance( "kitten", "sitting" ) );
        Assert.Equal( 3, StringUtils.LevenshteinDistance( "", "abc" ) );
        // karolin and kathrin differ at three positions: r/t, o/h and l/r.
        Assert.Equal( 3, StringUtils.HammingDistance( "karolin", "kathrin" ) );
        // Different lengths or a null input give -1 instead of a distance.
        Assert.Equal( -1, StringUtils.HammingDistance( "a", "ab" ) );
        Assert.Equal( -1, StringUtils.HammingDistance( null, "a" ) );
        // One Guid.Empty among the arguments is enough; with no arguments the result is false.
        Assert.True( StringUtils.AnyEmpty( Guid.NewGuid( ), Guid.Empty ) );
        Assert.False( StringUtils.AnyEmpty( ) );
    }

    [Fact]
    public void FolderCopySizeAndUniquePath()
    {
        // Builds a tree holding "a" with 3 bytes at the top and "s/b" with 5 bytes in a subfolder.
        string src = Directory.CreateTempSubdirectory( ).FullName;
        File.WriteAllBytes( Path.Combine( src, "a" ), new byte[ 3 ] );
        Directory.CreateDirectory( Path.Combine( src, "s" ) );
        File.WriteAllBytes( Path.Combine( src, "s", "b" ), new byte[ 5 ] );

        // Recursive size adds both files, 3 + 5 = 8; top-level size counts only "a".
        Assert.Equal( 8, StringUtils.GetDirectorySize( src, true ) );
        Assert.Equal( 3, StringUtils.GetDirectorySize( src, false ) );

        // With the third argument true, the copy includes subfolders; with false, only top-level
        // files are copied.
        StringUtils.CopyDirectory( src, src + "_all", true, false );
        StringUtils.CopyDirectory( src, src + "_top", false, false );
        Assert.True( File.Exists( Path.Combine( src + "_all", "s", "b" ) ) );
        Assert.True( File.Exists( Path.Combine( src + "_top", "a" ) ) );
        Assert.False( Directory.Exists( Path.Combine( src + "_top", "s" ) ) );
        // Copying into the existing "_top" again with the same flags throws IOException.
        Assert.Throws<IOException>( () => StringUtils.CopyDirectory( src, src + "_top", false, false ) );

        string file = Path.Combine( src, "a" );
        // For an existing file a different path is returned, and no file exists there yet.
        string unique = StringUtils.GetUniquePath( file );
        Assert.NotEqual( file, unique );
        Assert.False( File.Exists( unique ) );
        // A path that does not exist yet comes back unchanged.
        Assert.Equal( Path.Combine( src, "c" ), StringUtils.GetUniquePath( Path.Combine( src, "c" ) ) );
        // Replace turns any backslash into '/', so the assertion holds whatever separator the
        // platform uses.
        Assert.Equal( "a/b/c", StringUtils.NormalizeDirectorySeparators( "a\\b/c" ).Replace( '\\', '/' ) );
    }

    [Fact]
    public void CombineUrlKeepsSchemeHostAndPort()
    {
        // A root-relative "/x.png" replaces the whole path "/a/b" but keeps the scheme, the host
        // and port 81.
        Assert.Equal( "http://h:81/x.png", Utils.CombineUrl( "http://h:81/a/b", "/x.png" ) );
        Assert.True( Uri.IsWellFormedUriString( Utils.CombineUrl( "http://h/a", "x.png" ), UriKind.Absolute ) );
    }

    [Fact]
    public void HashHexAndStableHash()
    {
        // The hash is compared as Base64 text against a fixed value.
        Assert.Equal( "kAFQmDzST7DWlj99KOF/cg==", StringUtils.ComputeHash( "abc" ) );
        // "ff" parses as hex 255; "zz" is not hex, and each of the four ParseHex copies answers
        // -1.
        Assert.Equal( 255, StringUtils.ParseHex( "ff" ) );
        Assert.Equal( -1, StringUtils.ParseHex( "zz" ) );
        Assert.Equal( -1, WelreLio.Sys.StringExtensions.ParseHex( "zz" ) );
        Assert.Equal( -1, Utility.ParseHex( "zz" ) );
        Assert.Equal( -1, Utils.ParseHex( "zz" ) );
        // Fixed expected values hold only because this hash does not change between processes,
        // unlike string.GetHashCode on .NET.
        Assert.Equal( 1099313834, Utility.GetStableHashCode( "abc" ) );
        Assert.Equal( 371857150, Utils.GetStableHashCode( "" ) );
    }

    [Fact]
    public void EmojiSelectorsAndCodePoints()
    {
        // U+FE0F selects emoji presentation, U+FE0E text presentation, and U+FE00 opens the
        // variation selector range.
        Assert.True( StringUtils.IsEmojiPresentationSelector( '\uFE0F' ) );
        Assert.True( StringUtils.IsTextPresentationSelector( '\uFE0E' ) );
        Assert.True( StringUtils.IsVariationSelector( '\uFE00' ) );
        Assert.False( StringUtils.IsVariationSelector( 'a' ) );
        Assert.False( StringUtils.IsEmojiPresentationSelector( '\uD800' ) );
        // The surrogate pair of 😀 gives its code point U+1F600, which is 128512.
        Assert.Equal( 128512, StringUtils.GetEmojiCode( "😀" ) );
        // ❤ is U+2764, which is 10084; the trailing U+FE0F selector is ignored.
        Assert.Equal( 10084, StringUtils.GetEmojiCode( "❤\uFE0F" ) );
        // Surrounding spaces are ignored, so " a " gives 97; two letters, as in "ab", give -1.
        Assert.Equal( 97, StringUtils.GetEmojiCode( " a " ) );
        Assert.Equal( -1, StringUtils.GetEmojiCode( "ab" ) );
        // A flag is two regional indicators, U+1F1FA and U+1F1F8, packed as (first << 32) +
        // second.
        Assert.Equal( ( 0x1F1FAL << 32 ) + 0x1F1F8, StringUtils.GetEmojiCode( "🇺🇸" ) );
    }

    [Fact]
    public void UtcTimestampAndDateFormatCheck()
    {
        var time = new DateTime( 2024, 5, 6, 7, 8, 9, DateTimeKind.Utc );
        // Formatting and then parsing with AdjustToUniversal must give back the same UTC time.
        Assert.Equal( time, DateTime.Parse( Utility.FormatUtcTimestamp( time ), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal ) );
        // A local-kind DateTime.Now is expected to throw.
        Assert.ThrowsAny<Exception>( () => Utils.FormatUtcDateTime( DateTime.Now ) );
        Assert.True( StringUtils.IsValidDateFormat( "yyyy" ) );
        // A lone "%" is not a valid custom date format, while "yyyy" is.
        Assert.False( StringUtils.IsValidDateFormat( "%" ) );
    }

    [Fact]
    public async Task RunAfterDelayRunsTheActionOnce()
    {
        // Interlocked is used because the delayed action runs on another thread.
        int runs = 0;
        Utility.RunAfterDelay( ( ) => { Interlocked.Increment( ref runs ); return Task.CompletedTask; }, 20 );
        // Polls for up to 100 rounds of 10 ms, about one second, until the first run shows.
        for( int i = 0; i < 100 && runs == 0; i++ ) await Task.Delay( 10 );
        // Waits 50 ms more, so a second run would raise the count above 1.
        await Task.Delay( 50 );
        Assert.Equal( 1, runs );
    }

    [Fact]
    public void PastedHtmlCleanupPathsThatRun()
    {
        Assert.Equal( "abc😀", Helper.CleanText( "abc😀" ) );
        // "e" followed by the combining acute U+0301 is composed into the single character é by
        // Normalization Form C.
        Assert.Equal( "caf\u00E9", Helper.CleanText( "cafe\u0301" ) );
        // An unpaired surrogate makes ReplaceExoticWhitespace throw ArgumentException.
        Assert.Throws<ArgumentException>( () => Helper.ReplaceExoticWhitespace( "a\uD800b" ) );
        // Only the text inside matches of "(a)b" changes: "ab" becomes "xb", while "cb" does not
        // match and stays.
        Assert.Equal( "xb cb", Helper.ReplaceInMatches( new Regex( "(a)b" ), "ab cb", "a", "x" ) );
        Assert.Equal( "ax", Helper.ReplaceInMatches( new Regex( "b" ), "ab", "a", "x" ) );

        string file = Path.GetTempFileName( );
        File.WriteAllBytes( file, new byte[] { 1, 2, 3 } );
        // The bytes 1, 2, 3 encode in Base64 as "AQID".
        Assert.Equal( "AQID", Helper.ReadFileAsBase64( file ) );
        // A file that does not exist gives an empty string rather than an exception.
        Assert.Equal( "", Helper.ReadFileAsBase64( file + ".missing" ) );

        string markup = S.DM_ykimg( "VALUE", "SOURCE" );
        Assert.Contains( "VALUE", markup );
        Assert.Contains( "SOURCE", markup );
    }

    [Fact]
    public void HtmlToTextDropsTagsAndKeepsLines()
    {
        // A null input gives null back, not an empty string.
        Assert.Null( StringHelper.HtmlToText( null ) );
        // Tags are dropped and the text between them is kept, starting with "a b".
        Assert.StartsWith( "a b", StringHelper.HtmlToText( "<p>a <b>b</b></p>" ) );
        // For the nested, broken markup "<a<b>c>d" the expected result starts with "d".
        Assert.StartsWith( "d", StringHelper.HtmlToText( "<a<b>c>d" ) );
    }
}
