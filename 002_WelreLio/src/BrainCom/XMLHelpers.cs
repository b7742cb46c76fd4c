/*
 * Escapes the characters RequiresEncoding flags in a single scan. JavaScriptStringEncode copies
 * unflagged stretches in bulk and replaces each flagged character with a fixed sequence for that
 * character, or through AppendCharAsUnicode. Decrypt produces every replacement text and format
 * string at call time.
 */
using System.Globalization;
using System.Text;

namespace WelreLio.BrainCom
{
    internal sealed class XMLHelpers
    {
        public static string JavaScriptStringEncode(string value)
        {
            // Null and empty input both give string.Empty.
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Created only at the first flagged character, so input needing no change is returned
            // as the same instance.
            StringBuilder builder = null;
            int startIndex = 0;
            int count = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (!RequiresEncoding(c))
                {
                    count++;
                    continue;
                }

                if (builder == null)
                    builder = new StringBuilder(value.Length + 5);
                // Flushes the pending stretch of plain characters before the replacement, and
                // startIndex then moves past the flagged one. For a"b, 'a' is flushed at the quote
                // and 'b' by the tail append after the loop.
                if (count > 0)
                    builder.Append(value, startIndex, count);
                startIndex = i + 1;
                count = 0;

                switch (c)
                {
                    case '\r':
                        builder.Append(Decrypt("4\u001D", ""));
                        break;
                    case '\t':
                        builder.Append(Decrypt("ET", ""));
                        break;
                    case '"':
                        builder.Append(Decrypt("\u0013t", "ç¡\u0080E?©ûÓÖ"));
                        break;
                    case '\\':
                        builder.Append(Decrypt("\u0007>", "¾)¥ÍÎ¦\u000C,\u0080WË"));
                        break;
                    case '\n':
                        builder.Append(Decrypt("Äñ", "ÜÞ\u001D¿'\u0010"));
                        break;
                    case '\b':
                        builder.Append(Decrypt("¯\u0098", "Ë¦¥Ûp£\u0015~DB\u008CÖB»"));
                        break;
                    case '\f':
                        builder.Append(Decrypt(":\u000B", "ZÚAï\u000C×\u0088É\u0008\u000B®¼"));
                        break;
                    // Flagged characters with no case of their own go through AppendCharAsUnicode:
                    // the apostrophe, angle brackets, ampersand, the remaining control characters
                    // and the three separators.
                    default:
                        AppendCharAsUnicode(builder, c);
                        break;
                }
            }

            if (builder == null)
                return value;
            if (count > 0)
                builder.Append(value, startIndex, count);
            return builder.ToString();
        }

        private static void AppendCharAsUnicode(StringBuilder builder, char c)
        {
            // Appends a prefix and then the character's numeric code, formatted with a fixed
            // format string under the invariant culture so the output does not depend on the
            // current culture.
            builder.Append(Decrypt("Öä", "`\\þÎ®]½\u0087É¸"));
            int code = c;
            builder.Append(code.ToString(Decrypt("¿ú", "UÁÜÓ?rñã»Õ"), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Flags every character below U+0020, plus the quote, backslash, apostrophe, '&lt;',
        /// '&gt;', '&amp;', U+0085, U+2028 and U+2029.
        /// </summary>
        private static bool RequiresEncoding(char c)
        {
            return c < ' ' || c == '"' || c == '\\' || c == '\'' || c == '<' || c == '>' || c == '&'
                || c == '\u0085' || c == '\u2028' || c == '\u2029';
        }

        /// <summary>
        /// Same scheme as Convert in XMLCleaner: the key is the sum of pass's first four
        /// characters, and each character is XORed with (key + 7·i) mod 255.
        /// </summary>
        private static string Decrypt(string text, string pass)
        {
            char key = (char)(pass[0] + pass[1] + pass[2] + pass[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (key + i * 7) % 255);
            }
            return new string(chars);
        }
    }
}
