/*
 * Turns HTML into plain text in one left-to-right pass, then tidies the lines. Tags are skipped by
 * counting nested angle brackets, and entities are gathered up to a semicolon and turned into text
 * by DecodeEntity. A numeric entity becomes a character. Any other entity goes to
 * WebUtility.HtmlDecode. Runs of blank lines are then collapsed to one, and each line is trimmed.
 * The literal strings are built at run time by Decode, which both methods use.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace WelreLio._xx___x___xxxxxx_xxxxxx
{
    public class HtmlTextConverter
    {
        /// <summary>
        /// Null input returns null. Otherwise every character outside a tag or entity is copied
        /// unchanged, so the result follows the input order.
        /// </summary>
        public static string ToPlainText(
            string html)
        {
            if (html != null)
            {
                System.Text.StringBuilder stringBuilder =
                    new System.Text.StringBuilder("");
                for (int i = 0; i < html.Length; i++)
                {
                    char c = html[i];
                    if (c == '<')
                    {
                        // Depth counts unmatched '<' so nested brackets are skipped whole; for
                        // "a<b<c>>d" depth goes 1, 2, 1, 0 and only "ad" survives.
                        int depth = 1;
                        i++;
                        while (i < html.Length)
                        {
                            c = html[i];
                            if (c == '>')
                            {
                                depth--;
                            }
                            else if (c == '<')
                            {
                                depth++;
                            }

                            if (depth == 0)
                            {
                                break;
                            }

                            i++;
                        }

                        // The outer loop's i++ steps past the closing '>'; with no closing
                        // bracket, i reaches html.Length and the rest of the input is dropped.
                        continue;
                    }

                    if (c == '&')
                    {
                        System.Text.StringBuilder entityBuilder =
                            new System.Text.StringBuilder("");
                        // Characters after '&' up to, but not including, ';' form the entity name;
                        // without a ';' the name runs to the end of the input.
                        i++;
                        while (i < html.Length)
                        {
                            c = html[i];
                            if (c == ';')
                            {
                                break;
                            }

                            entityBuilder.Append(c);
                            i++;
                        }

                        string text =
                            DecodeEntity(entityBuilder
                                .ToString());
                        // For one particular decoded value, the text after the ';' up to the next
                        // ';' is decoded as well, and a non-empty result replaces the first one.
                        if (text == Decode("ß", "Lù\u008A)\u0089Uß¿t"))
                        {
                            System.Text.StringBuilder nextEntityBuilder =
                                new System.Text.StringBuilder("");
                            int lookahead = i + 1;
                            while (lookahead < html.Length)
                            {
                                c = html[lookahead];
                                if (c == ';')
                                {
                                    break;
                                }

                                nextEntityBuilder.Append(c);
                                lookahead++;
                            }

                            string nextEntityText =
                                DecodeEntity(nextEntityBuilder.ToString());
                            if (nextEntityText.Length > 0)
                            {
                                text = nextEntityText;
                                // Moving i to the second terminator lets the outer i++ resume
                                // after it, so the second entity is not copied again.
                                i = lookahead;
                            }
                        }
                        else if (text.Length == 0)
                        {
                            text = Decode("|", "");
                        }

                        stringBuilder.Append(text);
                    }
                    else
                    {
                        stringBuilder.Append(c);
                    }
                }

                // A whitespace-only line that follows another blank line is skipped, so "a\n\n\nb"
                // keeps "a", one empty line and "b".
                string[] lines =
                    stringBuilder.ToString().Split('\n');
                stringBuilder = new StringBuilder("");
                bool previousLineBlank = false;
                for (int j = 0; j < lines.Length; j++)
                {
                    if (lines[j].Trim().Length == 0)
                    {
                        if (previousLineBlank)
                        {
                            continue;
                        }

                        previousLineBlank = true;
                    }
                    else
                    {
                        previousLineBlank = false;
                    }

                    // Each kept line is trimmed and followed by a separator, and the final Trim
                    // removes whitespace left at the end.
                    stringBuilder.Append(
                        lines[j].Trim() +
                        Decode("Ñ", "_³óÔ¨\u008EÁæ\u008EÇ!"));
                }

                return stringBuilder.ToString().Trim();
            }

            return null;
        }

        private static string DecodeEntity(
            string entity)
        {
            // A name with this prefix is read as a decimal code: the rest "65" gives 'A', and text
            // that does not parse yields "".
            if (entity.StartsWith(
                    Decode("8", "öàWë\u0095£")))
            {
                int result = 0;
                if (!int.TryParse(
                        entity.Substring(1), out result))
                {
                    return "";
                }

                return ((char)result).ToString();
            }

            // Other names are wrapped and passed to WebUtility.HtmlDecode, which returns unknown
            // entities unchanged.
            return WebUtility.HtmlDecode(
                Decode("Ï", "") + entity +
                Decode("Ê", "þFAk\u009A\u0081^2¸Ó"));
        }

        /// <summary>
        /// Sums the first four key characters into num, then XORs character i with (num + 7i) %
        /// 255; a num of 300 gives masks 45, 52, 59.
        /// </summary>
        private static string Decode(
            string text, string key)
        {
            char num = (char)(key[0] +
                              key[1] +
                              key[2] +
                              key[3]);
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)(array[i] ^ (num + i * 7) % 255);
            }

            return new string(array);
        }
    }
}
