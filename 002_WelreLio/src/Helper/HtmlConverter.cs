/*
 * Converts an HTML fragment to plain text in two passes. The first pass drops everything from each
 * '<' to its matching '>' and replaces each '&…;' sequence with the output of DecodeEntity. The
 * second pass trims every line and collapses each run of blank lines into one. DecodeEntity turns
 * numeric references into characters itself and sends named ones through WebUtility.HtmlDecode,
 * and both methods build their comparison and wrapper strings with DecodeString. A null input
 * returns null.
 */
using System.Net;
using System.Text;

namespace WelreLio.Helper
{
    public class HtmlConverter
    {
        /// <summary>
        /// Uwolnij węzeł w formacie HTML do formatu tekstowego
        /// </summary>
        public static string HtmlToText(string html)
        {
            if (html != null)
            {
                StringBuilder result = new StringBuilder("");

                //
                // Usuń znaczniki HTML
                //
                for (int index = 0; index < html.Length; index++)
                {
                    char ch = html[index];
                    if (ch == '<')
                    {
                        // Depth counts nested brackets, so "<a<b>c>" is skipped whole: depth goes
                        // 1, 2, 1, 0. If a tag never closes, the rest of the input is dropped.
                        int depth = 1;
                        index++; // Pomiń znak rozpoczęcia znacznika

                        // The loop stops on the closing '>', and the outer loop's index++ then
                        // steps past it.
                        for (; index < html.Length; index++)
                        {
                            ch = html[index];
                            if (ch == '>')
                            {
                                depth--;
                            }
                            else if (ch == '<')
                            {
                                depth++;
                            }

                            if (depth == 0)
                            {
                                break;
                            }
                        }
                    }
                    else if (ch == '&')
                    {
                        StringBuilder entity = new StringBuilder("");
                        index++; // Pomiń znak '&'

                        // The name is collected up to, but not including, ';'. Without a ';', the
                        // whole remaining input becomes the name.
                        for (; index < html.Length; index++)
                        {
                            ch = html[index];
                            if (ch == ';')
                            {
                                break;
                            }
                            entity.Append(ch);
                        }
                        string decoded = DecodeEntity(entity.ToString());
                        // For this decoded value, the raw text after the ';' up to the next ';' is
                        // decoded as well. If that gives a non-empty result, it replaces the first
                        // one and the index jumps to the second ';'.
                        if (decoded == DecodeString("n", ""))
                        {
                            StringBuilder nextEntity = new StringBuilder("");
                            int nextIndex = index + 1;
                            for (; nextIndex < html.Length; nextIndex++)
                            {
                                ch = html[nextIndex];
                                if (ch == ';')
                                {
                                    break;
                                }
                                nextEntity.Append(ch);
                            }
                            string nextDecoded = DecodeEntity(nextEntity.ToString());
                            if (nextDecoded.Length > 0)
                            {
                                decoded = nextDecoded;
                                index = nextIndex;
                            }
                        }
                        else if (decoded.Length == 0)
                        {
                            // An entity that decodes to nothing is still replaced by a fixed
                            // string, so no reference vanishes without output.
                            decoded = DecodeString("Â", "");
                        }

                        result.Append(decoded);
                    }
                    else
                    {
                        result.Append(ch);
                    }
                }

                //
                // Usuń powtórzone puste linie
                //
                string[] lines = result.ToString().Split('\n');
                result = new StringBuilder("");

                // The first blank line of each run is kept and later ones are skipped.
                bool previousEmpty = false;
                for (int index = 0; index < lines.Length; index++)
                {
                    if (lines[index].Trim().Length == 0)
                    {
                        if (previousEmpty)
                        {
                            continue;
                        }
                        previousEmpty = true;
                    }
                    else
                    {
                        previousEmpty = false;
                    }
                    // Every kept line gets the same suffix, and the final Trim removes leading and
                    // trailing whitespace from the joined text.
                    result.Append(lines[index].Trim() + DecodeString("{", "Ò\u000BLG\u0090\u000E"));
                }

                return result.ToString().Trim();
            }
            return null;
        }

        /// <summary>
        /// Wewnętrzna metoda obsługi znaków specjalnych
        /// </summary>
        private static string DecodeEntity(string entity)
        {
            if (entity.StartsWith(DecodeString("ý", "»÷ö4Ôe")))
            {
                int value = 0;
                // A second character of 'x' or 'X' means hexadecimal from position 2, so "x41"
                // parses as 0x41 = 65 ('A'). Otherwise decimal is read from position 1. A failed
                // parse yields an empty string.
                if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out value) : int.TryParse(entity.Substring(1), out value)))
                {
                    return "";
                }
                // Values from 0x10000 to 0x10FFFF become a surrogate pair. Any other value is cast
                // to one char, keeping its low 16 bits.
                return (value > 0xFFFF && value <= 0x10FFFF ? char.ConvertFromUtf32(value) : ((char)value).ToString());
            }

            // HtmlDecode returns text it does not recognise unchanged, so unknown names pass
            // through in wrapped form.
            return WebUtility.HtmlDecode(DecodeString("Ê", "") + entity + DecodeString("x", ""));
        }

        /// <summary>
        /// Metoda wewnętrzna
        /// </summary>
        private static string DecodeString(string text, string key)
        {
            // The seed is the sum of the first four key characters, cut to 16 bits by the char
            // cast.
            char seed = (char)(key[0] + key[1]
                + key[2] + key[3]);

            char[] chars = text.ToCharArray();
            for (int index = 0; index < chars.Length; index++)
            {
                // Precedence gives ch ^ ((seed + 7*index) % 255). With a seed of 300 and an index
                // of 2, this is ch ^ 59. Applying XOR again with the same key restores the text.
                chars[index] = (char)(chars[index] ^ (seed + index * 7) % 255);
            }

            return new string(chars);
        }
    }
}
