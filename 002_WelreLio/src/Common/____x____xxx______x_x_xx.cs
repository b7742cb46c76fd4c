/*
 * Holds two text helpers. WordCounter removes MarkupPattern matches, then acts as the TextWriter
 * that WebUtility.HtmlDecode writes into, so each decoded character passes through a small state
 * machine. JavaScriptStringEscaper copies a string in runs and replaces each character that
 * RequiresEscaping flags with a fixed sequence or a code escape. When nothing needs escaping, it
 * returns the input itself. Both classes build their literal strings through their own Decrypt.
 */
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace WelreLio.Common
{
    public class WordCounter : TextWriter
        {
            private enum CharacterKind
            {
                Apostrophe,
                Letter,
                Digit,
                Period,
                Comma,
                Whitespace,
                Other
            }

            private enum ScanState
            {
                Outside,
                InWord,
                Reserved,
                Unknown,
                InNumber
            }

            private static readonly Regex MarkupPattern = new Regex(Decrypt("", "¤N*{õÝñ"));

            /// <summary>
            /// Starts at Outside. wordCount rises only when the scan enters a word or number from
            /// Outside.
            /// </summary>
            private WordCounter.ScanState state;

            private int wordCount;

            /// <summary>
            /// The checks run in order, so both apostrophe forms are classified before IsLetter.
            /// IsNumber accepts any Unicode numeric character, not only 0 to 9.
            /// </summary>
            private static WordCounter.CharacterKind GetCharacterKind(char character)
            {
                if (character == '\'' || character == '\u2019')
                {
                    return WordCounter.CharacterKind.Apostrophe;
                }
                if (character == '.')
                {
                    return WordCounter.CharacterKind.Period;
                }
                if (character == ',')
                {
                    return WordCounter.CharacterKind.Comma;
                }
                if (char.IsLetter(character))
                {
                    return WordCounter.CharacterKind.Letter;
                }
                if (char.IsWhiteSpace(character))
                {
                    return WordCounter.CharacterKind.Whitespace;
                }
                if (char.IsNumber(character))
                {
                    return WordCounter.CharacterKind.Digit;
                }
                return WordCounter.CharacterKind.Other;
            }

            public override Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }
            }

            /// <summary>
            /// Private, so only CountWords creates instances, and each one starts at Outside with
            /// zero words.
            /// </summary>
            private WordCounter()
            {
            }

            /// <summary>
            /// Regex.Replace rejects null text with ArgumentNullException. HtmlDecode writes
            /// through the base TextWriter methods, which end in Write(char), so every decoded
            /// character reaches the state machine.
            /// </summary>
            public static int CountWords(string text)
            {
                string plainText = MarkupPattern.Replace(text, "");
                WordCounter counter = new WordCounter();
                WebUtility.HtmlDecode(plainText, counter);
                return counter.wordCount;
            }

            /// <summary>
            /// Character index is XORed with (seed + 7 × index) % 255, where seed is the sum of the
            /// key's first four characters; the modulo applies before the XOR.
            /// </summary>
            private static string Decrypt(string text, string key)
            {
                char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                char[] characters = text.ToCharArray();
                for (int index = 0; index < characters.Length; index++)
                {
                    characters[index] = (char)(characters[index] ^ (seed + index * 7) % 255);
                }
                return new string(characters);
            }

            /// <summary>
            /// Example: "don't stop 3,500.5 km" counts 4. The d starts a word and the apostrophe
            /// keeps it going. Spaces return to Outside. The 3 starts a number that commas and
            /// periods extend, and k starts the last word.
            /// </summary>
            public override void Write(char value)
            {
                WordCounter.CharacterKind kind = WordCounter.GetCharacterKind(value);
                // Outside a word, only letters and digits start a new one; every other kind leaves
                // the state unchanged.
                if (this.state == WordCounter.ScanState.Outside)
                {
                    if (kind == WordCounter.CharacterKind.Letter)
                    {
                        this.state = WordCounter.ScanState.InWord;
                        this.wordCount++;
                        return;
                    }
                    if (kind == WordCounter.CharacterKind.Digit)
                    {
                        this.state = WordCounter.ScanState.InNumber;
                        this.wordCount++;
                        return;
                    }
                }
                else if (this.state == WordCounter.ScanState.InWord)
                {
                    // Inside a word, a digit switches to a number without counting again, so
                    // "abc123" is one word. Any other kind ends the word.
                    if (kind != WordCounter.CharacterKind.Letter && kind != WordCounter.CharacterKind.Apostrophe)
                    {
                        if (kind == WordCounter.CharacterKind.Digit)
                        {
                            this.state = WordCounter.ScanState.InNumber;
                            return;
                        }
                        this.state = WordCounter.ScanState.Outside;
                        return;
                    }
                }
                else if (this.state == WordCounter.ScanState.InNumber && kind != WordCounter.CharacterKind.Digit && kind != WordCounter.CharacterKind.Period && kind != WordCounter.CharacterKind.Comma)
                {
                    // A letter after digits continues the same word, so "3rd" counts once. Other
                    // kinds, including a space, end it.
                    this.state = kind == WordCounter.CharacterKind.Letter ? WordCounter.ScanState.InWord : WordCounter.ScanState.Outside;
                }
            }
        }
}

namespace WelreLio.Common
{
    internal sealed class JavaScriptStringEscaper
    {
        /// <summary>
        /// Appends a fixed prefix, then the character's code formatted with the format string from
        /// Decrypt under the invariant culture, so the output does not depend on the current
        /// culture.
        /// </summary>
        private static void AppendUnicodeEscape(StringBuilder builder, char character)
        {
            builder.Append(Decrypt("X~", "@\u0002é×h"));
            StringBuilder target = builder;
            int code = character;
            target.Append(code.ToString(Decrypt("½ø", "q\u0097ùÂ\u001C"), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Flags control characters below space, both quote marks, backslash, the HTML-sensitive
        /// &lt;, &gt; and &amp;, and the line-break characters U+0085, U+2028 and U+2029.
        /// </summary>
        private static bool RequiresEscaping(char character)
        {
            return character < ' ' || character == '"' || character == '\\' || character == '\'' || character == '<' || character == '>' || character == '&' || character == '\u0085' || character == '\u2028' || character == '\u2029';
        }

        public static string Escape(string value)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // The builder is created only at the first character that needs escaping; until then,
            // runStart and runLength just track the unchanged prefix.
            StringBuilder builder = null;
            int runStart = 0;
            int runLength = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char character = value[i];
                if (RequiresEscaping(character))
                {
                    if (builder == null)
                    {
                        builder = new StringBuilder(value.Length + 5);
                    }
                    if (runLength > 0)
                    {
                        // Flushes the plain run before the escaped character, then starts a new
                        // run just after it.
                        builder.Append(value, runStart, runLength);
                    }
                    runStart = i + 1;
                    runLength = 0;
                    // Carriage return, tab, newline, backspace, form feed, double quote and
                    // backslash get fixed replacements. Every other flagged character goes to
                    // AppendUnicodeEscape.
                    switch (character)
                    {
                    case '\r':
                        builder.Append(Decrypt("Öã", ""));
                        break;
                    case '\t':
                        builder.Append(Decrypt("GV", "$XB\\cÌN®õ"));
                        break;
                    case '"':
                        builder.Append(Decrypt("¨Ù", ""));
                        break;
                    case '\\':
                        builder.Append(Decrypt("WN", ""));
                        break;
                    case '\n':
                        builder.Append(Decrypt("8\u0005", "\u0014n\u001BÆ¼y\u0084"));
                        break;
                    case '\b':
                        builder.Append(Decrypt("\t>", "Û3Ór\u0099\u00AD¢yüÆË"));
                        break;
                    case '\f':
                        builder.Append(Decrypt("ÆÇ", "Ò\u008E{½©wb!\u000E\u0085Ó¡â"));
                        break;
                    default:
                        AppendUnicodeEscape(builder, character);
                        break;
                    }
                }
                else
                {
                    runLength++;
                }
            }
            // No character needed escaping, so the original instance is returned without copying.
            if (builder == null)
            {
                return value;
            }
            // Example: for "a<b", the a is flushed when < is escaped, and b stays in the trailing
            // run that is appended here.
            if (runLength > 0)
            {
                builder.Append(value, runStart, runLength);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Character i is XORed with (seed + 7i) % 255, where seed is the sum of the key's first
        /// four characters.
        /// </summary>
        private static string Decrypt(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] characters = text.ToCharArray();
            for (int i = 0; i < characters.Length; i++)
            {
                characters[i] = (char)(characters[i] ^ (seed + i * 7) % 255);
            }
            return new string(characters);
        }
    }
}
