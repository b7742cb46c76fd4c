/*
 * Classifies single characters and picks line-break points in plain strings, and also counts
 * words. The static constructor fills every lookup HashSet once from the string and array
 * constants, including two union sets so a caller answers "breaking or punctuation" or "whitespace
 * or punctuation" with a single lookup. BreakText scans from a requested index backward or forward
 * and asks AllowBreak at each step. AllowBreak builds on IsBreaking, which uses the breaking set,
 * the CJK ranges and the keep-with sets. The directionality helpers map characters through
 * UnicodeClasses.Directionality.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon
{
    public static class WordBreaker
    {
        /// <summary>
        /// Characters after which a line may break. The static constructor also copies each one
        /// into breakingAndPunctuationCharacters.
        /// </summary>
        static HashSet<char> breakingCharacters = new HashSet<char>();
        static char[] breakingCharactersArray = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };

        static HashSet<char> punctuationCharacters = new HashSet<char>();
        /// <summary>
        /// The no-break space is also in the whitespace set, so it counts as both kinds and
        /// IsWordCharacter rejects it.
        /// </summary>
        static readonly string punctuationCharactersString = "“‘”«»`~!@#$%^&*()-_=+[]{}\\|;:'\",<.>/?–—\u00A0"; // added 00A0 (nbsp) for date pickers

        static HashSet<char> wordjoiningCharacters = new HashSet<char>();
        /// <summary>
        /// CountWords checks this set only for characters that already count as breaking or
        /// punctuation, so a word such as "don't" keeps running across its apostrophe.
        /// </summary>
        static readonly string wordjoiningCharactersString = "'’";

        static HashSet<char> whitespaceCharacters = new HashSet<char>();
        static readonly string whitespaceCharactersString = " \t\u00A0";

        static HashSet<char> openingCharacters = new HashSet<char>();
        static readonly string openingCharactersString = "([{";

        /// <summary>
        /// Unions built by the static constructor: breaking plus punctuation, and whitespace plus
        /// punctuation.
        /// </summary>
        static HashSet<char> breakingAndPunctuationCharacters = new HashSet<char>();
        static HashSet<char> whitespaceAndPunctuationCharacters = new HashSet<char>();

        static HashSet<char> endOfSentenceCharacters = new HashSet<char>();
        static readonly string endOfSentenceCharactersString = ".?!‼⁇⁈⁉";

        static HashSet<char> keepWithNextCharacters = new HashSet<char>();
        /// <summary>
        /// IsBreaking returns false for any character in this set, even one that is also in the
        /// breaking set or a CJK range.
        /// </summary>
        static readonly string keepWithNextCharactersString = "$(£¥·'\"〈《「『【〔〖〝﹙﹛＄（．［｛￡￥([{£¥'\"‵〈《「『〔〝︴﹙﹛（｛︵︷︹︻︽︿﹁﹃﹏([｛〔〈《「『【〘〖〝'\"｟«";

        static HashSet<char> keepWithPriorCharacters = new HashSet<char>();
        /// <summary>
        /// AllowBreak refuses to break after a non-whitespace breaking character when the next
        /// character is in this set. The set also holds a space, so in "well- known" no break is
        /// allowed right after the hyphen.
        /// </summary>
        static readonly string keepWithPriorCharactersString = "!%),.:;?]}¢°·'\"†‡›℃∶、。〃〆〕〗〞﹚﹜！＂％＇），．：；？！］｝～!),.:;?]}¢·–— '\"• 、。〆〞〕〉》」︰︱︲︳﹐﹑﹒\uFE53﹔﹕﹖﹘﹚﹜！），．：；？︶︸︺︼︾﹀﹂﹗］｜｝､)]｝〕〉》」』】〙〗〟'\"｠»ヽヾーァィゥェォッャュョヮヵヶぁぃぅぇぉっゃゅょゎゕゖㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇺㇻㇼㇽㇾㇿ々〻‐゠–〜? ! ‼ ⁇ ⁈ ⁉・、:;,。.";

        static HashSet<char> keepWithAdjacentCharacters = new HashSet<char>();
        static readonly string keepWithAdjacentCharactersString = "";
        static readonly string keepWithAdjacentJapaneseCharactersString = "—…";
        /// <summary>
        /// Inclusive start and end pairs that IsCJK reads two entries at a time, so the array must
        /// keep an even length.
        /// </summary>
        static readonly uint[] unicodeCJKRanges = new uint[] {
            // CJK
            0x4E00, 0x62FF, // CJK Unified Ideographs U+4E00 - 9FFF https://www.compart.com/en/unicode/block/U+4E00
            0x6300, 0x77FF,
            0x7800, 0x8CFF,
            0x8D00, 0x9FFF,
            0x3400, 0x4DBF, // CJK Unified Ideographs Extension A U+3400 - 4DBF https://www.compart.com/en/unicode/block/U+3400

            0x20000, 0x215FF, // CJK Unified Ideographs Extension B U+20000 - 2A6DF https://www.compart.com/en/unicode/block/U+20000
            0x21600, 0x230FF,
            0x23100, 0x245FF,
            0x24600, 0x260FF,
            0x26100, 0x275FF,
            0x27600, 0x290FF,
            0x29100, 0x2A6DF,
            0x2A700, 0x2B73F, // CJK Unified Ideographs Extension C U+2A700 - 2B73F https://www.compart.com/en/unicode/block/U+2A700
            0x2B740, 0x2B81F, // CJK Unified Ideographs Extension D U+2B740 - 2B81F https://www.compart.com/en/unicode/block/U+2B740
            0x2B820, 0x2CEAF, // CJK Unified Ideographs Extension E U+2B820 - 2CEAF https://www.compart.com/en/unicode/block/U+2B820
            0x2CEB0, 0x2EBEF, // CJK Unified Ideographs Extension F U+2CEB0 - 2EBEF https://www.compart.com/en/unicode/block/U+2CEB0
            
            0xF900, 0xFAFF,   // CJK Compatibility Ideographs U+F900 - FAFF https://www.compart.com/en/unicode/block/U+F900
        };

        /// <summary>
        /// Runs once before first use, so every set is filled before any lookup.
        /// </summary>
        static WordBreaker()
        {
            foreach (var c in breakingCharactersArray)
            {
                breakingCharacters.Add(c);
                breakingAndPunctuationCharacters.Add(c);
            }
            foreach (var c in punctuationCharactersString)
            {
                punctuationCharacters.Add(c);
                breakingAndPunctuationCharacters.Add(c);
                whitespaceAndPunctuationCharacters.Add(c);
            }
            foreach (var c in wordjoiningCharactersString)
            {
                wordjoiningCharacters.Add(c);
            }
            foreach (var c in whitespaceCharactersString)
            {
                whitespaceCharacters.Add(c);
                whitespaceAndPunctuationCharacters.Add(c);
            }
            foreach (var c in openingCharactersString)
            {
                openingCharacters.Add(c);
            }
            foreach (var c in keepWithNextCharactersString)
            {
                keepWithNextCharacters.Add(c);
            }
            foreach (var c in keepWithPriorCharactersString)
            {
                keepWithPriorCharacters.Add(c);
            }
            foreach (var c in keepWithAdjacentCharactersString)
            {
                keepWithAdjacentCharacters.Add(c);
            }
            foreach (var c in endOfSentenceCharactersString)
            {
                endOfSentenceCharacters.Add(c);
            }
        }

        /// <summary>
        /// Keeps only characters whose class IsUndirected rejects, such as strong left-to-right,
        /// right-to-left and explicit embedding or isolate controls. For example, "ab 12" becomes
        /// "ab", because the space is WS and the digits are EN.
        /// </summary>
        public static string RemoveUndirectedCharacters(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (!IsUndirected(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Position is clamped to the text length, and '\0' marks a missing neighbour. For "ab" at
        /// position 5, it clamps to 2, giving left 'b' and right '\0'.
        /// </summary>
        public static void GetLeftRightCharacters(string text, int position, out char left, out char right)
        {
            position = Math.Min(position, text.Length);
            if (position == 0)
            {
                left = '\0';
            }
            else
            {
                left = text[position - 1];
            }
            if (position >= text.Length)
            {
                right = '\0';
            }
            else
            {
                right = text[position];
            }
        }

        public static bool IsEndOfSentenceCharacter(char c)
        {
            // Explicit check so the '\0' sentinel from GetLeftRightCharacters is never treated as
            // a sentence end.
            if (c == '\0')
            {
                return false;
            }
            return endOfSentenceCharacters.Contains(c);
        }

        /// <summary>
        /// A word character is anything that is not '\0' and not breaking, punctuation or
        /// whitespace, so digits and CJK ideographs count.
        /// </summary>
        public static bool IsWordCharacter(char c)
        {
            if (c == '\0')
            {
                return false;
            }
            if (breakingCharacters.Contains(c))
            {
                return false;
            }

            if (punctuationCharacters.Contains(c))
            {
                return false;
            }

            if (whitespaceCharacters.Contains(c))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only a character that passes IsBreaking allows a break after it. Whitespace always
        /// allows one, while other breaking characters allow one only if nextChar does not have to
        /// stay with what precedes it.
        /// </summary>
        public static bool AllowBreak(char currentCharacter, char nextChar)
        {
            if (WordBreaker.IsBreaking(currentCharacter))
            {
                if (!WordBreaker.IsWhitespace(currentCharacter))
                {
                    if (WordBreaker.keepWithPriorCharacters.Contains(nextChar) ||
                        WordBreaker.keepWithAdjacentCharacters.Contains(nextChar))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the prefix of text that ends, inclusively, at the chosen break character.
        /// breakPosition is first clamped to the range 1 to Length - 1.
        /// </summary>
        public static string BreakText(string text, int breakPosition, bool lookBackward, out bool isMidWordBreak)
        {
            isMidWordBreak = false;

            if (breakPosition < 1)
            {
                breakPosition = 1;
            }
            if (breakPosition >= text.Length)
            {
                breakPosition = text.Length - 1;
            }

            // When looking backward from a non-whitespace breaking character, such as a hyphen or
            // a CJK ideograph, the scan starts one character earlier, so that character is not
            // chosen as the break at the requested index.
            if (lookBackward && breakPosition > 1 &&
                !IsWhitespace(text[breakPosition]) && IsBreaking(text[breakPosition]))
            {
                breakPosition--;
            }

            var i = breakPosition;
            // Moves one character per step and stops at index 0 when going backward or at the text
            // length when going forward.
            for (; i < text.Length && i > 0; )
            {
                var nextChar = '\0';
                if (i + 1 < text.Length)
                {
                    nextChar = text[i + 1];
                }
                // The Trim test skips break points whose prefix is blank, so leading whitespace
                // alone never becomes the returned piece.
                if (AllowBreak(text[i], nextChar) && text.Substring(0, i).Trim().Length > 0)
                {
                    break;
                }

                if (lookBackward)
                {
                    i--;
                }
                else
                {
                    i++;
                }
            }

            // A forward scan that finds no break point returns the whole text.
            if (i == text.Length)
            {
                return text;
            }

            // A backward scan that reaches index 0 cuts mid-word. For "abcdef" with breakPosition
            // 3, it returns "abcd" and sets the flag. A single breaking character clears the flag.
            if (i == 0)
            {
                isMidWordBreak = true;
                if (text.Length == 1)
                {
                    if (IsBreaking(text[0]))
                    {
                        isMidWordBreak = false;
                    }
                }
                return text.Substring(0, breakPosition + 1);
            }

            // For "ab cd" with breakPosition 3 looking backward, i moves from 'c' to the space at
            // index 2, where "ab" is non-blank, so the result is "ab " with its trailing space.
            return text.Substring(0, i + 1);
        }

        /// <summary>
        /// Returns true when text has no characters at all.
        /// </summary>
        public static bool IsWhitespace(string text)
        {
            foreach (var c in text)
            {
                if (!IsWhitespace(c))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsWhitespace(char startChar)
        {
            return whitespaceCharacters.Contains(startChar);
        }

        public static bool IsOpening(char startChar)
        {
            return openingCharacters.Contains(startChar);
        }

        public static bool IsPunctuation(char startChar)
        {
            return punctuationCharacters.Contains(startChar);
        }

        /// <summary>
        /// A character is breaking if it is in the breaking set or a CJK range, and in neither
        /// keep-with set. This is how each CJK ideograph allows a break after it.
        /// </summary>
        public static bool IsBreaking(char startChar)
        {
            if (breakingCharacters.Contains(startChar) || IsCJK(startChar))
            {
                if (!keepWithNextCharacters.Contains(startChar))
                {
                    if (!keepWithAdjacentCharacters.Contains(startChar))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each CJK ideograph counts as a word on its own.
        /// </summary>
        public static bool IsSingleCharacterWord(char startChar)
        {
            return IsCJK(startChar);
        }

        /// <summary>
        /// Widens the UTF-16 code unit to uint and compares it linearly against each inclusive
        /// pair.
        /// </summary>
        public static bool IsCJK(char startChar)
        {
            for (int i = 0; i < unicodeCJKRanges.Length; i += 2)
            {
                uint index = startChar;
                if (index >= unicodeCJKRanges[i] && index <= unicodeCJKRanges[i + 1])
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsJoining(char startChar)
        {
            return wordjoiningCharacters.Contains(startChar);
        }

        public static bool IsBreakingOrPunctuation(char startChar)
        {
            return breakingAndPunctuationCharacters.Contains(startChar);
        }

        public static bool IsWhitespaceOrPunctuation(char startChar)
        {
            return whitespaceAndPunctuationCharacters.Contains(startChar);
        }

        /// <summary>
        /// Weak and neutral bidi classes count as undirected. Strong L, R and AL, the embedding,
        /// override and isolate controls, and Unknown do not.
        /// </summary>
        public static bool IsUndirected(char startChar)
        {
            var directionality = UnicodeClasses.Directionality(startChar);
            switch (directionality)
            {
                case Directionality.EN:
                case Directionality.ES:
                case Directionality.ET:
                case Directionality.AN:
                case Directionality.CS:
                case Directionality.NSM:
                case Directionality.BN:
                case Directionality.B:
                case Directionality.S:
                case Directionality.WS:
                case Directionality.ON:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only R and AL are right-to-left, so Arabic digits (AN) return false.
        /// </summary>
        public static bool IsRTL(char startChar)
        {
            var directionality = UnicodeClasses.Directionality(startChar);
            switch (directionality)
            {
                case Directionality.R:
                case Directionality.AL:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts runs of non-breaking, non-punctuation characters. A run ends at the next breaking
        /// or punctuation character unless that character is word-joining. "don't stop." gives 2.
        /// </summary>
        public static int CountWords(string text)
        {
            int wordCount = 0;

            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (IsBreakingOrPunctuation(c))
                {
                    continue;
                }

                int j = i;
                for (; j < text.Length; j++)
                {
                    var nextChar = text[j];
                    if (IsBreakingOrPunctuation(nextChar))
                    {
                        if (IsJoining(nextChar))
                        {
                            continue;
                        }
                        break;
                    }
                }
                wordCount++;

                // Setting i to j - 1 makes the loop's increment land on the terminator, which the
                // next pass skips.
                i = j - 1;
            }

            return wordCount;
        }

        /// <summary>
        /// Returns false for an empty string, and true as soon as any character is breaking or
        /// punctuation.
        /// </summary>
        public static bool ContainsBreakingOrPunctuation(string convertedInnerHtml)
        {
            foreach (var c in convertedInnerHtml)
            {
                if (WordBreaker.IsBreakingOrPunctuation(c))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
