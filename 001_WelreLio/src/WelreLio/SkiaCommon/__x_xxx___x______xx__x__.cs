/*
 * Classifies single characters for line breaking, word counting and visibility. The static
 * constructor fills a set of character tables once from the string fields, and nothing afterwards
 * changes them. The public predicates only look characters up in those sets, in a table of CJK
 * code-point ranges, or in the RichTextKit line-break class for the character. TruncateAtBreak
 * combines IsBreakCharacter, CanBreakAfter and the whitespace set to pick where a line may end.
 * CountWords uses the separator and joiner sets to find word runs.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace WelreLio.SkiaCommon
{
    public static class TextBreakHelper
    {
        /// <summary>
        /// Holds the characters that IsBreakCharacter rejects even when they are in the break list
        /// or a CJK range. It is assembled from three Decode results while the type is initialized.
        /// </summary>
        private static readonly string NonBreakingCharacterText =
            Decode("BE×Þ5®²ゟゔォアィギプフﺖﺍ\uFFD9￬￥\uFFC9ﾢ￠￭", "ϡΟӅіԘઉഫ￠￭") +
            Decode("-Wh¹\u0084\u000F\r\u2003〵ぎぇぜきぽ\uFE53︷︮ｴ\uFFD8ﺿﺦﺡﺤﺛﺒﻵﻸﺍ", "iЕࠚ³ᴮ᪛ℳǪעݘᔳ﴾ﲔﳛǣʯ´Ç' £ू੪@٠Aࢹ࣭৵6Ʉ}øಗ೫ದγ₳ӶẫᴹŧࠬýƷĨǼƖ") +
            Decode("£ÉￂゴクイスゲビヒデヅøÄﾲ_", "®û\u009CD\u009A");

        private static System.Collections.Generic.HashSet<char> BreakCharacters =
            new System.Collections.Generic.HashSet<char>();

        /// <summary>
        /// The constructor copies each of these characters into both BreakCharacters and
        /// SeparatorCharacters, so each one is a break candidate and also ends a word in
        /// CountWords.
        /// </summary>
        private static char[] BreakCharacterList = { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };

        private static HashSet<char> IgnorableCharacters = new System.Collections.Generic.HashSet<char>();

        /// <summary>
        /// Each character here becomes ignorable, a separator and blank. Repeated characters do no
        /// harm because HashSet.Add skips duplicates. The no-break space U+00A0 is appended after
        /// the parenthesised concatenation.
        /// </summary>
        private static readonly string IgnorableCharacterText =
            ("" +
            "^=~~~+:;,{]})3-_/|#?!.…‘’“”­,。·()][《》「」『』{}‐[ ,!)-_=;:.?/~•*&+-×�^`%+ˇ⁏#<=>‗‟‧†‡�|▕¦@‾―–−—~⋮„" +
            "'({[#$|@£¥¤§¦•“”‘’\"'ºª§‹›«»¿¡™℗℠©®°÷·±+¬−‗‰‱′″‼⁋⁰⁑⁂⸮‽%%‰‱\\%$€×¶−•" +
            "‒" +
            "‏\u200f" +
            "⌓" +
            "\u2006" +
            "\u2006" +
            "," +
            "\u200b" +
            "\u200a" +
            "\u200a" +
            "\u200a" +
            "_" +
            " ​" +
            " " +
            "​‍‎\u200e\u200f" +
            "​‍‎\u200e\u200b\u200c\u200d\r\n" +
            "" +
            "" +
            " " +
            "​‍‎\u200e\u200b" +
            "​‍‎\u200e\u200b\u200c\u200d\r\n" +
            "" +
            " " +
            "‍\u200d" +
            "​‍‎\u200e\u200b" +
            "’" +
            "’-" +
            "_" +
            "​‍‎\u200e\u200b" +
            "\r\n" +
            "​‍‎\u200e-\u200b" +
            "​‍‎\u200e\u200b­\u200c\u200d\r\n" +
            "2--­\01.ᅲᅯ" +
            "\0" +
            "\025" +
            "˘" +
            "‒" +
            "ء\u200c/\\ |.؟،" +
            "‏؟" +
            "؟" +
            "" +
            "​‍‎\u200e\u200b­\u200c\u200d\r\n" +
            " " +
            "​‍‎\u200e\u200b­\x200E\u200c\r\n" +
            "٫." +
            " " +
            ".:" +
            "ل®ككى£\u200b\u200d\u200c\u200f\u200e-+ى.\u200d\u200e\r‍‎\u0083كا\0\r*\n\u200b" +
            "​‍‎\u200e\u200b" +
            "a،"
            ) + "\u00A0";

        /// <summary>
        /// Holds the break list together with the ignorable text, and is read by IsSeparator,
        /// CountWords and ContainsSeparator.
        /// </summary>
        private static HashSet<char> SeparatorCharacters = new System.Collections.Generic.HashSet<char>();

        /// <summary>
        /// Joiner characters that are also separators do not end a word in CountWords.
        /// </summary>
        private static readonly string JoinerCharacterText =
            Decode("+\u200A", "]è=\u0088[¢`êÂ");

        private static System.Collections.Generic.HashSet<char> JoinerCharacters =
            new System.Collections.Generic.HashSet<char>();

        /// <summary>
        /// The constructor copies each of these characters into both WhitespaceCharacters and
        /// BlankCharacters.
        /// </summary>
        private static readonly string WhitespaceCharacterText =
            Decode("ÿïM", "çù5Èøµní");

        private static System.Collections.Generic.HashSet<char> MarkCharacters =
            new System.Collections.Generic.HashSet<char>();

        private static readonly string MarkCharacterText =
            Decode("f\u000E'", "h¸\u0017\u0016©g¼");

        private static System.Collections.Generic.HashSet<char> WhitespaceCharacters =
            new System.Collections.Generic.HashSet<char>();

        private static HashSet<char> NonBreakingCharacters = new System.Collections.Generic.HashSet<char>();

        /// <summary>
        /// Holds the ignorable and whitespace characters together, and is read only through
        /// IsBlank.
        /// </summary>
        private static System.Collections.Generic.HashSet<char> BlankCharacters =
            new System.Collections.Generic.HashSet<char>();

        /// <summary>
        /// A character in this set can never be a break character, and CanBreakAfter also refuses a
        /// non-whitespace break directly before one.
        /// </summary>
        private static readonly string ProhibitedBreakCharacterText =
            Decode("′〭】〙", "^g'*®4");

        /// <summary>
        /// CanBreakAfter refuses a break after a non-whitespace break character when the following
        /// character is in this set.
        /// </summary>
        private static HashSet<char> NoLineStartCharacters = new System.Collections.Generic.HashSet<char>();

        private static readonly string NoLineStartCharacterText =
            Decode("öûÌÀÝÀ96Mj¼\u0095\u009B\u0014\u0018\u2061\u2069⁵⅕≫づどぱみゕゐゐﻏﻀﾢﾨﾴ\uFFBFﾶￊￃￎ\uFFC0�￨ￍﾪ\uFFA0", "Üí?Í\u007FÏÝb") +
            Decode("\u009CíçüãÛØ³\u0088^³‘\u20069\u0007\u0005\u200C\u0015〽ぁがくきざねだ﹄﹊ﺰﺺﻀﻆﻌﻶﻸﻦﻬﺙﺒﺓￗￔ￨￥￨￢＞︾︷︬︡\uFE1A﹫ﹰ\uFE6Eｽ；３Ｑ", "9¿\r·A") +
            Decode("é\u009Aﾓダフヨョヾラ〙【】2>ｃ\u0091", "z6(ç8×(\u001BL\u0003") +
            Decode("プハツゞュヨンヲァりゕゐゐばぺヒベヤワユフ〾ぁがぜがぶㄗㄟㄇㄏㇰㇾ㇤\u31EE㇘㇞㇔㇎㇀ㆾㆴㆮそつ", "u]\u0014CSø\u0015ä\u0003·DK=") +
            Decode("₠〗₭ベ", ":.?\t Ú") +
            Decode("\u0005aio\u206A}‣K›Y\u20C9", "½Wë9Z:") +
            Decode("〧モÐÊÔ", "üÃt§È\u008C") +
            Decode("ユÅ", "\rñ¿&Â=¦");

        private static HashSet<char> ProhibitedBreakCharacters = new System.Collections.Generic.HashSet<char>();

        private static readonly string TerminalCharacterText =
            Decode("CKZ₾\u20CE⃘⃞", ";\u0082\u001B\u0094§´Â(.");

        private static System.Collections.Generic.HashSet<char> TerminalCharacters =
            new System.Collections.Generic.HashSet<char>();

        /// <summary>
        /// Inclusive start and end pairs read two at a time by IsInCjkRange, so the array length
        /// must stay even.
        /// </summary>
        private static readonly uint[] CjkRanges = {
            0x4E00, 0x62FF, 0x6300, 0x77FF, 0x7800, 0x8CFF, 0x8D00, 0x9FFF, 0x3400, 0x4DBF, 0x20000, 0x215FF, 0x21600, 0x230FF, 0x23100, 0x245FF, 0x24600, 0x260FF,
            0x26100, 0x275FF, 0x27600, 0x290FF, 0x29100, 0x2A6DF, 0x2A700, 0x2B73F, 0x2B740, 0x2B81F, 0x2B820, 0x2CEAF, 0x2CEB0, 0x2EBEF, 0xF900, 0xFAFF
        };

        /// <summary>
        /// Static field initializers run first in textual order, so every text field and empty set
        /// already exists when these loops run.
        /// </summary>
        static TextBreakHelper()
        {
            foreach (char character in BreakCharacterList)
            {
                BreakCharacters.Add(character);
                SeparatorCharacters.Add(character);
            }

            foreach (char character in IgnorableCharacterText)
            {
                IgnorableCharacters.Add(character);
                SeparatorCharacters.Add(character);
                BlankCharacters.Add(character);
            }

            foreach (char character in JoinerCharacterText)
                JoinerCharacters.Add(character);

            foreach (char character in WhitespaceCharacterText)
            {
                WhitespaceCharacters.Add(character);
                BlankCharacters.Add(character);
            }

            foreach (char character in MarkCharacterText)
                MarkCharacters.Add(character);

            foreach (char character in NonBreakingCharacterText)
                NonBreakingCharacters.Add(character);

            foreach (char character in NoLineStartCharacterText)
                NoLineStartCharacters.Add(character);

            foreach (char character in ProhibitedBreakCharacterText)
                ProhibitedBreakCharacters.Add(character);

            foreach (char character in TerminalCharacterText)
                TerminalCharacters.Add(character);
        }

        /// <summary>
        /// Keeps only the characters that IsNoBreakClass rejects, so letters, digits and the other
        /// listed classes are dropped. A null text throws when the foreach starts.
        /// </summary>
        public static string RemoveNoBreakClassCharacters(string text)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char character in text)
            {
                if (!IsNoBreakClass(character))
                    builder.Append(character);
            }
            return builder.ToString();
        }

        /// <summary>
        /// An index past the end is clamped to the length, and '\0' stands for "no character". For
        /// "ab", index 5 gives 'b' and '\0', and index 0 gives '\0' and 'a'. A negative index is
        /// not clamped, and reading text[index - 1] then throws.
        /// </summary>
        public static void GetSurroundingCharacters(string text, int index, out char previous, out char next)
        {
            index = Math.Min(index, text.Length);

            if (index == 0)
                previous = '\0';
            else
                previous = text[index - 1];

            if (index < text.Length)
                next = text[index];
            else
                next = '\0';
        }

        /// <summary>
        /// Returns false for '\0', so the "no character" value from GetSurroundingCharacters never
        /// counts as terminal.
        /// </summary>
        public static bool IsTerminalCharacter(char character)
        {
            if (character == 0)
                return false;
            return TerminalCharacters.Contains(character);
        }

        /// <summary>
        /// A character is visible when it is not '\0', is in none of the break, ignorable or
        /// whitespace sets, and lies outside 0xF000–0xF8FF. A space, for example, is in the break
        /// list and so is never visible.
        /// </summary>
        public static bool IsVisibleCharacter(char character)
        {
            if (character == 0)
                return false;
            return !BreakCharacters.Contains(character)
                && !IgnorableCharacters.Contains(character)
                && !WhitespaceCharacters.Contains(character)
                && (character < 0xF000 || character > 0xF8FF);
        }

        /// <summary>
        /// A break character that is also in the whitespace set allows a break whatever follows it.
        /// Any other break character needs a next character in neither the no-line-start set nor
        /// the prohibited set.
        /// </summary>
        public static bool CanBreakAfter(char character, char next)
        {
            if (!IsBreakCharacter(character))
                return false;

            if (!IsWhitespace(character))
            {
                if (NoLineStartCharacters.Contains(next) || ProhibitedBreakCharacters.Contains(next))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the prefix that ends just after the chosen break character, with forcedBreak
        /// true when a backward search finds no legal break and cuts at index instead.
        /// </summary>
        public static string TruncateAtBreak(string text, int index, bool searchBackward, out bool forcedBreak)
        {
            forcedBreak = false;

            // Clamps index into 1..Length-1. A one-character text ends at 0 and returns whole, and
            // an empty text ends at -1 and returns an empty string with forcedBreak false.
            if (index < 1)
                index = 1;
            if (index >= text.Length)
                index = text.Length - 1;

            // When the character at index is a non-whitespace break character, the search starts
            // one place earlier, so that character is not kept as the line's last character.
            if (searchBackward && index > 1 && !IsWhitespace(text[index]) && IsBreakCharacter(text[index]))
                index--;

            int position = index;
            // Position 0 is never tested, so the first character alone is never chosen. The Trim
            // check skips candidates with only char.IsWhiteSpace text before them, so no line
            // consists of leading blanks alone.
            while (position < text.Length && position > 0)
            {
                char next = '\0';
                if (position + 1 < text.Length)
                    next = text[position + 1];

                if (CanBreakAfter(text[position], next) && text.Substring(0, position).Trim().Length > 0)
                    break;

                if (searchBackward)
                    position--;
                else
                    position++;
            }

            // Only a forward search can reach the end of the text, and when no break lies ahead
            // the whole text is returned.
            if (position == text.Length)
                return text;

            // A backward search found nothing, so the text is cut right after index. A single
            // break character is not treated as forced.
            if (position == 0)
            {
                forcedBreak = true;
                if (text.Length == 1 && IsBreakCharacter(text[0]))
                    forcedBreak = false;
                return text.Substring(0, index + 1);
            }

            // Keeps the break character on this line. For "ab cd" searching backward from index 3,
            // 'c' is not a break character, so if CanBreakAfter(' ', 'c') holds the result is "ab
            // ".
            return text.Substring(0, position + 1);
        }

        /// <summary>
        /// Returns false at the first character outside the whitespace set, so an empty string
        /// counts as whitespace.
        /// </summary>
        public static bool IsWhitespace(string text)
        {
            foreach (char character in text)
            {
                if (!IsWhitespace(character))
                    return false;
            }
            return true;
        }

        public static bool IsWhitespace(char character)
        {
            return WhitespaceCharacters.Contains(character);
        }

        public static bool IsMarkCharacter(char character)
        {
            return MarkCharacters.Contains(character);
        }

        public static bool IsIgnorable(char character)
        {
            return IgnorableCharacters.Contains(character);
        }

        /// <summary>
        /// A character qualifies when it is in the break list or a CJK range and in neither the
        /// non-breaking nor the prohibited set.
        /// </summary>
        public static bool IsBreakCharacter(char character)
        {
            if (BreakCharacters.Contains(character) || IsInCjkRange(character))
            {
                if (!NonBreakingCharacters.Contains(character))
                    return !ProhibitedBreakCharacters.Contains(character);
            }
            return false;
        }

        public static bool IsIdeograph(char character)
        {
            return IsInCjkRange(character);
        }

        /// <summary>
        /// A char holds at most 0xFFFF, so only the pairs below that can match, and surrogate
        /// halves fall in none of them. For example, '中' (U+4E2D) lies in 0x4E00–0x62FF, so it
        /// returns true.
        /// </summary>
        public static bool IsInCjkRange(char character)
        {
            for (int index = 0; index < CjkRanges.Length; index += 2)
            {
                uint codePoint = character;
                if (codePoint >= CjkRanges[index] && codePoint <= CjkRanges[index + 1])
                    return true;
            }
            return false;
        }

        public static bool IsJoiner(char character)
        {
            return JoinerCharacters.Contains(character);
        }

        public static bool IsSeparator(char character)
        {
            return SeparatorCharacters.Contains(character);
        }

        public static bool IsBlank(char character)
        {
            return BlankCharacters.Contains(character);
        }

        /// <summary>
        /// Returns true for exactly the eleven classes listed below. Every other class, including
        /// Unknown, returns false.
        /// </summary>
        public static bool IsNoBreakClass(char character)
        {
            Topten.RichTextKit.LineBreakClass lineBreakClass = Topten.RichTextKit.UnicodeClasses.GetLineBreakClass(character);

            switch(lineBreakClass)
            {
                case Topten.RichTextKit.LineBreakClass.Quotation:
                case Topten.RichTextKit.LineBreakClass.Glue:
                case Topten.RichTextKit.LineBreakClass.NonStarter:
                case Topten.RichTextKit.LineBreakClass.Exclamation:
                case Topten.RichTextKit.LineBreakClass.BreakSymbol:
                case Topten.RichTextKit.LineBreakClass.InfixSeparator:
                case Topten.RichTextKit.LineBreakClass.PrefixNumeric:
                case Topten.RichTextKit.LineBreakClass.PostfixNumeric:
                case Topten.RichTextKit.LineBreakClass.Numeric:
                case Topten.RichTextKit.LineBreakClass.Alphabetic:
                case Topten.RichTextKit.LineBreakClass.HebrewLetter:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for the ClosePunctuation and CloseParenthesis classes.
        /// </summary>
        public static bool IsClosingClass(char character)
        {
            Topten.RichTextKit.LineBreakClass lineBreakClass = Topten.RichTextKit.UnicodeClasses.GetLineBreakClass(character);

            switch(lineBreakClass)
            {
                case Topten.RichTextKit.LineBreakClass.ClosePunctuation:
                case Topten.RichTextKit.LineBreakClass.CloseParenthesis:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The key must have at least four characters or key[3] throws. Because % binds tighter
        /// than ^, each character is XORed with (seed + index * 7) % 255, a value from 0 to 254.
        /// For example, a seed of 100 at index 2 gives a value of 114. Applying the same key again
        /// restores the input.
        /// </summary>
        private static string Decode(string data, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] characters = data.ToCharArray();
            for (int index = 0; index < characters.Length; index++)
                characters[index] = (char)(characters[index] ^ (seed + index * 7) % 255);
            return new string(characters);
        }

        /// <summary>
        /// Counts runs of characters, where each run starts at a non-separator and ends at the next
        /// separator that is not a joiner. For "a,b", assuming ',' is not a joiner, the runs "a"
        /// and "b" give 2. An empty text gives 0.
        /// </summary>
        public static int CountWords(string text)
        {
            int count = 0;
            for (int index = 0; index < text.Length; index++)
            {
                if (IsSeparator(text[index]))
                    continue;

                int end = index;
                for (; end < text.Length; end++)
                {
                    char character = text[end];
                    if (IsSeparator(character) && !IsJoiner(character))
                        break;
                }
                count++;
                // Setting end - 1 makes the loop increment land on the separator that ended the
                // run, which the next pass then skips.
                index = end - 1;
            }
            return count;
        }

        /// <summary>
        /// Returns true at the first separator found, so an empty string gives false.
        /// </summary>
        public static bool ContainsSeparator(string text)
        {
            foreach (char character in text)
            {
                if (IsSeparator(character))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a copy that leaves out every character in the ignorable set, including the
        /// appended no-break space.
        /// </summary>
        public static string RemoveIgnorableCharacters(string text)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char character in text)
            {
                if (!IsIgnorable(character))
                    builder.Append(character);
            }
            return builder.ToString();
        }
    }
}

namespace Topten.RichTextKit
{
    /// <summary>
    /// Each class is stored as a byte. First and Last are aliases of the first and last real
    /// classes, 0 and 22, and Unknown (255) lies outside that range.
    /// </summary>
    internal enum LineBreakClass : byte
    {
        OpenPunctuation = 0,
        ClosePunctuation = 1,
        CloseParenthesis = 2,
        Quotation = 3,
        Glue = 4,
        NonStarter = 5,
        Exclamation = 6,
        BreakSymbol = 7,
        InfixSeparator = 8,
        PrefixNumeric = 9,
        PostfixNumeric = 10,
        Numeric = 11,
        Alphabetic = 12,
        HebrewLetter = 13,
        Ideographic = 14,
        Inseparable = 15,
        BreakAfter = 16,
        BreakBefore = 17,
        BreakBoth = 18,
        ZeroWidthSpace = 19,
        CombiningMark = 20,
        WordJoiner = 21,
        HangulSyllable = 22,
        First = 0,
        Last = 22,
        Unknown = 255,
    }
}
