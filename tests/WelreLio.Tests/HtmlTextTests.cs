/*
 * Runs text helpers from several namespaces against shared expectations: word counting of
 * HTML-decoded text, string escaping, HTML-to-plain-text conversion and pasted-HTML cleanup. The
 * same tree, LRU cache, work queue and usage cache checks as elsewhere are also run against the
 * members of WelreLio._x_lorlerix___xx_xx_xx_x_. The profilers and the work queue are checked
 * through NLog: CaptureLogs replaces the global configuration with an in-memory target that
 * records each event's level, so tests count Info and Warn lines. Because that configuration is
 * process-wide, the class joins a collection that has parallel runs disabled.
 */
using System.Text.RegularExpressions;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace WelreLio.Tests;

// The profilers log through NLog's global configuration: run them apart from other tests.
[CollectionDefinition( "NLog configuration", DisableParallelization = true )]
public class NLogConfigurationCollection { }

[Collection( "NLog configuration" )]
public class HtmlTextTests
{
    /// <summary>
    /// Every entry, CleanXML included, must give the same counts for the same input.
    /// </summary>
    static readonly Func<string, int>[] WordCounters =
    {
        WelreLio.Sys.WordCounter.CountWords,
        WelreLio._x_______xxx_xxx__x_x_.WordCounter.CountWords,
        WelreLio._xxx__xxx__xx__x__x_lorlerix.HtmlWordCounter.CountWords,
        WelreLio.Common.WordCounter.CountWords,
        WelreLio.BrainCom.XMLCleaner.CleanXML,
    };

    [Fact]
    public void CountWordsCountsWordsAndNumbersOfDecodedText()
    {
        foreach( var count in WordCounters )
        {
            // a digit inside a word and a letter after a number start no new word
            Assert.Equal( 3, count( "abc123def don't x" ) );
            // '.' and ',' continue a number; the decoded '&' is no word
            Assert.Equal( 4, count( "It's 3.14 &amp; 1,000 ok" ) );
        }
    }

    static readonly Func<string, string>[] Escapers =
    {
        WelreLio.BrainCom.XMLHelpers.JavaScriptStringEncode,
        WelreLio.Common.JavaScriptStringEscaper.Escape,
        WelreLio.Sys.JsonStringEscaper.Escape,
        WelreLio._x_______xxx_xxx__x_x_.JsonStringEscaper.EscapeString,
        WelreLio._xxx__xxx__xx__x__x_lorlerix.JsonStringEscaper.Escape,
        WelreLio.Sys.JsStringEncoder.Encode,
    };

    [Fact]
    public void EscapersReplaceOnlyCharsThatNeedEscaping()
    {
        foreach( var escape in Escapers )
        {
            Assert.Equal( "", escape( null ) );
            Assert.Equal( "", escape( "" ) );
            var plain = "plain é";
            // Text that needs no escaping must come back as the same string instance, even with
            // the non-ASCII é.
            Assert.Same( plain, escape( plain ) );

            var escaped = escape( "ab\ncd" );
            // A length of 6 means the newline became exactly two characters between the untouched
            // "ab" and "cd".
            Assert.Equal( 6, escaped.Length );
            Assert.StartsWith( "ab", escaped );
            Assert.EndsWith( "cd", escaped );
        }
    }

    [Fact]
    public void HtmlToPlainTextDropsTagsDecodesEntitiesAndFoldsBlankLines()
    {
        var toText = WelreLio._x_______xxx_xxx__x_x_.HtmlTextConverter.ToPlainText;
        // Trace: the tags are removed, &lt;b&gt; decodes to "<b>", four newlines fold to two, and
        // the spaces around "c" and at the end are trimmed.
        Assert.Equal( "a <b>\n\nc", toText( "<b>a</b> &lt;b&gt;\n\n\n\n c " ) );
        // Doubly encoded text is decoded only once, so the inner &lt; stays as literal text.
        Assert.Equal( "x<y", toText( "x&amp;lt;y" ) );
        // entity names keep their case; plain text after an '&' that starts no entity stays as it is
        Assert.Equal( "AT&T Été a & b", toText( "AT&amp;T &Eacute;t&eacute; a & b" ) );
        // The nested "<x <y>>" is removed entirely, and decimal, hex and beyond-BMP numeric
        // entities all decode; the last one becomes a surrogate pair.
        Assert.Equal( "abAB\U0001F600", toText( "a<x <y>>b&#65;&#x42;&#128512;" ) );
        Assert.Null( toText( null ) );
        // two hidden-string copies: text after an encoded '&' and after a bare '&' is read as text, tags and all
        foreach( var copy in new Func<string, string>[] { WelreLio._x__x_xx___x___xxx__xxx_.HtmlText.ToPlainText,
                     WelreLio._xxx_x_x_xxx_lorlerix__x_xx._xxxxxxx_xxxxx_____lorlerix.__x___xxxxxx__x__x___xxx } )
            Assert.Equal( "AT&T Corp; a & b;A", copy( "AT&#38;T <i>Corp</i>; a & <b>b</b>;&#x41;" ) );
    }

    [Fact]
    public void ReduceHtmlDecodesOnlyNumericEntitiesAsCodes()
    {
        var reduce = WelreLio.__xxxxxx_x_x___x_xx___x.HtmlCleaner.ReduceHtml;
        // Tags are removed and blank lines fold to one empty line, as in the plain-text converter.
        Assert.Equal( "a x\n\nc", reduce( "<b>a</b> x\n\n\n\n c " ) );
        Assert.Equal( "aABb", reduce( "a&#65;&#X42;b" ) );
        // Without a '#', "&50;" is not an entity and stays as written.
        Assert.Equal( "a&50;b", reduce( "a&50;b" ) );
        // Named entities are also expected to decode here, with their case kept.
        Assert.Equal( "AT&T Été a & b", reduce( "AT&amp;T &Eacute;t&eacute; a & b" ) );
    }

    [Fact]
    public void PastedHtmlCleanupPathsThatRun()
    {
        // EmbedImages rewrites each source inside its match: group 1 in place, a group-less match whole
        foreach( var replace in new Func<Regex, string, string, string, string>[]
                     { WelreLio.Converter.TextConverter.ReplaceInMatches,
                       WelreLio._xxx__xxx__xx__x__x_lorlerix.HtmlTextHelper.ReplaceWithinMatches } )
        {
            // Only the text inside a match changes: group 1 becomes "b.png", and the bare "a.png"
            // outside any match is left alone.
            Assert.Equal( "<img src=\"b.png\"> a.png",
                replace( new Regex( "src=\"([^\"]*)\"" ), "<img src=\"a.png\"> a.png", "a.png", "b.png" ) );
            Assert.Equal( "x y", replace( new Regex( "a.png" ), "a.png y", "a.png", "x" ) );
        }

        // text without exotic white space passes the normaliser unchanged, surrogate pairs included
        Assert.Equal( "abc😀 d", WelreLio.Converter.TextConverter.NormalizeText( "abc😀 d" ) );
        Assert.Equal( "abc😀 d", WelreLio._xxx__xxx__xx__x__x_lorlerix.HtmlTextHelper.ConvertAndNormalizeWhitespace( "abc😀 d" ) );
    }

    static MemoryTarget CaptureLogs()
    {
        // With the level as the only layout, each captured line is just a level name such as
        // "Warn" or "Info".
        var target = new MemoryTarget { Layout = "${level}" };
        var config = new LoggingConfiguration( );
        config.AddRule( NLog.LogLevel.Trace, NLog.LogLevel.Fatal, target, "*" );
        // Assigning Configuration replaces the global setup for every logger in the process.
        NLog.LogManager.Configuration = config;
        return target;
    }

    static int Count( MemoryTarget target, string level )
    {
        // Flush first, so events still on their way reach the target before they are counted.
        NLog.LogManager.Flush( );
        return target.Logs.Count( l => l == level );
    }

    [Fact]
    public void ProfilerTimesSectionsAndReportsEach()
    {
        var logs = CaptureLogs( );
        var a = new WelreLio._x_lorlerix___xx_xx_xx_x_.Profiler( );
        var b = new WelreLio.Sys.Profiler( );
        foreach( var (begin, end, report) in new (Action<string, string>, Action<string, string>, Action)[]
                     {
                         ( ( s, p ) => a.Begin( s, p ), ( s, p ) => a.End( s, p ), ( ) => a.Report( ) ),
                         ( ( s, p ) => b.Begin( s, p ), ( s, p ) => b.End( s, p ), ( ) => b.Report( ) ),
                     } )
        {
            // One target serves both profilers, so it is cleared before each one runs.
            logs.Logs.Clear( );
            begin( "A", "x" );
            Thread.Sleep( 20 );
            end( "A", "x" );
            begin( "A", "y" );
            end( "A", "y" );
            // Both Begin/End pairs match, so no warning is logged.
            Assert.Equal( 0, Count( logs, "Warn" ) );

            // one line for the section, one for each of its parts
            report( );
            Assert.Equal( 3, Count( logs, "Info" ) );

            // An End for section B, which was never begun, must log exactly one warning.
            end( "B", "z" );
            Assert.Equal( 1, Count( logs, "Warn" ) );
        }
    }

    [Fact]
    public void ProfilerVariantsStopWhatTheyStarted()
    {
        var logs = CaptureLogs( );
        var a = new WelreLio._x_______xxx_xxx__x_x_.Profiler( );
        a.Start( "A", "x" ); a.Stop( "A", "x" );
        var b = new WelreLio._x__x_xx___x___xxx__xxx_.Profiler( );
        b.Start( "A", "x" ); b.Stop( "A", "x" );
        var c = new WelreLio.Sys.RouteTimer( );
        c.Start( "A", "x" ); c.Stop( "A", "x" );
        Assert.Equal( 0, Count( logs, "Warn" ) );

        // their warnings would throw: a pair that matches must not reach them
        var d = new WelreLio._xx___x___xxxxxx_xxxxxx.SectionProfiler( );
        d.Start( "A", "x" ); d.Stop( "A", "x" );
        var e = new WelreLio._xxx______xxxxx_xx__xxx_.PerformanceProfiler( );
        e.Start( "A", "x" ); e.Stop( "A", "x" );
        var f = new WelreLio.__xxxxxx_x_x___x_xx___x.CodeTimer( );
        f.StartTimer( "A", "x" ); f.StopTimer( "A", "x" );
    }

    [Fact]
    public void TreeNodeListsAncestorsAndWalkerGoesBreadthFirst()
    {
        var root = new WelreLio._x_lorlerix___xx_xx_xx_x_.______xx__x_xxxxxxxxx<string>( "root" );
        var a = new WelreLio._x_lorlerix___xx_xx_xx_x_.______xx__x_xxxxxxxxx<string>( "a" ) { _x_xx_xxx_xxxxxxx_______ = root };
        var b = new WelreLio._x_lorlerix___xx_xx_xx_x_.______xx__x_xxxxxxxxx<string>( "b" ) { _x_xx_xxx_xxxxxxx_______ = a };
        // b's ancestors are expected nearest first: a, then root.
        Assert.Equal( new[] { a, root }, b.__x_x__x_xx__xxxxxxx____( ) );

        var children = new Dictionary<int, int[]> { [1] = new[] { 2, 3 }, [2] = new[] { 4 }, [3] = new[] { 5 } };
        var walker = new WelreLio._x_lorlerix___xx_xx_xx_x_.____x_x_xx________x_xx_<int>(
            n => children.TryGetValue( n, out var c ) ? c : Array.Empty<int>( ) );
        // Expected in level order: 1, then its children 2 and 3, then the grandchildren 4 and 5.
        Assert.Equal( new[] { 1, 2, 3, 4, 5 }, walker._xxx__x_x_xx____x___xx_( 1 ) );
    }

    [Fact]
    public void LruCacheEvictsTheLeastRecentReleasedEntry()
    {
        var cache = new WelreLio._x_lorlerix___xx_xx_xx_x_.___xx_lorlerix_____x_x_____<string, string>( 2, false );
        var evicted = new List<string>( );
        cache._____xx_xx____x_x__x_x_x += ( _, v ) => evicted.Add( v );
        cache._______xxx_x_____x__x__( "k1", "v1" );
        cache._______xxx_x_____x__x__( "k2", "v2" );
        cache._x_x__x_x__xx_x_x_x__xxx( "v1" );
        // A second release of "v1" goes below zero and throws.
        Assert.Throws<Exception>( ( ) => cache._x_x__x_x__xx_x_x_x__xxx( "v1" ) );

        cache._______xxx_x_____x__x__( "k3", "v3" );
        // Adding k3 to a capacity of 2 evicts v1, the only entry whose count is zero; v2 still
        // holds its add reference.
        Assert.Equal( new[] { "v1" }, evicted );
        Assert.Null( cache._x___x_xxx_lorlerix_x__x__( "k1" ) );
        Assert.Equal( "v2", cache._x___x_xxx_lorlerix_x__x__( "k2" ) );

        // a re-added key leaves no old node behind whose eviction would drop the new entry
        var readd = new WelreLio._x_lorlerix___xx_xx_xx_x_.___xx_lorlerix_____x_x_____<string, string>( 3, false );
        readd._______xxx_x_____x__x__( "a", "A" );
        readd._x_x__x_x__xx_x_x_x__xxx( "A" );
        readd._______xxx_x_____x__x__( "b", "B" );
        readd._x_x__x_x__xx_x_x_x__xxx( "B" );
        // Four keys in a capacity of 3: "b" is released and older than the re-added "a", so it is
        // the one expected to go.
        readd._______xxx_x_____x__x__( "a", "A2" );
        readd._______xxx_x_____x__x__( "c", "C" );
        readd._______xxx_x_____x__x__( "d", "D" );
        Assert.Equal( "A2", readd._x___x_xxx_lorlerix_x__x__( "a" ) );
        Assert.Null( readd._x___x_xxx_lorlerix_x__x__( "b" ) );

        // gets and releases on several threads lose no count; a get racing eviction or re-adding does not throw
        var counted = new WelreLio._x_lorlerix___xx_xx_xx_x_.___xx_lorlerix_____x_x_____<int, string>( 1, false );
        counted._______xxx_x_____x__x__( 0, "0" );
        // Gets and releases are balanced, so afterwards only the add reference should remain: one
        // release reaches zero and the next throws.
        Parallel.For( 0, 4, _ => { for( int i = 0; i < 20000; i++ ) { counted._x___x_xxx_lorlerix_x__x__( 0 ); counted._x_x__x_x__xx_x_x_x__xxx( "0" ); } } );
        counted._x_x__x_x__xx_x_x_x__xxx( "0" );
        Assert.Throws<Exception>( ( ) => counted._x_x__x_x__xx_x_x_x__xxx( "0" ) );
        var churn = new WelreLio._x_lorlerix___xx_xx_xx_x_.___xx_lorlerix_____x_x_____<int, string>( 1, true );
        // Thread 0 keeps re-adding keys 0 and 1 while the other threads get them; the test passes
        // if nothing throws.
        Parallel.For( 0, 4, t => { for( int i = 0; i < 50000; i++ ) { if( t == 0 ) churn._______xxx_x_____x__x__( i % 2, $"{i % 2}" ); else churn._x___x_xxx_lorlerix_x__x__( i % 2 ); } } );
    }

    [Fact]
    public void WorkQueueRunsAtMostMaxAtOnceAndWaitsWhilePaused()
    {
        var logs = CaptureLogs( );
        int running = 0, most = 0, done = 0, idle = 0;
        var queueLock = new object( );
        using var finished = new ManualResetEventSlim( );
        var queue = new WelreLio._x_lorlerix___xx_xx_xx_x_.__xxx__x__xxx_xx_xxxxxx_<int>( 2, i =>
        {
            var now = Interlocked.Increment( ref running );
            lock( queueLock ) most = Math.Max( most, now );
            Thread.Sleep( 10 );
            Interlocked.Decrement( ref running );
            Interlocked.Increment( ref done );
            // Item 3 throws after it is counted, so done still reaches 5 if the queue carries on
            // past a failing item.
            if( i == 3 ) throw new InvalidOperationException( );
        }, ( ) => { Interlocked.Increment( ref idle ); finished.Set( ); } );

        queue._xxxxxx_x__x_x___x_( );
        for( var i = 0; i < 5; i++ ) queue.__lorlerix____xx_xx____xxx( i );
        Thread.Sleep( 30 );
        // The first call before the enqueues is expected to hold the queue: no item may run within
        // 30 ms.
        Assert.Equal( 0, done );

        // After this call, all five items run and the idle callback sets finished.
        queue._x__xx__x_xxx_x_xx____( );
        Assert.True( finished.Wait( 5000 ) );
        Assert.Equal( 5, done );
        Assert.InRange( most, 1, 2 );
        Assert.Equal( 1, idle );
        NLog.LogManager.Flush( );
        // Exactly one log event is expected over the whole run; item 3 is the only item that
        // throws.
        Assert.Single( logs.Logs );
    }

    [Fact]
    public void UsageCacheDropsEntriesNotUsedSinceTheMarksWereCleared()
    {
        var made = 0;
        var cache = new WelreLio._x_lorlerix___xx_xx_xx_x_._xx____xx_xx__xx_xx___x_<string, int>( k => { made++; return k.Length; } );
        cache._xx___x_xxxxxxx__x__xx__( "a" );
        cache._xx___x_xxxxxxx__x__xx__( "a" );
        cache._xx___x_xxxxxxx__x__xx__( "bb" );
        // By the counts: "a" is made (1) and reused, "bb" is made (2); this first parameterless
        // call clears the marks, and only "bb" is used again.
        cache._xx_xx_____x_xxx_x_xx_x( );
        cache._xx___x_xxxxxxx__x__xx__( "bb" );
        // This call drops "a", which went unused since the marks were cleared, so "bb" stays
        // cached and the next "a" is made again as 3.
        cache._x_xxx_xxxxx_x___x_x__xx( );
        Assert.Equal( 2, made );
        cache._xx___x_xxxxxxx__x__xx__( "bb" );
        cache._xx___x_xxxxxxx__x__xx__( "a" );
        Assert.Equal( 3, made );
    }
}
