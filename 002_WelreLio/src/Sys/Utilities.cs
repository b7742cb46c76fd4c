/*
 * Static helpers for choosing a language, inspecting and cleaning text, sorting names naturally,
 * copying and sizing directories, parsing and building URLs, and checking Unicode text. Most fixed
 * strings are passed through Decode with a key before use, so the patterns, prefixes and tables
 * are only known at run time. Natural sorting runs NaturalCompare through TrimOrderPrefix,
 * SeparateNumbers, SplitDigitSuffixes and CompareTokens, and NaturalStringComparer exposes it as
 * an IComparer. Two static tables, numberSeparatorMap and foldingMap, are shared state that
 * SeparateNumbers and FoldCharacters build on their first call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys
{
	public static class Utilities
	{
		/// <summary>
		/// Lookup table with one entry per UTF-16 code unit, true for the characters in
		/// NumberSeparatorChars. It stays null until the first SeparateNumbers call.
		/// </summary>
		private static bool[] numberSeparatorMap;

		/// <summary>
		/// Table mapping every UTF-16 code unit to its folded form, built by InitFoldingMap on the
		/// first FoldCharacters call.
		/// </summary>
		private static char[] foldingMap;

		/// <summary>
		/// Picks a language from available. An exact match wins at once; otherwise the last entry
		/// whose first two characters match is used, and if none match, fallback. For example,
		/// "de-AT" against [_, "de-DE", "en-US"] gives "de-DE".
		/// </summary>
		public static string ResolveLanguage(string requested, List<string> available, string fallback)
		{
			// Null or the AutoLanguage marker means use the current culture's name.
			string language = ((requested == AutoLanguage || requested == null) ? CultureInfo.CurrentCulture.Name : requested);
			if (language == "")
			{
				language = fallback;
			}
			string closeMatch = null;
			// The loop starts at 1, so the entry at index 0 is never compared.
			for (int i = 1; i < available.Count; i++)
			{
				if (available[i] == language)
				{
					return language;
				}
				if (available[i].Substring(0, 2) == language.Substring(0, 2))
				{
					closeMatch = available[i];
				}
			}
			if (closeMatch == null)
			{
				return fallback;
			}
			return closeMatch;
		}

		/// <summary>
		/// True for null, empty or whitespace-only input.
		/// </summary>
		public static bool IsBlank(string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// Returns the first token split on space, CR or LF. Tabs do not split, and "" comes back
		/// for blank input.
		/// </summary>
		public static string FirstWord(string value)
		{
			if (IsBlank(value))
			{
				return string.Empty;
			}
			value = value.Trim();
			// '†' is turned into a space before splitting, so "†" alone becomes " ". That splits
			// into no tokens and takes the empty-result branch below.
			value = value.Replace('†', ' ');
			if (value.IndexOfAny(new char[] { ' ', '\n', '\r' }) < 0)
			{
				return value;
			}
			string[] words = value.Split(new char[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length < 1)
			{
				return string.Empty;
			}
			return words[0];
		}

		/// <summary>
		/// Returns null for null or zero, a fixed label for one, and otherwise a fixed prefix plus
		/// the count formatted with a fixed format string.
		/// </summary>
		public static string FormatCountLabel(int? count)
		{
			if (count == null || count.Value == 0)
			{
				return null;
			}
			if (count.Value == 1)
			{
				return Decode("\u007FSZAHO¶", ">5\u0092Výe\u0006ª");
			}
			return Decode("¨", "") + count.Value.ToString(Decode("e\u001C", ""));
		}

		/// <summary>
		/// Adds the first four key characters into a base value and XORs each character at index i
		/// with (base + 7*i) % 255. With a base of 100, index 2 uses 114. XOR is its own inverse,
		/// so applying it twice with the same key gives back the input.
		/// </summary>
		private static string Decode(string value, string key)
		{
			char c = (char)(((key[0] + key[1]) + key[2]) + key[3]);
			char[] array = value.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = (char)(array[i] ^ ((c + i * 7) % 255));
			}
			return new string(array);
		}

		/// <summary>
		/// Reports whether a note holds real content. Null is false, and anything over 1000
		/// characters is true without inspection. Otherwise the checks run on a lower-cased copy,
		/// cheapest first, and StripMarkup runs only if neither fixed-substring check matches.
		/// </summary>
		public static bool HasNoteContent(string content)
		{
			if ((content == null))
			{
				return false;
			}
			if ((content.Length > 1000))
			{
				return true;
			}
			content = content.ToLower();
			return (ContainsEmbeddedMarkup(content) || ContainsSpecialTag(content) || HasVisibleText(StripMarkup(content)));
		}

		/// <summary>
		/// True if the lower-cased content contains any of six fixed substrings.
		/// </summary>
		private static bool ContainsEmbeddedMarkup(string content)
		{
			return (content.IndexOf(Decode("\u0001-&5", "åhÑ\u001D¢")) != -1 || content.IndexOf(Decode("\tS! 4;+", "/ÇWæ©\re\u000C\u001A(")) != -1 || content.IndexOf(Decode("¯ÿÌÊÊÒ", "")) != -1 || content.IndexOf(Decode("Ö\u0082\u009Brn~a", ">¨T¯\"ìG´ì")) != -1 || content.IndexOf(Decode("\u0007+' \"*", "")) != -1 || content.IndexOf(Decode("\0*,#92\u0003", "óEXªD")) != -1);
		}

		/// <summary>
		/// Reports whether any character is not space, LF, CR, tab or no-break space. Trim already
		/// removes all of these from both ends, so any non-empty trimmed string returns true at
		/// index 0.
		/// </summary>
		private static bool HasVisibleText(string text)
		{
			if ((text == null))
			{
				return false;
			}
			text = text.Trim();
			int length = text.Length;
			char[] chars = text.ToCharArray();
			for (int i = 0; i < length; i++)
			{
				char c = chars[i];
				if (((c != ' ') && (c != '\n') && (c != '\r') && (c != '\t') && (c != '\u00a0')))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reduces content to plain text by applying a fixed sequence of literal and regex
		/// replacements. Each step works on the previous step's output, so reordering them changes
		/// the result. Any exception, such as a pattern that fails to parse, returns the input
		/// unchanged.
		/// </summary>
		private static string StripMarkup(string content)
		{
			string result;
			try
			{
				string text = content.Replace(Decode("¥", "©\u0087Z\u001D*ö\nÅ"), Decode("ö", ";\u009A/Ñ\"ý"));
				text = text.Replace(Decode("-", "øæ©\u009DÛ\u007Fl¼"), Decode("\r", ""));
				text = text.Replace(Decode("-", "Ô\u008E~BfÁ"), string.Empty);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("ýÄËÒÙ!(/6=\u000C\u000B\u001B\u0012", ""), Decode("%", "Æ÷Ùl\u000E¶¼)5"));
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("àçîõüÃÊÑØ ;&55\tBTY[n\u0016\ne?@ZI", "ri\u0017ÍÖå\u0008¨ÜK"), Decode("Ì\u009F\u009Bgi*", "\\\u000Bv\u0013"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode(">\u0005\u000C\u0013\u001Aahov}LWZY©\u00AD¦ºµ\u008B\u008A\u0098\u0092×£¬°óÂÀÚÉ×", "Ëh\u0088aÛþrZ\u009Eµ¨\u0008W"), Decode("ÖÞ\u0090efj+", "¨,[º¨"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", ""), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("\u0016\u001Ddkry@GNU@«ª¸²ìÅßÝË¶á\u008B\u0089à¸ÅÙÄ", "\u0086\u0084Ê`Cæ\u001Bò"), Decode(")o@XXHKx", "b\u0008ÞË«|¦ü"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("NU\\£ª±¸¿\u0086\u008D\u009C\u0087êéùýöÊÅÛÚ+#ctlL\\G\u0012aaeht", "è6ûSl\u0090d\u009Am"), Decode("sy.\u0007\u0019\u001B\tô¹", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("ÀÇÎÕÜ$+29\0\u000F\u0012F_1#!,aOC^S¾¦ãôìÌÜÇ\u0084è", "wZ¬bí¢\u0016ä\u000C\u0004"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("þÅÌÓÚ\")07>\u0019\u0004\u0013\u0013k;;/1\u0001C)'¾Ú§¿¢", "ñ)\u0087<y*2q];_$e×53\u0018"), Decode("ú¾\u00A0¢\u008E\u008CÎ", "\u0085?d\u009Dí"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", ""), Decode("", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("\u0012};;/1\u0001U[Wª¯²ºï×ÓÝÝ\u0081ï", "À¸\u000E²"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("ahov}DKRY\u00A0»¦µµ\u0089ÞÕ\u0090ä\u0098ó\u0089òÈ×", ""), Decode("a", "Ìó\u0094\u0013\t"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", "qO9\u0086ìËq\u008Bó"), Decode("\u0096", "mß\u0012<CþHï]"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("ÊÑØ '.5<\u0003\n\r\u0010\u001Fog82JIY]@", ""), Decode("y", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("HOV]¤«²¹\u0080\u0087\u0092\u009D\u009Cêàµ±©Î¶ªÅ^#;&", "ÓÇvV r¬ü"), Decode("ëà", ";ý0}%x\"QÜ\u0082=Ú\u000E\u0081_\t¢m\u008C"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("îõüÃÊÑØ '.)4\u0003\u0003\u001BLMn\u0016\ne?@ZI", ""), Decode("\u0095\u0092", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", "\u00AD.u\u00116\t¸â`\u0006A"), Decode("&?", "9@{6"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("ÈÏÖÝ%,3:\u0001\u0008\u0013mcz\u0016xg", "1Ô Â¼\nqs"), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("\u0099àçîõüÃÊÑØ ", "ÂË~¬syÃ\u0098ö\u00A0"), Decode("¥", "¨d4D\u0016"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", ""), Decode("ïüý", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", ""), Decode("p", "Ú ¦ª\u0087Ñ¥\u0080"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", "Æj`v9´T"), Decode("!", "\n~\u000C\u008AéYÆS\u0099äû"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("ûÂÉÐ×Þ&-4;\u0004]BVZ w", ""), Decode("\u009FÊ¨å", "7æ·á}Q÷"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", "Ü7\u008F×V]"), Decode("j", "®\u0083v\u009C°²Éé\u0017³~QÜ"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("mt{BIPW^¥¬µöÕ\u0093", ""), Decode("x", "\u0015hËúu\u008D"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("\u001EelszAHOV]¢ìæ¢", ""), Decode("\u009D", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", "ÚEeù"), Decode("\u0008D\u0007", "°\u000BügF"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", ""), Decode("9j6", "mðÎã\u001AHj\u0017ÅQ-×üÛ\u0085µn"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("", ""), string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = text.Replace(Decode("¦", ""), Decode("D", ""));
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("a]~vEEXR\u008C¡", "WF>m;ê\u00A0È"), Decode("6O", " 5mxf\\w\u0004#Ê"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("KcXP_¯¦¼\u0092\u008B", ""), Decode("\u0011\u0016", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("\u0018>\u0017mlzqIeF", ""), Decode("|q", "\nn¬PÂ\u0086AHHz"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("\u0011MnfuuHBxQ", ""), Decode("¾³", "|yå×hQ3¯Ù"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("}QJBxQT®\u0080½", ""), Decode("¸±", "4\u0012¾°Zå\u009A«\n"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				text = System.Text.RegularExpressions.Regex.Replace(text, Decode("\u001A4ioG|w", ""), Decode("c|", "\u00878\u0005©P"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				// text2 and text3 grow by one fixed character per pass, so pass n replaces
				// sequences n characters longer than the first pass. The bound text.Length is
				// re-read each pass, so shrinking text ends the loop sooner.
				string text2 = Decode("}zs", "");
				string text3 = Decode("9>7LE", "6þN¬S½íOç:Ö{ü\u0090");
				for (int i = 0; i < text.Length; i++)
				{
					text = text.Replace(text2, Decode("\u0014-", "ÝK\u0085j\u009AÞ\r"));
					text = text.Replace(text3, Decode("LEZS", "ëm\u0085fÝ¡yÀ´\u008B"));
					text2 += Decode("S", "");
					text3 += Decode("G", "");
				}
				result = text;
			}
			catch
			{
				result = content;
			}
			return result;
		}

		/// <summary>
		/// True if the content contains one fixed substring.
		/// </summary>
		private static bool ContainsSpecialTag(string content)
		{
			return (content.IndexOf(Decode("\u0084Ë§¯¸¾", "è\u0018´\u0003dÝ\u00AD")) >= 0);
		}

		/// <summary>
		/// True when every char is a Unicode decimal digit. That includes non-ASCII digits, and the
		/// empty string also returns true.
		/// </summary>
		public static bool IsAllDigits(string value)
		{
			string text = value;
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsDigit(text[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Compares two tokens from NaturalCompare. Tokens made only of digits compare as integers
		/// of any size through BigInteger, so "9" &lt; "10" and "007" equals "7". Other pairs fall
		/// back to culture-sensitive string comparison.
		/// </summary>
		private static int CompareTokens(string first, string second)
		{
			bool firstIsNumber = IsAllDigits(first);
			bool secondIsNumber = IsAllDigits(second);
			// StrictNumericOrder is false as initialised, so the else branch is the one in effect.
			// In the strict branch, any non-numeric token sorts after any number.
			if (StrictNumericOrder)
			{
				if (!firstIsNumber && !secondIsNumber)
				{
					return first.CompareTo(second);
				}
				if (!firstIsNumber)
				{
					return 1;
				}
				if (!secondIsNumber)
				{
					return -1;
				}
			}
			else
			{
				if (!firstIsNumber && !secondIsNumber)
				{
					return first.CompareTo(second);
				}
				// A non-numeric token that does not start with a digit forces plain string order.
				// Only a pure number against a digit-led mix such as "12a" reaches the rules
				// below, which place the pure number first.
				if (((!firstIsNumber && !char.IsDigit(first[0])) || (!secondIsNumber && !char.IsDigit(second[0]))))
				{
					return first.CompareTo(second);
				}
				if (!firstIsNumber)
				{
					return 1;
				}
				if (!secondIsNumber)
				{
					return -1;
				}
			}
			BigInteger firstNumber = new BigInteger(0);
			BigInteger.TryParse(first, out firstNumber);
			BigInteger secondNumber = new BigInteger(0);
			BigInteger.TryParse(second, out secondNumber);
			return firstNumber.CompareTo(secondNumber);
		}

		/// <summary>
		/// Replaces a separator character with a space when it follows a digit and is followed by a
		/// digit, a space or the end of the string. For a separator c, "1c2" becomes "1 2" and
		/// "10c" becomes "10 ". The digits then split into separate tokens.
		/// </summary>
		public static string SeparateNumbers(string value)
		{
			if ((value == null))
			{
				return null;
			}
			if ((numberSeparatorMap == null))
			{
				InitNumberSeparatorMap();
			}
			char[] chars = value.ToCharArray();
			int length = chars.Length;
			for (int i = 1; i < length; i++)
			{
				// When i is the last index, the first test short-circuits, so chars[i + 1] is
				// never read past the end.
				if ((char.IsDigit(chars[i - 1]) && ((i == length - 1 || char.IsDigit(chars[i + 1])) || chars[i + 1] == ' ') && numberSeparatorMap[chars[i]]))
				{
					chars[i] = ' ';
					// Skips the next character, which the condition already required to be a
					// digit, a space or absent.
					i++;
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// Inserts " _" where a word that starts with digits runs into a non-digit, non-space
		/// character. "12ab cd" becomes "12 _ab cd". Digit-led words then yield a numeric token
		/// plus a suffix token starting with '_'.
		/// </summary>
		private static string SplitDigitSuffixes(string value)
		{
			if (value == null)
			{
				return null;
			}
			bool inNumber = false;
			List<int> list = null;
			for (int i = 0; i < value.Length; i++)
			{
				bool wasInNumber = inNumber;
				// inNumber restarts as true at each word start and stays true only while every
				// character so far is a digit.
				if ((i == 0 || value[i - 1] == ' '))
				{
					inNumber = true;
				}
				inNumber &= char.IsDigit(value[i]);
				if (wasInNumber && !inNumber && value[i] != ' ')
				{
					if (list == null)
					{
						list = new List<int>();
					}
					list.Add(i);
				}
			}
			if (list == null)
			{
				return value;
			}
			// Each recorded position adds exactly two characters, so the buffer fits the output
			// exactly.
			char[] chars = new char[value.Length + (list.Count * 2)];
			int position = 0;
			for (int j = 0; j < value.Length; j++)
			{
				if (list.Contains(j))
				{
					chars[position] = ' ';
					chars[position + 1] = '_';
					position += 2;
				}
				chars[position] = value[j];
				position++;
			}
			return new string(chars);
		}

		/// <summary>
		/// Covers all 65536 code units, so any char can index the map directly.
		/// </summary>
		private static void InitNumberSeparatorMap()
		{
			numberSeparatorMap = new bool[char.MaxValue + 1];
			for (int i = 0; i < NumberSeparatorChars.Length; i++)
			{
				numberSeparatorMap[NumberSeparatorChars[i]] = true;
			}
		}

		/// <summary>
		/// Maps each UTF-16 code unit through foldingMap one at a time. The two halves of a
		/// surrogate pair are therefore folded separately.
		/// </summary>
		public static string FoldCharacters(string value)
		{
			if ((value == null))
			{
				return null;
			}
			if ((foldingMap == null))
			{
				InitFoldingMap();
			}
			char[] chars = value.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = foldingMap[chars[i]];
			}
			return new string(chars);
		}

		/// <summary>
		/// Builds the table in order: identity, then lower case, then the FoldingPairs overrides.
		/// FoldingPairs is read as alternating source and target characters. Each pair also maps
		/// the upper-case form of its source, so a pair (X, y) sends both X and upper(X) to y.
		/// Lower-casing uses the current culture at first use, and the table keeps that mapping
		/// afterwards.
		/// </summary>
		private static void InitFoldingMap()
		{
			foldingMap = new char[char.MaxValue + 1];
			for (int i = 0; i < foldingMap.Length; i++)
			{
				foldingMap[i] = (char)i;
			}
			for (int j = 0; j < foldingMap.Length; j++)
			{
				foldingMap[j] = ToLowerChar((char)j);
			}
			for (int k = 0; k < FoldingPairs.Length; k += 2)
			{
				foldingMap[FoldingPairs[k]] = FoldingPairs[k + 1];
			}
			for (int l = 0; l < FoldingPairs.Length; l += 2)
			{
				foldingMap[ToUpperChar(FoldingPairs[l])] = FoldingPairs[l + 1];
			}
		}

		/// <summary>
		/// Cuts the string just before the first invalid UTF-16 position. "ab" followed by a lone
		/// high surrogate becomes "ab".
		/// </summary>
		public static string TruncateAtInvalidChar(string value)
		{
			int invalidIndex = IndexOfInvalidChar(value);
			if ((invalidIndex != -1))
			{
				return value.Substring(0, invalidIndex);
			}
			return value;
		}

		/// <summary>
		/// Returns the index of the first lone surrogate or Unicode noncharacter, or -1 if there is
		/// none. Units below 0xD800 (55296) are never inspected.
		/// </summary>
		private static int IndexOfInvalidChar(string value)
		{
			int i = 0;
			while (i < value.Length)
			{
				int codePoint = value[i];
				if (codePoint >= 55296)
				{
					// High surrogate 0xD800–0xDBFF. It needs a following low surrogate
					// 0xDC00–0xDFFF, or the high surrogate's index is returned.
					if (codePoint >= 55296 && codePoint <= 56319)
					{
						i++;
						if (i == value.Length)
						{
							return i - 1;
						}
						int lowSurrogate = value[i];
						if (lowSurrogate < 56320 || lowSurrogate > 57343)
						{
							return i - 1;
						}
						// Combines the pair into a code point. For D83D DE00 this gives 61*1024 +
						// 512 + 65536 = 128512 (U+1F600).
						codePoint = (codePoint - 55296) * 1024 + lowSurrogate - 56320 + 65536;
						if (codePoint > 1114111)
						{
							return i;
						}
						// Code points ending in FFFE or FFFF are noncharacters on every plane.
						if ((codePoint & 65534) == 65534)
						{
							return i;
						}
					}
					else if (codePoint >= 56320 && codePoint <= 57343)
					{
						return i;
					}
					else if (codePoint >= 64976 && codePoint <= 65007)
					{
						return i;
					}
					else if ((codePoint & 65534) == 65534)
					{
						return i;
					}
				}
				i++;
			}
			return -1;
		}

		private static char ToLowerChar(char value)
		{
			return new string(new char[] { value }).ToLower()[0];
		}

		private static char ToUpperChar(char value)
		{
			return new string(new char[] { value }).ToUpper()[0];
		}

		/// <summary>
		/// Edit distance in which each insertion, deletion or substitution costs 1, computed over
		/// an (n+1)×(m+1) table. "kitten" and "sitting" give 3. Memory grows with the product of
		/// the two lengths.
		/// </summary>
		public static int LevenshteinDistance(string first, string second)
		{
			int firstLength = first.Length;
			int secondLength = second.Length;
			int[,] distances = new int[firstLength + 1, secondLength + 1];
			if ((firstLength == 0))
			{
				return secondLength;
			}
			if ((secondLength == 0))
			{
				return firstLength;
			}
			// Row and column zero hold the cost of building a prefix from nothing, so
			// distances[i,0] = i and distances[0,j] = j.
			for (int i = 0; i <= firstLength; )
			{
				distances[i, 0] = i++;
			}
			for (int j = 0; j <= secondLength; )
			{
				distances[0, j] = j++;
			}
			for (int k = 1; k <= firstLength; k++)
			{
				for (int l = 1; l <= secondLength; l++)
				{
					int cost = ((second[l - 1] == first[k - 1]) ? 0 : 1);
					distances[k, l] = Math.Min(Math.Min(distances[k - 1, l] + 1, distances[k, l - 1] + 1), distances[k - 1, l - 1] + cost);
				}
			}
			return distances[firstLength, secondLength];
		}

		/// <summary>
		/// Handles two prefix forms. For "(x)rest", only the opening parenthesis and the first
		/// closing one are removed, so "(ab)cd" becomes "abcd". The name is returned unchanged if
		/// ')' is missing or is the last character. Other names go to TrimOrderPrefix with the
		/// number removed.
		/// </summary>
		public static string RemoveOrderPrefix(string name)
		{
			if ((name == null))
			{
				return null;
			}
			if ((name.Length >= 4 && name[0] == '('))
			{
				string text = name.Substring(1);
				int closeIndex = text.IndexOf(')');
				if ((closeIndex > -1 && closeIndex < text.Length - 1))
				{
					return text.Substring(0, closeIndex) + text.Substring(closeIndex + 1);
				}
				return name;
			}
			else
			{
				return TrimOrderPrefix(name, true);
			}
		}

		/// <summary>
		/// True when the name has at least 4 characters, starts with '.', and has a digit second.
		/// </summary>
		public static bool HasOrderPrefix(string name)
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
		/// Handles names such as ".12 Intro" or ".1.2 Intro": a dot, a digit, more digits or dots,
		/// then a space and at least one further character. removeNumber gives "Intro"; otherwise
		/// only the leading dot is dropped, giving "12 Intro". Any other shape, such as ".1.2x" or
		/// ".12 ", is returned unchanged.
		/// </summary>
		private static string TrimOrderPrefix(string name, bool removeNumber = false)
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
			int i = 2;
			for (i = 2; i < name.Length - 1; i++)
			{
				char c = name[i];
				if ((!char.IsDigit(c) && c != '.'))
				{
					break;
				}
			}
			// Reaching the last index means nothing follows the number, so the name is left as is.
			if (i >= name.Length - 1)
			{
				return name;
			}
			if (name[i] == ' ')
			{
				if (removeNumber)
				{
					return name.Substring(i + 1).Trim();
				}
				return name.Substring(1);
			}
			else
			{
				return name;
			}
		}

		/// <summary>
		/// Ordering used by NaturalComparer. A null on either side counts as equal. A name with a
		/// dot-number prefix sorts before one without. Names are then cut into tokens and compared
		/// pair by pair, so "file 2" &lt; "file 10".
		/// </summary>
		public static int NaturalCompare(string first, string second)
		{
			if ((first == null || second == null))
			{
				return 0;
			}
			int comparison = 0;
			if ((HasOrderPrefix(first) && !HasOrderPrefix(second)))
			{
				return -1;
			}
			if ((!HasOrderPrefix(first) && HasOrderPrefix(second)))
			{
				return 1;
			}
			// Only the dot is dropped, so the numbers stay and compare numerically. ".2 a" vs ".10
			// b" compares 2 with 10.
			first = TrimOrderPrefix(first, false);
			second = TrimOrderPrefix(second, false);
			string firstText = SeparateNumbers(first);
			string secondText = SeparateNumbers(second);
			firstText = SplitDigitSuffixes(firstText);
			secondText = SplitDigitSuffixes(secondText);
			string[] firstTokens = firstText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string[] secondTokens = secondText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < firstTokens.Length && i < secondTokens.Length; i++)
			{
				comparison = CompareTokens(firstTokens[i], secondTokens[i]);
				if ((comparison != 0))
				{
					return comparison;
				}
			}
			// When all shared tokens match, as with "12ab" vs "12", the trimmed strings are
			// compared whole.
			return first.CompareTo(second);
		}

		/// <summary>
		/// True if any id equals Guid.Empty; an empty argument list returns false.
		/// </summary>
		public static bool AnyEmpty(params Guid[] ids)
		{
			foreach (Guid guid in ids)
			{
				if ((guid == default(Guid)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Copies the files, and with recursive also the subdirectories, depth first. With
		/// overwrite false, CopyTo throws if a target file exists. A missing source throws
		/// DirectoryNotFoundException with the path appended.
		/// </summary>
		public static void CopyDirectory(string sourcePath, string targetPath, bool recursive, bool overwrite)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(sourcePath);
			if (!directoryInfo.Exists)
			{
				throw new DirectoryNotFoundException(Decode("CxkWOV\u001A%!=3>\u0010\u0004\0\0\u00A0ãáðï\u0083ÄÞÌ\u009F£µ½¨\u0096É\u009F\u0085ÞebawF\t^XJe.6z\u0007\u0007\u001A\u0018\u0019¾«", "¡g<Ên<o") + sourcePath);
			}
			// The subdirectory list is taken before the target is created. When the target is
			// inside the source, the new folder is therefore not copied into itself.
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			if (!Directory.Exists(targetPath))
			{
				Directory.CreateDirectory(targetPath);
			}
			foreach (FileInfo fileInfo in directoryInfo.GetFiles())
			{
				fileInfo.CopyTo(Path.Combine(targetPath, fileInfo.Name), overwrite);
			}
			if (recursive)
			{
				foreach (DirectoryInfo subdirectory in directories)
				{
					string targetSubdirectory = Path.Combine(targetPath, subdirectory.Name);
					CopyDirectory(subdirectory.FullName, targetSubdirectory, recursive, overwrite);
				}
			}
		}

		/// <summary>
		/// Sums the byte lengths of the files that match a fixed search pattern, including all
		/// subdirectories when recursive is true.
		/// </summary>
		public static long GetDirectorySize(string path, bool recursive)
		{
			string[] files = Directory.GetFiles(path, Decode("«¦¥", "Çõ\u000Eµâ="), recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
			long totalSize = 0L;
			foreach (string fileName in files)
			{
				FileInfo fileInfo = new FileInfo(fileName);
				totalSize += fileInfo.Length;
			}
			return totalSize;
		}

		/// <summary>
		/// Derives a short display name from a location. Names starting with a fixed prefix are
		/// treated as backslash paths and URL-decoded. Other names are reduced to a host-like part
		/// and split on '.'.
		/// </summary>
		public static string GetShortName(string location)
		{
			if (location.StartsWith(Decode("ÁÛÙ\u00AD¥¥½å", "ï3\u000C\u007FI\u000C9ó\u0004$")))
			{
				int num = location.ToLower().IndexOf(Decode("\u0008BZ^", "h\u0094ò6Ò©^ù"));
				if ((num != -1))
				{
					// If no backslash precedes the marker, LastIndexOf gives -1 and the name
					// starts at index 0.
					int startIndex = location.LastIndexOf('\\', num);
					return WebUtility.UrlDecode(location.Substring(startIndex + 1, num - startIndex - 1));
				}
				int lastBackslashIndex = location.LastIndexOf('\\');
				return WebUtility.UrlDecode(location.Substring(lastBackslashIndex + 1));
			}
			else
			{
				if (location.StartsWith(Decode("", "")))
				{
					return location.Substring(7);
				}
				int num2 = location.IndexOf(Decode("?#<", "F\u0004Xbhù¿\u009E"));
				if ((num2 >= 0))
				{
					location = location.Substring(num2 + 3);
				}
				num2 = location.IndexOf(Decode("(", "\u0011ÊèB©S"));
				if ((num2 > 0))
				{
					location = location.Substring(0, num2);
				}
				// Three or more labels return the second and fewer return the first, so "a.b.c"
				// gives "b" and "b.c" gives "b".
				string[] parts = location.Split(new char[] { '.' });
				if (parts != null && parts.Length != 0)
				{
					if (parts.Length <= 2)
					{
						return parts[0];
					}
					return parts[1];
				}
				else
				{
					return location;
				}
			}
		}

		/// <summary>
		/// Replaces characters from the chosen invalid set, and control characters below U+0020,
		/// with '_'. A name that matches a reserved name once upper-cased gets a fixed suffix and
		/// is returned at once, skipping the trailing trim and truncation. Otherwise one trailing
		/// fixed character is removed, and with truncate the result is cut to 255 characters.
		/// </summary>
		public static string ToSafeFileName(string name, bool strict = false, bool truncate = true)
		{
			string invalidChars = (strict ? StrictInvalidFileNameChars : InvalidFileNameChars);
			StringBuilder stringBuilder = new StringBuilder(name);
			for (int i = 0; i < stringBuilder.Length; i++)
			{
				char c = stringBuilder[i];
				if ((invalidChars.IndexOf(c) != -1 || c < ' '))
				{
					stringBuilder[i] = '_';
				}
			}
			string text = stringBuilder.ToString();
			foreach (string reservedName in ReservedFileNames)
			{
				if (text.ToUpper().Equals(reservedName))
				{
					return text + Decode("ï", "\u008D\\áä\u0094n\u00A0\r>");
				}
			}
			if (text.EndsWith(Decode("\u001D", "")))
			{
				text = text.Substring(0, text.Length - 1);
			}
			if ((truncate && text.Length > 255))
			{
				text = text.Substring(0, 255);
			}
			return text;
		}

		/// <summary>
		/// Counts the positions where two equal-length strings differ, so "abc" vs "abd" gives 1.
		/// Null or unequal lengths give -1.
		/// </summary>
		public static int HammingDistance(string first, string second)
		{
			if ((first == null || second == null || first.Length != second.Length))
			{
				return -1;
			}
			int distance = 0;
			for (int i = 0; i < first.Length; i++)
			{
				if (first[i] != second[i])
				{
					distance++;
				}
			}
			return distance;
		}

		/// <summary>
		/// Passes the last two dot-separated labels to a fixed format string; for "x.y.z" the
		/// arguments are "y" and "z". A host with no dot comes back unchanged.
		/// </summary>
		public static string GetBaseDomain(string host)
		{
			string[] labels = host.Split(new char[] { '.' });
			if (labels.Length >= 2)
			{
				return string.Format(Decode("ë§ã\u008B×\u0082Ç", "°>\u0081 sÄ"), labels[labels.Length - 2], labels[labels.Length - 1]);
			}
			return host;
		}

		/// <summary>
		/// Returns the lower-cased host of an absolute URL. Null or three fixed prefixes, matched
		/// case-insensitively, give "" with no log. Any other URL with no host logs a warning with
		/// code 905 and the URL.
		/// </summary>
		public static string GetHost(string url)
		{
			if (url == null || (url.StartsWith(Decode("jzvD\u0012", "#óöý·¼Ü´ÚÒ\u0091ü "), StringComparison.OrdinalIgnoreCase) || url.StartsWith(Decode("\u0011ðøÿõÎÃ\u0095", ""), StringComparison.OrdinalIgnoreCase) || url.StartsWith(Decode("", "\u0086'O_ZUjt\u0004ª#_"), StringComparison.OrdinalIgnoreCase)))
			{
				return "";
			}
			string result = "";
			Uri uri;
			Uri.TryCreate(url.ToLower(), UriKind.Absolute, out uri);
			if ((uri != null))
			{
				result = uri.Host;
			}
			if (result == "")
			{
				Logger.Warn(LogMessage.Create(Decode("", "2[8Ü2@2"), new object[] { url }), 905);
			}
			return result;
		}

		public static bool IsEmailAddress(string value)
		{
			return EmailRegex.IsMatch(value);
		}

		/// <summary>
		/// Keeps BMP characters listed in UrlSafeChars and passes every other rune to
		/// WebUtility.UrlEncode. A surrogate pair is enumerated as one rune, so it is encoded as
		/// one UTF-8 sequence.
		/// </summary>
		public static string EncodeUrl(string url)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (Rune c in url.EnumerateRunes())
			{
				if ((c.IsBmp && UrlSafeChars.IndexOf((char)c.Value) != -1))
				{
					stringBuilder.Append((char)c.Value);
				}
				else
				{
					stringBuilder.Append(WebUtility.UrlEncode(c.ToString()));
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Checks the lower-cased value against, in order, a fixed mail-style prefix whose
		/// remainder must be an email address, the KnownUrlPrefixes, and in strict mode two
		/// prefixes checked with Uri.IsWellFormedUriString. Otherwise the text before a fixed
		/// three-character separator must contain only a–z, 0–9 or '-'.
		/// </summary>
		public static bool IsUrl(string value, bool strict = false)
		{
			if ((value == null))
			{
				return false;
			}
			value = value.ToLower();
			if ((value.StartsWith(Decode("=67\t\u0018\u001C@", ":Îé]V"))))
			{
				if (IsEmailAddress(value.Substring(7)))
				{
					return true;
				}
				return false;
			}
			else
			{
				foreach (string prefix in KnownUrlPrefixes)
				{
					if (value.StartsWith(prefix))
					{
						return true;
					}
				}
				if (strict)
				{
					if ((value.StartsWith(Decode("", "G_\u008FÖ5¡/qgÕ")) || value.StartsWith(Decode("R5<?%gKD", "?xÔ\u00AD©fr"))))
					{
						return System.Uri.IsWellFormedUriString(value, System.UriKind.Absolute);
					}
				}
				int num = value.IndexOf(Decode("592", "Aj21'éñà"));
				if ((num == -1))
				{
					return false;
				}
				char[] chars = value.Substring(0, num).ToCharArray();
				foreach (char c in chars)
				{
					if (!(('a' <= c && c <= 'z') || ('0' <= c && c <= '9') || c == '-'))
					{
						return false;
					}
				}
				// Strict mode allows only safe or reserved URL characters after the separator;
				// otherwise only whitespace is rejected.
				if (strict)
				{
					chars = value.Substring(num + 3).ToCharArray();
					foreach (char c2 in chars)
					{
						if ((UrlSafeChars.IndexOf(c2) == -1 && UrlReservedChars.IndexOf(c2) == -1))
						{
							return false;
						}
					}
				}
				else
				{
					chars = value.Substring(num + 3).ToCharArray();
					foreach (char c3 in chars)
					{
						if (char.IsWhiteSpace(c3))
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		/// <summary>
		/// True if the lower-cased URL starts with either of two fixed prefixes.
		/// </summary>
		public static bool IsWebUrl(string url)
		{
			string text = url.ToLower();
			return (text.StartsWith(Decode("", "þ\u0017º:\u0011\u001BÝ?")) || text.StartsWith(Decode("[N58<lrK", "")));
		}

		/// <summary>
		/// Joins a relative URL to a base in one of three ways, chosen by fixed leading characters.
		/// A two-character prefix keeps only the base scheme. A one-character prefix rebuilds the
		/// scheme and host, adding the port only when it is not the scheme default. Otherwise a
		/// separator is added if needed and the two are joined. new Uri throws if the base is not
		/// absolute.
		/// </summary>
		public static string CombineUrl(string baseUrl, string relativeUrl)
		{
			if (relativeUrl.StartsWith(Decode("\u009C\u0095", "!Æ\u00A0+Ì²Þ%°\u0093loî\u0086\u0083")))
			{
				relativeUrl = relativeUrl.Substring(2);
				Uri uri = new Uri(baseUrl);
				baseUrl = uri.Scheme + Decode("Ë×/", "");
				return baseUrl + relativeUrl;
			}
			else
			{
				if (relativeUrl.StartsWith(Decode("*", "1Ú\u0084tuó\tvXÏ}'#")))
				{
					relativeUrl = relativeUrl.Substring(1);
					Uri baseUri = new Uri(baseUrl);
					string authority = baseUri.Host;
					if ((!baseUri.IsDefaultPort))
					{
						authority = authority + Decode("\u0012", "÷y\u0010¦w¢9\t") + baseUri.Port.ToString();
					}
					baseUrl = baseUri.Scheme + Decode("¦\u008C\u0085", "ewáÝù5m³]¨\u000C(Á") + authority + Decode("k", "¨U©\u009CÇäê");
					return baseUrl + relativeUrl;
				}
				if ((!baseUrl.EndsWith(Decode(">", ""))))
				{
					baseUrl += Decode("\u0088", "³Vs*®Ï");
				}
				return baseUrl + relativeUrl;
			}
		}

		/// <summary>
		/// Null or empty gives null, not ""; otherwise every occurrence of a fixed one-character
		/// string is removed.
		/// </summary>
		public static string StripMarker(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			return value.Replace(Decode("Ê", "N\u001FF7Á\"µ\u009E£"), "");
		}

		/// <summary>
		/// Rejects any DateTime whose Kind is not Utc, Local or Unspecified, with a plain
		/// Exception, then formats with a fixed pattern.
		/// </summary>
		public static string FormatUtc(DateTime time)
		{
			if (time.Kind != DateTimeKind.Utc)
			{
				throw new Exception(Decode("\\vhRA\\BX k\u00168\u0014\u0002:\u001C\u0011æªçùóÓÈÇ\u009B±¡¿¢²\u0081Ì\u0091\u009F\"`~7Kqo", "ÝÙ§¬µ\u008A£"));
			}
			return time.ToString(Decode("", "\u0080¥Õqµ\u009Bñ@_Ù"));
		}

		/// <summary>
		/// Hashes the UTF-8 bytes with MD5. The 16-byte digest always becomes a 24-character Base64
		/// string.
		/// </summary>
		public static string ComputeMd5Base64(string value)
		{
			MD5 md5 = MD5.Create();
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			return Convert.ToBase64String(md5.ComputeHash(bytes));
		}

		/// <summary>
		/// Parses hex digits with no "0x" prefix and returns -1 on failure. Input above eight
		/// digits overflows and also gives -1, as does "FFFFFFFF", since that is the bit pattern of
		/// -1.
		/// </summary>
		public static int ParseHex(string value)
		{
			int result = -1;
			if (!int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result))
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// True only for U+FE0F (65039), the emoji presentation selector. A lone surrogate makes
		/// ConvertToUtf32 throw, which gives false.
		/// </summary>
		public static bool IsEmojiPresentationSelector(char value)
		{
			try
			{
				if (char.ConvertToUtf32(value.ToString() ?? "", 0) == 65039)
				{
					return true;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// True only for U+FE0E (65038), the text presentation selector.
		/// </summary>
		public static bool IsTextPresentationSelector(char value)
		{
			try
			{
				if (char.ConvertToUtf32(value.ToString() ?? "", 0) == 65038)
				{
					return true;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// True for U+FE00–U+FE0F, the BMP variation selectors.
		/// </summary>
		public static bool IsVariationSelector(char value)
		{
			try
			{
				int codePoint = char.ConvertToUtf32(value.ToString() ?? "", 0);
				if (codePoint >= 65024 && codePoint <= 65039)
				{
					return true;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Returns the code point of a one-character emoji or a surrogate pair, or the first
		/// character's code when a variation selector follows. Two surrogate pairs are packed as
		/// (first &lt;&lt; 32) + second, so U+1F1FA U+1F1F8 gives (0x1F1FA &lt;&lt; 32) + 0x1F1F8.
		/// Every other shape gives -1.
		/// </summary>
		public static long GetEmojiCode(string emoji)
		{
			emoji = emoji.Trim();
			if (emoji.Length == 1)
			{
				try
				{
					return char.ConvertToUtf32(emoji, 0);
				}
				catch (ArgumentException)
				{
					return -1L;
				}
			}
			if (emoji.Length == 2)
			{
				if (char.IsSurrogate(emoji[0]) && char.IsSurrogate(emoji[1]))
				{
					try
					{
						return char.ConvertToUtf32(emoji, 0);
					}
					catch (ArgumentException)
					{
						return -1L;
					}
				}
				string firstChar = emoji.Substring(0, 1);
				if (IsVariationSelector(emoji[1]))
				{
					return GetEmojiCode(firstChar);
				}
				// Any other two-character form ends as -1, whether or not the first character is
				// valid, since the length-4 check below cannot match.
				if (GetEmojiCode(firstChar) >= 0L)
				{
					return -1L;
				}
			}
			if (((emoji.Length == 4 && char.IsSurrogate(emoji[0])) && (char.IsSurrogate(emoji[1]) && char.IsSurrogate(emoji[2])) && char.IsSurrogate(emoji[3])))
			{
				long firstCode = GetEmojiCode(emoji.Substring(0, 2));
				long secondCode = GetEmojiCode(emoji.Substring(2, 2));
				if ((firstCode >= 0L && secondCode >= 0L))
				{
					return (firstCode << 32) + secondCode;
				}
			}
			return -1L;
		}

		/// <summary>
		/// Valid means formatting the current UTC time with the normalized pattern throws no
		/// FormatException.
		/// </summary>
		public static bool IsValidDateFormat(string format)
		{
			try
			{
				DateTime.UtcNow.ToString(NormalizeDateFormat(format));
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// Applies two fixed single-character-to-two-character replacements in order, so the second
		/// sees the output of the first.
		/// </summary>
		public static string NormalizeDateFormat(string format)
		{
			format = format.Replace(Decode("·", "q(p\u008Eèî¢"), Decode("7]", "b~N<\u0012óà\u0007´"));
			format = format.Replace(Decode("4", "ù\u001E\u0017Þ"), Decode("\tf", "JÜÄiÌ\u008A·â"));
			return format;
		}

		private static readonly ILogger Logger = LoggerFactory.GetLogger(Decode("", "×°èi\t\u0080B"));

		/// <summary>
		/// Unix time zero as a UTC DateTime.
		/// </summary>
		public static readonly DateTime UnixEpoch = DateTimeOffset.FromUnixTimeSeconds(0L).UtcDateTime;

		public static readonly string SampleText = Decode("kpzuybhgK]EK³Ì£§©\u0088\u009C\u0084\u008A\u0082ø\u008EãíÉßÆÍ7<6#(\t\u001Fv\u000C\u0006r~aiN_CIM¶½¢£\u008F\u009F\u0088\u0080\u008BóûåâÌÜßÁÉ34%/\u000C\u001E\u001D\u0001\u000Frzd`MQ+G9µ¹§Þ²\u0090é\u0080\u008BòùäæóÓÔÆ¼0H&!3ci\u000B\u0003ypy\u0012p%(@A¶²¸Ö±\u009B\u009Bðú\u0087ðü\u0096ö§¨¶´Ì5=Q6\u0017k\u0002\u000F\u000BqtkwT*_AOÀ¸¥´\u0097âïôÿòü\u0090õç×ß±È79!5+\u0011\u0018\u0001xp}izk'*BH¸±º»©\u0096\u0098\u0080\u008CöôøøéÚ¯ÀÀC1O8%\u0010h\u0006\0\npyy\u001E&]B6M¼¾¾¢\u0097\u0090í\u0087û", "");

		/// <summary>
		/// Marker for ResolveLanguage meaning use the current culture.
		/// </summary>
		public static readonly string AutoLanguage = Decode("ÏàèÌ\u0087ÕÝË£®\u00A0¾\u0086", "4î'DþJÉX%^«ý+");

		/// <summary>
		/// Compared with the upper-cased file name in ToSafeFileName, so only entries stored in
		/// upper case can match.
		/// </summary>
		private static readonly string[] ReservedFileNames = new string[]
		{
			Decode("êÿù", "2)Üq\n"), Decode(".×Â", "\u0003ÑÄäS"), Decode("ÙÊþ", "Ç½§k¸\u0092·\u0083"), Decode("  0", ""),
			Decode("URi\u001A", "f1t\n"), Decode("äáø\u008E", ""), Decode("FC^)", "\rÅÉh¤º"), Decode("\\i`\0", "×«$wôÆ¼"),
			Decode("\u001E+&G", "4¦T.%TÜd°"), Decode("~\u000B\u0006d", "\u007Fb\u0018C"), Decode("ïü÷ö", "\u0011¦¿5ïóMÐ<$"), Decode("åâù\u0083", ""),
			Decode("Úïê\u0097", "I#ý/j\u0088\u0084¸"), Decode("ËÞÁ\u00AD", ""), Decode("\r\u0018\u001Bd", "1ü@ÒçE\u009A"), Decode("?*Õ»", "Jµ\u008Bç*&\u0099r³"),
			Decode("ùì\u0097þ", "6«\u0094?BLbÆ°Äë"), Decode("adow", "îWÊ\u001C1\u0099£¥;ò_ö\u00916"), Decode("÷\u0092\u009Dæ", "µ:\u001D®|\u008CKã\\\u0098ûú*"), Decode("\u000C\u0017\u001Ab", "\u009DÔ¼\u0011M7\u000B0î%}"),
			Decode("ó\u0096\u0099ì", ">·ýËÁ\u0014SÎ"), Decode("YLw\u0013", "¹m}pã8\u0002w\u008A"), Decode("\u0097\u0097\u00ADª»Ó", "")
		};

		private static readonly Regex EmailRegex = new Regex(Decode("÷ëèÿè\u0096²÷\u009BØÂÏÐY'O=|\u0003\u0007j\u0013\u001F\u0014\u0013t:\u0006C\u000FL®³¼Å´\u008F\u0087ôà\u0083ä\u008A¶ó\u009FÜÞÃ/T;?B\u000Bwr\u0017\u001B)b,mIR_$«®¤½À\u008Dñð\u0095å§à®\u0086\u0099ÛÜ\u008A×\"", "\u009FQ©\u000F[>ßvhÉ"));

		public static readonly char[] WordSeparators = new char[]
		{
			' ', '\r', '\n', '`', '‘', '’', '“', '”', '.', '_',
			'/', '\\', '=', '+', '&', '#', '^', '*', '?', '(',
			')', '~', '|', '[', ']', '{', '}', ';', ':', '<',
			'>', ',', '!', '@', '$', '%', '"', '\''
		};

		/// <summary>
		/// Selects the CompareTokens branch; because it is readonly and false, the relaxed branch
		/// is the one used.
		/// </summary>
		private static readonly bool StrictNumericOrder = false;

		/// <summary>
		/// Characters that SeparateNumbers turns into spaces between digits.
		/// </summary>
		private static string NumberSeparatorChars = Decode("", "");

		private static readonly string ExtraChars = Decode("", "");

		/// <summary>
		/// Alternating source and target characters read in pairs by InitFoldingMap.
		/// </summary>
		private static readonly string FoldingPairs = string.Concat(new string[]
		{
			Decode("\r\u0095\u001Abèpû~ÂLÓXª,¹2´\0\u0087\u0016\u0096èeæxôKÂ", ""),
			Decode("", ""),
			Decode("ƍòƙÀƭÎƱÞǍ¨Ǚºǭ\u0084ǡ\u0091ǭ`ĘwČEİKĬYŘ/Ō?ŀ\u0001Ō\u0013ŘåƬøưö", ""),
			Decode("ć\\ė*ŧ8ŷ6ŗ\u0004Ň\u0012ƷãƧüƦÎƖßƆ\u00ADǶ£Ɩ±Ʀ\u0087ƶ\u0097ŇfŇxŔJŠ\\Ŵ/", ""),
			Decode("Ƌ¤ƃ¶Ƴ\u0088ƻ\u0087ƫvŒ`łSź]ŪOĢ9Ĳ,ĺ\u0012Ċ\0Ē÷ǢåǺëǔÙǀÏƴ¿Ƹ¯ƥ\u009DƑ\u0088", "åæ\u0013ä)4¬\u0096àú>è¼1{o¥s"),
			Decode("ǗÈǇºŕ¨Ŵ³œ\u009FĿ\u0099ǐnǜzǈVǼDǠJƜ8ƈ.ƙ\u0008ȩ\u0005ϒä̡ö̴É̇ÆͺÒ̉²͂°", "")
		});

		/// <summary>
		/// Shared comparer instance for sorting strings with NaturalCompare.
		/// </summary>
		public static readonly NaturalStringComparer NaturalComparer = new NaturalStringComparer();

		private static readonly string InvalidFileNameChars = Decode("I1NQ½µ®ë¼", "´~¢\u0090");

		private static readonly string StrictInvalidFileNameChars = Decode("", "5£[lC\u0094Ç\u0089|²");

		/// <summary>
		/// Characters that EncodeUrl keeps as is and that strict IsUrl accepts.
		/// </summary>
		private static readonly string UrlSafeChars = string.Concat(Decode("\0\n\u000C\u0012\u0018\",:0ÊÌÂØÒìúàêì\u0092\u0098\u0082\u008Cº°ª\u0096\u009Ceiq}EAY]U)!=5\u0011\u0019\u001D\u0005\tñýåáÙÝ\u009E\u0084\u008EðþäîèÞÔÙÕ\\t+7 \u0005vi{cmvpvLFXVºµ", ""), Decode("3", "5__\"["));

		private static readonly string UrlReservedChars = Decode("ÏáÜ\u0088", "!\u0094:£\u0080ÁÙò");

		/// <summary>
		/// Prefixes that make IsUrl return true at once. They are compared with lower-cased input,
		/// so only lower-case entries can match.
		/// </summary>
		private static readonly string[] KnownUrlPrefixes = new string[]
		{
			Decode("", ""), Decode("", "ÚË-ÖæË\u009Fë"), Decode("", "§ùßQ\u0004ñ«")
		};

		/// <summary>
		/// IComparer wrapper that passes each comparison to NaturalCompare, for use with Sort or
		/// sorted collections.
		/// </summary>
		public class NaturalStringComparer : IComparer<string>
		{
			public int Compare(string first, string second)
			{
				return NaturalCompare(first, second);
			}
		}
	}
}
