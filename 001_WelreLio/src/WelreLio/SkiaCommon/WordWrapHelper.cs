using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;
using SkiaSharp;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon
{
    public static class WordWrapHelper
    {
        /// <summary>
        /// Wordwrap characters
        /// </summary>
        private static HashSet<char> wrapChars = new HashSet<char>();

        /// <summary>
        /// All words wrap characters
        /// </summary>
        private static char[] wrapCharList = new char[]
        {
            (char)32, '-', ';', ',', ':', '–', '—', '、', '。',
        };

        /// <summary>
        /// Characters that don't affect word wrapping
        /// </summary>
        private static HashSet<char> ignorableChars = new HashSet<char>();

        private static readonly string ignorableCharsText = Decode(
            "\u2007›‴\u009B\u008C^;m\u0013yEM1PW¬¢¿Æ\u009D\u008CõèÇ¾\u0096\u00ADãåÁÏØÇ-4>'\u200C′"
            , "¡ôÏ´ùäÏ&ýÛ") + "\u00A0";

        /// <summary>
        /// Characters that are stripped at wrap points
        /// </summary>
        private static HashSet<char> strippableChars = new HashSet<char>();

        private static readonly string strippableCharsText = Decode(
            "\u000F‶"
            , "(!¡=iMÃü");

        /// <summary>
        /// Kerning/Ligature pairs that regular 2 char string measurement
        /// doesn't handle correctly.
        /// </summary>
        private static HashSet<char> kerningPairChars = new HashSet<char>();

        private static readonly string kerningPairCharsText = Decode(
                "[\u008B)"
                , "");

        /// <summary>
        /// Non-high pitched punctuation suitable when using character spacing
        /// </summary>
        private static HashSet<char> lowPunctuationChars = new HashSet<char>();

        private static readonly string lowPunctuationCharsText = Decode(
            "\u0016\u001E7", "J,º\rO\u009Aí5C");

        /// <summary>
        /// Characters that can wrap without following whitespace
        /// </summary>
        private static HashSet<char> standaloneWrapChars = new HashSet<char>();

        /// <summary>
        /// Can't appear at start of a line
        /// </summary>
        private static HashSet<char> noLineStartChars = new HashSet<char>();

        /// <summary>
        /// Can't appear at end of a line
        /// </summary>
        private static HashSet<char> noLineEndChars = new HashSet<char>();

        private static readonly string noLineEndCharsText = Decode(
            "\0\u0001\u0002\u0003\u0004\u0005\u0006\a\b\u000b\f\u000e\u000f\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u0018\u0019\u001a\u001b\u001c\u001d\u001e\u001f",
            ""
            );

        /// <summary>
        /// Chinese/Japanese glyphs
        /// </summary>
        private static HashSet<char> cjkGlyphs = new HashSet<char>();

        private static readonly string cjkGlyphsText =
            Decode("OZÚ%0©·ゔォウタエカババﺍﺀ￦￡\uFFFEￌﾥ\uFFE7￨", "îÜÖ½êÅ")
            + Decode("", "")
            + Decode("E/＠ゖめ゚゛ゐサゴゥェæêﾐ}", "èØý\u00ADÜÞ¸Ç");

        /// <summary>
        /// Chinese/Japanese characters the may appear at the start of a line
        /// </summary>
        private static HashSet<char> cjkLineStartChars = new HashSet<char>();

        private static readonly string cjkLineStartCharsText =
            Decode("íöóÍÆÕÍÂXq±ª\u0096\u000F\r‖“⁾ⅈ≤じぢつとだにゝﻐﻍﾙﾝﾣﾪﾽﾷￌￓￋ\uFFC8\uFFDF\uFFD8ﾱﾭ", "º8Ã\u0016ÂG")
            + Decode("yvJCN@½Ôí5)₶₸\u0093\u009Dã⃪ïプミモヵョヰ《々︿︧︯︗ﹻ﹣﹫︓︓\uFE1B\uFE03\uFE04︹︶ｰｱｳﾈﾗﾏﾄﺔﺑﺊﺋﺀﺅﺎﺄ\uFFE7ﾽﾵﾋ", "\u000C¸\u0087\u000C\u000FNê¦¹")
            + Decode("", "¸[\u001D\u000BÛe?")
            + Decode("ッセグヲヹツハテサゞちぬぼぬざユロヰ・りォげそじとへぢㄋㇲㇸ㇢\u31EC\u31EA㇐㇚㇌㇂ㆸㆲㆬㆪㆠ㆚どえ", "Ôèj\u0016C?rÚ¯{\u009AJß.#ã£\u001C")
            + Decode("\u200Eゅ‿〯", "\n\u0089Y1Ö(<^êÖ")
            + Decode("íùÁÇ⃒Õ₻$⁃2⁐", "")
            + Decode("〭ボÞÐÞ", "")
            + Decode("マÍ", "");

        /// <summary>
        /// Chinese/Japanese half-width characters
        /// </summary>
        private static HashSet<char> halfWidthChars = new HashSet<char>();

        private static readonly string halfWidthCharsText = Decode(
            "\u20C2ポチド"
            , "dÕãÉbZ%");

        private static readonly string extraCharsText =
            Decode("‚″", "8nîx\u008F½ù&");

        private static readonly uint[] cjkRanges =
        {
            0x4e00, 0x62ff, //	CJK Unified Ideographs
            0x6300, 0x77ff, //	CJK Unified Ideographs
            0x7800, 0x8cff, //	CJK Unified Ideographs
            0x8d00, 0x9fff, //	CJK Unified Ideographs
            0x3400, 0x4dbf, //	CJK Unified Ideographs Extension A
            0x20000, 0x215ff, //	CJK Unified Ideographs Extension B
            0x21600, 0x230ff, //	CJK Unified Ideographs Extension B
            0x23100, 0x245ff, //	CJK Unified Ideographs Extension B
            0x24600, 0x260ff, //	CJK Unified Ideographs Extension B
            0x26100, 0x275ff, //	CJK Unified Ideographs Extension B
            0x27600, 0x290ff, //	CJK Unified Ideographs Extension B
            0x29100, 0x2a6df, //	CJK Unified Ideographs Extension B
            0x2a700, 0x2b73f, //	CJK Unified Ideographs Extension C
            0x2b740, 0x2b81f, //	CJK Unified Ideographs Extension D
            0x2b820, 0x2ceaf, //  CJK Unified Ideographs Extension E
            0x2ceb0, 0x2ebef, //  CJK Unified Ideographs Extension F
            0xf900, 0xfaff, //	CJK Compatibility Ideographs
        };

        static WordWrapHelper()
        {
            foreach (var ch in wrapCharList)
            {
                wrapChars.Add(ch);
                standaloneWrapChars.Add(ch);
            }

            foreach (var ch in ignorableCharsText)
            {
                ignorableChars.Add(ch);
                standaloneWrapChars.Add(ch);
                noLineStartChars.Add(ch);
            }

            foreach (var ch in strippableCharsText)
            {
                strippableChars.Add(ch);
            }

            foreach (var ch in kerningPairCharsText)
            {
                kerningPairChars.Add(ch);
                noLineStartChars.Add(ch);
            }

            foreach (var ch in lowPunctuationCharsText)
            {
                lowPunctuationChars.Add(ch);
            }

            foreach (var ch in cjkGlyphsText)
            {
                cjkGlyphs.Add(ch);
            }

            foreach (var ch in cjkLineStartCharsText)
            {
                cjkLineStartChars.Add(ch);
            }

            foreach (var ch in halfWidthCharsText)
            {
                halfWidthChars.Add(ch);
            }

            foreach (var ch in noLineEndCharsText)
            {
                noLineEndChars.Add(ch);
            }
        }

        /// <summary>
        /// Decodes an encoded list of characters
        /// </summary>
        /// <param name="text"></param>
        /// <param name="keyText"></param>
        /// <returns></returns>
        private static string Decode(string text, string keyText)
        {
            var key = keyText;
            var k = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ ((k + i * 7) % 255));
            return new string(chars);
        }

        /// <summary>
        /// Remove characters that are stripped at soft wrap points
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StripWrapPointChars(string s)
        {
            var sb = new StringBuilder();
            foreach (var ch in s)
            {
                if (!IsStrippedAtWrapPoint(ch))
                    sb.Append(ch);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get chars around the specified index.  Have to do it this way rather then by giving the real
        /// string because the index may include positions of special characters that aren't in the real
        /// string.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="index"></param>
        /// <param name="last"></param>
        /// <param name="next"></param>
        public static void GetCharsAroundIndex(string s, int index,
            out char last, out char next)
        {
            index = Math.Min(index, s.Length);

            if (index == 0)
                last = '\0';
            else
                last = s[index - 1];

            if (index < s.Length)
                next = s[index];
            else
                next = '\0';
        }

        /// <summary>
        /// Check if a character may not appear at the end of a line
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool CannotEndLine(char ch)
        {
            if (ch == '\0')
                return false;

            return noLineEndChars.Contains(ch);
        }

        /// <summary>
        /// Can end a line
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool CanEndLine(char ch)
        {
            if (ch == '\0')
                return false;

            return !wrapChars.Contains(ch) &&
                   !ignorableChars.Contains(ch) &&
                   !kerningPairChars.Contains(ch) &&
                   (ch < 0xf000 ||
                    ch >
                    0xf8ff); // don't wrap lines after a private pua, might be an icon without following space
        }

        /// <summary>
        /// Check if the character is a wordwrap point
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="next"></param>
        /// <returns></returns>
        public static bool IsWrapPoint(char ch, char next)
        {
            if (IsWrapChar(ch))
            {
                if (!IsKerningChar(ch))
                {
                    // Don't break before characters that must stay with the previous one
                    if (cjkLineStartChars.Contains(next) ||
                        halfWidthChars.Contains(next))
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Truncated a string to the nearest wrap point
        /// </summary>
        /// <param name="text">The string to be truncated</param>
        /// <param name="start">The index in the string to break off from</param>
        /// <param name="searchBackward">True to search backwards, false to search forwards</param>
        /// <param name="reachedStart">Set to true if the search reached the start of the string</param>
        /// <returns></returns>
        public static string TruncateToWrapPoint(string text, int start,
            bool searchBackward, out bool reachedStart)
        {
            reachedStart = false;
            if (start < 1)
                start = 1;
            if (start >= text.Length)
                start = text.Length - 1;

            // If searching backwards from a wrap character then start a character before
            if (searchBackward && start > 1 &&
                !IsKerningChar(text[start]) &&
                IsWrapChar(text[start]))
                start--;

            int i;

            for (i = start; i < text.Length && i > 0; )
            {
                char next = '\0';
                if (i + 1 < text.Length)
                    next = text[i + 1];

                if (IsWrapPoint(text[i], next) &&
                    text.Substring(0, i).Trim().Length > 0)
                    break;

                if (searchBackward)
                    i--;
                else
                    i++;
            }

            if (i == text.Length)
            {
                // No wrap point in entire string
                return text;
            }

            if (i == 0)
            {
                // Want to include character 0, flag it
                reachedStart = true;
                if (text.Length == 1 && IsWrapChar(text[0]))
                {
                    // A lone wrap character is not flagged
                    reachedStart = false;
                }

                return text.Substring(0, start + 1);
            }
            else
            {
                return text.Substring(0, i + 1);
            }
        }


        /// <summary>
        /// Check if a string consists of kerning/ligature pair characters
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsKerningText(string s)
        {
            foreach (var ch in s)
            {
                if (!IsKerningChar(ch))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Check if a character is part of a kerning/ligature pair
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsKerningChar(char ch)
        {
            return kerningPairChars.Contains(ch);
        }

        /// <summary>
        /// Check if a character is non-high pitched punctuation
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsLowPunctuation(char ch)
        {
            return lowPunctuationChars.Contains(ch);
        }

        /// <summary>
        /// A character that doesn't affect word wrapping
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsIgnorable(char ch)
        {
            return ignorableChars.Contains(ch);
        }


        /// <summary>
        /// Check if the character is a wordwrap character
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsWrapChar(char ch)
        {
            if (wrapChars.Contains(ch) || IsCjkIdeograph(ch))
            {
                if (!cjkGlyphs.Contains(ch))
                {
                    return !halfWidthChars.Contains(ch);
                }
            }

            return false;
        }

        /// <summary>
        /// Check if a character is a CJK ideograph
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsCjkCharacter(char ch)
        {
            return IsCjkIdeograph(ch);
        }

        /// <summary>
        /// Returns true if the specified char lies in one of the CJK ideograph ranges
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsCjkIdeograph(char character)
        {
            for (int i = 0; i < cjkRanges.Length; i += 2)
            {
                uint ch = character;
                if (ch >= cjkRanges[i] && ch <= cjkRanges[i + 1])
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Check if a character is stripable
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsStrippable(char ch)
        {
            return strippableChars.Contains(ch);
        }

        /// <summary>
        /// Returns true if a character can wrap without following whitespace.
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool CanWrapWithoutSpace(char ch)
        {
            return standaloneWrapChars.Contains(ch);
        }

        /// <summary>
        /// Return true if a character may not appear at the start of a line
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool CannotStartLine(char ch)
        {
            return noLineStartChars.Contains(ch);
        }

        /// <summary>
        /// Check if a character's class is stripped at wrap points
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsStrippedAtWrapPoint(char ch)
        {
            WrapCharClass cls = __xxx__x_____x__x_x__x_._x____xxx__xxx_x___x_xx(ch);
            return cls >= WrapCharClass.CjkNonStarter && cls <= WrapCharClass.EndIsolated;
        }

        /// <summary>
        /// Check if a character belongs to a combining class
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static bool IsCombiningClass(char ch)
        {
            WrapCharClass cls = __xxx__x_____x__x_x__x_._x____xxx__xxx_x___x_xx(ch);
            return cls == WrapCharClass.CombiningBase || cls == WrapCharClass.CombiningPreceding;
        }

        /// <summary>
        /// Get the number of word blocks in the string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int CountWordBlocks(string s)
        {
            int count = 0;
            int i;

            for (i = 0; i < s.Length; i++)
            {
                if (!CanWrapWithoutSpace(s[i]))
                {
                    // Scan forward
                    int j;
                    for (j = i; j < s.Length; j++)
                    {
                        char ch = s[j];
                        // Stop at a wrap character that isn't strippable
                        if (CanWrapWithoutSpace(ch) && !IsStrippable(ch))
                            break;
                    }

                    count++;
                    i = j - 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Check if the string contains any characters that can wrap without following whitespace
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool ContainsStandaloneWrapChar(string s)
        {
            foreach (var ch in s)
            {
                if (CanWrapWithoutSpace(ch))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Remove all ignorable characters from a string
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string RemoveIgnorableChars(string s)
        {
            var sb = new StringBuilder();

            foreach (var ch in s)
            {
                if (!IsIgnorable(ch))
                    sb.Append(ch);
            }

            return sb.ToString();
        }
    }
}
