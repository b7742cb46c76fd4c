/*
 * Counts words in HTML by removing matches of a decoded tag pattern and then HTML-decoding the
 * rest into this TextWriter, so each decoded character passes through Write. Write runs a small
 * state machine. A word or number is counted when a letter or digit starts it from the None state.
 * Letters and apostrophes continue a word, while digits, periods and commas continue a number, and
 * any other character ends either one. Only the state and the count are kept, never the text.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WelreLio._x_______xxx_xxx__x_x_;

public class WordCounter : TextWriter
{
    private enum CharKind
    {
        Apostrophe, Letter, Digit, Period, Comma, WhiteSpace, Other
    }

    private enum State
    {
        None, InWord, InPunctuation, InWhiteSpace, InNumber
    }

    private static readonly Regex TagPattern = new Regex(DecodeString("\t\u0012iuo", "cÕ@»u@Ks#í\u0007\u0090\u0091"));

    private State state;

    private int wordCount;

    private static CharKind Classify(char ch)
    {
        if (ch == '\'' || ch == '’')
        {
            return CharKind.Apostrophe;
        }

        if (ch == '.')
        {
            return CharKind.Period;
        }

        if (ch == ',')
        {
            return CharKind.Comma;
        }

        if (char.IsLetter(ch))
        {
            return CharKind.Letter;
        }

        if (char.IsWhiteSpace(ch))
        {
            return CharKind.WhiteSpace;
        }

        if (char.IsNumber(ch))
        {
            return CharKind.Digit;
        }

        return CharKind.Other;
    }

    public override Encoding Encoding => Encoding.UTF8;

    private WordCounter()
    {
    }

    /// <summary>
    /// Each call uses a fresh instance, so the state starts at None and the count at zero. The
    /// private constructor allows no other use.
    /// </summary>
    public static int CountWords(string html)
    {
        string input = TagPattern.Replace(html, "");
        WordCounter counter = new WordCounter();
        WebUtility.HtmlDecode(input, counter);
        return counter.wordCount;
    }

    /// <summary>
    /// Example: "it's 3.5 cats" counts 3. The apostrophe stays inside "it's", ".5" stays inside the
    /// number, and each space ends the current token. Switching between letters and digits changes
    /// state without counting, so "abc123" is one word.
    /// </summary>
    public override void Write(char value)
    {
        CharKind kind = Classify(value);
        if (state == State.None)
        {
            if (kind == CharKind.Letter)
            {
                state = State.InWord;
                wordCount++;
            }
            else if (kind == CharKind.Digit)
            {
                state = State.InNumber;
                wordCount++;
            }
        }
        else if (state == State.InWord)
        {
            if (kind == CharKind.Letter || kind == CharKind.Apostrophe)
            {
                return;
            }

            if (kind == CharKind.Digit)
            {
                state = State.InNumber;
            }
            else
            {
                // Any other kind ends the word, so "well-known" counts as two words.
                state = State.None;
            }
        }
        else if (state == State.InNumber && kind != CharKind.Digit && kind != CharKind.Period && kind != CharKind.Comma)
        {
            state = kind == CharKind.Letter ? State.InWord : State.None;
        }
    }

    private static string DecodeString(string text, string key)
    {
        char seed = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = (char)(chars[i] ^ (char)(((seed + i * 7) % 255)));
        }

        return new string(chars);
    }
}
