using System;
using System.Collections.Generic;
using System.Text;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon;

public static class TextBreaking
{
    private static readonly HashSet<char> _delimiterSet = new();
    private static readonly char[] _delimiterChars = new[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };

    private static readonly HashSet<char> _wordBreakSet = new();
    private static readonly string _wordBreakChars = Decode("\u202C\u202F‣î÷3$@(LRXÚ\u00AD¸±\u0089\u008Añ\u0088\u0097\u0098\u0097ª¥\u0083\u009AÖÎÜ!&-6!\t\u0012‧\u202F", "") + "\u00A0";

    private static readonly HashSet<char> _lineEndSet = new();
    private static readonly string _lineEndChars = Decode("\u0017\u202E", "c-w(\u008Cb\u0008i7±ùõ");

    private static readonly HashSet<char> _whitespaceSet = new();
    private static readonly string _whitespaceChars = Decode("òÐ@", "");

    private static readonly HashSet<char> _noSplitSet = new();

    private static readonly string _noSplitChars = Decode(".Vo", "¬ytk\t\u0093ûô&8$");

    private static readonly HashSet<char> _hyphenPointSet = new();
    private static readonly HashSet<char> _lineStartSet = new();
    private static readonly HashSet<char> _unbreakableSet = new();

    private static readonly string _unbreakableChars = Decode("ÈÒÕ\u20C7⁄⁂⁘", "uV|\u009E²JO");

    private static readonly HashSet<char> _noBreakSet = new();
    private static readonly string _noBreakChars =
        Decode("¾\u0089\u000B\n\u0001\u009Aæッヘフヮヷヺャメ﹝﹐６１Ｎ＜ｵￔ\uFFD9", "") +
        Decode("»ÁÚ\u000B\n\u0091\u009F\u20F1ッヘフヮンンﻁﺥ﹟＃ｉ︬︗\uFE1E︕\uFE08\uFE03\uFE02\uFE09\uFE1E", "ÐÈº?ìÜ") +
        Decode("ºÂ\uFFFBコウタグネペドノヂÁÏﾫP", "Y$LÈ");

    private static readonly HashSet<char> _neverBreakBeforeSet =new();
    private static readonly string _neverBreakBeforeChars =
        Decode("\u00AD¶³\u008D\u0086\u0095\u008D\u0082\u0099¶piWÀÌ⃕⃝‾℈∤〘〢〤〨〠〫そ︐\uFE0Dｙ｝｣ｪｽｷﾌﾓﾋﾈﾟﾘ\uFFF1￭", ")7âI]\u0012FÅ+CÃ") +
        Decode("\u0017\u0014hehb_:\u0013×Ëₐ\u209E±¿½₄\u008Dサスツプヅマフヨﻜﻂﻈ︱﹙﹁﹅﹍ﹱﹹ﹥﹢\uFE1B︔ｎ｟ｑｪｱｩｦﺶﺿﺴﺩﺢﻣﻨﻦﾅ￣ﾛﾩ", "") +
        Decode("\u008Eó￨ォナチボプノヿヺルÜ!ｪª", "") +
        Decode("づちず「〗〞づだ〓〴〻。。〆「ぃおさぐしうクザソハポベㆦㆬ㆖㆘ㆆㆌㅶㅰㅶㅬㅦㅘㅖㅌㅆㅀッヶ", "") +
        Decode("\u206B〢ₚれ", "") +
        Decode("", "e÷\u008F\u0015") +
        Decode("〙ヨÊÌÒ", "C\u0095f£\u00A0D") +
        Decode("タê", "");

    private static readonly HashSet<char> _closingSet = new() ;
    private static readonly string _closingChars = Decode("″〮【〞", "Ö¶3U");
    private static readonly string _extraChars = Decode("⃮⃕", "");

    private static readonly uint[] _cjkRanges = new uint[]
    {
        19968u, 25343u,
        25344u, 30719u,
        30720u, 36095u,
        36096u, 40959u,
        13312u, 19903u,
        131072u, 136703u,
        136704u, 143615u,
        143616u, 148991u,
        148992u, 155903u,
        155904u, 161279u,
        161280u, 168191u,
        168192u, 173791u,
        173824u, 177983u,
        177984u, 178207u,
        178208u, 183983u,
        183984u, 191471u,
        63744u, 64255u,
    };

    static TextBreaking()
    {
        foreach (var ch in _delimiterChars)
        {
            _delimiterSet.Add(ch);
            _hyphenPointSet.Add(ch);
        }

        foreach (var ch in _wordBreakChars)
        {
            _wordBreakSet.Add(ch);
            _hyphenPointSet.Add(ch);
            _lineStartSet.Add(ch);
        }

        foreach (var ch in _lineEndChars)
        {
            _lineEndSet.Add(ch);
        }

        foreach (var ch in _whitespaceChars)
        {
            _whitespaceSet.Add(ch);
            _lineStartSet.Add(ch);
        }

        foreach (var ch in _noSplitChars)
        {
            _noSplitSet.Add(ch);
        }

        foreach (var ch in _noBreakChars)
        {
            _noBreakSet.Add(ch);
        }

        foreach (var ch in _neverBreakBeforeChars)
        {
            _neverBreakBeforeSet.Add(ch);
        }

        foreach (var ch in _closingChars)
        {
            _closingSet.Add(ch);
        }

        foreach (var ch in _unbreakableChars)
        {
            _unbreakableSet.Add(ch);
        }
    }

    // Remove characters whose line break class is in the stripped range
    public static string StripSpecialChars(string text)
    {
        var sb = new StringBuilder();
        foreach (var ch in text)
        {
            if (!IsSpecialBreakClass(ch))
                sb.Append(ch);
        }

        return sb.ToString();
    }

    // Takes a string and XOR decodes it according to the magic four character key
    private static string Decode(string encoded, string key)
    {
        var seed = (char)(key[0] + key[1] + key[2] + key[3]);
        var chars = encoded.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = ((char)(chars[i] ^ ((seed + (i * 7)) % 0xff)));
        }
        return new string(chars);
    }

    // Returns the characters either side of a split location in a string.
    public static void GetCharsAround(string text, int index, out char before, out char after)
    {
        index = Math.Min(index, text.Length);
        before = index == 0 ? '\0' : text[index - 1];
        after = index < text.Length ? text[index] : '\0';
    }

    // Check if a character is always unbreakable
    public static bool IsUnbreakable(char ch)
    {
        if (ch == 0)
            return false;
        return _unbreakableSet.Contains(ch);
    }

    // Check if a character is part of a word
    public static bool IsWordChar(char ch)
    {
        if (ch == 0)
            return false;

        return !_delimiterSet.Contains(ch) &&
               !_wordBreakSet.Contains(ch) &&
               !_whitespaceSet.Contains(ch) &&
               (ch < 0xF000 || ch > 0xF8FF);
    }

    // Check if characters form a space and breakable combination
    public static bool IsBreakPoint(char ch, char next)
    {
        if (IsBreakable(ch))
        {
            if (!IsWhitespace(ch) &&  // Don't allow breaks between non-spaces (eg: chinese breaking characters)
                    (_neverBreakBeforeSet.Contains(next) || _closingSet.Contains(next)  // Don't break before a char in the never break list
                    ))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        else
        {
            return false;
        }
    }

    // Handle split at breakable point of some kind - or if there is no breakable point, split at the nearest character.
    public static string SplitAtBreak(string text, int index, bool searchLeft, out bool forced)
    {
        forced = false;

        // Force index into valid range
        if (index < 1)
            index = 1;
        if (index >= text.Length)
            index = text.Length - 1;

        // Move the centre to the left when it sits on a breakable character
        if (searchLeft)
        {
            char ch = text[index];
            if (index > 1 && !IsWhitespace(ch) &&
                IsBreakable(text[index]))
            {
                index--;
            }
        }

        // Find a breakable point from the centre...
        int splitPoint;
        for (splitPoint = index; splitPoint < text.Length && splitPoint > 0;)
        {
            char ch2 = text[splitPoint];
            char ch2Next = '\0';
            if (splitPoint + 1 < text.Length)
                ch2Next = text[splitPoint + 1];
            if (IsBreakPoint(ch2, ch2Next))
            {
                if (text.Substring(0, splitPoint).Trim().Length > 0)
                    break;
            }

            if (searchLeft)
                splitPoint--;
            else
                splitPoint++;
        }

        if (splitPoint == text.Length)
            return text; // Whole string fits

        if (splitPoint == 0)
        {
            forced = true;

            if (text.Length == 1)
            {
                // A single breakable character is not a forced split
                if (IsBreakable(text[0]))
                    forced = false;
                return text.Substring(0, index + 1);  // Always return at least one character in the string
            }
            else
            {
                return text.Substring(0, index + 1);  // Always return at least one character in the string
            }
        }

        // Return what ever does fit, even if it's empty
        return text.Substring(0, splitPoint + 1);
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

    // Check in a character is whitespace or would be whitespace once any 
    // special handling and breaking is taken into account.  Basically
    // returns true for any invisible characters.
    public static bool IsWhitespace(char ch)
    {
        return _whitespaceSet.Contains(ch);
    }

    // Check if a character is never a valid split point
    public static bool IsNeverSplitPoint(char ch)
    {
        return _noSplitSet.Contains(ch);
    }

    // Check if a character is a word break character
    public static bool IsWordBreakChar(char ch)
    {
        return _wordBreakSet.Contains(ch);
    }

    public static bool IsBreakable(char ch)
    {
        if (_delimiterSet.Contains(ch) || IsCjk(ch))
        {
            // Any of these characters should take precedence over delimiters

            if (!_noBreakSet.Contains(ch))
            {
                return !_closingSet.Contains(ch);
            }
        }

        // Not a troublesome char
        return false;
    }

    // Check if a char can be included in a "delimiter"
    public static bool IsDelimiterChar(char ch)
    {
        return IsCjk(ch);
    }

    // Check if it's a CJK character
    public static bool IsCjk(char ch)
    {
        for (int i = 0; i < _cjkRanges.Length; i += 2)
        {
            uint code = ch;
            if (code >= _cjkRanges[i] && code <= _cjkRanges[i + 1])
                return true;
        }

        return false;
    }

    // Check if a character can be at the end of a line
    public static bool CanEndLine(char ch)
    {
        return _lineEndSet.Contains(ch);
    }

    // Check if a character is going to be a hyphen point
    public static bool IsHyphenPoint(char ch)
    {
        return _hyphenPointSet.Contains(ch);
    }

    // Check if a character can be included at the start of a line
    public static bool CanStartLine(char ch)
    {
        return _lineStartSet.Contains(ch);
    }

    public static bool IsSpecialBreakClass(char ch)
    {
        switch (LineBreakLookup.GetLineBreakClass(ch))
        {
            case LineBreakClass.BB:
            case LineBreakClass.BK:
            case LineBreakClass.CB:
            case LineBreakClass.CL:
            case LineBreakClass.CM:
            case LineBreakClass.CP:
            case LineBreakClass.CR:
            case LineBreakClass.EX:
            case LineBreakClass.GL:
            case LineBreakClass.HY:
            case LineBreakClass.ID:
                return true;

            default:
                return false;
        }
    }

    public static bool IsBreakOpportunityClass(char ch)
    {
        switch (LineBreakLookup.GetLineBreakClass(ch))
        {
            case LineBreakClass.B:
            case LineBreakClass.BA:
                return true;

            default:
                return false;
        }
    }

    // Count the number of preferred wrap points in a string
    public static int CountWrapPoints(string text)
    {
        int cAct = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (!IsHyphenPoint(text[i]))
            {
                int j;
                for (j = i; j < text.Length; j++)
                {
                    if (IsHyphenPoint(text[j]) && !CanEndLine(text[j]))
                        break;
                }

                cAct++;
                i = j - 1;
            }
        }
        return cAct;
    }

    // Check if a string contains a preferred word wrap point
    public static bool HasWrapPoint(string text)
    {
        foreach (var ch in text)
        {
            if (IsHyphenPoint(ch))
                return true;
        }
        return false;
    }

    // Strip word break chars from a string
    public static string StripWordBreakChars(string text)
    {
        var sb = new StringBuilder();
        foreach (var ch in text)
        {
            if (!IsWordBreakChar(ch))
                sb.Append(ch);
        }
        return sb.ToString();
    }
}
