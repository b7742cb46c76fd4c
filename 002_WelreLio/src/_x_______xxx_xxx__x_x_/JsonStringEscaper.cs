/*
 * Escapes a string by copying runs of characters that need no change and putting decoded
 * replacement text in place of control characters, the double quote, backslash, apostrophe, angle
 * brackets, ampersand, U+0085, U+2028 and U+2029. EscapeString scans the input once and tests each
 * character with NeedsEscaping. It creates a StringBuilder only at the first character that needs
 * replacing, so input with nothing to escape comes back as the same instance. Named control
 * characters get fixed replacements, and every other flagged character goes through
 * AppendUnicodeEscape, which writes its numeric code. All literal text is produced at run time by
 * DecodeString.
 */
using System.Globalization;
using System.Text;

namespace WelreLio._x_______xxx_xxx__x_x_;

internal sealed class JsonStringEscaper
{
    /// <summary>
    /// Writes a decoded prefix and then the character's UTF-16 code, formatted with a decoded
    /// format string under the invariant culture so the output does not depend on the current
    /// locale.
    /// </summary>
    private static void AppendUnicodeEscape(StringBuilder builder, char ch)
    {
        builder.Append(DecodeString("\0\u0016", "v\u0001úéð®\u001Fe"));
        StringBuilder stringBuilder = builder;
        int code = ch;
        stringBuilder.Append(code.ToString(DecodeString("\u009FÚ", "\u009EÂR4\u0003 ç¬Æ."), CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Each output char is the input char XORed with (seed + i * 7) % 255, where seed is the sum of
    /// the first four key chars truncated to 16 bits. Running it again with the same key gives back
    /// the input.
    /// </summary>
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

    /// <summary>
    /// Covers every character below U+0020 as well as the listed characters, so the default branch
    /// in EscapeString handles all control characters that have no case of their own.
    /// </summary>
    private static bool NeedsEscaping(char ch)
    {
        return ch < ' ' || ch == '"' || ch == '\\' || ch == '\'' || ch == '<' || ch == '>' || ch == '&' || ch == '\u0085' || ch == '\u2028' || ch == '\u2029';
    }

    public static string EscapeString(string value)
    {
        // Null and empty input both give an empty string, so callers never receive null.
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // startIndex marks the start of the current unchanged run and pendingLength its length.
        // The run is flushed before each replacement and once more after the loop. Example: for
        // ab"c, "ab" is flushed at index 2, the quote's replacement is appended, and "c" is
        // flushed at the end.
        StringBuilder stringBuilder = null;
        int startIndex = 0;
        int pendingLength = 0;
        for (int i = 0; i < value.Length; i++)
        {
            char ch = value[i];
            if (NeedsEscaping(ch))
            {
                if (stringBuilder == null)
                {
                    stringBuilder = new StringBuilder(value.Length + 5);
                }

                if (pendingLength > 0)
                {
                    stringBuilder.Append(value, startIndex, pendingLength);
                }

                // The run restarts after the flagged character, because that character is replaced
                // rather than copied.
                startIndex = i + 1;
                pendingLength = 0;
                switch (ch)
                {
                    case '\r':
                        stringBuilder.Append(DecodeString("dM", "2+Z\u0080Þéè-w\u0080"));
                        break;
                    case '\t':
                        stringBuilder.Append(DecodeString("Îí", "±\u0081)6aGk6°ØÞ\u008Fµ"));
                        break;
                    case '"':
                        stringBuilder.Append(DecodeString("=J", "\u0094KM491\u009F"));
                        break;
                    case '\\':
                        stringBuilder.Append(DecodeString("÷î", "v¡o$6-\u0084ue"));
                        break;
                    case '\n':
                        stringBuilder.Append(DecodeString("hU", "ä\u0017fÑÑk´&î"));
                        break;
                    case '\b':
                        stringBuilder.Append(DecodeString("ýÊ", ""));
                        break;
                    case '\f':
                        stringBuilder.Append(DecodeString("tI", "d8JAWZ\tYÅ"));
                        break;
                    // Reached by flagged characters that have no case here, such as the other
                    // control characters, the apostrophe, < > &, and the three line separators.
                    default:
                        AppendUnicodeEscape(stringBuilder, ch);
                        break;
                }
            }
            else
            {
                pendingLength++;
            }
        }

        if (stringBuilder == null)
        {
            // No character needed escaping, so the original string is returned without being
            // copied.
            return value;
        }

        if (pendingLength > 0)
        {
            stringBuilder.Append(value, startIndex, pendingLength);
        }

        return stringBuilder.ToString();
    }
}
