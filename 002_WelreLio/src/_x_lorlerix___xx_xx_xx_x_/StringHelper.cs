/*
 * Turns HTML markup into plain text in one pass over the characters. Tags are skipped with a
 * nesting count, so an unclosed tag drops the rest of the text. Each character reference up to the
 * next ';' goes to DecodeHtmlEntity, and the result is appended. A second pass then trims every
 * line, collapses each run of blank lines into one, and joins the lines with a fixed suffix.
 * DecodeHtmlEntity handles numeric references itself and leaves named ones to
 * WebUtility.HtmlDecode.
 */
namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    using System.Net;
    using System.Text;
    using System;

    /// <summary>
    /// Helper string functions.
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// Convert HTML to text. Removes all html tags.
        /// </summary>
        /// <param name="text">Text to convert.</param>
        /// <returns>Converted text.</returns>
        public static string HtmlToText(string text)
        {
            // Handle nulls.
            if (text == null) return null;
            // Make to string.
            StringBuilder sb = new StringBuilder("");
            // Remove all tags.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Everything from '<' up to its matching '>' is skipped. The outer loop's i++ then
                // steps past the closing '>'.
                if (c == '<')
                {
                    // Remove all attributes.
                    int count = 1;
                    i++;
                    for (; i < text.Length; i++)
                    {
                        c = text[i];
                        // Count, for support no ending.
                        if (c == '>')
                        {
                            count--;
                        }
                        else if (c == '<')
                        {
                            // A nested '<' raises the count, so "<a<b>>" is dropped whole rather
                            // than ending at the first '>'.
                            count++;
                        }
                        // break.
                        if (count == 0) break;
                    }
                }
                else if (c == '&')
                {
                    // Get char code here.
                    StringBuilder char_code = new StringBuilder("");
                    i++;
                    for (; i < text.Length; i++)
                    {
                        // Collects characters until ';' or the end. i is left on the ';' so the
                        // outer i++ skips it.
                        c = text[i];
                        // Break char code.
                        if (c == ';') break;
                        // Add to.
                        char_code.Append(c);
                    }
                    // Check char code.
                    string char_decode = DecodeHtmlEntity(char_code.ToString());
                    // If the decoded value equals this special result, the next segment up to ';'
                    // is decoded as well and, if it yields anything, used instead.
                    if (char_decode == Unscramble("\u0099", ""))
                    {
                        // Check for ; char.
                        StringBuilder char_code_ex = new StringBuilder("");
                        char c1;
                        // j starts just after the current ';'. Setting i = j later skips the
                        // second segment and its own ';'.
                        int j = i + 1;
                        for (; j < text.Length; j++)
                        {
                            c1 = text[j];
                            // Break char code.
                            if (c1 == ';') break;
                            // Add to.
                            char_code_ex.Append(c1);
                        }
                        // Get.
                        string char_decode_ex = DecodeHtmlEntity(char_code_ex.ToString());
                        if (char_decode_ex.Length > 0)
                        {
                            // Change.
                            char_decode = char_decode_ex;
                            // Skip char ;
                            i = j;
                        }
                    }
                    else if (char_decode.Length == 0)
                    {
                        // Return character, Can not decode.
                        char_decode = Unscramble("^", "x'jt¦\u0006,\\$");
                    }
                    // Append here.
                    sb.Append(char_decode);
                }
                else
                {
                    sb.Append(c);
                }
            }
            // Remove new line.
            string[] lines = sb.ToString().Split(new char[] { '\n' });
            sb = new StringBuilder("");
            bool lastEmpty = false;
            foreach (string line in lines)
            {
                // A line that is blank after trimming is kept only when the line before it was not
                // blank.
                if (line.Trim().Length == 0)
                {
                    if (lastEmpty) continue;
                    lastEmpty = true;
                }
                else
                {
                    lastEmpty = false;
                }
                // Every kept line is trimmed and gets the same suffix. The final Trim removes
                // whitespace at both ends of the result.
                sb.Append(line.Trim() + Unscramble("Þ", "OúÂÇ\u00AD@&¨\u0015å "));
            }
            // Return string of builder.
            return sb.ToString().Trim();
        }

        private static string Unscramble(string text, string key)
        {
            // Same scheme as Profiler.Unscramble: the key needs at least four characters, and each
            // character is XORed with (Key + 7 * i) % 255.
            char Key = (char)(key[0] + key[1] + key[2] + key[3]);
            // Get the input characters
            char[] ToDecrypt = text.ToCharArray();
            for (int i = 0; i < ToDecrypt.Length; i++)
            {
                ToDecrypt[i] = (char)(ToDecrypt[i] ^ (Key + i * 7) % 255);
            }
            return new String(ToDecrypt);
        }

        /// <summary>
        /// Decode HTML code.
        /// </summary>
        private static string DecodeHtmlEntity(string code)
        {
            if (code.StartsWith(Unscramble("ì", "\n2~\u0015Bd\u0007ä[\u0016á^î")))
            {
                // Check for invalid number parse.
                int value = 0;
                // After the one-character prefix, an 'x' or 'X' in second place means the rest is
                // parsed as hex, otherwise as decimal. For example, prefix + "x41" gives 65, and
                // prefix + "65" gives the same value.
                if (!(code.Length > 1 && char.ToLowerInvariant(code[1]) == 'x' ? int.TryParse(code.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out value) : int.TryParse(code.Substring(1), out value)))
                {
                    // Unparsable digits give "", which HtmlToText treats as undecodable.
                    return "";
                }
                // Convert code.
                return (value > 0xFFFF && value <= 0x10FFFF ? char.ConvertFromUtf32(value) : ((char)value).ToString());
            }
            // Anything not matching the prefix is wrapped in fixed delimiters and decoded by
            // WebUtility.HtmlDecode.
            return WebUtility.HtmlDecode(Unscramble("Ü", "") + code + Unscramble("\u0001", "\u0010ÎP\u000Bl\u000B:9\u0093ü"));
        }
    }
}
