using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// Character classification and line break helpers.
    /// </summary>
    public static class LineBreaker
    {
        /// <summary>
        /// Characters that a line may break after.
        /// </summary>
        private static HashSet<char> breakAfterSet = new HashSet<char>();

        /// <summary>
        /// Characters that a line may break after.
        /// </summary>
        private static char[] breakAfterChars = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };

        /// <summary>
        /// Non-breaking characters.
        /// </summary>
        private static HashSet<char> nonBreakingSet = new HashSet<char>();

        /// <same/>
        private static readonly string nonBreakingText =
            Decode("", "") + "\u00A0";

        /// <summary>
        /// Characters that join a separator to the word around it.
        /// </summary>
        private static HashSet<char> joinerSet = new HashSet<char>();

        /// <same/>
        private static readonly string joinerText =
            Decode("\u000B\u202A", "¸ÊæÁ¸}");

        /// <summary>
        /// Characters that must not be separated from each other.
        /// </summary>
        private static HashSet<char> unbreakableSet = new HashSet<char>();

        /// <same/>
        private static readonly string unbreakableText =
            Decode("ýíK", "ÏÄÖrKíã\u0016\t'úOLÚ\u0014°Î¡");

        /// <summary>
        /// Small characters.
        /// </summary>
        private static HashSet<char> smallSet = new HashSet<char>();

        /// <same/>
        private static readonly string smallText =
            Decode("ð\u0084\u009D", "N\u001B\u008Bã¬Áö¹");

        /// <summary>
        /// Characters that separate words: break-after and non-breaking characters.
        /// </summary>
        private static HashSet<char> separatorSet = new HashSet<char>();

        /// <summary>
        /// Non-breaking and unbreakable characters.
        /// </summary>
        private static HashSet<char> noWrapSet = new HashSet<char>();

        /// <summary>
        /// Characters that are break opportunities.
        /// </summary>
        private static HashSet<char> breakOpportunitySet = new HashSet<char>();

        private static readonly string breakOpportunityText =
            Decode("©±´₠⃤⃢\u20F8", "¨Ã¢xÇ\u001C");

        private static HashSet<char> noBreakAfterSet = new HashSet<char>();

        private static readonly string noBreakAfterText =
            Decode("\r\u0018\u0094\u009Bòkqげにつちてどをゖﻋﻂﾤﾯ\uFFA0ﾎ\uFFE7ＢＯ", "") +
            Decode("\u000CpI\u009Aå`l\u2060ごどてみぬぢﺲﻔﻏﾓ\uFFF9ﺜﺇﺎﺅﻸﻳﺒﺙﺮ", "Ðd\u0011ÝøÆm") +
            Decode("\u000Fuｮ〨か\u3040そざくまほど\\\u00A0ￖ;", "NVH:\u00181");

        /// <summary>
        /// Characters that a line may not break before.
        /// </summary>
        private static HashSet<char> noBreakBeforeSet = new HashSet<char>();

        /// <same/>
        private static readonly string noBreakBeforeText =
            Decode("¢¯¸´±\u009C\u0096\u008Bæ¿k``ùÇ\u20CC⃒⃀℁∿】〕〝〣〹〤〤\uFE1B︔ｎｔｘ｣｢ｾｷﾚﾜﾑﾔﾡ\uFFFE\uFFF4", "\u0091\t)¿\u008E") +
            Decode("Ù)+ /'\u001CwL\u009A\u0088⁕⁙t|@⁋Pぶぼゃをゆんオゥﺟﺇﺏﻷﺛﺃﺋﺳﺳﺻﺣﺤ﹞﹗３０ＬＩＴＮＣ\uFE75ﹲ﹫﹤﹡︦︯︣ｆ\uFFDEￔ\uFFF4", "¬òV\u0003iÙÓ") +
            Decode("«Ôￍも\u3097ギァゼカヘミバñÿﾄP", "\u009BPFP\u0086â/µ") +
            Decode("バナデャリヵヰヷウわゖゝはぽべプマメレ・ペぃあぉせぉふㄚ\u3100ㄊㇳㇳㇻ㇣\u31EB㇛㇓㇋㇃㇃ㆻㆳㆫぞす", "s3\"dÆ/\n°") +
            Decode("₳《₢イ", "¥\u0004©P") +
            Decode("", "×£c¿TãRº\u0007\u0088") +
            Decode("ヷ〒 \u001A\u0004", "") +
            Decode("ムÇ", "¥°\u000F}.Å'Y");

        /// <same/>
        private static HashSet<char> noBreakAroundSet = new HashSet<char>();

        /// <same/>
        private static readonly string noBreakAroundText =
            Decode("₻ゖ\u3098ゆ", "");

        private static readonly string reservedText =
            Decode("⁒\u206B", "\\°\u009B\u009D¥ð");

        /// <summary>
        /// Pairs of code points giving the inclusive bounds of CJK ranges.
        /// </summary>
        private static readonly uint[] cjkRanges =
        {
            19968, 25343,
            25344, 30719,
            30720, 36095,
            36096, 40959, 
            13312, 19903,
            131072, 136703,
            136704, 143615,
            143616, 148991,
            148992, 155903,
            155904, 161279,
            161280, 168191,
            168192, 173791,
            173824, 177983,
            177984, 178207,
            178208, 183983,
            183984, 191471,
            63744, 64255      // CJK Compatibility Ideographs
        };

        /// <summary>
        /// Fills the character sets for quick membership tests.
        /// </summary>
        static LineBreaker()
        {
            foreach (char c in breakAfterChars)
            {
                breakAfterSet.Add(c);
                separatorSet.Add(c);
            }

            foreach (char c in nonBreakingText)
            {
                nonBreakingSet.Add(c);
                separatorSet.Add(c);
                noWrapSet.Add(c);
            }

            foreach (char c in joinerText)
            {
                joinerSet.Add(c);
            }

            foreach (char c in unbreakableText)
            {
                unbreakableSet.Add(c);
                noWrapSet.Add(c);
            }

            foreach (char c in smallText)
            {
                smallSet.Add(c);
            }

            foreach (char c in noBreakAfterText)
            {
                noBreakAfterSet.Add(c);
            }

            foreach (char c in noBreakBeforeText)
            {
                noBreakBeforeSet.Add(c);
            }

            foreach (char c in noBreakAroundText)
            {
                noBreakAroundSet.Add(c);
            }

            foreach (char c in breakOpportunityText)
            {
                breakOpportunitySet.Add(c);
            }
        }

        /// <summary>
        /// Removes all characters with a special line break class from a string.
        /// </summary>
        /// <param name="text">A string.</param>
        /// <returns>The text without those characters.</returns>
        public static string RemoveSpecialCharacters(string text)
        {
            var txt = new StringBuilder();
            foreach (char c in text)
            {
                if (HasSpecialBreakClass(c) == false)
                    txt.Append(c);
            }
            return txt.ToString();
        }

        /// <summary>
        /// Given a position within a string, gets the characters
        /// immediately before and after it.
        /// </summary>
        /// <param name="text">A string</param>
        /// <param name="position">A position</param>
        /// <param name="before">The character immediately before the position.</param>
        /// <param name="after">The character immediately after the position.</param>
        public static void GetSurroundingCharacters(string text, int position, out char before, out char after)
        {
            position = Math.Min(position, text.Length);
            if (position == 0)
                before = '\0';
            else
                before = text[position - 1];

            if (position < text.Length)
                after = text[position];
            else
                after = '\0';
        }

        /// <summary>
        /// Decodes a string.
        /// </summary>
        /// <param name="text">The encoded text.</param>
        /// <param name="key">The key to decode it.</param>
        /// <returns>Decoded text.</returns>
        private static string Decode(string text, string key)
        {
            char xor = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ (xor + i * 7) % 255);
            return new string(chars);
        }

        /// <summary>
        /// Tests for a break opportunity.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns>True if this character is a break opportunity</returns>
        public static bool IsBreakOpportunity(char ch)
        {
            // Check for zero for performance
            if (ch == 0)
                return false;

            return breakOpportunitySet.Contains(ch);
        }

        /// <summary>
        /// Tests whether a character belongs to none of the special break sets.
        /// </summary>
        /// <param name="ch">A character</param>
        /// <returns></returns>
        public static bool IsRegularCharacter(char ch)
        {
            // Check for zero for performance
            if (ch == '\0')
                return false;

            // Check for break after characters
            if (breakAfterSet.Contains(ch))
                return false;

            // Check for no break characters
            if (nonBreakingSet.Contains(ch))
                return false;

            // Check for characters that can't break words
            if (unbreakableSet.Contains(ch))
                return false;

            // Check for private use code points
            if (ch >= 0xF000 && ch <= 0xF8FF)
                return false;

            return true;
        }

        /// <summary>
        ///  Tests either side of a boundary for whether it's ok to break there.
        /// </summary>
        /// <param name="previous">The character before the break opportunity.</param>
        /// <param name="next">The character after the break opportunity.</param>
        /// <returns></returns>
        public static bool CanBreakBetween(char previous, char next)
        {
            // Is it ok to break after previous?
            if (CanBreakAfter(previous))
            {
                // Is it ok to break before next?
                if (!IsUnbreakable(previous))
                {
                    // Don't break between characters that can't be separated.
                    if (noBreakBeforeSet.Contains(next) || noBreakAroundSet.Contains(next))
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Find a break position within some text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="start">Where to start looking in the text.</param>
        /// <param name="backward">Whether to look backward instead of forward.</param>
        /// <param name="forced">Set when no acceptable break point was found.</param>
        /// <returns>The text up to and including the break position.</returns>
        public static string FindBreak(string text, int start, bool backward, out bool forced)
        {
            forced = false;

            // Stay within bounds
            if (start < 1)
                start = 1;
            if (start >= text.Length)
                start = text.Length - 1;

            // Back up start position by one at a potential line break
            if (backward && start > 1 && !IsUnbreakable(text[start]) && CanBreakAfter(text[start]))
                start--;

            // Find next best line break
            var p = start;
            while (p < text.Length && p > 0)
            {
                // Get next character to perform break tests, because
                // line breaking needs to consider context.
                char next = '\0';
                if (p + 1 < text.Length)
                    next = text[p + 1];

                // Can break here?
                if (CanBreakBetween(text[p], next))
                {
                    // Don't break if start of segment is all whitespace
                    if (text.Substring(0, p).Trim().Length > 0)
                        break;
                }

                // Move to next char
                if (backward)
                    p--;
                else
                    p++;
            }

            // Return the substring
            if (p == text.Length)
            {
                // Entire string
                return text;
            }
            else if (p == 0)
            {
                // There was no acceptable break point in the string,
                // so just return something that fits as best we can.
                forced = true;

                // If this is the only character, allow it.
                if (text.Length == 1 && CanBreakAfter(text[0]))
                    forced = false;

                return text.Substring(0, start + 1);
            }
            else
            {
                // Return split
                return text.Substring(0, p + 1);
            }
        }

        /// <summary>
        /// Tests whether all characters of a string must not be separated.
        /// </summary>
        /// <param name="text">A string.</param>
        /// <returns>True if no character of the string should be separated from its neighbours.</returns>
        public static bool IsUnbreakable(string text)
        {
            foreach (var ch in text)
                if (IsUnbreakable(ch) == false)
                    return false;
            return true;
        }

        /// <summary>
        /// Tests whether a character must not be separated from its neighbours.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns>True if this character should't be separated from its neighbours.</returns>
        public static bool IsUnbreakable(char ch)
        {
            return (unbreakableSet.Contains(ch));
        }

        /// <summary>
        /// Tests whether a character is a small character.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns></returns>
        public static bool IsSmallCharacter(char ch)
        {
            return smallSet.Contains(ch);
        }

        /// <summary>
        /// Tests whether a character is a non-breaking character.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns></returns>
        public static bool IsNonBreaking(char ch)
        {
            return nonBreakingSet.Contains(ch);
        }

        /// <summary>
        /// Tests whether a line may break after a character.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns></returns>
        public static bool CanBreakAfter(char ch)
        {
            if (breakAfterSet.Contains(ch) || IsInCjkRange(ch))
                if (!noBreakAfterSet.Contains(ch))
                    return !noBreakAroundSet.Contains(ch);

            return false;
        }

        /// <summary>
        /// Tests whether this is a CJK character.
        /// </summary>
        /// <param name="ch">A character</param>
        /// <returns>True if it appears to be a CJK character.</returns>
        public static bool IsCjk(char ch)
        {
            return IsInCjkRange(ch);
        }

        /// <summary>
        /// Tests whether a character lies within one of the CJK ranges.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns></returns>
        public static bool IsInCjkRange(char ch)
        {
            for (int i = 0; i < cjkRanges.Length; i += 2)
            {
                uint u = ch;
                if (u >= cjkRanges[i] && u <= cjkRanges[i + 1])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tests whether a character is a joiner.
        /// </summary>
        /// <param name="ch">A character</param>
        /// <returns></returns>
        public static bool IsJoiner(char ch)
        {
            return joinerSet.Contains(ch);
        }

        /// <summary>
        /// Tests whether a character separates words.
        /// </summary>
        /// <param name="ch">A character</param>
        /// <returns></returns>
        public static bool IsSeparator(char ch)
        {
            return separatorSet.Contains(ch);
        }

        /// <summary>
        /// Tests whether a character must not be wrapped.
        /// </summary>
        /// <param name="ch">A character</param>
        /// <returns></returns>
        public static bool IsNoWrap(char ch)
        {
            return noWrapSet.Contains(ch);
        }

        /// <summary>
        /// Tests whether a character has one of the special line break classes.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns></returns>
        public static bool HasSpecialBreakClass(char ch)
        {
            switch (UnicodeClasses.GetLineBreakClass(ch))
            {
                case LineBreakClass.ZeroWidthSpace:
                case LineBreakClass.Inseparable:
                case LineBreakClass.CombiningMarkProhibited:
                case LineBreakClass.CombiningMarkDirect:
                case LineBreakClass.WordJoiner:
                case LineBreakClass.NonBreaking:
                case LineBreakClass.Opening:
                case LineBreakClass.Closing:
                case LineBreakClass.Quotation:
                case LineBreakClass.Exclamation:
                case LineBreakClass.NonStarter:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tests whether a character has a mandatory break or combining mark class.
        /// </summary>
        /// <param name="ch">A character.</param>
        /// <returns></returns>
        public static bool IsBreakOrCombiningClass(char ch)
        {
            switch (UnicodeClasses.GetLineBreakClass(ch))
            {
                case LineBreakClass.NonTailorableBreak:
                case LineBreakClass.CombiningMark:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Counts the number of words, runs of characters between separators.
        /// </summary>
        /// <param name="text">A string.</param>
        /// <returns></returns>
        public static int CountWords(string text)
        {
            var count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsSeparator(text[i]))
                {
                    var j = i;
                    for (; j < text.Length; j++)
                    {
                        var ch = text[j];
                        if (IsSeparator(ch) && !IsJoiner(ch))
                            break;
                    }
                    count++;
                    i = j - 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Tests whether a string contains a separator.
        /// </summary>
        /// <param name="text">Some text.</param>
        /// <returns></returns>
        public static bool ContainsSeparator(string text)
        {
            foreach (var ch in text)
            {
                if (IsSeparator(ch))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Given some text, removes the non-breaking characters.
        /// </summary>
        /// <param name="text">Some text.</param>
        /// <returns></returns>
        public static string RemoveNonBreaking(string text)
        {
            var txt = new StringBuilder();
            foreach (char c in text)
            {
                if (IsNonBreaking(c) == false)
                    txt.Append(c);
            }
            return txt.ToString();
        }
    }
}
