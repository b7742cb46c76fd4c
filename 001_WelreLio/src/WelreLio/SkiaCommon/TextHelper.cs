using System;
using System.Collections.Generic;
using Topten.RichTextKit;
using System.Text;
using SkiaSharp;

namespace WelreLio.SkiaCommon
{
#if false
    public interface ISkiaTestView
    {
        void SetTestColor(SKColor color);
        bool IsTestActive();
    }

    public interface ISkiaTypefaceManager
    {
        SKTypeface GetTypeface(string familyName);

        SKTypeface GetTypefaceForCharacter(string familyName, bool isBold, char character);
    }
#endif


    public static class TextHelper
    {
        static readonly HashSet<Char> breakCharacterSet = new HashSet<Char>();
        static readonly Char[] breakCharacters = new char[] {
            ' ', '-', ';', ',', ':', '–', '—', '、', '。'
        };

        static readonly HashSet<Char> nonBreakingSpaceSet = new HashSet<Char>();
        static readonly string nonBreakingSpaces = Decode("", "A'`je\u0081\u0099HVd") + "\u00A0";

        static readonly HashSet<Char> wordJoinerSet = new HashSet<Char>();
        static readonly string wordJoiners = Decode("\u0093₢", "");

        static readonly HashSet<Char> whitespaceSet = new HashSet<Char>();
        static readonly string whitespaceCharacters = Decode("|jÊ", "P¹\u0089ÈÅÌPÛ\u0007");

        static readonly HashSet<Char> markSet = new HashSet<Char>();
        static readonly string markCharacters = Decode("n\u0016/", "\u0082ý#¢\n'-");

        static readonly HashSet<Char> wordSeparatorSet = new HashSet<Char>();
        static readonly HashSet<Char> spaceSet = new HashSet<Char>();

        static readonly HashSet<Char> specialSet = new HashSet<Char>();
        static readonly string specialCharacters = Decode("÷ßÆ⃒₲₴⁍", "Ùº\u00AD\u0097ÏÁã!");

        static readonly HashSet<Char> noBreakAfterSet = new HashSet<Char>();
        static readonly string noBreakAfterCharacters = Decode("¨»9\u0004\u001F\u0088\u0094サノデボドヴヱンﺬﺧ\uFF00＃＜Ｂｻￆￋ", "÷$=3®°)ô¶q,±Ì") + Decode("¤Èá\u0002\r\u0088\u0094₈ヌチマプヴヺﻚﺬﺧ，ｐ︧︮︙\uFE1C︓\uFE0Aﹽ\uFE00\uFE05", "Ö8J3\u0082\u001Bî\u009E") + Decode("C)Ｂゔわや゙をコゲェゥ\u0098äﾒ\u007F", "");

        static readonly HashSet<Char> noBreakBeforeSet = new HashSet<Char>();
        static readonly string noBreakBeforeCharacters = Decode("úÇÀÜÙÄ=2If\u0080\u0099\u0087\u0010\u001C\u2065\u206D\u2069⅙≗どねふほゑ゜れﻃﻼﾦﾬﾰﾻￊￆ\uFFDFￂￄ\uFFF9￬\uFFC9ﾦ｝", "TU1\u0001Çæ&¯¸¯e") + Decode("Û+%>-%\u001AqN\u0098ö⁛⁛vzF⁉Rへもめゐむゕエェﺁﺉﺍﻵﺝﺅﺉﺱﺽﺥﺡﺦ﹜﹑５２ＮＧＪＬＡﹳﹴ﹩﹦﹟︨︭︡｀\uFFD8ￖ\uFFF6", "\u008Dz©I\u009A>¬\u00A0³ý/") + Decode("3|ｵ〺〿〶ぉいぃ\u3040ぷへIW＜8", "Ù6)à5ÐñQ]") + Decode("クェ゜テネバホ〪ぉひぽへえじあヺめれ\u3097ゞソてどぴぴ\u3097ゟ㇠\u31E6\u31EC㇖㇘㇆㇌ㆶㆰㆶㆬㆦ㆘㆖ㆌㆆゅゼ", "\u001D\u000E¶p*ã") + Decode("₾〕₯ミ", "Ô_u\u0005#¾IV") + Decode("˞₵", "ú|ðºqK\u0019J'êæ]B") + Decode("ヸ》+#3", "U£¥d.È\u0082\u000FÍÔ\"") + Decode("びV", "Í;®¹\u0007ÍÇÄ!×");

        static readonly HashSet<Char> noBreakAroundSet = new HashSet<Char>();
        static readonly string noBreakAroundCharacters = Decode("₱エゖ゜", "");

        static readonly string extraCharacters = Decode("⃦⃟", "N#`!f");

        static readonly UInt32[] cjkRanges = {
            0x4e00, 0x62ff,
            0x6300, 0x77ff,
            0x7800, 0x8cff,
            0x8d00, 0x9fff,
            0x3400, 0x4dbf,
            0x20000, 0x215ff,
            0x21600, 0x230ff,
            0x23100, 0x245ff,
            0x24600, 0x260ff,
            0x26100, 0x275ff,
            0x27600, 0x290ff,
            0x29100, 0x2a6df,
            0x2a700, 0x2b73f,
            0x2b740, 0x2b81f,
            0x2b820, 0x2ceaf,
            0x2ceb0, 0x2ebef,
            0xf900, 0xfaff,
        };


        static TextHelper()
        {
            foreach (var ch in breakCharacters)
            {
                breakCharacterSet.Add(ch);
                wordSeparatorSet.Add(ch);
            }

            {
                var chars = nonBreakingSpaces;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    nonBreakingSpaceSet.Add(ch);
                    wordSeparatorSet.Add(ch);
                    spaceSet.Add(ch);
                }
                chars = wordJoiners;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    wordJoinerSet.Add(ch);
                }

                chars = whitespaceCharacters;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    whitespaceSet.Add(ch);
                    spaceSet.Add(ch);
                }

                chars = markCharacters;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    markSet.Add(ch);
                }

                chars = noBreakAfterCharacters;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    noBreakAfterSet.Add(ch);
                }


                chars = noBreakBeforeCharacters;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    noBreakBeforeSet.Add(ch);
                }


                chars = noBreakAroundCharacters;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    noBreakAroundSet.Add(ch);
                }

                chars = specialCharacters;
                for (var i = 0; i < chars.Length; i++)
                {
                    var ch = chars[i];
                    specialSet.Add(ch);
                }
            }
        }

        public static string RemoveWeakAndNeutralCharacters(string text)
        {
            var sb = new StringBuilder();
            foreach (var ch in text)
            {
                if (!IsWeakOrNeutral(ch))
                    sb.Append(ch);
            }
            return sb.ToString();
        }

        public static void GetCharactersAroundOffset(string text, int offset, out char before, out char after)
        {
            // Clip offset first
            offset = Math.Min(offset, text.Length);

            // Get character before
            if (offset == 0)
                before = '\0';
            else
                before = text[offset - 1];

            // Get character after
            if (offset < text.Length)
                after = text[offset];
            else
                after = '\0';
        }

        public static bool IsSpecialCharacter(char ch)
        {
            if (ch == 0)
                return false;
            return specialSet.Contains(ch);
        }

        static string Decode(string data, string key)
        {
            char hashVal = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = data.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char) (chars[i] ^ ((hashVal + (i * 7)) % 255));
            return new string(chars);
        }

        public static bool IsWordCharacter(char ch)
        {
            if (ch == 0)
                return false;
            if (breakCharacterSet.Contains(ch))
                return false;
            if (nonBreakingSpaceSet.Contains(ch))
                return false;
            if (whitespaceSet.Contains(ch))
                return false;
            if (ch >= 0xf000 && ch <= 0xF8ff)
                return false;
            return true;
        }

        public static bool CanBreakBetween(char ch, char next)
        {
            
            // Breakable character?
            if (IsBreakableCharacter(ch))
            {
                if (!IsWhitespace(ch))
                {
                    // Check for mid-word breaks
                    if (noBreakBeforeSet.Contains(next) || noBreakAroundSet.Contains(next))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static string BreakText(string text, int breakPos, bool searchBackward, out bool forcedBreak)
        {
            forcedBreak = false;

            // Clip breakpos
            if (breakPos < 1)
                breakPos = 1;
            if (breakPos >= text.Length)
                breakPos = text.Length - 1;

            // Backtrack to avoid starting a at a leading space, eg: don't start a line with a space
            if (searchBackward && breakPos > 1 && !IsWhitespace(text[breakPos]) && IsBreakableCharacter(text[breakPos]))
            {
                breakPos--;
            }

            // Find the previous breakpoint
            int pos = breakPos;
            while (pos < text.Length && pos > 0)
            {
                char next = '\0';
                if (pos + 1 < text.Length)
                    next = text[pos + 1];

                if (CanBreakBetween(text[pos], next))
                {
                    // Make sure there's at least one non-space before the breakpoint
                    if (text.Substring(0, pos).Trim().Length > 0)
                        break;
                }

                if (searchBackward)
                {
                    pos--;
                }
                else
                {
                    pos++;
                }
            }

            // No potential breakpoints
            if (pos == text.Length)
            {
                return text;
            }

            // No good break point found, break after the max length
            if (pos == 0)
            {
                forcedBreak = true;

                // If the whole string is overlength and is breakable, just leave it as is 
                if (text.Length == 1 && IsBreakableCharacter(text[0]))
                    forcedBreak = false;

                return text.Substring(0, breakPos + 1);
            }

            return text.Substring(0, pos + 1);
        }

        public static bool IsWhitespace(string text)
        {
            foreach (var ch in text)
            {
                if (!IsWhitespace(ch))
                    return false;
            }
            return true;
        }


        public static bool IsWhitespace(Char ch)
        {
            return whitespaceSet.Contains(ch);
        }

        public static bool IsMarkCharacter(Char ch)
        {
            return markSet.Contains(ch);
        }

        public static bool IsNonBreakingSpace(Char ch)
        {
            return nonBreakingSpaceSet.Contains(ch);
        }

        public static bool IsBreakableCharacter(Char ch)
        {
            return (breakCharacterSet.Contains(ch) || IsInCjkRange(ch)) && !noBreakAfterSet.Contains(ch) && !noBreakAroundSet.Contains(ch);
        }

        public static bool IsCjkCharacter(Char ch)
        {
            return IsInCjkRange(ch);
        }

        public static bool IsInCjkRange(Char ch)
        {
            for (int i = 0; i < cjkRanges.Length; i += 2)
            {
                var codePoint = (UInt32)ch;
                if (codePoint >= cjkRanges[i] && codePoint <= cjkRanges[i + 1])
                    return true;
            }
            return false;
        }

        public static bool IsWordJoiner(Char ch)
        {
            return wordJoinerSet.Contains(ch);
        }

        public static bool IsWordSeparator(Char ch)
        {
            return wordSeparatorSet.Contains(ch);
        }

        public static bool IsSpace(Char ch)
        {
            return spaceSet.Contains(ch);
        }

        public static bool IsWeakOrNeutral(Char ch)
        {
            switch (UnicodeClasses.Directionality(ch))
            {
                case Directionality.EN:
                case Directionality.ES:
                case Directionality.ET:
                case Directionality.AN:
                case Directionality.CS:
                case Directionality.NSM:
                case Directionality.BN:
                    return true;
                case Directionality.B:
                case Directionality.S:
                case Directionality.WS:
                case Directionality.ON:
                    return true;
            }
            return false;
        }

        public static bool IsRightToLeft(Char ch)
        {
            switch (UnicodeClasses.Directionality(ch))
            {
                case Directionality.R:
                case Directionality.AL:
                    return true;
            }
            return false;
        }

        public static int CountWords(string text)
        {
            // Count runs of non-separator characters
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (IsWordSeparator(text[i]))
                    continue;

                // Scan to the end of the run
                int end = i;
                for (; end < text.Length; end++)
                {
                    var ch = text[end];
                    if (IsWordSeparator(ch) && !IsWordJoiner(ch))
                        break;
                }

                count++;
                i = end-1;
            }

            return count;
        }

        public static bool ContainsWordSeparator(string text)
        {
            foreach (var ch in text)
            {
                if (IsWordSeparator(ch))
                    return true;
            }

            return false;
        }
    }
}
