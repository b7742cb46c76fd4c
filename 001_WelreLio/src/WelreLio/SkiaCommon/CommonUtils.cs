using System;
using System.Collections.Generic;
using System.Text;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon
{
    public static class CommonUtils
    {
        private static HashSet<char> _breakChars;
        private static char[] _breakCharArray;
        private static HashSet<char> _spaceChars;
        private static readonly string _spaceCharString;
        private static HashSet<char> _joinerChars;
        private static readonly string _joinerCharString;
        private static HashSet<char> _lineEndChars;
        private static readonly string _lineEndCharString;
        private static HashSet<char> _symbolChars;
        private static readonly string _symbolCharString;
        private static HashSet<char> _separatorChars;
        private static HashSet<char> _whiteSpaceChars;
        private static HashSet<char> _specialChars;
        private static readonly string _specialCharString;
        private static HashSet<char> _noBreakAfterChars;
        private static readonly string _noBreakAfterCharString;
        private static HashSet<char> _noBreakBeforeChars;
        private static readonly string _noBreakBeforeCharString;
        private static HashSet<char> _noBreakChars;
        private static readonly string _noBreakCharString;
        private static readonly string _reservedCharString;
        private static readonly uint[] _cjkRanges;
        static CommonUtils()
        {
            _breakChars = new HashSet<char>();

            _breakCharArray = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };

            _spaceChars = new HashSet<char>();

            _spaceCharString = Decode("", "") + '\u00A0';

            _joinerChars = new HashSet<char>();

            _joinerCharString = Decode("·₎", "ìÉ³&_²'D\u000F\t>");

            _lineEndChars = new HashSet<char>();

            _lineEndCharString = Decode("üêJ", "");

            _symbolChars = new HashSet<char>();
            _symbolCharString = Decode("TØñ", "6°\u000B\u008A\u0006¼{y}");
            _separatorChars = new HashSet<char>();

            _whiteSpaceChars = new HashSet<char>();

            _specialChars = new HashSet<char>();

            _specialCharString = Decode("Ö?&′⁒⁔\u206A", "û§üX\u0085Î");

            _noBreakAfterChars = new HashSet<char>();

            _noBreakAfterCharString = Decode("\n\u001D\u009FæývzしぬちぺにゖゟろﻎﻅﾡﾤﾽﾁﾚＩＪ", "?jÉº«E") + Decode("{\u0001\u001AËÊQ_₱ゃ\u3098ゕギココﺁﻥﺘￂﾊﻭﻨﻟﻖﻉﻄ﹂﹉﹞", "") + Decode("Ø¬ﾥ〒々〞〗〬〹〨〡〣bn，ñ", "");

            _noBreakBeforeChars = new HashSet<char>();

            _noBreakBeforeCharString = Decode("\u000F\u0010\u0015odkc`;\u0010ÖË5®²₷₿\u209F↯⊅セッニドッナヺﺱﺮ\uFFF8＃－（？１ＪＱＩＦａｺ３＋", "") + Decode("\u0093\u0090ìéôîã¾\u0097SO––.2>\u2001\n〰〺〹じじそぐは﹙﹁﹅﹍ﻕﻝﻁﻉﻵ\uFEFDﻹﻮﻧﺘￊￛￕ￮�\uFFF5￪ﻊ︼︱︧︮﹠﹥ﹹ（｠＞Ｎ", "ä¨ÙK]\u0086ø") + Decode("Ç¨ﾡ】。〙〔〯〶〷〢〣dhＱã", "") + Decode("〳〫〠あぉごたォツロヰ・ネミデべぼ〃《〝〸メレヷヹル〓ㅼㅢㅨㅒㅜㅚㅀㅊㄼㄲㄨㄢㄜㄚㄐㄊヹ〿", "Q%}Ú\tø]&6\"L") + Decode("⃘は\u20C5チ", "\u0099<P¢¹æb") + Decode("Ã$*2‥\0\u2060\u000E⁽\u001C\u200A", "À%\u0010\u0007\u001BöÏK") + Decode("・〆4.0", "iÐÒòúâãC") + Decode("スì", "¶ìz\u009Dó#é\u0003ÇXÑÈA");

            _noBreakChars = new HashSet<char>();

            _noBreakCharString = Decode("\u20FEパポヅ", "\u008Cñûa;Ï#gv");
            _reservedCharString = Decode("\u206D₦", "qá^Ç -");

            _cjkRanges = new uint[]
            {
                // Extremly CJK Codes
                0x4E00, 0x62FF, // Unified
                0x6300, 0x77FF,
                0x7800, 0x8CFF,
                0x8D00, 0x9FFF,
                0x3400, 0x4DBF, // Extension A

                0x20000, 0x215FF, // Extension B
                0x21600, 0x230FF,
                0x23100, 0x245FF,
                0x24600, 0x260FF,
                0x26100, 0x275FF,
                0x27600, 0x290FF,
                0x29100, 0x2A6DF,

                0x2A700, 0x2B73F,
                0x2B740, 0x2B81F,
                0x2B820, 0x2CEAF,
                0x2CEB0, 0x2EBEF,

                0xF900, 0xFAFF, // (range F900–FAFF)
            };

            foreach (char c in _breakCharArray)
            {
                _breakChars.Add(c);
                _separatorChars.Add(c);
            }
            foreach (char c in _spaceCharString)
            {
                _spaceChars.Add(c);
                _separatorChars.Add(c);
                _whiteSpaceChars.Add(c);
            }
            foreach (char c in _joinerCharString)
            {
                _joinerChars.Add(c);
            }
            foreach (char c in _lineEndCharString)
            {
                _lineEndChars.Add(c);
                _whiteSpaceChars.Add(c);
            }
            foreach (char c in _symbolCharString)
            {
                _symbolChars.Add(c);
            }
            foreach (char c in _noBreakAfterCharString)
            {
                _noBreakAfterChars.Add(c);
            }
            foreach (char c in _noBreakBeforeCharString)
            {
                _noBreakBeforeChars.Add(c);
            }
            foreach (char c in _noBreakCharString)
            {
                _noBreakChars.Add(c);
            }
            foreach (char c in _specialCharString)
            {
                _specialChars.Add(c);
            }

        }

        private static string Decode(string value, string key)
        {
            char At = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] Ptrl = value.ToCharArray();
            for (int i = 0; i < Ptrl.Length; i++)
            {
                Ptrl[i] = (char)(Ptrl[i] ^ ((At + i * 7) % 255));
            }
            return new string(Ptrl);
        }

        public static string RemoveWeakAndNeutral(string text)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in text)
            {
                if (!IsWeakOrNeutral(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        public static void GetCharsAround(string text, int index, out char previous, out char next)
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

        public static bool IsSpecialChar(char c)
        {
            if (c == '\0')
            {
                return false;
            }
            return _specialChars.Contains(c);
        }

        public static bool IsWordChar(char c)
        {
            if (c == '\0')
            {
                return false;
            }
            return (!_breakChars.Contains(c)
                && !_spaceChars.Contains(c)
                && !_lineEndChars.Contains(c)
                && !(c >= 0xF000 && c <= 0xF8FF)
                );
        }

        public static bool CanBreakBetween(char current, char next)
        {
            if (CanBreakAfter(current))
            {
                if (!IsLineEnd(current))
                {
                    if (_noBreakBeforeChars.Contains(next) || _noBreakChars.Contains(next))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static string TrimToBreak(string text, int length, bool searchBackward, out bool noBreakFound)
        {
            noBreakFound = false;

            if (length < 1)
            {
                length = 1;
            }
            if (length >= text.Length)
            {
                length = text.Length - 1;
            }

            if (searchBackward && length > 1 && !IsLineEnd(text[length])
                && CanBreakAfter(text[length]))
            {
                length--;
            }

            int i = length;
            while (i < text.Length && i > 0)
            {
                char next = '\0';
                if (i + 1 < text.Length)
                {
                    next = text[i + 1];
                }

                if (CanBreakBetween(text[i], next))
                {
                    if (text.Substring(0, i).Trim().Length > 0)
                    {
                        break;
                    }
                }
                if (searchBackward)
                {
                    i--;
                }
                else
                {
                    i++;
                }
            }

            if (i == text.Length)
            {
                return text;
            }

            if (i == 0)
            {
                noBreakFound = true;

                if (text.Length == 1)
                {
                    if (CanBreakAfter(text[0]))
                    {
                        noBreakFound = false;
                    }
                }

                return text.Substring(0, length + 1);
            }

            return text.Substring(0, i + 1);
        }

        public static bool IsLineEnd(string text)
        {
            foreach (char c in text)
            {
                if (!IsLineEnd(c))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsLineEnd(char c)
        {
            return _lineEndChars.Contains(c);
        }

        public static bool IsSymbolChar(char c)
        {
            return _symbolChars.Contains(c);
        }

        public static bool IsSpace(char c)
        {
            return _spaceChars.Contains(c);
        }

        public static bool CanBreakAfter(char c)
        {
            if ((_breakChars.Contains(c) || IsCjkCodePoint(c)))
            {

                if (!_noBreakAfterChars.Contains(c))
                {
                    return !_noBreakChars.Contains(c);
                }

            }
            return false;

        }

        public static bool IsCjk(char c)
        {
            return IsCjkCodePoint(c);
        }

        public static bool IsCjkCodePoint(char c)
        {
            for (int i = 0; i < _cjkRanges.Length; i += 2)
            {
                uint codePoint = c;
                if (codePoint >= _cjkRanges[i] && codePoint <= _cjkRanges[i + 1])
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsJoiner(char c)
        {
            return _joinerChars.Contains(c);
        }

        public static bool IsSeparator(char c)
        {
            return _separatorChars.Contains(c);
        }

        public static bool IsWhiteSpace(char c)
        {
            return _whiteSpaceChars.Contains(c);
        }

        public static bool IsWeakOrNeutral(char c)
        {
            switch (Topten.RichTextKit.UnicodeClasses.Directionality(c))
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

        public static bool IsRightToLeft(char c)
        {
            switch (Topten.RichTextKit.UnicodeClasses.Directionality(c))
            {
                case Directionality.R:
                case Directionality.AL:
                    return true;
            };
            return false;
        }

        public static int CountWords(string text)
        {
            int count = 0;

            for (int i = 0; i < text.Length; i++)
            {
                if (!IsSeparator(text[i]))
                {
                    int j = i;
                    for (; j < text.Length; j++)
                    {
                        char current = text[j];
                        if (IsSeparator(current) && !IsJoiner(current))
                        {
                            break;
                        }
                    }
                    count++;
                    i = j - 1;
                }
            }

            return count;
        }

        public static bool ContainsSeparator(string text)
        {
            foreach (char c in text)
            {
                if (IsSeparator(c))
                {
                    return true;
                }
            }

            return false;
        }

        public static string RemoveSpaces(string text)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in text)
            {
                if (!IsSpace(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }



#if false
    public interface ISkiaTestView
    {
        void SetColor(SkiaSharp.SKColor color);
        bool IsActive();
    }
#endif
}

#if false
namespace Topten.RichTextKit
{
    internal enum Directionality : byte
    {
        L,
        R,
        AL,
        EN,
        ES,
        ET,
        AN,
        CS,
        NSM,
        BN,
        B,
        S,
        WS,
        ON,
        LRE,
        LRO,
        RLE,
        RLO,
        PDF,
        LRI,
        RLI,
        FSI,
        PDI,
        TypeMin = L,
        TypeMax = PDI,
        Unknown = 0xFF
    }

}
#endif
