/*
 * Turns marked-up text into plain text in two passes. The first pass walks the characters once. It
 * drops everything from a '<' to its matching '>', counting nested brackets. It decodes each '&'
 * run ending in ';', as a number or through WebUtility.HtmlDecode. The second pass splits the
 * result into lines and trims each one. It keeps only the first blank line in a run, ends each
 * kept line with one Unscramble character, and trims the whole result.
 */
using System;
using System.Net;
using System.Text;

namespace WelreLio._xxx_x_x_xxx_lorlerix__x_xx;

public class _xxxxxxx_xxxxx_____lorlerix
{
    /// <summary>
    /// Null input returns null. The outer loop and the inner scans share one index, and each scan
    /// leaves it on the last character it used, so the outer index++ moves past it.
    /// </summary>
    public static string? __x___xxxxxx__x__x___xxx(string? _x_x_______x_x_xxxxxx___)
    {
        if (_x_x_______x_x_xxxxxx___ is not null)
        {
            StringBuilder
                builder = new StringBuilder("");

            for (int index = 0; index < _x_x_______x_x_xxxxxx___.Length; index++)
            {
                char
                    current = _x_x_______x_x_xxxxxx___[index];

                if (current == '<')
                {
                    // Nesting is counted, so "a<b<c>>d" gives "ad". A '<' with no matching '>'
                    // drops everything to the end of the text.
                    int
                        depth = 1;

                    index++;

                    for (; index < _x_x_______x_x_xxxxxx___.Length; index++)
                    {
                        current = _x_x_______x_x_xxxxxx___[index];

                        if (current == '>')
                        {
                            depth--;
                        }
                        else if (current == '<')
                        {
                            depth++;
                        }

                        if (depth == 0)
                        {
                            break;
                        }
                    }
                }
                else if (current == '&')
                {
                    // The entity text runs from the character after '&' up to, but not including,
                    // the next ';' or the end of the input.
                    StringBuilder
                        entityBuilder = 
                            new StringBuilder("");

                    index++;

                    int
                        entityStart = index;

                    for (; index < _x_x_______x_x_xxxxxx___.Length; index++)
                    {
                        current = _x_x_______x_x_xxxxxx___[index];

                        if (current == ';')
                        {
                            break;
                        }

                        entityBuilder.Append(current);
                    }

                    string
                        decoded = DecodeEntity(entityBuilder.ToString());

                    // When the decoded value equals this one Unscramble character, the text after
                    // the ';', up to the next ';', is read and decoded too.
                    if (decoded == Unscramble("¸", "'2þFv"))
                    {
                        StringBuilder
                            nextEntityBuilder =
                                new StringBuilder("");

                        int
                            nextIndex = index + 1;

                        for (; nextIndex < 
                            _x_x_______x_x_xxxxxx___.Length; nextIndex++)
                        {
                            current = 
                                _x_x_______x_x_xxxxxx___[nextIndex];

                            if (current == ';')
                            {
                                break;
                            }

                            nextEntityBuilder.Append(
                                current);
                        }

                        string
                            nextDecoded = 
                                DecodeEntity(nextEntityBuilder.
                                    ToString());

                        // The second value is used only if it is not empty and differs from its
                        // wrapped input. Only then does index move to nextIndex and use up that
                        // text; otherwise the first decoded value stays.
                        if (nextDecoded.Length > 0 &&
                            nextDecoded != Unscramble("\u001A", "í\r\u0001@·\u000ByÙ\u0083¡þ]æ") + nextEntityBuilder + Unscramble("A", @"SJPINXY_JCXFVF_[$9?.+>67=7/.1?7%0+&00:2,.> -6>?015=0)"))
                        {
                            decoded = nextDecoded;
                            index = nextIndex;
                        }
                    }
                    else if (decoded.Length == 0)
                    {
                        // An empty result, for example from a numeric entity that fails to parse,
                        // is replaced by a fixed Unscramble character.
                        decoded =
                            Unscramble(
                                "Ê", "üÙz\u0099\u001A0C[q");
                    }
                    else if (decoded == Unscramble("\u001A", "í\r\u0001@·\u000ByÙ\u0083¡þ]æ") + entityBuilder + Unscramble("A", @"SJPINXY_JCXFVF_[$9?.+>67=7/.1?7%0+&00:2,.> -6>?015=0)"))
                    {
                        // no entity: keep the '&' and read on after it
                        decoded = "&";
                        // entityStart - 1 is the position of the '&', so the outer loop carries on
                        // at the next character, and the skipped text goes through tag and entity
                        // handling again.
                        index = entityStart - 1;
                    }

                    builder.Append(decoded);
                }
                else
                {
                    builder.Append(current);
                }
            }

            string[] lines =
                builder.ToString().Split('\n');

            builder = new StringBuilder("");

            bool
                previousBlank = false;

            for (int lineIndex = 0;
                lineIndex < 
                    lines.Length;
                        lineIndex++)
            {
                // Only the first whitespace-only line of a run is kept, as an empty line: three
                // blank lines in a row become one.
                if (lines[lineIndex].Trim().Length == 0)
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

                // Trim also strips the '\r' left at the end of lines split from CRLF text.
                builder.Append(
                    lines[lineIndex].Trim() + 
                    Unscramble(
                        "\u0097", "Ò\u009Cö7\rº^"));
            }

            return builder.ToString().Trim();
        }

        return null;
    }

    /// <summary>
    /// Text that starts with one particular Unscramble character is treated as a code point; any
    /// other text is wrapped between two Unscramble results and handed to WebUtility.HtmlDecode.
    /// </summary>
    private static string DecodeEntity(string entity)
    {
        if (entity.StartsWith(
            Unscramble(
                "ò", "\u0007¤Ç^\\R5")))
        {
            int code = 0;

            // If the second character is 'x' or 'X', the rest is parsed as hex, otherwise
            // everything after the first character is parsed as decimal: hex "1F600" gives 128512.
            // A failed parse returns an empty string.
            if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entity.Substring(1), out code)))
            {
                return "";
            }

            // 0x1F600 is above 0xFFFF, so ConvertFromUtf32 returns a two-character surrogate pair;
            // a value of 0xFFFF or less becomes one char.
            return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
        }

        return WebUtility.HtmlDecode(
             Unscramble(
                 "\u001A", "í\r\u0001@·\u000ByÙ\u0083¡þ]æ") +
             entity +
             Unscramble(
                 "A", @"SJPINXY_JCXFVF_[$9?.+>67=7/.1?7%0+&00:2,.> -6>?015=0)"));
    }

    /// <summary>
    /// Same scheme as the other Unscramble: the seed is the sum of the key's first four characters,
    /// and each character is XORed with (seed + index * 7) % 255.
    /// </summary>
    private static string Unscramble(string text, string key)
    {
        char
            seed = 
            (char)(key[0] + key[1] +
            key[2] + key[3]);

        char[] characters = text.ToCharArray();

        for (int index = 0; index < characters.Length; index++)
        {
            characters[index] =
                (char)(characters[index] ^ (seed + index * 7) % 255);
        }

        return new string(characters);
    }
}
