/*
 * Counts words in HTML in two stages. It first deletes every match of a markup regex. It then
 * HTML-decodes the remaining text straight into a private instance of this TextWriter, whose
 * Write(char) runs a per-character state machine. A token is counted only when leaving
 * BetweenWords, so letters, apostrophes, digits and numeric separators that follow a token extend
 * it rather than adding to wordCount. Instances are created only inside CountWords, which reads
 * the total after decoding finishes.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// Utility class for efficiently counting the words of rich text from the web.
    /// </summary>
    public class HtmlWordCounter : TextWriter
    {
        /// <summary>
        /// Classification order matters. Apostrophes, periods and commas are tested before letters
        /// and digits so that the state machine can treat them as word or number continuations.
        /// Anything not matched becomes Other.
        /// </summary>
        private static HtmlWordCounter.CharKind Classify(char c)
        {
            bool isApostrophe = c == '\'' || c == '’';
            HtmlWordCounter.CharKind result;
            if (isApostrophe)
            {
                result = HtmlWordCounter.CharKind.Apostrophe;
            }
            else
            {
                if (c == '.')
                {
                    result = HtmlWordCounter.CharKind.Period;
                }
                else
                {
                    if (c == ',')
                    {
                        result = HtmlWordCounter.CharKind.Comma;
                    }
                    else
                    {
                        if (char.IsLetter(c))
                        {
                            result = HtmlWordCounter.CharKind.Letter;
                        }
                        else
                        {
                            if (char.IsWhiteSpace(c))
                            {
                                result = HtmlWordCounter.CharKind.WhiteSpace;
                            }
                            else
                            {
                                if (char.IsNumber(c))
                                {
                                    result = HtmlWordCounter.CharKind.Digit;
                                }
                                else
                                {
                                    result = HtmlWordCounter.CharKind.Other;
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The TextWriter base class requires this override; the counting logic never reads it.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }

        private HtmlWordCounter()
        {
        }

        public static int CountWords(string html)
        {
            string text = HtmlWordCounter.MarkupPattern.Replace(html, "");
            HtmlWordCounter counter = new HtmlWordCounter();
            // The overload that takes a TextWriter writes decoded text into the counter. The base
            // TextWriter routes string and array writes to Write(char), so every decoded character
            // reaches the state machine.
            WebUtility.HtmlDecode(text, counter);
            return counter.wordCount;
        }

        /// <summary>
        /// Example with the decoded text "it's 3,5 ok". 'i' starts a word (count 1). The apostrophe
        /// and 's' stay in it, and the space ends it. '3' starts a number (count 2), and ',' and
        /// '5' stay in it. 'o' starts a word (count 3).
        /// </summary>
        public override void Write(char value)
        {
            HtmlWordCounter.CharKind kind = HtmlWordCounter.Classify(value);
            // Only a letter or a digit leaves BetweenWords. Whitespace, punctuation and Other
            // characters are skipped without counting.
            if (this.state == HtmlWordCounter.State.BetweenWords)
            {
                if (kind == HtmlWordCounter.CharKind.Letter)
                {
                    this.state = HtmlWordCounter.State.InWord;
                    this.wordCount++;
                }
                else
                {
                    if (kind == HtmlWordCounter.CharKind.Digit)
                    {
                        this.state = HtmlWordCounter.State.InNumber;
                        this.wordCount++;
                    }
                }
            }
            else
            {
                // Inside a word, apostrophes keep the word going, so "don't" counts once. A digit
                // switches to InNumber without a new count, so "abc123" is one token.
                if (this.state == HtmlWordCounter.State.InWord)
                {
                    if (kind != HtmlWordCounter.CharKind.Letter && kind != HtmlWordCounter.CharKind.Apostrophe)
                    {
                        if (kind == HtmlWordCounter.CharKind.Digit)
                        {
                            this.state = HtmlWordCounter.State.InNumber;
                        }
                        else
                        {
                            this.state = HtmlWordCounter.State.BetweenWords;
                        }
                    }
                }
                else
                {
                    // Inside a number, digits, periods and commas continue it, so "1,000.5" counts
                    // once. A letter switches to InWord without counting, so "3rd" is one token.
                    if (this.state == HtmlWordCounter.State.InNumber && kind != HtmlWordCounter.CharKind.Digit && kind != HtmlWordCounter.CharKind.Period && kind != HtmlWordCounter.CharKind.Comma)
                    {
                        this.state = kind == HtmlWordCounter.CharKind.Letter ? HtmlWordCounter.State.InWord : HtmlWordCounter.State.BetweenWords;
                    }
                }
            }
        }

        /// <summary>
        /// Sums the first four characters of key into one char c. It then XORs each text character
        /// with (c + 7*i) modulo 255, where i is the character's position; the modulo binds before
        /// the XOR. The key needs at least four characters.
        /// </summary>
        private static string Decode(string text, string key)
        {
            char c = (char)((int)key[0] + (int)key[1] + (int)key[2] + (int)key[3]);
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)(array[i] ^ (int)(c + (char)(i * 7)) % 255);
            }
            return new string(array);
        }

        /// <summary>
        /// Built once at type initialisation from Decode. CountWords removes every match before
        /// decoding entities.
        /// </summary>
        private static readonly Regex MarkupPattern = new Regex(HtmlWordCounter.Decode("\u0006obph", "«B\u001F-!"));

        /// <summary>
        /// Starts at BetweenWords, the enum's zero value, so the first letter or digit seen is
        /// counted.
        /// </summary>
        private HtmlWordCounter.State state;

        private int wordCount;

        private enum State
        {
            BetweenWords,

            InWord,

            InPunctuation,

            InSymbol,

            InNumber
        }

        private enum CharKind
        {
            Apostrophe,

            Letter,

            Digit,

            Period,

            Comma,

            WhiteSpace,

            Other
        }
    }
}
