/*
 * Replaces characters that ShouldEscape selects with escape text: control characters, double
 * quote, backslash, apostrophe, angle brackets, ampersand, U+0085, U+2028 and U+2029. Escape walks
 * the input once and copies runs of ordinary characters in bulk. Each selected character gets
 * either a fixed replacement from its switch case or a numeric escape from AppendUnicodeEscape.
 * Unscramble turns the scrambled string arguments into the text that is appended.
 */
using System.Globalization;
using System.Text;

namespace WelreLio.Sys
{
    internal sealed class JsonStringEscaper
    {
        /// <summary>
        /// Appends a fixed prefix, then the character's numeric code formatted with a fixed format
        /// string. The invariant culture keeps the output independent of the current locale.
        /// </summary>
        private static void AppendUnicodeEscape(StringBuilder builder, char c)
        {
            builder.Append(Unscramble(" ö", ".Å7Qé®fr"));
            StringBuilder stringBuilder = builder;
            int charCode = c;
            stringBuilder.Append(charCode.ToString(Unscramble("\u0092Å", ""), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Selects every character below U+0020 plus the nine listed characters. Of the control
        /// characters, only carriage return, tab, newline, backspace and form feed have their own
        /// case in Escape; the rest fall through to AppendUnicodeEscape.
        /// </summary>
        private static bool ShouldEscape(char c)
        {
            return c < ' ' || c == '"' || c == '\\' || c == '\'' || c == '<' || c == '>' || c == '&' || c == '\u0085' || c == '\u2028' || c == '\u2029';
        }

        public static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            // The builder stays null until the first character that needs escaping. runStart and
            // runLength mark the pending slice of unchanged input that has not been copied yet.
            StringBuilder builder = null;
            int runStart = 0;
            int runLength = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (ShouldEscape(c))
                {
                    if (builder == null)
                    {
                        // The capacity is the input length plus five, so one or two short escapes
                        // fit without the builder growing.
                        builder = new StringBuilder(value.Length + 5);
                    }
                    if (runLength > 0)
                    {
                        builder.Append(value, runStart, runLength);
                    }
                    // Trace for "a\"b": 'a' makes runLength 1, then '"' creates the builder,
                    // copies "a", moves runStart to 2 and appends the quote's replacement. 'b'
                    // makes runLength 1 again and is copied after the loop.
                    runStart = i + 1;
                    runLength = 0;
                    switch (c)
                    {
                        case '\r':
                            builder.Append(Unscramble("±\u0086", "q\u00973±¤Ê\tÉ~"));
                            break;
                        case '\t':
                            builder.Append(Unscramble("\u009E½", "F´´\u0013`«Éí\u00162ö5&"));
                            break;
                        case '"':
                            builder.Append(Unscramble("Ìµ", "\u0084\\aN|cää"));
                            break;
                        case '\\':
                            builder.Append(Unscramble("õì", "\n@Y\u0006Ú"));
                            break;
                        case '\n':
                            builder.Append(Unscramble("ÅÎ", "x¦J0\\|=kä"));
                            break;
                        case '\b':
                            builder.Append(Unscramble("¤b", "ÈõÌm\u0096XC"));
                            break;
                        case '\f':
                            builder.Append(Unscramble("Uv", ""));
                            break;
                        default:
                            AppendUnicodeEscape(builder, c);
                            break;
                    }
                    // Skips the runLength increment, so the escaped character itself is never
                    // copied.
                    continue;
                }
                runLength++;
            }
            if (builder == null)
            {
                // Input that needed no escaping is returned as the same string instance, without
                // any allocation.
                return value;
            }
            // Copies the run of unchanged characters that follows the last escape.
            if (runLength > 0)
            {
                builder.Append(value, runStart, runLength);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Sums the first four key characters into a seed. Each text character is then XORed with
        /// (seed + 7 * index) % 255, since % binds tighter than ^. Applying it twice with the same
        /// key restores the input.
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
