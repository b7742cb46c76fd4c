/*
 * Escapes text for use inside a JavaScript string literal, copying safe runs unchanged.
 */
using System.Globalization;
using System.Text;

namespace WelreLio.Logic {

  internal sealed class JsStringEscaper {
    public JsStringEscaper() {
    }
    /// <summary>
    /// Writes a fixed prefix, then the character's numeric code formatted with a fixed format
    /// string under the invariant culture, so output does not vary with locale.
    /// </summary>
    private static void AppendCharAsUnicode(StringBuilder builder, char c) {
      builder.Append(DecodeString("8\u001E", "^\u001BÀ*Ë9c"));
      builder.Append(((int)c).ToString(DecodeString("\u009AÝ", "1\u00823ûOsø"), CultureInfo.InvariantCulture));
    }
    private static bool NeedsEscaping(char c) {
      // Covers control characters below space, both quote kinds, backslash, HTML-significant
      // characters, and the Unicode line breaks U+0085, U+2028 and U+2029.
      return c < ' ' || c == '"' || c == '\\' || c == '\'' || c == '<' || c == '>' || c == '&' || c == 133 || c == 8232 || c == 8233;
    }
    public static string Escape(string value) {
      if (string.IsNullOrEmpty(value))
        return string.Empty;
      // The builder is created only at the first character that needs escaping, so input with
      // nothing to escape allocates nothing.
      StringBuilder builder = null;
      int startIndex = 0;
      int count = 0;
      for (int i = 0; i < value.Length; i++) {
        char c = value[i];
        if (NeedsEscaping(c)) {
          if (builder == null)
            builder = new StringBuilder(value.Length + 5);
          // Flushes the pending run of safe characters, from startIndex for count chars, before
          // appending the escape.
          if (count > 0) {
            builder.Append(value, startIndex, count);
          }
          startIndex = i + 1;
          count = 0;
          switch (c) {
            case '\r':
            builder.Append(DecodeString("\"÷", "ã0\u0096Óf\u008Cló°ïî"));
            break;
            case '\t':
            builder.Append(DecodeString("\u008A©", "RJÑhÎ þ£»"));
            break;
            case '\"':
            builder.Append(DecodeString("\u0080Á", ""));
            break;
            case '\\':
            builder.Append(DecodeString("¹°", ""));
            break;
            case '\n':
            builder.Append(DecodeString("V\u007F", ""));
            break;
            case '\b':
            builder.Append(DecodeString("\u0085\u0082", "Z\u0093\u009CO¢TÁÚCÒ"));
            break;
            case '\f':
            builder.Append(DecodeString("éÚ", "\\qstb9ê"));
            break;
            default:
            // Characters without a dedicated short form get the numeric escape.
            AppendCharAsUnicode(builder, c);
            break;
          }
        }
        else {
          ++count;
        }
      }
      // Nothing needed escaping, so the original instance is returned.
      if (builder == null)
        return value;
      // Copies the trailing safe run after the last escaped character.
      if (count > 0) {
        builder.Append(value, startIndex, count);
      }
      return builder.ToString();
    }
    private static string DecodeString(string value, string key) {
      char seed = (char)(key[0] + key[1] + key[2] + key[3]);
      char[] chars = value.ToCharArray();
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
      }
      return new string(chars);
    }
  }
}
