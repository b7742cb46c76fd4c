/*
 * Collects static helpers for text, Unicode, URLs and the file system, most of which compare or
 * rewrite strings without keeping state between calls. Text constants used as search needles,
 * prefixes, patterns and format strings are stored as literals passed through Unscramble, either
 * when the static fields are initialized or at the call site. Natural ordering runs NaturalCompare
 * through the order-prefix helpers, SeparateNumbers and SplitNumberPrefixes into space-separated
 * tokens that CompareTokens ranks, and NaturalStringComparer exposes it as an IComparer.
 * HasMeaningfulContent chains markup searches with the regex pass in StripMarkup and
 * HasVisibleText. The only state filled in after initialization is the two 65536-entry lookup
 * tables, each built on the first call that needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Numerics;
using System.Globalization;

namespace WelreLio.Sys
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lookup indexed by UTF-16 code unit, true where the unit appears in NumberSeparatorChars;
        /// null until the first SeparateNumbers call runs BuildSeparatorTable.
        /// </summary>
        private static bool[] numberSeparatorTable;
        /// <summary>
        /// Maps every UTF-16 code unit to its folded form; null until the first FoldCharacters call
        /// runs BuildFoldTable, after which every entry is set.
        /// </summary>
        private static char[] foldTable;

        /// <summary>
        /// Chooses a language code from availableLanguages: an exact match of the requested culture
        /// wins, then a match on the first two characters, then defaultLanguage. Example:
        /// requesting "de-AT" when the scanned entries hold "de-DE" but no "de-AT" returns "de-DE";
        /// requesting "ja-JP" with no "ja" entry returns defaultLanguage.
        /// </summary>
        public static string PickLanguage(string language, List<string> availableLanguages, string defaultLanguage)
        {
            // Null or AutoLanguage means the thread's current culture, whose Name is a code such
            // as "en-US".
            string culture = language == AutoLanguage || language == null ? System.Globalization.CultureInfo.CurrentCulture.Name : language;
            // The invariant culture has an empty Name, so that case falls back to defaultLanguage
            // before any prefix comparison.
            if (culture == "")
                culture = defaultLanguage;

            string partialMatch = null;
            for (int index = 1; index < availableLanguages.Count; index++)
            {
                if (availableLanguages[index] == culture)
                    return culture;

                // Compares only the two-letter prefix; a later prefix match overwrites an earlier
                // one, so the last matching entry is kept, while an exact match returns at once.
                if (availableLanguages[index].Substring(0, 2) == culture.Substring(0, 2))
                    partialMatch = availableLanguages[index];
            }

            if (partialMatch == null)
                return defaultLanguage;

            return partialMatch;
        }

        /// <summary>
        /// Null, empty and whitespace-only text all count as blank.
        /// </summary>
        public static bool IsBlank(string text) { return string.IsNullOrWhiteSpace(text); }

        /// <summary>
        /// Transforms text with a key: the first four characters of key are summed into a 16-bit
        /// seed, and each character is XORed with (seed + 7 * index) mod 255. Length is preserved,
        /// so an n-character literal yields n characters, which GetLinkName and IsLink rely on when
        /// they skip a fixed count. Because XOR is its own inverse, applying the same key twice
        /// returns the input.
        /// </summary>
        private static string Unscramble(string text, string key)
        {
            // Adding chars promotes to int, so the sum is cast back to char and wraps modulo 65536
            // when the four codes add up past 65535.
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();

            for (int index = 0; index < chars.Length; index++)
            {
                // % binds tighter than ^, so the mask is (seed + 7 * index) % 255, a value from 0
                // to 254 that changes only the low eight bits. Example: seed 300 at index 3 gives
                // (300 + 21) % 255 = 66, turning 'A' (65) into code 3.
                chars[index] = (char)(chars[index] ^ (seed + (index * 7)) % 255);
            }

            return new string(chars);
        }

        /// <summary>
        /// Returns the first word of text, with space, newline, carriage return and the dagger sign
        /// as separators; tabs do not separate. Blank input yields "".
        /// </summary>
        public static string FirstWord(string text)
        {
            if (IsBlank(text))
                return "";

            text = text.Trim();
            // The dagger is mapped to a space after trimming, so a leading or trailing dagger
            // becomes a separator that the split below removes.
            text = text.Replace('†', ' ');
            // With no separator left, the whole trimmed text is one word and the split is skipped.
            if (text.IndexOfAny(new char[] { ' ', '\n', '\r' }) < 0)
                return text;

            string[] words = text.Split(new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            // Reached when only separators remain; for example "†" becomes " ", which splits into
            // no entries.
            if (words.Length < 1)
                return "";

            return words[0];
        }

        /// <summary>
        /// Builds a count label: null and zero give null, one gives a fixed singular text, and any
        /// other value, negatives included, gives a fixed prefix followed by the number formatted
        /// with a fixed format string.
        /// </summary>
        public static string CountLabel(int? count)
        {
            if (count == null || count == 0)
                return null;

            if (count == 1)
                return Unscramble("WK²¹\u00A0§®", "ê\u000Bq\r\u009F4");

            return Unscramble("!", "îË\u0096°\u009Bµk µ") + count.Value.ToString(Unscramble("\u0017N", "8¨j$òP\u009ATA¼ì"));
        }

        /// <summary>
        /// Decides whether an HTML fragment holds anything worth keeping: null is false; otherwise
        /// it is true when the lowercased text contains a recognized markup needle or the marker,
        /// or when StripMarkup leaves any visible character.
        /// </summary>
        public static bool HasMeaningfulContent(string html)
        {
            if (html == null)
                return false;

            // Inputs over 1000 characters count as content without inspection, which keeps the
            // regex chain in StripMarkup away from long documents.
            if (html.Length > 1000)
                return true;

            // Every needle searched below is matched against this lowercase form; ToLower uses the
            // current culture.
            html = html.ToLower();

            // && short-circuits, so StripMarkup runs only when neither cheaper search found
            // anything.
            if (!ContainsSpecialMarkup(html)
                && !ContainsMarker(html)
                && !HasVisibleText(StripMarkup(html)))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true on the first literal needle found anywhere in html, checking them in order;
        /// string.IndexOf(string) compares using the current culture.
        /// </summary>
        private static bool ContainsSpecialMarkup(string html)
        {
            if (html.IndexOf(Unscramble("D\u0016ëê", "Zp\u0096\u00175ouWi)Á½")) != -1)
                return true;

            if (html.IndexOf(Unscramble("", "oÂ\u0082)e`\"j4e\u009B»U>")) != -1)
                return true;

            if (html.IndexOf(Unscramble("'GDRRZ", "m\u007Fí@U¬M")) != -1)
                return true;

            if (html.IndexOf(Unscramble("Årk}\u007FmP", "Ö\u009E\u0007}\u000B6¦")) != -1)
                return true;

            if (html.IndexOf(Unscramble("\u0011]U2<$", "«Õ\u0086%")) != -1)
                return true;

            if (html.IndexOf(Unscramble("", "")) != -1)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if, after trimming, any character other than space, newline, carriage
        /// return, tab or no-break space (code 160) remains; null and all-whitespace text give
        /// false.
        /// </summary>
        private static bool HasVisibleText(string text)
        {
            if (text == null)
                return false;

            text = text.Trim();
            int length = text.Length;
            char[] chars = text.ToCharArray();
            for (int index = 0; index < length; index++)
            {
                char c = chars[index];
                if (c != ' ' && c != '\n' && c != '\r' && c != '\t' && c != 160)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Turns lowercased HTML into plain text for HasVisibleText with literal replacements and
        /// then a fixed sequence of regular-expression replacements. Each step works on the
        /// previous step's output, so reordering them changes what later patterns see. Any
        /// exception thrown along the way, such as a pattern that fails to parse, returns the input
        /// unchanged, and HasMeaningfulContent then checks the raw markup instead.
        /// </summary>
        private static string StripMarkup(string html)
        {
            try
            {
                string result = html.Replace(Unscramble("è", ""), Unscramble("\u0089", ""));
                result = result.Replace(Unscramble("\u001A", ""), Unscramble("Ô", ""));
                result = result.Replace(Unscramble("¤", "\u0018\u009A«OÚj`}E¢Xù5â"), string.Empty);
                // This first pattern runs without RegexOptions.IgnoreCase; every later pattern
                // sets it.
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("ìóúÁÈÏÖÝ%,;:\u0008\u0003", ""), Unscramble("7", ""));
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "}´\u0004I\u008Cä"), Unscramble("Féíîò£", "Ü7¦¿sÕ\u008AÕ"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("¿\u0086\u008D\u0094\u009Bâéð÷þÍÐÛÚ+#887\r\u000C\u001A\u0010)-.2uDBXG©", ""), Unscramble("P\\\u0012äéë¨", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u001F\u0002-)2>_AA\\U¸¤úüÁÃ\u0090\u009C", "´,xÝ=GÆ\u0015ù\u0011"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("w~ELSZ¡¨¯¶¡\u008C\u008B\u009B\u0093³¤¼¼¬\u0097Âª¦>Z'?\"", ""), Unscramble("*nGY[I4y", "e×)¯ì·y"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("ýÄËÒÙ!(/6=\u000C\u0017\u001A\u0019imfzuKJXR\u000CåÿýëÖ\u0081\u0090\u009E\u0094ûå", "YJú?A\u008B"), Unscramble("%\u000FTMGU3>o", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", ""), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("`gnu|CJQX_º¥´²\u0088ÚÄÎÒ\u00A0ä\u0088\u0084ßµÆÜÃ", "\u0014#¶ReÐlôX"), Unscramble("7amYKK\u000B", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("ÖÝ%,3:\u0001\u0008\u000F\u0016\u0015xcrpJOA\\T££»ëëßÁÑ\u0093âàúé÷", "Åö9\u0001ZÄ~\u008F"), Unscramble(" \u000CYEAS#s", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u0018\u000BM15??_AA\\U¸¤áíÙËË\u008B\u0095", ",ÇXãÉú\u007F"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "ó^ÇhÌl/"), Unscramble("õ", "\u0090l¹Fb\u009D"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", ""), Unscramble("Ó", ">UÒx«\u0008Ë8"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("èïöýÄËÒÙ!(3>=\r\u0001^Phgg\u007Fb", "\u0016=¶¾29þö\u0085ä`"), Unscramble("\u0087", "\u0087MÄðî\"^Ñ"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u000B\u0012\u0019`gnu|CJMP_¯§ðòÔ\u0081ëé\u0080\u0098åùä", "µVÌRµì0õ\u0085Hâ"), Unscramble("UR", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("QX_¦\u00AD´»\u0082\u0089\u0090\u008B\u0096ååù®\u0093À´¨ÃX%9$", "Ý¬)½"), Unscramble("\u0019\u0016", "§Ä\u0014\u0093Ò®"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("U\\£ª±¸¿\u0086\u008D\u0094\u0087êéùý®Í·\u00ADÄ_ :)", "#\u0089\u0017±±î\u001BT:M4I"), Unscramble("¡¾", "À\u008Bº¥Â?\u0087øn\u0090ù®!ËÈ"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "å5\u0019W1"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("úÁÈÏÖÝ%,3:\u0001", "Ûn9WâÐ¦ð1\u0097¼"), Unscramble("S", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", ""), Unscramble(".?<", "ßÁC)\u0099vh)ô"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("~ELSZ¡¨¯¶½\u0082ÇÁØ±²¡î", "\u001BõÜpéÆ"), Unscramble("q", "üîlô¶µ¬Ç\""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u0017\u001EelszAHOV[öøóèÕÈ\u0095", "\u0085g(\"°ûd\u0015r·Ð\u000C+"), Unscramble("_", ";Õ{Ô\u0084K"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "kû\u0096)T\u0015Ú)ª"), Unscramble("\u00136$y", "Ñì\u008Añ8\u008DûJÊ"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "\u009B\u0016,1>]ù("), Unscramble("Ö", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u009FæíôûÂÉÐ×Þ a` ", "\u0081±Ó¸Ýh\u008E"), Unscramble("º", "\u000B«\u0001Î?vÅk)ðhMh"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "«÷\u0096Hß\u0010~¨D"), Unscramble("j", "äÑ\u000B\u0092cSm"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "¶Æ-tÜâ\u0086n&¦E"), Unscramble("]\u001Fª", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("ÊÑØ '.5<\u0003\n\u0017JZ!v", "YqEÚÖ\u0014¥±Í\u001Fü"), Unscramble("Ðr.", "DÀ6½ù"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("ûÂÉÐ×Þ&-4;\u0004\u0001\u001EL\u000Ciz.sZ", ""), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // A plain literal replacement between the regex passes, applied to the whole text
                // in one call.
                result = result.Replace(Unscramble("\u0099", "ºò\u0003âz\u000Fª"), Unscramble("J", ""));

                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("", "}Y\u009E0\u00AD¬Â7$"), Unscramble("ùö", " \u0012º\u0008¸èL4"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u0017Od|{KBX~W", ""), Unscramble("þ÷", "\u001BÁ0ê¾Tò\u0017*¤"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("ÄúÓ*)9<6(\u0005", "Ü¿Õz"), Unscramble("\u008F\u0080", "\u0083y3V¶s[Õ5ÑÍ¯{ïq"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("[w¨\u00A0¯¿¶\u008C¢\u009B", "¤z×|wë\\(\u0083¾6"), Unscramble("\u0015\u0016", "ö«X\u001DÎ\u008Er"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u00195\u0016nD}pJdY", ""), Unscramble("\u0083\u0098", "Jêãue\u0087Ccð"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                result = System.Text.RegularExpressions.Regex.Replace(result, Unscramble("\u0096ÈåûÓÈÃ", "ð:ò\u00A0Å\u0080p\u001F34"), Unscramble("ª§", "WÔL/éÒ"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // A pair of literal runs removed by the loop below; Unscramble keeps length, so
                // they start at three and five characters.
                string open = Unscramble("ÉÆß", "e9ÛJ\u008FÌùmc.");
                string close = Unscramble("×ìåúó", "");

                // result.Length is read again on each pass, so the pass count follows the text as
                // replacements change its length. Each pass replaces the current open and close
                // runs and then lengthens each by one character: pass 0 targets runs of three and
                // five characters, pass 1 runs of four and six, and so on.
                for (int index = 0; index < result.Length; index++)
                {
                    result = result.Replace(open, Unscramble("4M", ""));
                    result = result.Replace(close, Unscramble("\u0010).'", ""));
                    open += Unscramble("Í", "Ig\u0007\t<´");
                    close += Unscramble("\u001C", "%ÕÔE\u001B\u0011å´s®Ì\u0092Fd");
                }

                return result;
            }
            catch {
                return html;
            }
        }

        /// <summary>
        /// Reports whether a single six-character literal occurs in the lowercased html.
        /// </summary>
        private static bool ContainsMarker(string html)
        {
            return html.IndexOf(Unscramble("\u0086µ©\u00ADº¸", "kî\u0002^p}7\u0015Å")) >= 0;
        }

        /// <summary>
        /// Returns true when every character is a Unicode decimal digit per char.IsDigit, which
        /// includes non-ASCII digits; an empty string returns true because the loop does not run,
        /// and null throws NullReferenceException.
        /// </summary>
        public static bool IsAllDigits(string text)
        {
            string value = text;
            for (int index = 0; index < value.Length; index++)
            {
                if (!char.IsDigit(value[index]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Ranks two tokens from NaturalCompare: two all-digit tokens compare by numeric value, two
        /// non-numeric tokens by culture-sensitive string comparison, and a mixed pair by the
        /// branch that StrictNumericOrder selects. Example: "10" against "9" parses to 10 and 9 and
        /// returns a positive value, where a plain string comparison would put "10" first.
        /// </summary>
        private static int CompareTokens(string left, string right)
        {
            bool leftIsNumber = IsAllDigits(left);
            bool rightIsNumber = IsAllDigits(right);

            // StrictNumericOrder is a readonly field set to false, so only the else branch runs.
            if (StrictNumericOrder)
            {
                if (!leftIsNumber && !rightIsNumber)
                    return left.CompareTo(right);

                if (!leftIsNumber)
                    return 1;

                if (!rightIsNumber)
                    return -1;
            }
            else
            {
                if (!leftIsNumber && !rightIsNumber)
                    return left.CompareTo(right);

                // When either non-numeric token does not start with a digit, the pair is ordered
                // as plain text, so a word against a number is compared as strings.
                if ((!leftIsNumber && !char.IsDigit(left[0])) || (!rightIsNumber && !char.IsDigit(right[0])))
                    return left.CompareTo(right);

                // Otherwise a digit-leading non-numeric token sorts after a pure number.
                if (!leftIsNumber)
                    return 1;

                if (!rightIsNumber)
                    return -1;
            }

            // BigInteger keeps digit runs of any length exact; a token that fails to parse, for
            // instance one made of non-ASCII digits, leaves its value at 0.
            BigInteger leftValue = 0;
            BigInteger.TryParse(left, out leftValue);

            BigInteger rightValue = 0;
            BigInteger.TryParse(right, out rightValue);

            // Equal values such as "007" and "7" return 0, so NaturalCompare moves on to the next
            // token and finally falls back to a whole-string comparison.
            return leftValue.CompareTo(rightValue);
        }

        /// <summary>
        /// Replaces a number-separator character with a space when it follows a digit and comes
        /// before a digit, a space or the end of the text, so NaturalCompare splits the number
        /// there. Example: with s in NumberSeparatorChars, "1s000" becomes "1 000". Null returns
        /// null.
        /// </summary>
        public static string SeparateNumbers(string text)
        {
            if (text == null)
                return null;
            
            if(numberSeparatorTable == null)
                BuildSeparatorTable();

            char[] chars = text.ToCharArray();
            int length = chars.Length;
            for (int index = 1; index < length; index++)
            {
                // The index == length - 1 test comes first, so chars[index + 1] is read only when
                // it exists.
                if (char.IsDigit(chars[index - 1]))
                    if (index == length - 1 || char.IsDigit(chars[index + 1]) || chars[index + 1] == ' ')
                        if(numberSeparatorTable[chars[index]])
                        {
                            chars[index] = ' ';
                            // The character after a replaced separator is skipped: it is a digit,
                            // a space or past the end, and its predecessor is now a space, so it
                            // cannot start another replacement.
                            index++;
                        }
            }

            return new string(chars);
        }

        /// <summary>
        /// Splits each space-delimited token that starts with digits and goes on with other
        /// characters, inserting a space and an underscore where the digits end. Example: "12ab 3c"
        /// becomes "12 _ab 3 _c", while "a1b" stays whole because it does not start with a digit.
        /// Null returns null, and text with no such token is returned as is.
        /// </summary>
        private static string SplitNumberPrefixes(string text)
        {
            if (text == null)
                return null;

            // Find tokens whose leading digits are followed by other characters
            bool inNumber = false;
            List<int> splitPositions = null;
            for (int index = 0; index < text.Length; index++)
            {
                bool wasInNumber = inNumber;

                // inNumber is reset to true at the start of every token and then stays true only
                // while each character is a digit.
                if (index == 0 || text[index - 1] == ' ')
                    inNumber = true;

                // A split is recorded at the first non-digit, non-space character of a token whose
                // earlier characters were all digits; a space ends the token without a split.
                inNumber &= char.IsDigit(text[index]);

                // Digits end here inside the token
                if (wasInNumber && !inNumber && text[index] != ' ')
                {
                    if (splitPositions == null)
                        splitPositions = new List<int>();

                    splitPositions.Add(index);
                }
            }

            if (splitPositions == null)
                return text;

            // Split the token there, marking the remainder with a leading _
            char[] result = new char[text.Length + splitPositions.Count * 2];
            // The result holds exactly text.Length + 2 * splits characters, two extra per split,
            // so position ends at the array's end; for "12ab 3c" that is 7 + 4 = 11.
            int position = 0;
            for (int sourceIndex = 0; sourceIndex < text.Length; sourceIndex++)
            {
                // Contains scans the whole list of split positions for each source character.
                if (splitPositions.Contains(sourceIndex))
                {
                    result[position] = ' ';
                    result[position + 1] = '_';
                    position += 2;
                }

                result[position] = text[sourceIndex];
                position++;
            }

            return new string(result);
        }

        /// <summary>
        /// Allocates one flag per UTF-16 code unit (65536) so SeparateNumbers can test any char by
        /// direct index.
        /// </summary>
        private static void BuildSeparatorTable()
        {
            numberSeparatorTable = new bool[ushort.MaxValue + 1];
            for (int index = 0; index < NumberSeparatorChars.Length; index++)
            {
                numberSeparatorTable[NumberSeparatorChars[index]] = true;
            }
        }

        /// <summary>
        /// Maps each UTF-16 code unit of text through foldTable and keeps the length; surrogate
        /// halves are mapped one at a time, not as pairs. Null returns null.
        /// </summary>
        public static string FoldCharacters(string text)
        {
            if (text == null)
                return null;

            if (foldTable == null)
                BuildFoldTable();

            char[] chars = text.ToCharArray();
            for (int index = 0; index < chars.Length; index++)
            {
                chars[index] = foldTable[chars[index]];
            }

            return new string(chars);
        }

        /// <summary>
        /// Fills foldTable in layers, each overwriting the last: identity, then lowercase under the
        /// current culture, then the explicit pairs in CharacterFoldPairs, then the same pairs
        /// keyed by the uppercase form of each source character. ToLowerChar uses the culture
        /// current at build time, so the table keeps that culture's mapping for as long as the
        /// process runs.
        /// </summary>
        private static void BuildFoldTable()
        {
            foldTable = new char[ushort.MaxValue + 1];
            for (int index = 0; index < foldTable.Length; index++)
            {
                foldTable[index] = (char)index;
            }

            for (int index = 0; index < foldTable.Length; index++)
            {
                foldTable[index] = ToLowerChar((char)index);
            }

            // CharacterFoldPairs is read as source, target, source, target, so its length must be
            // even; with pair (x, y), x maps to y.
            for (int index = 0; index < CharacterFoldPairs.Length; index += 2)
            {
                foldTable[CharacterFoldPairs[index]] = CharacterFoldPairs[index + 1];
            }

            // Also maps ToUpper(x) to y, so an uppercase variant folds to the same target even
            // where lowercasing alone would give something else.
            for (int index = 0; index < CharacterFoldPairs.Length; index += 2)
            {
                foldTable[ToUpperChar(CharacterFoldPairs[index])] = CharacterFoldPairs[index + 1];
            }
        }

        /// <summary>
        /// Returns text up to, but not including, the first invalid position found by
        /// IndexOfInvalidChar, or the whole text if there is none. Example: "ab" followed by a lone
        /// high surrogate returns "ab".
        /// </summary>
        public static string TruncateAtInvalidChar(string text)
        {
            int invalidIndex = IndexOfInvalidChar(text);

            if (invalidIndex != -1)
            {
                return text.Substring(0, invalidIndex);
            }

            return text;
        }

        /// <summary>
        /// Scans UTF-16 for the first ill-formed or noncharacter position: lone surrogates, U+FDD0
        /// to U+FDEF, and code points ending in FFFE or FFFF in any plane. Units below 0xD800 pass
        /// without further checks; -1 means none was found.
        /// </summary>
        private static int IndexOfInvalidChar(string text)
        {
            int codePoint;
            int index = 0;
            for (; index < text.Length; index++)
            {
                codePoint = text[index];
                if (codePoint >= 0xD800)
                {
                    if (codePoint >= 0xD800 && codePoint <= 0xDBFF)
                    {
                        // A high surrogate takes the next unit as its pair; if the text ends or
                        // the next unit is not a low surrogate, the high surrogate's own index is
                        // returned.
                        index++;
                        if (index == text.Length)
                        {
                            return index - 1;
                        }

                        int low = text[index];
                        if (low < 0xDC00 || low > 0xDFFF)
                        {
                            return index - 1;
                        }

                        // Combines the pair into a scalar. Example: D83D, DE00 gives (0x3D *
                        // 0x400) + 0x200 + 0x10000 = 0x1F600.
                        codePoint = ((codePoint - 0xD800) * 0x400) + (low - 0xDC00) + 0x10000;
                        if (codePoint > 0x10FFFF)
                        {
                            return index;
                        }

                        // Noncharacter test for the supplementary planes: D83F, DFFF gives
                        // 0x1FFFF, whose low bits match 0xFFFE, so the index of the low surrogate
                        // is returned.
                        if ((codePoint & 0xFFFE) == 0xFFFE)
                        {
                            return index;
                        }

                    }
                    else if (codePoint >= 0xDC00 && codePoint <= 0xDFFF)
                    {
                        // A low surrogate with no high surrogate before it is invalid on its own.
                        return index;
                    }
                    else if (codePoint >= 0xFDD0 && codePoint <= 0xFDEF)
                    {
                        return index;
                    }
                    else if ((codePoint & 0xFFFE) == 0xFFFE)
                    {
                        return index;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Case-maps one char through a one-character string using the current culture; .NET string
        /// case mapping keeps the length, so index 0 exists.
        /// </summary>
        private static char ToLowerChar(char c) { return new string(new char[] { c }).ToLower()[0]; }
        private static char ToUpperChar(char c) { return new string(new char[] { c }).ToUpper()[0]; }

        /// <summary>
        /// Computes edit distance with the full dynamic-programming table, where cell [i, j] is the
        /// fewest single-character insertions, deletions or substitutions that turn the first i
        /// characters of source into the first j of target. Example: "kitten" to "sitting" is 3.
        /// The table takes (m + 1) * (n + 1) ints, and null arguments throw.
        /// </summary>
        public static int LevenshteinDistance(string source, string target)
        {
            int sourceLength = source.Length;
            int targetLength = target.Length;

            int[,] matrix = new int[sourceLength + 1, targetLength + 1];

            if (sourceLength == 0)
                return targetLength;

            if (targetLength == 0)
                return sourceLength;

            // Insertation/Deletions
            // Fill the first column
            int row = 0;
            while (row <= sourceLength)
                matrix[row, 0] = row++;

            // Fill the first row
            int column = 0;
            while (column <= targetLength)
                matrix[0, column] = column++;

            // Fill all others cells. [x, y] = min {[x-1, y]+1, [x, y-1]+1, [x-1, y-1]+cost}. Where cost = {0, if matches, 1, if differs}
            for (int i = 1; i <= sourceLength; i++)
            {
                for (int j = 1; j <= targetLength; j++)
                {
                    int cost = (target[j - 1] == source[i - 1]) ? 0 : 1;

                    // Takes the cheapest of a deletion from source, an insertion into target, or a
                    // substitution, which is free when the characters match.
                    matrix[i, j] = Math.Min(Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1), matrix[i - 1, j - 1] + cost);
                }
            }

            // Cost calculated
            return matrix[sourceLength, targetLength];
        }

        /// <summary>
        /// Removes an ordering prefix from a display name. A name of at least four characters that
        /// starts with "(" loses that "(" and its first ")" as long as the ")" is not the last
        /// character: "(1)abc" becomes "1abc", while "(abc)" is returned unchanged. Other names go
        /// to RemoveOrderPrefix with the number dropped, so ".12 Notes" becomes "Notes".
        /// </summary>
        public static string StripOrderPrefix(string name)
        {
            if (name == null)
                return null;

            if (name.Length >= 4 && name[0] == '(')
            {
                string rest = name.Substring(1);
                int closing = rest.IndexOf(')');
                if (closing > -1 && closing < rest.Length - 1)
                {
                    rest = rest.Substring(0, closing) + rest.Substring(closing + 1);
                    return rest;
                }
                else
                    return name;
            }

            return RemoveOrderPrefix(name, true);
        }

        /// <summary>
        /// True for names of at least four characters that start with "." followed by a digit, such
        /// as ".1 a"; what follows is not checked. Null throws.
        /// </summary>
        public static bool HasOrderPrefix(string name)
        {
            if (name.Length < 4)
                return false;

            if (name[0] != '.')
                return false;

            if (!char.IsDigit(name[1]))
                return false;

            return true;
        }

        /// <summary>
        /// Handles names shaped as ".", a digit, more digits or dots, a space, then the rest. With
        /// dropNumber the whole prefix and the space go, so ".3.1 Intro" becomes "Intro"; without
        /// it only the leading dot goes, giving "3.1 Intro". Anything else, including ".12x", is
        /// returned unchanged.
        /// </summary>
        private static string RemoveOrderPrefix(string name, bool dropNumber = false)
        {
            if (name.Length < 4)
                return name;

            if (name[0] != '.')
                return name;

            if (!char.IsDigit(name[1]))
                return name;

            int position = 2;
            // The scan stops one character short of the end, so at least one character must follow
            // the prefix.
            for (position = 2; position < name.Length - 1; position++)
            {
                char c = name[position];
                if (!Char.IsDigit(c) && c != '.')
                    break;
            }

            // Reaching this point means only digits and dots come before the last character, as in
            // ".123", so there is no name part to keep.
            if (position >= name.Length - 1)
                return name;

            if (name[position] == ' ')
            {
                if (dropNumber)
                    return name.Substring(position + 1).Trim();
                else
                    return name.Substring(1);
            }

            return name;
        }

        /// <summary>
        /// Orders two names for display: names with an order prefix come first, then the leading
        /// dots are removed and both names are cut into tokens that CompareTokens ranks pairwise,
        /// numbers by value. Example: ".2 A" and ".10 B" become "2 A" and "10 B" and compare 2
        /// against 10, giving -1. A null on either side counts as equal.
        /// </summary>
        public static int NaturalCompare(string left, string right)
        {
            if (left == null || right == null)
                return 0;

            int result = 0;

            if (HasOrderPrefix(left) && !HasOrderPrefix(right))
                return -1;

            if (!HasOrderPrefix(left) && HasOrderPrefix(right))
                return 1;

            // The digits stay (dropNumber false) so that the prefix numbers decide the order among
            // prefixed names.
            left = RemoveOrderPrefix(left, false);
            right = RemoveOrderPrefix(right, false);

            string leftSeparated = SeparateNumbers(left);
            string rightText = SeparateNumbers(right);

            string leftText = SplitNumberPrefixes(leftSeparated);
            rightText = SplitNumberPrefixes(rightText);

            string[] leftTokens = leftText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] rightTokens = rightText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Only as many tokens as the shorter list holds are compared.
            for (int index = 0; index < leftTokens.Length && index < rightTokens.Length; index++)
            {
                result = CompareTokens(leftTokens[index], rightTokens[index]);
                if (result != 0)
                    return result;
            }

            // When every shared token ties, as with "007 a" against "7 a", the prefix-stripped
            // strings are compared with culture-sensitive ordering; this also settles names where
            // one token list is a prefix of the other.
            return left.CompareTo(right);
        }

        /// <summary>
        /// Returns true if any argument equals Guid.Empty; with no arguments it returns false.
        /// </summary>
        public static bool AnyEmpty(params Guid[] ids)
        {
            foreach (Guid id in ids)
            {
                if (id == default(Guid))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the files of sourceDirName into destDirName, creating the destination if needed,
        /// and recurses into each subdirectory when copySubDirs is set. With overwrite false,
        /// FileInfo.CopyTo throws IOException when a target file already exists.
        /// </summary>
        public static void CopyDirectory(string sourceDirName, string destDirName, bool copySubDirs, bool overwrite)
        {
            // Get the subdirectories for the specified directory.
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                // Fails before touching the destination when the source directory is missing; the
                // message is a fixed text followed by the path.
                throw new System.IO.DirectoryNotFoundException(
                    Unscramble("ÏÌßÃÛÚæ©½©\u0087\u008A\u0084\u0098\u008C\u007F-ptGZ\u0010YQ1l6\"\u0008\u001B\u001BV\u0012ö«ñöÕËÊ\u0095Ò¬¾ñººÆ\u008B\u009B\u008Emn+8", "ú\u0082ä:'") + sourceDirName);
            }

            // The subdirectory list is taken before the destination is created, so a destination
            // created inside the source at this level is not in the list copied below.
            System.IO.DirectoryInfo[] dirs = dir.GetDirectories();
            
            // If the destination directory doesn't exist, create it.
            if (!System.IO.Directory.Exists(destDirName))
            {
                System.IO.Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            System.IO.FileInfo[] files = dir.GetFiles();
            foreach (System.IO.FileInfo file in files)
            {
                string temppath = System.IO.Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, overwrite);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (System.IO.DirectoryInfo subdir in dirs)
                {
                    string temppath = System.IO.Path.Combine(destDirName, subdir.Name);
                    // Each level passes copySubDirs and overwrite down unchanged.
                    CopyDirectory(subdir.FullName, temppath, copySubDirs, overwrite);
                }
            }
        }

        /// <summary>
        /// Adds up FileInfo.Length in bytes for every file under path that matches a fixed search
        /// pattern, looking only in the top folder unless recursive is set.
        /// </summary>
        public static long GetDirectorySize(string path, bool recursive)
        {
            var files = System.IO.Directory.GetFiles(
            path, Unscramble("àÿò", ""),
                recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);

            long size = 0;
            foreach (string file in files)
            {
                System.IO.FileInfo info = new System.IO.FileInfo(file);
                size += info.Length;
            }

            return size;
        }

        /// <summary>
        /// Derives a short display name from a link. Links with the first prefix yield the
        /// URL-decoded backslash-delimited segment that ends at a fixed marker, or the segment
        /// after the last backslash; links with the second, seven-character prefix yield what
        /// follows it. For other links the text past a fixed separator and before a fixed character
        /// is split on dots: one or two labels give the first label, three or more give the second,
        /// so "mail.host.org" gives "host".
        /// </summary>
        public static string GetLinkName(string link)
        {
            if (link.StartsWith(Unscramble("", "Ãp\u0011,\u0005Ëé·»'ï\u0005\u00A0ÁÚ")))
            {
                int end = link.ToLower().IndexOf(Unscramble("î¨\u00A0°", "TÐÔÆ\u00A0nçX\u0095·óR"));
                if (end != -1)
                {
                    // When no backslash comes before the marker, LastIndexOf returns -1 and the
                    // segment starts at index 0.
                    int start = link.LastIndexOf('\\', end);
                    return System.Net.WebUtility.UrlDecode(link.Substring(start + 1, end - start - 1));
                }

                int lastSlash = link.LastIndexOf('\\');
                return System.Net.WebUtility.UrlDecode(link.Substring(lastSlash + 1));
            }
            else if (link.StartsWith(Unscramble("ÀÕÒ®½¿í", "¼\u008D*9¤")))
            {
                // Substring(7) drops exactly the prefix, whose literal has seven characters, a
                // length Unscramble preserves.
                return link.Substring(7);
            }

            int position = link.IndexOf(Unscramble("", ""));
            if (position >= 0)
                link = link.Substring(position + 3);

            position = link.IndexOf(Unscramble("·", ""));
            // position > 0 leaves the text whole when the character is missing or comes first.
            if (position > 0)
                link = link.Substring(0, position);

            char[] separators = new char[] { '.' };
            string[] parts = link.Split(separators);

            if (parts == null || parts.Length == 0)
                return link;

            if (parts.Length <= 2)
                return parts[0];

            return parts[1];
        }

        /// <summary>
        /// Makes name usable as a file name. Characters from the chosen unsafe set and control
        /// characters below space become '_'; a name whose uppercase form equals a reserved name
        /// gets a fixed one-character suffix; one fixed trailing character is removed; and with
        /// truncate the result is cut to 255 UTF-16 units.
        /// </summary>
        public static string ToSafeFileName(string name, bool strict = false, bool truncate = true)
        {
            string unsafeChars = strict ? StrictUnsafeFileNameChars : UnsafeFileNameChars;

            var builder = new System.Text.StringBuilder(name);
            for (int index = 0; index < builder.Length; index++)
            {
                char c = builder[index];
                if (unsafeChars.IndexOf(c) != -1 || c < ' ')
                    builder[index] = '_';
            }

            string result = builder.ToString();

            foreach (string reservedName in ReservedFileNames)
                if (result.ToUpper().Equals(reservedName))
                    return result + Unscramble("ø", "\u0080\u0085´ì?ÑÒL");

            // Only one trailing character is removed, so a run of two leaves one behind.
            if (result.EndsWith(Unscramble("Á", "")))
                result = result.Substring(0, result.Length - 1);

            if (truncate && result.Length > 255)
                result = result.Substring(0, 255);

            return result;
        }

        /// <summary>
        /// Counts the positions where two equal-length strings differ, so "abc" and "abd" give 1.
        /// The value -1 stands for null input or different lengths, and callers must check for it
        /// before using the result as a distance.
        /// </summary>
        public static int HammingDistance(string first, string second)
        {
            if (first == null || second == null || first.Length != second.Length)
                return -1;

            int differences = 0;

            for (int index = 0; index < first.Length; index++)
            {
                if (first[index] != second[index])
                    differences++;
            }

            return differences;
        }

        /// <summary>
        /// Keeps the last two dot-separated labels of host and joins them with a fixed format
        /// string, so "a.b.c" passes "b" and "c" to the format; a host without a dot is returned
        /// unchanged.
        /// </summary>
        public static string GetBaseDomain(string host)
        {
            string[] parts = host.Split('.');
            if (parts.Length >= 2)
                return string.Format(Unscramble("", "=\u0002}ÜÅ"), parts[parts.Length - 2], parts[parts.Length - 1]);

            return host;
        }

        /// <summary>
        /// Extracts the host of an absolute URL after lowercasing it. Null, or text that starts
        /// with one of three fixed prefixes compared case-insensitively, gives "" without logging.
        /// </summary>
        public static string GetHost(string url)
        {
            if (url == null || url.StartsWith(Unscramble("", ""), StringComparison.OrdinalIgnoreCase) || url.StartsWith(Unscramble("WJ2!;4\tS", "³Z,ý¦S"), StringComparison.OrdinalIgnoreCase) || url.StartsWith(Unscramble("", "\u0004xòdQ\u00ADÎq¾\u009A"), StringComparison.OrdinalIgnoreCase))
                return "";

            string host = "";
            Uri uri;
            // TryCreate leaves uri null when the text is not an absolute URI, so host stays "".
            Uri.TryCreate(url.ToLower(), UriKind.Absolute, out uri);
            if (uri != null)
                host = uri.Host;

            // An empty host, from a failed parse or from a URI that has none, is logged with the
            // URL and code 903 before "" is returned.
            if (host == "")
                Logger.Error(WelreLio.Sys.Logging.LogMessage.Create(Unscramble("\n?\"2\u0001\u0002T\u000E¡ìêâøÖÆÛ×¥çªº±\u0082\u0083\u009FØfh|5iQF\u0011\u001ADv0v", "\u008EvhÛ/V\u00142¢"), new object[] { url }), 903);

            return host;
        }

        /// <summary>
        /// Matches text against EmailPattern, which is built once when the type is initialized;
        /// Regex.IsMatch throws ArgumentNullException on null.
        /// </summary>
        public static bool IsEmail(string text)
        {
            return EmailPattern.IsMatch(text);
        }

        /// <summary>
        /// Percent-encodes text one Unicode scalar at a time. BMP scalars listed in SafeUrlChars
        /// pass through, and every other scalar, including any outside the BMP, is encoded as UTF-8
        /// by WebUtility.UrlEncode, which writes a space as "+". EnumerateRunes yields U+FFFD for
        /// ill-formed surrogates, so those come out encoded as that character.
        /// </summary>
        public static string UrlEncodeUnsafe(string text)
        {
            var builder = new System.Text.StringBuilder();

            foreach (Rune c in text.EnumerateRunes())
            {
                if (c.IsBmp && SafeUrlChars.IndexOf((char)c.Value) != -1)
                {
                    builder.Append((char)c.Value);
                }
                else
                {
                    builder.Append(System.Net.WebUtility.UrlEncode(c.ToString()));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Tests whether text looks like a link after lowercasing it. A fixed seven-character
        /// prefix requires an e-mail address after it, any LinkPrefixes entry is accepted, and with
        /// checkValidity two fixed prefixes defer to Uri.IsWellFormedUriString. Otherwise a fixed
        /// scheme separator must be present, the scheme before it may hold only a-z, 0-9 and '-',
        /// and the rest must contain no whitespace, or with checkValidity only SafeUrlChars and
        /// ReservedUrlChars.
        /// </summary>
        public static bool IsLink(string text, bool checkValidity = false)
        {
            if (text == null)
                return false;

            text = text.ToLower();
            // The e-mail branch returns in both outcomes, so such text never reaches the prefix
            // list.
            if (text.StartsWith(Unscramble("\u0014áîâáó\u0099", "qâ\u0004!\u001Bkª")))
            {
                if (IsEmail(text.Substring(7)))
                    return true;

                return false;
            }

            foreach (string prefix in LinkPrefixes)
                if (text.StartsWith(prefix))
                    return true;

            if (checkValidity)
            {
                if (text.StartsWith(Unscramble("\u0005\0\u000Fò³¿¸", "k\u0013U\u0099PöJ/©\u008AºBX")) ||
                    text.StartsWith(Unscramble("XCJ5?iuN", "")))
                {
                    // These prefixes return here whatever the result, skipping the scheme checks
                    // below.
                    return Uri.IsWellFormedUriString(text, UriKind.Absolute);
                }
            }

            // A scheme followed by junk characters is not a link.
            // Make sure the text is a scheme separator followed by acceptable characters

            int protocolidx = text.IndexOf(Unscramble("ë÷ð", ""));
            if (protocolidx == -1)
                return false;

            // An empty scheme, with the separator at index 0, passes this loop.
            foreach (char schemechar in text.Substring(0, protocolidx).ToCharArray())
            {
                if (!((schemechar >= 'a' && schemechar <= 'z') || (schemechar >= '0' && schemechar <= '9') || schemechar == '-'))
                    return false;
            }

            // checkvalidity
            if (checkValidity)
            {
                // The separator literal has three characters, so protocolidx + 3 starts right
                // after it.
                foreach (char c in text.Substring(protocolidx + 3).ToCharArray())
                {
                    if (SafeUrlChars.IndexOf(c) == -1 && ReservedUrlChars.IndexOf(c) == -1)
                        return false;
                }
            }
            else
            {
                foreach (char c in text.Substring(protocolidx + 3).ToCharArray())
                {
                    if (char.IsWhiteSpace(c))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the lowercased url starts with either of two fixed prefixes; null throws.
        /// </summary>
        public static bool IsWebUrl(string url)
        {
            string lower = url.ToLower();
            return lower.StartsWith(Unscramble("\u00A0»¢\u00ADÞÄÝ", "hx\u0086a\u00A0}")) || lower.StartsWith(Unscramble("", "$0_¦æ¾Î"));
        }

        /// <summary>
        /// Resolves relativeUrl against baseUrl in one of three ways, chosen by its leading text. A
        /// fixed two-character lead keeps only the base scheme; a fixed one-character lead keeps
        /// scheme, host and any non-default port but drops the base path; otherwise the two are
        /// joined, with a fixed separator added to baseUrl when it does not already end with one.
        /// The first two branches parse baseUrl with new Uri, which throws UriFormatException when
        /// it is not absolute.
        /// </summary>
        public static string CombineUrl(string baseUrl, string relativeUrl)
        {
            if (relativeUrl.StartsWith(Unscramble("IB", "d\u008B!U2ûßü")))
            {
                relativeUrl = relativeUrl.Substring(2);
                var baseUri = new Uri(baseUrl);
                baseUrl = baseUri.Scheme + Unscramble("\u000B\u0017\u0010", "¿^\\¶;C\u0015Ì");
                return baseUrl + relativeUrl;
            }
            else if (relativeUrl.StartsWith(Unscramble("ª", "¨ Ä÷/\u0006\t")))
            {
                relativeUrl = relativeUrl.Substring(1);
                var uri = new Uri(baseUrl);

                string authority = uri.Host;
                // The port is written only when it differs from the scheme's default, so a
                // standard port does not appear in the result.
                if(!uri.IsDefaultPort)
                    authority += Unscramble("E", "") + uri.Port.ToString();

                baseUrl = uri.Scheme + Unscramble("éõÎ", "â\u000C\u000EÖi9") + authority + Unscramble("V", "");

                return baseUrl + relativeUrl;
            }
            if (!baseUrl.EndsWith(Unscramble("\u0080", "fþýLÚ%J\n-Çñ-")))
                baseUrl += Unscramble("ì", "'\u000B\u009DóÈ§û\u0004# ");

            return baseUrl + relativeUrl;
        }

        /// <summary>
        /// Removes every occurrence of a fixed one-character marker; null and empty input both give
        /// null rather than "".
        /// </summary>
        public static string RemoveMarkerChar(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            return text.Replace(Unscramble("Ó", ""), "");
        }

        /// <summary>
        /// Formats a UTC time with a fixed format string; a Local or Unspecified Kind throws, so
        /// callers must convert with ToUniversalTime or set the kind first.
        /// </summary>
        public static string FormatUtc(DateTime time)
        {
            if (time.Kind != DateTimeKind.Utc)
                throw new Exception(Unscramble("1\r\u001D\u0005\u0014÷ÿ÷ý\u0080ãÏÁÙ\u0097£¼½ÿ\u0090\u008C\u0098\u008Efy1kwIXX_b+5w7\u000BL&.Â", ":}\u007F*Áó?e"));

            return time.ToString(Unscramble("", ""));
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of text with MD5 and returns the 16-byte digest as Base64, which
        /// is 24 characters with padding; null text throws from GetBytes.
        /// </summary>
        public static string HashString(string text)
        {
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);

            return Convert.ToBase64String(md5.ComputeHash(bytes));
        }

        /// <summary>
        /// Parses hexadecimal digits without a "0x" prefix, allowing surrounding whitespace, and
        /// returns -1 on failure. Eight digits with the top bit set give a negative int, so
        /// "FFFFFFFF" also returns -1.
        /// </summary>
        public static int ParseHex(string hex) { int value = -1; if (!int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) return -1; return value; }

        // Characters

        // Checks if the passed in character (string) is one of the special ones that switches rendering to
        // emoji
        public static bool IsEmojiPresentationSelector(char c)
        {
            // A lone surrogate char makes ConvertToUtf32 throw ArgumentException, which is caught,
            // so surrogate halves give false.
            try
            {
                if (char.ConvertToUtf32(c.ToString()??"", 0) == 0xFE0F)
                    return true;
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        // Checks if the passed in character (string) is one of the special ones that switches rendering to
        // text
        public static bool IsTextPresentationSelector(char c)
        {
            // Same pattern as the emoji check; the compared code point is U+FE0E, and surrogate
            // halves give false.
            try
            {
                if (char.ConvertToUtf32(c.ToString()??"", 0) == 0xFE0E)
                    return true;
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        /// <summary>
        /// Covers U+FE00 to U+FE0F, the sixteen selectors in the BMP; the supplementary selectors
        /// need a surrogate pair and cannot arrive as a single char.
        /// </summary>
        public static bool IsVariationSelector(char c)
        {
            // Checks if the passed in character (string) is a variation selector
            try
            {
                int codePoint = char.ConvertToUtf32(c.ToString()??"", 0);
                if (codePoint >= 0xFE00 && codePoint <= 0xFE0F)
                    return true;
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        // Returns the code point(s) of a single character, or -1 if the string is not one character
        public static long GetCodePoint(string text)
        {
            // Surrounding whitespace is ignored; null throws.
            text = text.Trim();

            // A single unit returns its own value, or -1 for a lone surrogate, which
            // ConvertToUtf32 rejects.
            if (text.Length == 1)
            {
                try
                {
                    return char.ConvertToUtf32(text, 0);
                }
                catch (ArgumentException)
                {
                    return -1;
                }
            }
            else if (text.Length == 2)
            {
                // Two surrogates are read as one pair; a low-then-high order or two high
                // surrogates make ConvertToUtf32 throw, which gives -1.
                if (char.IsSurrogate(text[0]) && char.IsSurrogate(text[1]))
                {
                    try
                    {
                        return char.ConvertToUtf32(text, 0);
                    }
                    catch (ArgumentException)
                    {
                        return -1;
                    }
                }

                string first = text.Substring(0, 1);

                // A character followed by a variation selector reports the character alone, so "A"
                // plus U+FE0F gives 65; any other two-unit text ends at -1.
                if (IsVariationSelector(text[1]))
                    return GetCodePoint(first);
                else if (GetCodePoint(first) >= 0)
                    return -1;
            }
            else if (text.Length == 4 && char.IsSurrogate(text[0]) && char.IsSurrogate(text[1]) && char.IsSurrogate(text[2]) && char.IsSurrogate(text[3]))
            {
                // Two surrogate pairs are packed into one long with the first scalar in the high
                // 32 bits: 0x1F600 then 0x1F601 give (0x1F600 << 32) + 0x1F601.
                long high = GetCodePoint(text.Substring(0, 2));
                long low = GetCodePoint(text.Substring(2, 2));

                if (high >= 0 && low >= 0)
                    return (high << 32) + low;
            }

            return -1;
        }

        /// <summary>
        /// Reports whether ConvertDateFormat's output can format the current UTC time without
        /// FormatException; other exceptions, such as one from a null format, are not caught.
        /// </summary>
        public static bool IsValidDateFormat(string format)
        {
            try
            {
                DateTime.UtcNow.ToString(ConvertDateFormat(format));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies two fixed literal replacements in order, so the second also sees any text the
        /// first produced.
        /// </summary>
        public static string ConvertDateFormat(string format)
        {
            format = format.Replace(Unscramble("\u0093", "^Æä²\u0092ì\u008D¨a"), Unscramble("¬Ø", "¬r«&J*\u001A\u00A0"));
            format = format.Replace(Unscramble("b", ""), Unscramble("\u001Dr", "âV¸Oý4¹\u0097\\¯ó"));

            return format;
        }

        /// <summary>
        /// Logger used by GetHost; the static initializers run in textual order when the type is
        /// initialized, before any of them is read.
        /// </summary>
        private static readonly WelreLio.Sys.Logging.ILogger Logger = WelreLio.Sys.Logging.LoggerFactory.GetLogger(Unscramble("fQ%\u0005<45\rD\"\u0001\u000C¨ØàòÎÚ", "á6v£\u0095gí"));

        /// <summary>
        /// Midnight 1970-01-01 with Kind Utc, so it can be passed straight to FormatUtc.
        /// </summary>
        public static readonly DateTime UnixEpoch = DateTimeOffset.FromUnixTimeSeconds(0L).UtcDateTime;

        /// <summary>
        /// Compared by PickLanguage to mean the current culture.
        /// </summary>
        public static readonly string AutoLanguage = Unscramble("", "");

        /// <summary>
        /// Compared against the uppercased sanitized name in ToSafeFileName; a match gets the
        /// suffix.
        /// </summary>
        private static readonly string[] ReservedFileNames = new string[]
        {
            Unscramble("\u009B\u0090¨", "\u0096Óâ\u008B1!"),
            Unscramble("\u0089²©", ">\u0012\u009Fé\r"),
            Unscramble("ROy", ""),
            Unscramble("o}c", ""),
            Unscramble("®»¶2", "MÉ\u0093CÈ\u001D"),
            Unscramble("ü\u0089\u0080æ", "q\u0015ôD"),
            Unscramble("Ùîå\u009C", ""),
            Unscramble("Þëæ\u0086", "\u0097Ê\u0012)ÊËa¸xË\u00A0"),
            Unscramble("", ""),
            Unscramble("\u009Dª¡Å", "0\u0085ÛM$Øav"),
            Unscramble("§¤¿Î", ""),
            Unscramble("ìùðü", "ý\u00A0×9â\u0019Bp\u0017"),
            Unscramble("", "³c\u0087-®©\u009Cæ¡ëÎø\u009E"),
            Unscramble("4/Ò¼", ""),
            Unscramble("OZE*", "Y+ºÃµ÷í0Z"),
            Unscramble("\u00114?A", "-o\u0092.ÈfÃ"),
            Unscramble("ÎÙÄ£", "ãÒ±\u001A·¼<\u007Fé"),
            Unscramble("ö\u0091\u009Cú", "¿6tPÐ\u0019f"),
            Unscramble("±UX%", "\u00A0¯\u001B\u0092ûg"),
            Unscramble("\u00AD¸»Á", ""),
            Unscramble("ÆÁÌ§", "[-Á@x\u0091\u0096,J"),
            Unscramble("ó\u0096\u0099í", "6\u0093Ü\u0019b"),
            Unscramble("_oers\u001B", "arïXÁóEÕ\u0081")
        };

        /// <summary>
        /// Built once and shared by IsEmail and, through it, the e-mail branch of IsLink.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex EmailPattern = new System.Text.RegularExpressions.Regex(Unscramble("", "X\u0010\u001BÀ³/1Læ2SRi½^"));

        public static readonly char[] WordSeparators = new char[] { ' ', '\r', '\n', '`', '‘', '’', '“', '”', '.', '_', '/', '\\', '=', '+', '&', '#', '^', '*', '?', '(', ')', '~', '|', '[', ']', '{', '}', ';', ':', '<', '>', ',', '!', '@', '$', '%', '"', '\'' };

        /// <summary>
        /// Selects the lenient branch in CompareTokens.
        /// </summary>
        private static readonly bool StrictNumericOrder = false;

        /// <summary>
        /// Source characters for numberSeparatorTable, read once when BuildSeparatorTable runs.
        /// </summary>
        private static string NumberSeparatorChars = Unscramble("\u0098-:UH@\u0018\r\u001D\u0016\u00108l\u0014xFL.QT\u00AD¥Ì±ÚÕÓ\u008C\u009FøõíÔêî", "");

        private static readonly string SpecialCharacters = Unscramble("ýCÖ[§)Ʋ7Ƣ\u000B", "\"\u00A0\u008EÓR\u0093%ÄÓ");

        /// <summary>
        /// Concatenated segments that BuildFoldTable reads as source-target character pairs, so the
        /// joined length must be even.
        /// </summary>
        private static readonly string CharacterFoldPairs = string.Concat(new string[]
        {
            Unscramble("", ""),
            Unscramble("jÅYÁDÒ7¤&¶\u0015\u0088\u0018\u009A\u0005qñgâUÛ[ÈE½(®!", "ö!£ÞPVPj\u0011"),
            Unscramble("Ǹ`ċnē|ģHĻZŋ$Ń6œ\u0007Ż\u0015ū\u001AƓèƃþƻÌƫÒƣ¢Ǔ´ǻ\u0086ǋ\u0088Ǔ\u0095Ģd", ""),
            Unscramble("ưÉƌÇƘÕǬ£Ǡ±Ǭ\u008Fǘ\u009EǌhĲzĢsĚAĊWĂ%Ē;Ě\u000BĪ\u001DĲïǁáǝóǩÄ", "DüÛ|Ë\u0081"),
            Unscramble("ǉâǅôǱÆǥÅǩ·ƕ¡Ɓ\u0092Ƶ\u009CƩ\u008EŤ\u007FŰnń\\ňBŔ1Ġ'Ĵ\u0015Ė\u001BĆ\tǶýǦáǧßǗÎ", ""),
            Unscramble("ĵ*ĩ$Ƿ\nǒ\u0015ıýŁ÷ōÍŹÝŭµđ»č©Ĺ\u009Fĭ\u008DǻfɗgΰB·TΖWϩ$Θ4ί\u0010Ϡ\u001E", "")
        });

        /// <summary>
        /// A shared comparer instance that sorts with NaturalCompare, for use with List.Sort or
        /// OrderBy.
        /// </summary>
        public static readonly NaturalStringComparer NaturalComparer = new NaturalStringComparer();

        private static readonly string UnsafeFileNameChars = Unscramble("", "");

        /// <summary>
        /// ToSafeFileName chooses this set when strict is true and the set above otherwise; control
        /// characters are replaced under either set.
        /// </summary>
        private static readonly string StrictUnsafeFileNameChars = Unscramble("\u0003\\GKG¼õ²", "ªeRüö²F\u008DN\"\u001F\u00AD");

        /// <summary>
        /// Characters that UrlEncodeUnsafe copies unencoded and that IsLink accepts after the
        /// scheme separator when checkValidity is set.
        /// </summary>
        private static readonly string SafeUrlChars = string.Concat(Unscramble("", ""), Unscramble("´", ""));

        private static readonly string ReservedUrlChars = Unscramble("\u0015+*~", "");

        /// <summary>
        /// In IsLink, any lowercased text that starts with one of these prefixes counts as a link.
        /// </summary>
        private static readonly string[] LinkPrefixes = new string[]
        {
            Unscramble("\u000Fóååñùß\u0097ÕÉ¶\u00A0££ä", ""),
            Unscramble("", "e±\u0016«\u0098²²^µ"),
            Unscramble("úòÆÄÞÌÚü", "")
        };

        /// <summary>
        /// Adapts NaturalCompare to IComparer&lt;string&gt;, so a null on either side compares as
        /// equal.
        /// </summary>
        public class NaturalStringComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return StringExtensions.NaturalCompare(x, y);
            }
        }
    }
}
