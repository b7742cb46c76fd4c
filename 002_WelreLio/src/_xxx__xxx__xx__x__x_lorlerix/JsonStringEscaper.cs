/*
 * Escapes text for embedding in a JSON string literal. Escape scans the input once, copies runs of
 * ordinary characters in bulk, and appends a replacement for each character that NeedsEscape
 * flags. It creates a StringBuilder only when the first such character appears. Replacement texts
 * are produced by Decode on every call. Flagged characters without a dedicated case go through
 * AppendUnicodeEscape.
 */
using System.Runtime.CompilerServices;
using System.Text;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// Utility class for efficiently escaping strings for JSON.
    /// </summary>
    internal sealed class JsonStringEscaper
    {
        /// <summary>
        /// Appends a Decode-produced prefix, then the character's numeric code formatted with a
        /// Decode-produced format string. Invariant culture keeps the output independent of the
        /// current culture.
        /// </summary>
        private static void AppendUnicodeEscape(StringBuilder builder, char c)
        {
            builder.Append(JsonStringEscaper.Decode("-\r", "zRéº©¡Z\t"));
            StringBuilder stringBuilder = builder;
            int charCode = (int)c;
            stringBuilder.Append(charCode.ToString(JsonStringEscaper.Decode("*m", "wyøh"), global::System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Flags every control character below space, double and single quotes, backslash, angle
        /// brackets, ampersand, and U+0085, U+2028 and U+2029.
        /// </summary>
        private static bool NeedsEscape(char c)
        {
            return c < ' ' || c == '"' || c == '\\' || c == '\'' || c == '<' || c == '>' || c == '&' || c == '\u0085' || c == '\u2028' || c == '\u2029';
        }

        public static string Escape(string value)
        {
            // Null and empty input both return string.Empty.
            bool isEmpty = string.IsNullOrEmpty(value);
            string result;
            if (isEmpty)
            {
                result = string.Empty;
            }
            else
            {
                // start and length describe the current run of characters to copy unchanged.
                // Example with the input a"b: 'a' makes length 1. The quote at i=1 flushes "a",
                // sets start to 2 and appends its replacement. 'b' makes length 1 and is appended
                // after the loop.
                StringBuilder stringBuilder = null;
                int start = 0;
                int length = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    if (JsonStringEscaper.NeedsEscape(c))
                    {
                        if (stringBuilder == null)
                        {
                            // The capacity is only a starting guess of the input length plus 5;
                            // the builder grows as replacements are added.
                            stringBuilder = new StringBuilder(value.Length + 5);
                        }
                        // The pending run is flushed before the replacement so the characters keep
                        // their original order.
                        if (length > 0)
                        {
                            stringBuilder.Append(value, start, length);
                        }
                        start = i + 1;
                        length = 0;
                        // Carriage return, tab, double quote, backslash, newline, backspace and
                        // form feed each get a dedicated replacement. Every other flagged
                        // character, such as '<' or U+2028, takes the default path.
                        switch (c)
                        {
                            case '\r':
                                stringBuilder.Append(JsonStringEscaper.Decode("÷À", ""));
                                break;
                            case '\t':
                                stringBuilder.Append(JsonStringEscaper.Decode("t[", ""));
                                break;
                            case '"':
                                stringBuilder.Append(JsonStringEscaper.Decode("%¢", "ãn¼jf\u009F\u0007?ë"));
                                break;
                            case '\\':
                                stringBuilder.Append(JsonStringEscaper.Decode("õì", "áÐÛ\u001B\u0097û\u0084nT"));
                                break;
                            case '\n':
                                stringBuilder.Append(JsonStringEscaper.Decode("Dq", "JþØõ\u001B"));
                                break;
                            case '\b':
                                stringBuilder.Append(JsonStringEscaper.Decode("AF", "µÂ2r\u001C\u008D"));
                                break;
                            case '\f':
                                stringBuilder.Append(JsonStringEscaper.Decode("\u0083\u0080", "ïi\u0090õ\u001DxX"));
                                break;
                            default:
                                JsonStringEscaper.AppendUnicodeEscape(stringBuilder, c);
                                break;
                        }
                    }
                    else
                    {
                        length++;
                    }
                }
                // When no character needed escaping, the original instance is returned without
                // allocating.
                if (stringBuilder == null)
                {
                    result = value;
                }
                else
                {
                    // Appends the run that follows the last escaped character.
                    if (length > 0)
                    {
                        stringBuilder.Append(value, start, length);
                    }
                    result = stringBuilder.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Same transform as the other Decode helpers: c is the sum of the first four key
        /// characters, and each character is XORed with (c + 7*i) % 255.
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
    }
}
