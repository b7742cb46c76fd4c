namespace WelreLio._lorlerix_x__xx_x_xx_x_x___
{
    using WelreLio.Sys.Logging;
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>class for string highlighter functions.</summary>
    public static class StringHighlighter
    {
        #region private fields

        /// <summary>The logger.</summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(Decrypt("úÝÙ\u0081¸°±±È¾\u008D\u0088-BeussY]W+=)", ""));

        /// <summary>The tokenize regex.</summary>
        private static readonly string TokenizeRegex = Decrypt("Q\u0010çÿã¡", "\u008F¤4\u000FHÙ\t¼");

        /// <summary>The non break space.</summary>
        private static readonly string NonBreakSpace = char.ConvertFromUtf32(160);

        /// <summary>The space tokenize regex.</summary>
        private static readonly string SpaceTokenizeRegex = string.Concat(Decrypt("", "÷\u0016hOÄFtG"), NonBreakSpace, Decrypt("â", "w\u000CëP\u000F\t÷"));

        /// <summary>The password tag.</summary>
        private static readonly Regex PasswordTagRegex = new Regex(string.Concat(Decrypt("«±Õ\u0092", ""), SpaceTokenizeRegex, Decrypt("", "")));

        /// <summary>The loop check tag.</summary>
        private static readonly Regex LoopCheckTagRegex = new Regex(string.Concat(Decrypt("Cäÿ»¥", "õ\n\u009DáyH\rÆ\u0081Û"), SpaceTokenizeRegex, Decrypt("> AX\u001E\u0006", "")));

        /// <summary>
        /// The secret marks.
        /// </summary>
        private static readonly Regex[] SecretMarks = new Regex[]
        {
            new Regex(Decrypt("", "Ó\u009F³Z³"), RegexOptions.IgnoreCase),
            new Regex(Decrypt("", ""), RegexOptions.IgnoreCase),
            new Regex(Decrypt("", "¡x\u0095G<Æéãc\u0082ÌL¥"), RegexOptions.IgnoreCase),
            new Regex(Decrypt("_BªÿãûÏ\u0096\u0086", "Ú´G\u00A0^¸0ì\u001Aë"), RegexOptions.IgnoreCase),
            new Regex(Decrypt("Ú¶\u0095Öy:<!B\r\u0003\u001E\u00131=);;XK($¦Õ¥±´\u008A\u0081\u008C", "y\u0090*²#-æ7T\u008EðZ]\u0099"), RegexOptions.IgnoreCase),
            new Regex(Decrypt("¡ÿÊ\u009FÃðê÷\u0088÷ÍÀÙ\u008Bt~bp!\u0001qo\u001Ablo}uHW", "Û$*s+\u0006W@B\u0099eH@"), RegexOptions.IgnoreCase),
        };

        /// <summary>The tag strings.</summary>
        private static readonly Regex[] TagStrings = new Regex[]
        {
            new Regex(Decrypt("ÇjgvCA\u0018p\u001EH0*muv>2Q'«¡\u00ADÍÃ\u009Aö\u0098\u0087", ""), RegexOptions.IgnoreCase),
            new Regex(Decrypt("", "N!\u0098%³"), RegexOptions.IgnoreCase),
        };

        /// <summary>The upload PLOG.</summary>
        private static readonly Regex UploadPlogRegex = new Regex(Decrypt("", "bí\u000Búô+"), RegexOptions.IgnoreCase);

        /// <summary>The new line with t.</summary>
        private static readonly Regex NewLineWithTabRegex = new Regex(Decrypt("", "o\u0002í'CLb\u000C/"), RegexOptions.IgnoreCase);
        private static Regex UrlPathRegex = new Regex(Decrypt(".EéáüôñÆ\u008AÂÊÜû\u0091öó¹·¬Õ£,$H9\u0002rnk\0\u0018fl\u0006A\u000C\u000E\u0002\u001C©ýûýÅÈ\u0083ÁÕ·¦´å\u0083ÄÅ¯¥_(L26z\u000Foe\u001Ew\r}a9R($Ý´Ò¼Á\u0098\u0084Ûß²¦£°â", "çfTÏHjæAËÜ"), RegexOptions.IgnoreCase);

        /// <summary>The embedded tag.</summary>
        private static System.Text.RegularExpressions.Regex EmbeddedTagRegex = new Regex(Decrypt("", "õ1\u009F\u001Fmýøp\u0011ýÒc½ûÆ'"), RegexOptions.IgnoreCase);

        /// <summary>The independent tags.</summary>
        private static readonly string[] IndependentTags = new string[]
        {
            Decrypt("ÀÊÎ", ""), Decrypt("â⃝ð", "'ß\u0012©\u001B\u0099åzÚÌ"), Decrypt("Ä\u0097Ò", ""), Decrypt("&#4", ""), Decrypt("äöò", "þd?\"«\"¦d\u008A\u0017¥ý¾×"),
            Decrypt("\u0093\u0091á", "h¾9S¯GæÛ\u0019"), Decrypt("", "Í3|)\u0019¢ïW"), Decrypt("P\t^", ""), Decrypt("êöø", "\u000Eñ§#\u008B|"), Decrypt("\u0018\u0005f", "Q>é¾qò\u0093µ³"),
            Decrypt("J∥X", "WÌ\u0095°DV¤æõ"), Decrypt("ÐÉÞ", "'qü[ì/ál"), Decrypt("²¥\u0080", ""), Decrypt("", "Ü§ÍWôP\u0007\u0095\u001BþãÍ|"), Decrypt("\u0098₫⃒í", "T\u001DûKê¡\u0081Fó"),
            Decrypt("\u0016A8k", ""), Decrypt("!&!6", ""), Decrypt("NHA£", "\u001E_Ý\u0013G)"), Decrypt("\u0093\u0091êè", ""), Decrypt("ãåþø", "u7û\u001B:Póâ\u008EF"),
            Decrypt("J\u000F\u0006_", ""), Decrypt("9\u0007\0\u000E", ""), Decrypt("\u0097\u0084ÿì", "\u0012r6üè§\u001A"), Decrypt("0≃≊\u0005", "Ðs\u0090;"), Decrypt("¡¶±¶", "TY_t~\u0083"),
            Decrypt("", "·\\©äõÒ"),
        };

        /// <summary>The other tags.</summary>
        private static readonly string[] OtherTags = new string[]
        {
            Decrypt("\u0004e", "xÚ>¬\u008FìC\u0017u"),
        };
        #endregion private fields

        /// <summary>
        /// Highlight the URL since the URL may contain sensitive info like the OAuth Token.
        /// </summary>
        public static string HighlightUrl(string url)
        {
            return KeepNonTextAscii(WelreLio.Sys.TextNormalizer.Normalize(url));
        }

        /// <summary>
        /// The keep non text ascii.
        /// </summary>
        /// <param name="str">
        /// The str.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string KeepNonTextAscii(string str)
        {
            StringBuilder builder = new StringBuilder();
            int index = 0;

            while (index < str.Length)
            {
                int codePoint = char.ConvertToUtf32(str, index);
                if (codePoint > 126 && char.IsWhiteSpace(str[index]))
                {
                    Logger.Debug(LogMessage.Create(Decrypt("x*9=>A\u001F\n\u001F\u000Fà«åñÉÓËÆÌ¢©´ø«\u008E\u008C\u0080ÛaxtytU\r~Z4(\u00034,\u000C\u001C\u0007Z¬¥¯Ã¶ß\u009B\u0088áôºî\u0095ü", "") + index.ToString() + Decrypt("", "\u0016Ó·Á\u009FôM"), new object[]
                    {
                        codePoint,
                    }), 44);
                    builder.Append(' ');
                }
                else
                {
                    builder.Append(str[index]);
                    if (index + 1 < str.Length && char.IsSurrogatePair(str, index))
                    {
                        builder.Append(str[index + 1]);
                    }
                }

                index += char.IsSurrogatePair(str, index) ? 2 : 1;
            }

            return builder.ToString();
        }

        /// <summary>
        /// The replace.
        /// </summary>
        /// <param name="regex">
        /// The regex.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string Replace(Regex regex, string path, string oldValue, string newValue)
        {
            MatchEvaluator evaluator = delegate(Match match)
            {
                return match.Groups.Count <= 1 ? newValue : match.Groups[0].Value.Replace(oldValue, newValue);
            };
            return regex.Replace(path, evaluator);
        }

        /// <summary>
        /// Replace a path with constants.
        /// </summary>
        /// <param name="regex">
        /// The regex.
        /// </param>
        /// <param name="src">
        /// The src.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string ReplaceWithConstant(Regex regex, string src, string newValue)
        {
            MatchEvaluator evaluator = delegate(Match match)
            {
                return newValue;
            };
            return regex.Replace(src, evaluator);
        }

        /// <summary>
        /// Replace a path with constants.
        /// </summary>
        /// <param name="regex">
        /// The regex.
        /// </param>
        /// <param name="src">
        /// The src.
        /// </param>
        /// <param name="dealWithMatch">
        /// The deal with the first matched values.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string ReplaceWithFunc(Regex regex, string src, Func<string, string, string> dealWithMatch)
        {
            MatchEvaluator evaluator = delegate(Match match)
            {
                if (match.Groups.Count > 2)
                {
                    string first = match.Groups[1].Value;
                    string second = match.Groups[2].Value;
                    return dealWithMatch(first, second);
                }

                return match.Value;
            };
            return regex.Replace(src, evaluator);
        }

        /// <summary>
        /// clean the url path before uploading to the server.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <returns>
        /// converted path.
        /// </returns>
        public static string CleanUrlPath(string filePath)
        {
            return ReplaceWithFunc(UrlPathRegex, filePath, delegate(string first, string second)
            {
                string result = first.Replace(Decrypt("àáñÿÅ\u0087", ""), Decrypt("ÚÕÏ¡¡ï¡ã", ""));
                result = result.Replace(Decrypt("Ótgs`EU\0CU./>v<\t\0[\rëíõø±", ""), Decrypt(" `tIN]\u0017#(#z", "\u0012h\u0089\u000B.ù§5"));
                return Decrypt("", "\\Uyëìyq\u0088m") + result + Decrypt("ÔÃ", "ç:\u001D·ªð2pá\r\u0098") + second + Decrypt(")3B\u0014", "");
            });
        }

        /// <summary>
        /// The decrypt.
        /// </summary>
        /// <param name="contents">
        /// The contents.
        /// </param>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        ///  The decrypted value.
        /// </returns>
        private static string Decrypt(string contents, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = contents.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
            }

            return new string(chars);
        }

        /// <summary>
        /// Clean the path so that the path can be uploaded to the server.
        /// </summary>
        /// <param name="html">The input html text.</param>
        /// <returns>The cleaned html text.</returns>
        public static string CleanHtml(string html)
        {
            return ReplaceWithFunc(EmbeddedTagRegex, html, delegate(string first, string second)
            {
                return ReplaceLogScript(second, first);
            });
        }

        /// <summary>
        /// replace content in logscript.
        /// </summary>
        /// <param name="loopId">
        /// The loop id.
        /// </param>
        /// <param name="scriptText">
        /// The script text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/> the replaced logscript.
        /// </returns>
        /// <exception cref="Exception">
        /// exception.
        /// </exception>
        public static string ReplaceLogScript(string loopId, string scriptText)
        {
            if (scriptText.IndexOf(Decrypt("", "G» °÷Ëuzj\u000E")) > -1)
            {
                return ReplaceOrdinaryLogScript(loopId, scriptText);
            }
            else if (scriptText.IndexOf(Decrypt("", "")) > -1)
            {
                return ReplaceWebToolLogScript(loopId, scriptText);
            }

            throw new Exception(Decrypt("@i[@^P\u001E1#s9\u000E\u0006\u0019\u0013\u000Fð«äðÄÂÁ\u0095é\u0091\u0086ñ¯¶\u0092\u0085Ô\u0098okbk\"\u0004[]_'&};7\u000B\u0007QZõç¯÷þÐÞÓÕà®¨§½\u008E\u008FßØE\u007F~p\u007FWOU\u0018F)8 .\0\u000C^\u0014\u0011è¬üè\u0081ÞÆÓÐ«å±¶\u008DÇ»§°(+|vRJOYU9/5x9\t\u001FT\u001EïëõóúÌÂÔ\u009A£±ï\u0098²\u0090\u008E\u0081Ùqi|bx\n", "E\r\u009D$\u0019a,5y"));
        }

        /// <summary>
        /// The new replace logscript from logscript web tool.
        /// </summary>
        /// <param name="loopId">
        /// The loopid.
        /// </param>
        /// <param name="scriptText">
        /// The script text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/> the replaced logscript.
        /// </returns>
        public static string ReplaceWebToolLogScript(string loopId, string scriptText)
        {
            scriptText = scriptText.Replace(Decrypt("", ""), Decrypt("", ""));
            return Decrypt("", "??\u008BºÕ@É") + loopId + Decrypt("ìòª\u0092\u0084ÓÒ", "¢^¹\u0011bHvÞ9") + scriptText + Decrypt("", "]\u000BsW");
        }

        /// <summary>
        /// The ordinary replace logscript.
        /// </summary>
        /// <param name="loopId">
        /// The loop id.
        /// </param>
        /// <param name="scriptText">
        /// The script text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/> .
        /// </returns>
        public static string ReplaceOrdinaryLogScript(string loopId, string scriptText)
        {
            scriptText = scriptText.Replace(Decrypt("ZUO!!o!c", ""), Decrypt("©¾¸\u0084\u008CÀ", "G\u001Aoû#àA"));
            return Decrypt("", "Á\u001F\u007Fí¯É") + loopId + Decrypt("©µïÑÉ\u008C\u009F", "ÌÒ£K") + scriptText + Decrypt("", "ë\u0096D\tk´m\u001E");
        }

        /// <summary>
        /// The remove the nonessential parts of the text so that the source text can be copied or uploaded to server.
        /// </summary>
        public static string RemoveNonessentialParts(string text)
        {
            Match match = UploadPlogRegex.Match(text);
            if (match.Length > 0)
            {
                text = text.Replace(match.Value, "");
            }

            match = NewLineWithTabRegex.Match(text);
            if (match.Length > 0)
            {
                text = text.Replace(match.Value, "");
            }

            return text;
        }

        /// <summary>
        /// Remove the secret values.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string RemoveSecrets(string text)
        {
            foreach (Regex regex in SecretMarks)
            {
                MatchCollection matches = null;

                do
                {
                    matches = regex.Matches(text);
                    foreach (Match match in matches)
                    {
                        if (match.Groups.Count >= 2)
                        {
                            text = text.Replace(match.Groups[1].Value, "");
                            break;
                        }
                    }
                }
                while (matches.Count >= 1);
            }

            return text;
        }

        /// <summary>
        /// replace them.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ReplaceTags(string text)
        {
            text = ReplaceWithConstant(PasswordTagRegex, text, Decrypt("\u00A0ÁØ\u009E\u0086µ", "n\u0012ç4\u0080"));
            text = ReplaceWithConstant(LoopCheckTagRegex, text, Decrypt("\u0007m9n]b\u0015R", "T]ÅÃûî}"));
            return text;
        }

        /// <summary>
        /// Clean the string.
        /// </summary>
        /// <param name="str">
        /// String to be cleaned.
        /// </param>
        /// <returns>
        /// Cleaned string.
        /// </returns>
        public static string CleanString(string str)
        {
            str = str.Replace(NonBreakSpace, TokenizeRegex);

            return str;
        }

        /// <summary>
        /// replace them.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ReplaceLoopCheckTags(string text)
        {
            text = ReplaceWithConstant(LoopCheckTagRegex, text, Decrypt("\u001B\u0001E\u0002Iv!f", "VÈ\u000FøÉÈ¹n\r,"));
            return text;
        }

        /// <summary>
        /// To replace the system path details from URL/loopId/logicIds/logscripts.
        /// </summary>
        /// <param name="root">
        /// The value the replacements are built from.
        /// </param>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ReplaceSystemPaths(string root, string text)
        {
            foreach (Regex regex in TagStrings)
            {
                bool replaced;

                do
                {
                    MatchCollection matches = regex.Matches(text);
                    replaced = false;

                    foreach (Match match in matches)
                    {
                        if (match.Groups.Count >= 2)
                        {
                            string value = match.Groups[1].Value;

                            if (!WelreLio.Sys.UrlHelper.IsAbsolute(value) && !value.ToLower().StartsWith(Decrypt("/9;;_", "\u0087¥RÉÃÁ")))
                            {
                                string replacement = WelreLio.Sys.UrlHelper.Combine(root, value);
                                text = Replace(regex, text, value, replacement);

                                replaced = true;
                                break;
                            }
                        }
                    }
                }
                while (replaced == true);
            }

            return text;
        }

        /// <summary>
        /// The list sensitive tags.
        /// </summary>
        /// <param name="str">
        /// The str.
        /// </param>
        /// <returns>
        /// The <see cref="System.Collections.Generic.List{T}"/>.
        /// </returns>
        public static System.Collections.Generic.List<System.Tuple<string, string>> ListSensitiveTags(string str)
        {
            System.Collections.Generic.List<System.Tuple<string, string>> tags = new System.Collections.Generic.List<System.Tuple<string, string>>();
            foreach (Regex regex in TagStrings)
            {
                foreach (Match match in regex.Matches(str))
                {
                    if (match.Groups.Count >= 2)
                    {
                        string value = match.Groups[1].Value;
                        tags.Add(new System.Tuple<string, string>(match.Groups[0].Value, value));
                    }
                }
            }

            return tags;
        }

        /// <summary>
        /// Read the referenced file as a Base64 string.
        /// </summary>
        /// <param name="url">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ReadFileAsBase64(string url)
        {
            url = Uri.UnescapeDataString(url.Replace(Decrypt("\u001Bíç÷£\u008F\u0088", "Ã\no@d"), ""));
            string source = url;
            string separator = Decrypt("O", "\u0098RD1uÃ");
            char directorySeparator = System.IO.Path.DirectorySeparatorChar;
            url = source.Replace(separator, directorySeparator.ToString() ?? "");
            if (System.IO.Path.DirectorySeparatorChar == '\\' && url.StartsWith(Decrypt("\u001F", "w·×<sR\u00A0\nÎ%\u008D")))
            {
                url = url.Substring(1);
            }

            if (System.IO.File.Exists(url))
            {
                return Convert.ToBase64String(System.IO.File.ReadAllBytes(url));
            }

            return "";
        }

        /// <summary>
        /// The clean folder and file path.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string CleanFolderAndFilePath(string path)
        {
            path = path.Replace('\u00A0', ' ');
            bool found = false;
            string result = path;

            foreach (string tag in IndependentTags)
            {
                int position = result.IndexOf(tag);

                if (position != -1)
                {
                    result = result.Substring(0, position);
                    found = true;
                }
            }

            if (!found)
            {
                foreach (string tag in OtherTags)
                {
                    int position = path.IndexOf(tag);

                    if (position != -1)
                    {
                        result = path.Substring(position + tag.Length);
                        break;
                    }
                }
            }

            return result.Trim();
        }

        /// <summary>
        /// The extract password script.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ExtractPasswordScript(string path)
        {
            path = path.Replace('\u00A0', ' ');
            string script = "";

            foreach (string tag in IndependentTags)
            {
                int position = path.IndexOf(tag);

                if (position != -1)
                {
                    if (script.Length > 0)
                    {
                        script += tag;
                    }

                    script += path.Substring(position + tag.Length);
                    path = path.Substring(0, position);
                }
            }

            if (script.Length == 0)
            {
                foreach (string tag in OtherTags)
                {
                    int position = path.IndexOf(tag);

                    if (position != -1)
                    {
                        script = path.Substring(0, position);
                        break;
                    }
                }
            }

            return script.Trim();
        }
    }
}
