/*
 * Static string, name, path and URL helpers that many parts of the program call directly. Most
 * literal strings and several static fields are built at runtime by passing stored text through
 * Unscramble, so the real search patterns, separators and formats only exist once the code runs.
 * Natural sorting goes NaturalCompare → RemoveNumericPrefix → BlankSeparatorsBetweenDigits →
 * SplitDigitRuns → CompareToken on each space-separated token, and NaturalStringComparer exposes
 * this as an IComparer. HasNoteContent decides whether a note is worth keeping by checking for
 * markers and then for visible text left after StripHtml. The two lookup tables separatorTable and
 * foldTable are built on the first call that needs them and then reused.
 */
namespace WelreLio.Sys
{
    /// <summary>
    /// Every static readonly field below that calls Unscramble is evaluated once, in declaration
    /// order, when the type is first used; if one of those initializers throws, the runtime reports
    /// a type initialization failure for every later use of the class.
    /// </summary>
    public static class StringUtils
    {

        /// <summary>
        /// Picks a culture name from availableCultures: an exact match wins at once, otherwise the
        /// last entry sharing the first two characters of the culture, otherwise fallbackCulture.
        /// For example, a requested "pt-BR" with "pt-PT" in the list and no "pt-BR" returns
        /// "pt-PT".
        /// </summary>
        public static string GetBestCulture(string requestedCulture, System.Collections.Generic.List<string> availableCultures, string fallbackCulture)
        {
            // A null request or one equal to AutoCulture is replaced by the current thread
            // culture's name; the invariant culture's name is empty, which the next test turns
            // into the fallback.
            string culture = ((requestedCulture == AutoCulture) || (requestedCulture == default(string))) ? System.Globalization.CultureInfo.CurrentCulture.Name: requestedCulture;
            if (culture== "")
            {
                culture = fallbackCulture;
            }

            string partialMatch = null;
            for (int i = 1; i < availableCultures.Count; i++)
            {
                if (availableCultures[i] == culture)
                {
                    return culture;
                }

                // Only the first two characters are compared, so both names must have at least two
                // characters here; later partial matches overwrite earlier ones, so the last one
                // in the list is kept.
                if (availableCultures[i].Substring(0, 2) == culture.Substring(0, 2))
                {
                    partialMatch = availableCultures[i];
                }
            }

            if (partialMatch == null)
            {
                return fallbackCulture;
            }

            return partialMatch;
        }

        /// <summary>
        /// Reverses a character-wise XOR: each character is combined with a mask that depends on
        /// its position and on a seed from the key, and because XOR undoes itself, applying the
        /// same key twice returns the input.
        /// </summary>
        static string Unscramble(string data, string key)
        {
            // Only the first four key characters matter; their code values are summed and the sum
            // is cut to a 16-bit char, so keys that share those four characters give the same
            // output.
            char seed = (char)((int)key[0] + (int)key[1] + (int)key[2] + (int)key[3]);
            char[] chars = data.ToCharArray();
            for (int i = 0; i <chars.Length;i++)
            {
                // The mask is (seed + i * 7) % 255, so it is always between 0 and 254 and repeats
                // every 255 positions for a fixed seed; for example a seed of 10 masks character 2
                // with 24.
                chars[i] = (char)((int)chars[i] ^ (((int)seed + i * 7) % 255));
            }

            return new string(chars);
        }

        /// <summary>
        /// Null, the empty string and strings made only of whitespace all count as blank.
        /// </summary>
        public static bool IsBlank(string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Returns the first run of characters before a space, line feed or carriage return, after
        /// trimming; blank input gives an empty string rather than null.
        /// </summary>
        public static string FirstWord(string text)
        {
            if (IsBlank(text))
            {
                return "";
            }

            text = text.Trim();
            text = text.Replace('\u2020', ' ');
            // If no separator is left after trimming, the whole text is already one word and the
            // split is skipped.
            if (text.IndexOfAny(new char[3] { ' ', '\n', '\r' }) < 0)
            {
                return text;
            }

            string[] words = text.Split(new char[3] { ' ', '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 1)
            {
                return "";
            }

            return words[0];
        }

        /// <summary>
        /// Null and zero both give null, one gives a fixed text, and every other value, including
        /// negatives, gives a prefix followed by the number formatted with a format string from
        /// Unscramble.
        /// </summary>
        public static string FormatCount(int? count)
        {
            if (count == null || count == 0)
            {
                return null;
            }

            if (count == 1)
            {
                return Unscramble("ß4;\")\u0010\u0017", "'ç\nã}-ð¯¢");
            }

            return Unscramble("à", "") + count.Value.ToString(Unscramble("1h", ""));
        }

        /// <summary>
        /// Returns true when a note holds something worth keeping: any embedded-object marker, the
        /// special marker, or visible text once markup is removed; null is false.
        /// </summary>
        public static bool HasNoteContent(string note)
        {
            if (note == default(string))
            {
                return false;
            }

            // Notes longer than 1000 characters are accepted without inspection, which also keeps
            // the costly StripHtml pass off large inputs.
            if (note.Length > 1000)
            {
                return true;
            }

            // The note is lowercased once here, so the marker searches below are effectively
            // case-insensitive as long as their patterns are lowercase.
            note = note.ToLower();
            // The && chain short-circuits, so StripHtml and HasVisibleText only run when neither
            // marker test found anything.
            if (!ContainsEmbeddedObject(note) && !ContainsSpecialMarker(note) && !HasVisibleText(StripHtml(note)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as the note contains any of six substrings produced by Unscramble;
        /// the order of the tests only affects speed, not the result. IndexOf(string) here uses the
        /// current culture's comparison rules.
        /// </summary>
        static bool ContainsEmbeddedObject(string note)
        {
            if (note.IndexOf(Unscramble("r<1\u0004", "")) != -1)
            {
                return true;
            }

            if (note.IndexOf(Unscramble("", "ê'½\u000C\u0001Dn")) != -1)
            {
                return true;
            }

            if (note.IndexOf(Unscramble("X\u000E\u001F\u001Båã", "")) != -1)
            {
                return true;
            }

            if (note.IndexOf(Unscramble("\u0010@Y3!?\"", "Y½s¡A¡")) != -1)
            {
                return true;
            }

            if (note.IndexOf(Unscramble("g\u000B\u0007\0\u0002\n", "")) != -1)
            {
                return true;
            }

            if (note.IndexOf(Unscramble("", "^Å\u0008¬\u000BCÖ")) != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Trims the text and then looks for any character other than space, line feed, carriage
        /// return, tab or code 160, the no-break space; null counts as no text.
        /// </summary>
        static bool HasVisibleText(string text)
        {
            if (text == default(string))
            {
                return false;
            }

            text = text.Trim();
            int length = text.Length;
            char[] chars = text.ToCharArray();
            for (int i = 0; i < length; i++)
            {
                char c = chars[i];
                // Trim already removed these characters from the ends, so this test only finds
                // visible text in the inside of the string.
                if (c != ' ' && c != '\n' && c != '\r' && c != '\t' && c != 160)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns markup into rough plain text by applying a fixed sequence of literal and
        /// regular-expression replacements to the running result; each step sees the output of the
        /// one before, so moving a step can change what later patterns match.
        /// </summary>
        static string StripHtml(string html)
        {
            // Any exception from any step, such as a pattern that fails to parse, abandons all the
            // work and the original input is returned unchanged.
            try
            {
                // Plain literal replacements run first so the regular expressions below see their
                // results rather than the original sequences.
                string text = html.Replace(Unscramble("&", "ÀoÛ\u001FþM×Òn"), Unscramble("\u0085", "QJ\u0015ô©q\u0080¡ï\u00ADZ"));
                text = text.Replace(Unscramble("\u001E", "¢z:¼4ÊUØ{û5±ø"), Unscramble("I", "0e?\u0094õÓ"));
                text = text.Replace(Unscramble("n", ""), string.Empty);
                // From here each Regex.Replace is a separate pass over the whole string; most use
                // IgnoreCase, so their patterns match regardless of letter case.
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", ""), Unscramble("º", ""));
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("w~ELSZ¡¨¯¶¡\u008C\u008B\u009B\u0093¨¢¯±ô¸´Ï¥)-0", ""), Unscramble("Ë\u0096clp%", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("RY\u00A0§®µ¼\u0083\u008A\u0091\u0090\u0083îíýñÊÆÙßÞ/'|~CM\u0018\u0017\u0017orz", ""), Unscramble("+1MIR^\u007F", "\u008BÑ\u0010©üA%"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", "0P\u007F\u0089ÇZÄ"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("\u0016\u001Ddkry@GNU@«ª¸²ìÅßÝË¶á\u008B\u0089à¸ÅÙÄ", " 6öè|!"), Unscramble("¸øñëÉ×Ú\u008B", "-\u0003ó`$³{Gn"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", "ã\u00A0Ñï+mÔkí@"), Unscramble("", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", ""), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("\u0098\u009FæíôûÂÉÐ×Â.-=1Q]I[[m\u0017\rd<AEH", "°32¢IÈw"), Unscramble("", "PH\u007F¾C\u0006'¬Fy,ç"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", "\u0018Ä\u000Bº¨j"), Unscramble("", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", "\u00ADÇöx{\u009B\u001DUÇô"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("ÆÍÔÛ#*18?\u0006\u0011\u001C\u001Bkc$3v>2M'¨¢±", "\t\u001AæÜ¸éd\u0015#"), Unscramble("Y", "$ìPî\u0089ø7"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("ov}DKRY\u00A0§®©´\u0083\u0083\u009BÚÍîíýñÜ", "QPjCEUR,\u0014"), Unscramble("å", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("÷þÅÌÓÚ\")07\"\r\u000C\u001A\u0010-!gvtNU", "HîB^Gèv\u009F,§³Bóý\u0014\u00A0à"), Unscramble("7", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("8?\u0006\r\u0014\u001BbipwbMLZPåáù¾Æú\u0095ï\u0090êù", "vÆª0g"), Unscramble("\\U", "t\u0019oTjYÊ"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("V]¤«²¹\u0080\u0087\u008E\u0095\u0080ëêøò«\u0094Å¯¥=W82!", "ÉH\u0094ÏÁü»#úËc$"), Unscramble("\u0082\u009B", "kR\u0087J1[áïI¦"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", ""), Unscramble("îç", "poªYÆr\u0084F\\½"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("\u008A\u0091\u0098\u009FæíôûÂÉÌ¬\u00A08P>%", "zeÓö8·ÙË#è\\"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("w~ELSZ¡¨¯¶½", "Ï\u0084U\u00ADÚ!\u008B%¨"), Unscramble("g", "ò\u008A\u0017²û6÷"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", "-\u0004ûy,1L:ç"), Unscramble("ÈÅÖ", "\u0011HÆÈÅ÷GOÕ?©}Ôb"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("úÁÈÏÖÝ%,3:\u0007D\\WL1$i", "\u0013\u001B\u007F-fÃÑ"), Unscramble("æ", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("ð÷þÅÌÓÚ\")01lVMBO.s", "b$=\rÒ\u0086Tú\ruc"), Unscramble("à", "}.ãO'«¹Æ("), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", ""), Unscramble("ä§·È", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("\u008C\u0093\u009AáèïöýÄËÔ\u009Fsi|z&", "2\u0017*9º\u0087Fµêóô"), Unscramble("\u0096", "âk</±¤Øä"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("Ð×Þ&-4;\u0002\t\u0010\u0011R1w", "\u009Eú|ÚÉûeÇÛÅ\u001DÖ1\u008Ek"), Unscramble("\u00AD", "¯º]ÉÄ\u0093ÔWøæ\u0085êz"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", "\u008Fû\u0013êÁ"), Unscramble("ë", "\u0019$»Üý\u0011¬È"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("Ú\")07>\u0005\u000C\u0013\u001Ag+ &$_", "k\u008Dâ\u001Fo"), Unscramble("´À\u0083", "îpÞ^Í\u0097ñG"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("gnu|CJQX_¦«æþÅ\u0092", "\u001D16Âù[Ë"), Unscramble("¥æ²", "Ì¼\u008Euç:\u000C"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", ""), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // A single literal replacement sits in the middle of the regex passes; it acts on
                // what the earlier passes produced and feeds the passes after it.
                text = text.Replace(Unscramble("ê", "SîVH³Òvì"), Unscramble("Î", ""));
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("'\u001B4\u000C\u000B\u001B\u0012hJg", ""), Unscramble("mj", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", ""), Unscramble("od", " }Óôv\u0017pC0"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("Ýõ-#20\u000B\u000F#\u001C", "ï\u009F¯¶"), Unscramble("la", "·|Ó]þÝ1\u000Eá£u\u000F"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", "¥üûs:Ê/"), Unscramble("ÃÜ", "eM\u0013\t2\u008F^¶ü"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("IeF^t\u00AD\u00A0º\u0094\u0089", "\u0081®¬\u0084¶"), Unscramble("êã", "l'9\u001BµÅÌq/\u0097="), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                text = System.Text.RegularExpressions.Regex.Replace(text, Unscramble("", ""), Unscramble("çø", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Two search strings that grow on each pass of the loop below, so repeated runs of
                // a piece are collapsed step by step.
                string repeatedFirst = Unscramble("\u0012+ ", "aç~W'lÓâ\u0088r");
                string repeatedSecond = Unscramble("ÚÓèáæ", "5µÍ\u001Bê,\u0095\u00AD");
                // text.Length is read again on every pass, so as replacements shorten the text the
                // loop also runs fewer times; each pass appends one more piece to both search
                // strings before the next pass.
                for (int i = 0; i < text.Length; i++)
                {
                    text = text.Replace(repeatedFirst, Unscramble("OD", "}>4Rô\u0007S\u000E"));
                    text = text.Replace(repeatedSecond, Unscramble("[Pin", "°\u00AD\u0092aé¥õåÆu\u0096>×py"));
                    repeatedFirst += Unscramble("S", "s·NäÐÑaWñk\u009DÈ");
                    repeatedSecond += Unscramble("\u0005", "ë(\u009DZÇ{\u009E%d");
                }

                return text;
            }
            catch
            {
                return html;
            }
        }

        /// <summary>
        /// True when the lowercased note contains one fixed substring produced by Unscramble.
        /// </summary>
        static bool ContainsSpecialMarker(string note)
        {
            return note.IndexOf(Unscramble("¹øòøÍÍ", "ÓÑ`\u007FzÂÏª¥âð")) >= 0;
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9, and the loop only
        /// returns false on a non-digit, so a string with no characters passes.
        /// </summary>
        public static bool IsAllDigits(string text)
        {
            string value = text;
            for (int i = 0; i<value.Length; i++)
            {
                if (!char.IsDigit(value[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Orders two tokens from NaturalCompare: two digit-only tokens compare by numeric value,
        /// two other tokens compare as strings, and the mixed cases depend on StrictNumericOrder.
        /// </summary>
        static int CompareToken(string left, string right)
        {
            bool leftIsNumber = IsAllDigits(left);
            bool rightIsNumber = IsAllDigits(right);
            // StrictNumericOrder is a constant false, so only the else branch runs; in the strict
            // branch every non-number token would sort after every number token.
            if (StrictNumericOrder)
            {
                if (!leftIsNumber && !rightIsNumber)
                {
                    return left.CompareTo(right);
                }

                if (!leftIsNumber)
                {
                    return 1;
                }

                if (!rightIsNumber)
                {
                    return -1;
                }
            }
            else
            {
                if (!leftIsNumber && !rightIsNumber)
                {
                    return left.CompareTo(right);
                }

                // If a non-number token does not start with a digit, the pair is compared as
                // strings, so "10" against "abc" uses string order, not number-first order. Tokens
                // come from a split that drops empty entries, so left[0] and right[0] exist.
                if ((!leftIsNumber && !char.IsDigit(left[0])) || (!rightIsNumber && !char.IsDigit(right[0])))
                {
                    return left.CompareTo(right);
                }

                // What remains is a digit-only token against a token that starts with a digit but
                // has other characters, such as "10" against "10b"; the mixed one sorts after.
                if (!leftIsNumber)
                {
                    return 1;
                }

                if (!rightIsNumber)
                {
                    return -1;
                }
            }

            // BigInteger is used so digit runs of any length compare by value without overflow;
            // "100000000000000000000" still ranks above "99".
            System.Numerics.BigInteger leftValue = default;
            System.Numerics.BigInteger.TryParse(left, out leftValue);
            System.Numerics.BigInteger rightValue = default;
            System.Numerics.BigInteger.TryParse(right, out rightValue);
            return leftValue.CompareTo(rightValue);
        }

        /// <summary>
        /// Replaces a separator character that follows a digit with a space, provided the next
        /// character is a digit or a space or the separator is the last character, so digit groups
        /// split into separate tokens. With a separator S, "1S000" becomes "1 000".
        /// </summary>
        public static string BlankSeparatorsBetweenDigits(string text)
        {
            if (text == null)
            {
                return null;
            }

            // The separator table is built once, on the first call, from DigitSeparators.
            if (separatorTable == null)
            {
                BuildSeparatorTable();
            }

            char[] chars = text.ToCharArray();
            int length = chars.Length;
            for (int i = 1; i < length; i++)
            {
                // Reading chars[i + 1] is safe because the i == length - 1 test short-circuits
                // first; the table lookup indexes by the char value, so the table must cover every
                // possible char.
                if (char.IsDigit(chars[i - 1]) && (i == length - 1 || char.IsDigit(chars[i + 1]) || chars[i + 1] == ' ') && separatorTable[chars[i]])
                {
                    chars[i] = ' ';
                    // Skips the character after a blanked separator, so in "1SS2" only the first
                    // separator is blanked.
                    i++;
                }
            }

            return new string(chars);
        }

        /// <summary>
        /// Inserts " _" where a token that begins with digits switches to a non-digit, so "12abc"
        /// becomes "12 _abc" and the number becomes its own token. Tokens that start with a letter,
        /// such as "a12", are left alone.
        /// </summary>
        static string SplitDigitRuns(string text)
        {
            if (text == null)
            {
                return null;
            }

            bool inNumber = false;
            System.Collections.Generic.List<int> breaks = null;
            for (int i = 0; i < text.Length; i++)
            {
                bool wasNumber = inNumber;
                // A token starts at position 0 or after a space; only there can a digit run begin
                // to count.
                if (i == 0 || text[i - 1] == ' ')
                {
                    inNumber = true;
                }

                // Once a non-digit appears, inNumber stays false until the next space, so only the
                // leading digits of each token are tracked.
                inNumber &= char.IsDigit(text[i]);
                // A break is only recorded on the change from digit to a non-space character; a
                // space already separates tokens and needs nothing added.
                if (wasNumber && !inNumber && text[i] != ' ')
                {
                    if (breaks == null)
                    {
                        breaks = new System.Collections.Generic.List<int>();
                    }

                    breaks.Add(i);
                }
            }

            if (breaks == null)
            {
                return text;
            }

            // Each break adds exactly two characters, so this array is filled completely; for
            // "12abc" with one break the array has 5 + 2 = 7 slots.
            char[] result = new char[text.Length + breaks.Count * 2];
            int position = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // List.Contains is a linear search, so the cost grows with the number of breaks
                // times the text length.
                if (breaks.Contains(i))
                {
                    result[position] = ' ';
                    result[position + 1] = '_';
                    position += 2;
                }

                result[position] = text[i];
                position++;
            }

            return new string(result);
        }

        /// <summary>
        /// Shortens text longer than maxLength by keeping maxLength / 2 - 1 characters from each
        /// end with a separator from Unscramble between them; maxLength must be at least 2 so that
        /// Remove gets a non-negative index.
        /// </summary>
        public static string TruncateMiddle(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }

            // For a 20-character text and maxLength 10, the first 4 and last 4 characters are
            // kept, so the result is 8 characters plus the separator.
            return text.Remove(maxLength / 2 - 1) + Unscramble("vqH", "") + text.Substring(text.Length - (maxLength / 2 - 1));
        }

        /// <summary>
        /// Maps every character through foldTable, which lowercases it and applies the extra
        /// FoldMappings pairs, so strings that differ only in case or in the mapped characters
        /// become equal.
        /// </summary>
        public static string FoldCharacters(string text)
        {
            if (text == null)
            {
                return null;
            }

            if (foldTable == null)
            {
                BuildFoldTable();
            }

            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // The table has one entry per char value, so any character, surrogate halves
                // included, is a valid index.
                chars[i] = foldTable[chars[i]];
            }

            return new string(chars);
        }

        /// <summary>
        /// Fills foldTable in layers: the lowercase form of each character, then each FoldMappings
        /// source mapped to its target, then the uppercase form of each source mapped to the same
        /// target, so both cases of a mapped letter fold alike.
        /// </summary>
        static void BuildFoldTable()
        {
            // char.MaxValue + 1 gives 65536 entries, one per UTF-16 code unit.
            foldTable = new char[char.MaxValue + 1];
            for (int i = 0; i < foldTable.Length; i++)
            {
                foldTable[i] = (char)i;
            }

            for (int i = 0; i < foldTable.Length; i++)
            {
                // Lowercasing goes through string.ToLower, so it follows the current culture at
                // the time the table is built and the table keeps that result for the rest of the
                // run.
                foldTable[i] = ToLowerChar((char)i);
            }

            // FoldMappings is read as source, target pairs, so its length must be even or the i +
            // 1 read goes past the end.
            for (int i = 0; i < FoldMappings.Length; i += 2)
            {
                foldTable[FoldMappings[i]] = FoldMappings[i + 1];
            }

            for (int i = 0; i < FoldMappings.Length; i += 2)
            {
                foldTable[ToUpperChar(FoldMappings[i])] = FoldMappings[i + 1];
            }
        }

        /// <summary>
        /// Cuts the string just before the first character IndexOfInvalidChar reports; text without
        /// one comes back unchanged.
        /// </summary>
        public static string TruncateAtInvalidChar(string text)
        {
            int index = IndexOfInvalidChar(text);
            if (index != -1)
            {
                return text.Substring(0, index);
            }

            return text;
        }

        /// <summary>
        /// Returns the position of the first broken or noncharacter code unit: a high surrogate
        /// with no valid low half, a lone low surrogate, U+FDD0 to U+FDEF, or any code point whose
        /// low 16 bits are FFFE or FFFF; -1 if there is none.
        /// </summary>
        static int IndexOfInvalidChar(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                int code = text[i];
                // Everything below U+D800 is valid, so most characters leave the loop body here.
                if (code < 0xD800)
                {
                    continue;
                }

                // A high surrogate; the loop index moves to the low half, so the returned
                // positions below point at either half depending on the case.
                if (code <= 0xDBFF)
                {
                    i++;
                    if (i == text.Length)
                    {
                        return i - 1;
                    }

                    int low = text[i];
                    if (low < 0xDC00 || low > 0xDFFF)
                    {
                        return i - 1;
                    }

                    // Rebuilds the code point from the pair: D83D DE00 gives 0x3D * 1024 + 0x200 +
                    // 0x10000 = 0x1F600.
                    code = (code - 0xD800) * 1024 + (low - 0xDC00) + 0x10000;
                    if (code > 0x10FFFF)
                    {
                        return i;
                    }

                    // Masking with 0xFFFE catches both FFFE and FFFF in every plane, for example
                    // U+1FFFE and U+10FFFF.
                    if ((code & 0xFFFE) == 0xFFFE)
                    {
                        return i;
                    }
                }
                else
                {
                    // A low surrogate with no high surrogate before it is invalid on its own.
                    if (code >= 0xDC00 && code <= 0xDFFF)
                    {
                        return i;
                    }

                    // The block U+FDD0 to U+FDEF is reserved as noncharacters by Unicode.
                    if (code >= 0xFDD0 && code <= 0xFDEF)
                    {
                        return i;
                    }

                    if ((code & 0xFFFE) == 0xFFFE)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Goes through a one-character string so the current culture's casing rules apply; only
        /// the first character of the result is kept.
        /// </summary>
        static char ToLowerChar(char c)
        {
            return new string(new char[] { c }).ToLower()[0];
        }

        static char ToUpperChar(char c)
        {
            return new string(new char[] { c }).ToUpper()[0];
        }

        /// <summary>
        /// Classic edit distance built from a full table, where each cell holds the fewest inserts,
        /// deletes and substitutions turning the first i source characters into the first j target
        /// characters; "kitten" to "sitting" gives 3. Memory grows with the product of the two
        /// lengths.
        /// </summary>
        public static int LevenshteinDistance(string source, string target)
        {
            int sourceLength = source.Length;
            int targetLength = target.Length;
            // The table is allocated before the empty checks, so an empty string still costs one
            // row or column.
            int[,] distances = new int[sourceLength + 1, targetLength + 1];
            if (sourceLength == 0)
            {
                return targetLength;
            }

            if (targetLength == 0)
            {
                return sourceLength;
            }

            for (int i = 0; i <= sourceLength; i++)
            {
                distances[i, 0] = i;
            }

            for (int j = 0; j <= targetLength; j++)
            {
                distances[0, j] = j;
            }

            for (int i = 1; i <= sourceLength; i++)
            {
                for (int j = 1; j <= targetLength; j++)
                {
                    int cost = target[j - 1] == source[i - 1] ? 0 : 1;
                    // Each cell takes the cheapest of deleting a source character, inserting a
                    // target character, or substituting, where a matching pair costs 0.
                    distances[i, j] = System.Math.Min(System.Math.Min(distances[i - 1, j] + 1, distances[i, j - 1] + 1), distances[i - 1, j - 1] + cost);
                }
            }

            return distances[sourceLength, targetLength];
        }

        /// <summary>
        /// Removes a leading sort marker from a display name: a leading "(" together with the first
        /// ")", or otherwise a dot-and-digits prefix through RemoveNumericPrefix with the prefix
        /// dropped.
        /// </summary>
        public static string StripSortPrefix(string name)
        {
            if (name == null)
            {
                return null;
            }

            // "(a)bc" becomes "abc"; names shorter than four characters skip this branch.
            if (name.Length >= 4 && name[0] == '(')
            {
                string rest = name.Substring(1);
                int close = rest.IndexOf(')');
                // If the first ")" is missing or is the last character, as in "(abc)", the name is
                // returned unchanged.
                if (close > -1 && close < rest.Length - 1)
                {
                    rest = rest.Substring(0, close) + rest.Substring(close + 1);
                    return rest;
                }

                return name;
            }

            return RemoveNumericPrefix(name, true);
        }

        /// <summary>
        /// True for names of at least four characters that start with "." followed by a digit, such
        /// as ".1 A"; this is the test NaturalCompare uses to put such names first.
        /// </summary>
        public static bool HasNumericPrefix(string name)
        {
            if (name.Length < 4)
            {
                return false;
            }

            if (name[0] != '.')
            {
                return false;
            }

            if (!char.IsDigit(name[1]))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles names shaped like ".12.3 Title": with dropPrefix the prefix and its space are
        /// removed and the rest trimmed, giving "Title"; without it only the leading dot goes,
        /// giving "12.3 Title". Any other shape is returned unchanged.
        /// </summary>
        static string RemoveNumericPrefix(string name, bool dropPrefix = false)
        {
            if (name.Length < 4)
            {
                return name;
            }

            if (name[0] != '.')
            {
                return name;
            }

            if (!char.IsDigit(name[1]))
            {
                return name;
            }

            int index = 2;
            // Skips digits and dots after the first digit, but stops before the last character so
            // at least one character follows the prefix.
            for (; index < name.Length - 1; index++)
            {
                char c = name[index];
                if (!char.IsDigit(c) && c != '.')
                {
                    break;
                }
            }

            // If the scan reached the end, nothing follows the prefix and the name is left as it
            // is.
            if (index >= name.Length - 1)
            {
                return name;
            }

            // The prefix only counts when it ends in a space; ".12abc" stops at 'a' and is
            // returned unchanged.
            if (name[index] == ' ')
            {
                if (dropPrefix)
                {
                    return name.Substring(index + 1).Trim();
                }

                return name.Substring(1);
            }

            return name;
        }

        /// <summary>
        /// Natural ordering of names: names with a dot-and-digit prefix come before those without,
        /// then both are split into tokens and compared token by token, so "9 apples" sorts before
        /// "10 apples". Either argument null gives 0, so nulls count as equal to everything.
        /// </summary>
        public static int NaturalCompare(string left, string right)
        {
            if (left == null || right == null)
            {
                return 0;
            }

            if (HasNumericPrefix(left) && !HasNumericPrefix(right))
            {
                return -1;
            }

            if (!HasNumericPrefix(left) && HasNumericPrefix(right))
            {
                return 1;
            }

            // The prefix dot is removed but its digits stay, so two prefixed names are then
            // ordered by their prefix numbers.
            left = RemoveNumericPrefix(left, false);
            right = RemoveNumericPrefix(right, false);
            // Separators between digits become spaces and leading digit runs are split off, so
            // "2b" turns into the tokens "2" and "_b".
            string leftTokens = SplitDigitRuns(BlankSeparatorsBetweenDigits(left));
            string rightTokens = SplitDigitRuns(BlankSeparatorsBetweenDigits(right));
            string[] leftParts = leftTokens.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] rightParts = rightTokens.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Only the shared leading tokens are compared; a name that is a token prefix of the
            // other falls through to the final string comparison.
            for (int i = 0; i < leftParts.Length && i < rightParts.Length; i++)
            {
                int result = CompareToken(leftParts[i], rightParts[i]);
                if (result != 0)
                {
                    return result;
                }
            }

            // If all shared tokens tie, the whole names after prefix handling are compared with
            // the culture-sensitive string.CompareTo.
            return left.CompareTo(right);
        }

        /// <summary>
        /// True if any given Guid is Guid.Empty; called with no arguments it returns false.
        /// </summary>
        public static bool AnyEmpty(params System.Guid[] ids)
        {
            foreach (System.Guid id in ids)
            {
                if (id == System.Guid.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies every file in sourcePath into targetPath, creating targetPath if needed, and with
        /// recursive set repeats this for each subdirectory; overwrite is passed to every file
        /// copy.
        /// </summary>
        public static void CopyDirectory(string sourcePath, string targetPath, bool recursive, bool overwrite)
        {
            System.IO.DirectoryInfo source = new System.IO.DirectoryInfo(sourcePath);
            if (!source.Exists)
            {
                throw new System.IO.DirectoryNotFoundException(Unscramble("", "") + sourcePath);
            }

            // Subdirectories are listed before the target is created, so if the target lies inside
            // the source, the new folder is not copied into itself.
            System.IO.DirectoryInfo[] subDirectories = source.GetDirectories();
            if (!System.IO.Directory.Exists(targetPath))
            {
                System.IO.Directory.CreateDirectory(targetPath);
            }

            foreach (System.IO.FileInfo file in source.GetFiles())
            {
                string targetFile = System.IO.Path.Combine(targetPath, file.Name);
                // With overwrite false, an existing target file makes CopyTo throw and stops the
                // copy part way through.
                file.CopyTo(targetFile, overwrite);
            }

            if (recursive)
            {
                foreach (System.IO.DirectoryInfo subDirectory in subDirectories)
                {
                    string targetSubDirectory = System.IO.Path.Combine(targetPath, subDirectory.Name);
                    CopyDirectory(subDirectory.FullName, targetSubDirectory, recursive, overwrite);
                }
            }
        }

        /// <summary>
        /// Adds up the byte lengths of the files matched by a search pattern from Unscramble, in
        /// the top folder only or in all subfolders when recursive is set.
        /// </summary>
        public static long GetDirectorySize(string path, bool recursive)
        {
            string[] files = System.IO.Directory.GetFiles(path, Unscramble("", "·\u000E\u001BÐ¼&\u0004\t"), recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
            long size = 0L;
            foreach (string file in files)
            {
                System.IO.FileInfo info = new System.IO.FileInfo(file);
                size += info.Length;
            }

            return size;
        }

        /// <summary>
        /// Extracts a short source name from a location string through three cases: one prefix
        /// takes a URL-decoded segment ending at a backslash, another drops a fixed seven
        /// characters, and the rest are cut down to a dotted host-like part.
        /// </summary>
        public static string GetSourceName(string location)
        {
            if (location.StartsWith(Unscramble("\\T$& \"8^", "hw\u0084Î")))
            {
                // The marker is found in a lowercased copy, which keeps the same length here, so
                // its index is valid for the original string as well.
                int end = location.ToLower().IndexOf(Unscramble("Õldt", "ï¡Ã¦bt\u008B÷"));
                if (end != -1)
                {
                    // The segment runs from just after the last backslash before the marker up to
                    // the marker; with no backslash, LastIndexOf gives -1 and the segment starts
                    // at position 0.
                    int start = location.LastIndexOf('\\', end);
                    return System.Net.WebUtility.UrlDecode(location.Substring(start + 1, end - start - 1));
                }

                int lastSeparator = location.LastIndexOf('\\');
                return System.Net.WebUtility.UrlDecode(location.Substring(lastSeparator + 1));
            }

            if (location.StartsWith(Unscramble("", "")))
            {
                return location.Substring(7);
            }

            // Everything up to and including a three-character marker is removed, then the text is
            // cut at the first occurrence of a second marker after position 0.
            int index = location.IndexOf(Unscramble("\u0001mf", "\u0017e\u009B#ÜQ"));
            if (index >= 0)
            {
                location = location.Substring(index + 3);
            }

            index = location.IndexOf(Unscramble("¸", "jñ9\u0002W¿8÷\u0013"));
            if (index > 0)
            {
                location = location.Substring(0, index);
            }

            // With one or two dot-separated parts the first is returned, with more the second, so
            // "a.b.c" gives "b" and "b.c" gives "b".
            string[] parts = location.Split(new char[] { '.' });
            if (parts != null && parts.Length != 0)
            {
                if (parts.Length <= 2)
                {
                    return parts[0];
                }

                return parts[1];
            }

            return location;
        }

        /// <summary>
        /// Makes a file name from any string by replacing listed characters and control characters
        /// with '_', handling reserved names, and cutting the result to 255 characters unless
        /// limitLength is false; strict selects a second character list.
        /// </summary>
        public static string ToSafeFileName(string name, bool strict = false, bool limitLength = true)
        {
            string result = ReplaceInvalidChars(strict ? StrictInvalidFileNameChars : InvalidFileNameChars, name);
            if (limitLength && result.Length > 255)
            {
                result = result.Substring(0, 255);
            }

            return result;
        }

        /// <summary>
        /// Like ToSafeFileName but uses the path character list, and after the first two characters
        /// also replaces one more string produced by Unscramble, so a leading two-character part
        /// such as a drive prefix is left as it is.
        /// </summary>
        public static string ToSafePath(string path)
        {
            string result = ReplaceInvalidChars(InvalidPathChars, path);
            if (result.Length > 2)
            {
                result = result.Remove(2) + result.Substring(2).Replace(Unscramble("©", ""), Unscramble("_", ""));
            }

            return result;
        }

        /// <summary>
        /// Shared worker: every character in invalidChars or below a space becomes '_', then a name
        /// equal in uppercase to a reserved name gets a suffix appended, and otherwise one trailing
        /// character may be removed.
        /// </summary>
        static string ReplaceInvalidChars(string invalidChars, string name)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(name);
            for (int i = 0; i < builder.Length; i++)
            {
                char c = builder[i];
                // Characters below a space are replaced even when they are not in invalidChars.
                if (invalidChars.IndexOf(c) != -1 || c < ' ')
                {
                    builder[i] = '_';
                }
            }

            string result = builder.ToString();
            foreach (string reserved in ReservedFileNames)
            {
                // The comparison is on the whole uppercased name, so only an exact reserved name
                // matches; a reserved name followed by an extension is not caught here.
                if (result.ToUpper().Equals(reserved))
                {
                    // A reserved name returns early, so the trailing-character step below does not
                    // run for it.
                    return result + Unscramble("U", "\u000F¹\u008D³º¿<_C");
                }
            }

            // Only one trailing character is removed, so two of that character at the end leave
            // one in place.
            if (result.EndsWith(Unscramble("ã", "")))
            {
                result = result.Substring(0, result.Length - 1);
            }

            return result;
        }

        /// <summary>
        /// Converts both slash kinds to the platform's directory separator; null gives null.
        /// </summary>
        public static string NormalizeDirectorySeparators(string path)
        {
            if (path == null)
            {
                return null;
            }

            if (System.IO.Path.DirectorySeparatorChar == '\\')
            {
                return path.Replace('/', '\\');
            }

            return path.Replace('\\', '/');
        }

        /// <summary>
        /// Counts positions where two equal-length strings differ; null input or a length mismatch
        /// returns -1, so "abc" and "abd" give 1 and "ab" and "abc" give -1.
        /// </summary>
        public static int HammingDistance(string left, string right)
        {
            if (left == null || right == null || left.Length != right.Length)
            {
                return -1;
            }

            int distance = 0;
            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    distance++;
                }
            }

            return distance;
        }

        /// <summary>
        /// Formats the last two dot-separated labels of a host with a format string from
        /// Unscramble, so "a.b.example.org" uses "example" and "org"; a host without a dot is
        /// returned as it is.
        /// </summary>
        public static string GetBaseDomain(string host)
        {
            string[] parts = host.Split('.', System.StringSplitOptions.None);
            if (parts.Length >= 2)
            {
                return string.Format(Unscramble("½ý©õ\u0099Ø\u008D", "\u0011\u001B÷¢Âåáð\u009B Ë."), parts[parts.Length - 2], parts[parts.Length - 1]);
            }

            return host;
        }

        /// <summary>
        /// Returns the lowercased host of an absolute URL, or an empty string for null, for three
        /// excluded prefixes, or for text that does not parse as an absolute URI.
        /// </summary>
        public static string GetHost(string url)
        {
            if (url == null || url.StartsWith(Unscramble("ÞÖª¨î", "K²\n°å\u000B.R\u0086î"), System.StringComparison.OrdinalIgnoreCase) || url.StartsWith(Unscramble("", "\u008Dù\u0090±úðÃdhQÑ"), System.StringComparison.OrdinalIgnoreCase) || url.StartsWith(Unscramble("", "\u00943i¹´£®"), System.StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            string host = "";
            System.Uri uri;
            // TryCreate sets uri to null on failure, which the test below turns into an empty
            // host.
            System.Uri.TryCreate(url.ToLower(), System.UriKind.Absolute, out uri);
            if (uri != null)
            {
                host = uri.Host;
            }

            return host;
        }

        /// <summary>
        /// Null and empty strings are rejected before the regex, which is built once as a static
        /// field.
        /// </summary>
        public static bool IsEmailAddress(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return EmailRegex.IsMatch(text);
        }

        /// <summary>
        /// Percent-encodes a URL one Unicode scalar at a time: BMP characters in UnreservedUrlChars
        /// are copied, everything else goes through WebUtility.UrlEncode, which encodes the UTF-8
        /// bytes and turns a space into '+'.
        /// </summary>
        public static string EncodeUrl(string url)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (System.Text.Rune c in url.EnumerateRunes())
            {
                // Enumerating runes keeps a surrogate pair together, so an emoji is encoded as one
                // four-byte UTF-8 sequence rather than as two broken halves.
                if (c.IsBmp && UnreservedUrlChars.IndexOf((char)c.Value) != -1)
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
        /// Decides whether text looks like a URL after lowercasing it: one seven-character prefix
        /// must be followed by an email address, known prefixes pass at once, and anything else
        /// needs a scheme of a-z, 0-9 or '-' before a three-character separator and a valid
        /// remainder.
        /// </summary>
        public static bool IsUrl(string text, bool strict = false)
        {
            if (text == null)
            {
                return false;
            }

            text = text.ToLower();
            // Substring(7) assumes this prefix is seven characters long; the remainder must pass
            // IsEmailAddress.
            if (text.StartsWith(Unscramble("\u000B\u000C\u001D\u0017öæª", "")))
            {
                if (IsEmailAddress(text.Substring(7)))
                {
                    return true;
                }

                return false;
            }

            foreach (string prefix in UrlPrefixes)
            {
                if (text.StartsWith(prefix))
                {
                    return true;
                }
            }

            // In strict mode two prefixes are checked by the framework's well-formed URI test
            // instead of the character rules below.
            if (strict)
            {
                if (text.StartsWith(Unscramble("j}dg$\n\u0003", "UhÌw[ø\u001Dàø\u000F")) || text.StartsWith(Unscramble("ÇÂÉ´¸èöÏ", "")))
                {
                    return System.Uri.IsWellFormedUriString(text, System.UriKind.Absolute);
                }
            }

            int schemeEnd = text.IndexOf(Unscramble("tzs", "®W«\u009CW"));
            if (schemeEnd == -1)
            {
                return false;
            }

            // The scheme must be made only of lowercase letters, digits and '-'; since the text
            // was lowercased, uppercase schemes also pass.
            foreach (char c in text.Substring(0, schemeEnd).ToCharArray())
            {
                if (!((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-'))
                {
                    return false;
                }
            }

            if (strict)
            {
                foreach (char c in text.Substring(schemeEnd + 3).ToCharArray())
                {
                    if (UnreservedUrlChars.IndexOf(c) == -1 && ReservedUrlChars.IndexOf(c) == -1)
                    {
                        return false;
                    }
                }
            }
            else
            {
                foreach (char c in text.Substring(schemeEnd + 3).ToCharArray())
                {
                    if (char.IsWhiteSpace(c))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True when the lowercased URL starts with either of two prefixes; null input throws.
        /// </summary>
        public static bool IsWebUrl(string url)
        {
            string lower = url.ToLower();
            return lower.StartsWith(Unscramble("uP_B\u0003oh", "Oñ|_·¨")) || lower.StartsWith(Unscramble("", "±vJ\u0095ñ¹¾ Ê\u0006*"));
        }

        /// <summary>
        /// Joins a base URL and a relative one in three ways: a two-character prefix keeps only the
        /// base scheme, a one-character prefix keeps scheme, host and any non-default port, and
        /// anything else is appended after making sure the base ends with a separator.
        /// </summary>
        public static string CombineUrl(string baseUrl, string relativeUrl)
        {
            if (relativeUrl.StartsWith(Unscramble("\u0099\u0092", "Ô©x¿t")))
            {
                relativeUrl = relativeUrl.Substring(2);
                System.Uri uri = new System.Uri(baseUrl);
                baseUrl = uri.Scheme + Unscramble("_C\\", "\u001B\u000CvÇÆg\u0082\u001Eã");
                return baseUrl + relativeUrl;
            }

            if (relativeUrl.StartsWith(Unscramble("®", "")))
            {
                relativeUrl = relativeUrl.Substring(1);
                System.Uri uri = new System.Uri(baseUrl);
                string authority = uri.Host;
                // The port is added only when it differs from the scheme's default, so a base on
                // port 8080 keeps ":8080" style information while port 443 on its default scheme
                // does not.
                if (!uri.IsDefaultPort)
                {
                    authority = authority + Unscramble("ê", "") + uri.Port.ToString();
                }

                baseUrl = uri.Scheme + Unscramble("\u008E\u0094í", ")\u0003Ê½\u0089è;") + authority + Unscramble("R", "÷È!\u009B¦");
                return baseUrl + relativeUrl;
            }

            // The separator is added only when the base does not already end with one, so the join
            // never doubles it.
            if (!baseUrl.EndsWith(Unscramble("G", "")))
            {
                baseUrl += Unscramble("·", "ñÑ¼\u0018-ð");
            }

            return baseUrl + relativeUrl;
        }

        /// <summary>
        /// Removes every occurrence of one string produced by Unscramble; null and empty input both
        /// give null, not an empty string.
        /// </summary>
        public static string StripPlaceholder(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            return text.Replace(Unscramble("q", "\u0094zóN];`"), "");
        }

        /// <summary>
        /// Formats a time with a format string from Unscramble and throws for any Kind other than
        /// Utc, including Unspecified, so callers must mark their values as UTC first.
        /// </summary>
        public static string FormatUtc(System.DateTime time)
        {
            if (time.Kind != System.DateTimeKind.Utc)
            {
                throw new System.Exception(Unscramble("=\u0011\tñàããûÁ\u008C÷Ûµ\u00AD\u009B¿°\u0081Ë\u0084\u0098m}je=WC]L,#n79C\u0003\u001FX*ÒÎ", ""));
            }

            return time.ToString(Unscramble("", "\u008Aqc\u0089{"));
        }

        /// <summary>
        /// Returns the Base64 of the MD5 digest of the UTF-8 bytes, always 24 characters because
        /// the digest is 16 bytes; null input throws.
        /// </summary>
        public static string ComputeHash(string text)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                return System.Convert.ToBase64String(md5.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Parses hexadecimal digits without a "0x" prefix, allowing leading and trailing
        /// whitespace; text that is not valid hex returns -1, and eight digits with the top bit set
        /// come back as a negative int.
        /// </summary>
        public static int ParseHex(string text)
        {
            int value;
            if (!int.TryParse(text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return -1;
            }

            return value;
        }

        /// <summary>
        /// True only for U+FE0F, the selector asking for emoji presentation; a surrogate half makes
        /// ConvertToUtf32 throw and is reported as false.
        /// </summary>
        public static bool IsEmojiPresentationSelector(char c)
        {
            try
            {
                if (char.ConvertToUtf32(c.ToString(), 0) == 0xFE0F)
                {
                    return true;
                }
            }
            catch (System.ArgumentException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// True only for U+FE0E, the selector asking for text presentation; surrogate halves give
        /// false in the same way.
        /// </summary>
        public static bool IsTextPresentationSelector(char c)
        {
            try
            {
                if (char.ConvertToUtf32(c.ToString(), 0) == 0xFE0E)
                {
                    return true;
                }
            }
            catch (System.ArgumentException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// True for the whole block U+FE00 to U+FE0F, which includes both presentation selectors.
        /// </summary>
        public static bool IsVariationSelector(char c)
        {
            try
            {
                int code = char.ConvertToUtf32(c.ToString(), 0);
                if (code >= 0xFE00 && code <= 0xFE0F)
                {
                    return true;
                }
            }
            catch (System.ArgumentException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Turns a trimmed one-symbol string into a number: the code point of a single character or
        /// surrogate pair, the first character when a variation selector follows it, or two code
        /// points packed as (first &lt;&lt; 32) + second for a pair of surrogate pairs; anything
        /// else gives -1.
        /// </summary>
        public static long GetEmojiCode(string text)
        {
            text = text.Trim();
            if (text.Length == 1)
            {
                try
                {
                    return char.ConvertToUtf32(text, 0);
                }
                catch (System.ArgumentException)
                {
                    return -1L;
                }
            }

            if (text.Length == 2)
            {
                // Two surrogates are converted as one pair; if they are not a high then low pair,
                // ConvertToUtf32 throws and -1 is returned.
                if (char.IsSurrogate(text[0]) && char.IsSurrogate(text[1]))
                {
                    try
                    {
                        return char.ConvertToUtf32(text, 0);
                    }
                    catch (System.ArgumentException)
                    {
                        return -1L;
                    }
                }

                string first = text.Substring(0, 1);
                // A character followed by a variation selector, such as a heart followed by
                // U+FE0F, returns the code of the character alone.
                if (IsVariationSelector(text[1]))
                {
                    return GetEmojiCode(first);
                }

                // Two ordinary characters with no selector are not one symbol, so -1 is returned.
                if (GetEmojiCode(first) >= 0L)
                {
                    return -1L;
                }
            }

            // Four surrogates are read as two pairs, as in a flag made of two regional indicators.
            if (text.Length == 4 && char.IsSurrogate(text[0]) && char.IsSurrogate(text[1]) && char.IsSurrogate(text[2]) && char.IsSurrogate(text[3]))
            {
                long high = GetEmojiCode(text.Substring(0, 2));
                long low = GetEmojiCode(text.Substring(2, 2));
                if (high >= 0L && low >= 0L)
                {
                    // For U+1F1FA followed by U+1F1F8 the result is (0x1F1FA << 32) + 0x1F1F8;
                    // each code point fits in 21 bits, so the two parts never overlap.
                    return (high << 32) + low;
                }
            }

            return -1L;
        }

        /// <summary>
        /// A format counts as valid when the current time can be formatted with its converted form;
        /// only FormatException is caught, so other failures, such as null input, still throw.
        /// </summary>
        public static bool IsValidDateFormat(string format)
        {
            try
            {
                System.DateTime.UtcNow.ToString(ConvertDateFormat(format));
                return true;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies two literal replacements in order, so the second one sees the output of the
        /// first.
        /// </summary>
        public static string ConvertDateFormat(string format)
        {
            format = format.Replace(Unscramble("¿", "Ò$(qo-ey´`³m"), Unscramble("Û¡", "c\u0003°pÚ6\u001Aû"));
            format = format.Replace(Unscramble("Ý", "\u0087$\n2©k_±"), Unscramble("\"¿", "\u008D\u0007%Ä!"));
            return format;
        }

        /// <summary>
        /// Returns path when nothing exists there; otherwise tries names built from the base name,
        /// a counter and the extension, starting with counter 2, until neither a file nor a folder
        /// has that name.
        /// </summary>
        public static string GetUniquePath(string path)
        {
            if (!System.IO.File.Exists(path) && !System.IO.Directory.Exists(path))
            {
                return path;
            }

            string directory = System.IO.Path.GetDirectoryName(path);
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            string extension = System.IO.Path.GetExtension(path);
            string candidate;
            int counter = 1;
            do
            {
                // The counter is increased before use, so the first candidate uses 2, then 3, and
                // so on.
                counter++;
                string fileName = string.Format(Unscramble("<~(|\u0018[\u000C\u0003Mû", "«OF\u0006ØM\"NÌä"), name, counter, extension);
                candidate = System.IO.Path.Combine(directory, fileName);
            }
            while (System.IO.File.Exists(candidate) || System.IO.Directory.Exists(candidate));

            return candidate;
        }

        /// <summary>
        /// Builds a text of calling type and method names from the current stack, outermost first,
        /// after skipping the innermost skipFrames frames. With 12 frames, skip 3 and max 7, frames
        /// 7 down to 3 are used, five in all; with 5 frames, min(2, 7) is below 3 and the result is
        /// empty.
        /// </summary>
        public static string GetCallerChain(int skipFrames = 3, int maxFrames = 7)
        {
            System.Diagnostics.StackFrame[] frames = new System.Diagnostics.StackTrace().GetFrames();
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Higher frame indexes are further out in the call chain, so counting down writes the
            // outermost caller first.
            for (int i = System.Math.Min(frames.Length - skipFrames, maxFrames); i >= skipFrames; i--)
            {
                builder.Append(CleanMemberName(frames[i]?.GetMethod()?.DeclaringType?.Name));
                builder.Append(Unscramble("6", "^!¼Û¸\u0088\u0008¦Èº") + CleanMemberName(frames[i]?.GetMethod().Name) + Unscramble("Õ,", "ç®á\u0085?aUÃ\u000CÝ\u0089["));
                // The joining text is added only between entries, not after the last one.
                if (i > skipFrames)
                {
                    builder.Append(Unscramble("", ""));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Removes every match of GeneratedNameRegex from a type or method name; null and empty
        /// names are returned unchanged.
        /// </summary>
        static string CleanMemberName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            return GeneratedNameRegex.Replace(name, "");
        }

        /// <summary>
        /// One flag per char value, true for characters in DigitSeparators; null until
        /// BuildSeparatorTable runs.
        /// </summary>
        static bool[] separatorTable = null;

        /// <summary>
        /// Folded form of every char value, built on the first FoldCharacters call and reused
        /// afterwards.
        /// </summary>
        static char[] foldTable = null;

        private static readonly WelreLio.Sys.Logging.ILogger Log = WelreLio.Sys.Logging.LoggerFactory.GetLogger(Unscramble("", "#»,É\u0080^?ÑÅ"));

        /// <summary>
        /// The Unix epoch as a DateTime with Kind Utc, usable with FormatUtc without conversion.
        /// </summary>
        public static readonly System.DateTime UnixEpoch = System.DateTimeOffset.FromUnixTimeSeconds(0L).UtcDateTime;

        /// <summary>
        /// Marks each character of DigitSeparators in a 65536-entry table so
        /// BlankSeparatorsBetweenDigits can test any char with one array lookup.
        /// </summary>
        static void BuildSeparatorTable()
        {
            separatorTable = new bool[char.MaxValue + 1];
            for (int i = 0; i<DigitSeparators.Length; i++)
            {
                separatorTable[DigitSeparators[i]] = true;
            }
        }

        /// <summary>
        /// Lets the natural ordering be passed to sorting APIs that take an IComparer of string; it
        /// holds no state, so one shared instance, NaturalComparer, is enough.
        /// </summary>
        public class NaturalStringComparer : System.Collections.Generic.IComparer<string>
        {
            public int Compare(string left, string right)
            {
                return StringUtils.NaturalCompare(left, right);
            }
        }

        public static readonly string CharacterSet = Unscramble("ôýùðþçëÚÄÀÆÎ7H#+\u0015\u0004\0\u0002\u000Fr}aoQE[BI²¿«¬\u0095\u008A\u009Añ\u0089\u0085þâì\u0099ËØÆÎ3?W-(\u000B\u0019\r\u000F\u0007}\u0016bmHYKK³¸¿\u00A0¥\u0089\u009D\u008A\u008EõñùãäÎÞÁÏ416#)\u000E\u001C\u0003\u000F\rp|bbO_5E;³¿¥Ü\u008C\u009Eë\u0082\u008Dôûà\u009DÍ¦¬ÂÊ2?\"[\rf\u001Fv\u0005r\u000B`\u001Ar^[E?±¾©¥³\u009C\u0098ò\u008A\u0085\u008B\u008EäðÑÛÂÌ@<7 0e\u001B\u0001}vq\u007F`qUY2;=Â¾¥¶\u0097\u0091õ\u0085ûð\u0088å÷ÕÐ¬ÀÊ=>&7g\u0019\u001Cp\u007F\u0001\t\u0014tQV_1K±¹¨µ¨\u0094ïò\u008DöüâúçÝÔÄÍ:MQ:_fn\u0001\u000B\u0003}\t{e'[0L³¾Ë¸©æ\u009Dðú\u008E", "B\n+:A\"¸Wà\u0080ò\u0002\u00980");

        /// <summary>
        /// Compared with the requested culture in GetBestCulture; a match means "use the current
        /// culture".
        /// </summary>
        public static readonly string AutoCulture = Unscramble("NciK\u0006V\\4\"-!9\u0007", "à\u00ADu\u000B¹\u0013ò(°\u001C¬3ïÍ+");

        /// <summary>
        /// Names that ReplaceInvalidChars must not return as they are; entries are compared exactly
        /// with the uppercased result, so each entry must itself be uppercase to ever match.
        /// </summary>
        static readonly string[] ReservedFileNames = new string[]
        {
			Unscramble("!&>", "n³Vé?\u0014"), Unscramble("Lqd", "\u001F°Xó5\u0015A"), Unscramble("´©\\", "\u0084|·=¬ô\u0089"), Unscramble("nrb", ""), Unscramble("*?:O", "¡rE\u0010\u0099¥³"), Unscramble("¿KF ", "´èF\u0019"), Unscramble("\n\u001F\u001Am", ""), Unscramble("fc~\u000E", "Sò\u0098Fxº¨>~"), Unscramble("ïü÷ô", "YÅå§=\u0085¿E\u008BVªt\u000CÓ"), Unscramble("74Ï¿", "\u008DÙî\u001E)\u000Cv\\öQ"), Unscramble("¬¹°2", ""), Unscramble("74Ï±", "a|±ä[\u007F\u00A0\u009A\u009Aû÷hìYØ¤"), Unscramble("{p\u000Bt", "Þ\u008EZpUüc\u0088ò¸Yj\u0085"), Unscramble("Ps~\0", ""), Unscramble("ÊÝÀ©", "wì´m]½Ë#\u0012"), Unscramble("Rux\0", ">\u0010if"), Unscramble("åàã\u008A", "\u007FµP$?qÂ"), Unscramble("j}`\u000E", ""), Unscramble("ûî\u0091ú", "Ü\u0013tSî-K\u001BQ\u009Ek"), Unscramble("4/Òº", "\u00A0î\u0086b\u009C×¦Ë"), Unscramble("ÊÝÀ£", "2©\u0091\u0019Z²vJ!cå"), Unscramble("¥\u00A0£Ç", ""), Unscramble("ÄÂÚßè\u008E", "¦\\Ä¿?\u00A0q\u0089¥\u008E®ì")
        };

        /// <summary>
        /// Built once at type initialization and shared by every IsEmailAddress call.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex EmailRegex = new System.Text.RegularExpressions.Regex(Unscramble("ÝÑÎÙ²üÌ\u0099Áòäéú\u0082Î°Ô§)!L9Ezm\u001E` e5fp]F/R©\u00ADÎÎÝ\u008EðÐ\u0095Åöàíö¿ÂØ«Ð]L9AC\u0004J\u0007\u0013|a\u000EqHBG*SßÊ¿ÃÁ\u008AÔèÇñæ¬ñû", ""));

        /// <summary>
        /// Whitespace, straight and curly quotes and common punctuation, listed so word splitting
        /// elsewhere can use one array.
        /// </summary>
        public static readonly char[] WordSeparators = new char[]
        {
			' ', '\r', '\n', '`', '‘', '’', '“', '”', '.', '_',
			'/', '\\', '=', '+', '&', '#', '^', '*', '?', '(',
			')', '~', '|', '[', ']', '{', '}', ';', ':', '<',
			'>', ',', '!', '@', '$', '%', '"', '\''
        };

        /// <summary>
        /// A constant false, so CompareToken always takes its lenient branch.
        /// </summary>
        static readonly bool StrictNumericOrder = false;
        
        /// <summary>
        /// The characters BuildSeparatorTable marks as separators between digits.
        /// </summary>
        static string DigitSeparators = Unscramble("\t]J%ØÐ¨½\u008D\u0086\u0080È\u009C\u0084èöü¾ÁÄÝÕ[ id\\\u001D\u000C\t\u0002|G[Q", "Ò\u000EÙ®");
        
        public static readonly StringUtils.NaturalStringComparer NaturalComparer = new StringUtils.NaturalStringComparer();

        /// <summary>
        /// Concatenated source, target pairs for BuildFoldTable; the total length must stay even.
        /// </summary>
        static readonly string FoldMappings = string.Concat(new string[]
        {
			Unscramble("üBËPÚ^¥,°:\u0085\n\u0098\u0012\u0097àföqÄDÆ[Ô*¢=°", "2X&kR:Ðp"), Unscramble("\u001B\u0096\u0008oú`årÐDÇV¶(· ¦\u0016\u0091\u0004\u0084\n{ôjù]Ð", "JM[øÜ\u0093ì"), Unscramble("ưÙƼ§ǈµǜ\u0081Ǡ\u0093Ǽ\u009Dċně\u007FĳMģRī ś6Ń\u0004ų\nū\u001AƛìƳþƃÀƋÝƛ«", ""), Unscramble("ĩnĥ|ıJąXĉVŵ$š1ŕ\u0002ň\u001CńéưÿƤÍǨÃǴÑƀ¥Ɣ·ƨ\u0089Ƨ\u009BƷjņ}", "g¼A\u009A\u0095"), Unscramble("ŒKź]Ū/Ē<Ă.ĺ\u0018Ī\u000BĢõǒçǺÑǊÄǒÊƢ¸ƺ¯Ɗ\u009DƂ\u0083ƌpſfůVşVŎDľ1", "¿\u000CF\u000B±¶&í\u008Aé"), Unscramble("Ɩ\u008BƆzƕhƴsƓ_ǿYǯ/Ɵ;Ə\u0017ƿ\u0005Ư\u000BşùŏïŚÉ˶Ä̑¥ͦ·ͷ\u0088͈\u0087̹\u0093ωr\u0382p", "`í\u009EýgY")
        });

        static readonly string InvalidFileNameChars = Unscramble("", "");

        /// <summary>
        /// The character list ToSafeFileName uses when strict is set.
        /// </summary>
        static readonly string StrictInvalidFileNameChars = Unscramble("", "L×\u001BÇBUãþâ");

        /// <summary>
        /// The character list ToSafePath replaces with '_'.
        /// </summary>
        static readonly string InvalidPathChars = Unscramble("ßÃ85n;", "Ü\u0087ÃÍñ @\u000B\u0097£nß\r°");

        /// <summary>
        /// Characters that EncodeUrl copies unencoded and that strict IsUrl accepts after the
        /// scheme.
        /// </summary>
        static readonly string UnreservedUrlChars = string.Concat(Unscramble("\u0080\u008A\u008C\u0092\u0098¢¬º°KCC[Sk{ck\u0013\u0013\u001B\u0003\u000B;3+\u0019\u001DåéñýÅÁÙÝÕ©¡½µ\u0091\u0099\u009D\u0085\u0089pzdbXR\u001F\u0007\u000Fw\u007FgoW_WXRÜô«·\u00A0\u0085öéûãíöðöÌÆØÖ94", "ÍÕm°ï³\u008C ôH\u009Em"), Unscramble("§", ""));

        /// <summary>
        /// Extra characters strict IsUrl accepts after the scheme besides the unreserved set.
        /// </summary>
        static readonly string ReservedUrlChars = Unscramble("Ûõè¼", ")JQÂaW¤½");

        /// <summary>
        /// Prefixes that make IsUrl return true at once, before any scheme or character checks.
        /// </summary>
        static readonly string[] UrlPrefixes = new string[]
        {
			Unscramble("\u008Dvb`rDP\nVL1% .[", "\u001C½ö.aURÐW"), Unscramble("", ""), Unscramble("icquM]U\r", "Ò0\u009BgYg8æÊÎ?")
        };

        /// <summary>
        /// Compiled once because CleanMemberName applies it to two names for every frame in
        /// GetCallerChain.
        /// </summary>
        static readonly System.Text.RegularExpressions.Regex GeneratedNameRegex = new System.Text.RegularExpressions.Regex(Unscramble("F|C\u0005\u0011", "/\u0082.9yr\u001B"), System.Text.RegularExpressions.RegexOptions.Compiled);
    }
}
