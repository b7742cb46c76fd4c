/*
 * Turns HTML into plain text in one pass. Tags are skipped, counting nested angle brackets, and
 * `&...;` entities are decoded through DecodeEntity. The result is then split into lines, each
 * line is trimmed, runs of blank lines become one, and the ends are trimmed. DecodeString is a
 * small XOR transform used here only to build the text for entities that fail to parse.
 */
using System.Net;
using System.Text;

namespace WelreLio._x_______xxx_xxx__x_x_
{
    public class HtmlTextConverter
    {
        /// <summary>
        /// Null input returns null; any other input returns a string, possibly empty.
        /// </summary>
        public static string ToPlainText(string html)
        {
            if (html != null)
            {
                var builder = new StringBuilder("");
                for (int index = 0; index < html.Length; index++)
                {
                    var current = html[index];
                    // Depth counts `<` and `>`, so "<a <b>>" is skipped whole. A tag with no
                    // closing `>` swallows the rest of the input. The loop stops on the closing
                    // `>`, and the outer increment moves past it.
                    if (current == '<')
                    {
                        var depth = 1;
                        index++;
                        for (; index < html.Length; index++)
                        {
                            current = html[index];
                            if (current == '>')
                                depth--;
                            else if (current == '<')
                                depth++;
                            if (depth == 0)
                                break;
                        }
                    }
                    else if (current == '&')
                    {
                        // Collects the characters up to the next `;` or the end of the input.
                        // `entityStart` remembers the position just after `&` so the scan can be
                        // undone.
                        var entity = new StringBuilder("");
                        index++;
                        var entityStart = index;
                        for (; index < html.Length; index++)
                        {
                            current = html[index];
                            if (current == ';')
                                break;
                            entity.Append(current);
                        }

                        var decoded = DecodeEntity(entity.ToString());
                        // When an entity decodes to "&", the following `...;` run is also decoded
                        // and replaces it if it is a real entity. For example, "&amp;lt;" decodes
                        // "amp" to "&", then "lt" to "<", and emits only "<".
                        if (decoded == "&")
                        {
                            var nextEntity = new StringBuilder("");
                            var nextIndex = index + 1;
                            for (; nextIndex < html.Length; nextIndex++)
                            {
                                current = html[nextIndex];
                                if (current == ';')
                                    break;
                                nextEntity.Append(current);
                            }

                            var nextDecoded = DecodeEntity(nextEntity.ToString());
                            if (nextDecoded.Length > 0 && nextDecoded != "&" + nextEntity + ";")
                            {
                                decoded = nextDecoded;
                                index = nextIndex;
                            }
                        }
                        else if (decoded.Length == 0)
                            decoded = DecodeString("?", "\u0088ØâÚíÞ{ê");
                        else if (decoded == "&" + entity + ";")
                        {
                            // no entity: keep the '&' and read on after it
                            decoded = "&";
                            // The outer loop's increment then lands on `entityStart`, so the text
                            // after `&` is scanned normally.
                            index = entityStart - 1;
                        }

                        builder.Append(decoded);
                    }
                    else
                    {
                        builder.Append(current);
                    }
                }

                // The text is split only on '\n'; a trailing '\r' is removed by Trim. For example,
                // "a\n\n\n b" becomes "a\n\nb".
                var lines = builder.ToString().Split('\n');
                builder = new StringBuilder("");

                bool previousBlank = false;
                for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    if (lines[lineIndex].Trim().Length == 0)
                    {
                        if (previousBlank)
                            continue;
                        // The first blank line of a run is kept and the rest are dropped.
                        previousBlank = true;
                    }
                    else
                        previousBlank = false;
                    builder.Append(lines[lineIndex].Trim() + "\n");
                }
                return builder.ToString().Trim();
            }

            return null!;
        }

        /// <summary>
        /// Entities starting with "#" are parsed as numbers, hex after "#x" or "#X", otherwise
        /// decimal. A failed parse returns "", which the caller replaces. Named entities go through
        /// WebUtility.HtmlDecode, which returns unknown names unchanged.
        /// </summary>
        private static string DecodeEntity(string entity)
        {
            if (entity.StartsWith("#"))
            {
                var code = 0;
                // NumberStyles.HexNumber does not accept a "0x" prefix or a sign.
                if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entity.Substring(1), out code)))
                    return "";
                else
                    return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
            }
            else
            {
                return WebUtility.HtmlDecode("&" + entity + ";");
            }
        }

        /// <summary>
        /// XORs each char with (seed + i*7) % 255, where seed is the sum of the key's first four
        /// chars truncated to char. The key must have at least four chars. Running it twice with
        /// the same key gives back the input.
        /// </summary>
        private static string DecodeString(string value, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            return new string(chars);
        }
    }
}
