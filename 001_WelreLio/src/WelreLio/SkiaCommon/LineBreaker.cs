/*
 * Classifies characters for line breaking, word counting and text direction, using character sets
 * that the static constructor builds once from a fixed break-character list, strings decoded by
 * GC, and a table of code point ranges. CanBreakAfter and CanBreakBetween combine break
 * characters, the range table and the no-break sets. FindLineBreak scans from a position, forward
 * or backward, with CanBreakBetween to choose the prefix that ends a line. The separator and
 * word-joiner sets drive CountWords and ContainsSeparator, and the direction helpers call
 * RichTextKit's UnicodeClasses. Only the static constructor fills the sets; every other member
 * only reads them.
 */
using System;
using System.Text;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon;

public static class LineBreaker
{
    /// <summary>
    /// Filled from BreakCharacterList and consulted by CanBreakAfter and IsVisible.
    /// </summary>
    private static System.Collections.Generic.HashSet<char> BreakCharacters;

    private static char[] BreakCharacterList;

    private static System.Collections.Generic.HashSet<char> WhitespaceCharacters;

    private static readonly string WhitespaceText;

    private static System.Collections.Generic.HashSet<char> WordJoinCharacters;

    private static readonly string WordJoinText;

    private static System.Collections.Generic.HashSet<char> LineBreakCharacters;

    private static readonly string LineBreakText;

    private static System.Collections.Generic.HashSet<char> MarkerCharacters;

    private static readonly string MarkerText;

    /// <summary>
    /// Union of the break characters and the whitespace characters, used for word boundaries.
    /// </summary>
    private static System.Collections.Generic.HashSet<char> SeparatorCharacters;

    /// <summary>
    /// Whitespace plus line-break characters.
    /// </summary>
    private static System.Collections.Generic.HashSet<char> BlankCharacters;

    private static System.Collections.Generic.HashSet<char> TerminatorCharacters;

    private static readonly string TerminatorText;

    private static System.Collections.Generic.HashSet<char> NoBreakAfterCharacters;

    private static readonly string NoBreakAfterText;

    private static System.Collections.Generic.HashSet<char> NoBreakBeforeCharacters;

    private static readonly string NoBreakBeforeText;

    private static System.Collections.Generic.HashSet<char> NoBreakCharacters;

    private static readonly string NoBreakText;

    private static readonly string ExtraText;

    /// <summary>
    /// Inclusive lower and upper bounds stored in pairs, which IsCjkCharacter reads two at a time.
    /// </summary>
    private static readonly uint[] CjkRanges;

    /// <summary>
    /// Every text is decoded before the loops below, because the loops copy each decoded character
    /// into its sets.
    /// </summary>
    static LineBreaker()
    {
        BreakCharacters = new System.Collections.Generic.HashSet<char>();
        BreakCharacterList = new char[9]
        {
            ' ', '-', ';', ',', ':', '–', '—', '、', '。'
        };
        WhitespaceCharacters = new System.Collections.Generic.HashSet<char>();
        // The whitespace set also gets the no-break space appended after the decoded part.
        WhitespaceText = GC("₹₴₮\u0011z¨±÷\u009DÇÏ×§'\"'?0{\u0016\u0019b\u001D<3\t XPVZSº£ª´\u009D₺₤", "\u0001bLõüâ²\u0083ë")
             + "\u00A0";
        WordJoinCharacters = new System.Collections.Generic.HashSet<char>();
        WordJoinText = GC("í\u20C8", "ÞDÓÓ`7\u000B");
        LineBreakCharacters = new System.Collections.Generic.HashSet<char>();
        LineBreakText = GC("HfÖ", "eòû\u0014\")ý");
        MarkerCharacters = new System.Collections.Generic.HashSet<char>();
        MarkerText = GC("\u0086îÇ", "\u008Cë\u0086¯Ä¿ðO¬\tb)");
        SeparatorCharacters = new System.Collections.Generic.HashSet<char>();
        BlankCharacters = new System.Collections.Generic.HashSet<char>();
        TerminatorCharacters = new System.Collections.Generic.HashSet<char>();
        TerminatorText = GC("?'>‚\u206A⁼\u2072", "Aí@¡\u0003Â");
        NoBreakAfterCharacters = new System.Collections.Generic.HashSet<char>();
        NoBreakAfterText = GC("\u0080\u0083\u0011\u001Cwàìポブワヤメレ〖〚﹗﹎８ＫＤ＊｣\uFFDEﾣ", "_Ï\u0089ë¡\u001E")
            + GC("}\u0007\u0018ÉÔ_]₳ゅゞ\u3097ガソキﺃﻧﺞￄﾈﻯﻖﻑﻔﻋﻂ﹄﹏﹜", "")
            + GC("_%\uFFDE\u3098゛ゐキウタギカベìðﾆK", "");
        NoBreakBeforeCharacters = new System.Collections.Generic.HashSet<char>();
        NoBreakBeforeText = GC("ÔÙ-'<#\u001B\u0018sH\u009Eóývzⁿ⁇⁗ⅷ≍ゃるんゑるゲゲﻩﻦ\uFFC0ￊￊ\uFFD1ￔ￨￥￨￢＞）Ｒｋｃ", "9ô5\u0092±#jfÞ")
            + GC("\u0083\u0080\u009C\u0099\u0084þó\u008E§C_\u20FC⃢Ý\".‱:〠〪〩〨〨き\u3040た﹩﹑﹕﹝︭︥ﻑﻙﻅﻍﻉ\uFEFEﻷﻨﾺￋￅ\uFFDEￍￅ\uFFFAﻚﻋﻀ︾︷﹐﹕﹉８ｰｮ～", "Ùn\u0092Ç")
            + GC("", "g-\u0012¬ê!\u009BA\u00ADÎ@\u0088;")
            + GC("ゟ\u3097れブポ〠〫〺すあきえじえ〲りゑ゜ェギろぶべゃゅょわ㇐㇖㇜㇆㇈ㆶㆼㆦㆠㆦ㆜㆖ㆈㆆㅼㅶゕガ", "")
            + GC("\u2069〠ₔを", "I~¹÷\u0013â¨")
            + GC("ow\u007FE⁐S‽¡⃀¯⃟", "ÏÎnC\u0095b5ªM")
            + GC("ろぼ¾°¾", "|f6]p\"\u0080÷")
            + GC("ァ\u0084", "c\u0008\u0018 â÷Ë£¿@Âæ");
        NoBreakCharacters = new System.Collections.Generic.HashSet<char>();
        NoBreakText = GC("\u20C6ベヅネ", "Ùêb¼\u000Ck¯Í>éV");
        ExtraText = GC("⃭‧", "Çégà¨§\u0018&:");
        CjkRanges = new uint[]
        {
            19968u, 25343u, 25344u, 30719u, 30720u, 36095u, 36096u, 40959u, 13312u, 19903u,
            131072u, 136703u, 136704u, 143615u, 143616u, 148991u, 148992u, 155903u, 155904u, 161279u,
            161280u, 168191u, 168192u, 173791u, 173824u, 177983u, 177984u, 178207u, 178208u, 183983u,
            183984u, 191471u, 63744u, 64255u
        };
        // Break characters also go into the separator set, so CountWords ends a word at them.
        for (var i = 0; i < BreakCharacterList.Length; i++)
        {
            var value = BreakCharacterList[i];
            BreakCharacters.Add(value);
            SeparatorCharacters.Add(value);
        }

        // Each whitespace character goes into three sets: whitespace, separator and blank.
        foreach (var whitespace in WhitespaceText)
        {
            WhitespaceCharacters.Add(whitespace);
            SeparatorCharacters.Add(whitespace);
            BlankCharacters.Add(whitespace);
        }
        foreach (var joiner in WordJoinText)
        {
            WordJoinCharacters.Add(joiner);
        }
        // Line breaks are added to the blank set here, but this loop does not add them to the
        // separator set.
        foreach (var lineBreak in LineBreakText)
        {
            LineBreakCharacters.Add(lineBreak);
            BlankCharacters.Add(lineBreak);
        }
        foreach (var marker in MarkerText)
        {
            MarkerCharacters.Add(marker);
        }
        foreach (var noBreakAfter in NoBreakAfterText)
        {
            NoBreakAfterCharacters.Add(noBreakAfter);
        }
        foreach (var noBreakBefore in NoBreakBeforeText)
        {
            NoBreakBeforeCharacters.Add(noBreakBefore);
        }
        foreach (var noBreak in NoBreakText)
        {
            NoBreakCharacters.Add(noBreak);
        }
        foreach (var terminator in TerminatorText)
        {
            TerminatorCharacters.Add(terminator);
        }
    }

    /// <summary>
    /// Keeps, in order, each character that IsNeutralDirection rejects. A European digit (class EN)
    /// is dropped because EN starts the first neutral range. An empty string gives an empty result.
    /// </summary>
    public static string RemoveNeutralCharacters(string text)
    {
        var stringBuilder = new StringBuilder();
        foreach (var character in text)
        {
            if (!IsNeutralDirection(character))
            {
                stringBuilder.Append(character);
            }
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// The index is clamped only from above, so it must not be negative. '\0' marks a missing
    /// neighbour. For "ab", index 2 gives 'b' and '\0', and index 0 gives '\0' and 'a'.
    /// </summary>
    public static void GetAdjacentCharacters(string text, int index, out char previous, out char next)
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

    /// <summary>
    /// The seed is the sum of the key's first four characters, so the key needs at least four. Each
    /// character is XORed with (seed + 7i) mod 255, so applying GC twice with the same key returns
    /// the input.
    /// </summary>
    private static string GC(string data, string key)
    {
        char seed = (char)(key[0] + key[1] + key[2] + key[3]);
        var array = data.ToCharArray();
        for (var i = 0; i < array.Length; i++)
        {
            array[i] = (char)(array[i] ^ ((seed + i * 7) % 255));
        }
        return new string(array);
    }

    /// <summary>
    /// '\0' is the no-neighbour value from GetAdjacentCharacters, so it is never a terminator.
    /// </summary>
    public static bool IsTerminator(char character)
    {
        if (character == '\0')
        {
            return false;
        }
        return TerminatorCharacters.Contains(character);
    }

    /// <summary>
    /// Break characters such as '-', whitespace, line breaks and codes 61440 through 63743 count as
    /// not visible.
    /// </summary>
    public static bool IsVisible(char character)
    {
        if (character == '\0')
        {
            return false;
        }
        return !BreakCharacters.Contains(character) && !WhitespaceCharacters.Contains(character)
               && !LineBreakCharacters.Contains(character) && (character < 61440
                                                               || character > 63743);
    }

    /// <summary>
    /// A break needs CanBreakAfter(current). Unless current is a line break, next must also be in
    /// neither NoBreakBefore nor NoBreak.
    /// </summary>
    public static bool CanBreakBetween(char current, char next)
    {
        if (CanBreakAfter(current))
        {
            if (!IsLineBreak(current))
            {
                if (NoBreakBeforeCharacters.Contains(next)
                    || NoBreakCharacters.Contains(next))
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clamps position into 1..Length-1 and returns the prefix that ends at the chosen break
    /// character. For "ab cd" at position 3, a forward search finds no break and returns the whole
    /// text. A backward search reaches the space at index 2 (if 'c' is in no no-break set) and
    /// returns "ab ". isForced is set when the backward search finds no break.
    /// </summary>
    public static string FindLineBreak(string text, int position, bool searchBackward, out bool isForced)
    {
        isForced = false;
        if (position < 1)
        {
            position = 1;
        }
        if (position >= text.Length)
        {
            position = text.Length - 1;
        }
        // When searching backward, a breakable character at the start position is skipped, so an
        // earlier break is found.
        if (searchBackward && position > 1
            && !IsLineBreak(text[position])
            && CanBreakAfter(text[position]))
        {
            position--;
        }
        var breakIndex = position;
        while (breakIndex < text.Length && breakIndex > 0)
        {
            var next = '\0';
            if (breakIndex + 1 < text.Length)
            {
                next = text[breakIndex + 1];
            }
            // The Trim check rejects a break whose preceding text is only whitespace.
            if (CanBreakBetween(text[breakIndex], next)
             && text.Substring(0, breakIndex).Trim().Length > 0)
            {
                break;
            }

            if (searchBackward)
            {
                breakIndex--;
                continue;
            }
            breakIndex++;
        }
        if (breakIndex == text.Length)
        {
            return text;
        }
        // Only a backward search can end at 0. It then cuts at position. One-character text clamps
        // position to 0 and is forced unless that character allows a break after it.
        if (breakIndex == 0)
        {
            isForced = true;
            if (text.Length == 1
                && CanBreakAfter(text[0]))
            {
                isForced = false;
            }
            return text.Substring(0, position + 1);
        }
        return text.Substring(0, breakIndex + 1);
    }

    /// <summary>
    /// True for an empty string, since no character fails.
    /// </summary>
    public static bool IsLineBreak(string text)
    {
        foreach (var character in text)
        {
            if (!IsLineBreak(character))
            {
                return false;
            }
        }
        return true;
    }

    public static bool IsLineBreak(char character)
    {
        return LineBreakCharacters.Contains(character);
    }

    public static bool IsMarker(char character)
    {
        return MarkerCharacters.Contains(character);
    }

    public static bool IsWhitespace(char character)
    {
        return WhitespaceCharacters.Contains(character);
    }

    /// <summary>
    /// The character must be a break character or fall in the range table, and also be in neither
    /// NoBreakAfter nor NoBreak.
    /// </summary>
    public static bool CanBreakAfter(char character)
    {
        if (BreakCharacters.Contains(character) || IsCjkCharacter(character))
        {
            if (!NoBreakAfterCharacters.Contains(character))
            {
                return !NoBreakCharacters.Contains(character);
            }
        }
        return false;
    }

    public static bool IsCjk(char character)
    {
        return IsCjkCharacter(character);
    }

    /// <summary>
    /// Linear scan over the bound pairs. Code 19968 matches the first pair, while 40960 lies just
    /// past it and matches no pair, so it returns false.
    /// </summary>
    public static bool IsCjkCharacter(char character)
    {
        for (var i = 0; i < CjkRanges.Length; i += 2)
        {
            var codePoint = (int)character;
            if (codePoint >= CjkRanges[i] && codePoint <= CjkRanges[i + 1])
            {
                return true;
            }
        }
        return false;
    }

    public static bool IsWordJoiner(char character)
    {
        return WordJoinCharacters.Contains(character);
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
    /// Relies on the declared order of RichTextKit's Directionality enum, testing the spans EN
    /// through BN and B through ON.
    /// </summary>
    public static bool IsNeutralDirection(char character)
    {
        var direction = UnicodeClasses.Directionality(character);
        if ((direction >= Directionality.EN && direction <= Directionality.BN)
            || (direction >= Directionality.B && direction <= Directionality.ON))
        {
            return true;
        }

        return false;
    }

    public static bool IsRightToLeft(char character)
    {
        var direction = UnicodeClasses.Directionality(character);
        if (direction >= Directionality.R && direction <= Directionality.AL)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A word starts at a non-separator and runs on through separators that are also word joiners.
    /// "a, b" counts 2, and empty text counts 0.
    /// </summary>
    public static int CountWords(string text)
    {
        var wordCount = 0;
        for (int i = 0; i < text.Length; i++)
        {
            if (!IsSeparator(text[i]))
            {
                var j = i;
                for (; j < text.Length; j++)
                {
                    var character = text[j];
                    if (IsSeparator(character) && !IsWordJoiner(character))
                    {
                        break;
                    }
                }
                wordCount++;
                // j - 1 makes the outer i++ land on the ending separator, which the outer test
                // then skips.
                i = j - 1;
            }
        }
        return wordCount;
    }

    public static bool ContainsSeparator(string text)
    {
        for (int i = 0; i < text.Length; i++)
        {
            if (IsSeparator(text[i]))
            {
                return true;
            }
        }
        return false;
    }
}
