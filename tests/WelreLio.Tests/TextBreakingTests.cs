/*
 * Checks the text breaking, word counting, Unicode class lookups and script grouping helpers from
 * WelreLio.SkiaCommon and RichTextKit against fixed strings and code points. Each test is
 * independent and shares no state. The break tests call the same cases through several entry
 * points, which must all agree. The final test reaches the internal trie type by reflection to
 * check that saving and loading it keeps every lookup the same.
 */
using System.Reflection;
using SkiaSharp;
using Topten.RichTextKit;
using WelreLio.SkiaCommon;
using Xunit;
using Kind = WelreLio.SkiaCommon.SkiaTextHelper.CharacterType;

namespace WelreLio.Tests;

public class TextBreakingTests
{
    // Cut at the last or next allowed break, with the mid-word flag (WordBreaker and the copies that run).
    [Fact]
    public void BreakTextCutsAtAllowedBreakAndFlagsMidWord()
    {
        // Index 7 falls inside "world", so the cut goes back to the break after the space and
        // keeps six characters.
        Assert.Equal( "hello ", WordBreaker.BreakText( "hello world", 7, true, out var mid ) );
        Assert.False( mid );
        // With false, index 3 inside "hello" moves forward to that same break.
        Assert.Equal( "hello ", WordBreaker.BreakText( "hello world", 3, false, out mid ) );
        Assert.False( mid );
        // No allowed break exists, so the cut falls mid-word and keeps characters up to and
        // including index 5.
        Assert.Equal( "hellow", WordBreaker.BreakText( "helloworld", 5, true, out mid ) );
        Assert.True( mid );
        Assert.Equal( "hellow", TextBreakHelper.TruncateAtBreak( "helloworld", 5, true, out mid ) );
        Assert.True( mid );
        Assert.Equal( "hellow", TextRunUtils.GetEllipsizedText( "helloworld", 5, true, out mid ) );
        Assert.True( mid );
    }

    [Fact]
    public void BreakTextEdgeCases()
    {
        // Every pair of these ideographs may break, so the cut at 2 is not mid-word.
        Assert.Equal( "中文", WordBreaker.BreakText( "中文字符", 2, true, out var mid ) );
        Assert.False( mid );
        // The full-width opening bracket gives no break on either side, so this falls back to a
        // mid-word cut.
        Assert.Equal( "a（", WordBreaker.BreakText( "a（b", 1, true, out mid ) );
        Assert.True( mid );
        Assert.Equal( "x", WordBreaker.BreakText( "x", 0, true, out mid ) );
        Assert.True( mid );
        Assert.Equal( "", WordBreaker.BreakText( "", 0, true, out _ ) );
        // An index past the end still cuts at the last allowed break rather than returning the
        // whole string.
        Assert.Equal( "a ", WordBreaker.BreakText( "a b", 99, true, out _ ) );
    }

    // The break rule for a pair, and counting words.
    [Fact]
    public void AllowBreakAndCountWords()
    {
        Assert.True( WordBreaker.AllowBreak( ' ', 'a' ) );
        Assert.True( WordBreaker.AllowBreak( '中', '文' ) );
        Assert.False( WordBreaker.AllowBreak( 'a', 'b' ) );
        // The apostrophe does not split "it's", but the comma and spaces do.
        Assert.Equal( 4, WordBreaker.CountWords( "it's a test, ok" ) );
        // A period splits words, giving a, b and c.
        Assert.Equal( 3, WordBreaker.CountWords( "a.b c" ) );
    }

    [Fact]
    public void BreakRuleKeepsPriorCharactersAndOpeningsWithTheirNeighbours()
    {
        Assert.False( WordBreaker.AllowBreak( '-', ')' ) );
        Assert.False( WordBreaker.AllowBreak( '中', '。' ) );
        Assert.False( WordBreaker.AllowBreak( '(', 'a' ) );
        Assert.Equal( 2, WordBreaker.CountWords( "don’t stop" ) );
        Assert.Equal( 0, WordBreaker.CountWords( "" ) );
        // An index past the end yields the last character on the left and '\0' on the right.
        WordBreaker.GetLeftRightCharacters( "ab", 5, out var left, out var right );
        Assert.Equal( ('b', '\0'), (left, right) );
        Assert.False( WordBreaker.IsCJK( 'あ' ) );
    }

    // Bidi class of a code point through the trie.
    [Fact]
    public void BidiClassesComeFromTheEmbeddedTrie()
    {
        Assert.True( WordBreaker.IsRTL( 'א' ) );
        Assert.False( WordBreaker.IsRTL( 'a' ) );
        Assert.True( WordBreaker.IsUndirected( '1' ) );
        // The digit, space and period are dropped, and the letters keep their order.
        Assert.Equal( "abא", WordBreaker.RemoveUndirectedCharacters( "a1 b.א" ) );
    }

    [Fact]
    public void TextRunUtilsStripsByUnicodeCategory()
    {
        // The hyphen, space, combining acute accent and period are all expected to go.
        Assert.Equal( "abc", TextRunUtils.StripMarksAndPunctuation( "a-b c\u0301." ) );
        Assert.True( TextRunUtils.IsCasedLetter( 'A' ) );
        Assert.False( TextRunUtils.IsCasedLetter( '1' ) );
    }

    [Theory]
    [InlineData( 0x0627, 2 )]
    [InlineData( '\n', 10 )]
    [InlineData( 0x1F600, 13 )]
    [InlineData( 0x10FFFF, 9 )]
    [InlineData( 0x0590, 1 )]
    [InlineData( 0x20C1, 5 )]
    public void TrieAppliesExplicitClassesAndBlockDefaults( int codePoint, int bidiClass )
    {
        // The class is read from the top 8 bits of the 32-bit value.
        Assert.Equal( bidiClass, (int)( UnicodeClasses.BidiData( codePoint ) >> 24 ) );
    }

    [Fact]
    public void LineBreakClassesComeFromTheTrieToo()
    {
        Assert.True( TextBreakHelper.IsClosingClass( ')' ) );
        Assert.True( TextBreakHelper.IsNoBreakClass( 'a' ) );
        Assert.False( TextBreakHelper.IsNoBreakClass( ' ' ) );
        // Letters and the digit are removed, while spaces and the parenthesis stay.
        Assert.Equal( "  (", TextBreakHelper.RemoveNoBreakClassCharacters( "a 1 (b" ) );
    }

    // Emoji and script runs, and the typeface that covers a string.
    [Fact]
    public void GroupingsFindScriptRunsAndTypefaceCoversText()
    {
        var helper = SkiaTextHelper.Instance;
        // The run starts at the first Hebrew letter, index 3, and ends at the last, index 13,
        // covering the digit and spaces between them but not the spaces outside.
        var run = Assert.Single( helper.GetCharacterGroupings( "ab שלום 1 עולם cd" ) );
        Assert.Equal( (Kind.Extended, 3, 11), (run.characterType, run.start, run.length) );
        Assert.Empty( helper.GetCharacterGroupings( "abc" ) );
        // Font-dependent (DejaVu Sans, installed by .ci/run, holds both emoji).
        Assert.Equal( new[] { (Kind.Emoji, 1, 2), (Kind.Emoji, 4, 4) },
            helper.GetCharacterGroupings( "x😀y👍🏽z" ).Select( g => (g.characterType, g.start, g.length) ) );
        Assert.NotNull( helper.GetTypefaceForString( null, SkiaTextHelper.DefaultTypeface.FamilyName, 400,
            SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, null, "A" ) );
    }

    // The Unicode trie saves and loads back the same values.
    [Fact]
    public void TrieSavesAndLoadsBackTheSameValues()
    {
        // The trie type and its building constructor and Save are not public, so reflection
        // reaches them.
        var type = typeof( UnicodeClasses ).Assembly.GetType( "Topten.RichTextKit.UnicodeTrie" );
        var data = new int[0x840 + 32 + 4];
        // Every index entry holds 0x840 >> 2, which is 0x210.
        for ( int i = 0; i < 0x800; i++ )
            data[i] = 0x840 >> 2;
        for ( int i = 0; i < 32; i++ )
            data[0x840 + i] = i * 3;
        data[^4] = 77;
        var trie = Activator.CreateInstance( type, BindingFlags.NonPublic | BindingFlags.Instance, null,
            new object[] { data, 0x10000, 99u }, null );
        var stream = new MemoryStream( );
        type.GetMethod( "Save", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( trie, new object[] { stream } );
        var loaded = Activator.CreateInstance( type, stream.ToArray( ) );
        var get = type.GetMethod( "Get" );
        uint Get( object t, int cp ) => (uint)get.Invoke( t, new object[] { cp } );

        foreach ( var cp in new[] { 0, 5, 0x25, 0xFFFF, 0x10000, 0x10FFFF, -1, 0x110000 } )
            Assert.Equal( Get( trie, cp ), Get( loaded, cp ) );
        // 15 is the 5 * 3 written at data[0x840 + 5].
        Assert.Equal( 15u, Get( loaded, 0x25 ) );
        // 77 is the element at data[^4], and 0x10000 matches the second constructor argument.
        Assert.Equal( 77u, Get( loaded, 0x10000 ) );
        // Both -1 and 0x110000 lie outside the code point range and return the third constructor
        // argument, 99.
        Assert.Equal( 99u, Get( loaded, -1 ) );
        Assert.Equal( 99u, Get( loaded, 0x110000 ) );
    }
}
