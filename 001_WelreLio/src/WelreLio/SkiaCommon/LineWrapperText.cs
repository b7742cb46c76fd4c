using System;

namespace WelreLio.SkiaCommon
{
    public static class LineWrapperText
    {
        // Characters we can wrap after
        private static System.Collections.Generic.HashSet<char> _breakAfter = new System.Collections.Generic.HashSet<char>();
        private static char[] _breakAfterCharacters = new char[]
        {
            ' ', '-', ';', ',', ':', '–', '—', '\u3001', '\u3002'
        };


        // Blank characters
        private static System.Collections.Generic.HashSet<char> _blanks = new System.Collections.Generic.HashSet<char>();
        private static readonly string _blankText = Decode(
"₀₻₷\u001A\u0003ß¸ì\u0094øÆÌ®ÑÔ.$9D\u001F\u0002kjE8\u0010/a[OMZAªµ½¦₳₳", "") +
            "\u00A0";



        // Hyphen characters
        private static System.Collections.Generic.HashSet<char> _hyphens = new System.Collections.Generic.HashSet<char>();
        private static readonly string _hyphenText = Decode(
"Ò⃥", "");


        // Line break characters
        private static System.Collections.Generic.HashSet<char> _lineBreaks = new System.Collections.Generic.HashSet<char>();
        private static readonly string _lineBreakText = Decode(
"Ïÿ]", "ôÑ\u0013\u0016¾ä\u000Cu+¢\"");


        // Special characters
        private static System.Collections.Generic.HashSet<char> _specials = new System.Collections.Generic.HashSet<char>();
        private static readonly string _specialText = Decode(
")St", "á¬ñ\u0080k\r\u007F6]¢ª");


        // Word separator characters
        private static System.Collections.Generic.HashSet<char> _wordSeparators = new System.Collections.Generic.HashSet<char>();


        // White space and line break characters
        private static System.Collections.Generic.HashSet<char> _whiteSpace = new System.Collections.Generic.HashSet<char>();

        // Marker characters
        private static System.Collections.Generic.HashSet<char> _markers = new System.Collections.Generic.HashSet<char>();

        private static readonly string _markerText = Decode(
"ÜÆ ‴⁈⁞⁔", "6O\u009AÒµp");


        // Characters that can't be wrapped after
        private static System.Collections.Generic.HashSet<char> _noBreakAfter = new System.Collections.Generic.HashSet<char>();
        private static readonly string _noBreakAfterText = Decode(
"\u0001\u0004\u0090\u009Föomぞしとづぢねゖ゚ﻗﻎﾘﾫﾤﾊ￣～Ｃ", "êC6À\u009Dj Õº") +
            Decode("x\u000C%ÆÉTX₴むゅ゚んグザﺆﻠﺛￏﾕﻠﻫﻚﻑﻌﻇ﹁﹄﹁", "Ó¯/\u009Dö¼X9\u0098 ÷") +
            Decode("", "");


        // Characters that can't start a line
        private static System.Collections.Generic.HashSet<char> _noBreakBefore = new System.Collections.Generic.HashSet<char>();
        private static readonly string _noBreakBeforeText = Decode(
"+413\u0008\u0017\u000F\u0004\u001F4òçéBN⁓⁛₻↋⊹\u3097ゟェキェギマﺝﺒￔ\uFFDE￦￭\uFFF8\uFFF4．＝５＊＝＞ｷｯ", "") +
            Decode("\u009DêæÿâäÙ°\u0089Y´’\u200588\u0004\u200F\u0014〺\u3040くぎあしのち﹃﹋ﺳﺻﻟﻇﻏﻷ\uFEFFﻧﻯﺘﺝﺒￔￕ\uFFEF￤￫￣？︱︶︯︠\uFE1D﹪ﹳ\uFE6F＂：０Ｐ", "") +
            Decode("n\u0013（ぉなちぼぷのゟ゚る¼\u0080\uFFC9\u000B", "g:\u009B\nµ\u0097Í)\u001Bõ") +
            Decode("ヘヒハ゛モロヨヿゞょゎゕ\u3097ふぱハブベヤャヒ〻〺ぁぃぁきㄒㄘ\u3102\u3104ㄊㇳㇻ㇣㇣㇛㇓㇋㇋㇃ㆻㆳざち", "") +
            Decode("‾ゕ\u202Fた", "") +
            Decode("rtzB⁕P‰^\u20CD¬⃚", "ê@|¥ü]Ç") +
            Decode("みり¨¢\u008C", "") +
            Decode("。)", "é$q\u0080AÏ}P");


        // Characters that can't be split from either neighbour
        private static System.Collections.Generic.HashSet<char> _noSplit = new System.Collections.Generic.HashSet<char>();
        private static readonly string _noSplitText = Decode(
"※〖〘〆", "<ïwzQ'");


        private static readonly string _auxiliaryText = Decode(
"\u206D₦", "Ó\u001C\u001Ao$ÎÚAÄ");

        // CJK Unified Ideographs = 0x4E00-0x9FFF
        // CJK Unified Ideographs Extension A = 0x3400-0x4DBF
        // CJK Unified Ideographs Extension B = 0x20000-0x2A6DF
        // CJK Unified Ideographs Extension C = 0x2A700–0x2B73F
        // CJK Unified Ideographs Extension D = 0x2B740–0x2B81F
        // CJK Unified Ideographs Extension E = 0x2B820–0x2CEAF
        // CJK Unified Ideographs Extension F = 0x2CEB0–0x2EBEF
        // CJK Compatibility Ideographs = 0xF900-0xFAFF
        private static readonly uint[] _cjkRanges = new uint[]
        {
            0x4e00,0x62FF,
            0x6300,0x77FF,
            0x7800,0x8CFF,
            0x8D00,0x9FFF,
            0x3400,0x4DBF,
            0x20000,0x215FF,
            0x21600,0x230FF,
            0x23100,0x245FF,
            0x24600,0x260FF,
            0x26100,0x275FF,
            0x27600,0x290FF,
            0x29100,0x2A6DF,
            0x2a700,0x2B73F,
            0x2B740,0x2B81F,
            0x2B820,0x2CEAF,
            0x2CEB0,0x2EBEF,
            0xf900,0xfaff
        };


        static LineWrapperText()
        {
            // Sentence-level space ending characters
            foreach (var ch in _breakAfterCharacters)
            {
                _breakAfter.Add(ch);
                _wordSeparators.Add(ch);
            }

            foreach (var ch in _blankText)
            {
                _blanks.Add(ch);
                _wordSeparators.Add(ch);
                _whiteSpace.Add(ch);
            }

            foreach (var ch in _hyphenText)
            {
                _hyphens.Add(ch);
            }

            foreach (var ch in _lineBreakText)
            {
                _lineBreaks.Add(ch);
                _whiteSpace.Add(ch);
            }

            foreach (var ch in _specialText)
            {
                _specials.Add(ch);
            }

            foreach (var ch in _noBreakAfterText)
            {
                _noBreakAfter.Add(ch);
            }

            foreach (var ch in _noBreakBeforeText)
            {
                _noBreakBefore.Add(ch);
            }

            foreach (var ch in _noSplitText)
            {
                _noSplit.Add(ch);
            }

            foreach (var ch in _markerText)
            {
                _markers.Add(ch);
            }
        }

        // Remove any invisible boundary characters from a string
        public static string RemoveInvisible(string text)
        {
            var sb = new System.Text.StringBuilder();

            // Check valid
            foreach (var ch in text)
            {
                if (!IsInvisibleBoundary(ch))
                {
                    sb.Append(ch);
                }
            }

            // Return the string builder
            return sb.ToString();
        }

        // Gets two characters from the string around the specified index
        // (accounting for index after the string)
        public static void GetCharactersAround(string text, int index, out char before, out char after)
        {
            // Sanity check the index
            index = Math.Min(index, text.Length);

            // Get the character before
            if (index == 0)
            {
                before = '\0';
            }
            else
            {
                before = text[index - 1];
            }

            // Get the character after
            if (index < text.Length)
                after = text[index];
            else
                after = '\0';
        }

        // Is a marker character
        public static bool IsMarker(char ch)
        {
            if (ch == '\0')
                return false;

            return _markers.Contains(ch);
        }

        private static string Decode(string value, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
            }
            return new string(chars);
        }

        // Is printable
        public static bool IsPrintable(char ch)
        {
            if (ch == '\0')
                return false;

            return !_breakAfter.Contains(ch) &&
                  !_blanks.Contains(ch) &&
                  !_lineBreaks.Contains(ch) &&
                  (ch < 0xF000 || ch > 0xF8FF);
        }


        // Can wrap between these two characters?
        public static bool CanBreakBetween(char first, char second)
        {
            // Check 1st character can break after
            if (!CanBreakAfter(first))
                return false;

            // Unless the 1st character is a line break, check 2nd character will accept a break
            if (!IsLineBreak(first))
            {
                if (_noBreakBefore.Contains(second) || _noSplit.Contains(second))
                    return false;
            }

            return true;
        }


        public static string FindBreak(string text, int breakPoint, bool backwards, out bool forcedBreak)
        {
            forcedBreak = false;

            // Clamp the break point
            if (breakPoint < 1)
                breakPoint = 1;
            if (breakPoint >= text.Length)
                breakPoint = text.Length- 1;

            // If going backwards and we've break on the bad side of a space, nudge the pointer
            if (backwards && breakPoint > 1 && !IsLineBreak(text[breakPoint]) && CanBreakAfter(text[breakPoint]))
            {
                breakPoint--;
            }

            // Find a good break point
            int i = breakPoint;
            while (i < text.Length && i > 0)
            {
                char next = '\0';
                if (i + 1 < text.Length)
                {
                    next = text[i + 1];
                }

                if (CanBreakBetween(text[i], next))
                {
                    // Got a pair of characters that can be broken between
                    // Is there anything but spaces before the break point?
                    if (text.Substring(0, i).Trim().Length > 0)
                        break;
                }

                if (backwards)
                    i--;
                else
                    i++;
            }

            // Range check
            if (i == text.Length)
                return text;
            if (i == 0)
            {
                forcedBreak = true;
                if (text.Length == 1 && CanBreakAfter(text[0]))
                    forcedBreak = false;
                return text.Substring(0, breakPoint + 1);
            }

            // Break after the found character
            return text.Substring(0, i + 1);
        }

        // Is all line break characters
        public static bool IsLineBreak(string text)
        {
            foreach (var ch in text)
            {
                if (!IsLineBreak(ch))
                    return false;
            }

            return true;
        }

        // Is a line break character
        public static bool IsLineBreak(char ch)
        {
            return _lineBreaks.Contains(ch);
        }

        // Is a special character
        public static bool IsSpecial(char ch)
        {
            return _specials.Contains(ch);
        }

        // Is a blank character
        public static bool IsBlank(char ch)
        {
            return _blanks.Contains(ch);
        }

        // Can the line be broken after this character
        public static bool CanBreakAfter(char ch)
        {
            // Break-after characters and CJK characters allow a break
            if ((_breakAfter.Contains(ch) || IsCjk(ch)))
            {
                // But not if... (ie: there are some exceptions)

                // Can't break after if it's not allowed
                if (_noBreakAfter.Contains(ch))
                    return false;

                // Must not break after character
                if (_noSplit.Contains(ch))
                    return false;

                // We'll accept a break
                return true;
            }

            return false;
        }

        // Will break after char
        public static bool WillBreakAfter(char ch)
        {
            // This is a bit simplistic for the time being.  There are are breaking rules
            // for Chinese/Japanese
            return IsCjk(ch);
        }

        // Is a japanese or Chinese character
        public static bool IsCjk(char ch)
        {
            for (int i = 0; i < _cjkRanges.Length; i += 2)
            {
                uint uch = (uint)ch;
                if (uch >= _cjkRanges[i] && uch <= _cjkRanges[i + 1])
                    return true;
            }

            return false;
        }

        // Is a hypen like character
        public static bool IsHyphen(char ch)
        {
            return _hyphens.Contains(ch);
        }

        // Is a word separator character
        public static bool IsWordSeparator(char ch)
        {
            return _wordSeparators.Contains(ch);
        }

        // Is a white space or line break character
        public static bool IsWhiteSpaceOrLineBreak(char ch)
        {
            return _whiteSpace.Contains(ch);
        }

        // Determines if a character is an invisible word boundary (eg: white space)
        public static bool IsInvisibleBoundary(char ch)
        {
            switch (Topten.RichTextKit.CharacterClassifier.GetClass(ch))
            {
                case Topten.RichTextKit.CharacterClass.LineFeed:
                case Topten.RichTextKit.CharacterClass.CarriageReturn:
                case Topten.RichTextKit.CharacterClass.ParagraphSeparator:
                case Topten.RichTextKit.CharacterClass.LineSeparator:
                case Topten.RichTextKit.CharacterClass.FormFeed:
                case Topten.RichTextKit.CharacterClass.Control:
                case Topten.RichTextKit.CharacterClass.Format:
                case Topten.RichTextKit.CharacterClass.ZeroWidthSpace:
                case Topten.RichTextKit.CharacterClass.ZeroWidthJoiner:
                case Topten.RichTextKit.CharacterClass.ZeroWidthNonJoiner:
                case Topten.RichTextKit.CharacterClass.DirectionMark:
                    return true;
            }

            return false;
        }

        // Is white space
        public static bool IsUnicodeWhiteSpace(char ch)
        {
            switch (Topten.RichTextKit.CharacterClassifier.GetClass(ch))
            {
                case Topten.RichTextKit.CharacterClass.Space:
                case Topten.RichTextKit.CharacterClass.NonBreakingSpace:
                    return true;
            }

            return false;
        }

        // Count the number of words
        // NOTE: Doesn't account for numbers intermixed with letters (eg: "asdf123 asdf 1234 asdf12")
        public static int CountWords(string text)
        {
            int c = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (!IsWordSeparator(text[i]))
                {
                    // Valid word character - search for the end
                    int j;
                    for (j = i; j < text.Length; j++)
                    {
                        var ch = text[j];

                        // Stop when we find white space or a separator
                        if (IsWordSeparator(ch) && !IsHyphen(ch))
                            break;
                    }

                    // Completed a word
                    c++;

                    // Move to the end of the word
                    i = j - 1;
                }
            }

            return c;
        }

        // Does a string contain any word separator characters
        public static bool ContainsWordSeparator(string text)
        {
            foreach (var ch in text)
            {
                if (IsWordSeparator(ch))
                    return true;
            }

            return false;
        }



        // Remove any blank characters from a string
        public static string RemoveBlanks(string text)
        {
            var sb = new System.Text.StringBuilder();

            // Check valid
            foreach (var ch in text)
            {
                if (!IsBlank(ch))
                {
                    sb.Append(ch);
                }
            }

            // Return the string builder
            return sb.ToString();
        }

    }

}
