/*
 * Counts words in markup text. CountWords deletes every MarkupRegex match, then HTML-decodes the
 * rest straight into a private TextWriter instance. Each decoded character reaches Write(char),
 * which classifies it with GetCharKind and drives a small state machine that adds one to
 * _wordCount whenever a word or number begins.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WelreLio.Sys
{
    public class WordCounter : TextWriter
    {
        private enum CharKind
        {
            Apostrophe,
            Letter,
            Digit,
            Period,
            Comma,
            Whitespace,
            Other
        }
        private enum State
        {
            Outside,
            InWord,
            InPunctuation,
            InWhitespace,
            InNumber
        }

        /// <summary>
        /// Starts at Outside, the enum's default value, on every new instance. Only Outside, InWord
        /// and InNumber are ever assigned.
        /// </summary>
        private State _state;
        private int _wordCount;
        private static readonly Regex MarkupRegex = new(Unscramble("\\IDJB", "à\u000Eg\nx\u0089"));
        /// <summary>
        /// Apostrophe, period and comma are tested before letters, and whitespace before numbers.
        /// The right single quotation mark also counts as an apostrophe, so "it’s" stays one word.
        /// </summary>
        private static CharKind GetCharKind(char c)
        {
            if (c == '\'' || c == '\u2019')
            {
                return CharKind.Apostrophe;
            }
            if (c == '.')
            {
                return CharKind.Period;
            }
            if (c == ',')
            {
                return CharKind.Comma;
            }
            if (char.IsLetter(c))
            {
                return CharKind.Letter;
            }
            if (char.IsWhiteSpace(c))
            {
                return CharKind.Whitespace;
            }
            if (char.IsNumber(c))
            {
                return CharKind.Digit;
            }
            return CharKind.Other;
        }

        /// <summary>
        /// Required by TextWriter; the counter stores no text, so it has no effect on counting.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;

        /// <summary>
        /// Private, so CountWords is the only way to get a counter, and each call starts from a
        /// fresh state and a zero count.
        /// </summary>
        private WordCounter(){}

        public static int CountWords(string html)
        {
            var plainText = MarkupRegex.Replace(html, "");
            WordCounter counter = new WordCounter();
            // Decodes into the counter instead of returning a string, so entities such as &amp;
            // are counted as the characters they stand for.
            WebUtility.HtmlDecode(plainText, counter);
            return counter._wordCount;
        }

        /// <summary>
        /// Worked trace for "It's 3.5 km". "It's" is one word because the apostrophe keeps InWord,
        /// and the space returns to Outside. '3' counts a second word, and '.' and '5' stay
        /// InNumber. "km" counts a third, for a total of 3. "abc123def" counts 1, since word and
        /// number switch states without counting. "e.g" counts 2, since the period ends the word.
        /// </summary>
        public override void Write(char value)
        {
            var kind = GetCharKind(value);
            if (_state == State.Outside)
            {
                if (kind == CharKind.Letter)
                {
                    _state = State.InWord;
                    _wordCount++;
                    return;
                }
                else if (kind == CharKind.Digit)
                {
                    _state = State.InNumber;
                    _wordCount++;
                    return;
                }
            }
            else if (_state == State.InWord)
            {
                if (kind != CharKind.Letter && kind != CharKind.Apostrophe)
                {
                    if (kind == CharKind.Digit)
                    {
                        _state = State.InNumber;
                        return;
                    }
                    _state = State.Outside;
                    return;
                }
            }
            else if (_state == State.InNumber && kind != CharKind.Digit && kind != CharKind.Period && kind != CharKind.Comma)
            {
                _state = kind == CharKind.Letter ? State.InWord : State.Outside;
                return;
            }
        }

        /// <summary>
        /// The same XOR scheme as in the other files: a seed from the sum of the first four key
        /// characters, then each character XORed with (seed + 7 * index) % 255.
        /// </summary>
        private static string Unscramble(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }
    }
}
