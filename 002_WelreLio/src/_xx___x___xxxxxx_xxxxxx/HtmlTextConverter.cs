using System;
using System.Linq;
using System.Net;
using System.Text;

namespace WelreLio._xx___x___xxxxxx_xxxxxx
{
    public class HtmlTextConverter
    {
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
                        int num = 1;
                        i++;
                        while (i < html.Length)
                        {
                            c = html[i];
                            if (c == '>')
                            {
                                num--;
                            }
                            else if (c == '<')
                            {
                                num++;
                            }

                            if (num == 0)
                            {
                                break;
                            }

                            i++;
                        }

                        continue;
                    }

                    if (c == '&')
                    {
                        System.Text.StringBuilder stringBuilder2 =
                            new System.Text.StringBuilder("");
                        i++;
                        while (i < html.Length)
                        {
                            c = html[i];
                            if (c == ';')
                            {
                                break;
                            }

                            stringBuilder2.Append(c);
                            i++;
                        }

                        string text =
                            DecodeEntity(stringBuilder2
                                .ToString());
                        if (text == Decode("ß", "Lù\u008A)\u0089Uß¿t"))
                        {
                            System.Text.StringBuilder stringBuilder3 =
                                new System.Text.StringBuilder("");
                            int num2 = i + 1;
                            while (num2 < html.Length)
                            {
                                c = html[num2];
                                if (c == ';')
                                {
                                    break;
                                }

                                stringBuilder3.Append(c);
                                num2++;
                            }

                            string text2 =
                                DecodeEntity(stringBuilder3.ToString());
                            if (text2.Length > 0)
                            {
                                text = text2;
                                i = num2;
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

                string[] array =
                    stringBuilder.ToString().Split('\n');
                stringBuilder = new StringBuilder("");
                bool flag = false;
                for (int j = 0; j < array.Length; j++)
                {
                    if (array[j].Trim().Length == 0)
                    {
                        if (flag)
                        {
                            continue;
                        }

                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }

                    stringBuilder.Append(
                        array[j].Trim() +
                        Decode("Ñ", "_³óÔ¨\u008EÁæ\u008EÇ!"));
                }

                return stringBuilder.ToString().Trim();
            }

            return null;
        }

        private static string DecodeEntity(
            string entity)
        {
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

            entity = entity.ToLower();
            return WebUtility.HtmlDecode(
                Decode("Ï", "") + entity +
                Decode("Ê", "þFAk\u009A\u0081^2¸Ó"));
        }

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
