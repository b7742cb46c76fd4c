/*
 * Classifies characters for line breaking, word counting and stripping, and finds where a string
 * can be broken. The static constructor fills the character sets from a fixed break list and from
 * strings that `Decode` recovers during static field initialization; the sets are never changed
 * afterwards. `IsBreakChar` and `IsBreakPoint` combine these sets with the CJK range table, and
 * `FindBreak` scans a string with them to pick the end of the first piece. `CountWords`,
 * `IsWordChar` and the other predicates are lookups in the same sets.
 */
using SkiaSharp;
using System;

using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelreLio.SkiaCommon
{
    public static class TextHelpers
    {
        /// <summary>
        /// Filled from `_breakCharList` and tested by `IsBreakChar` and `IsWordChar`.
        /// </summary>
        private static HashSet<char> _breakChars = new HashSet<char>();
        private static char[] _breakCharList = new[] { ' ', '-', ';', ',', ':' , '–', '—', '、', '。'};
        private static HashSet<char> _quoteChars = new HashSet<char>();
        /// <summary>
        /// Field initializers run in textual order before the static constructor, so every decoded
        /// text is ready when the constructor reads it.
        /// </summary>
        private static readonly string QuoteCharsText = Decode("Øa\x00dhnr\x00feix\x00\x10\x1d\x1f\x1d\x1e\x1d*&*#*-/3$.%+p\x14\x1f\x1c3*!$,t\x13y}~I@IJ@@EML߿ߺ߼߽ߢ߬ߩߦL@IE@IHNKMLHP@;;>=>8><EBEz\x19q~|L;;2=:&/;$.-!+\x1bp\x1f{sz̗̑̆̌̂̃\x06Қ育东英王汉三国全内\x1fC", "0\u0018¼Çö|ÏªY®1Øð\u0088Ð") + "\u00A0";
        private static HashSet<char> _wordSeparatorChars = new HashSet<char>();
        private static readonly string WordSeparatorCharsText = Decode("\u007F⁆", "tá?ÂÜH\u00060");
        private static HashSet<char> _closingChars = new HashSet<char>();
        private static readonly string ClosingCharsText = Decode("ôÒB", "\u0004N=Ey");
        private static HashSet<char> _accentChars = new HashSet<char>();
        private static readonly string AccentCharsText = Decode("\u001C`9",
                                                                "\ný×TÛë");
        /// <summary>
        /// Holds the break-list characters plus the quote characters, and no other set;
        /// `CountWords` and `ContainsWordBoundary` read it.
        /// </summary>
        private static HashSet<char> _wordBoundaryChars = new HashSet<char>();
        /// <summary>
        /// Union of the quote and closing characters.
        /// </summary>
        private static HashSet<char> _trailingChars = new HashSet<char>();
        private static HashSet<char> _specialChars = new HashSet<char>();
        private static readonly string SpecialCharsText = Decode("2\u001C\u000B\u200Dⁿ⁷\u200F", "MØÍ(Õ¥ç¡$-=Âú5");
        private static HashSet<char> _noBreakChars = new HashSet<char>();
        private static readonly string NoBreakCharsText = Decode("25\u0087\u008E\u0085\u001Ebくいすげびまでづ︦ﻝﾉﾜﾕﾙ\uFFF2ｑｒ", "\u00AD·q?") + Decode("Æ®\u0087§®5;―〯〤〹〲しし﹥\uFE01\uFE04ｮＶ﹁﹌ﺻﺲﺭﺨﻟﻦﻣ", "EEXU") + Decode("\u0007mｦぐぃじさのぷぶっち¤¨ￎ3", "\u000BªÖ¢e§$µ\n\u0096¿");
        private static HashSet<char> _noBreakBeforeChars = new HashSet<char>();
        private static readonly string NoBreakBeforeCharsText = Decode("2?\u0008\u0004\u0001\u000C\u0006{\u0016/ûÐÐIW⁜₢₰→⊮ゞイギゲギフプﺊﺋ\uFFDF\uFFE7￩\uFFF4\uFFF3．＇＊，！Ｄ１ｮ､", "") + Decode("GDXU¸²¯Êã\u0007\u001B₠₮áïí\u20F4ýュラヴョ〔、〄〛︭︕︙\uFE01﹩︑︕\uFE1D\uFE01\uFE09︵︲︫︤ｾﾏﾁﾚﾁﾹﾶﺆﺏﺄﻹﻲﺓﺘﺶￕﾳﾫﾙ", "AQÑ\u0002o\u0017") + Decode("Ü¡ｙ〞〛〒〭〨〿〫〬ぜmsＸä", "9`-/»\u0093úbE\u0098") + Decode("〿〷〬ぶぽ\u3040かず〹メレヷヹルビねばみ〆、〬フヘャュョワㅰㅶㅼㅦㅨㅖㅜㅆㅀㅆㄼㄶㄨㄦㄜㄖヵヌ", "Î$na|\u0089à") + Decode("⁺パ\u206Bっ", "ã\u0098¨EÄ\u0090²Ç") + Decode("öðöþ⃙Ì₴Ú⁊)⁙", "Ü\u0015\u000FÈÐö") + Decode("ヸ》+#3", "\u0016g3R¸÷W") + Decode("ヺ.", "");
        private static HashSet<char> _hangingChars = new HashSet<char>();
        private static readonly string HangingCharsText = Decode("‑〈ぶぼ", "V\u0099\u0094¯þ%");
        private static readonly string ExtraCharsText =
            Decode("\u20CA\u20C3", "\r\u0085Ûpáû\nô¼¿");
        /// <summary>
        /// Inclusive lower and upper bounds stored in pairs, so the array length must stay even for
        /// `IsInCjkRange`.
        /// </summary>
        private static readonly uint[] CjkRanges = new uint[]
        {
            0x4E00, 0x62FF, 0x6300, 0x77FF, 0x7800, 0x8CFF, 0x8D00, 0x9FFF, 0x3400, 0x4DBF,
            0x20000, 0x215FF, 0x21600, 0x230FF, 0x23100, 0x245FF, 0x24600, 0x260FF, 0x26100, 0x275FF,
            0x27600, 0x290FF, 0x29100, 0x2A6DF, 0x2A700, 0x2B73F, 0x2B740, 0x2B81F, 0x2B820, 0x2CEAF,
            0x2CEB0, 0x2EBEF, 0xF900, 0xFAFF,
        };

        static TextHelpers()
        {
            foreach (var ch in _breakCharList)
            {
                _breakChars.Add(ch);
                _wordBoundaryChars.Add(ch);
            }

            foreach (var ch in QuoteCharsText)
            {
                _quoteChars.Add(ch);
                _wordBoundaryChars.Add(ch);
                _trailingChars.Add(ch);
            }

            foreach (var ch in WordSeparatorCharsText)
            {
                _wordSeparatorChars.Add(ch);
            }

            foreach (var ch in ClosingCharsText)
            {
                _closingChars.Add(ch);
                _trailingChars.Add(ch);
            }

            foreach (var ch in AccentCharsText)
            {
                _accentChars.Add(ch);
            }

            foreach (var ch in NoBreakCharsText)
            {
                _noBreakChars.Add(ch);
            }

            foreach (var ch in NoBreakBeforeCharsText)
            {
                _noBreakBeforeChars.Add(ch);
            }

            foreach (var ch in HangingCharsText)
            {
                _hangingChars.Add(ch);
            }

            foreach (var ch in SpecialCharsText)
            {
                _specialChars.Add(ch);
            }
        }

        /// <summary>
        /// Builds a new string that keeps only the characters `IsStrippedChar` rejects, e.g. "Ab1,"
        /// gives "Ab": '1' is a decimal digit and ',' is other punctuation, both dropped.
        /// </summary>
        public static string StripChars(string text)
        {
            var sb = new StringBuilder();

            foreach (var ch in text)
            {
                if (!IsStrippedChar(ch))
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// XORs each character with (shift + 7*i) % 255, where shift is the sum of the first four
        /// key characters wrapped to 16 bits. The mask is at most 254, so only the low 8 bits
        /// change, and applying the same key twice gives back the input.
        /// </summary>
        private static string Decode(string text, string key)
        {
            char shift = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((shift + (i * 7)) % 255));
            }
            return new string(chars);
        }

        /// <summary>
        /// Clamps position to the string length and reports '\0' for a neighbour that does not
        /// exist; e.g. "ab" at position 2 gives previous 'b' and next '\0'.
        /// </summary>
        public static void GetCharsAround(string text, int position, out char previous, out char next)
        {
            position = Math.Min(position, text.Length);
            if (position == 0)
            {
                previous = '\0';
            }
            else
            {
                previous = text[position - 1];
            }

            if (position < text.Length)
            {
                next = text[position];
            }
            else
            {
                next = '\0';
            }
        }

        /// <summary>
        /// '\0' is the marker `GetCharsAround` uses for a missing neighbour, so it is rejected
        /// before the set lookup.
        /// </summary>
        public static bool IsSpecialChar(char ch)
        {
            if (ch == '\0')
            {
                return false;
            }

            return _specialChars.Contains(ch);
        }

        /// <summary>
        /// A word character is any non-'\0' character outside the break, quote and closing sets and
        /// outside 0xF000 through 0xF8FF, which lies in the Unicode Private Use Area.
        /// </summary>
        public static bool IsWordChar(char ch)
        {
            if (ch == '\0')
            {
                return false;
            }

            return !_breakChars.Contains(ch) && !_quoteChars.Contains(ch) && !_closingChars.Contains(ch) && (ch < 0xf000 || ch > 0xf8ff);
        }

        /// <summary>
        /// A break can follow ch only if ch is a break character. A non-closing ch also loses the
        /// break when the next character must not start a line (no-break-before) or belongs to the
        /// hanging set.
        /// </summary>
        public static bool IsBreakPoint(char ch, char nextCh)
        {
            if (IsBreakChar(ch))
            {
                if (!IsClosing(ch))
                {
                    if (_noBreakBeforeChars.Contains(nextCh))
                    {
                        return false;
                    }

                    if (_hangingChars.Contains(nextCh))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the leading piece of text up to and including the break character found from
        /// position, scanning left or right. When a leftward scan reaches index 0 with no break, it
        /// cuts at the start position itself and sets forcedBreak.
        /// </summary>
        public static string FindBreak(string text, int position, bool backwards, out bool forcedBreak)
        {
            forcedBreak = false;

            // Keeps position within 1 to Length - 1, so the scan starts on a character that has
            // text before it.
            if (position < 1)
            {
                position = 1;
            }

            if (position >= text.Length)
            {
                position = text.Length - 1;
            }

            // When scanning backwards from a non-closing break character, the start moves one step
            // left so the search begins just before that character.
            if (backwards)
            {
                if (position > 1)
                {
                    if (!IsClosing(text[position]))
                    {
                        if (IsBreakChar(text[position]))
                        {
                            position--;
                        }
                    }
                }
            }

            var index = position;
            // The scan stops at index 0 or at the end of the string without testing them.
            while (index < text.Length && index > 0)
            {
                // Get char and the next one
                var ch = text[index];
                char chNext = '\0';
                if (index + 1 < text.Length)
                    chNext = text[index + 1];

                // Look for a break point, stop if found
                if (IsBreakPoint(ch, chNext) && text.Substring(0, index).Trim().Length > 0)
                {
                    break;
                }

                if (backwards)
                {
                    index--;
                }
                else
                {
                    index++;
                }

            }

            // Only a forward scan that ran off the end without finding a break gets here; the
            // whole text is returned.
            if (index == text.Length)
            {
                return text;
            }

            // A backward scan without a break cuts mid-word at the (possibly adjusted) start
            // position. A one-character text that is itself a break character does not count as
            // forced.
            if (index == 0)
            {
                forcedBreak = true;

                if (text.Length == 1 && IsBreakChar(text[0]))
                {
                    forcedBreak = false;
                }

                return text.Substring(0, position + 1);
            }
            else
            {
                // E.g. a break point found at index 5 returns the first 6 characters, break
                // character included.
                return text.Substring(0, index + 1);
            }
        }

        /// <summary>
        /// True when every character is a closing character; an empty string also gives true.
        /// </summary>
        public static bool IsClosing(string text)
        {
            foreach (var ch in text)
            {
                if (!IsClosing(ch))
                    return false;
            }

            return true;
        }

        public static bool IsClosing(char ch)
        {
            return _closingChars.Contains(ch);
        }

        public static bool IsAccentChar(char ch)
        {
            return _accentChars.Contains(ch);
        }

        public static bool IsQuoteChar(char ch)
        {
            return _quoteChars.Contains(ch);
        }

        /// <summary>
        /// A character breaks if it is in the break list or a CJK range, but membership in the
        /// no-break or hanging set always overrides that.
        /// </summary>
        public static bool IsBreakChar(char ch)
        {
            if (_breakChars.Contains(ch) || IsInCjkRange(ch))
            {
                if (!_noBreakChars.Contains(ch))
                {
                    return !_hangingChars.Contains(ch);
                }
            }

            return false;
        }

        public static bool IsCjkChar(char ch)
        {
            return IsInCjkRange(ch);
        }

        /// <summary>
        /// Tests each [low, high] pair in turn; e.g. 0x4E00 matches the first pair, 0x4E00 to
        /// 0x62FF.
        /// </summary>
        public static bool IsInCjkRange(char ch)
        {
            for (int i = 0; i < CjkRanges.Length; i += 2)
            {
                uint code = ch;
                if (code >= CjkRanges[i] && code <= CjkRanges[i + 1])
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsWordSeparator(char ch)
        {
            return _wordSeparatorChars.Contains(ch);
        }

        public static bool IsWordBoundary(char ch)
        {
            return _wordBoundaryChars.Contains(ch);
        }

        public static bool IsTrailingChar(char ch)
        {
            return _trailingChars.Contains(ch);
        }

        /// <summary>
        /// True for letters without case (modifier and other letters), digit and letter numbers,
        /// every punctuation category and currency symbols. Cased letters, spaces, math, modifier
        /// and other symbols and control characters give false and are kept by `StripChars`.
        /// </summary>
        public static bool IsStrippedChar(char ch)
        {
            switch (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch))
            {
                case System.Globalization.UnicodeCategory.ModifierLetter:
                case System.Globalization.UnicodeCategory.OtherLetter:
                case System.Globalization.UnicodeCategory.DecimalDigitNumber:
                case System.Globalization.UnicodeCategory.LetterNumber:
                case System.Globalization.UnicodeCategory.DashPunctuation:
                case System.Globalization.UnicodeCategory.ClosePunctuation:
                case System.Globalization.UnicodeCategory.FinalQuotePunctuation:
                case System.Globalization.UnicodeCategory.InitialQuotePunctuation:
                case System.Globalization.UnicodeCategory.OtherPunctuation:
                case System.Globalization.UnicodeCategory.OpenPunctuation:
                case System.Globalization.UnicodeCategory.CurrencySymbol:
                    return true;
            }

            return false;
        }

        public static bool IsLowercaseOrTitlecase(char ch)
        {
            switch (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch))
            {
                case System.Globalization.UnicodeCategory.LowercaseLetter:
                case System.Globalization.UnicodeCategory.TitlecaseLetter:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each run that starts on a non-boundary character counts as one word. The run ends at the
        /// first boundary character that is not also a word separator, so separators join the
        /// pieces on either side into one word.
        /// </summary>
        public static int CountWords(string text)
        {
            int n = 0;
            for (int i = 0; i < text.Length; i++)
            {
                var ch = text[i];

                // Skip boundary characters
                if (IsWordBoundary(ch))
                    continue;

                // Find end of word
                int j;
                for (j = i; j < text.Length; j++)
                {
                    var ch2 = text[j];
                    if (IsWordBoundary(ch2) && !IsWordSeparator(ch2))
                        break;
                }

                // Count it as a word.
                n++;

                // Next word
                i = j - 1;
            }

            return n;
        }

        /// <summary>
        /// Gives false for an empty string.
        /// </summary>
        public static bool ContainsWordBoundary(string text)
        {
            foreach (var ch in text)
            {
                if (IsWordBoundary(ch))
                    return true;
            }

            return false;
        }
    }
}
