/*
 * Classifies characters for line breaking and word counting, and uses those classes to find where
 * a string may be cut. Static field initializers pass each character-list string through Decode.
 * The static constructor then copies those strings and a fixed punctuation array into shared
 * HashSets and fills CjkRanges. Each public predicate is a lookup in those sets or ranges, except
 * the bidi helpers, which ask Topten.RichTextKit.UnicodeClasses for a character's BidiClass.
 * CanBreakAfter combines IsBreakChar with the no-line-start and no-break sets, and
 * GetTextBeforeBreak walks a string with it to choose a cut point.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelreLio.SkiaCommon
{
    public static class TextBreakHelper
    {
        /// <summary>
        /// The sets are filled once here. C# runs all static field initializers, including every
        /// Decode call, before this body, so each decoded string is already set when it is read.
        /// </summary>
        static TextBreakHelper()
        {
            // Every fixed break character is also added as a separator, so IsSeparator,
            // ContainsSeparator and CountWords treat these punctuation marks like spaces.
            foreach (char ch in BreakCharArray)
            {
                BreakChars.Add(ch);
                SeparatorChars.Add(ch);
            }
            // Each space character goes into three sets: SpaceChars, SeparatorChars and
            // SpaceOrHyphenChars.
            string text = SpaceCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item = text[i];
                SpaceChars.Add(item);
                SeparatorChars.Add(item);
                SpaceOrHyphenChars.Add(item);
            }
            text = WordJoinerCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item2 = text[i];
                WordJoinerChars.Add(item2);
            }
            // Hyphens are added to SpaceOrHyphenChars, but this loop does not add them to
            // SeparatorChars.
            text = HyphenCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item3 = text[i];
                HyphenChars.Add(item3);
                SpaceOrHyphenChars.Add(item3);
            }
            text = SymbolCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item4 = text[i];
                SymbolChars.Add(item4);
            }
            text = NoLineEndCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item5 = text[i];
                NoLineEndChars.Add(item5);
            }
            text = NoLineStartCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item6 = text[i];
                NoLineStartChars.Add(item6);
            }
            text = NoBreakCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item7 = text[i];
                NoBreakChars.Add(item7);
            }
            text = LeadingSymbolCharString;
            for (int i = 0; i < text.Length; i++)
            {
                char item8 = text[i];
                LeadingSymbolChars.Add(item8);
            }
            // Each pair of entries is an inclusive lower and upper code-point bound read by
            // IsInCjkRange. A match in any pair is enough, so the order of the pairs does not
            // change the result.
            CjkRanges = new uint[] { 19968u, 25343u, 25344u, 30719u, 30720u, 36095u, 36096u, 40959u, 13312u, 19903u, 131072u, 136703u, 136704u, 143615u, 143616u, 148991u, 148992u, 155903u, 155904u, 161279u, 161280u, 168191u, 168192u, 173791u, 173824u, 177983u, 177984u, 178207u, 178208u, 183983u, 183984u, 191471u, 63744u, 64255u };
        }

        /// <summary>
        /// Builds one reference char from the sum of the first four key chars. Each value char is
        /// then XORed with a mask that grows by 7 per position. Because % binds tighter than ^, the
        /// modulo 255 applies to the mask, not to the XOR result. For a reference of 300, the masks
        /// run 45, 52, 59 and so on.
        /// </summary>
        private static string Decode(string value, string key)
        {
            char reference = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] array = value.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)(array[i] ^ (reference + i * 7) % 255);
            }
            return new string(array);
        }

        /// <summary>
        /// Filled from BreakCharArray in the static constructor; IsBreakChar and IsWordChar read
        /// it.
        /// </summary>
        private static HashSet<char> BreakChars = new();

        private static char[] BreakCharArray = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };

        private static HashSet<char> SpaceChars = new();

        /// <summary>
        /// A no-break space is appended to the decoded list, so IsSpace and RemoveSpaces cover it
        /// too.
        /// </summary>
        private static readonly string SpaceCharString = Decode("\u2029․⁞áê8!G-W_§×¶½¶\u008C\u0081ì\u0087ê\u0093\u0092\u00AD\u00A0¸\u0097ÉÃ&*#*3\u001A\u0004\r\u202A⁔", "f°\n\u0014w\u0005L'") + "\u00A0";

        private static HashSet<char> WordJoinerChars = new();

        private static readonly string WordJoinerCharString = Decode("¢ₕ", "ÑrdÜXÖÎ\u0099\u0084¼\u0002Öy%3");

        private static HashSet<char> HyphenChars = new();

        private static readonly string HyphenCharString = Decode("tRÂ", "*A\u0002æ0ëÆ");

        private static HashSet<char> SymbolChars = new();

        private static readonly string SymbolCharString = Decode("\u009Dç¸", "\u0095dâØû\u0008úÒ£*DsXB½");

        private static HashSet<char> SeparatorChars = new();

        private static HashSet<char> SpaceOrHyphenChars = new();

        private static HashSet<char> LeadingSymbolChars = new();

        private static readonly string LeadingSymbolCharString = Decode("S»ª₮⃞⃨⃮", "L£Ö¶þ\u000C");

        private static HashSet<char> NoLineEndChars = new();

        private static readonly string NoLineEndCharString = Decode("\u0083\u0086\u0016\u0019tíóバフリャヤワ〕〗﹈﹃；ＮＣ／｠ﾣﾬ", "ò¡ÐB") + Decode("Ê²\u008BT[!/‡〓〨〥〾〣〣ﹱ︕\uFE08ｒＺ﹝﹘﹏﹆ﺹﺴﻓﻚﻯ", "5tFò³e\u0017") + Decode(">Fｿ〿〺〳がぉぞきおまMSＧÔ", "ºm\täwf\u009CÛý9\u0008{m\u008FÆÐ\\");

        private static HashSet<char> NoLineStartChars = new();

        private static readonly string NoLineStartCharString = Decode("\r\u0016\u0013mfumb9\u0016ÐÉ7\u00A0¬₵₽ₙ↩⊇スソヅニチヌーﺳﺬ\uFFF6￼＃＊＝７ＬＳＫＨ＿ｸ１－", "ÞD¬\\y&") + Decode("96\n\u0003\u000E\0}\u0014-õé⁶⁸S]£₪¯\u3097ゟアサェグニナ\uFEFEﻤﻮﻐﺺﺠﺪ\uFE53\uFE53﹛﹃﹄ﹹﹶＰＱＳｈｗｏｄ﹔﹑﹊﹋﹀ﻅﻎﻄﾧ�\uFFF5ￋ", "\u0012Æ]áÐY|À\u0085ìJ") + Decode("ó¼ﾵヺヿヶ〈〃。〃〶〷\u0008\u0014｝ÿ", "") + Decode("ヾヴロスゼゃりゝヸァガシスカん〭〰〿テチレ〕〘〣〥〧〯\u3130ㄶㄼㄦㄨㄖㄜㄆ\u3100ㇹㇽㇵ\u31E9㇡㇝㇕〴〃", "L)DIþyâWÏ") + Decode("\u20FEさ⃯〘", "î\u0093i\u0003ei¶") + Decode("", "\u001F(Åôøå") + Decode("〬ミß×ß", "") + Decode("〇\"", "");

        private static HashSet<char> NoBreakChars = new();

        private static readonly string NoBreakCharString = Decode("⁏あがお", "4qæÝ\u000C");

        private static readonly string ReservedCharString = Decode("€ₙ", "½O²ø¼ý´üx");

        /// <summary>
        /// Assigned only in the static constructor, as flat pairs of bounds.
        /// </summary>
        private static readonly uint[] CjkRanges;

        /// <summary>
        /// Keeps only the characters whose bidi class IsWeakOrNeutral rejects, in their original
        /// order; an empty input yields an empty string.
        /// </summary>
        public static string RemoveWeakAndNeutralChars(string value)
        {
            StringBuilder stringBuilder = new();
            string text = value;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (!IsWeakOrNeutral(ch))
                {
                    stringBuilder.Append(ch);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only the upper end of index is clamped, so the index must not be negative. '\0' stands
        /// for a missing neighbour. For "ab" with index 5, index becomes 2, before is 'b' and after
        /// is '\0'.
        /// </summary>
        public static void GetAdjacentChars(string text, int index, out char before, out char after)
        {
            index = Math.Min(index, text.Length);
            if (index == 0)
            {
                before = '\0';
            }
            else
            {
                before = text[index - 1];
            }
            if (index >= text.Length)
            {
                after = '\0';
            }
            else
            {
                after = text[index];
            }
        }

        public static bool IsLeadingSymbol(char ch)
        {
            // '\0', the value GetAdjacentChars gives for a missing neighbour, is never treated as
            // a leading symbol.
            if (ch != 0)
            {
                return LeadingSymbolChars.Contains(ch);
            }
            return false;
        }

        public static bool IsWordChar(char ch)
        {
            // A word char is any char other than '\0' that is outside the break, space and hyphen
            // sets.
            if (ch != 0 && !BreakChars.Contains(ch) && !SpaceChars.Contains(ch) && !HyphenChars.Contains(ch))
            {
                // Chars at or above U+F000 count only when they are above U+F8FF, so U+F000
                // through U+F8FF never counts as a word char.
                if (ch >= '\uf000')
                {
                    return ch > '\uf8ff';
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// next may be '\0' at the end of the text. After a non-hyphen break char, the break is
        /// refused when next may not start a line or is a no-break char. After a hyphen, the break
        /// is allowed whatever next is.
        /// </summary>
        public static bool CanBreakAfter(char ch, char next)
        {
            if (IsBreakChar(ch))
            {
                if (!IsHyphen(ch) && (NoLineStartChars.Contains(next) || NoBreakChars.Contains(next)))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the prefix of text that ends with the chosen break char, searching from index
        /// backward or forward. forcedBreak reports that a backward search reached the start
        /// without finding an allowed break.
        /// </summary>
        public static string GetTextBeforeBreak(string text, int index, bool backward, out bool forcedBreak)
        {
            forcedBreak = false;
            // Index is clamped into 1..Length-1, so for a five-char text 0 becomes 1 and 9 becomes
            // 4. For a single char, index ends at 0 and the whole text is returned. For empty
            // text, index ends at -1, the loop is skipped and an empty string is returned.
            if (index < 1)
            {
                index = 1;
            }
            if (index >= text.Length)
            {
                index = text.Length - 1;
            }
            // Going backward from a non-hyphen break char, the search steps back one place so that
            // char is not itself chosen. The index > 1 test keeps the start at 1 or above.
            if (backward && index > 1 && !IsHyphen(text[index]) && IsBreakChar(text[index]))
            {
                index--;
            }
            int result;
            for (result = index; result < text.Length && result > 0;)
            {
                char c = '\0';
                if (result + 1 < text.Length)
                {
                    c = text[result + 1];
                }
                // A break is taken only when the text before position result is not all
                // whitespace, so a leading blank run never becomes the first part on its own.
                if (CanBreakAfter(text[result], c) && text[..result].Trim().Length > 0)
                {
                    break;
                }
                if (backward)
                {
                    result--;
                }
                else
                {
                    result++;
                }
            }
            // Only a forward search can reach Length, and doing so means no break was found, so
            // the whole text is returned.
            if (result == text.Length)
            {
                return text;
            }
            // Only a backward search can reach 0. The cut then falls just after the starting
            // index, and forcedBreak is set unless the text is one break char.
            if (result == 0)
            {
                forcedBreak = true;
                if (text.Length == 1 && IsBreakChar(text[0]))
                {
                    forcedBreak = false;
                }
                return text[..(index + 1)];
            }
            // The break char at result stays on the returned part.
            return text[..(result + 1)];
        }

        /// <summary>
        /// An empty string has no non-hyphen char, so it returns true.
        /// </summary>
        public static bool IsHyphen(string value)
        {
            string text = value;
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsHyphen(text[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsHyphen(char ch)
        {
            return HyphenChars.Contains(ch);
        }

        public static bool IsSymbol(char ch)
        {
            return SymbolChars.Contains(ch);
        }

        public static bool IsSpace(char ch)
        {
            return SpaceChars.Contains(ch);
        }

        /// <summary>
        /// Break chars are the fixed punctuation set plus any char in CjkRanges, minus the chars
        /// barred from ending a line and the no-break chars.
        /// </summary>
        public static bool IsBreakChar(char ch)
        {
            if (BreakChars.Contains(ch) || IsInCjkRange(ch))
            {
                if (!NoLineEndChars.Contains(ch))
                {
                    return !NoBreakChars.Contains(ch);
                }
                return false;
            }
            return false;
        }

        public static bool IsCjk(char ch)
        {
            return IsInCjkRange(ch);
        }

        /// <summary>
        /// Scans the bound pairs in sequence; ch is widened to uint so it can be compared with the
        /// bounds.
        /// </summary>
        public static bool IsInCjkRange(char ch)
        {
            for (int i = 0; i < CjkRanges.Length; i += 2)
            {
                uint num = ch;
                if (num >= CjkRanges[i] && num <= CjkRanges[i + 1])
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsWordJoiner(char ch)
        {
            return WordJoinerChars.Contains(ch);
        }

        public static bool IsSeparator(char ch)
        {
            return SeparatorChars.Contains(ch);
        }

        public static bool IsSpaceOrHyphen(char ch)
        {
            return SpaceOrHyphenChars.Contains(ch);
        }

        /// <summary>
        /// The weak and neutral classes, EuropeanNumber through OtherNeutral, return true. The
        /// strong classes and the explicit embedding, override, pop and isolate classes return
        /// false.
        /// </summary>
        public static bool IsWeakOrNeutral(char ch)
        {
            switch (global::Topten.RichTextKit.UnicodeClasses.GetBidiClass(ch))
            {
                case global::Topten.RichTextKit.BidiClass.EuropeanNumber:
                case global::Topten.RichTextKit.BidiClass.EuropeanSeparator:
                case global::Topten.RichTextKit.BidiClass.EuropeanTerminator:
                case global::Topten.RichTextKit.BidiClass.ArabicNumber:
                case global::Topten.RichTextKit.BidiClass.CommonSeparator:
                case global::Topten.RichTextKit.BidiClass.NonspacingMark:
                case global::Topten.RichTextKit.BidiClass.BoundaryNeutral:
                case global::Topten.RichTextKit.BidiClass.ParagraphSeparator:
                case global::Topten.RichTextKit.BidiClass.SegmentSeparator:
                case global::Topten.RichTextKit.BidiClass.Whitespace:
                case global::Topten.RichTextKit.BidiClass.OtherNeutral:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the strong RightToLeft and ArabicLetter classes count. Right-to-left embeddings,
        /// overrides and isolates return false.
        /// </summary>
        public static bool IsRightToLeft(char ch)
        {
            switch (global::Topten.RichTextKit.UnicodeClasses.GetBidiClass(ch))
            {
                case global::Topten.RichTextKit.BidiClass.RightToLeft:
                case global::Topten.RichTextKit.BidiClass.ArabicLetter:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stops at the first separator; an empty string returns false.
        /// </summary>
        public static bool ContainsSeparator(string value)
        {
            string text = value;
            for (int i = 0; i < text.Length; i++)
            {
                if (IsSeparator(text[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts runs that start at a non-separator char and last until a separator that is not a
        /// word joiner, so word-joiner separators inside a run keep it going. Empty or
        /// all-separator text gives 0. Three words split by single non-joiner separators give 3.
        /// </summary>
        public static int CountWords(string text)
        {
            int num = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsSeparator(text[i]))
                {
                    int j;
                    for (j = i; j < text.Length; j++)
                    {
                        char ch = text[j];
                        if (IsSeparator(ch) && !IsWordJoiner(ch))
                        {
                            break;
                        }
                    }
                    num++;
                    // Setting i to j - 1 lets the loop's i++ land on the separator that ended the
                    // run, which the outer test then skips.
                    i = j - 1;
                }
            }
            return num;
        }

        /// <summary>
        /// Drops only members of SpaceChars, so break punctuation and hyphens stay; an empty input
        /// yields an empty string.
        /// </summary>
        public static string RemoveSpaces(string value)
        {
            StringBuilder stringBuilder = new();
            string text = value;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (!IsSpace(ch))
                {
                    stringBuilder.Append(ch);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
