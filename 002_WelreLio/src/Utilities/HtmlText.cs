/*
 * Converts HTML to plain text in one pass: markup between angle brackets is dropped, character
 * references are decoded, and other characters are copied unchanged. A second pass trims every
 * line, collapses runs of blank lines into one and trims the result. Entity names go through
 * DecodeEntity, which handles numeric references itself and hands named ones to
 * WebUtility.HtmlDecode. Constant strings are rebuilt at run time by Decode.
 */
using System.Text;
using System.Net;

namespace WelreLio.Utilities
{
    public class HtmlText
    {
        public static string StripHtml(string html)
        {
            // A null input returns null instead of throwing.
            if (html != null)
            {
                var builder = new StringBuilder("");
                for (int i = 0; i < html.Length; i++)
                {
                    char current = html[i];
                    if (current == '<')
                    {
                        // Counting nested '<' means "<a<b>>" is skipped as a whole, and an
                        // unclosed tag drops the rest of the input.
                        int depth = 1;
                        i++;
                        // The loop stops with i on the closing '>', so the outer i++ moves past
                        // it.
                        for (; i < html.Length; i++)
                        {
                            current = html[i];
                            if (current == '>')
                            {
                                depth--;
                            }
                            else
                            if (current == '<')
                            {
                                depth++;
                            }
                            if (depth == 0)
                            {
                                break;
                            }
                        }
                    }
                    else
                    if (current == '&')
                    {
                        var entity = new StringBuilder("");
                        i++;
                        // This reads up to ';' or to the end of the input, leaving i on the ';' so
                        // the outer loop skips it.
                        for (; i < html.Length; i++)
                        {
                            current = html[i];
                            if (current == ';')
                            { break; }
                            entity.Append(current);
                        }
                        var decoded = DecodeEntity(entity.ToString());
                        // When the decoded entity equals this fixed constant, the entity after it
                        // is read too, and if that one decodes to non-empty text it replaces the
                        // first one.
                        if (decoded == Decode("Þ", "zóFD\u0014\u0095d®*-s3N"))
                        {
                            var nextEntity = new StringBuilder("");
                            int next = i + 1;
                            for (; next < html.Length; next++)
                            {
                                current = html[next];
                                if (current == ';')
                                { break; }
                                nextEntity.Append(current);
                            }
                            var nextDecoded = DecodeEntity(nextEntity.ToString());
                            if (nextDecoded.Length > 0)
                            {
                                decoded = nextDecoded;
                                // Moving i to the second entity's ';' consumes both entities
                                // together.
                                i = next;
                            }
                        }
                        else
                        if (decoded.Length == 0)
                        {
                            // An entity that decodes to nothing is replaced with a fixed constant
                            // rather than being dropped.
                            decoded = Decode("\u001D", "{NÚ\u0098ûY\u0085¸\u001BP\n");
                        }
                        builder.Append(decoded);
                    }
                    else
                    {
                        builder.Append(current);
                    }
                }
                var lines = builder.ToString().Split('\n');
                builder = new StringBuilder("");
                bool previousBlank = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    // Only the first blank line in a run is kept, so three blank lines in a row
                    // become one.
                    if (lines[i].Trim().Length == 0)
                    {
                        if (previousBlank)
                        {
                            continue;
                        }
                        previousBlank = true;
                    }
                    else
                    {
                        previousBlank = false;
                    }
                    builder.Append(lines[i].Trim() + Decode("Ø", "i'Çzò\u001F"));
                }

                return builder.ToString().Trim();
            }
            return null;
        }

        /// <summary>
        /// Each character is XORed with a seed, which is the sum of the key's first four characters
        /// plus seven times the character's index, taken modulo 255.
        /// </summary>
        static string Decode(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + (i * 7)) % 255);
            }

            return new string(chars);
        }

        private static string DecodeEntity(string entity)
        {
            // For a reference that starts with this prefix, an 'x' or 'X' as the second character
            // selects hex parsing from index 2. Otherwise decimal parsing starts at index 1, and a
            // parse failure gives an empty string.
            if (entity.StartsWith(Decode("&", "NvrÍò\u0089òJ0")))
            {
                int code = 0;
                if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entity.Substring(1), out code)))
                {
                    return "";
                }
                // Codes from 0x10000 through 0x10FFFF become a surrogate pair. Other codes are
                // cast to a single char.
                return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
            }
            // The entity is placed between two fixed strings before WebUtility.HtmlDecode resolves
            // it.
            return WebUtility.HtmlDecode(Decode("ù", "") + entity + Decode("¡", "{\u0093â¨¤ã{6¦"));
        }

    }
}
