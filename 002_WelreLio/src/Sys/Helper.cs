/*
 * Static text helpers that clean and rewrite strings. They normalize text and turn non-ASCII
 * whitespace into spaces, rewrite regex matches for tags and embeds, strip markers and patterns,
 * collapse spaces, resolve relative links against a base, read a local file as Base64, and split
 * text at a list of separators. Every literal, regex pattern and separator is kept encoded and
 * turned into text by the private Decrypt, which the static fields call once at type
 * initialization and the methods call on each use. All regexes and separator lists are shared
 * read-only state built in field order when the type is initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys
{
    /// <summary>
    /// Stateless apart from the static fields at the bottom, so every method can be called in any
    /// order and from any thread that only reads.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Normalization runs first, so ReplaceExoticWhitespace also sees any whitespace characters
        /// that the normalizer produces.
        /// </summary>
        public static string CleanText(string text)
        {
            return ReplaceExoticWhitespace(TextNormalizer.Normalize(text));
        }
        /// <summary>
        /// Reversible character transform: the same key applied to an output string gives back the
        /// input, because XOR with the same mask undoes itself.
        /// </summary>
        private static string Decrypt(string data, string key)
        {
            // Sums the first four key characters as an int and truncates the sum to 16 bits by the
            // char cast. The rest of the key is ignored.
            char num = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] array = data.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                // Because % binds tighter than ^, each character is XORed with (num + i*7) mod
                // 255, a mask from 0 to 254, so only the low byte changes. With num = 300 the
                // masks are 45 at i = 0, 52 at i = 1 and 49 at i = 37.
                array[i] = (char)(array[i] ^ (num + i * 7) % 255);
            }

            return new string(array);
        }
        /// <summary>
        /// Input must hold only well-formed surrogate pairs, since char.ConvertToUtf32 throws on an
        /// unpaired surrogate.
        /// </summary>
        public static string ReplaceExoticWhitespace(string text)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                int codePoint = char.ConvertToUtf32(text, i);
                // ASCII whitespace such as tab, newline and space (code points 126 and below) is
                // kept. Any other character that char.IsWhiteSpace accepts, for example U+00A0
                // (160) or U+2003, becomes one plain space and is logged with its index and code
                // point.
                if (codePoint > 126 && char.IsWhiteSpace(text[i]))
                {
                    Logger.Debug(LogMessage.Create(Decrypt("\u00155\u0014\u0006\u000BV\náâàý\u0080ÐÆÜÈ¦¹¡¹¼\u0083Í\u0080\u0093b~1zmCL_Hb\u00031!?6\u000F\u0001\u0013ñü¯»°\u0084þ\u0099Âðý\u0096á¡ÃªÑ", "Þ\u0099)±×X\u0099UðìM") + i.ToString() + Decrypt("%2KEWBT_*$6x(\u000F\u0019\u001C[ã©þøìÈÍß\u009A²¸®µ¸Ä\u0088\u009A\u0098silbxV\u0005", "\u0087\u00A0åüU<Ð"), new object[] { codePoint }), 45);
                    stringBuilder.Append(' ');
                }
                else
                {
                    stringBuilder.Append(text[i]);
                    // Copies both halves of a surrogate pair so a supplementary character is never
                    // split.
                    if (i + 1 < text.Length && char.IsSurrogatePair(text, i))
                    {
                        stringBuilder.Append(text[i + 1]);
                    }
                }

                // Advances past the whole pair, so the low surrogate is never read on its own.
                i += char.IsSurrogatePair(text, i) ? 2 : 1;
            }

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Groups.Count counts the groups the pattern defines, not those that took part in the
        /// match. A pattern with groups gets only oldValue replaced inside each matched text, and
        /// the rest of the match stays. A pattern without groups has each whole match replaced by
        /// newValue.
        /// </summary>
        public static string ReplaceInMatches(Regex regex, string input, string oldValue, string newValue)
        {
            MatchEvaluator evaluator = delegate (Match match)
            {
                if (match.Groups.Count > 1)
                {
                    return match.Groups[0].Value.Replace(oldValue, newValue);
                }

                return newValue;
            };
            return regex.Replace(input, evaluator);
        }
        /// <summary>
        /// An evaluator is used instead of a replacement string, so any $ sequences in replacement
        /// are inserted literally rather than read as group references.
        /// </summary>
        private static string ReplaceAll(Regex regex, string input, string replacement)
        {
            MatchEvaluator evaluator = delegate (Match match)
            {
                return replacement;
            };
            return regex.Replace(input, evaluator);
        }
        /// <summary>
        /// Matches from a pattern with fewer than two capture groups are returned unchanged.
        /// Otherwise groups 1 and 2 go to replacer, and its result replaces the whole match.
        /// </summary>
        private static string ReplaceWithGroups(Regex regex, string input, Func<string, string, string> replacer)
        {
            MatchEvaluator evaluator = delegate (Match match)
            {
                if (match.Groups.Count > 2)
                {
                    string firstGroup = match.Groups[1].Value;
                    string secondGroup = match.Groups[2].Value;
                    return replacer(firstGroup, secondGroup);
                }

                return match.Value;
            };
            return regex.Replace(input, evaluator);
        }
        public static string ConvertTags(string text)
        {
            // The first group gets two substring replacements and is then joined with the second
            // group between fixed pieces. Nothing changes unless TagRegex defines two groups.
            return ReplaceWithGroups(TagRegex, text, (string first, string second) =>
            {
                string replaced = first.Replace(Decrypt("&'3=;I", ""), Decrypt("K\">20`\u0010P", ""));
                replaced = replaced.Replace(Decrypt("1U@RC$:a 4\t\u000E\u001DWãèãºêÊÎÔ×\u0090", "ÅúM\u0010"), Decrypt("", "Õil=Åß»nÑ"));
                return Decrypt("", "") + replaced + Decrypt("\u0089\u008C", "") + second + Decrypt("»¡ô¢", ">ªØÅ\u0091Ì}Ô\u008C");
            });
        }
        public static string ConvertEmbeds(string text)
        {
            // The arguments are swapped on purpose: group 2 becomes the content and group 1 the
            // source.
            return ReplaceWithGroups(EmbedTagRegex, text, (string first, string second) => BuildEmbed(second, first));
        }
        public static string BuildEmbed(string content, string source)
        {
            // The first test wins when a source contains both markers. A source that contains
            // neither throws a plain Exception.
            if (source.IndexOf(Decrypt("\u0087ix`n@L\u001ETQ(", "")) > -1)
            {
                return BuildEmbedFromSource(content, source);
            }

            if (source.IndexOf(Decrypt("", "Ý÷\u001CÈ\u0083Q")) > -1)
            {
                return BuildMarkup(content, source);
            }

            throw new Exception(Decrypt("[ddMEU\u00194(n63\r\u001C\u0014\n\u000B¦ûýÿÇÆ\u0090âì\u0089ì¤³\u0095\u0080Ï\u0095\u0091d\u007F`'\u0003^FRX+f>0\u000E\u000CLU\u0008ìªðûëÓÌØ\u009B«¯¢¶³\u0080ÂÓ¿zyutj@H\u0013C.=;#?\u0001E\u0011\u0016í§áç¼ÕÃÜÝÐè®»¶Â¼¢»Ò&c{iOH\\^D (s<\u000E\u001AO\u0013\u0010æîöýÉÉÉ\u0095Þºê\u009F·«\u0083\u009EÔ\u008Bbye}1", ""));
        }
        public static string ExtractEmbed(string text)
        {
            // Only the first match is used. Later embeds in the text are ignored.
            Match match = EmbedRegex.Match(text);
            if (!match.Success)
            {
                return null;
            }

            string input;
            // Group 1 is preferred. Group 2 is the fallback, and null comes back when neither
            // group took part in the match.
            if (match.Groups[1].Success)
            {
                input = match.Groups[1].Value;
            }
            else
            {
                if (!match.Groups[2].Success)
                {
                    return null;
                }

                input = match.Groups[2].Value;
            }

            return WrapEmbed(input);
        }
        /// <summary>
        /// Checks only for a match, so a true result does not promise that ExtractEmbed returns
        /// non-null, because that method also needs group 1 or 2 to succeed.
        /// </summary>
        public static bool IsEmbed(string text)
        {
            return EmbedRegex.IsMatch(text);
        }
        public static string BuildMarkup(string content, string source)
        {
            source = source.Replace(Decrypt("", ""), Decrypt("", "\u0093\u0015>çv"));
            return Decrypt("[\u0007\u0013\u000Eâçô¸èÏÉÀÓÿîåçîÂÌ\u009B\u009Fknxc#\u0002\u001E\u000B\u000Bfh+7)\u0005F\u0004\u0010äâá¸èÊÞÝÝ\u0082á", "Y]\u0091\u001F4³") + content + Decrypt("«³éÓË\u0092\u0091", "") + source + Decrypt("", "");
        }
        public static string BuildEmbedFromSource(string content, string source)
        {
            // The details from SourceResolver are discarded. Only the resolved value is wrapped.
            return WrapEmbed(SourceResolver.Resolve(source, out string details));
        }
        public static string WrapEmbed(string value)
        {
            return Decrypt("", "") + value + Decrypt("ÈÑ\u008Cisbp!\u0001s^Mk3/1{\u0014\0\u0014\u0012\u0011¥üÿûØÍÝ\u0094\u009D¢¹³´\u0085\u0085\u0081\u0087\u0098ay/;\u0010\u0005\u000ETP/%&e}\u0007\u000E\u0017\u001EîìâøóÀØÖÈúè®£©\u008B\u009B\u009E\u0098x3/uqM[PV!5*x+\u0011\u0003\u0005\u001DD¦èúøÐÐÀÃÛ¡á¾¿\u0085\u0081\u008EÍÝbuauRK@FX\u007Fk\"0\u0003\u0013\u001B\u0007\u0019®ãÿµïÏÎÀÎ°¬ë÷©\u0080\u008EÞ\u0089jhbr<\u0005M_V.?)#1\u0008\u0018\u0011\u000Båâà«\u00A0\u008CÃ×ÊÞ«¨ê", "");
        }
        public static string StripMarkers(string text)
        {
            // A failed match has Length 0, as does an empty match, so neither removes anything.
            Match match = StartMarkerRegex.Match(text);
            if (match.Length > 0)
            {
                // string.Replace removes every occurrence of the matched text, not only the first
                // one that was found.
                text = text.Replace(match.Value, "");
            }

            // The end marker is searched in the text after the start marker has been removed.
            match = EndMarkerRegex.Match(text);
            if (match.Length > 0)
            {
                text = text.Replace(match.Value, "");
            }

            return text;
        }
        public static string StripPatterns(string text)
        {
            foreach (Regex regex in StripRegexes)
            {
                // Each regex works on the output of the one before it. A regex that defines
                // capture groups has every match removed. A regex without groups leaves its
                // matches as they are.
                text = regex.Replace(text, (Match match) => (match.Groups.Count > 1) ? "" : match.Value);
            }

            return text;
        }
        public static string NormalizeSpaces(string text)
        {
            // The pattern replacement runs before the run replacement, so the run regex sees the
            // output of the first pass.
            text = ReplaceAll(SpacePatternRegex, text, Decrypt("²÷î\u008C\u0094»", "ÑÕ¡Etù"));
            text = ReplaceAll(SpaceRunRegex, text, Decrypt("¤°Ö\u0093¾\u0087²÷", "z\u008E¿Ï\u0087"));
            return text;
        }
        public static string EncodeNonBreakingSpaces(string text)
        {
            // Every U+00A0 is replaced, with no regard to context.
            text = text.Replace(NonBreakingSpace, NonBreakingSpaceReplacement);
            return text;
        }
        public static string ReplaceSpaceRuns(string text)
        {
            // Uses the same run regex as NormalizeSpaces but a different replacement, and skips
            // the first pattern pass.
            text = ReplaceAll(SpaceRunRegex, text, Decrypt("mw/XgH\u000B¼", ""));
            return text;
        }
        public static string ResolveLinks(string baseValue, string text)
        {
            foreach (Regex regex in LinkRegexes)
            {
                MatchCollection matchCollection;
                bool changed;
                // Rewriting the text makes the current MatchCollection stale, so the loop rescans
                // after each rewrite. It ends only when a full scan finds no qualifying value.
                // Each combined value must therefore pass UrlHelper.IsAbsolute or start with the
                // excluded prefix.
                do
                {
                    matchCollection = regex.Matches(text);
                    changed = false;
                    foreach (Match match in matchCollection)
                    {
                        if (match.Groups.Count >= 2)
                        {
                            string value = match.Groups[1].Value;
                            // The prefix check lowercases the value first, so it ignores case.
                            if (!UrlHelper.IsAbsolute(value) && !value.ToLower().StartsWith(Decrypt("", "¬Dg\u0090Y")))
                            {
                                string newValue = UrlHelper.Combine(baseValue, value);
                                // ReplaceInMatches rewrites the value in every match of this regex
                                // at once, including other links whose matched text contains the
                                // same substring.
                                text = ReplaceInMatches(regex, text, value, newValue);
                                changed = true;
                                break;
                            }
                        }
                    }
                }
                while (changed);
            }

            return text;
        }
        public static List<Tuple<string, string>> FindLinks(string text)
        {
            List<Tuple<string, string>> list = new List<Tuple<string, string>>();
            // Entries come in regex order and then in text order. Duplicates and absolute links
            // are kept.
            foreach (Regex regex in LinkRegexes)
            {
                foreach (Match match in regex.Matches(text))
                {
                    if (match.Groups.Count >= 2)
                    {
                        string value = match.Groups[1].Value;
                        // Each tuple holds the whole matched text and its first group.
                        list.Add(new Tuple<string, string>(match.Groups[0].Value, value));
                    }
                }
            }

            return list;
        }
        public static string ReadFileAsBase64(string url)
        {
            // A fixed prefix is removed before percent-escapes are decoded, so an escaped form of
            // that prefix would survive.
            url = Uri.UnescapeDataString(url.Replace(Decrypt("ec}}%\t\u0002", "}N\t.Ý["), ""));
            // The ?? "" never applies, because ToString on a char never returns null.
            url = url.Replace(Decrypt("\u0019", "'+ìö\u001D(*\u0098 Ð"), Path.DirectorySeparatorChar.ToString() ?? "");
            // On Windows, where the separator is a backslash, one leading character is dropped so
            // the rest can work as a drive path.
            if (Path.DirectorySeparatorChar == '\\' && url.StartsWith(Decrypt("\u0012", "\u00ADD\tS&¶ÜÊ+8Û3Ú")))
            {
                url = url.Substring(1);
            }

            if (File.Exists(url))
            {
                return Convert.ToBase64String(File.ReadAllBytes(url));
            }

            // A missing file gives an empty string, not an exception. Read errors on an existing
            // file still throw from File.ReadAllBytes.
            return "";
        }
        public static string GetTextBeforeSeparator(string text)
        {
            // Turning non-breaking spaces into plain spaces lets separators written with plain
            // spaces match.
            text = text.Replace('\u00A0', ' ');
            bool found = false;
            string result = text;
            // Each separator found cuts result again, so it ends before the earliest occurrence
            // found. With separator A at index 6 and B at index 3 in a 10-character text, the cuts
            // give 6 and then 3 characters.
            foreach (string separator in Separators)
            {
                int index = result.IndexOf(separator);
                if (index != -1)
                {
                    result = result.Substring(0, index);
                    found = true;
                }
            }

            if (!found)
            {
                // The fallback works the other way: it keeps the text after the first alternative
                // separator found, searched in the full text.
                foreach (string separator in AlternativeSeparators)
                {
                    int index = text.IndexOf(separator);
                    if (index != -1)
                    {
                        result = text.Substring(index + separator.Length);
                        break;
                    }
                }
            }

            return result.Trim();
        }
        public static string GetTextAfterSeparator(string text)
        {
            text = text.Replace('\u00A0', ' ');
            string result = "";
            // Tails build up in reverse text order. With hypothetical separators "#" then "|", the
            // text "a|b#c" gives "c", then the text is cut to "a|b", and the result becomes "c|b".
            foreach (string separator in Separators)
            {
                int index = text.IndexOf(separator);
                if (index != -1)
                {
                    if (result.Length > 0)
                    {
                        result += separator;
                    }

                    result += text.Substring(index + separator.Length);
                    text = text.Substring(0, index);
                }
            }

            if (result.Length == 0)
            {
                // The fallback keeps the text before the first alternative separator found.
                foreach (string separator in AlternativeSeparators)
                {
                    int index = text.IndexOf(separator);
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
        /// Initialized first among the static fields, so it is ready before any method can log.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger("Helper");
        private static readonly string NonBreakingSpaceReplacement = Decrypt("1pG_C\u0001", "\u0090~ÆA\u0012å");
        /// <summary>
        /// U+00A0, the non-breaking space. Declared before SpaceClass because static initializers
        /// run in textual order, and SpaceClass reads this value.
        /// </summary>
        private static readonly string NonBreakingSpace = char.ConvertFromUtf32(160);
        /// <summary>
        /// A shared character-class fragment that includes the non-breaking space. Both space
        /// regexes are built from it.
        /// </summary>
        private static readonly string SpaceClass = string.Concat(Decrypt("\\.Ih\u007FXmVc ", ""), NonBreakingSpace, Decrypt("\u0004", ""));
        private static readonly Regex SpacePatternRegex = new Regex(string.Concat(Decrypt("\\H\u001EK", ""), SpaceClass, Decrypt("FH\u000B¬£¯©", "CUoe\u0088¯ØR")));
        private static readonly Regex SpaceRunRegex = new Regex(string.Concat(Decrypt("û¬§óÝ", ""), SpaceClass, Decrypt("Ö9na5\u001F", "")));
        /// <summary>
        /// Resolving and finding links both treat group 1 of these patterns as the link value.
        /// </summary>
        private static readonly Regex[] LinkRegexes = new Regex[]
        {
            new Regex(Decrypt("²üñÄñï\u0086âì¾¦¸ßËØ¬\u00A0$P>2\0rn\tcor", "9\u009DpGæC:g<\u001BDa"), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("\u0080ª§¶\u0083\u0081Ø°Þ\u0088qi,?7}s\u0013fh`w\u000C\0[1YD", "è_\\\u0018Y¤\u008CðûS\u0084îö\r"), RegexOptions.IgnoreCase | RegexOptions.Compiled)
        };
        private static readonly Regex StartMarkerRegex = new Regex(Decrypt("", "\\¶\u008AÇ5\u0006_"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex EndMarkerRegex = new Regex(Decrypt("", "f\u0019[«\u008D"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Not readonly. ConvertTags depends on this pattern defining at least two groups.
        /// </summary>
        private static Regex TagRegex = new Regex(Decrypt("J!MM@X-\"n&.\0W-ZWÝÓÈ¹ÿ\u0083\u0099ë\u009Cå\u0097\u008D\u0086ßµÅÉ¡%hrn@\u0005Y_Y!$\u007F-\t\u0013\u0002\u0010Aß¨¹ÃÁú\u008Fé\u0091ë\u0095ò\u008C\u0080¹Ò®Ð=U.L@y\u0010n\u0010\u001Dt`?;\u0016\n\u001F\u001C¾", "\u0096xÙ-\u0097-Ú+Ã"), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static Regex EmbedTagRegex = new Regex(Decrypt("C\u001AL\u0014X.(#$c9N\u0005\u0013åíà»ñÍÅÙåâç¦§¹\u0085×\u00ADÚ(\\PI>~\0\u0018d\u001D\u001D\u0013\u0008e?CO+@\u00AD×ÍÆ\u009Dõ\u0085\u009Fáøä³ç", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// The only pattern here without IgnoreCase, so embed detection is case-sensitive.
        /// </summary>
        private static Regex EmbedRegex = new Regex(Decrypt("k\u0014|p\rbr:WT\u0007¯¤Ì\u00AD¾Ùð\u0089\u0097ìèæéõÛÑ®¢ TT87xvn\u0011nm\u0012|\0>6Y\u0010\u000Bòýç¡þ\u0086ì\u0098\u0096úöûåÛ\u009F\u0098\u0081¡+p~F\u000F\u0001VYH0>0<<I\r\u001A\u0011ß¥¹§¥ÑÌÀØª\u0095ï¡ã\u0099\u009F\u009B\u0095p}cK1\u000CPJU4<:\ns\u0006\u000E.V©¯Õ¥±\u009Aë\u009CâÞë·\u008Bö¿\u0092ÁÆ\u0083/%+!yu\u000F\u0011c\u001E\u0012\u000F)<BFI!\u00AD÷úíÔ×Ý\u008Fàì\u0096þðàÜÅËÁt}fD1Z@h\u0015k0?\"*\u0010\u000E\u0016&¯ëàûÁ\u008B\u0083\u008D\u0083·¦º¶´¿Õ\u0087Å|tfznWYm\u0017\u0016:4;.\u0016\u001C,Y\u001CàÐ¼³\u0089ó\u009F\u009B\u0084\u0085æ\u0088¸Í\u009D±Ø¡\u007F:#d\t\u000F\u0011\u000Fg\u001Fuw\u0005\u000481\u0007&¨\u00A0¯¾º", ""), RegexOptions.Compiled);
        /// <summary>
        /// Only entries that define capture groups remove text in StripPatterns.
        /// </summary>
        private static readonly Regex[] StripRegexes = new Regex[]
        {
            new Regex(Decrypt("", "Dó;Öý\u0090¦"), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("\0\u0013EM%%\t\u0007\\Y2\u001B!©µ¯±", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("\u000C\u0017\u001DJ0& ku", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("", ""), RegexOptions.IgnoreCase | RegexOptions.Compiled),
            new Regex(Decrypt("", "¹Ä\u0089\u0085P]"), RegexOptions.IgnoreCase | RegexOptions.Compiled)
        };
        /// <summary>
        /// Order matters: it decides which tail comes first in the result of GetTextAfterSeparator.
        /// </summary>
        private static readonly string[] Separators = new string[]
        {
            Decrypt("", "\u00A0\u0092µ»Yð"),
            Decrypt("Æ\u20F9Ô", "IOúS§"),
            Decrypt("¸ã\u0086", "&2º\u00859ªì4#"),
            Decrypt("ëüù", ""),
            Decrypt("DVR", ""),
            Decrypt("ÓÑ\"", "\u0095Ië)\u008B2\u000B$;"),
            Decrypt("Ø/'", "Í\nRÎ"),
            Decrypt("p)~", "Ø7÷H\u009C+\u0019t®"),
            Decrypt("\u0015\u001Bc", "1äCÛã*=\u001Auf\u0016Èt\n"),
            Decrypt("XE¦", ""),
            Decrypt("\u0015≨c", "1$!¾ÉFV\u008B)"),
            Decrypt("\u0014\u0005b", ""),
            Decrypt("LOZ", "øÔNP\u000EÇ¦Z\\"),
            Decrypt("\u000B\u001F\u0014`", "Fß×-y\u008A"),
            Decrypt("Ë⃦⃭!", "hNMçÍÁ\u0004"),
            Decrypt("¥ðïº", "ÚðÜÜÐB,*S\u00873"),
            Decrypt("", ""),
            Decrypt("ÒÄ<(", "lyÌ@\u009C"),
            Decrypt("óñÊÈ", "\u0017Ë\u0010à!/"),
            Decrypt("ÿÉÂÔ", "\u0094ðØ\u0081"),
            Decrypt("\u0010I@e", ""),
            Decrypt("", "f\u00A03aÇÙB"),
            Decrypt("ÏÌÇ%", "\u009D\u009CsBÓÛ"),
            Decrypt("¢⋝⋄·", "Þ'Ð«Ãî\u000C:"),
            Decrypt("µ¢\u009D\u008A", "\u008Eø\u000Fþ¹Þó\u001Eþ;±²_åñg"),
            Decrypt("~YPS", "ê¯êØèÓóX½ä")
        };
        /// <summary>
        /// Consulted only when no entry in Separators is found.
        /// </summary>
        private static readonly string[] AlternativeSeparators = new string[] { Decrypt("jw", "") };
    }
}
