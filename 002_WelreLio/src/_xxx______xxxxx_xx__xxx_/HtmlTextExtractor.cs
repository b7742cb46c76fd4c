/*
 * Converts an HTML string to plain text in a single left-to-right pass: characters inside angle
 * brackets are dropped, character references between '&' and ';' are decoded through DecodeEntity,
 * and all other characters are copied. A second pass trims every line and collapses runs of blank
 * lines into one. The literal strings it compares, appends and wraps around entity names are
 * produced at run time by the private Decrypt helper.
 */
using System;
using System.Text;
using System.Net;

namespace WelreLio._xxx______xxxxx_xx__xxx_
{
    public class HtmlTextExtractor
    {

        /// <summary>
        /// Returns null for null input; an empty string yields an empty result.
        /// </summary>
        public static String GetText(String html)
        {
            if (html != null)
            {
                var builder = new StringBuilder("");
                for (var i = 0; i < html.Length; i++)
                {
                    var c = html[i];
                    if (c == '<') // ignore any sub-tags, script-data etc.
                    {
                        // Nested brackets are counted so that the skip ends at the matching '>'.
                        // For "<a<b>>x" depth goes 1, 2, 1, 0, and only 'x' is kept. An unclosed
                        // tag consumes the rest of the input.
                        int depth = 1;
                        i++;
                        for (; i < html.Length; i++)
                        {
                            c = html[i];
                            if (c == '>')
                                depth--;
                            else if (c == '<')
                                depth++;

                            if (depth == 0)
                                break;
                        }
                    } else if (c == '&') {
                        // Collects the entity name up to ';' and leaves i on that ';'. Without a
                        // ';' the rest of the input becomes the name.
                        var entity = new StringBuilder("");
                        i++;
                        for (; i < html.Length; i++) {
                            c = html[i];
                            if (c == ';') {
                                break;
                            }

                            entity.Append(c);
                        }

                        var decoded = DecodeEntity(entity.ToString());
                        // On this particular decoded value, the characters after the ';' up to the
                        // next ';' are decoded as well. If that gives a non-empty result, it
                        // replaces the first one and i jumps to the second ';'.
                        if (decoded == Decrypt("\u0088", "ïíôÛ\u000BÝ\u009Bó·g")) {
                            var nextEntity = new StringBuilder("");
                            var j = i + 1;
                            for (; j < html.Length; j++) {
                                c = html[j];
                                if (c == ';') {
                                    break;
                                }

                                nextEntity.Append(c);
                            }

                            var nextDecoded = DecodeEntity(
                                    nextEntity.ToString());
                            if (nextDecoded.Length > 0) {
                                decoded = nextDecoded;
                                i = j;
                            }
                        }
                        else if (decoded.Length == 0) {
                            // Names that decode to nothing are replaced by this fallback.
                            decoded = Decrypt("\u0011", "");
                        }
                        builder.Append(decoded);

                    } else {
                        builder.Append(c);
                    }
                }

                // clean up extra whitespace and empty lines
                var lines = builder.ToString().Split('\n');
                // The lastLineEmpty flag keeps one blank line out of each run. For example,
                // "a\n\n\n b" becomes "a", one blank line, then "b".
                builder = new StringBuilder("");
                var lastLineEmpty = false;
                for (var lineIndex = 0; lineIndex < lines.Length; lineIndex++)
                {
                    if (lines[lineIndex].Trim().Length == 0)
                    {
                        if (lastLineEmpty)
                            continue;

                        lastLineEmpty = true; // won't set false until a line has some content
                    }
                    else
                        lastLineEmpty = false;

                    // Each kept line is trimmed and followed by a separator, and the final Trim
                    // removes the trailing one.
                    builder.Append(lines[lineIndex].Trim() + Decrypt("\t", ""));

                }

                return builder.ToString().Trim();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Numeric references are handled here, and any other name is passed to
        /// WebUtility.HtmlDecode with a prefix and suffix added. An unparsable number returns "",
        /// which GetText then replaces.
        /// </summary>
        private static string DecodeEntity(string entityName) {
            if (entityName.StartsWith(Decrypt("[", "ðÍÕãJB=i\u0014\u0012¤"))) {
                var code = 0;
                // An 'x' or 'X' after the first character selects hex parsing from index 2;
                // otherwise the text from index 1 is parsed as decimal.
                if (!(entityName.Length > 1 && char.ToLowerInvariant(entityName[1]) == 'x' ? int.TryParse(entityName.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entityName.Substring(1), out code))) {
                    return "";
                }

                // Code points from 0x10000 to 0x10FFFF become a surrogate pair through
                // ConvertFromUtf32. Every other value is cast to a single char.
                return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
            }

            return WebUtility.HtmlDecode(Decrypt("Æ", "") + entityName +
                                         Decrypt("Ë", "±Ë\u0093ß"));
        }

        /// <summary>
        /// Each character is XORed with (q + i * 7) % 255, because % binds tighter than ^. Here q
        /// is the sum of the first four key characters truncated to a char. With q = 300, the masks
        /// are 45 for i = 0 and 52 for i = 1.
        /// </summary>
        private static string Decrypt(string encryptString, string encryptKey)
        {
            var q = (char)(encryptKey[0] + encryptKey[1] + encryptKey[2] + encryptKey[3]);
            char[] array = encryptString.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                char c = array[i];
                c = (char)(c ^ (q + i * 7) % 255);
                array[i] = c;
            }

            return new string(array);
        }
    }
}
