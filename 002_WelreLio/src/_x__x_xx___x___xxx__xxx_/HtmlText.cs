/*
 * Converts an HTML fragment to plain text in one pass: markup between angle brackets is dropped,
 * character references are replaced via DecodeEntity, and other characters are copied. A second
 * pass trims lines and folds blank runs. Decrypt rebuilds the constant strings used in comparisons
 * and appends on every call.
 */
using System;
using System.Text;
using System.Net;

namespace WelreLio._x__x_xx___x___xxx__xxx_
{
public class HtmlText
{
    public static string ToPlainText(string html)
    {
        if (html != null)
        {
            StringBuilder result = new StringBuilder("");
            for (int i = 0; i < html.Length; i++)
            {
                char c = html[i];
                if (c == '<')
                {
                    // Nested brackets are counted so a tag ends only at its matching '>': for
                    // "<a<b>>x" depth runs 1, 2, 1, 0 and only "x" is kept. An unclosed tag
                    // swallows the rest of the input.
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
                    continue;
                }
                if (c == '&')
                {
                    System.Text.StringBuilder entity = new System.Text.StringBuilder("");
                    // The entity name runs up to ';' or the end of input; i is left on the ';',
                    // which the loop's increment then steps over.
                    i++;
                    int entityStart = i;
                    for (; i < html.Length; i++)
                    {
                        c = html[i];
                        if (c == ';')
                            break;
                        entity.Append(c);
                    }
                    string decoded = DecodeEntity(entity.ToString());
                    // When the decoded value equals this constant, the following entity is read
                    // too and, if it decodes to something recognised, replaces it and i jumps to
                    // its ';'.
                    if (decoded == Decrypt("N", "\u0007ãQ,«\u0006y'"))
                    {
                        System.Text.StringBuilder nextEntity = new System.Text.StringBuilder("");
                        int j = i + 1;
                        for (; j < html.Length; j++)
                        {
                            c = html[j];
                            if (c == ';')
                                break;
                            nextEntity.Append(c);
                        }
                        string nextDecoded = DecodeEntity(nextEntity.ToString());
                        if (nextDecoded.Length > 0 && nextDecoded != Decrypt("ç", "£wÈÝxEÞ\u001E÷â") + nextEntity + Decrypt("Ç", "¿í¤ñm"))
                        {
                            decoded = nextDecoded;
                            i = j;
                        }
                    }
                    else if (decoded.Length == 0)
                    {
                        // An empty result comes from a numeric reference that failed to parse.
                        decoded = Decrypt("\u0016", "");
                    }
                    else if (decoded == Decrypt("ç", "£wÈÝxEÞ\u001E÷â") + entity + Decrypt("Ç", "¿í¤ñm"))
                    {
                        // no entity: keep the '&' and read on after it
                        decoded = "&";
                        i = entityStart - 1;
                    }
                    result.Append(decoded);
                    continue;
                }
                result.Append(c);
            }
            // Each line is trimmed, and a blank line is kept only if the previous one was not
            // blank, so three blank lines in a row become one.
            String[] lines = result.ToString().Split(new char[] { '\n' });
            result = new System.Text.StringBuilder("");
            bool lastBlank = false;
            for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                if (lines[lineIndex].Trim().Length == 0)
                {
                    if (lastBlank)
                        continue;
                    lastBlank = true;
                }
                else
                    lastBlank = false;
                result.Append(lines[lineIndex].Trim() + Decrypt("<", "ô\u009FÀà1ÆK"));
            }
            return result.ToString().Trim();
        }

        return null;
    }

    /// <summary>
    /// References starting with the checked prefix are parsed as hex when the second character is
    /// 'x' or 'X', else as decimal, and a failed parse returns an empty string. Code points from
    /// 0x10000 to 0x10FFFF become a surrogate pair, so 0x1F600 yields two chars. Other names go to
    /// WebUtility.HtmlDecode wrapped in two constants; an unrecognised name comes back unchanged,
    /// which ToPlainText tests for.
    /// </summary>
    private static string DecodeEntity(string entity)
    {
        if (entity.StartsWith(Decrypt("N", "x·fÖ\u0019\u0017\rrrGãÑ\u0096")))
        {
            int code = 0;
            if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? Int32.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : Int32.TryParse(entity.Substring(1), out code)))
                return "";
            return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
        }

        return System.Net.WebUtility.HtmlDecode(Decrypt("ç", "£wÈÝxEÞ\u001E÷â") + entity + Decrypt("Ç", "¿í¤ñm"));
    }

    /// <summary>
    /// XORs each char with (sum of the key's first four chars + 7·i) mod 255, so applying it twice
    /// with the same key restores the text; with a key sum of 10, the char at i = 2 is XORed with
    /// 24.
    /// </summary>
    private static string Decrypt(string text, string key)
    {
        char keySum = (char)(
            key[0] +
            key[1] +
            key[2] +
            key[3]
        );
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
            chars[i] = (char)(chars[i] ^ (
                (keySum + i * 7) % 255
            ));
        return new string(chars);
    }
}
}
