/*
 * Classifies single characters for text line-breaking and word handling, using character sets
 * built once in the static constructor and a table of numeric code ranges. The sets are filled
 * from fixed arrays and from strings produced by Decode, so every query after type initialization
 * is a set lookup or a range scan. CanBreakAfter combines the breakable, newline and no-break
 * sets, and TruncateAtBreak walks a string with it to find where to cut. Invisible and line-end
 * checks instead go through the RichTextKit character classes. Two interfaces and the CharClass
 * enum sit alongside the helper.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelreLio.SkiaCommon
{
    public static class TextBreakHelper
    {
        /// <summary>
        /// Filled in the static constructor, so it is empty until type initialization runs.
        /// </summary>
        static HashSet<char> breakChars = new HashSet<char>();
        static char[] BreakCharArray = new char[]
        {
            ' ',
            '-',
            ';',
            ',',
            ':',
            '–',
            '—',
            '、',
            '。'
        };

        static HashSet<char> spaceChars = new HashSet<char>();
        /// <summary>
        /// Static field initializers run before the static constructor body, so this decoded string
        /// (plus the appended no-break space) is ready when the constructor copies it into
        /// spaceChars.
        /// </summary>
        static readonly string SpaceCharString = Decode("\u2062\u209Dₑ8!ÁÖ\u008Eö\u009Eàî\u008CÿÊÏÇØ£9 ID[ZrI\u0007ymstcHS[Dₑ\u209D", "ëó³ê´\u0011\u0005+") + "\u00A0";
        static HashSet<char> wordJoinerChars = new HashSet<char>();
        static readonly string WordJoinerCharString = Decode("à⃗", "\u000B£u£Ä\u0005®æ\u000F+%");
        static HashSet<char> newLineChars = new HashSet<char>();
        static readonly string NewLineCharString = Decode("\u0010>\u009E", "Ò\u001FïN¸");
        static HashSet<char> specialChars = new HashSet<char>();
        static readonly string SpecialCharString = Decode("ß¥}", "");
        static HashSet<char> separatorChars = new HashSet<char>();
        static HashSet<char> whiteSpaceChars = new HashSet<char>();
        static HashSet<char> stopChars = new HashSet<char>();
        static readonly string StopCharString = Decode("iqt\u2060․•‸", "\u001EhöÉ*");
        static HashSet<char> noBreakAfterChars = new HashSet<char>();
        static readonly string NoBreakAfterCharString = Decode("8\u000B\u0089\u0094\u008F\u0018dぅぞしぬべつちっﻜﻗﾗﾒﾯﾓ\uFFF4ｗｘ", "@øá\u0001Ø\u00134µ2") + Decode(",Piº\u0085\0\u000C\u2000〴ぉうたがあ﹒︴︯ｳ\uFFD9ﺼﺧﺮﺥﺘﺓﻲﻹﺎ", "Kàe/Q@GEI^óø\u0007ïD") + Decode("\rwｨ〮ぉあぃじきぼぽは^¢\uFFD8%", "åd|^Î*=k%");
        static HashSet<char> noBreakBeforeChars = new HashSet<char>();
        static readonly string NoBreakBeforeCharString = Decode("V[¬\u00A0½\u00A0\u009A\u0097òË\u001Ft|õû⃀\u20C6⃔⇶⋊々〉】〟〵〰〰\uFE6F﹠ｂｈｔ｟ｖｪ｣ｮ｠ﾝﾈﾭￊ\uFFC0", "cÍcâtRÄ") + Decode("ÐÑ,)4.#~W\u0093\u008F\u202C⁒msy⁀Iぱふへ゛゙゚ゑガﺘﺞﺄﺎﺔﺚﺀﺊﺴﺲﺸﺭﺦ﹘＊；５Ｎ］ＵＪ\uFE0Aﹻﹰ\uFE6D﹦\uFE1F︤︺ｉＧ\uFFDF￭", "¯ \u0088\u0099, ³O\n/¦'+T\u0083sÐ") + Decode("y\n＃ばづへぷゎ゙ゖめも\u0083\u0089ￒ\u0002", "¤ÝXuzí\u0008¢V\u0091") + Decode("〣〛【げすェギスピヽダニポハシ〉「〓〚〭〈ヱー〇〉〛〃ㅬㅒㅘㅂㅌㅊ\u3130ㄺㄬㄢㄘㄒㄌㄊ\u3100ㇹ〈〯", "Ð¡ç\u0084³X©\\5\u009AÔ") + Decode("₸』₥ァ", "\u008Dëü2îï") + Decode("j|BJ⁍X‸¦\u20C5´⃒", "") + Decode("ヂぁ}uy", "Ì#xÐ_¡\u0083") + Decode("〒9", "");
        static HashSet<char> noBreakAroundChars = new HashSet<char>();
        static readonly string NoBreakAroundCharString = Decode("⁂そぁぉ", "");
        static readonly string ExtraCharString = Decode("ₕ₮", "");

        /// <summary>
        /// Read as consecutive pairs of inclusive lower and upper bounds; IsCjkChar tests a
        /// character against each pair in turn, so the list must keep an even length.
        /// </summary>
        static readonly uint[] CjkRanges = new uint[]
        {
            19968u,
            25343u,
            25344u,
            30719u,
            30720u,
            36095u,
            36096u,
            40959u,
            13312u,
            19903u,
            131072u,
            136703u,
            136704u,
            143615u,
            143616u,
            148991u,
            148992u,
            155903u,
            155904u,
            161279u,
            161280u,
            168191u,
            168192u,
            173791u,
            173824u,
            177983u,
            177984u,
            178207u,
            178208u,
            183983u,
            183984u,
            191471u,
            63744u,
            64255u,
        };

        /// <summary>
        /// Builds the lookup sets; separatorChars is the union of the break and space characters,
        /// and whiteSpaceChars the union of the space and newline characters.
        /// </summary>
        static TextBreakHelper()
        {
            foreach (var ch in BreakCharArray)
            {
                breakChars.Add(ch);
                separatorChars.Add(ch);
            }
            foreach (var ch in SpaceCharString)
            {
                spaceChars.Add(ch);
                separatorChars.Add(ch);
                whiteSpaceChars.Add(ch);
            }
            foreach (var ch in WordJoinerCharString)
            {
                wordJoinerChars.Add(ch);
            }
            foreach (var ch in NewLineCharString)
            {
                newLineChars.Add(ch);
                whiteSpaceChars.Add(ch);
            }
            foreach (var ch in SpecialCharString)
            {
                specialChars.Add(ch);
            }
            foreach (var ch in NoBreakAfterCharString)
            {
                noBreakAfterChars.Add(ch);
            }
            foreach (var ch in NoBreakBeforeCharString)
            {
                noBreakBeforeChars.Add(ch);
            }
            foreach (var ch in NoBreakAroundCharString)
            {
                noBreakAroundChars.Add(ch);
            }
            foreach (var ch in StopCharString)
            {
                stopChars.Add(ch);
            }
        }

        /// <summary>
        /// Keeps each character for which IsInvisible is false, in order; an empty input gives an
        /// empty string.
        /// </summary>
        public static string RemoveInvisibleChars(string text)
        {
            var sb = new StringBuilder();
            foreach (var ch in text)
            {
                if (!IsInvisible(ch))
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uses '\0' as the marker for "no character" at either end of the text, which IsStopChar
        /// and IsWordChar treat as false.
        /// </summary>
        public static void GetCharsAround(string text, int index, out char previous, out char next)
        {
            // An index past the end is pulled back to text.Length, so previous becomes the last
            // character and next becomes '\0'.
            index = Math.Min(index, text.Length);
            if (index == 0)
            {
                previous = '\0';
            }
            else
            {
                previous = text[index - 1];
            }
            if (index < text.Length)
            {
                next = text[index];
            }
            else
            {
                next = '\0';
            }
        }

        public static bool IsStopChar(char c)
        {
            // Treats '\0' as the no-character marker that GetCharsAround returns at the ends of
            // the text.
            if (c == 0)
            {
                return false;
            }
            return stopChars.Contains(c);
        }

        public static bool IsWordChar(char c)
        {
            if (c == 0)
            {
                return false;
            }
            // A word character is anything outside the break, space and newline sets and outside
            // 61440–63743 inclusive.
            return !breakChars.Contains(c) && !spaceChars.Contains(c) && !newLineChars.Contains(c) && (c < 61440 || c > 63743);
        }

        /// <summary>
        /// A newline always allows a break after it whatever follows; any other breakable character
        /// does not if the next one is in the no-break-before or no-break-around sets.
        /// </summary>
        public static bool CanBreakAfter(char c, char next)
        {
            if (IsBreakable(c))
            {
                if (!IsNewLine(c))
                {
                    if (noBreakBeforeChars.Contains(next) || noBreakAroundChars.Contains(next))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the prefix ending at a break point; with searchBackward it scans down from
        /// maxIndex, otherwise up. Example, backward on "ab-cd" with maxIndex 3: 'c' is not
        /// breakable, so the scan moves to '-', and if CanBreakAfter('-', 'd') holds and "ab" is
        /// non-blank it returns "ab-".
        /// </summary>
        public static string TruncateAtBreak(string text, int maxIndex, bool searchBackward, out bool forcedBreak)
        {
            forcedBreak = false;
            // Clamps maxIndex into 1..text.Length-1 so text[maxIndex] can be read.
            if (maxIndex < 1)
            {
                maxIndex = 1;
            }
            if (maxIndex >= text.Length)
            {
                maxIndex = text.Length - 1;
            }
            // When the character at maxIndex is itself a non-newline break character, the backward
            // search starts one position earlier.
            if (searchBackward && maxIndex > 1 && !IsNewLine(text[maxIndex]) && IsBreakable(text[maxIndex]))
            {
                maxIndex--;
            }
            var num = maxIndex;
            while (num < text.Length && num > 0)
            {
                char next = '\0';
                if (num + 1 < text.Length)
                {
                    next = text[num + 1];
                }
                // The Trim check rejects a break whose preceding text is only whitespace, so the
                // returned piece always holds visible content.
                if (CanBreakAfter(text[num], next) && text.Substring(0, num).Trim().Length > 0)
                {
                    break;
                }
                if (searchBackward)
                {
                    num--;
                    continue;
                }
                num++;
            }
            // Only a forward search that found no break reaches the end of the text; the whole
            // string is returned.
            if (num == text.Length)
            {
                return text;
            }
            // A backward search that reached index 0 found no usable break, so the text is cut at
            // maxIndex and flagged as forced, unless it is a single breakable character.
            if (num == 0)
            {
                forcedBreak = true;
                if (text.Length == 1 && IsBreakable(text[0]))
                {
                    forcedBreak = false;
                }
                return text.Substring(0, maxIndex + 1);
            }
            return text.Substring(0, num + 1);
        }

        /// <summary>
        /// Returns true for an empty string, since no character fails the check.
        /// </summary>
        public static bool IsNewLine(string text)
        {
            foreach (var ch in text)
            {
                if (!IsNewLine(ch))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsNewLine(char c)
        {
            return newLineChars.Contains(c);
        }

        public static bool IsSpecialChar(char c)
        {
            return specialChars.Contains(c);
        }

        public static bool IsSpace(char c)
        {
            return spaceChars.Contains(c);
        }

        public static bool IsBreakable(char c)
        {
            // CJK-range characters count as breakable like the break characters, but membership in
            // the no-break-after or no-break-around sets overrides both.
            return (breakChars.Contains(c) || IsCjkChar(c)) && !noBreakAfterChars.Contains(c) && !noBreakAroundChars.Contains(c);
        }

        public static bool IsCjk(char c)
        {
            return IsCjkChar(c);
        }

        /// <summary>
        /// Example: 20000 falls in the first pair, 19968–25343, so the scan returns true at i = 0.
        /// </summary>
        public static bool IsCjkChar(char c)
        {
            for (int i = 0; i < CjkRanges.Length; i += 2)
            {
                var num = c;
                if (num >= CjkRanges[i] && num <= CjkRanges[i + 1])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each character is XORed with (b + i*7) % 255, where b is the sum of the first four key
        /// characters, so the key needs at least four characters. Running it again with the same
        /// key gives back the input.
        /// </summary>
        static string Decode(string data, string key)
        {
            char b = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] array = data.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] ^= (char)((b + (char)(i * 7)) % 'ÿ');
            }
            return new string(array);
        }

        public static bool IsWordJoiner(char c)
        {
            return wordJoinerChars.Contains(c);
        }

        public static bool IsSeparator(char c)
        {
            return separatorChars.Contains(c);
        }

        public static bool IsWhiteSpace(char c)
        {
            return whiteSpaceChars.Contains(c);
        }

        /// <summary>
        /// Returns true for the eleven Hidden classes and false for every other class; the two
        /// switches together act as one list.
        /// </summary>
        public static bool IsInvisible(char c)
        {
            var text = Topten.RichTextKit.CharClasses.GetCharClass(c);
            switch (text)
            {
                case Topten.RichTextKit.CharClass.Hidden1:
                case Topten.RichTextKit.CharClass.Hidden2:
                case Topten.RichTextKit.CharClass.Hidden3:
                case Topten.RichTextKit.CharClass.Hidden4:
                case Topten.RichTextKit.CharClass.Hidden5:
                case Topten.RichTextKit.CharClass.Hidden6:
                case Topten.RichTextKit.CharClass.Hidden7:
                    return true;
                default:
                    switch (text)
                    {
                        case Topten.RichTextKit.CharClass.Hidden8:
                        case Topten.RichTextKit.CharClass.Hidden9:
                        case Topten.RichTextKit.CharClass.Hidden10:
                        case Topten.RichTextKit.CharClass.Hidden11:
                            return true;
                    }
                    return false;
            }
        }

        /// <summary>
        /// Goes by the RichTextKit class rather than the newLineChars set that IsNewLine uses, so
        /// the two checks can give different answers.
        /// </summary>
        public static bool IsLineEnd(char c)
        {
            var text = Topten.RichTextKit.CharClasses.GetCharClass(c);
            return text == Topten.RichTextKit.CharClass.CarriageReturn || text == Topten.RichTextKit.CharClass.LineFeed;
        }

        /// <summary>
        /// Counts runs that start at a non-separator. A separator that is also a word joiner does
        /// not end a run. Example: "a b" gives 2.
        /// </summary>
        public static int CountWords(string text)
        {
            int num = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!IsSeparator(c))
                {
                    int j;
                    for (j = i; j < text.Length; j++)
                    {
                        char c2 = text[j];
                        if (IsSeparator(c2) && !IsWordJoiner(c2))
                        {
                            break;
                        }
                    }
                    num++;
                    // Sets i to the separator just before the loop's increment, so the outer loop
                    // lands on it and skips it.
                    i = j - 1;
                }
            }
            return num;
        }

        public static bool ContainsSeparator(string text)
        {
            foreach (char ch in text)
            {
                if (IsSeparator(ch))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// Lets a caller set a colour on a view and ask whether it is ready; no implementation is
    /// shown.
    /// </summary>
    public interface ISkiaTestView
    {
        void SetColor(SkiaSharp.SKColor color);
        bool IsReady();
    }
    /// <summary>
    /// Looks up typefaces by family name, with a fallback overload that also takes a bold flag and
    /// the character that needs a glyph.
    /// </summary>
    public interface ISkiaTypefaceManager
    {
        SkiaSharp.SKTypeface GetTypeface(string familyName);
        SkiaSharp.SKTypeface GetFallbackTypeface(string familyName, bool bold, char character);
    }
}
namespace Topten.RichTextKit
{
    /// <summary>
    /// Character classes that IsInvisible and IsLineEnd match on; explicit values follow
    /// declaration order from Other = 0 to Visible9 = 22.
    /// </summary>
    enum CharClass : byte
    {
        Other,

        CarriageReturn,

        LineFeed,

        Hidden1,

        Hidden2,

        Hidden3,

        Hidden4,

        Hidden5,

        Hidden6,

        Hidden7,

        Hidden8,

        Hidden9,

        Hidden10,

        Hidden11,

        Visible1,

        Visible2,

        Visible3,

        Visible4,

        Visible5,

        Visible6,

        Visible7,

        Visible8,

        Visible9,

        /// <summary>
        /// An alias with the same value as Other.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Equal to Visible9, the highest ordinary class.
        /// </summary>
        Max = 22,

        /// <summary>
        /// Lies outside the 0–22 range of the ordinary classes.
        /// </summary>
        Unknown = byte.MaxValue
    }
}
