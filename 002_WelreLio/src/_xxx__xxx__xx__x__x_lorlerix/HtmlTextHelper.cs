/*
 * Static string helpers for HTML and text: whitespace cleanup, regex-driven rewriting of links,
 * media and spaces, resolving relative resource references against a context, splitting text at
 * separators, stripping wrappers and reading a local file as Base64. Every pattern, literal and
 * template comes from Decode when the static fields are initialised. The regex methods share one
 * approach: a MatchEvaluator or a rescan loop rewrites the input, and the result is passed on as
 * the next input. Static field initialisers run in textual order, so fields that build on each
 * other must stay in their current order.
 */
using System.Text.RegularExpressions;

namespace WelreLio._xxx__xxx__xx__x__x_lorlerix {
  public static class HtmlTextHelper {
    /// <summary>
    /// Runs Sys.TextNormalizer.Normalize first and then the whitespace pass on its output.
    /// </summary>
    public static string ConvertAndNormalizeWhitespace(string input) {
      return NormalizeWhitespace(Sys.TextNormalizer.Normalize(input));
    }

    public static string NormalizeWhitespace(string text) {
      var stringBuilder = new System.Text.StringBuilder();
      for (var i = 0; i < text.Length;) {
        // At the start of a surrogate pair, cp is the combined code point. It is used only for the
        // range test and the log, while the whitespace test looks at the single char.
        int cp = char.ConvertToUtf32(text, i);
        if (cp > 126 && char.IsWhiteSpace(text[i])) {
          Logger.Debug(WelreLio.Sys.Logging.LogMessage.Create(Decode("", "") + i.ToString() + Decode("", "\u0004ÜØúUOç±6µÙm8\u009B"), new object[] { cp }), 44);
          stringBuilder.Append(' ');
        } else {
          stringBuilder.Append(text[i]);
          // The length check keeps text[i + 1] in range when the last char is a high surrogate.
          if (i + 1 < text.Length && char.IsSurrogatePair(text, i)) {
            stringBuilder.Append(text[i + 1]);
          }
        }
        // Skipping two chars for a pair stops the low surrogate from being visited and copied a
        // second time.
        i += char.IsSurrogatePair(text, i) ? 2 : 1;
      }
      return stringBuilder.ToString();
    }

    private static readonly WelreLio.Sys.Logging.ILogger Logger = WelreLio.Sys.Logging.LoggerFactory.GetLogger(Decode("¨lnPkAN@\u001Bo:9\u007F\u0010+\u000B\u0001!\u000Fëåùãç", "x\u009B}k)6"));
    private static readonly string NonBreakingSpaceReplacement = Decode("\u0011P'?#a", "ê¥è½©\u001A7ºí");
    private static readonly string NonBreakingSpace = char.ConvertFromUtf32(160);
    /// <summary>
    /// NonBreakingSpace must be initialised above this line; otherwise it would still be null here
    /// and the patterns below would be built without it.
    /// </summary>
    private static readonly string SpacePattern = Decode("", "") + NonBreakingSpace + Decode("\u009E", "");
    private static readonly Regex FirstSpaceRegex = new Regex(Decode("'\rY\u000E", "\u008F%\u0015QÈ") + SpacePattern + Decode("", "×\u0003!\u001Fx+¹mÎöÝ\u009E±"));
    private static readonly Regex SecondSpaceRegex = new Regex(Decode("·ðë\u008F\u0099", "¤ÁKÙk\u001AX\u008CZ") + SpacePattern + Decode("", "¨U\u001CþµKÑ"));

    /// <summary>
    /// Groups.Count depends on the regex, not the match. A regex with no capture groups replaces
    /// each whole match with newValue. Otherwise only occurrences of oldValue inside each matched
    /// text are replaced. For example, match "src=a.png" with oldValue "a.png" and newValue
    /// "/x/a.png" gives "src=/x/a.png".
    /// </summary>
    public static string ReplaceWithinMatches(Regex regex, string input, string oldValue, string newValue) {
      MatchEvaluator matchEvaluator = (Match match) => {
        return match.Groups.Count <= 1 ? newValue : match.Groups[0].Value.Replace(oldValue, newValue);
      };
      return regex.Replace(input, matchEvaluator);
    }

    /// <summary>
    /// Using an evaluator returns the replacement literally, whereas a replacement string passed to
    /// Regex.Replace would have "$" sequences treated as substitutions.
    /// </summary>
    private static string ReplaceAllMatches(Regex regex, string input, string replacement) {
      MatchEvaluator matchEvaluator = (Match match) => {
        return replacement;
      };
      return regex.Replace(input, matchEvaluator);
    }

    /// <summary>
    /// RemoveMatchedGroups applies these case-insensitive patterns in array order, each seeing the
    /// output of the previous one.
    /// </summary>
    private static readonly Regex[] RemovalRegexes = new Regex[] {
      new Regex(Decode("", "Ìæ\u008B;¤ø³Ý"), RegexOptions.IgnoreCase),
      new Regex(Decode("?\"\nJ\\T5vf", "ÄÁ\u0011\u007F7:§)oô«"), RegexOptions.IgnoreCase),
      new Regex(Decode("", ",'h½yMÒ¨²T\u008D\u0007Zt"), RegexOptions.IgnoreCase),
      new Regex(Decode("", ""), RegexOptions.IgnoreCase),
      new Regex(Decode("ö\u008A¹ò\u009CÝÙÂ^!?27UYMW'tw\u000C\0B1Y]¨¦¥¨", "<ð\u0015\u0088"), RegexOptions.IgnoreCase),
      new Regex(Decode("ë\u0085\u0084Á\u0089Ê/0M<0\u000F\u0004@N8$*k\u007F?5P$ª¥§»¶\u009D", "`ÕÔÌV¾\u0089"), RegexOptions.IgnoreCase)
    };

    public static string ReplaceNonBreakingSpaces(string html) {
      html = html.Replace(NonBreakingSpace, NonBreakingSpaceReplacement);
      return html;
    }

    /// <summary>
    /// For each match, group 1 goes through two literal replacements, the second acting on the
    /// first's output. Then group 1 and group 2 are placed into the decoded markup template.
    /// </summary>
    public static string ConvertLinks(string html) {
      return ReplaceGroups(LinkRegex, html, ((first, second) => {
        string value = first.Replace(Decode("ÐÑ¡¯µ÷", "~c\u008CG"), Decode("\u001C\u0013\rãï±ã¡", "Ø\u0018!YvìÎ(®£ñ\u001D\u008BW"));
        value = value.Replace(Decode("", ""), Decode("\u0008X\\Q&%\u007F;0\u000BB", "îS~fv#\rb"));
        return Decode("", "fKl\u00ADß§´\"") + value + Decode("),", "÷»ª¬e}\\Ú fFä") + second + Decode("nv\u0001Y", "\u0017o\u00A0+`\u0094");
      }));
    }

    public static string ConvertMedia(string html) {
      // The arguments are swapped here: group 2 becomes the value and group 1 the url.
      return ReplaceGroups(MediaRegex, html, ((first, second) => {
        return BuildEmbedMarkup(second, first);
      }));
    }

    /// <summary>
    /// Chooses a builder by which substring the url contains, testing in this order with
    /// case-sensitive string.IndexOf. A url containing neither throws System.Exception, so callers
    /// of ConvertMedia must expect that.
    /// </summary>
    public static string BuildEmbedMarkup(string value, string url) {
      if (url.IndexOf(Decode("IXK191?O\u000B\0\u001B", "Xá\u0007î\n>½úë\u0013ö\u000C")) > -1) {
        return BuildFirstProviderMarkup(value, url);
      }
      if (url.IndexOf(Decode("\u0084\u0090lm`8~KF", "\u008A1nÈµ\u0088cÜ(!äÛL7")) > -1) {
        return BuildSecondProviderMarkup(value, url);
      }
      throw new System.Exception(Decode("\u0098¡£\u0088\u0086\u0088Ö\u0089j,puO^JDId=;=\u0005\u0008N .ÏªæñëÎ\u008D××£º£êü\u0093\u0085\u0097\u009Fm$|~pN\u000E\u0013N.h.5)\u0011\n\u001EYéáüôñÆ\u0084\u0091ýÇ¶¨·¯\u0087\u008DÐ\u008E\u0091syayG\u0007SXSe#!z\u0017\u0001\n\u001B\u0012ªèýô\u0080òüù\u0090ã¤¾ª²\u0087\u0081\u009D\u0081fn1~pT\rQV ,437\u000B\u000BS\u0018ø¨ÁùéÁØ\u0092É¡´º°ò", "hÎÑÃå\rÊ"));
    }

    public static string BuildSecondProviderMarkup(string value, string url) {
      // Removes the decoded substring from the url before it is placed between the template
      // pieces.
      url = url.Replace(Decode("Ü\u008Ckdux0FC^\u0015", "J-\u0007u=rÚ"), Decode("", ""));
      return Decode("", "BgìOx(bÅ\u0086u") + value + Decode("åé£¥½ØË", "\u000E\u001EÄÑH\r") + url + Decode("KS\u001CóéâóÿËÙÖÜ²úéåûÃ\u009D\u0094\u009AknztpOEF^J*!'8\u0010\u000C\u0015\u0019^èãéûÍÄÀÁÛ±§¾ª\u0083\u0095\u008B\u0090\u0092$j~uOPH@P/92*:\u0003\u0003JG\u00ADàöåÿÈÉ\u008D", "\u0089o\u0081ñØÙo&");
    }

    public static string BuildFirstProviderMarkup(string value, string url) {
      // Rewrites one decoded substring of the url before it is inserted into the template.
      url = url.Replace(Decode("ñìàøÊ\u0096Æ\u008A", ""), Decode("Þ¯«µ³ñ", "·íÞ7¬\u000E\u0090öK"));
      return Decode("Äia|tqF\nFQ[2%i|V[@P^íéúýÉÜ\u0092\u0091\u008Eõþõù\u0084\u0086\u009A\u0094Ñrbv|O\nZ\\H//l\u007F", ":µ\u0007\u0002") + value + Decode("(6nVH\u000F\u001E", "®8 \u0008ï-Õú;") + url + Decode("", "ÖàEÒö");
    }

    /// <summary>
    /// For each resource regex, the method rescans repeatedly. On each pass the first group-1 link
    /// that is relative and lacks the decoded prefix is combined with context. The do-while ends
    /// only on a pass where no match qualifies, so each combined result must be something
    /// IsAbsolute accepts or that has the prefix.
    /// </summary>
    public static string ResolveResourcePaths(string context, string html) {
      foreach (var regex in ResourceRegexes) {
        bool replaced;
        do {
          var matches = regex.Matches(html);
          replaced = false;
          foreach (Match match in matches) {
            if (match.Groups.Count >= 2) {
              var link = match.Groups[1].Value;
              // ToLower makes the prefix test case-insensitive, while IsAbsolute receives the
              // original text.
              if (!Sys.UrlHelper.IsAbsolute(link) && !link.ToLower().StartsWith(Decode("zJFT\u0002", "\u00038qo\u0092"))) {
                string resolved = Sys.UrlHelper.Combine(context, link);
                // This replaces the link inside every match of the regex, not only the current
                // one, so repeated references are handled in one step.
                html = ReplaceWithinMatches(regex, html, link, resolved);
                replaced = true;
                // After html changes, the remaining matches refer to stale positions, so the scan
                // restarts on the new text.
                break;
              }
            }
          }
        } while (replaced);
      }
      return html;
    }

    /// <summary>
    /// Returns pairs of whole match and group 1, ordered by regex and then by position. Duplicates
    /// are kept, nothing is resolved, and the list is empty when nothing matches.
    /// </summary>
    public static System.Collections.Generic.List<System.Tuple<string, string>> FindResourceReferences(string html) {
      System.Collections.Generic.List<System.Tuple<string, string>> result = new System.Collections.Generic.List<System.Tuple<string, string>>();
      foreach (var regex in ResourceRegexes) {
        var matches = regex.Matches(html);
        foreach (Match match in matches) {
          if (match.Groups.Count >= 2) {
            string link = match.Groups[1].Value;
            result.Add(new System.Tuple<string, string>(match.Groups[0].Value, link));
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Count &gt; 2 means the regex defines at least two capture groups besides group 0; otherwise
    /// each match is returned unchanged and the input is unaffected. A group that did not take part
    /// in a match yields an empty string.
    /// </summary>
    private static string ReplaceGroups(Regex regex, string input, System.Func<string, string, string> replace) {
      MatchEvaluator matchEvaluator = (Match match) => {
        if (match.Groups.Count > 2) {
          string first = match.Groups[1].Value;
          string second = match.Groups[2].Value;
          return replace.Invoke(first, second);
        }
        return match.Value;
      };
      return regex.Replace(input, matchEvaluator);
    }

    private static Regex LinkRegex = new Regex(Decode("^5yqlDAV\u001A2:,k\u0001FC)'Ü¥Ó¿µÿ\u0088\u0091ãá\u009Aó\u0089ñÝµÐ\u0093\u009Frl9mKMUX\u00131%'6\u0004U3TUßÕÎ»ý\u008D\u0087é\u009E\u0098\u0094\u008Dæ\u0082ÌÒ¨ÅXTM$B\u000Cq\u0008\u0014+/\"63\0R", ""), RegexOptions.IgnoreCase);
    private static Regex MediaRegex = new Regex(Decode("°Ï\u009B\"j|vmV\u0011o\u00187!+32I\u0007\u001B\u0017ëÛ¬µôÑÏ×\u0085ãäå\u008F\u0085¾Ë\u00ADÝ×Z/OE~\u0017m\u001D\u0001\u0019r{\u0001?4S+W\u00AD×®¶Á\u0099", ""), RegexOptions.IgnoreCase);
    private static readonly Regex LeadingWrapperRegex = new Regex(Decode("¾Õ±óñÆØÊÊ¤èáüâÚ", ">Ï\u0083ðÇ¿¦¥\u008CÈs\u00877F U"), RegexOptions.IgnoreCase);
    private static readonly Regex TrailingWrapperRegex = new Regex(Decode("", "á\u0085H\u00ADð&Äl5Y"), RegexOptions.IgnoreCase);
    /// <summary>
    /// Shared by ResolveResourcePaths and FindResourceReferences, which both treat group 1 as the
    /// link.
    /// </summary>
    private static readonly Regex[] ResourceRegexes = new Regex[] {
      new Regex(Decode("\u00ADñòÁöê\u0085\u009Fã£¥½ØÎÛ¡\\+M=7\u0007wm\u0004\u001Cbq", ""), RegexOptions.IgnoreCase),
      new Regex(Decode("Ñ\u009D\u0096dQO&B\u000C^FX\u007Fnx\u000C\0B1YS¦ÓÑ¨À\u008E\u0095", "júY/|&F"), RegexOptions.IgnoreCase)
    };
    /// <summary>
    /// Array order matters: both separator methods test these entries in this sequence.
    /// </summary>
    private static readonly string[] Separators =  {
      Decode("\u00AD¹»", "\u008B`¹ç\u0089¬t"),
      Decode("Ô⃯#", "Rx\u001D\r"),
      Decode("²å\u0080", "|ùQÊ'½\u008D¬"),
      Decode("", ""),
      Decode("¤¶²", "«òzkø\u0089Ð\u0001\nôeà\u009C\u009BYA=¦"),
      Decode("§¥µ", "m¶K\u0018Å\u008A?ò"),
      Decode("¾\u008A\u008C", "e¨Ò½A"),
      Decode("ê¯ø", "9#oþÑÝ\u008B"),
      Decode("~BL", "Q¬S\rÕ('{>U"),
      Decode("èõö", "¹õ³eá\u0016ùE¿ç£"),
      Decode("²⋍\u0080", "y\u0093<I?Ê"),
      Decode("ÖÃ%", "¦å^\u000C£´["),
      Decode("bup", "9¿ÜlÎ§K\u008D\u0082;\u00A0"),
      Decode("vpIK", "`æá-é:÷¯d\u009E\u0015wç\u009D¥"),
      Decode("t⁏⁶I", ""),
      Decode("À\u009B\u0092Õ", "2¼\u0090a¤úo\u009B,bèQrr+Ð\tå"),
      Decode("\u009Fèãô", "ÁXÃáµH"),
      Decode("¸¢\u009B\u008D", ""),
      Decode("\u0017\u0015nl", "\u0084DÀ\u00AD²¾>~²HdA#"),
      Decode("ÍÛÔ#", "^_Iæ%ÈüUÅ"),
      Decode("Å\u0092\u008DÚ", ""),
      Decode("üÄÍÑ", ""),
      Decode("NOF£", ""),
      Decode("b∝∄w", ""),
      Decode("vcZK", "\u008CÏÛ\u001EjqÚn°"),
      Decode("Z½´¯", "\u0013rÇ-æÏ¿0AdRÇ\u0014Tï")
    };
    /// <summary>
    /// Only consulted when no entry in Separators occurs in the text.
    /// </summary>
    private static readonly string[] FallbackSeparators = new string[] {Decode("XI", "")};

    /// <summary>
    /// Each separator found moves the text after it into result and cuts the text back to what came
    /// before it. For example, with separators X then Y and text "aYbXc", X gives result "c" and
    /// text "aYb", then Y gives "cYb".
    /// </summary>
    public static string GetTextAfterSeparator(string text) {
      text = text.Replace('\u00A0',' ');
      string result = "";
      foreach (string separator in Separators) {
        int index = text.IndexOf(separator);
        if (index != -1) {
          if (result.Length > 0)
            result += separator;
          result += text.Substring(index + separator.Length);
          text = text.Substring(0, index);
        }
      }
      // The fallback takes the text before the first fallback found, the opposite side from the
      // main loop.
      if (result.Length == 0) {
        foreach (string fallback in FallbackSeparators) {
          int index = text.IndexOf(fallback);
          if (index != -1) {
            result = text.Substring(0, index);
            break;
          }
        }
      }
      // The result is an empty string when neither a separator nor a fallback occurs.
      return result.Trim();
    }

    /// <summary>
    /// Each separator found cuts the running result before that separator's first occurrence, so
    /// later separators only search what earlier cuts left. If none is found, the text after the
    /// first fallback is used; otherwise the whole text is returned trimmed.
    /// </summary>
    public static string GetTextBeforeSeparator(string text) {
      text = text.Replace('\u00A0',' ');
      bool found = false;
      string result = text;
      foreach (string separator in Separators) {
        int index = result.IndexOf(separator);
        if (index != -1) {
          result = result.Substring(0, index);
          found = true;
        }
      }
      if (!found) {
        foreach (string fallback in FallbackSeparators) {
          int index = text.IndexOf(fallback);
          if (index != -1) {
            result = text.Substring(index + fallback.Length);
            break;
          }
        }
      }
      return result.Trim();
    }

    /// <summary>
    /// Removes every occurrence of the first matched text, not only the matched position, first for
    /// the leading pattern and then for the trailing one on the updated html.
    /// </summary>
    public static string StripWrappers(string html) {
      System.Text.RegularExpressions.Match match = LeadingWrapperRegex.Match(html);
      // A zero-length match is skipped; passing "" as the old value to string.Replace would throw
      // ArgumentException.
      if (match.Length > 0) {
        html = html.Replace(match.Value, "");
      }
      match = TrailingWrapperRegex.Match(html);
      if (match.Length > 0) {
        html = html.Replace(match.Value, "");
      }
      return html;
    }

    public static string ReplaceSpacePatterns(string html) {
      // The second pattern runs on the output of the first, so their order affects the result.
      html = ReplaceAllMatches(FirstSpaceRegex, html, Decode("u2%q[f", ""));
      html = ReplaceAllMatches(SecondSpaceRegex, html, Decode("åÏ\u0097ÐÿÀt5", "\u008DåN\u0018í3éW"));
      return html;
    }

    public static string ReplaceSecondSpacePattern(string html) {
      html = ReplaceAllMatches(SecondSpaceRegex, html, Decode("HTò·\u009A«î\u009B", ""));
      return html;
    }

    /// <summary>
    /// For each regex, the method removes every occurrence of the first group-1 text and rescans
    /// until the regex stops matching. Termination therefore relies on each removal eventually
    /// eliminating all matches.
    /// </summary>
    public static string RemoveMatchedGroups(string html) {
      foreach (System.Text.RegularExpressions.Regex regex in RemovalRegexes) {
        System.Text.RegularExpressions.MatchCollection matches;
        do {
          matches = regex.Matches(html);
          foreach (System.Text.RegularExpressions.Match match in matches) {
            if (match.Groups.Count >= 2) {
              html = html.Replace(match.Groups[1].Value, "");
              break;
            }
          }
        } while (matches.Count >= 1);
      }
      return html;
    }

    /// <summary>
    /// Strips a decoded prefix, percent-decodes, and swaps the decoded url separator for the
    /// platform directory separator. It returns the file bytes as Base64, for example bytes 0x41
    /// 0x42 give "QUI=", or "" when the file does not exist.
    /// </summary>
    public static string ReadFileAsBase64(string fileUrl) {
      fileUrl = System.Uri.UnescapeDataString(fileUrl.Replace(Decode("\u00A0¤¸¾ØÆß", ""), ""));
      string unescaped = fileUrl;
      string urlSeparator = Decode("Z", "1\u001B\u0010\u0019=Ç");
      char separator = System.IO.Path.DirectorySeparatorChar;
      fileUrl = unescaped.Replace(urlSeparator, separator.ToString() ?? "");
      // Only applies when the directory separator is a backslash, and then drops the single
      // leading character.
      if (System.IO.Path.DirectorySeparatorChar == '\\' && fileUrl.StartsWith(Decode("T", "Z®#Û±]â¢@/"))) {
        fileUrl = fileUrl.Substring(1);
      }
      if (System.IO.File.Exists(fileUrl)) {
        return System.Convert.ToBase64String(System.IO.File.ReadAllBytes(fileUrl));
      }
      return "";
    }

    /// <summary>
    /// The seed is the sum of the first four key chars wrapped to 16 bits, and each text char is
    /// XORed with (seed + 7i) % 255. For example, with seed 250, index 1 uses mask (250 + 7) % 255
    /// = 2. Since XOR undoes itself, decoding the output with the same key restores the input.
    /// </summary>
    private static string Decode(string text, string key) {
      char seed = (char)(key[0] + key[1] + key[2] + key[3]);
      char[] chars = text.ToCharArray();
      for (int i = 0; i < chars.Length; i++) {
        chars[i] = (char)(chars[i] ^ ((seed + (i * 7)) % 255));
      }
      return new string(chars);
    }
  }
}
