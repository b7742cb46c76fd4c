/*
 * Sorts characters into groups used for counting words, choosing line-break points and filtering
 * text drawn with Skia. The static constructor fills several HashSet<char> tables once. It draws
 * on a fixed list and on strings that Decode builds while the type initializes. Most public
 * predicates are lookups in those tables; the CJK check uses a numeric range table, and the wide
 * and emoji checks use RichTextKit's CharacterClassifier. TakeUntilBreak builds on CanBreakBetween
 * and IsBreakCharacter to find where a string can be cut, and CountWords and the Remove helpers
 * scan strings one char at a time with the same predicates.
 */
using SkiaSharp;
using SkiaSharp.HarfBuzz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon.Text
{
    // Статический класс для работы со строками в Skia
    public static class SkiaTextHelper
    {
        /// <summary>
        /// Filled only from breakCharacterList, whose characters also go into wordSeparators.
        /// </summary>
        private static HashSet<char> breakCharacters = new HashSet<char>();
        private static char[] breakCharacterList = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };
        private static HashSet<char> whitespaceCharacters = new HashSet<char>();
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// every decoded string already exists when the constructor reads it; the no-break space
        /// U+00A0 is appended after decoding.
        /// </summary>
        private static readonly string whitespaceText = Decode("\u20F4\u20F7⃫V¾lm;a\u000B\u000B\u0013cbazpM8S^'ÞñìÄã\u009D\u0097\u0093\u0099îõþéñÚ\u20FF⃧", "¹HÈ\u001ExúC+Q") + "\u00A0";
        private static HashSet<char> wordJoinCharacters = new HashSet<char>();
        private static readonly string wordJoinText = Decode("\u0018\u205F", "$]áÛ\u000FmýPw5.½\u0091«");
        private static HashSet<char> lineBreakCharacters = new HashSet<char>();
        private static readonly string lineBreakText = Decode("âÀp", "");
        private static HashSet<char> specialCharacters = new HashSet<char>();
        private static readonly string specialText = Decode("\"Jc", "\u000Fa{\u001E");
        /// <summary>
        /// Union of breakCharacterList and the whitespace characters, built in the static
        /// constructor.
        /// </summary>
        private static HashSet<char> wordSeparators = new HashSet<char>();
        /// <summary>
        /// Union of the whitespace and line-break characters, so IsBlank is true for either kind.
        /// </summary>
        private static HashSet<char> blankCharacters = new HashSet<char>();
        private static HashSet<char> leadingCharacters = new HashSet<char>();
        private static readonly string leadingText = Decode("éñô⃠₤₢₸", "8äEe\rè\u0015=Î±");
        private static HashSet<char> noBreakAfterCharacters = new HashSet<char>();
        private static readonly string noBreakAfterText = Decode("ÂÅW^´-3【〕〪〣〤〯ごご\uFE09\uFE0Cｚｭ｢ｈＡ｠ｭ", "†") + Decode("¤Èá\u0002\r\u0088\u0094₈ヌチマプヴヺﻚﺬﺧ，ｐ︧︮︙\uFE1C︓\uFE0Aﹽ\uFE00\uFE05", "&T\u0005\r:") + Decode("\u0005o｠ざぁずせぐふぴづで¦ª\uFFD0=", "m°\u009Ep\\\u0085");
        private static HashSet<char> noBreakBeforeCharacters = new HashSet<char>();
        private static readonly string noBreakBeforeText = Decode("DIZV¯²´©ÀÙ\t\u0002\u000Eçå⃮\u20F4⃦⇠⋜ヰヺ〃、〛。。ﹹﹶＰＺＺａｄｘｕｸｲｯｶｃ\uFFD8ￒ", "áøþ\u008B#\u0094yB") + Decode("EB^Wº¼±Èá\u0001\u001D₢€\u009Fáï\u20F6ûャルヶラル』〆〙︫︓\uFE1B\uFE03\uFE67\uFE6F︗\uFE1F\uFE07\uFE0F︷︰︵︪ｼﾍﾇﾜﾃﾻﾸﺘﺍﺆ\uFEFFﻴﺑﺚﺈￛﾱﾩﾟ", "k\u000BÆ'©÷þò\u001CTg\u000Bå") + Decode("\u0011b；じそぐはてちのど゚«±\uFFFA\u001A", "âömðÜ\u008Ao\u0013¯") + Decode("ぷはつ〾々〈〓〒、〪〵〰〰【〚ゲスぇぎすぴゝ゠カソクプㆸㆾㆤㆮ㆐㆞ㆄㆎㅸㅾㅴㅮㅠㅞㅔㅎソや", "ÅNP&^¬5'\t»") + Decode("ₑ〨ₜり", "mZ\u0091(]") + Decode("Ç &.\u2029<\u2064\n⁹\u0018⁶", "þJ¶ø\u001Do\u0084") + Decode("〓ヮÌÆ)", "") + Decode("〹l", "â\u001B7\u0006ìãh\u001509\u0086ÕR}");
        private static HashSet<char> noBreakCharacters = new HashSet<char>();
        private static readonly string noBreakText = Decode("\u2072ねけす", "G\u009E·¹·JÃ\r¼æ");
        private static readonly string reservedText = Decode("⁈⁅", "");
        /// <summary>
        /// Seventeen inclusive [start, end] pairs read two at a time by IsCjkIdeograph; for example
        /// 19968 falls in the first pair, 19968..25343.
        /// </summary>
        private static readonly uint[] cjkRanges = new uint[34]
        {
            19968, 25343, 25344, 30719, 30720, 36095, 36096, 40959, 13312, 19903,
            131072, 136703, 136704, 143615, 143616, 148991, 148992, 155903, 155904, 161279,
            161280, 168191, 168192, 173791, 173824, 177983, 177984, 178207, 178208, 183983,
            183984, 191471, 63744, 64255
        };

        // инициализация
        static SkiaTextHelper()
        {
            // Each loop copies one source into one or more sets; HashSet.Add ignores repeats, so
            // overlap between sources does no harm.
            char[] chars = breakCharacterList;
            foreach (char item in chars)
            {
                breakCharacters.Add(item);
                wordSeparators.Add(item);
            }

            string str = whitespaceText;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                whitespaceCharacters.Add(c);
                wordSeparators.Add(c);
                blankCharacters.Add(c);
            }

            string str2 = wordJoinText;
            for (int i = 0; i < str2.Length; i++)
            {
                char item = str2[i];
                wordJoinCharacters.Add(item);
            }

            string str3 = lineBreakText;
            for (int i = 0; i < str3.Length; i++)
            {
                char c = str3[i];
                lineBreakCharacters.Add(c);
                blankCharacters.Add(c);
            }

            string str4 = specialText;
            for (int i = 0; i < str4.Length; i++)
            {
                char item = str4[i];
                specialCharacters.Add(item);
            }

            string str5 = noBreakAfterText;
            for (int i = 0; i < str5.Length; i++)
            {
                char item = str5[i];
                noBreakAfterCharacters.Add(item);
            }

            string str6 = noBreakBeforeText;
            for (int i = 0; i < str6.Length; i++)
            {
                char item = str6[i];
                noBreakBeforeCharacters.Add(item);
            }

            string str7 = noBreakText;
            for (int i = 0; i < str7.Length; i++)
            {
                char item = str7[i];
                noBreakCharacters.Add(item);
            }

            string str8 = leadingText;
            for (int i = 0; i < str8.Length; i++)
            {
                char item = str8[i];
                leadingCharacters.Add(item);
            }
        }
        /// <summary>
        /// Keeps every char for which IsWideCharacter is false. Each UTF-16 code unit is tested on
        /// its own, so the halves of a surrogate pair are judged separately.
        /// </summary>
        public static string RemoveWideCharacters(string source)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = source;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!IsWideCharacter(c))
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Each output char is the input char XORed with (s + 7*i) % 255, where s is the char-sized
        /// sum of the key's first four chars; the mask never exceeds 254, so only the low byte of
        /// each char changes.
        /// </summary>
        private static string Decode(string data, string key)
        {
            char c = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] array = data.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)((uint)array[i] ^ (uint)(c + i * 7) % 255u);
            }
            return new string(array);
        }
        /// <summary>
        /// The index is clamped to the length but not below zero, and '\0' marks a missing
        /// neighbour. For "ab" with index 2 or 5, previous is 'b' and next is '\0'.
        /// </summary>
        public static void GetSurroundingCharacters(string text, int index, out char previous, out char next)
        {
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
        public static bool IsLeadingCharacter(char c)
        {
            // '\0' is the missing-neighbour marker from GetSurroundingCharacters, so it must never
            // count as a leading character.
            if (c == '\0')
            {
                return false;
            }
            return leadingCharacters.Contains(c);
        }
        public static bool IsWordCharacter(char c)
        {
            if (c == '\0')
            {
                return false;
            }
            return !breakCharacters.Contains(c) && !whitespaceCharacters.Contains(c) && !lineBreakCharacters.Contains(c) && (c < '\uf000' || c > '\uf8ff');
        }
        /// <summary>
        /// A break is allowed only after a break character. After a line break it is always
        /// allowed; after any other break character it is refused when next is in the
        /// no-break-before or no-break set. For example ('a', ' ') is false because 'a' is not a
        /// break character.
        /// </summary>
        public static bool CanBreakBetween(char current, char next)
        {
            if (IsBreakCharacter(current))
            {
                if (!IsLineBreak(current))
                {
                    if (noBreakBeforeCharacters.Contains(next) || noBreakCharacters.Contains(next))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the prefix that ends with the first allowed break point found from index, moving
        /// backward or forward, whose text before it is not blank after Trim. Trim uses .NET's own
        /// whitespace test, not whitespaceCharacters.
        /// </summary>
        public static string TakeUntilBreak(string text, int index, bool searchBackward, out bool noBreakFound)
        {
            noBreakFound = false;
            // The index is clamped to 1..Length-1 because the loop below stops at 0 and never
            // examines position 0.
            if (index < 1)
            {
                index = 1;
            }
            if (index >= text.Length)
            {
                index = text.Length - 1;
            }
            // When searching backward from a non-line-break break character, the search starts one
            // char earlier so it does not cut right at that separator.
            if (searchBackward && index > 1 && !IsLineBreak(text[index]) && IsBreakCharacter(text[index]))
            {
                index--;
            }
            int i;
            // Worked case: "ab cd", index 4, backward. 'd' and 'c' are not break characters; at i
            // = 2 the space is one, and if 'c' is in neither no-break set the prefix "ab" is
            // non-blank, so the result is "ab ".
            for (i = index; i < text.Length && i > 0; i = searchBackward ? i - 1 : i + 1)
            {
                char next = '\0';
                if (i + 1 < text.Length)
                {
                    next = text[i + 1];
                }
                if (CanBreakBetween(text[i], next) && text.Substring(0, i).Trim().Length > 0)
                {
                    break;
                }
            }
            // A forward search that runs past the end found no break, so the whole text fits.
            if (i == text.Length)
            {
                return text;
            }
            // A backward search that reached 0 found no break point. It returns the first index+1
            // chars and sets noBreakFound, except for a one-char text that is itself a break
            // character.
            if (i == 0)
            {
                noBreakFound = true;
                if (text.Length == 1 && IsBreakCharacter(text[0]))
                {
                    noBreakFound = false;
                }
                return text.Substring(0, 1 + index);
            }
            return text.Substring(0, i + 1);
        }
        /// <summary>
        /// True only if every char is a line break, so an empty string returns true.
        /// </summary>
        public static bool IsLineBreak(string value)
        {
            string text = value;
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsLineBreak(text[i]))
                {
                    return false;
                }
            }
            return true;
        }
        public static bool IsLineBreak(char c)
        {
            return lineBreakCharacters.Contains(c);
        }
        public static bool IsSpecialCharacter(char c)
        {
            return specialCharacters.Contains(c);
        }
        public static bool IsWhitespace(char c)
        {
            return whitespaceCharacters.Contains(c);
        }
        /// <summary>
        /// A character is a break point if it is in breakCharacterList or is a CJK ideograph,
        /// unless it is listed in the no-break-after or no-break set; together with CanBreakBetween
        /// this allows a break after most ideographs.
        /// </summary>
        public static bool IsBreakCharacter(char c)
        {
            if (breakCharacters.Contains(c) || IsCjkIdeograph(c))
            {
                if (!noBreakAfterCharacters.Contains(c))
                {
                    return !noBreakCharacters.Contains(c);
                }
                return false;
            }
            return false;
        }
        public static bool IsCjk(char c)
        {
            return IsCjkIdeograph(c);
        }
        public static bool IsCjkIdeograph(char c)
        {
            // Linear scan over the pairs with inclusive bounds, so a value equal to a pair's start
            // or end matches.
            for (int i = 0; i < cjkRanges.Length; i += 2)
            {
                uint num = c;
                if (num >= cjkRanges[i] && num <= cjkRanges[i + 1])
                {
                    return true;
                }
            }
            return false;
        }
        public static bool IsWordJoiner(char c)
        {
            return wordJoinCharacters.Contains(c);
        }
        public static bool IsWordSeparator(char c)
        {
            return wordSeparators.Contains(c);
        }
        public static bool IsBlank(char c)
        {
            return blankCharacters.Contains(c);
        }
        public static bool IsWideCharacter(char c)
        {
            // The listed classes cover Han, kana, Bopomofo, Hangul, Yi and full-width forms; every
            // other class, including Other, counts as narrow.
            switch (CharacterClassifier.GetCharacterClass(c))
            {
                case CharacterClass.Han:
                case CharacterClass.Hiragana:
                case CharacterClass.Katakana:
                case CharacterClass.Bopomofo:
                case CharacterClass.HangulLeading:
                case CharacterClass.HangulVowel:
                case CharacterClass.HangulTrailing:
                case CharacterClass.HangulSyllableLV:
                case CharacterClass.HangulSyllableLVT:
                case CharacterClass.Yi:
                case CharacterClass.FullWidth:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsEmoji(char c)
        {
            // Both emoji and emoji modifiers match, so a modifier on its own is still reported as
            // emoji.
            switch (CharacterClassifier.GetCharacterClass(c))
            {
                case CharacterClass.Emoji:
                case CharacterClass.EmojiModifier:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Counts runs of chars that begin with a non-separator. A run ends at the first separator
        /// that is not also a word joiner, so a char in both sets keeps the word going.
        /// </summary>
        public static int CountWords(string text)
        {
            int num = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (IsWordSeparator(text[i]))
                {
                    continue;
                }
                int j;
                for (j = i; j < text.Length; j++)
                {
                    char c = text[j];
                    if (IsWordSeparator(c) && !IsWordJoiner(c))
                    {
                        break;
                    }
                }
                num++;
                // Setting i to j-1 lets the loop's i++ land on the separator that ended the word.
                // For "ab  cd" the runs start at 0 and 4, giving 2.
                i = j - 1;
            }
            return num;
        }
        public static bool ContainsWordSeparator(string value)
        {
            // Returns true as soon as any char is a word separator; an empty string gives false.
            string text = value;
            for (int i = 0; i < text.Length; i++)
            {
                if (IsWordSeparator(text[i]))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only chars in whitespaceCharacters are dropped; chars found only in lineBreakCharacters
        /// are kept.
        /// </summary>
        public static string RemoveWhitespace(string value)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string text = value;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!IsWhitespace(c))
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// Lets callers set a view's background colour and ask whether the view is ready.
    /// </summary>
    public interface ISkiaTestView
    {
        void SetBackgroundColor(SKColor color);
        bool IsReady();
    }
    /// <summary>
    /// GetTypefaceForCharacter takes a family, a bold flag and a char, so an implementation can
    /// pick a face that covers that char.
    /// </summary>
    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string familyName);
        SKTypeface GetTypefaceForCharacter(string familyName, bool isBold, char character);
    }
}
namespace Topten.RichTextKit
{
    /// <summary>
    /// Byte-backed. Default is the same value as Other (0) and Last the same as Symbol (22), while
    /// Unknown is 255, outside the range 0..22.
    /// </summary>
    internal enum CharacterClass : byte
    {
        Other = 0,
        Emoji = 1,
        EmojiModifier = 2,
        Han = 3,
        Hiragana = 4,
        Katakana = 5,
        Bopomofo = 6,
        HangulLeading = 7,
        HangulVowel = 8,
        HangulTrailing = 9,
        HangulSyllableLV = 10,
        HangulSyllableLVT = 11,
        Yi = 12,
        FullWidth = 13,
        Latin = 14,
        Greek = 15,
        Cyrillic = 16,
        Arabic = 17,
        Hebrew = 18,
        Thai = 19,
        Devanagari = 20,
        Digit = 21,
        Symbol = 22,
        Default = 0,
        Last = 22,
        Unknown = 255,
    }
}
