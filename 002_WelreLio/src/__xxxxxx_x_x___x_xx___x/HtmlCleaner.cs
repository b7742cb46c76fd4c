using System;
using System.Net;
using System.Text;

namespace WelreLio.__xxxxxx_x_x___x_xx___x
{
    public class HtmlCleaner
    {
        /// <summary>
        /// Reduce the file size by removing the tags and excess white space. 
        /// This also causes multiple blank lines to 
        /// be single breaks only.
        /// </summary>
        /// <param name="html">Content of the HTML elements of this document</param>
        /// <returns>A reduced size of the HTML source</returns>
        public static string ReduceHtml(string html)
        {
            if (html != null)
            {
                //first convert entities to unicode characters and remove tags
                StringBuilder builder = new StringBuilder("");
                for (int index = 0; index < html.Length; index++)
                {
                    //get the unicode char
                    char character = html[index];

                    //remove tags first
                    if (character == '<')
                    {
                        int depth = 1; //stacked brackets counter
                        index++; //skip over the <
                        for (; index < html.Length; index++)
                        {
                            character = html[index];
                            //unstack and watch for nested brackets
                            if (character == '>') { depth--; }
                            else if (character == '<') { depth++; }

                            //clear the stacked element
                            if (depth == 0) { break; }
                        }
                    }
                    else if (character == '&')
                    {
                        //expand out html entities
                        StringBuilder entityBuilder = new StringBuilder("");
                        index++; //jump over &
                        int entityStart = index;
                        for (; index < html.Length; index++)
                        {
                            character = html[index];
                            if (character == ';') { break; }
                            else { entityBuilder.Append(character); }
                        }

                        //convert an entity or a numeric
                        string converted = ConvertEntity(entityBuilder.ToString());
                        if (converted == DecodeText("þ", "R£qqX®õ°\u0092\u00109"))
                        {
                            //we haven't found it yet, so let's see if it's a double ASCII codes
                            //without the semicolons anymore - &#2344;&#2366;&#2350;&#2366;&#2351;&#2847;
                            //&#2344;&#2366;&#2350;&#2366;&#2351;-&#2339;
                            StringBuilder nextBuilder = new StringBuilder("");
                            int nextIndex = index + 1;
                            for (; nextIndex < html.Length; nextIndex++)
                            {
                                character = html[nextIndex];
                                if (character == ';') { break; }
                                else { nextBuilder.Append(character); }
                            }

                            //convert the 2nd char
                            string nextConverted = ConvertEntity(nextBuilder.ToString());
                            if (nextConverted.Length > 0 && nextConverted != "&" + nextBuilder + ";")
                            {
                                converted = nextConverted;
                                index = nextIndex;
                            }
                        }
                        else if (converted.Length == 0) { converted = DecodeText("Þ", "\u0088o_§'9)"); }
                        //no entity: keep the & and read on after it
                        else if (converted == "&" + entityBuilder + ";") { converted = "&"; index = entityStart - 1; }
                        builder.Append(converted);
                    }
                    else { builder.Append(character); }
                }

                //now clean up white space and page breaks
                string[] lines = builder.ToString().Split('\n');
                builder = new StringBuilder("");
                bool previousBlank = false;
                for (int index = 0; index < lines.Length; index++)
                {
                    if (lines[index].Trim().Length == 0)
                    {
                        if (previousBlank) { continue; }
                        else { previousBlank = true; }
                    }
                    else { previousBlank = false; }
                    builder.Append(lines[index].Trim() + "\n");
                }

                return builder.ToString().Trim();
            }
            return null;
        }

        private static string DecodeText(string encoded, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] characters = encoded.ToCharArray();
            for (int position = 0; position < characters.Length; position++)
            {
                characters[position] = (char)(characters[position] ^ (seed + position * 7) % 255);
            }
            return new string(characters);
        }

        private static string ConvertEntity(string entity)
        {
            if (entity.StartsWith("#"))
            {
                int code = 0;
                if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entity.Substring(1), out code))) { return ""; }
                return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
            }
            return WebUtility.HtmlDecode("&" + entity + ";");
        }
    }
}
