/*
 * Static text helpers that normalize whitespace, rewrite regex-matched fragments of markup, strip
 * marker text, point relative image sources at a base path, read files as Base64 and split
 * footnote labels. All patterns and literal fragments are built once, at type initialization, by
 * passing string pairs through Decode, and the resulting regexes and arrays are shared by every
 * method. Most public methods are independent string-in, string-out transforms; the private
 * ReplaceMatches, ReplaceGroups and ReplaceInMatches wrap Regex.Replace with a MatchEvaluator and
 * carry the actual rewriting. The footnote methods read the same separator arrays in array order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WelreLio.Sys.Logging;

namespace WelreLio.Converter
{
  public static class TextConverter
  {
    /// <summary>
    /// Shared logger; only ReplaceUnicodeWhitespace writes to it, one debug entry per replaced
    /// character.
    /// </summary>
    private static readonly ILogger Logger = LoggerFactory.GetLogger(Decode("âÕ¡\u0089\u00A0¸\u0089\u0089À¦\u0085w%ZmMK{AU/#%!", "{>W¥ù\\|Ì\u0017Cñ\""));
    private static readonly string NonBreakingSpaceReplacement = Decode("Ò\u0095aya#", "");
    /// <summary>
    /// Code point 160 is U+00A0, the no-break space, as a one-character string.
    /// </summary>
    private static readonly string NonBreakingSpace = char.ConvertFromUtf32(160);
    /// <summary>
    /// The no-break space is spliced between two decoded pieces so that SpacePatternRegex and
    /// SpaceRunRegex share the same fragment.
    /// </summary>
    private static readonly string SpaceClassPattern = Decode("·Ó¦vUbKpyJ", "\u001Að\u0093N{") + NonBreakingSpace + Decode("«", "\u0001óu\u008CpÏ");
    private static readonly Regex SpacePatternRegex = new Regex(Decode("", "±\u0015\nTòñ\tæ\u0081ño") + SpaceClassPattern + Decode("", ""));
    private static readonly Regex SpaceRunRegex = new Regex(Decode("´íä²\u009A", "î£¸=¾eñô\u008D") + SpaceClassPattern + Decode("¶\u0098ÉÀ\u0096þ", ""));
    /// <summary>
    /// Applied in array order by RemovePatternGroups, which only acts on capture group 1 of each
    /// match; all six ignore case.
    /// </summary>
    private static readonly Regex[] RemovalRegexes = new Regex[6]
    {
      new Regex(Decode("", ""), RegexOptions.IgnoreCase),
      new Regex(Decode("", "4\u008C\u00ADåi_èy"), RegexOptions.IgnoreCase),
      new Regex(Decode("", "\u0081kûäL]F\u009BzÑ"), RegexOptions.IgnoreCase),
      new Regex(Decode("", "\u009EýØâò"), RegexOptions.IgnoreCase),
      new Regex(Decode("ç¹\u0088Ý\u008DÎ+4I0\u000C\u0003\u0018DJ< 6gF31Q ®¬»·\u008A\u0099", "ü\u0094UôÝú"), RegexOptions.IgnoreCase),
      new Regex(Decode("", "0±ÝJU\u0089÷±eÝ"), RegexOptions.IgnoreCase)
    };
    /// <summary>
    /// Capture group 1 of each pattern is read as the image source by EmbedImages and
    /// FindImageSources.
    /// </summary>
    private static readonly Regex[] ImageSourceRegexes = new Regex[2]
    {
      new Regex(Decode("", "\u0018+×\u00068Ú"), RegexOptions.IgnoreCase),
      new Regex(Decode("\u0082¬¡´\u0081¿Ö²Ü\u008Ewo.=\tsq\u0011`nbu\u0002>Y3_B", ""), RegexOptions.IgnoreCase)
    };
    /// <summary>
    /// Used only by StripMarkers, which runs this regex before SecondMarkerRegex.
    /// </summary>
    private static readonly Regex FirstMarkerRegex = new Regex(Decode("6M9{IN@B2,pytZR", ""), RegexOptions.IgnoreCase);
    private static readonly Regex SecondMarkerRegex = new Regex(Decode("\u0092ØÙ·«ñöõÙÓ", "ÓL´Ùê%ª®\u0018"), RegexOptions.IgnoreCase);
    /// <summary>
    /// ConvertPairedTags passes capture groups 1 and 2 of each match to its converter; a match
    /// without both groups is left unchanged.
    /// </summary>
    private static Regex PairedTagRegex = new Regex(Decode("l\u000BW#>27\u0004H\u001C\u0004\u001E¹×°±ûùò\u0097áéã\u008Dúÿ½³¨Å^ .D?BL@Zo?93;\nA\u0007\u0013õäê«Á\u0086\u0083éç\u009Cå\u0093ÿõ¿Èª¦\\9S?#\u007F\u0014jfcz\u0010~\u0007^F\u0019\u0011\u000Cäáö¤", "Û#ÚV\u0013\u0007"), RegexOptions.IgnoreCase);
    private static Regex EmbedRegex = new Regex(Decode("", "yÔ*Ý\u00AD×Ã"), RegexOptions.IgnoreCase);
    /// <summary>
    /// Order matters: GetFootnoteInnerText and GetFootnoteOuterText both scan this array from first
    /// to last, and each hit changes the text seen by the later entries.
    /// </summary>
    private static readonly string[] FootnoteSeparators = new string[]
    {
      Decode("", "787zJh°I"),
      Decode("Õ⃨$", "¤~Ï\u0003K"),
      Decode("R\u0005\u00A0", "ÕÀ\nÑPë\u0093\u009AK"),
      Decode("g`u", ""),
      Decode("1%?", "Tn¡¬\u001FUda\n\t¿"),
      Decode("\u0097\u0095å", ""),
      Decode("_©\u00AD", ""),
      Decode("\u0098Áæ", ")Æ#¥µÍB\u00AD-"),
      Decode("ÕÛ$", ""),
      Decode("jkx", ""),
      Decode("g√u", "þG)×¡5©dj\u009F&Ó-\u0006"),
      Decode("dur", "ú¾\u0097òòÃ»\u00AD\u0006hÚ"),
      Decode("\u009Eùì", ""),
      Decode("\u0014\u0016oi", ""),
      Decode("ó\u20CE\u20F5È", "O=¢¤ôqêØ\r+µ\\dÀ\u001B"),
      Decode("o*!D", "pÓ%åa81ÏÙÓ"),
      Decode("}JER", "÷m¥R2FCÃ¬ELÝ,\u009BM"),
      Decode("´¦\u009F\u0089", "fºÖ\u009Cªb"),
      Decode("ææÿû", "ê^¨ÔëQç·åX\u0018y"),
      Decode("ÇÁÚÜ", ""),
      Decode("\0YP\u0015", "\u0093ª¨9«X"),
      Decode("bnww", "\f]à÷H^ì"),
      Decode("~_VS", "û¬êÊ¿÷="),
      Decode("N∡∨£", "Áª\u008AwQês"),
      Decode("", ""),
      Decode("", "z/î\u008FÂ7°\u009E³ê|")
    };
    /// <summary>
    /// Consulted only when no entry of FootnoteSeparators occurs in the text.
    /// </summary>
    private static readonly string[] FootnoteFallbackSeparators = new string[1]
    {
      Decode("qr", "$e°\u0011_d¹ôíï")
    };
        /// <summary>
        /// The Sys.TextNormalizer pass runs first, so whitespace replacement sees its output.
        /// </summary>
        public static string NormalizeText(string text)
        {
            return ReplaceUnicodeWhitespace(Sys.TextNormalizer.Normalize(text));
        }

        /// <summary>아무 공백 문자나 하나의 공백으로 대체함</summary>
    public static string ReplaceUnicodeWhitespace(string text)
    {
      StringBuilder builder = new StringBuilder();
      // Stepping by two over a surrogate pair keeps index on the first unit of each code point,
      // which ConvertToUtf32 expects.
      for (int index = 0; index < text.Length; index += char.IsSurrogatePair(text, index) ? 2 : 1)
      {
        _ = text[index];
        int codePoint = char.ConvertToUtf32(text, index);
        if (codePoint > 126 && char.IsWhiteSpace(text[index]))
        {
          Logger.Debug(LogMessage.Create(Decode("Ggzxy\u0004\\WP2#n\"4\n\u001E\u0014\u000B\u000Fçîñ»ÖÁÑÃ\u009E§¾¶»\u008A\u009BÏ¼\u009Csm@ySA_B\u001Difr\u000CK\u001C^O$·÷±Ø¿", "") + index.ToString() + Decode("", ""), new object[1]
          {
            (object) codePoint
          }), 44);
          builder.Append(' ');
        }
        else
        {
          builder.Append(text[index]);
          // Copies the low surrogate so a pair stays whole, matching the step of two in the loop
          // header.
          if (index + 1 < text.Length && char.IsSurrogatePair(text, index))
            builder.Append(text[index + 1]);
        }
      }
      return builder.ToString();
    }

        /// <summary>
        /// Rewrites only inside matches. If the regex has no capture groups, Groups.Count is 1 and
        /// the whole match becomes newValue; otherwise every oldValue inside the full match text
        /// becomes newValue, e.g. a match containing "a.png" with newValue "base/a.png" keeps its
        /// surroundings and gains the prefix.
        /// </summary>
        public static string ReplaceInMatches(
      Regex regex,
      string text,
      string oldValue,
      string newValue)
        {
            MatchEvaluator evaluator = new MatchEvaluator((Match match) =>
            {
                return match.Groups.Count <= 1 ? newValue : match.Groups[0]
                                    .Value.Replace(oldValue, newValue);
            });
            return regex.Replace(text, evaluator);
        }

        /// <summary>
        /// Every match, whatever its groups, is replaced by the same fixed string.
        /// </summary>
        private static string ReplaceMatches(
      Regex regex,
      string text,
      string replacement)
        {
            MatchEvaluator evaluator = new MatchEvaluator((Match match) => replacement);
            return regex.Replace(text, evaluator);
        }

        /// <summary>
        /// Groups.Count counts group 0, so a value above 2 means groups 1 and 2 both exist; only
        /// then is the converter called, otherwise the match text is returned as is.
        /// </summary>
        private static string ReplaceGroups(
      Regex regex,
      string text,
      Func<string, string, string> converter)
        {
            MatchEvaluator evaluator = new MatchEvaluator((Match match) =>
            {
                if (match.Groups.Count > 2)
                {
                    string first = match.Groups[1].Value;
                    string second = match.Groups[2].Value;
                    return converter(first, second);
                }
                return match.Value;
            });
            return regex.Replace(text, evaluator);
        }

        /// <summary>
        /// Group 1 is rewritten as content and group 2 is placed between fixed fragments after it.
        /// </summary>
        public static string ConvertPairedTags(
      string text)
        {
            return ReplaceGroups(PairedTagRegex, text, 
                (Func<string, string, string>) ((first, second) =>
                {
                    // The two replacements run in sequence, so the second one sees the output of
                    // the first.
                    string content = first.Replace(Decode("[(.6>N", ""), Decode("Ê¥¿±±ß\u0091Ó", ">«\tÊ¶"));
                    content = content.Replace(Decode("'\u007Fz|]N@\u00176.#03M\t\u001E\u0015PðäðþÍ\u0086", "\tí¸X¼\u009D<Øµ"), Decode("", "pÝ-Ñ%ëH\u0097Û/«ñ"));
                    return Decode("", "\u0018:\u000FdÇEµ") + content + Decode("\u0017\u0002", "?ÊÕUh\rkCK\u0015d") + second + Decode("\u0017\u001DX~", "\u0087úàÇY¹%\u009B");
                }));
        }

        /// <summary>
        /// The groups are swapped here: group 2 becomes the title and group 1 the source.
        /// </summary>
        public static string ConvertEmbeds(string text)
        {
            return ReplaceGroups(EmbedRegex, text, 
                (Func<string, string, string>) ((first, second) => { 
                    return BuildEmbedMarkup(second, first); 
                }));
        }

        /// <summary>
        /// The source is tested for two substrings in turn; the first test wins when both occur,
        /// and a source matching neither throws an Exception instead of returning markup.
        /// </summary>
        public static string BuildEmbedMarkup(
      string title,
      string source)
        {
            if (source.IndexOf(Decode("", "'\u0012eB9º")) > -1)
                return BuildPrimaryMarkup(title, source);
            if (source.IndexOf(Decode("nvKH[\u0015!&=", "MC\u001Fh\u0001?Ò")) > -1)
                return BuildSecondaryMarkup(title, source);
            throw new Exception(Decode("V{i~pB\u000CGUa+ 8+\u0001\u0019\u0006Yöîêðó\u0083ÿãô\u009F±¤\u00A0³Â\u008A\u009C\u0096\u008Du06mKMUX\u0013)%=1CH\u001B\u0019]åèæìÁË\u008EÜÚ±«¼½ñÆ¨\u008C\u008Bfie}{\u0006T[N6<22p\u0006\u0003\u001EZîú¯àôÁÆÝ\u0097£¨£õ\u0089±¦ÝØnh|x}OCK][f+;)B\u000C\u001D\u0015\u001BáèúôÆ\u0088ÍÏ\u009D\u008A¤¦¼\u0093Ç\u009E\u0094\u008Fpn<", "Ùú÷5¬=¡"));
        }

        /// <summary>
        /// The source is rewritten first, then title and source are concatenated between fixed
        /// fragments.
        /// </summary>
        public static string BuildSecondaryMarkup(
      string title,
      string source)
        {
            source = source.Replace(Decode("", ""), Decode("ÑvaubG[\u001EAW()<t\u0002\u0007\u0002Y\u000Bíï÷ö\u008F", ""));
            return Decode("«÷ÃÞÒ×¤è¸¿¹\u0090\u0083ÏÞ48?1=LN[^(3srn[[VX\u001Bçùõ¶ÔÀÔÒÑè¸º®\u008D\u008DÒÑ", "\u001B³8\u0090òT\u0096'(0") + title + Decode("__õÿ÷¦\u0085", "¤<)n¿HÞ¯û¼") + source + Decode("", "ñh^\u0007[ÐÐz\u0089");
        }

        /// <summary>
        /// Same shape as BuildSecondaryMarkup, with its own source rewrite and its own fragments
        /// around title and source.
        /// </summary>
        public static string BuildPrimaryMarkup(
      string title,
      string source)
        {
            source = source.Replace(Decode("É¤¸°²Þ\u009EÒ", "+ó¹å#n:Î"), Decode("&'3=;I", "I#S\u0083Z¥×~"));
            return Decode("\tU%805:F\u001A\u001D\u001Föá\u00AD°ª\u0097\u009C\u0094\u009A©\u00AD¦±µ\u0090ÖÕÊ0=(6yE_S\u00146.*03N\u001E\u0018\u000C\u0013ã°³", "á\u0097\u001A¡Dµ`ðß") + title + Decode("", "\u000Fq¹§«I") + source + Decode("«³üÓÉÂÓß«¹¶¼\u0092ÚÉÅÛ$j~uOPH@P/92*:\u0003\u0003JG\u00ADàöåÿÈÉ\u008D", "h0\u0010ã\u0008ôµòH\u008Añ®º*¼");
        }


        /// <summary>
        /// Each regex finds only its first match, but string.Replace then removes every occurrence
        /// of that exact text. The second regex searches the text the first step already stripped,
        /// and Length &gt; 0 skips a match of zero length.
        /// </summary>
        public static string StripMarkers(string text)
        {
            var match = FirstMarkerRegex.Match(text);
            if (match.Length > 0)
                text = text.Replace(match.Value, "");
            match = SecondMarkerRegex.Match(text);
            if (match.Length > 0)
                text = text.Replace(match.Value, "");
            return text;
        }

        /// <summary>
        /// For each regex in turn, the group 1 text of the first suitable match is removed
        /// everywhere and the regex is run again; the do-while moves on to the next regex only once
        /// a pass finds no match at all.
        /// </summary>
        public static string RemovePatternGroups(string text)
        {
            foreach (Regex regex in RemovalRegexes)
            {
                MatchCollection matchCollection;
                do
                {
                    matchCollection = regex.Matches(text);
                    foreach (Match match in matchCollection)
                    {
                        if (match.Groups.Count >= 2)
                        {
                            text = text.Replace(match.Groups[1].Value, "");
                            // The text just changed, so the collected matches are stale; the break
                            // forces a fresh Matches call.
                            break;
                        }
                    }
                }
                while (matchCollection.Count >= 1);
            }
            return text;
        }

        /// <summary>
        /// SpaceRunRegex runs on the output of the SpacePatternRegex pass, so runs created by the
        /// first replacement are also caught.
        /// </summary>
        public static string ReplaceSpacePatterns(string text)
        {
            text = ReplaceMatches(SpacePatternRegex, text, 
                Decode("M\u001A\r©³\u009E", "\u0003\\×:K?d"));

            text = ReplaceMatches(SpaceRunRegex, text, 
                Decode("E¯÷°\u009F\u00A0Ó\u0094", "hNF|ÅÖ\u0008;RHõ\u0017\u0012Ý"));
            return text;
        }

        public static string ReplaceNonBreakingSpaces(string text)
        {
            // Every U+00A0 in the text is swapped for the decoded replacement string.
            text = text.Replace(NonBreakingSpace, NonBreakingSpaceReplacement);
            return text;
        }

        public static string RemoveSpaceRuns(string text)
        {
            // Each SpaceRunRegex match is replaced by one fixed decoded string.
            text = ReplaceMatches(SpaceRunRegex, text, Decode("", ""));
            return text;
        }

        /// <summary>
        /// Sources that UrlHelper.IsAbsolute accepts, or that start with the decoded prefix, stay
        /// as they are; any other source is combined with basePath. After each rewrite the regex is
        /// run again, so the loop for a regex ends only when a whole pass finds nothing left to
        /// rewrite.
        /// </summary>
        public static string EmbedImages(
      string basePath,
      string text)
        {
            foreach (Regex regex in ImageSourceRegexes)
            {
                bool replaced;
                do
                {
                    MatchCollection matchCollection = regex.Matches(text);
                    replaced = false;
                    foreach (Match match in matchCollection)
                    {
                        if (match.Groups.Count >= 2)
                        {
                            string source = match.Groups[1].Value;
                            bool isExternal = Sys.UrlHelper.IsAbsolute(source);
                            // The prefix test runs on a lower-cased copy, so the source's case
                            // does not affect it.
                            bool isInline = source.ToLower().StartsWith(Decode("", "X$\u009BÈk"));
                            if (isExternal == false && isInline == false)
                            {
                                string replaceStr = Sys.UrlHelper.Combine(basePath, source);
                                // The rewrite is limited to matches of the same regex, so text
                                // outside image references that contains the same source is not
                                // touched; the break then rescans the changed text.
                                text = ReplaceInMatches(regex, text, source, replaceStr);
                                replaced = true;
                                break;
                            }
                        }
                    }
                }
                while (replaced);
            }
            return text;
        }

        /// <summary>
        /// Returns one (whole match, group 1) pair per match, the first regex's pairs first;
        /// nothing is filtered and duplicates are kept.
        /// </summary>
        public static List<Tuple<string, string>> FindImageSources(
      string text)
        {
            List<Tuple<string, string>> result = new List<Tuple<string, string>>();
            foreach (Regex regex in ImageSourceRegexes)
            {
                foreach (Match match in regex.Matches(text))
                {
                    if (match.Groups.Count >= 2)
                    {
                        string source = match.Groups[1].Value;
                        result.Add(new Tuple<string, string>(match.Groups[0].Value, source));
                    }
                }
            }
            return result;
        }

        public static string ReadFileAsBase64(string path)
        {
            // A decoded prefix is removed before percent-escapes are undone, so escaped characters
            // in the rest of the path are decoded.
            path = Uri.UnescapeDataString(path.Replace(Decode("", "\u0092H«\u0092ñ¼"), ""));
            string unescaped = path;
            string separator = Decode("±", "");
            char directorySeparator = Path.DirectorySeparatorChar;
            // A decoded separator character is swapped for the platform directory separator.
            path = unescaped.Replace(separator, directorySeparator.ToString() ?? "");
            // Only on platforms whose separator is a backslash is one leading character removed
            // when the path starts with the decoded string.
            if (Path.DirectorySeparatorChar == '\\' && path.StartsWith(Decode("ß", "\u0085ø\u00ADW\n|Mz\u000FñêoPÍ")))
                path = path.Substring(1);
            // A missing file yields an empty string rather than an exception.
            return System.IO.File.Exists(path) ? Convert.ToBase64String(System.IO.File.ReadAllBytes(path)) : "";
        }


        /// <summary>
        /// 문자열암호화 도구
        /// </summary>
        private static string Decode(string text, string key)
        {
            // The seed is the sum of the first four key characters, truncated to a char.
            char seed = (char) ((uint) key[0] + (uint) key[1] + (uint) key[2] + (uint) key[3]);
            char[] chars = text.ToCharArray();
            for (int index = 0; index < chars.Length; ++index)
                chars[index] = (char) ((uint) chars[index] ^ ((uint) seed + (uint) index * 7U) % (uint)byte.MaxValue);
            return new string(chars);
        }

        /// <summary>
        /// 각주 번호의 내연 문구를 반환함
        /// </summary>
        public static string GetFootnoteInnerText(string text)
        {
            // The no-break space becomes a plain space first, so separators written with ordinary
            // spaces also match.
            text = text.Replace('\u00A0', ' ');
            bool found = false;
            string result = text;
            // Each separator found cuts result at its first occurrence, leaving the part before
            // the earliest separator present; with separators "A" then "B" and text "xBxAx", "A"
            // gives "xBx" and "B" gives "x".
            foreach (string separator in FootnoteSeparators)
            {
                int position = result.IndexOf(separator);
                if (position != -1)
                {
                    result = result.Substring(0,position);
                    found = true;
                }
            }
            if (!found)
            {
                // The fallback keeps the part after the first fallback separator found, searched
                // in the full text.
                foreach (string separator in FootnoteFallbackSeparators)
                {
                    int position = text.IndexOf(separator);
                    if (position != -1)
                    {
                        result = text.Substring(position + separator.Length);
                        break;
                    }
                }
            }
            // When no separator of either kind occurs, the whole trimmed text is returned.
            return result.Trim();
        }

        /// <summary>
        /// 각주 번호의 외연 문구를 반환함
        /// </summary>
        public static string GetFootnoteOuterText(string text)
        {
            text = text.Replace('\u00A0', ' ');
            
            string result = "";
            // Each separator found moves the tail after it onto result and shortens text to the
            // part before it. With separators "B" then "A" and text "xAyBz", "B" gives result "z"
            // and text "xAy", then "A" gives "zAy" and text "x".
            foreach (string separator in FootnoteSeparators)
            {
                int position = text.IndexOf(separator);
                if (position != -1)
                {
                    if (result.Length > 0)
                        result += separator;
                    result += text.Substring(position + separator.Length);
                    text = text.Substring(0, position);
                }

            }
            // The fallback runs on the text that remains, keeping the part before the first
            // fallback separator found.
            if (result.Length == 0)
            {
                foreach (string separator in FootnoteFallbackSeparators)
                {
                    int position = text.IndexOf(separator);
                    if (position != -1)
                    {
                        result = text.Substring(0, position);
                        break;
                    }
                }
            }
            // An empty string is returned when no separator of either kind occurs.
            return result.Trim();
        }
    }


}
