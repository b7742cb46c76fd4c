/*
 * Static helpers that rewrite text with regular expressions and plain string searches. Every
 * pattern, marker, template and command word is produced at run time by Decrypt. Regexes pass each
 * match to a small evaluator helper (RR, RR1 or RR2), which supplies a fixed string, an edit
 * inside the match, or a value built from capture groups. Link rewriting goes from DOwnLoad2
 * through DOwnLoad_M3U8 to DM_iqiyi or DM_ykimg; DM_iqiyi and ExtractHttpLink both finish in
 * DDownUrl. All state is the static regexes and command lists at the end of the class, which are
 * built once and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WelreLio.Sys;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys
{
    // ==================== 集中字符串管理 ====================
    public static class S
    {
        /// <summary>
        /// Runs the input through TextNormalizer first, then applies the whitespace pass in DX to
        /// the normalized result.
        /// </summary>
        public static string D(string enc)
        {
            return DX(TextNormalizer.Normalize(enc));
        }

        /// <summary>
        /// Copies the string one code point at a time and turns any whitespace above code point 126
        /// into a plain space. For example, U+00A0 or U+3000 becomes ' ', while tab (9) is kept
        /// because it is not above 126. Surrogate pairs are copied or skipped as a unit.
        /// char.ConvertToUtf32 throws on a lone surrogate, so the input must be well-formed UTF-16.
        /// </summary>
        public static string DX(string str)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                int codePoint = char.ConvertToUtf32(str, i);
                if (codePoint > 126 && char.IsWhiteSpace(str[i]))
                {
                    // Each replaced character is logged at debug level with its index and code
                    // point; the message text and template come from Decrypt.
                    var msg = LogMessage.Create(Decrypt("", "÷\u009B\u001B¶fñ´÷£\u0096q") + i.ToString() + Decrypt("\u008E\u0087üÐÌ¯«²±±\u0081Í\u0083\u0092wb1y?HBFV#%p$.\u0004\u000F\u0016ZâàîäüÇß×Ëî", "®R \u007F,\u001AkÌ*ä"), new object[] { codePoint });
                    Logger.Debug(msg, 44);
                    sb.Append(' ');
                    // Skips the low surrogate too, so a non-BMP whitespace character yields a
                    // single space rather than a space followed by half a pair.
                    if (char.IsSurrogatePair(str, i))
                        i++;
                    continue;
                }
                sb.Append(str[i]);
                // The bounds check stops a pair from being read past the end of the string; the
                // i++ means the low surrogate is not visited again.
                if (char.IsSurrogatePair(str, i) && i + 1 < str.Length)
                {
                    sb.Append(str[i + 1]);
                    i++;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Group 0 always exists, so Groups.Count &lt;= 1 means the pattern has no capture groups.
        /// In that case the whole match becomes newValue. Otherwise only the occurrences of
        /// oldValue inside each match's text are replaced, and text outside the matches is left
        /// alone. Groups.Count comes from the pattern, so one branch holds for every match.
        /// </summary>
        public static string RR2(Regex regex, string input, string oldValue, string newValue)
        {
            MatchEvaluator evaluator = (match) =>
                {
                    return match.Groups.Count <= 1 ? newValue : match.Groups[0].Value.Replace(oldValue, newValue);
                };
            return regex.Replace(input, evaluator);
        }


        /// <summary>
        /// Going through an evaluator makes the replacement literal: '$' sequences in it are not
        /// expanded, as they would be with Regex.Replace(input, string).
        /// </summary>
        private static string RR1(Regex regex, string input, string replacement)
        {
            MatchEvaluator evaluator = (match) =>
            {
                return replacement;
            };
            return regex.Replace(input, evaluator);
        }


        /// <summary>
        /// Calls func with groups 1 and 2 only when the pattern has at least two capture groups;
        /// otherwise every match is kept unchanged.
        /// </summary>
        private static string RR(Regex regex, string input, Func<string, string, string> func)
        {
            MatchEvaluator evaluator = (match) =>
            {
                if (match.Groups.Count > 2)
                {
                    var key = match.Groups[1].Value;
                    var value = match.Groups[2].Value;
                    return func.Invoke(key, value);
                }
                return match.Value;
            };
            return regex.Replace(input, evaluator);
        }


        /// <summary>
        /// Applies RR with _MovieCipherRegex. Group 1 is cleaned by two literal replacements, then
        /// wrapped with group 2 between fixed pieces from Decrypt to give the text that replaces
        /// the match.
        /// </summary>
        public static string DOwnLoad(string input)
        {
            return RR(_MovieCipherRegex, input, (key, value) =>
            {
                var name = key.Replace(Decrypt("|MEKQ\u0013", ""), Decrypt("õèäôö\u009AÚ\u008E", "gAjo¤Þ\u0016"));

                name = name.Replace(Decrypt("\u008DÙÜÖÇ\u00A0¾ý¬\u0088\u0085\u008A\u0099Ófc~5WAKSRk", "%ü\u001AfæL\u0085R"), Decrypt("§¥\u001Aà]¸ñ?¹Ù²\u0000µ*", "\u0082IfoÏ\u00ADPò"));
                return $"{Decrypt(":7ñF+Ì", " ¼j]s¬\u0096¤")}{name}{Decrypt("ÉÌ", "\u009Coujµ3N\u0013ß^\u000B")}{value}{Decrypt("üè¯ë", "9¼k_\\Ç\u0092\u009E")}";
            });
        }

        /// <summary>
        /// XORs each character with (key + 7*i) % 255, where key is the sum of the first four
        /// characters of keyText, kept to 16 bits by the char cast. keyText must therefore hold at
        /// least four characters. Example: keyText "ABCD" gives key 65+66+67+68 = 266, so character
        /// 0 is XORed with 11 and character 1 with 273 % 255 = 18. Applying the same key twice
        /// returns the input.
        /// </summary>
        private static string Decrypt(string text, string keyText)
        {
            char key = (char)(keyText[0] + keyText[1] + keyText[2] + keyText[3]);
            char[] charArray = text.ToCharArray();
            for (int i = 0; i < charArray.Length; i++)
            {
                charArray[i] = (char)(charArray[i] ^ (key + i * 7) % 255);
            }
            return new string(charArray);
        }

        /// <summary>
        /// The lambda receives (key, value) from groups 1 and 2 and passes them on in swapped order
        /// (value, key).
        /// </summary>
        public static string DOwnLoad2(string input)
        {
            return RR(_M3U8CipherRegex, input, (key, value) =>
            {
                return DOwnLoad_M3U8(value, key);
            });
        }

        /// <summary>
        /// Picks a builder by searching key for two markers in turn: the first match wins, and a
        /// key containing neither marker throws a plain Exception.
        /// </summary>
        public static string DOwnLoad_M3U8(string value, string key)
        {
            if(key.IndexOf(Decrypt("apSYAY'g383", "ìÀ×\u0092")) > -1)
            {
                return DM_iqiyi(value, key);
            }
            if (key.IndexOf(Decrypt("BR/,?y=\n\u0001", "ëÑE1,ñ\u0083ÕQ\u0016")) > -1)
            {
                return DM_ykimg(value, key);
            }
            throw new Exception(Decrypt("\u0094µ·¼²\u0084Ê\u0085\u0097 da{jFXE\u0018I/)14B<\";^òåçò\u0081ËÃ×Î·öð¯\u0089\u0083\u008B\u009AÑhb|r\u0002\u0007ZZ\u001C\")%->\nM\u001D\u001Dðèýò°\u0085éËÊ¤«»³¹Ä\u0092\u009D\u008Cu}ms3GD_\u0019/5n#5\u000E\u000F\u001EV\u001Céà´Îðå\u009C\u0097Ðª¾¾»\u008D\u0081\u0095\u0093\u0099%j|h\u0001MBTX /;7\u0007G\u000C\u000C\\Íååýì\u0086ÝÕÈ¶¬þ", ""));
        }

        /// <summary>
        /// 从文本中提取第一个 http/https 链接并转换为下载地址
        /// </summary>
        /// <param name="text">输入文本</param>
        /// <returns>转换后的链接或 null</returns>
        public static string? ExtractHttpLink(string text)
        {
            // A failed match gives null, and so does a match where neither group 1 nor group 2
            // took part. That is how the two alternatives of the pattern are told apart.
            var match = _HttpUrlRegex.Match(text);
            if (!match.Success)
                return null;

            string? url;
            if (match.Groups[1].Success)
                url = match.Groups[1].Value;
            else if (match.Groups[2].Success)
                url = match.Groups[2].Value;
            else
                return null;

            // The extracted URL is not checked further before being wrapped by DDownUrl.
            return DDownUrl(url);
        }

        /// <summary>
        /// 判断文本中是否包含 http/https 链接
        /// </summary>
        public static bool ContainsHttpLink(string text)
        {
            return _HttpUrlRegex.IsMatch(text);
        }

        /// <summary>
        /// Replaces one marker inside source, then places value and the edited source between three
        /// fixed pieces.
        /// </summary>
        public static string DM_ykimg(string value, string source)
        {
            source = source.Replace(Decrypt("6VNCPSm)>5p", "\u0087q\u000B\u0015«öý9ÅA3R"),
                      Decrypt("Ý\u0089mivso\n][T%(`63\u000EE\u0007\u0011\u001Bãâ»", "(é¡?L\u0095vYê\u00AD"));
            return $"{Decrypt("ÂokfzOL\u0010@W!8;gF]_FZ¤ã÷ðÇÏÚ\u0088\u009Bñòàÿÿ\u0082\u008C\u0080\u009A.|x|zI\0@R6%5jy", "\\Õ*¢z\u0090Ê¤")}{value}{Decrypt("´pié±Ù", "Çê&\\\u000AÆb")}{source}{Decrypt("~@\u0001\u001C\u0014\u0011æèþêûÃß\u0089\u009Còîð\u00A0»\u0087\u0087\u009A\u008Ece|xiCY_V2+=38\nK\u001F\u0016úæâùóÔÌÄÔÓµ®¦¾\u0087\u0087Ð\u0096\u0092jbc}WE\\D]7)64_T@\u001F\u001Böêÿü\u009E", "\u0013°QDQ¥uâÃ")}";
        }

        /// <summary>
        /// value is ignored and the out result of SourceResolver.Resolve is discarded. Only the
        /// resolved string for key reaches DDownUrl.
        /// </summary>
        public static string DM_iqiyi(string value, string key)
        {
            return DDownUrl(SourceResolver.Resolve(key, out _));
        }

        /// <summary>
        /// Returns the url between a prefix and a suffix, both from Decrypt.
        /// </summary>
        public static string DDownUrl(string url)
        {
            return $"{Decrypt("", "")}{url}{Decrypt("ch;?)\u0008\u000EO[ÙèûÁéÁÏ\u0091ÎÖ¢¨»û\u0092\u0085\u0091\u008E\u009Bt/4}PH]R\\*>7?\u0013UMF_¤êþõÏÐ\u0093\u0097Ý\u00A0©´´º\u0094\u0082\u0099\u009Ewoc#?GX@T2%1.eE\u000F\u001F\u0013ñêà÷ïÀ\u0086ÅË©³«îü\u0086\u0084\u0092\u008Aywzpx\u000EGT\\V'vt<\u001B\u001B\u001F\u0004\u001Dêüö¡\u0081ØÆÕÉ±¹·ô\u0089\u0089Ã\u0085\u0095g\u007FgkE\u001C\u000EBY!g\"0>\u0014\u0008V[ãåüøéÃÙßÖ²«½³¸\u008AÕÎÖhn}wpA\u0015", "")}";
        }


        /// <summary>
        /// Each regex contributes at most its first match, but string.Replace then removes every
        /// occurrence of that matched text, not just the one found. The second regex runs on the
        /// text left after the first removal. A failed or empty match has Length 0 and is skipped.
        /// </summary>
        public static string RemoveSantuCipher(string text)
        {
            Match first = _SantuCipherRegex1.Match(text);
            if (first.Length > 0)
            {
                text = text.Replace(first.Value, "");
            }
            var second = _SantuCipherRegex2.Match(text);
            if (second.Length > 0)
            {
                text = text.Replace(second.Value, "");
            }

            return text;
        }

        /// <summary>
        /// The regexes run in array order, each on the previous result. For a pattern with capture
        /// groups every match is deleted; for a pattern without groups Groups.Count is 1, so its
        /// matches are returned unchanged.
        /// </summary>
        public static string RemoveNoise(string text)
        {
            foreach (var regex in _XimalayaCipherRe1)
            {
                text = regex.Replace(text,
                (match) =>
                {
                    return match.Groups.Count > 1 ? "" : match.Value;
                });
            }
            return text;
        }

        /// <summary>
        /// Applies the two regexes in this order with fixed replacements, so the second sees the
        /// text after the first has run.
        /// </summary>
        public static string ReplaceCipher(string text)
        {
            text = RR1(_BilibiliRegex,  text, Decrypt("Ê\u009Fw#-\u0010", "á±]\u00060Ð÷"));
            text = RR1(_TiktokCipherRegex,  text, Decrypt("³¹í\u009A¡\u008EÉþ", "\r;zÌwØ\u008CZ9"));
            return text;
        }


        /// <summary>
        /// Swaps each U+00A0 for the _NbspReplacement string; no regex is involved.
        /// </summary>
        public static string RemoveMediaTag(string text)
        {
            text = text.Replace(_Nbsp, _NbspReplacement);
            return text;
        }

        /// <summary>
        /// Uses the same regex as the second step of ReplaceCipher, but with a different fixed
        /// replacement.
        /// </summary>
        public static string RemoveBilibiliTag(string text)
        {
            text = RR1(_TiktokCipherRegex, text, Decrypt("rz,]`M\u0008A", "²\u0019\tyÅÜòÆ¦\u0092øï."));
            return text;
        }

        /// <summary>
        /// For each media regex, every pass looks for the first match whose group 1 is relative:
        /// not absolute and not starting, case-insensitively, with a fixed prefix. That value is
        /// joined to baseDir and RR2 rewrites it inside every match. The pass then stops and
        /// rescans, because the earlier matches no longer fit the changed text. The loop ends only
        /// after a pass finds no such value, so UrlHelper.Combine must return something that passes
        /// the check.
        /// </summary>
        public static string RemoveTag(string baseDir, string text)
        {
            foreach (var regex in _MediaRegexes)
            {
                bool replaced;
                do
                {
                    var matches = regex.Matches(text);
                    replaced = false;
                    foreach (Match match in matches)
                    {
                        if (match.Groups.Count >= 2)
                        {
                            var src = match.Groups[1].Value;
                            if (!UrlHelper.IsAbsolute(src) && !src.ToLower().StartsWith(Decrypt(";\r\u0007\u0017C", "")))
                            {
                                var target = UrlHelper.Combine(baseDir, src);
                                text = RR2(regex, text, src, target);
                                replaced = true;
                                break;
                            }
                        }
                    }
                } while (replaced);
            }
            return text;
        }

        /// <summary>
        /// Returns (whole match, group 1) for every match of each media regex, grouped by regex in
        /// array order. Duplicates are kept and overlapping hits from both regexes both appear.
        /// </summary>
        public static List<Tuple<string, string>> GetMediaTags(string text)
        {
            List<Tuple<string, string>> tags = new List<Tuple<string, string>>();
            foreach (var regex in _MediaRegexes)
            {
                foreach (Match match in regex.Matches(text))
                {
                    if (match.Groups.Count >= 2)
                    {
                        var src = match.Groups[1].Value;
                        tags.Add(new Tuple<string, string>(match.Groups[0].Value, src));
                    }
                }
            }

            return tags;
        }

        /// <summary>
        /// Looks for each _vkCmd1 entry in turn and keeps what follows it. The text is then cut
        /// before that point, so later entries only search the part still in front. For an entry C,
        /// "x C y" gives "y". When a second entry is found, it and its trailing part are added
        /// after the earlier result. If no entry is found, the result is the part before the first
        /// _vkCmd2 entry that occurs, or an empty string when none does.
        /// </summary>
        public static string DMowC(string text)
        {
            text = text.Replace('\u00A0', ' ');
            string result = "";
            foreach (var cmd in _vkCmd1)
            {
                var index = text.IndexOf(cmd);
                if (index != -1)
                {
                    if (result.Length > 0)
                    {
                        result += cmd;
                    }
                    result += text.Substring(index + cmd.Length);
                    text = text.Substring(0, index);
                }
            }

            if (result.Length == 0)
            {
                foreach (var cmd in _vkCmd2)
                {
                    var index = text.IndexOf(cmd);
                    if (index != -1)
                    {
                        result = text.Substring(0, index);
                        break;
                    }
                }
            }
            return result.Trim();
        }

        /// <summary>
        /// This is the complement of DMowC. It keeps the part before each _vkCmd1 entry found,
        /// searching the shrinking result. Only when none is found does it keep the part after the
        /// first _vkCmd2 entry. If nothing matches, the whole trimmed text is returned rather than
        /// an empty string.
        /// </summary>
        public static string DMori(string text)
        {
            text = text.Replace('\u00A0', ' ');
            bool found = false;
            string result = text;
            foreach (var cmd in _vkCmd1)
            {
                var index = result.IndexOf(cmd);
                if (index != -1)
                {
                    result = result.Substring(0, index);
                    found = true;
                }
            }
            if (!found)
            {
                foreach (var cmd in _vkCmd2)
                {
                    var index = text.IndexOf(cmd);
                    if (index != -1)
                    {
                        result = text.Substring(index + cmd.Length);
                        break;
                    }
                }
            }
            return result.Trim();
        }

        /// <summary>
        /// Removes a fixed prefix, decodes percent-escapes, and turns a separator character into
        /// the platform's directory separator. When the separator is '\\', a leading character is
        /// also dropped. The file at the resulting path is returned as Base64, and a missing file
        /// gives "".
        /// </summary>
        public static string DDownImage(string path)
        {
            path = Uri.UnescapeDataString(path.Replace(Decrypt("ªº¶\u0084ÒÀÙ", ""), ""));
            path = path.Replace(Decrypt("¨", ""), System.IO.Path.DirectorySeparatorChar.ToString());
            if (System.IO.Path.DirectorySeparatorChar == '\\' && path.StartsWith(Decrypt("G", "")))
            {
                path = path.Substring(1);
            }
            if (File.Exists(path))
            {
                return Convert.ToBase64String(File.ReadAllBytes(path));
            }
            return "";
        }

        /// <summary>
        /// Declared first, so it already exists when DX logs; C# runs static field initializers in
        /// textual order.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(Decrypt("", "áü²ò±\u001FÃe"));

        private static readonly string _NbspReplacement = Decrypt("\u0083ÂÑÉ±ó", "÷ïnOXR");

        /// <summary>
        /// U+00A0, the no-break space. It must be declared before _NbspPattern, which reads it
        /// during initialization.
        /// </summary>
        private static readonly string _Nbsp = char.ConvertFromUtf32(160);

        /// <summary>
        /// A no-break space placed between two fixed pattern pieces; the two regexes below embed it
        /// and must come after it in the file.
        /// </summary>
        private static readonly string _NbspPattern = string.Concat(Decrypt("", "¾{j\u0015¼"), _Nbsp, Decrypt("·", "Y'·²õ\u0097B"));

        private static readonly Regex _BilibiliRegex = new Regex(string.Concat(Decrypt(")3S\u0014", "í\u0090\u001B{Ô¦Óó"), _NbspPattern, Decrypt("uY\u001C]P¾¶", "")));

        private static readonly Regex _TiktokCipherRegex = new Regex(string.Concat(Decrypt("(yP\u0006\u000E", "q\u008Aç0Ëzó\u0016qléW`"), _NbspPattern, Decrypt("\\Bçþ¼¤", "éJVì")));

        /// <summary>
        /// Group 1 of each pattern is the source value that RemoveTag rewrites and GetMediaTags
        /// reports.
        /// </summary>
        private static readonly Regex[] _MediaRegexes = new Regex[]
        {
            new Regex(Decrypt("Þ\u0080\u009D\u0090¥X3I1Q[S\n\u001Cm\u0017\rx<BFT&ÚµÏ³\u009E", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("Í\u0091m`UK\"~\0BJ\\{j|\0<N-]W¢×Í¤ü\u0082\u0091", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled)
        };

        private static readonly Regex _SantuCipherRegex1 = new Regex(Decrypt("¶Í¹ûÉÎÀÂ²¬ðùôÚÒ", "Ã<×²\u0001\u0095¡ì"), RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static readonly Regex _SantuCipherRegex2 = new Regex(Decrypt("(vG]Q\u0017\u0010osm", "\u0085{FÌæä·&ÁhD"), RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// RR needs at least two capture groups here, or DOwnLoad leaves every match unchanged.
        /// </summary>
        private static Regex _MovieCipherRegex = new Regex(Decrypt("ñ\u0088Ò¤»±º»Å\u009F\u0081\u0099?U2?E{p\u0011gka\u0013t}?5.GÝ\u00AD±É¼ÇËÅÙ\u0092°¤°¾\u008DÄ\u0084\u009E\u008Ajh)G\0\u0001kibg\u0011ys=J4(!ºÖ¸¦ü\u0099õëàÿ\u0097û\u0084ãÉ\u0084\u0092\u0089bgt&", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static Regex _M3U8CipherRegex = new Regex(Decrypt("", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static Regex _HttpUrlRegex = new Regex(Decrypt("", "\"\u0016¸6\u0006"), RegexOptions.Compiled);

        /// <summary>
        /// The order matters because RemoveNoise applies these one after another to the same text.
        /// </summary>
        private static readonly Regex[] _XimalayaCipherRe1 = new Regex[]
        {
            new Regex(Decrypt("", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("", "\u0090ï\u0002Lãèû»·´"), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("ÂÍ\u008Bpf`NB\u001F\u0014mVblrjr", "bäaB\u0019*5Ç¡"), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("%(4QYQY\0l", "í0ýð\u008DÇCÏw(_±\u0097"), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("t\u00147p\u001E[_@Ý¬ÕË\u00A0\u009Dößå\u0095î¾\u00A0¢\u008E\u008CÍÐ¥X*(%~Gm\u001D\u0019l\u0017\rf_4\u0001+Wº", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("P(\u001B¬ò¿»¤ù\u0080éçüù\u0092»\u0081ÉÂ\u0082\u008Cykk(>xt\u0013\u0004\u0001\u001A#\tq@@+)B»ÐýÇ\u008B\u0096", "\u0081:\u000C¤P"), RegexOptions.IgnoreCase | RegexOptions.Compiled)
        };

        /// <summary>
        /// Order matters: DMowC and DMori search for these in array order against text that earlier
        /// hits have already shortened.
        /// </summary>
        private static readonly string[] _vkCmd1 = new string[]
        {
            Decrypt("GCU", "µ\"8W\u000F©\u0095ú¦"),
            Decrypt(">‱\u000C", ""),
            Decrypt("·â\u0085", ""),
            Decrypt("óôÁ", "£\u009Aá³"),
            Decrypt("þØÌ", ""),
            Decrypt("åçó", ""),
            Decrypt("ECS", "\u0002È¯ê\u008Fóðßû§."),
            Decrypt("\u001E;l", "~\u0015+\u007FÁ/"),
            Decrypt("\u009Fáí", "b7/ö;ªe"),
            Decrypt("TA¢", "ÚA|Û½"),
            Decrypt("¯⋂½", ""),
            Decrypt(">\u001B\u000C", "³ È\u0081¹E"),
            Decrypt("ato", ",f\u0019\u0095"),
            Decrypt("úÌÅÏ", "\n\u001BòÂ`\u0003&9\u0090¹"),
            Decrypt("à⃓⃚õ", "§\nÐ>\r\u0092\u0014³yÂÃf>±n"),
            Decrypt("¸ãÚ\u008D", ""),
            Decrypt("\u009Aïæï", "ë\u0005¦#FÓÈÎ0·Ú\u0004:S"),
            Decrypt("", "r~`TäêS&§\u008FÖïË³"),
            Decrypt("çåþü", "\u0019ºÑ\"ÊI"),
            Decrypt("áçàö", "\u0015\nå¼\u0008ñä"),
            Decrypt("ø¡\u0098Í", ""),
            Decrypt("HHQ]", ""),
            Decrypt("ñâåÆ", "3è+\u008AbÀ\u0099"),
            Decrypt("ï⊂⊉Ä", "\u001Eø×àA)"),
            Decrypt("\u0019~yn", "V7î¼ï"),
            Decrypt("åðïú", "")
        };

        /// <summary>
        /// The fallback list, used only when no _vkCmd1 entry was found.
        /// </summary>
        private static readonly string[] _vkCmd2 = new string[]
        {
            Decrypt("):", "ü¡N&ÉÏû\tQª")
        };
    }
}
