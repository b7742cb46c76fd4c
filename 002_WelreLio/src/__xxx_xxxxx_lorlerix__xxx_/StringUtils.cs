/*
 * Provides static helpers for text, paths, URLs, Unicode checks, hashing and natural sorting. Most
 * literals, such as the logger name, reserved names, regex patterns, format strings and character
 * sets, are held as encoded text. The private Decode routine turns them back into plain strings,
 * either in static field initializers or at the point of use. Natural sorting is the largest
 * connected path: NaturalStringComparer calls NaturalCompare, which drops a leading dotted-number
 * prefix, turns digit separators into spaces, splits trailing text off numbers and compares the
 * space-separated parts with CompareParts. Two 65,536-entry lookup tables, separatorLookup and
 * foldMap, are shared static state built on first use.
 */
namespace WelreLio.__xxx_xxxxx_lorlerix__xxx_;


using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WelreLio.Sys.Logging;


using Encoding = System.Text.Encoding;

/// <summary>
/// All static field initializers, including those declared near the end of the class, run in
/// textual order in the type initializer before any member is first used, so methods can rely on
/// every decoded field being ready.
/// </summary>
public static class StringUtils
{
    /// <summary>
    /// A shared comparer instance for sort APIs that take an IComparer&lt;string&gt;, such as
    /// List.Sort or OrderBy.
    /// </summary>
    public static readonly NaturalStringComparer NaturalComparer = new();

    /// <summary>
    /// Decode is static and needs no instance state, so it can supply the logger name during type
    /// initialization.
    /// </summary>
    private static readonly ILogger Logger =
        LoggerFactory.GetLogger(Decode("_z|bUO\\Rm\u0019(+q3\u0019\u001D\u0017ñ", "¯´ñ´D@2"));

    #region Files

    /// <summary>
    /// Unix time zero as a DateTime with Kind Utc, so it is accepted by FormatUtc.
    /// </summary>
    public static readonly DateTime UnixEpoch = DateTimeOffset.FromUnixTimeSeconds(0).UtcDateTime;

    public static readonly string ExtendedCharacters =
        Decode("Ößç\u009E\u009C\u0085\u008DüæâèÐÖ«ÂÌ3&\",\u0011\u0010\u001F\u0007\tsgelkPYMN·¤¤Ó«ã\u0098\u0080\u008E\u0087åúäèÔÞ´Ì6%;/)a\u001Ft\u000Csj{mmQZANG«»¬¬\u0097\u009F\u0087\u0081\u0086èøãíÕÞ×ÀÈ(:!-\u0013\u001E\u001E\0\u0004i}\u0017k%Q]C:®¼Õ¬¯\u0096\u009D\u0086ÿï\u0088\u0092àèÓØÃ¸/H!T'\u0014m\u0002xlpyg\u0019W\\KK\u00AD¾ºÔ¬çéð\u008A\u0092óýäî£ÝÈÁÓG='_\u0014\u001F\u0001\u0002\u0013s\u007F\u0010\u0019#,\\GP±³×«å\u0092ê\u0083\u0091÷ò\u0092îèÞßÁÖE;\"^]cor\u0016sxa\u0013iW_JW¶ºÍÐ«\u0090\u009E\u0080\u0094ùÿöâëÛ®°ÕADL'-a\u001Fw\u0015\u0007\u0005}\u0016nQP5ZKÀ»ÒØ\u0090",
            "®\u0088cø_\u00084(OcÎW7ó\u0086");

    /// <summary>
    /// Sentinel value for ResolveLanguage: a language equal to this, or null, means "use the
    /// current culture".
    /// </summary>
    public static readonly string AutoLanguage = Decode("ZW]_\u001AZ 869\u0015\r\u000B", "Ån\u0090Võù\u0003");

    /// <summary>
    /// ReplaceInvalidChars compares each entry with the whole upper-cased result using Equals, so
    /// only an exact full-name match counts, not a prefix.
    /// </summary>
    private static readonly string[] ReservedFileNames =
    {
        Decode("\u001B\u0010(", ""),
        Decode("\u000B0'", ""),
        Decode("f{m", ""),
        Decode("\u0099\u008B©", "BÎpV|\u008B8bûÝQÙT"),
        Decode("j\u007Fz\u000F", "\u009C×;yz_è\u009E"),
        Decode("tq\u0008~", "\u0001\u009E;\\"),
        Decode("74Ïº", "9ÆD0Ú"),
        Decode("-:1·", "\n# !ñs"),
        Decode("ÛÐë\u0098", "\u0006Ë=\u0089Û\u00A0×<ô"),
        Decode("½I@\"", "®~\u0090AñÂ\u009Fe1\"Ï\u0013«!ÖV"),
        Decode("\u001B\u0010+Z", "Ãq\"\u0001w"),
        Decode("52É³", "\u001B\rÒ{¹i"),
        Decode("{p\u000Bt", "Õhò\u0007\u0082ì"),
        Decode("\u001C\u0007\nT", "\u0019ú>ý·É®½3¢\u008Ey"),
        Decode("", "¼`V]\u008C_®\""),
        Decode("¹¬P8", "LG;'º\u00AD"),
        Decode("\u0007\u0002\rT", "·å¹ó#åG%"),
        Decode("|gjp", ""),
        Decode("\u0095°³Ø", ""),
        Decode("@CN\u0016", "×ÞÍ\u0087ô\u008C"),
        Decode("ÿê\u0095ð", "ò)*m×"),
        Decode("D_B$", "\u008D«²\u001CS?v4C"),
        Decode("\u001C*\"70¦", "")
    };

    /// <summary>
    /// Used by MatchesAddressPattern and by the prefixed branch of IsUrl; built once without
    /// RegexOptions.Compiled.
    /// </summary>
    private static readonly Regex AddressPattern =
        new(Decode(
            "\x000f" + "‫" + "\x202b" + "‬" + "\x202c" + "‭" + "\x202d" + "‮" + "\x202e" + "⁦" + "\x2066" + "⁧" + "\x2067" + "⁨" + "\x2068" +
            "⁩" + "\x2069", "8Òiµ~\u001DÉ\u0080"));

    #endregion Files

    /// <summary>
    /// Picks a language from supportedLanguages: an exact match returns at once, otherwise the last
    /// entry sharing the first two characters wins, otherwise defaultLanguage. The scan starts at
    /// index 1, so supportedLanguages[0] takes part in neither kind of match. Example: resolved
    /// "de-AT" with ["x", "en-US", "de-DE"] finds no exact match, records "de-DE" as partial and
    /// returns it. The [0..2] slices need both strings to be at least two characters long, or they
    /// throw.
    /// </summary>
    public static string ResolveLanguage(string language, List<string> supportedLanguages,
        string defaultLanguage)
    {
        var resolved = language == AutoLanguage || language == null
            ? CultureInfo.CurrentCulture.Name
            : language;

        // The invariant culture has an empty Name, so an invariant current culture falls back to
        // defaultLanguage here.
        if (resolved == "")
            resolved = defaultLanguage;

        string? partialMatch = null;

        for (var index = 1; index < supportedLanguages.Count; index++)
        {
            if (supportedLanguages[index] == resolved) return resolved;

            if (supportedLanguages[index][0..2] == resolved[0..2])
                partialMatch = supportedLanguages[index];
        }

        return partialMatch ?? defaultLanguage;
    }

    /// <summary>
    /// True for null, empty or all-whitespace text.
    /// </summary>
    public static bool IsBlank(string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }


    /// <summary>
    /// Returns the first word, using space, CR and LF as separators; the '†' character is treated
    /// as a space.
    /// </summary>
    public static string FirstWord(string text)
    {
        if (IsBlank(text)) return "";

        text = text.Trim();
        text = text.Replace('†', ' ');

        // Fast path when no separator is present. Tabs are not separators, so "a\tb" comes back
        // whole.
        if (text.IndexOfAny(new[] { '\x0020', '\n', '\r' }) < 0) return text;

        var words = text.Split(new[] { '\x0020', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

        // Covers text made only of '†' characters: "†" is not blank, but after replacement it
        // becomes " ", which splits into no words and gives "".
        if (words.Length < 1) return "";

        return words[0];
    }

    /// <summary>
    /// Zero and null both give null. One gives a fixed decoded string. Any other value gives a
    /// decoded prefix followed by the number, formatted with a decoded format string.
    /// </summary>
    public static string? DescribeValue(int? value)
    {
        if (value is 0 or null) return null;

        if (value == 1) return Decode("\u001Cv}dkRY", "O2It¥ù\u0096rôP1");

        return Decode("%", "÷QëÐõû\u009Ah") + value.Value.ToString(Decode("S\n", "yJb\u0005x´"));
    }

    /// <summary>
    /// Sums the first four key characters into a char seed, which wraps modulo 65,536. Each
    /// character is then XORed with (seed + index * 7) % 255. For example, seed 300 gives mask 45
    /// at index 0 and 52 at index 1. The mask is at most 254, so only the low eight bits of each
    /// character change. The output has the same length as the input. XOR is its own inverse, so
    /// the same routine produces encoded text from plain text.
    /// </summary>
    private static string Decode(string encoded, string key)
    {
        var seed =
            (char)(key[0] + key[1] + key[2] +
                   key[3]);

        char[] chars = encoded.ToCharArray();

        for (var index = 0; index < chars.Length; index++)
            chars[index] = (char)(chars[index] ^
                                  unchecked(seed +
                                            index * 7) % 255);

        return new string(chars);
    }

    /// <summary>
    /// Null gives false. Text longer than 1000 characters is accepted without inspection. Otherwise
    /// the text is lowercased once and the checks run from cheapest to most costly,
    /// short-circuiting: substring markers, then the keyword, then the long regex chain in
    /// StripNoise followed by HasVisibleChars.
    /// </summary>
    public static bool HasRelevantContent(string? text)
    {
        if (text == null) return false;

        if (text.Length > 1000) return true;

        text = text.ToLower();

        if (!ContainsMarker(text) &&
            !ContainsKeyword(text) &&
            !HasVisibleChars(StripNoise(text)))
            return false;

        return true;
    }

    /// <summary>
    /// Six substring tests using IndexOf(string), which compares with the current culture. Expects
    /// lowercased, non-null text, which HasRelevantContent provides.
    /// </summary>
    private static bool ContainsMarker(string? text)
    {
        if (text.IndexOf(Decode("6xux", "øìßDÖQH\u0001\u0080bR")) !=
            -1)
            return true;

        if (text.IndexOf(Decode("´àô÷ÁÈÆ",
                "Ý\u0008B`¨Æ")) != -1)
            return true;

        if (text.IndexOf(Decode(
                "\u0099ÉÞØ¤¬",
                "ó\u0098\r\u000CXº\u009Eycáßf")) != -1)
            return true;

        if (text.IndexOf(Decode("Äsd||lW",
                "¦à¼´^")) != -1)
            return true;

        if (text.IndexOf(Decode("\u0005))> (", "mnío,£\u0093ò0a§\u0089")) != -1)
            return true;

        if (text.IndexOf(Decode("\"LJA[,-", "")) !=
            -1)
            return true;

        return false;
    }

    /// <summary>
    /// Trim already removes leading white space, including the five characters tested below. So any
    /// non-empty trimmed string returns true at its first character, and only an empty trimmed
    /// string returns false.
    /// </summary>
    private static bool HasVisibleChars(string? text)
    {
        if (text is null) return false;

        text = text.Trim();

        var length = text.Length;

        var chars = text.ToCharArray();

        for (var index = 0; index < length; index++)
        {
            var ch = chars[index];
            if (ch != ' '
                && ch != '\n' && ch != '\r' &&
                ch != '\t' && ch != '\u00a0') return true;
        }

        return false;
    }

    /// <summary>
    /// Applies a fixed series of literal and regex replacements to the text. Each step works on the
    /// output of the step before, so reordering them changes the result. Any exception, such as a
    /// null input or a pattern Regex rejects, returns the untouched input instead.
    /// </summary>
    private static string StripNoise(string? text)
    {
        try
        {
            var result =
                text.Replace(Decode("s", ""), Decode("Þ", "¢5MÙMéÃÙP\u0085\u0091"));

            result =
                result.Replace(Decode("-", "!\u0014¨I"),
                    Decode("º", "©A\u0007¨ÅÌ"));

            result =
                result.Replace(Decode("D", "óA²eØî\u009E²[_"),
                    string.Empty);

            result = Regex.Replace(result,
                Decode("\x000001" + "\x0007" + "\x0012" + "\x001f" + "°" + "¹" + "¼" + "\x0087" + "\x008e" +
                       "\x0095" + "\x009c" + "ý" + "á" + "é" + "\x000e" + "\x001b" +
                       "\x000003" + "\x000007" + "\x000007" + "\x000001" + "\x0003" + "£" +
                       "_" + "\x02fc", ""),
                Decode("Ó", "Å°T)|£n\u0018\u00A0\u0093"));

            result = Regex.Replace(result,
                Decode("", "¬r~Ø\u007FØ\r¾4X\u008A"), Decode("Féíîò£", ""),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("_¦\u00AD´»\u0082\u0089\u0090\u0097\u009EíðûúÈÂÇÙÔ-,:0IMNR\u0015dbxgI", ""),
                Decode("ÒÚ\u0094ajv'", "Rv'þçÏ=#\u008A"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", "\u0099Þ\u0019c\"¥"), string.Empty,
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("" + "\x0011" + "3" + "\x0010" + "\x0085" + "ˆ" + "‰" + "’" +
                       "§" + "±" + "½" + "“" + "·" + "ֈ" + "ևֈ", "3\u0010\u0085ººz"),
                Decode("\u0095ÃÔÌ¬¼§ä", "Ò v@5\u009F\u000B^"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", ""),
                Decode("[A\u0006\u001Fñãáì¡", "7\u0090ÊÔ"), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("òùÀÇÎÕÜ$+21\u001CTMGU3>oqqLEHTñêâþîÑ\u0092\u009A", "TãZ@\u00A0Û«Myx"),
                string.Empty, RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", ""),
                Decode("", "èGÀ`¿ÐV\u0018\u0084h¾í"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", "(\u009C\\µ!"),
                Decode("ZB\u0007\u000Fûåõ©", "Ô«\u0085`\u000E#ìH"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", "{eî*Ø"),
                string.Empty, RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("\\£ª±¸¿\u0086\u008D\u0094\u009Bþáðþô\u0091\u0088Û¡\\7M>4\u001B", "()\u0093\u0097R"),
                Decode("¼", "\u0003\u0012u+ËïYÔ±\u00A0×£q"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", "§§ª\u008EfGKDÐ\u00815\u007F¶"),
                Decode("ª", "Vmf}\u007Fï\u001A']\rîÖ"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("úÁÈÏÖÝ%,3:\u001D\0\u000F\u001F\u0017(\"zyIMP", ""),
                Decode("h", "ôN\u0014\u000EÐ\u000C"),
                RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("áèïöýÄËÒÙ!4'64\u000EO[Oh\u001C\u0010k\u0001J@O", ""),
                Decode("\u0001\u001E", "Ù£è¥Mr!$"), RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("ýÄËÒÙ!(/6=\u0018\u0003\u0012\u0010j3<}\u0007=T,QU¸", ""),
                Decode("6O", "\u0002ºÙ¤\u0011("), RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("IPW^¥¬³º\u0081\u0088\u0093\u009E\u009Díá¢ñ»¹Ð¨Õ.5", ""),
                Decode("\u0003\u0018", ""), RegexOptions.IgnoreCase);
            result = Regex.Replace(result, Decode("", ""), string.Empty,
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", ":l\u001CÇQ\u0097ôò"),
                Decode("ô", "\u0001\r}IÑ(\u0081I"), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", "°¨×í\u000B(\u009Bè\u0005Úg"),
                Decode("", "BÛR>9\u0083°"), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", ""),
                Decode("k", "î^\u008E{Û¶\u0018¶"), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", "è)\u0086}Ì\u001Der+öQXUÝ"),
                Decode("\u009D", "iÛçvAÂÌ"), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("ipw~ELSZ¡¨©âïÅÏ×\u0082", "Í\t\u0090á\u00875©áÔªP>"),
                Decode("\u0010K+d", "òj\u000BÏ\u0014s\u0008tÆÑM"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("RY\u00A0§®µ¼\u0083\u008A\u0091\u009EÙ´¬§·Ù", "\u0011¦\u0092(Iéô\u0083?aùZ1"),
                Decode("¾", ""), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("ÇÎÕÜ$+29\0\u0007\u0008YHx", "fFzÀå~Ý\"²ôÜÞbJ"),
                Decode("\u00AD", "\u0092\u00122º0çÅ¸¨"),
                RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("\u0016\u001Ddkry@GNUZäþª", "ëqâõÁ"),
                Decode("\u000B", "%\u009D\u0014^¯"),
                RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("\u000C\u0013\u001Aahov}DKT\u001Aï÷÷®", "e¦ö)~o"),
                Decode("\u0007U\u0014", "ë£ý¡º\u008A¨Î_î"),
                RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("", ""),
                Decode("Ø\u0085×", ""), RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("", "hÌÉl\u009AGæ"),
                string.Empty,
                RegexOptions.IgnoreCase);

            result = result.Replace(Decode("\u008C", "*Ý\u0002|\u0014\u00A0"),
                Decode("\u008D", "°2!|Ã\u0014g×<ð®"));

            result = Regex.Replace(result,
                Decode("\u009C¶ëáðþõÍáÚ", ""),
                Decode("CX", "åàÞ¨É\u0080FÚ²Ô"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("åÝòÊÉÙÜÖ\u000F$", "æª±\u008Af¯>\u000B"),
                Decode("@Y", ""), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("Úð( /?6\u000C&\u001B", "þ\u0008O\u009CË"),
                Decode("ÎÃ", "^;Î_ê<"),
                RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("", "THouÉÁ\u0006I®\u009Ct&"),
                Decode("zw", ""),
                RegexOptions.IgnoreCase);
            result = Regex.Replace(result,
                Decode("so@X~W®¤\u009E³", "¬(c#8/8å\u0080\u0085"),
                Decode("\u00ADª", "QN\u0003ý%"), RegexOptions.IgnoreCase);

            result = Regex.Replace(result,
                Decode("\n$\u0019\u001F7lg", ""),
                Decode("o`", ""), RegexOptions.IgnoreCase);

            // These two patterns are used by the loop below, which grows them each pass.
            string pattern = Decode("" + "\x007f", "½\u0086hÓ\u0016");
            var      secondPattern = Decode("" + "<", "");

            // Each pass replaces the current pattern and secondPattern, then lengthens each by one
            // decoded character. Pass k therefore targets forms that are k characters longer. The
            // loop bound re-reads result.Length after every pass, because the replacements change
            // the length.
            for (var index = 0; index < result.Length; index++)
            {
                result = result.Replace(pattern,
                    Decode("ÕÒ", "ú\u000Blf\u001Di"));
                result =
                    result.Replace(secondPattern, Decode("!&?4", ""));


                pattern += Decode("É", "\u0096!ÂJ\u009F*ê¤gô");
                secondPattern += Decode("¤", "+Í=wµ\u0010\u001Dó1dc/òÄ\u0088¶");
            }


            return result;
        }
        catch
        {
            return text;
        }
    }


    /// <summary>
    /// Culture-sensitive substring test; expects the lowercased, non-null text passed by
    /// HasRelevantContent.
    /// </summary>
    private static bool ContainsKeyword(string? text)
    {
        return text.IndexOf(Decode("9xrxMM", "")) >= 0;
    }


    /// <summary>
    /// char.IsDigit accepts any Unicode decimal digit, not only ASCII. An empty string returns true
    /// because the loop never runs.
    /// </summary>
    public static bool IsAllDigits(string? text)
    {
        var value = text;
        for (var index = 0; index < value.Length; index++)
            if (!char.IsDigit(value[index]))
                return false;

        return true;
    }

    /// <summary>
    /// Compares two parts from NaturalCompare. With DigitsFirst false, the first block is skipped.
    /// Two text parts compare with the culture-sensitive CompareTo. A text part that does not start
    /// with a digit also compares as text. Otherwise, a numeric part sorts before a text part that
    /// starts with a digit: "5x" against "7" returns 1. Two numeric parts compare as BigInteger, so
    /// digit runs of any length order by value: "2" precedes "10", and "007" equals "7".
    /// </summary>
    private static int CompareParts(string? left, string? right)
    {
        var leftIsNumber = IsAllDigits(left);
        var rightIsNumber = IsAllDigits(right);

        if (DigitsFirst)
        {
            if (!leftIsNumber && !rightIsNumber)
                return left.CompareTo(right);

            if (!leftIsNumber) return 1;

            if (!rightIsNumber) return -1;
        }

        if (!leftIsNumber && !rightIsNumber)
            return left.CompareTo(right);

        if (!leftIsNumber && !char.IsDigit(left[0]) ||
            !rightIsNumber && !char.IsDigit(right[0]))
            return left.CompareTo(right);

        if (!leftIsNumber) return 1;

        if (!rightIsNumber) return -1;

        var leftNumber = BigInteger.Zero;
        BigInteger.TryParse(left, out leftNumber);

        var rightNumber = BigInteger.Zero;
        BigInteger.TryParse(right, out rightNumber);

        return leftNumber.CompareTo(rightNumber);
    }

    /// <summary>
    /// Replaces a separator character that follows a digit with a space, when the next character is
    /// a digit, a space, or the end of the text. With a separator s, "1s000" becomes "1 000" and
    /// "12s" becomes "12 ". The index &lt; length - 1 short-circuit guards the index + 1 read.
    /// </summary>
    public static string? SplitNumberSeparators(string? text)
    {
        if (text == null) return null;

        if (separatorLookup == null) InitSeparatorLookup();

        var chars = text.ToCharArray();
        for (int length = chars.Length, index = 1;
             index < length;
             index++)
            if (char.IsDigit(chars[index - 1]))
                if (index == length - 1 ||
                    char.IsDigit(chars[index + 1]) ||
                    chars[index + 1] == ' ')
                    if (separatorLookup[chars[index]])
                    {
                        chars[index] = ' ';
                        // Skips the character after a replaced separator; that character is a
                        // digit or a space, so it cannot itself be a separator after a digit.
                        index++;
                    }

        return new string(chars);
    }

    /// <summary>
    /// Finds each token that starts with a digit, at position 0 or after a space, and then turns
    /// into a non-space, non-digit character. A space and '_' are inserted before that character,
    /// so "12ab 3" becomes "12 _ab 3". The '_' makes the split-off text start with a non-digit, so
    /// CompareParts compares it as text. Tokens such as "ab1" never enter number state and stay
    /// whole.
    /// </summary>
    private static string? SeparateTrailingText(string? text)
    {
        if (text == null) return null;

        var inNumber = false;
        List<int> positions = null;
        for (var index = 0; index < text.Length; index++)
        {
            var wasNumber = inNumber;

            if (index == 0 || text[index - 1] == ' ')
                inNumber = true;

            inNumber &= char.IsDigit(text[index]);
            if (wasNumber && !inNumber && text[index] !=
                ' ')
            {
                positions ??= new List<int>();

                positions.Add(index);
            }
        }

        if (positions == null) return text;

        // The output is sized exactly: each recorded position adds two characters.
        var result =
            new char[text.Length + (positions.Count * 2)];
        var target = 0;
        for (var index = 0; index < text.Length; index++)
        {
            if (positions.Contains(index))
            {
                result[target] = ' ';
                result[target + 1] = '_';
                target += 2;
            }

            result[target] = text[index];
            target++;
        }

        return new string(result);
    }


    /// <summary>
    /// Extension method. Text up to maxLength is returned as is. Longer text keeps maxLength / 2 -
    /// 1 characters from each end around a three-character decoded marker. For maxLength 10 on a
    /// 20-character string, it keeps the first 4 and the last 4 characters.
    /// </summary>
    public static string? Ellipsize(this string? text, int maxLength)
    {
        if (text == null || text.Length <= maxLength)
            return text;

        return text.Remove(maxLength / 2 - 1) + Decode("\u001A\u0015l", "") +
               text.Substring(text.Length - (maxLength / 2 - 1));
    }

    /// <summary>
    /// Builds a table with one bool per UTF-16 code unit, true for each character of
    /// NumberSeparators, so SplitNumberSeparators can index it directly with any char.
    /// </summary>
    private static void InitSeparatorLookup()
    {
        separatorLookup = new bool[char.MaxValue + 1];
        for (var index = 0; index < NumberSeparators.Length; index++)
            separatorLookup[NumberSeparators[index]] = true;
    }

    private static bool[] separatorLookup;

    /// <summary>
    /// A public readonly array: the reference cannot be replaced, but callers can still change its
    /// elements.
    /// </summary>
    public static readonly char[] PunctuationChars =
    {
        ' ',
        '\r',
        '\n',
        '`',
        '‘',
        '’',
        '“',
        '”',
        '.',
        '_',
        '/',
        '\\',
        '=',
        '+',
        '&',
        '#',
        '^',
        '*',
        '?',
        '(',
        ')',
        '~',
        '|',
        '[',
        ']',
        '{',
        '}',
        ';',
        ':',
        '<',
        '>',
        ',',
        '!',
        '@',
        '$',
        '%',
        '"',
        '\''
    };


    /// <summary>
    /// Maps every UTF-16 code unit through foldMap, so the output always has the same length as the
    /// input and surrogate pairs are mapped unit by unit.
    /// </summary>
    public static string? FoldCharacters(string? text)
    {
        if (text == null) return null;

        if (foldMap == null) InitFoldMap();

        var chars = text.ToCharArray();
        for (var index = 0; index < chars.Length; index++)
            chars[index] = foldMap[chars[index]];

        return new string(chars);
    }

    private static char[] foldMap;

    /// <summary>
    /// Starts with an identity table, then maps every char to its lowercase form under the current
    /// culture. Because the table is built once, the culture in effect at the first FoldCharacters
    /// call is fixed for the rest of the process. FoldPairs is then read as (from, to) pairs,
    /// applied after lowercasing so they take precedence. Each pair is applied to both the source
    /// char and its uppercase form, so folding does not depend on case. FoldPairs must have an even
    /// length.
    /// </summary>
    private static void InitFoldMap()
    {
        foldMap = new char[char.MaxValue + 1];
        for (var index = 0; index < foldMap.Length; index++)
            foldMap[index] = (char)index;

        for (var index = 0; index < foldMap.Length; index++)
            foldMap[index] = ToLowerChar((char)index);

        for (var index = 0; index < FoldPairs.Length; index += 2)
            foldMap[FoldPairs[index]] = FoldPairs[index + 1];

        for (var index = 0; index < FoldPairs.Length; index += 2)
            foldMap[ToUpperChar(FoldPairs[index])] =
                FoldPairs[index + 1];
    }

    /// <summary>
    /// Returns the text up to the first position reported by IndexOfInvalidChar, or the whole text
    /// when there is none.
    /// </summary>
    public static string TruncateAtInvalidChar(string? text)
    {
        var index = IndexOfInvalidChar(text);

        if (index != -1) return text.Substring(0, index);

        return text;
    }

    /// <summary>
    /// Returns the index of the first ill-formed or noncharacter UTF-16 unit, or -1. Units below
    /// 0xD800 are accepted at once. A high surrogate must be followed by a low surrogate; if it is
    /// missing, the high surrogate's index is returned. A pair is combined into a code point: D83D
    /// DE00 gives 0x3D * 1024 + 0x200 + 0x10000 = 0x1F600. Code points ending in FFFE or FFFF are
    /// rejected at the low surrogate's index. Single units reject lone low surrogates,
    /// U+FDD0–U+FDEF, and U+FFFE/U+FFFF.
    /// </summary>
    private static int IndexOfInvalidChar(string text)
    {
        int code, low;
        var index = 0;
        for (; index < text.Length; index++)
        {
            code = text[index];
            if (code < 0xD800) continue;

            if (code >= 0xD800 && code <= 0xDBFF)
            {
                index++;
                if (index == text.Length) return index - 1;

                low = text[index];
                if (low < 0xDC00 || low > 0xDFFF) return index - 1;

                code = (code - 0xD800) * 1024 + (low - 0xDC00) + 0x10000;
                if (code > 0x10FFFF) return index;

                if ((code & 0xFFFE) == 0xFFFE) return index;
            }
            else
            {
                if (code >= 0xDC00 && code <= 0xDFFF) return index;

                if (code >= 0xFDD0 && code <= 0xFDEF) return index;

                if ((code & 0xFFFE) == 0xFFFE) return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Lowercases one character through string.ToLower, so the current culture applies.
    /// </summary>
    private static char ToLowerChar(char ch)
    {
        return new string(new[] { ch }).ToLower()[0];
    }

    /// <summary>
    /// Uppercases one character through string.ToUpper, with the current culture.
    /// </summary>
    private static char ToUpperChar(char ch)
    {
        return new string(new[] { ch }).ToUpper()[0];
    }

    /// <summary>
    /// Classic edit distance over a full (m+1) × (n+1) matrix. Each cell takes the cheapest of
    /// deletion, insertion or substitution, where substitution costs 0 for equal characters.
    /// "kitten" and "sitting" give 3. Memory grows with the product of the two lengths, and the
    /// matrix is allocated before the empty-string shortcuts.
    /// </summary>
    public static int LevenshteinDistance(string source, string target)
    {
        var sourceLength = source.Length;
        var targetLength = target.Length;
        var distances = new int[sourceLength + 1, targetLength + 1];

        if (sourceLength == 0) return targetLength;

        if (targetLength == 0) return sourceLength;

        for (var i = 0; i <= sourceLength; i++)
            distances[i, 0] = i;

        for (var j = 0; j <= targetLength; j++)
            distances[0, j] = j;

        for (var i = 1; i <= sourceLength; i++)
        for (var j = 1; j <= targetLength; j++)
        {
            var cost = target[j - 1] == source[i - 1] ? 0 : 1;
            distances[i, j] = Math.Min(Math.Min(distances[i - 1, j] + 1, distances[i, j - 1] + 1),
                distances[i - 1, j - 1] + cost);
        }

        return distances[sourceLength, targetLength];
    }

    /// <summary>
    /// For text of four or more characters starting with '(', removes that '(' and the first ')',
    /// unless the ')' is the last character. "(a)b" becomes "ab", while "(abc)" is returned
    /// unchanged. Any other text goes to RemoveNumberPrefix with trimming.
    /// </summary>
    public static string? StripTitlePrefix(string? text)
    {
        if (text == null) return null;

        if (text.Length >= 4 && text[0] == '(')
        {
            var rest = text.Substring(1);
            var close = rest.IndexOf(')');
            if (close > -1 && close < rest.Length - 1)
            {
                rest = rest.Substring(0, close) + rest.Substring(close + 1);
                return rest;
            }

            return text;
        }

        return RemoveNumberPrefix(text, true);
    }

    /// <summary>
    /// Checks only the shape of the start: at least four characters, a '.' and then a digit.
    /// </summary>
    public static bool HasNumberPrefix(string text)
    {
        if (text.Length < 4) return false;

        if (text[0] != '.') return false;

        if (!char.IsDigit(text[1])) return false;

        return true;
    }

    /// <summary>
    /// Accepts a '.', a digit, then more digits or dots, which must end at a space that is not the
    /// last character. With trim, ".12 Intro" becomes "Intro". Without trim, only the '.' is
    /// dropped, giving "12 Intro". ".123" has no space before its end and is returned unchanged.
    /// </summary>
    private static string RemoveNumberPrefix(string text, bool trim = false)
    {
        if (text.Length < 4) return text;

        if (text[0] != '.') return text;

        if (!char.IsDigit(text[1])) return text;

        var index = 2;
        for (; index < text.Length - 1; index++)
        {
            var ch = text[index];
            if (!char.IsDigit(ch) && ch != '.') break;
        }

        if (index >= text.Length - 1) return text;

        if (text[index] == ' ')
        {
            if (trim) return text.Substring(index + 1).Trim();

            return text.Substring(1);
        }

        return text;
    }

    /// <summary>
    /// Null on either side compares equal to anything. Strings with a number prefix sort before
    /// those without one. Parts are compared pairwise. "Track 2" against "Track 10" compares "2"
    /// with "10" as numbers and returns -1. Digits inside a token, as in "file2", are not split
    /// off, so "file2" and "file10" compare as text. When all shared parts are equal, the
    /// prefix-stripped strings decide with the culture-sensitive CompareTo.
    /// </summary>
    public static int NaturalCompare(string? left, string? right)
    {
        if (left == null || right == null) return 0;

        var result = 0;

        if (HasNumberPrefix(left) && !HasNumberPrefix(right)) return -1;

        if (!HasNumberPrefix(left) && HasNumberPrefix(right)) return 1;

        left = RemoveNumberPrefix(left, false);
        right = RemoveNumberPrefix(right, false);

        var leftSeparated = SplitNumberSeparators(left);
        var rightText = SplitNumberSeparators(right);
        var leftText = SeparateTrailingText(leftSeparated);
        rightText = SeparateTrailingText(rightText);

        var leftParts = leftText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var rightParts = rightText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

        for (var index = 0; index < leftParts.Length && index < rightParts.Length; index++)
        {
            result = CompareParts(leftParts[index], rightParts[index]);
            if (result != 0) return result;
        }

        return left.CompareTo(right);
    }

    /// <summary>
    /// An empty argument list returns false.
    /// </summary>
    public static bool AnyEmpty(params Guid[] ids)
    {
        foreach (var id in ids)
            if (id == Guid.Empty)
                return true;

        return false;
    }

    /// <summary>
    /// The subdirectory list is read before the target is created, so a target inside the source is
    /// not copied into itself. With overwrite false, FileInfo.CopyTo throws if a target file
    /// already exists. Recursion passes the same flags down.
    /// </summary>
    public static void CopyDirectory(string sourcePath, string targetPath, bool recursive, bool overwrite)
    {
        var source = new DirectoryInfo(sourcePath);
        if (!source.Exists)
            throw new DirectoryNotFoundException(
                Decode("ßüïÓËÊ\u0096Ù\u00AD¹·º\u0094\u0088\u009C\u008CÜ`dwj\0IAA\u001C&28++F\u0002\u0006[áæåûú\u0085ÂÜÎáªªö»\u008B\u009E\u009C\u009D;(", "") +
                sourcePath);

        var subDirectories = source.GetDirectories();

        if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);

        foreach (var file in source.GetFiles())
        {
            var targetFile = Path.Combine(targetPath, file.Name);
            file.CopyTo(targetFile, overwrite);
        }

        if (recursive)
            foreach (var subDirectory in subDirectories)
            {
                var targetSubDirectory = Path.Combine(targetPath, subDirectory.Name);
                CopyDirectory(subDirectory.FullName, targetSubDirectory, recursive, overwrite);
            }
    }

    /// <summary>
    /// Adds up the byte lengths of all files matching a decoded search pattern; the full list is
    /// loaded by GetFiles before summing.
    /// </summary>
    public static long GetDirectorySize(string path, bool recursive)
    {
        var files = Directory.GetFiles(path, Decode("LC^", ""),
            recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        var size = 0L;
        foreach (var file in files)
        {
            var info = new FileInfo(file);
            size += info.Length;
        }

        return size;
    }

    /// <summary>
    /// Has three paths. First: after a decoded prefix, it URL-decodes the segment between the last
    /// '\' before a decoded marker and that marker, or everything after the last '\' if there is no
    /// marker. Second: after another prefix, it returns everything past its seven characters, which
    /// Decode leaves at seven. Third: it cuts through a three-character marker, trims at a
    /// one-character marker found past position 0, and splits on '.'. "a.b" gives "a" and "x.y.z"
    /// gives "y".
    /// </summary>
    public static string ExtractName(string value)
    {
        if (value.StartsWith(Decode("c}\u007FOG[S\u0007", "Ãq{[å9\u001A\u0018@")))
        {
            var end = value.ToLower().IndexOf(Decode("=uOM", ""));
            if (end != -1)
            {
                var start = value.LastIndexOf('\\', end);
                return WebUtility.UrlDecode(value.Substring(start + 1, end - start - 1));
            }

            var slash = value.LastIndexOf('\\');
            return WebUtility.UrlDecode(value.Substring(slash + 1));
        }

        if (value.StartsWith(Decode("ohy{jJ\u0016", "ù\u0090ø~¿¼\u000CQ\u001D\\Õ"))) return value.Substring(7);

        var index = value.IndexOf(Decode("xf\u007F", "¹\u009E&Ã¿\u000B&\u0011\""));
        if (index >= 0) value = value.Substring(index + 3);

        index = value.IndexOf(Decode("\u000B", "\u008D@¢³»&½-&Ã"));
        if (index > 0) value = value.Substring(0, index);

        var parts = value.Split(new[] { '.' });
        if (parts != null && parts.Length != 0)
        {
            if (parts.Length <= 2) return parts[0];

            return parts[1];
        }

        return value;
    }

    /// <summary>
    /// Caps the result at 255 UTF-16 code units when limitLength is set.
    /// </summary>
    public static string ToSafeFileName(string name, bool isPath = false, bool limitLength = true)
    {
        var result = ReplaceInvalidChars(isPath ? InvalidPathChars : InvalidFileNameChars, name);
        if (limitLength && result.Length > 255) result = result.Substring(0, 255);

        return result;
    }

    /// <summary>
    /// From the third character on, one decoded character is replaced with another; the first two
    /// characters are kept as they are.
    /// </summary>
    public static string ToSafeIdentifier(string name)
    {
        var result = ReplaceInvalidChars(InvalidIdentifierChars, name);
        if (result.Length > 2)
            result = result.Remove(2) + result.Substring(2).Replace(Decode("N", "O\u008Eâ³\u0004I{"),
                Decode("]", "+\u00191\u008C¿Â?Ù*Ú\u0016%Ñ"));

        return result;
    }

    /// <summary>
    /// Characters in invalidChars, and all control characters below space, become '_'. A result
    /// that matches a reserved name in upper case gets a one-character decoded suffix and is
    /// returned at once, skipping the final trailing-character trim. Otherwise a single trailing
    /// decoded character is dropped.
    /// </summary>
    private static string ReplaceInvalidChars(string invalidChars, string name)
    {
        var builder = new StringBuilder(name);
        for (var index = 0; index < builder.Length; index++)
        {
            var ch = builder[index];
            if (invalidChars.IndexOf(ch) != -1 || ch < ' ') builder[index] = '_';
        }

        var result = builder.ToString();
        foreach (var reserved in ReservedFileNames)
            if (result.ToUpper().Equals(reserved))
                return result + Decode("^", "')oAU\u008Eõ;fêoÔê\r");

        if (result.EndsWith(Decode("Ú", "\u009E\u0080\rÈ\u000Chw0"))) result = result.Substring(0, result.Length - 1);

        return result;
    }

    /// <summary>
    /// Rewrites both kinds of slash to the platform's directory separator.
    /// </summary>
    public static string? NormalizeSeparators(string? path)
    {
        if (path == null) return null;

        if (Path.DirectorySeparatorChar == '\\') return path.Replace('/', '\\');

        return path.Replace('\\', '/');
    }

    /// <summary>
    /// Counts positions whose UTF-16 code units differ; "karolin" and "kathrin" give 3. Returns -1
    /// for null or unequal lengths.
    /// </summary>
    public static int HammingDistance(string? left, string? right)
    {
        if (left == null || right == null || left.Length != right.Length) return -1;

        var distance = 0;
        for (var index = 0; index < left.Length; index++)
            if (left[index] != right[index])
                distance++;

        return distance;
    }

    public static string GetBaseDomain(string host)
    {
        var parts = host.Split('.', StringSplitOptions.None);
        if (parts.Length >= 2)
            return string.Format(Decode("é©Ý\u0089Õ\u0084Á", "o5«Bz"), parts[parts.Length - 2],
                parts[parts.Length - 1]);

        return host;
    }

    /// <summary>
    /// Returns "" for null, for three decoded prefixes matched case-insensitively, and for anything
    /// Uri.TryCreate cannot parse as absolute. Otherwise it returns the lowercased URI's Host.
    /// </summary>
    public static string GetHost(string? url)
    {
        if (url == null ||
            url.StartsWith(Decode("åãýý¥", "Æ\u0092]Ì\u001Dj"), StringComparison.OrdinalIgnoreCase) ||
            url.StartsWith(Decode("_BJ)#<1[", ""), StringComparison.OrdinalIgnoreCase) ||
            url.StartsWith(Decode("", "±s´\u0091S\u0011\u001BÓÑ]öI"), StringComparison.OrdinalIgnoreCase))
            return "";

        var host = "";
        Uri.TryCreate(url.ToLower(), UriKind.Absolute, out var uri);
        if (uri != null) host = uri.Host;

        return host;
    }

    /// <summary>
    /// Null or empty text never matches.
    /// </summary>
    public static bool MatchesAddressPattern(string? text)
    {
        if (string.IsNullOrEmpty(text)) return false;

        return AddressPattern.IsMatch(text);
    }

    /// <summary>
    /// Iterates by Rune so a surrogate pair is escaped as one code point, as UTF-8 percent escapes.
    /// Only BMP characters in UrlSafeChars are copied as they are. WebUtility.UrlEncode turns a
    /// space into '+'.
    /// </summary>
    public static string EncodeUrl(string text)
    {
        var builder = new StringBuilder();
        foreach (var ch in text.EnumerateRunes())
            if (ch.IsBmp && UrlSafeChars.IndexOf((char)ch.Value) != -1)
                builder.Append((char)ch.Value);
            else
                builder.Append(WebUtility.UrlEncode(ch.ToString()));

        return builder.ToString();
    }

    /// <summary>
    /// The URL is lowercased first. Text with a seven-character decoded prefix is a URL only if its
    /// remainder matches AddressPattern. Any prefix in UrlPrefixes is accepted. In strict mode, two
    /// more prefixes are judged by Uri.IsWellFormedUriString. Otherwise a three-character separator
    /// must exist, preceded only by a-z, 0-9 or '-'. After it, strict mode allows only UrlSafeChars
    /// and UrlExtraChars, and loose mode rejects only white space.
    /// </summary>
    public static bool IsUrl(string? url, bool strict = false)
    {
        if (url == null) return false;

        url = url.ToLower();
        if (url.StartsWith(Decode("^[($;9g", "§ÙLeáå\u0004")))
        {
            if (MatchesAddressPattern(url.Substring(7))) return true;

            return false;
        }

        int index;
        foreach (var prefix in UrlPrefixes)
            if (url.StartsWith(prefix))
                return true;

        if (strict)
            if (url.StartsWith(Decode("óÖÝÀ\u008D\u0091ê", "Z)WÀ\u0012\u009D")) ||
                url.StartsWith(Decode("", ",AÃ¥yaÂ\"ó\u0017\u0004")))
                return Uri.IsWellFormedUriString(url, UriKind.Absolute);

        index = url.IndexOf(Decode("ÜÂÛ", "ðH>oY\u001E"));
        if (index == -1) return false;

        foreach (var ch in url.Substring(0, index).ToCharArray())
            if (!(ch >= 'a' && ch <= 'z' || ch >= '0' && ch <= '9' || ch == '-'))
                return false;

        if (strict)
        {
            foreach (var ch in url.Substring(index + 3).ToCharArray())
                if (UrlSafeChars.IndexOf(ch) == -1 && UrlExtraChars.IndexOf(ch) == -1)
                    return false;
        }
        else
        {
            foreach (var ch in url.Substring(index + 3).ToCharArray())
                if (char.IsWhiteSpace(ch))
                    return false;
        }

        return true;
    }

    /// <summary>
    /// Case-insensitive test against two decoded prefixes.
    /// </summary>
    public static bool IsWebUrl(string url)
    {
        var lower = url.ToLower();
        return lower.StartsWith(Decode("½¨\u0097\u009AË×/", "")) ||
               lower.StartsWith(Decode("", "W\u009BK»ä\u0010£´\u0086¾ÒóÓ\t"));
    }

    /// <summary>
    /// A path with the two-character decoded prefix gets the base scheme plus a decoded joiner. A
    /// path with the one-character prefix gets scheme, joiner, host, a non-default port after a
    /// decoded one-character separator, and a trailing decoded character. Any other path is
    /// appended after making sure baseUrl ends with a decoded character. The Uri constructor throws
    /// for a relative or malformed baseUrl.
    /// </summary>
    public static string CombineUrl(string baseUrl, string path)
    {
        if (path.StartsWith(Decode("\u0004\u001D", "®Ø\u009A\tÔàééó")))
        {
            path = path.Substring(2);
            var baseUri = new Uri(baseUrl);
            baseUrl = baseUri.Scheme + Decode("r`y", "");
            return baseUrl + path;
        }

        if (path.StartsWith(Decode("\u000E", "'\u000CÏ\u001Eáâ·Hh")))
        {
            path = path.Substring(1);
            var baseUri = new Uri(baseUrl);
            var host = baseUri.Host;
            if (!baseUri.IsDefaultPort)
                host = host + Decode("s", "\".\u0094d\u001DÕO") + baseUri.Port.ToString();

            baseUrl = baseUri.Scheme + Decode("Ä)\"", "\u008E¬!¢(û'E\u0099¥ï") + host +
                      Decode("c", "RµtÏ¢R)ð`þ");
            return baseUrl + path;
        }

        if (!baseUrl.EndsWith(Decode("\u008F", ""))) baseUrl += Decode("\u000F", "ù·R\u001Cw4¦ÊÖ`ñ");

        return baseUrl + path;
    }

    /// <summary>
    /// Empty input returns null rather than "".
    /// </summary>
    public static string? RemoveMarker(string? text)
    {
        if (string.IsNullOrEmpty(text)) return null;

        return text.Replace(Decode("(", ""), "");
    }

    /// <summary>
    /// Local and Unspecified values throw, so only UTC times are formatted with the decoded format.
    /// </summary>
    public static string FormatUtc(DateTime value)
    {
        if (value.Kind != DateTimeKind.Utc)
            throw new Exception(Decode(
                "zTJL/> >\u0006I4\u0016\nàØú÷Ä\u0088Ù×Ñ±®¡ù\u0093\u008F\u0081\u0080\u0090`+p|\0N@\u0015i\u0017\t",
                "µ´\u0092-\u000F2ÝD"));

        return value.ToString(Decode("", "k-[y\u0010"));
    }

    /// <summary>
    /// MD5 of the UTF-8 bytes, Base64-encoded; 16 hash bytes always give a 24-character string.
    /// </summary>
    public static string ComputeHash(string text)
    {
        var md5 = MD5.Create();
        var bytes = Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(md5.ComputeHash(bytes));
    }

    /// <summary>
    /// HexNumber allows surrounding white space but no "0x" prefix. Values with the top bit set
    /// parse as negative; "FFFFFFFF" gives -1.
    /// </summary>
    public static int ParseHex(string text)
    {
        var value = -1;
        if (!int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) return -1;

        return value;
    }

    /// <summary>
    /// char.ConvertToUtf32 throws ArgumentException for a lone surrogate, which is reported as
    /// false.
    /// </summary>
    public static bool IsEmojiPresentationSelector(char ch)
    {
        try
        {
            if (char.ConvertToUtf32(ch.ToString(), 0) == 0xFE0F) return true;
        }
        catch (ArgumentException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Same pattern as above, matching U+FE0E.
    /// </summary>
    public static bool IsTextPresentationSelector(char ch)
    {
        try
        {
            if (char.ConvertToUtf32(ch.ToString(), 0) == 0xFE0E) return true;
        }
        catch (ArgumentException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Matches the sixteen BMP variation selectors U+FE00–U+FE0F.
    /// </summary>
    public static bool IsVariationSelector(char ch)
    {
        try
        {
            var code = char.ConvertToUtf32(ch.ToString(), 0);
            if (code >= 0xFE00 && code <= 0xFE0F) return true;
        }
        catch (ArgumentException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Trims the text first. One character gives its code point. A surrogate pair gives the
    /// combined code point. A character plus a variation selector gives the first character's code.
    /// Four surrogates, meaning two astral code points, pack as (first &lt;&lt; 32) + second, so
    /// U+1F1FA U+1F1F8 gives (0x1F1FA &lt;&lt; 32) + 0x1F1F8. All other input, including ill-formed
    /// pairs, gives -1.
    /// </summary>
    public static long GetEmojiCode(string text)
    {
        text = text.Trim();
        if (text.Length == 1)
        {
            try
            {
                return char.ConvertToUtf32(text, 0);
            }
            catch (ArgumentException)
            {
                return -1;
            }
        }

        if (text.Length == 2)
        {
            if (char.IsSurrogate(text[0]) && char.IsSurrogate(text[1]))
            {
                try
                {
                    return char.ConvertToUtf32(text, 0);
                }
                catch (ArgumentException)
                {
                    return -1;
                }
            }

            var first = text.Substring(0, 1);
            if (IsVariationSelector(text[1])) return GetEmojiCode(first);

            if (GetEmojiCode(first) >= 0) return -1;
        }

        if (text.Length == 4 && char.IsSurrogate(text[0]) && char.IsSurrogate(text[1]) &&
            char.IsSurrogate(text[2]) && char.IsSurrogate(text[3]))
        {
            var high = GetEmojiCode(text.Substring(0, 2));
            var low = GetEmojiCode(text.Substring(2, 2));
            if (high >= 0 && low >= 0) return (high << 32) + low;
        }

        return -1;
    }

    /// <summary>
    /// Only FormatException counts as invalid; any other exception reaches the caller.
    /// </summary>
    public static bool IsValidDateFormat(string format)
    {
        try
        {
            DateTime.UtcNow.ToString(ConvertDateFormat(format));
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Two replacements, each turning one decoded character into two. The second runs on the output
    /// of the first.
    /// </summary>
    public static string ConvertDateFormat(string format)
    {
        format = format.Replace(Decode("¦", "GÈ]\u001Cr¯åïl\u0002òY"), Decode("¹Ã", "Pòü¥Í\u008By"));
        format = format.Replace(Decode("p", "\u009B+£ßÐíÈx\u008D"), Decode("\u008Dâ", "RoÕ:"));
        return format;
    }

    /// <summary>
    /// Returns the path unchanged if neither a file nor a directory exists there. Otherwise it
    /// tries numbered names starting at 2 with a decoded format of name, counter and extension,
    /// until one is free.
    /// </summary>
    public static string GetUniquePath(string path)
    {
        if (!File.Exists(path) && !Directory.Exists(path)) return path;

        var directory = Path.GetDirectoryName(path);
        var name = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        string candidate;
        var counter = 1;
        do
        {
            counter++;
            var fileName = string.Format(Decode("%U\u0011S\u0001°õô¤à", "¼<iû\u0083Ò\u001F"), name, counter,
                extension);
            candidate = Path.Combine(directory, fileName);
        } while (File.Exists(candidate) || Directory.Exists(candidate));

        return candidate;
    }

    /// <summary>
    /// Frame 0 is this method. The loop walks from min(frames - skipFrames, maxFrames) down to
    /// skipFrames, so outer callers come first. With 12 frames, skip 3 and max 7, it emits frames 7
    /// through 3. A separator goes between entries but not after the last. Too few frames leave the
    /// result empty.
    /// </summary>
    public static string GetCallerChain(int skipFrames = 3, int maxFrames = 7)
    {
        var frames = new StackTrace().GetFrames();
        var builder = new StringBuilder();
        for (var index = Math.Min(frames.Length - skipFrames, maxFrames); index >= skipFrames; index--)
        {
            builder.Append(CleanTypeName(frames[index]?.GetMethod()?.DeclaringType?.Name));
            builder.Append(Decode("\n", "") + CleanTypeName(frames[index]?.GetMethod().Name) + Decode("S«", ""));
            if (index > skipFrames) builder.Append(Decode("Ù<6/", "c;¶¤ä\u0083Ë\u000CÑ=Ë²ö¼ÎZ"));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Removes every match of CompilerNamePattern; null or empty names are returned as they are.
    /// </summary>
    private static string? CleanTypeName(string? name)
    {
        if (string.IsNullOrEmpty(name)) return name;

        return CompilerNamePattern.Replace(name, "");
    }

    /// <summary>
    /// A one-shot timer, since the period is Infinite. The callback captures the timer variable to
    /// dispose it after the action runs. The null-conditional dispose covers a callback that fires
    /// before the assignment completes. The returned Task is not awaited.
    /// </summary>
    public static void RunDelayed(Func<Task> action, int delayMilliseconds)
    {
        Timer? timer = null;
        timer = new Timer(_ =>
        {
            action?.Invoke();
            timer?.Dispose();
        }, null, delayMilliseconds, Timeout.Infinite);
    }

    /// <summary>
    /// Two djb2-style accumulators, each computing hash * 33 ^ char, one over even indexes and one
    /// over odd ones, stopping at '\0' or the end. For "ab": first becomes 177573 ^ 97 = 177604 and
    /// second 177573 ^ 98 = 177607. The two then mix with wrapping int arithmetic. The result
    /// depends only on the characters, unlike string.GetHashCode, which is randomized per process
    /// in .NET Core.
    /// </summary>
    public static int GetStableHashCode(string text)
    {
        var first = 5381;
        var second = first;
        for (var index = 0; index < text.Length && text[index] != '\0'; index += 2)
        {
            first = ((first << 5) + first) ^ text[index];
            if (index == text.Length - 1 || text[index + 1] == '\0') break;

            second = ((second << 5) + second) ^ text[index + 1];
        }

        return first + second * 1566083941;
    }

    /// <summary>
    /// Draws four random bytes per character and indexes RandomAlphabet with the value modulo its
    /// length. A length of zero or less returns "".
    /// </summary>
    public static string RandomString(int length)
    {
        var builder = new StringBuilder();
        using (var generator = new RNGCryptoServiceProvider())
        {
            var buffer = new byte[4];
            while (length-- > 0)
            {
                generator.GetBytes(buffer);
                var value = BitConverter.ToUInt32(buffer, 0);
                builder.Append(RandomAlphabet[(int)(value % (uint)RandomAlphabet.Length)]);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Read by CompareParts; while false, numbers sort before text parts that start with a digit.
    /// </summary>
    private static readonly bool DigitsFirst = false;

    private static string NumberSeparators = Decode("", "æªr¦M,\u001D\u0080Ú");

    private static readonly string    DiacriticSource = Decode("hØ[¤*²ħ\u0080ė\u0080", "");
    /// <summary>
    /// Read by InitFoldMap as consecutive (from, to) character pairs.
    /// </summary>
    private static readonly string    FoldPairs = string.Concat(
        Decode("FÌUÚ ¨3¶:\u0084\u000B\u0090\u0012gàuý{ÎIßS¬!¡?²\r", ""),
        Decode("\u0082\u001Dqé|úoÌ^ÞMÐ0¢-®\u0018\u009C\u000B\u0082\u0002sðmå@ÖI", "s\u007F\u000Cs \u000C¡çÒ\u0094s4é"),
        Decode("ǈ±ǔ¿Ǡ\u008DǴ\u0099ċjětēFģWī%ś*Ń8ų\u000Eū\u001CƛâƓòƃÄƋÖƛØǣ¥ǳ³", "\u008E[M\u0092!7¸t è"),
        Decode("ŀ\u0019Ŝ\u0017ƨåƼóƐÁƜßƈ®Ǽ¹ǡ\u008Bǝ\u0082ǉ\u0090ĺgŒuŢKŪ[ź-Ă?đ1ĭ\u0003Ĺ\u0014", "{tµÃ`¡¬@J#"),
        Decode("ǪÃǢÕƒ§ƚ¤Ɗ\u0096Ʋ\u0080Ƣrŕ|ŉnŅXőMĥ3ĩ!ĵ\u0016ā\u0004ĕ\nǷøǧîǗÞǇÎǆ¼ƶ©", ""),
        Decode("Ļ4ī&Ǳ\u000Cǐ\u0017ǏóŃõŋËŻßţËē¹ċ¯Ļ\u009Dĳ\u0083Ćdɕaζ@΅JΘUϫ\"Ξ6έ\u001EϾ\u001C", ""));

    private static readonly string InvalidFileNameChars = Decode("", "\u0017:qúâñ°»\u0097Àï*ÂW\u0097E");
    private static readonly string InvalidPathChars = Decode("Ü½¤ª\u00A0\u009DÖ\u0093", "ä|û#j");
    private static readonly string InvalidIdentifierChars = Decode("ßÃ85n;", "");
    private static readonly string UrlSafeChars = string.Concat(Decode("", ""), Decode("a", ""));
    private static readonly string UrlExtraChars = Decode("³\u008D\u0080%", "");

    /// <summary>
    /// IsUrl accepts any string that starts with one of these entries.
    /// </summary>
    private static readonly string[] UrlPrefixes =
    {
        Decode("", "\u008EýZv/àe\t"),
        Decode("Ê°¨º¼º\u009AÐ\u0090\u0094brc/", "Ú\rÈ\t\\»j¿3`\u001A"),
        Decode("oik{sWO\u000B", "ÃÑ\u0008bq")
    };

    /// <summary>
    /// Compiled once at type initialization and used by CleanTypeName.
    /// </summary>
    private static readonly Regex CompilerNamePattern =
        new(Decode("BxO\u0019\u001D", "xÀë÷7Z%÷"), RegexOptions.Compiled);

    private static readonly string[] ReservedPrefixes =
    {
        Decode(":\u007FQvCCQ7)", "\u0086\tÀÃ\t9\u00013u\u000BÉ"),
        Decode("oJ\\]UMk(1", ""),
        Decode("", "")
    };

    private static readonly string RandomAlphabet =
        Decode("\u0004\u000E\u0010\u001EäîèþôÎÀÞÔ®¨¾¤®\u0090\u009E\u0084\u008Ew\u007Fwo]aiu}y\u0001\u0005\u001D\u0011)%=91ÕÝÁÉõýùáå\u009D\u0091ãëÓÓÛÃË<2\"",
            "ì\u001Aûbõ");

    /// <summary>
    /// Adapts NaturalCompare to IComparer&lt;string&gt;, including its rule that null compares
    /// equal to anything.
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string? left, string? right)
        {
            return NaturalCompare(left, right);
        }
    }
}
