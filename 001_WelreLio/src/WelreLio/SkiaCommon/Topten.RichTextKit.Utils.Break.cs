/*
 * Classifies single characters for line breaking and bidirectional text, and chooses where a
 * string may be cut. The static constructor fills hash sets from character lists once, so most
 * later queries are a set lookup, a scan of CJK code point ranges, or a bidi class lookup through
 * Topten.RichTextKit.UnicodeClasses. CanBreakAfter joins break characters and CJK ideographs,
 * minus no-line-end and ambiguous ones. CanBreakBetween adds a rule about the following character,
 * and FindBreak walks a string with CanBreakBetween to pick the prefix to keep. The separator and
 * continuing sets drive CountRuns and ContainsSeparator.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelreLio.SkiaCommon
{
    public static class TextBreaking
    {
        /// <summary>
        /// Filled from BreakCharacterList, whose entries also go into SeparatorCharacters.
        /// </summary>
        static HashSet<char> BreakCharacters = new HashSet<char>();
        static char[] BreakCharacterList = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };
        /// <summary>
        /// Leading characters are also added to both SeparatorCharacters and PunctuationCharacters.
        /// </summary>
        static HashSet<char> LeadingCharacters = new HashSet<char>();
        static readonly string LeadingCharacterList = Decrypt("₸₳₯\u0012{§°ô\u009CÀÎÔ¦&-&<1|\u0017\u001Acb=0\u0008'YSWUR¹¢\u00ADµ\u009E₻₻", "\u0096Ð¼\u0080±²¼") + "\u00A0";
        static HashSet<char> ContinuingCharacters = new HashSet<char>();
        static readonly string ContinuingCharacterList = Decrypt("¬₋", "");
        /// <summary>
        /// Trailing characters are also added to PunctuationCharacters, and a trailing character in
        /// CanBreakBetween ignores what follows it.
        /// </summary>
        static HashSet<char> TrailingCharacters = new HashSet<char>();
        static readonly string TrailingCharacterList = Decrypt("\u001CJê", "¯xz\u0099º<");
        static HashSet<char> GluedCharacters = new HashSet<char>();
        static readonly string GluedCharacterList = Decrypt("\u0016\u001E7", "R]W7Pý»¸V");
        /// <summary>
        /// Has no list of its own; the constructor builds it as the union of break and leading
        /// characters.
        /// </summary>
        static HashSet<char> SeparatorCharacters = new HashSet<char>();
        /// <summary>
        /// The union of leading and trailing characters, built in the constructor.
        /// </summary>
        static HashSet<char> PunctuationCharacters = new HashSet<char>();
        static HashSet<char> SymbolCharacters = new HashSet<char>();
        static readonly string SymbolCharacterList = Decrypt("îøï⃩ₛ₫₣", "");
        static HashSet<char> NoLineEndCharacters = new HashSet<char>();
        static readonly string NoLineEndCharacterList = Decrypt("ÅÀLSJ\".〛【〭〦〿〢〫す︒\uFE09｝ｨｩｕＮﾝｦ", "") + Decrypt("", "³3'´élvÑ¥é") + Decrypt("P$\uFFDD゙゜ゑギェ゠クエヘëñﾅJ", "");
        static HashSet<char> NoLineStartCharacters = new HashSet<char>();
        static readonly string NoLineStartCharacterList = Decrypt("yzOAZA¹¶Íê<\u0015\u001B\u0094\u0098⃡⃩\u20F5⇕⋫ュラヱヿ〔〟】﹌﹁ＥＩＷ＾ｉｋ｀ｏｇｼｫｌＥＡ", "¹@\tU\u0090l") + Decrypt("\u009FìàýàÚ×²\u008B_²‟\u2007:\u0006\n\u200D\u0016〼うきががどぬっ﹅﹍ﺱﺹﻁﻉﻍﻵﻹﻡﻭﺚﺓﺌￖￗ￩￢￩￡＝︿︨︭︢\uFE1B\uFE6Cﹱ\uFE6Dｼ４２Ｒ", "") + Decrypt("", " ¢æ0L´") + Decrypt("ぷはつ〾々〈〓〒、〪〵〰〰【〚ゲスぇぎすぴゝ゠カソクプㆸㆾㆤㆮ㆐㆞ㆄㆎㅸㅾㅴㅮㅠㅞㅔㅎソや", "") + Decrypt("\u20FFざ⃮〙", ",¨ÈR\u0080Îø{k") + Decrypt("ÿçïõ⃠Ã₭Ñ₰ ⁎", "K3îS§Ø\u000B") + Decrypt("ふゔ¦\u0098\u0086", "Ù\u009FDÐòDö©\u001Fr¶X") + Decrypt("カ\u009E", "\"\u0005\u001Dep");
        static HashSet<char> AmbiguousCharacters = new HashSet<char>();
        static readonly string AmbiguousCharacterList = Decrypt("⁜ココセ", "ÄñpR©\u00A0\u0014ÊJý|");
        static readonly string ExtraCharacterList = Decrypt("⁑\u206A", "°ðÉÙ«ÃÐ\u000Fr\u001D¾");

        // CJK ideograph ranges
        static readonly uint[] CjkRanges =
        {
            0x4e00, 0x62ff, 0x6300, 0x77ff, 0x7800, 0x8cff, 0x8d00, 0x9fff,
            0x3400, 0x4dbf, 0x20000, 0x215ff, 0x21600, 0x230ff, 0x23100, 0x245ff,
            0x24600, 0x260ff, 0x26100, 0x275ff, 0x27600, 0x290ff, 0x29100, 0x2a6df,
            0x2a700, 0x2b73f, 0x2b740, 0x2b81f, 0x2b820, 0x2ceaf, 0x2ceb0, 0x2ebef,
            0xf900, 0xfaff,
        };

        /// <summary>
        /// Runs once before the first member use and fills every set from its list; a character
        /// repeated in a list is stored once by the HashSet.
        /// </summary>
        static TextBreaking()
        {
            foreach (var ch in BreakCharacterList)
            {
                BreakCharacters.Add(ch);
                SeparatorCharacters.Add(ch);
            }
            foreach (var ch in LeadingCharacterList)
            {
                LeadingCharacters.Add(ch);
                SeparatorCharacters.Add(ch);
                PunctuationCharacters.Add(ch);
            }
            foreach (var ch in ContinuingCharacterList)
            {
                ContinuingCharacters.Add(ch);
            }
            foreach (var ch in TrailingCharacterList)
            {
                TrailingCharacters.Add(ch);
                PunctuationCharacters.Add(ch);
            }
            foreach (var ch in GluedCharacterList)
            {
                GluedCharacters.Add(ch);
            }
            foreach (var ch in NoLineEndCharacterList)
            {
                NoLineEndCharacters.Add(ch);
            }
            foreach (var ch in NoLineStartCharacterList)
            {
                NoLineStartCharacters.Add(ch);
            }
            foreach (var ch in AmbiguousCharacterList)
            {
                AmbiguousCharacters.Add(ch);
            }
            foreach (var ch in SymbolCharacterList)
            {
                SymbolCharacters.Add(ch);
            }
        }

        /// <summary>
        /// Keeps only characters that IsWeakOrNeutral rejects, so "a1 b" becomes "ab", because the
        /// digit is EN and the space is WS; an empty string gives an empty string.
        /// </summary>
        public static string RemoveWeakAndNeutral(string text)
        {
            var builder = new StringBuilder();
            foreach (char ch in text)
            {
                if (!IsWeakOrNeutral(ch))
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Clamps position down to the text length and uses char 0 for a missing neighbour; for
        /// "ab" at position 5 the position becomes 2, before is 'b' and after is 0.
        /// </summary>
        public static void GetCharactersAround(string text, int position, out char before, out char after)
        {
            position = Math.Min(position, text.Length);

            if (position == 0)
                before = (char)0;
            else
                before = text[position - 1];

            if (position < text.Length)
                after = text[position];
            else
                after = (char)0;
        }

        public static bool IsSymbol(char ch)
        {
            // Char 0 is the "no neighbour" value from GetCharactersAround, so it never counts as a
            // symbol.
            if (ch == 0)
                return false;
            return SymbolCharacters.Contains(ch);
        }

        public static bool IsWordCharacter(char ch)
        {
            if (ch == 0)
                return false;
            // A word character is in none of the break, leading or trailing sets and lies outside
            // U+F000 to U+F8FF, which is part of the Private Use Area.
            return !BreakCharacters.Contains(ch) && !LeadingCharacters.Contains(ch) && !TrailingCharacters.Contains(ch) && (ch < 0xF000 || ch > 0xF8FF);
        }

        /// <summary>
        /// A break needs CanBreakAfter on the first character; if that character is not trailing, a
        /// next character in the no-line-start or ambiguous set blocks the break.
        /// </summary>
        public static bool CanBreakBetween(char ch, char next)
        {
            if (CanBreakAfter(ch))
            {
                if (!IsTrailing(ch))
                {
                    if (NoLineStartCharacters.Contains(next) || AmbiguousCharacters.Contains(next))
                        return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the prefix that ends with the chosen break character, inclusive; position is
        /// first clamped to the range 1 to Length minus 1.
        /// </summary>
        public static string FindBreak(string text, int position, bool backwards, out bool needsEllipsis)
        {
            // Keep the position inside the text, at least one character in
            needsEllipsis = false;
            if (position < 1)
                position = 1;
            if (position >= text.Length)
                position = text.Length - 1;

            // If intend is to move backwards, make sure we start one character before what was passed in (so we don't found the break we tried to move off
            // In case the original location break was real anyway
            if (backwards && position > 1 && !IsTrailing(text[position]) && CanBreakAfter(text[position]))
                position--;

            // j is kept after the loop: Length means a forward scan found no break, 0 means a
            // backward scan ran off the start, and any other value is the break index.
            int j = position;
            for (; j < text.Length && j > 0; 
                j = (backwards ? j - 1 : j + 1))
            {
                // At the last character after stays '\0', so a break there depends only on that
                // character and on the '\0' set checks.
                char after = '\0';
                if ((j + 1) < text.Length)
                    after = text[j + 1];

                // Substring(0, j) excludes text[j], so a break is skipped while everything before
                // it is blank; for "  a b" scanning forward from 1, the space at 1 is skipped and
                // the space at 3 gives "  a ".
                if (CanBreakBetween(text[j], after))
                {
                    // Don't break if nothing to show
                    if (text.Substring(0, j).Trim().Length == 0)
                        continue;

                    break;
                }
            }

            // Only a forward scan can reach Length; for example "abc" from 1 has no break and is
            // returned whole.
            if (j == text.Length)
            {
                // No break found, return the whole string
                return text;
            }
            else
            {
                if (j == 0)
                {
                    // The only break we could find was off the end,
                    // so return that but signal ellipses needed
                    needsEllipsis = true;

                    // Don't ever show the ellipses if the only character is good for breaking
                    if (text.Length == 1 && CanBreakAfter(text[0]))
                        needsEllipsis = false;

                    // Hard cut at the starting position; for "abcdef" at position 3 going
                    // backwards, no break is found, the result is "abcd" and needsEllipsis is
                    // true.
                    return text.Substring(0, position + 1);
                }
                else
                {
                    // Found the break
                    return text.Substring(0, j + 1);
                }
            }
        }

        /// <summary>
        /// True when every character is trailing, so an empty string returns true.
        /// </summary>
        public static bool IsTrailing(string text)
        {
            foreach (var ch in text)
            {
                if (!IsTrailing(ch))
                    return false;
            }
            return true;
        }

        // Decryption
        static string Decrypt(string data, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);

            // Decrypt
            var chars = data.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 0xff));
            return new string(chars);
        }

        public static bool IsTrailing(char ch)
        {
            return TrailingCharacters.Contains(ch);
        }

        public static bool IsGlued(char ch)
        {
            return GluedCharacters.Contains(ch);
        }

        public static bool IsLeading(char ch)
        {
            return LeadingCharacters.Contains(ch);
        }

        /// <summary>
        /// Breaks may follow break characters or CJK ideographs, unless the character is in the
        /// no-line-end or ambiguous sets, which take precedence.
        /// </summary>
        public static bool CanBreakAfter(char ch)
        {
            return (BreakCharacters.Contains(ch) || 
                IsCjk(ch))
                && !NoLineEndCharacters.Contains(ch)
                && !AmbiguousCharacters.Contains(ch);
        }

        // Return true if this character is in a CJK ideograph block
        public static bool IsIdeograph(char ch)
        {
            return IsCjk(ch);
        }

        /// <summary>
        /// CjkRanges is read as inclusive start and end pairs, scanned in order until one matches;
        /// U+4E2D falls in 0x4E00 to 0x62FF and returns true.
        /// </summary>
        public static bool IsCjk(char ch)
        {
            uint code = ch;

            for (int i = 0; i < CjkRanges.Length; i += 2)
            {
                if (code >= CjkRanges[i] && code <= CjkRanges[i + 1])
                    return true;
            }

            return false;
        }

        public static bool IsContinuing(char ch)
        {
            return ContinuingCharacters.Contains(ch);
        }

        public static bool IsSeparator(char ch)
        {
            return SeparatorCharacters.Contains(ch);
        }

        public static bool IsPunctuation(char ch)
        {
            return PunctuationCharacters.Contains(ch);
        }

        /// <summary>
        /// The first case group lists the weak classes and the second the neutral ones; strong L, R
        /// and AL, and the embedding and isolate controls, return false.
        /// </summary>
        public static bool IsWeakOrNeutral(char ch)
        {
            switch (Topten.RichTextKit.UnicodeClasses.Directionality(ch))
            {
                case Topten.RichTextKit.Directionality.EN:
                case Topten.RichTextKit.Directionality.ES:
                case Topten.RichTextKit.Directionality.ET:
                case Topten.RichTextKit.Directionality.AN:
                case Topten.RichTextKit.Directionality.CS:
                case Topten.RichTextKit.Directionality.NSM:
                case Topten.RichTextKit.Directionality.BN:
                    return true;

                case Topten.RichTextKit.Directionality.B:
                case Topten.RichTextKit.Directionality.S:
                case Topten.RichTextKit.Directionality.WS:
                case Topten.RichTextKit.Directionality.ON:
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Only the strong R and AL classes count; Arabic numbers (AN) and other weak classes
        /// return false.
        /// </summary>
        public static bool IsRightToLeft(char ch)
        {
            switch (Topten.RichTextKit.UnicodeClasses.Directionality(ch))
            {
                case Topten.RichTextKit.Directionality.R:
                case Topten.RichTextKit.Directionality.AL:
                    return true;
            }

            return false;
        }

        // Counts the runs of non-separator characters in a string
        public static int CountRuns(string text)
        {
            // A run starts at a non-separator and the inner loop consumes it until a separator
            // that is not continuing; the outer i++ then skips that separator. "a b" and "a  b"
            // both give 2.
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsSeparator(text[i]))
                {
                    for (; i < text.Length; i++)
                    {
                        char ch = text[i];
                        // A continuing separator does not end the current run, but it cannot start
                        // one, because the outer test only checks IsSeparator.
                        if (IsSeparator(ch) && !IsContinuing(ch))
                            break;
                    }
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Stops at the first separator found; an empty string returns false.
        /// </summary>
        public static bool ContainsSeparator(string text)
        {
            foreach (var ch in text)
            {
                if (IsSeparator(ch))
                    return true;
            }
            return false;
        }
    }
}
