/*
 * Cleans and rewrites text with regular expressions and plain string searches: whitespace
 * normalization, tag and embed rewriting, pattern stripping, space collapsing, reference
 * resolution and separator-based splitting. Every pattern, separator and fixed fragment is
 * produced at type initialization or at call time by the private Decode routine, so the literal
 * text of each rule is held only in its encoded form. Regex-driven rewrites share three small
 * evaluator helpers that decide per match what replaces it. The methods are independent and hold
 * no mutable state beyond the static readonly regexes and lists, so callers may chain them in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using WelreLio.Sys.Logging;

namespace WelreLio._____x__x__x_xx___x_x_
{
    public static class _x_xx__x___xx__xx_xxx_
    {
        #region Whitespace Cleaning

        /// <summary>
        /// Runs the external normalizer first and then the high-range whitespace replacement on its
        /// output, so whitespace introduced by normalization is also converted.
        /// </summary>
        public static string ____x_x_xx______xxx_xx(string text)
        {
            return _____x__x__x_____x_x_x(WelreLio.Sys.TextNormalizer.Normalize(text));
        }

        /// <summary>
        /// Replaces whitespace characters above the ASCII range with a plain space
        /// </summary>
        public static string _____x__x__x_____x_x_x(string text)
        {
            // Walks the string by code point, not by char. The input must not hold an unpaired
            // surrogate, because char.ConvertToUtf32 throws ArgumentException on one.
            var builder = new StringBuilder();
            int index = 0;
            while ( index < text.Length )
            {
                int codePoint = char.ConvertToUtf32(text, index);
                // The test uses the code point for the range but the single char for IsWhiteSpace.
                // For example, U+00A0 (160) becomes a space, while a tab (9) is kept because it is
                // below the threshold.
                if (codePoint > 126 && char.IsWhiteSpace(text[index]))
                {
                    // Emits a debug entry carrying the index and the replaced code point, built
                    // from two encoded message fragments.
                    Logger.Debug(LogMessage.Create(Decode("Ggzxy\u0004\\WP2#n\"4\n\u001E\u0014\u000B\u000Fçîñ»ÖÁÑÃ\u009E§¾¶»\u008A\u009BÏ¼\u009Csm@ySA_B\u001Difr\u000CK\u001C^O$·÷±Ø¿", "\u008EÛ_7¥\"\u009D") + index + Decode("³\u0084ù×É¬¦\u00AD¼²\u0084Ê\u0086\u0091to.t<MECU^*m'+\u0003\n\u0015W\u001DííáûÂÜÊÄ\u0093", "Z¢.r9\u008E"), new object[] { codePoint }));
                    builder.Append(' ');
                }
                else
                {
                    // A high surrogate is never whitespace, so a pair always lands here, and both
                    // halves are copied together.
                    builder.Append(text[index]);
                    if ( index + 1 < text.Length && char.IsSurrogatePair(text , index) )
                    {
                        builder.Append(text[ index + 1 ]);
                    }
                }
                // Skipping two chars after a pair keeps the low surrogate from being read as a
                // separate position.
                index += char.IsSurrogatePair(text, index) ? 2 : 1;
            }
            return builder.ToString();
        }

        #endregion

        #region Regex Helpers

        /// <summary>
        /// Replaces all matches of a pattern with specified replacement text
        /// </summary>
        public static string __xx_x_x__x_x_x__xx_x___(Regex regex, string input, string oldValue, string newValue)
        {
            // Group count comes from the pattern, not from what matched. A pattern with capture
            // groups keeps the match text and swaps only the occurrences of oldValue inside it: a
            // match src="a.png" with oldValue a.png and newValue /x/a.png gives src="/x/a.png".
            MatchEvaluator evaluator  = delegate(Match match)
            {
                if (match.Groups.Count <= 1)
                    return newValue; // No group match, replace the whole match
                return match.Groups[0].Value.Replace(oldValue, newValue);
            };

            return regex.Replace( input, evaluator  );
        }

        private static string ReplaceAllMatches(Regex regex, string input, string replacement)
        {
            // Returning the replacement from an evaluator inserts it literally, so characters such
            // as $ in it are never read as substitution tokens.
            MatchEvaluator evaluator  = delegate(Match match)
            {
                return replacement;
            };

            return regex.Replace( input, evaluator  );
        }

        private static string ReplaceGroupPairs(Regex regex, string input, Func<string, string, string> replacer)
        {
            // Requires the pattern to define at least two capture groups. Otherwise the match is
            // returned unchanged. An optional group that did not take part passes an empty string
            // to the replacer.
            MatchEvaluator evaluator  = delegate(Match match)
            {
                if ( match.Groups.Count > 2 )
                {
                    string first = match.Groups[ 1 ].Value;
                    string second = match.Groups[ 2 ].Value;
                    return replacer( first, second );
                }
                return match.Value;
            };
            return regex.Replace( input, evaluator  );
        }
        #endregion

        #region Markup Rewriting

        public static string __x__x___xx_xx___xxx_xxx(string text)
        {
            // For each tag-pair match, group 1 goes through two literal substitutions, and the
            // result is rebuilt as fixed text, cleaned group 1, fixed text, group 2, fixed text.
            return ReplaceGroupPairs(TagPairRegex, text, delegate( string first, string second )
            {
                string cleaned = first.Replace( Decode( "", "î¤(3·\u00042¢×^\u00AD\u001C\u0096" ), Decode( "÷æúöô\u009CÜ\u008C", "ÃîjcPºÉmv{ía" ) );
                cleaned = cleaned.Replace( Decode( "", "XDéN&\t3Õ\u0097\"" ), Decode( "", "\u0095ëë\u0083¥à" ) );
                return Decode( "", "" ) + cleaned + Decode( "ÁÔ", "\u0095{\u008FCEÌe\u0081/ÌkC·" ) + second + Decode( "\u0081ëªì", "\u0011H\u007Fäy\rq" );
            } );
        }

        public static string _lorlerix____x_x_x___x__x_(string text)
        {
            // Group 1 of the embed pattern is the kind and group 2 the content, so the arguments
            // are swapped when passed to the dispatcher.
            return ReplaceGroupPairs(EmbedRegex, text, delegate( string first, string second )
            {
                return _____x__x_x____lorlerix_x_x(second, first);
            } );
        }

        public static string _____x__x_x____lorlerix_x_x(string content, string kind)
        {
            // The first marker test wins when the kind contains both markers. A kind with neither
            // aborts the whole rewrite with a plain Exception.
            if (kind.IndexOf(Decode("", "HAõã\t\u009A:v+E©ý\u009E")) > -1)
            {
                return _____x__x__x__x_x__x_(content, kind);
            }
            else if (kind.IndexOf(Decode("\u000Bíæ÷ö\u008EÄÁØ", "\u009DB;bi®")) > -1)
            {
                return ____xx__x__x__________xx(content, kind);
            }
            else
            {
                throw new Exception(Decode( "", ">y\u000E\u0014$[" ));
            }

        }

        public static string ____xx__x__x__________xx(string content, string kind)
        {
            // Substitutes within the kind first, then wraps content and kind between fixed
            // fragments, so the kind text appears inside the output.
            kind = kind.Replace(Decode("\r_YZ[*b05\u000CG", "Ë0q´Û \u0019Ñu\u0091\u000B¾Ó"), Decode("ÖqdnoxV\u0005DP-\"!{?\u000C\u0007^\u000E\u0016âèû´", ""));

            return Decode("", "\u0008l\u000C(") + content + Decode("»\u0083ÙÃÛ\u0082á", "HY\u001AàR\u0088i") + kind + Decode("", "ÉÏÓãîâìRÐ\u0083u");
        }

        public static string _____x__x__x__x_x__x_(string content, string kind)
        {
            kind = kind.Replace(Decode( "", "" ), Decode( "", "" ));

            // Builds the output for the other embed kind from three fixed fragments, with content
            // and kind placed between them.
            return Decode("'KOBVS l$3\u0005\u001C\u0007KZ°¹¢¾\u0080ÏËÜÛ«¾ìÿì×ØÓÛgkey2PDP^-d$>*\t\tN]", "") + content + Decode("\u001Da;=5`C", "\u008DW/&¶ld") + kind + Decode("¦¨éäüÉÎÐÖ²£«§áÄÚÖØakbzkE_]TL%?1>\u000CWLX\u0017ãþò÷Ä\u0096", "\u0010MØKÇæQ");
        }

        #endregion

        #region Pattern Stripping

        public static string _x__x_lorlerix___xx_x_xxxxx_(string text)
        {
            // Only the first match of each pattern is looked up, but string.Replace then deletes
            // every occurrence of that matched text anywhere in the string. The length check also
            // skips empty matches, which string.Replace would reject as an empty oldValue.
            Match match = FirstStripRegex.Match(text);
            if (match.Length > 0)
            {
                text = text.Replace(match.Value, "");
            }
            match = SecondStripRegex.Match(text);
            if (match.Length > 0)
            {
                text = text.Replace(match.Value, "");
            }
            return text;
        }

        public static string __x___xx_xx__lorlerix_x___(string text)
        {
            // Patterns run in array order, each on the previous output. A pattern without capture
            // groups leaves its matches in place, so only patterns that define a group actually
            // delete text.
            foreach (Regex regex in RemovalRegexes)
            {
                text = regex.Replace(
                    text,
                    delegate(Match match)
                    {
                        if (match.Groups.Count > 1)
                            return "";
                        return match.Value;
                    }
                    );
            }
            return text;
        }

        #endregion

        #region Spacing and References

        public static string _x__xxx_x_xx_xx_x_x_x(string text)
        {
            // Collapses runs matched by the space pattern into one fixed string, then applies the
            // edge pattern. Both patterns embed SpaceClass, which includes the no-break space.
            text = ReplaceAllMatches(CollapseSpaceRegex, text, Decode( "Fãú\u00A0¨\u0097", "©riô\\qÏ¹\u0015" ));
            text = ReplaceAllMatches(EdgeSpaceRegex, text, Decode( "", "" ));
            return text;
        }

        public static string __xx______xx_xx____x_xx(string text)
        {
            // Swaps each no-break space for a fixed encoded replacement string.
            text = text.Replace(Nbsp, NbspReplacement);
            return text;
        }

        public static string __x__xxxxx____x_x__xxx_(string text)
        {
            // Applies the same edge pattern as the collapsing method, but with a different fixed
            // replacement.
            text = ReplaceAllMatches(EdgeSpaceRegex, text, Decode( "úâ¤åèÕ\u0080É", "" ));
            return text;
        }

        /// <summary>
        /// Replaces each relative reference with its resolved form
        /// </summary>
        public static string _xxx__x_xx____x__x_xxx(string basePath, string text)
        {
            // After each rewrite the text has changed, so the match list is rebuilt from scratch.
            // The pass stops at the first reference that is neither absolute nor starts with the
            // excluded prefix. The loop for a pattern ends only when a full scan finds no such
            // reference, so resolved forms must pass one of those two tests.
            foreach (Regex regex in ReferenceRegexes)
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
                            string reference = match.Groups[1].Value;
                            // The prefix test lower-cases the reference, so it ignores case.
                            if (!WelreLio.Sys.UrlHelper.IsAbsolute(reference) && !reference.ToLower().StartsWith( Decode( "\u0015\u0013ííµ", "Æ´\u000CëÁ¡\u007FSdP\u0013Ë\u0098" )))
                            {
                                string resolved = WelreLio.Sys.UrlHelper.Combine(basePath, reference);
                                // Rewrites the reference inside every match of the same pattern,
                                // so a reference that appears several times is resolved in one
                                // pass.
                                text = __xx_x_x__x_x_x__xx_x___(regex, text, reference, resolved);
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
        /// Lists every reference found as (whole match, reference)
        /// </summary>
        public static List<Tuple<string,string>> _xx_____xx____xxxxx__(string text)
        {
            // Results are grouped by pattern, then ordered by position. Duplicates and absolute
            // references are kept, and matches from a pattern without a capture group are left
            // out.
            List<Tuple<string,string>> references = new List<Tuple<string, string>>();

            foreach ( Regex regex in ReferenceRegexes )
            {
                foreach ( System.Text.RegularExpressions.Match match in regex.Matches(text) )
                {
                    if ( match.Groups.Count >= 2 )
                    {
                        string reference = match.Groups[ 1 ].Value;
                        references.Add(new Tuple<string,string>(match.Groups[0].Value, reference));
                    }
                }
            }
            return references;
        }

        #endregion

        #region Files

        public static string _____x_xxx_xxxxx_xx_xx_x(string path)
        {
            // 1. Sanitize and decode path
            path = Uri.UnescapeDataString(path.Replace(Decode("\u0012\u0012îìª¸±", ""), ""));
            // The prefix is removed before percent-decoding, so an encoded form of that prefix
            // survives and is decoded into the path.
            string decodedPath = path;
            string separator = Decode( "\u007F", "Þ\u0019&2ST±\u0014Ô" );
            char directorySeparator;
            directorySeparator = Path.DirectorySeparatorChar;
            path = decodedPath.Replace(separator, directorySeparator.ToString() ?? "");
            // 2. Clean redundant prefixes
            if ( Path.DirectorySeparatorChar == '\\' && path.StartsWith( Decode( "\u0081", "" ) ))
            {
                path = path.Substring(1);
            }
            // 3. Validate and read file
            if ( File.Exists( path ) )
            {
                byte[] bytes = File.ReadAllBytes( path );
                return Convert.ToBase64String( bytes );
            }
            return "";
        }
        private static string Decode(string encoded, string key)
        {
            // The key must hold at least four chars. Their sum is truncated to a char seed. For
            // each position i, the char is XORed with (seed + 7i) mod 255. With key AAAA the seed
            // is 260, so the masks are 5 at i=0 and 12 at i=1. The same routine therefore both
            // encodes and decodes.
            char seed = ( char ) ( key[ 0 ] + key[ 1 ] + key[ 2 ] + key[ 3 ] );
            char[] chars = encoded.ToCharArray();
            for ( int i = 0; i < chars.Length; i++ )
            {
                chars[ i ] = ( char ) ( chars[ i ] ^ ( ( seed + ( i * 7 ) ) % 255 ) );
            }
            return new string( chars );
        }

        #endregion
        #region Separators

        public static string _x_xxx_xxxxxx_x_____x(string text)
        {
            // No-break spaces become plain spaces so separators written with normal spaces still
            // match.
            text = text.Replace('\u00A0', ' ');

            bool found = false;
            string result = text;

            // Each primary separator cuts the result at its first occurrence and keeps the part
            // before it. Later separators are searched only in the part that remains. With
            // separators @ then #, a#b@c becomes a#b and then a.
            foreach (string separator in PrimarySeparators)
            {
                int position = result.IndexOf(separator);
                if (position != -1)
                {
                    result = result.Substring(0, position);
                    found = true;
                }
            }

            if (!found)
            {
                // Used only when no primary separator appears. The first secondary separator found
                // wins, and unlike the primary case, the text after it is kept.
                foreach (string separator in SecondarySeparators)
                {
                    int position = text.IndexOf(separator);
                    if (position != -1)
                    {
                        result = text.Substring(position + separator.Length);
                        break;
                    }
                }
            }

            return result.Trim();
        }

        public static string __x_xx__x_x___xx___x__xx(string text)
        {
            text = text.Replace('\u00A0', ' ');
            string result = "";

            // Collects the tails instead of the heads. Each hit appends the part after the
            // separator and cuts the working text before it. With separators @ then #, a#b@c gives
            // c, then c#b, so pieces join in separator-list order rather than source order.
            foreach (string separator in PrimarySeparators)
            {
                int position = text.IndexOf(separator);
                if (position != -1)
                {
                    if ( result.Length > 0 )
                    {
                        result += separator;
                    }
                    result += text.Substring(position + separator.Length);
                    text = text.Substring(0, position);
                }
            }

            // Falls back to the head before the first secondary separator, the opposite side from
            // the fallback in the method above.
            if ( result.Length == 0)
            {
                foreach (string separator in SecondarySeparators)
                {
                    int position = text.IndexOf(separator);
                    if (position != -1)
                    {
                        result = text.Substring(0, position);
                        break;
                    }
                }
            }

            return result.Trim();
        }

        /// <summary>
        /// The logger name is also encoded and decoded at type initialization.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger (Decode( "lW#\u000F&:\u000B\u0007^$\u0007ö¢ÛîÌÄúÂÔ¨¢¦\u00A0", "ë£\u0085#GÒs\u0007-D©Y\u0002D~¨" ));

        private static readonly string NbspReplacement = Decode( "\u0004GRDN~", "" );

        private static readonly string Nbsp = char.ConvertFromUtf32( 0x00A0 );
        /// <summary>
        /// Fragment for the space patterns, with the no-break space spliced in between two encoded
        /// pieces.
        /// </summary>
        private static readonly string SpaceClass = Decode( "", "\u00A0ÄáoÛØ\u0092ì\u0012" ) + Nbsp + Decode( "0", "" );

        private static readonly Regex CollapseSpaceRegex = new Regex( Decode( "\u0011\u001BK|", "á\t\u0006<5Ì¦" ) + SpaceClass + Decode( "", "$è\u001Eg" ) );
        private static readonly Regex EdgeSpaceRegex = new Regex( Decode( "\u007F(#wa", "´B<\u0010Ç\u009B" ) + SpaceClass + Decode( "\u000B\u001BLG\u0013}", "\\`4/Çttx" ) );

        /// <summary>
        /// Both reference methods read capture group 1 of these patterns as the reference itself.
        /// </summary>
        private static readonly Regex[] ReferenceRegexes = new Regex[]
        {
            new Regex(Decode( "", "sUï\u0080" ), RegexOptions.Compiled | RegexOptions.IgnoreCase),
            new Regex(Decode( "", " ;µK\u0005Ò\u008D" ), RegexOptions.Compiled | RegexOptions.IgnoreCase)
        };

        private static readonly Regex FirstStripRegex =new Regex( Decode( "S*\\àäñíÙ×Ë\u0095\u0092éõï", "\u0085_æ£µpJ" ), RegexOptions.Compiled | RegexOptions.IgnoreCase );

        private static readonly Regex SecondStripRegex =new Regex( Decode( "\u009FÇÔÌÞæãþäÜ", "" ), RegexOptions.Compiled | RegexOptions.IgnoreCase );

        private static Regex TagPairRegex = new Regex( Decode( "&½áéäüÉÎ\u0092Ê²¤ó\u0089þË±¯¤\"Z$<@\u0001\njfcx\u0010~d>I\u0014\u0016\nä¡åóÅÍÀ\u009BÉ\u00AD¿¾¼Ý»ÌÝ§ZW0D\n\u000Er\u0017g\u001D\u0016o\u0005uY1J ÜÕ¬Ê´ù\u0090\u009CÓ§º®»¸Ú", "" ), RegexOptions.Compiled | RegexOptions.IgnoreCase );
        private static Regex EmbedRegex =new Regex( Decode( "àÿ«ñ»³\u0087\u009E\u0087Æ_(gq{CB\u0019W+';\u000B|E\u0004\u0001\u001FçµÓ´µÿõî\u009B\u009Díç\u0089þ¸´\u00ADÆ]-1I\"\u000Bqod\u0003\u001Bg}\u0007^F\u0011I", "" ), RegexOptions.Compiled | RegexOptions.IgnoreCase );

        /// <summary>
        /// Order matters: each pattern runs on the output of the ones before it.
        /// </summary>
        private static readonly Regex[] RemovalRegexes = new Regex[] 
        {
            new Regex(Decode( "AL\u0011\u0011ëøÈÄ\u009D\u0096óØàîôìð", "" ), RegexOptions.Compiled | RegexOptions.IgnoreCase),
            new Regex(Decode( "§ª²ÂÄÜÍþî", "ÀÎ\u0016é|þ2" ), RegexOptions.Compiled | RegexOptions.IgnoreCase),
            new Regex(Decode( "", "/MhÁx>@¾/Ø.\u0088" ), RegexOptions.Compiled | RegexOptions.IgnoreCase),
            new Regex(Decode( "ÃÎÖrxnx#\r", "ÓøÚDâË\u001E" ), RegexOptions.Compiled | RegexOptions.IgnoreCase),
            new Regex(Decode( "ø\u0090³ô\u009A×ÃÌ¡/PL%\u001E{@h\u0016k9%!3\u0003PS Ü®¬©ÂËñ\u0099\u009Dè\u0093\u0091êã¸\u0085¯Ó?", "ÃG\u000C\u00AD\u0097\u0003ó.Å8" ), RegexOptions.Compiled | RegexOptions.IgnoreCase),
            new Regex(Decode( "", "\u008E±ù«Ô¦S\r" ), RegexOptions.Compiled | RegexOptions.IgnoreCase)
        };
        /// <summary>
        /// Order changes how the tail-collecting method joins its pieces, and which separator
        /// applies when two overlap.
        /// </summary>
        private static readonly string[] PrimarySeparators = new string[]
        {
            Decode( "", "v6R¨ØIQ_÷ÖB!·" ),
            Decode( "'‚5", "" ),
            Decode( "®é¼", "böaÓ?\u0013" ),
            Decode( "j\u007Fx", "\u0087Â\\£" ),
            Decode( "ìîú", "L÷R6`¬N©@º2" ),
            Decode( "¤\u00A0²", "±\u0017°\u000BI\u0003" ),
            Decode( "ÁÇÏ", "ë\\\u0093\u0006ySê\nß ç\u000C©g²" ),
            Decode( "S\u0004¡", "Ëk\u007F¼²Õ\u008E" ),
            Decode( "q\u007F\u007F", "äGý'_\u000B²*N" ),
            Decode( "òãÀ", "" ),
            Decode( "¯⋂½", "sà$\u0017|mk7GK\u008F9" ),
            Decode( "çðõ", "Üc¹Í0" ),
            Decode( "ÀÛÎ", "" ),
            Decode( "Ü)&2", "X\u0080ÒQ\u001CÏÐ«41[" ),
            Decode( "\u0084₿₦\u0099", "" ),
            Decode( "*md?", "æ¡\u0012op\u0083P" ),
            Decode( "ìýôÁ", "\u0083\u000C]ß,\u0094ug-*" ),
            Decode( "\u007F[PT", "Ä»´*eòfàµ\u008E÷0" ),
            Decode( "n~wC", "\u0087O\\\u001BF\u00ADìÇÏu" ),
            Decode( "ääýù", "O#\u0084Í\u0005·" ),
            Decode( "²çÞ\u0087", "" ),
            Decode( "q\u007FxF", "½½ý×" ),
            Decode( "ýÞÑÒ", "Å.W\u0092FCoÂ\u0010" ),
            Decode( "W∪⋑¬", "¿8ñ\u008D§" ),
            Decode( "sd_H", "[V\u00ADó±\u008D¬YÇËp\"" ),
            Decode( "{^UP", "Î]ù5*\u008D{\u0092" )
        };

        /// <summary>
        /// Read only when no primary separator is present in the text.
        /// </summary>
        private static readonly string[] SecondarySeparators = new string[] 
        {
            Decode( "A¢", "+$ù2HÎ\\" )
        };

        #endregion
    }
}
