using NLog.Config;
using NLog.Targets;
using Xunit;

namespace WelreLio.Tests;

// The profilers log through NLog's global configuration: run them apart from other tests.
[CollectionDefinition( "HtmlText NLog", DisableParallelization = true )]
public class HtmlTextNLogCollection { }

[Collection( "HtmlText NLog" )]
public class HtmlTextTests
{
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
            Assert.Equal( 4, count( "abc123def don't x" ) );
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
    };

    [Fact]
    public void EscapersReplaceOnlyCharsThatNeedEscaping()
    {
        foreach( var escape in Escapers )
        {
            Assert.Equal( "", escape( null ) );
            Assert.Equal( "", escape( "" ) );
            var plain = "plain é";
            Assert.Same( plain, escape( plain ) );

            var escaped = escape( "ab\ncd" );
            Assert.Equal( 6, escaped.Length );
            Assert.StartsWith( "ab", escaped );
            Assert.EndsWith( "cd", escaped );
            Assert.DoesNotContain( '\n', escaped );
        }
    }

    [Fact]
    public void HtmlToPlainTextDropsTagsDecodesEntitiesAndFoldsBlankLines()
    {
        var toText = WelreLio._x_______xxx_xxx__x_x_.HtmlTextConverter.ToPlainText;
        Assert.Equal( "a <b>\n\nc", toText( "<b>a</b> &lt;b&gt;\n\n\n\n c " ) );
        Assert.Equal( "x<y", toText( "x&amp;lt;y" ) );
        Assert.Equal( "abA", toText( "a<x <y>>b&#65;" ) );
        Assert.Null( toText( null ) );
    }

    [Fact]
    public void ReduceHtmlDecodesOnlyNumericEntitiesAsCodes()
    {
        var reduce = WelreLio.__xxxxxx_x_x___x_xx___x.HtmlCleaner.ReduceHtml;
        Assert.Equal( "a x\n\nc", reduce( "<b>a</b> x\n\n\n\n c " ) );
        Assert.Equal( "aAb", reduce( "a&#65;b" ) );
        Assert.Equal( "a&50;b", reduce( "a&50;b" ) );
    }

    static MemoryTarget CaptureLogs()
    {
        var target = new MemoryTarget { Layout = "${level}" };
        var config = new LoggingConfiguration( );
        config.AddRule( NLog.LogLevel.Trace, NLog.LogLevel.Fatal, target, "*" );
        NLog.LogManager.Configuration = config;
        return target;
    }

    static int Count( MemoryTarget target, string level )
    {
        NLog.LogManager.Flush( );
        return target.Logs.Count( l => l == level );
    }

    [Fact]
    public void ProfilerTimesSectionsAndReportsEach()
    {
        var logs = CaptureLogs( );
        var profiler = new WelreLio.Sys.Profiler( );
        profiler.Begin( "A", "x" );
        Thread.Sleep( 20 );
        profiler.End( "A", "x" );
        profiler.Begin( "A", "y" );
        profiler.End( "A", "y" );
        Assert.Equal( 0, Count( logs, "Warn" ) );

        profiler.Report( );
        Assert.Equal( 3, Count( logs, "Info" ) );

        profiler.End( "B", "z" );
        Assert.Equal( 1, Count( logs, "Warn" ) );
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
}
