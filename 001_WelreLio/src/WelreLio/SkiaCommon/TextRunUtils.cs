/*
 * Sorts characters into lookup sets and uses them to find line breaks, count words and strip
 * characters from text. The static constructor builds each character string, some through Decode.
 * It then copies every character into one or more hash sets. The one-line predicates read those
 * sets. CanBreakBetween builds on IsBreakOpportunity, and GetEllipsizedText walks the text calling
 * CanBreakBetween at each position. The sets are filled once and only read afterwards.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Topten.RichTextKit;

namespace WelreLio.SkiaCommon
{
	/// <summary>
	/// Collection of utility methods for rendering text run.
	/// </summary>
	public static class TextRunUtils
	{
		/// <summary>
		/// Filled from separatorChars. A character here is a break opportunity unless it is also in
		/// cannotEndLineSet or inseparableSet.
		/// </summary>
		static HashSet<char> wordSeparatorSet;

		static char[] separatorChars;

		static HashSet<char> nonBreakingSpaceSet;

		static readonly string nonBreakingSpaceChars;

		static HashSet<char> wordJoinerSet;

		static readonly string wordJoinerChars;

		static HashSet<char> breakingSpaceSet;

		static readonly string breakingSpaceChars;

		static HashSet<char> markerSet;

		static readonly string markerChars;

		/// <summary>
		/// The union of separatorChars and nonBreakingSpaceChars. CountWords and
		/// ContainsWordBoundary read it.
		/// </summary>
		static HashSet<char> wordBoundarySet;

		/// <summary>
		/// The union of the non-breaking and breaking space characters, read by IsAnySpace.
		/// </summary>
		static HashSet<char> spaceSet;

		static HashSet<char> currencySymbolSet;

		static readonly string currencySymbolChars;

		static HashSet<char> cannotEndLineSet;

		static readonly string cannotEndLineChars;

		static HashSet<char> cannotStartLineSet;

		static readonly string cannotStartLineChars;

		static HashSet<char> inseparableSet;

		static readonly string inseparableChars;

		/// <summary>
		/// Flat list of inclusive start and end code-point pairs, read two at a time by IsCjk.
		/// </summary>
		static readonly uint[] cjkRanges;

		static TextRunUtils()
		{
			wordSeparatorSet = new HashSet<char>();
			separatorChars = new char[] { '\x0020', '-', ';', ',', ':', '\u2013', '—', '、', '。' };

			nonBreakingSpaceSet = new HashSet<char>();
			// The no-break space U+00A0 is appended after the decoded characters, so it is always
			// in this set.
			nonBreakingSpaceChars = Decode(".,،।॥ꣻ:՝·;：፡", "ÔGOà<\u0017\u008AK") + "\u00A0";

			wordJoinerSet = new HashSet<char>();
			wordJoinerChars = Decode("Æ\u20F1", "x¡[l/\u0018fÁÏ®¹é");

			breakingSpaceSet = new HashSet<char>();
			breakingSpaceChars = Decode("JxØ", "ï#\u008AÌódßR");

			markerSet = new HashSet<char>();
			markerChars = Decode("~\u0006\u001F", "ñvytMý");

			wordBoundarySet = new HashSet<char>();
			spaceSet = new HashSet<char>();

			currencySymbolSet = new HashSet<char>();
			currencySymbolChars = Decode("åíø⃜₠₦₼", "úÝð¸é%F15óÏ");

			cannotEndLineSet = new HashSet<char>();
			// The characters are the concatenation of three Decode results, each decoded with its
			// own key.
			cannotEndLineChars = Decode("+>¾\u0081\u009C\u0015\u001Bえきあせがぷぼぬ︡︤ﾂﾅﾚ\uFFA0\uFFF9ｈｕ", "£ã+\\n") + Decode(")Stµ¸\u0003\t\u2007〱おか\u3040ぁぁ﹗︳︪ｰＤﺳﺺﺭﺠﺟﺖﻱﻴﻱ", "§æÄ\u00ADf\n\u009E") + Decode("SÙￒやゟゔォアィアプフèôﾂO", "=²¡&°°óE\u0004\n½");

			cannotStartLineSet = new HashSet<char>();
			cannotStartLineChars = Decode("çèý÷ÌÓËÈ£{¯¤¬\u0005\u000B‐‖\u2004ⅆ≺げじぢのぺちっﻞﻗﾓﾛﾥ\uFFA0ﾧﾹﾲ\uFFD9\uFFD1ￎ\uFFD9￢ﾻﾳ", "WÖm+\u001D¥d\u0096æ\u008C7àà½©Å\u0080") + Decode("Û+%>-%\u001AqN\u0098ö⁛⁛vzF⁉Rへもめゐむゕエェﺁﺉﺍﻵﺝﺅﺉﺱﺽﺥﺡﺦ﹜﹑５２ＮＧＪＬＡﹳﹴ﹩﹦﹟︨︭︡｀\uFFD8ￖ\uFFF6", "\u0008D°ý\u008F") + Decode("(Uｒ〃〔〯〦〽〨すぐけr~＃Ñ", "hæiHúB\u0086\u0016°") + Decode("びにだ。〉〔〟〖々〮〱〼「〜〆ザソぃおそへァガシスカビㆼㆢㆨ㆒㆜㆚ㆀㆊㅼㅲㅨㅢㅜㅚㅐㅊスヸ", "~ã^PºM{í(") + Decode("⃦そ‖【", "_îs5Éyb·\u0098") + Decode("úìòú⃝È₨Ö₵%⁅", "ëÔ©[Ç") + Decode("サごfXF", "ùÞ\u000Ff@q\u0013^Ù") + Decode("ガ\u009B", "o²\u0082\n_Ëò§");

			inseparableSet = new HashSet<char>();
			inseparableChars = Decode("₴カカん", "Õ-þ\u008F}$\\");

			cjkRanges = new uint[] {
						0x04E00, 0x062FF,
						0x06300, 0x077FF,
						0x07800, 0x08CFF,
						0x08D00, 0x09FFF,
						0x03400, 0x04DBF,
						0x20000, 0x215FF,
						0x21600, 0x230FF,
						0x23100, 0x245FF,
						0x24600, 0x260FF,
						0x26100, 0x275FF,
						0x27600, 0x290FF,
						0x29100, 0x2A6DF,
						0x2A700, 0x2B73F,
						0x2B740, 0x2B81F,
						0x2B820, 0x2CEAF,
						0x2CEB0, 0x2EBEF,
						0x0F900, 0x0FAFF,
					};

			// Each loop copies a string's characters into its sets. A character may land in
			// several sets, and HashSet.Add ignores duplicates within one set.
			foreach (var b in separatorChars)
			{
				wordSeparatorSet.Add(b);
				wordBoundarySet.Add(b);
			}

			foreach (var b in nonBreakingSpaceChars)
			{
				nonBreakingSpaceSet.Add(b);
				wordBoundarySet.Add(b);
				spaceSet.Add(b);
			}

			foreach (var c in wordJoinerChars)
			{
				wordJoinerSet.Add(c);
			}

			foreach (var c in breakingSpaceChars)
			{
				breakingSpaceSet.Add(c);
				spaceSet.Add(c);
			}

			foreach (var c in markerChars)
			{
				markerSet.Add(c);
			}

			foreach (var c in cannotEndLineChars)
			{
				cannotEndLineSet.Add(c);
			}

			foreach (var c in cannotStartLineChars)
			{
				cannotStartLineSet.Add(c);
			}

			foreach (var c in inseparableChars)
			{
				inseparableSet.Add(c);
			}

			foreach (var c in currencySymbolChars)
			{
				currencySymbolSet.Add(c);
			}
		}

		/// <summary>
		/// Keeps only the characters that IsMarkSeparatorOrPunctuation rejects, so "a-b, c" becomes
		/// "abc".
		/// </summary>
		public static string StripMarksAndPunctuation(string text)
		{
			var sb = new StringBuilder();

			foreach (var c in text)
			{
				if (!IsMarkSeparatorOrPunctuation(c))
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}


		/// <summary>
		/// The seed is the sum of the first four key characters, cast to char, so the key needs at
		/// least four characters. Character i is XORed with (seed + 7i) % 255, so the mask stays
		/// within 0 to 254. For example, with a seed of 10, characters 0, 1 and 2 are XORed with
		/// 10, 17 and 24.
		/// </summary>
		private static string Decode(string encoded, string key)
		{
			char n = (char)(key[0] + key[1] + key[2] + key[3]);
			var chars = encoded.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)(chars[i] ^ ((n + i * 7) % 255));
			}
			return new string(chars);

		}

		/// <summary>
		/// The index is clamped only from above, and '\0' stands for "no character". For "ab",
		/// index 0 gives '\0' and 'a', and index 5 becomes 2, giving 'b' and '\0'. A negative index
		/// throws.
		/// </summary>
		public static void GetSurroundingChars(string text, int index, out char before, out char after)
		{
			index = Math.Min(index, text.Length);

			if (index == 0)
				before = '\0';
			else
				before = text[index - 1];

			if (index < text.Length)
				after = text[index];
			else
				after = '\0';
		}

		public static bool IsCurrencySymbol(char c)
		{
			// Rejects the '\0' sentinel before the set lookup.
			if (c == '\0')
			{
				return false;
			}


			return currencySymbolSet.Contains(c);
		}

		public static bool IsVisibleChar(char c)
		{
			if (c == '\0')
			{
				return false;
			}

			// Separator and space characters count as invisible, so ' ' and '-' both return false,
			// as does anything in U+F000 to U+F8FF.
			return !wordSeparatorSet.Contains(c) &&
				!nonBreakingSpaceSet.Contains(c) &&
				!breakingSpaceSet.Contains(c) &&
				(c < 0xF000 || c > 0xF8FF);
		}

		/// <summary>
		/// Whether a line may break between two characters.
		/// </summary>
		/// <returns></returns>
		public static bool CanBreakBetween(char c, char next)
		{
			if (IsBreakOpportunity(c))
			{
				// After a break opportunity that is not a breaking space, a break is refused if
				// next cannot start a line or is inseparable. After a breaking space, next is not
				// checked.
				if (IsBreakingSpace(c) == false)
				{
					if (cannotStartLineSet.Contains(next) || inseparableSet.Contains(next))
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Get valid ellipsized text.
		/// </summary>
		/// <param name="text">The text to shorten.</param>
		/// <param name="index">Index in the string where the search starts.</param>
		/// <param name="backwards">Searches backwards if true, otherwise forwards.</param>
		/// <param name="noBreakFound">True if no break position was found.</param>
		/// <returns>valid substring</returns>
		public static string GetEllipsizedText(string text, int index, bool backwards, out bool noBreakFound)
		{
			noBreakFound = false;

			// Index is clamped to 1 through Length - 1. For one-character text the second clamp
			// makes it 0, so the loop never runs and the x == 0 branch returns the whole text.
			if (index < 1)
			{
				index = 1;
			}

			if (index >= text.Length)
			{
				index = text.Length - 1;
			}

			// When searching backwards from a break opportunity that is not a breaking space, the
			// search starts one character earlier. This only happens when index is above 1.
			if (backwards && index > 1 && IsBreakingSpace(text[index]) == false)
			{
				if (IsBreakOpportunity(text[index]))
				{
					index--;
				}
			}

			var x = index;

			// The loop stops at the first x where a break is allowed between text[x] and the next
			// character ('\0' past the end), provided the text before x is not all whitespace.
			// Reaching 0 or Length also ends the search.
			while (x < text.Length && x > 0)
			{
				var d = '\0';

				if (x + 1 < text.Length)
				{
					d = text[x + 1];
				}

				if (CanBreakBetween(text[x], d) && text.Substring(0, x).Trim().Length > 0)
				{
					break;
				}

				if (backwards)
				{
					x--;
				}
				else
				{
					x++;
				}
			}


			// Only a forward search can reach Length, and then the text is returned whole.
			if (x == text.Length)
			{
				return text;

			}
			else if (x == 0)
			{
				// A backwards search that found nothing returns the prefix through index and sets
				// the flag. The exception is a single character that is itself a break
				// opportunity.
				noBreakFound = true;

				if (text.Length == 1 && IsBreakOpportunity(text[0]))
				{
					noBreakFound = false;
				}

				return text.Substring(0, index + 1);
			}

			// The result includes the break character. If the break is found at x = 2, three
			// characters are returned.
			return text.Substring(0, x + 1);
		}

		public static bool IsBreakingSpace(string text)
		{
			// Every character must be a breaking space, so an empty string returns true.
			foreach (var _ in text)
			{
				if (IsBreakingSpace(_) == false)
				{
					return false;
				}
			}

			return true;
		}

		public static bool IsBreakingSpace(char c)
		{
			return breakingSpaceSet.Contains(c);
		}

		public static bool IsMarkerChar(char c)
		{
			return markerSet.Contains(c);
		}

		public static bool IsNonBreakingSpace(char c)
		{
			return nonBreakingSpaceSet.Contains(c);
		}

		public static bool IsBreakOpportunity(char c)
		{
			// A character is a break opportunity if it is a separator or CJK, and it is in neither
			// cannotEndLineSet nor inseparableSet.
			if (wordSeparatorSet.Contains(c) ||
												IsCjk(c))
			{
				if (!cannotEndLineSet.Contains(c))
				{
					return !inseparableSet.Contains(c);

				}
			}

			return false;
		}

		public static bool IsCjkChar(char c)
		{
			return IsCjk(c);
		}

		/// <summary>
		/// CJK characters ref: https://www.unicode.org/faq/han_cjk.html#6
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static bool IsCjk(char c)
		{
			var ranges = cjkRanges;
			// Linear scan with both range ends inclusive. '中' (U+4E2D) falls in the first pair,
			// 0x4E00 to 0x62FF.
			for (var i = 0; i < ranges.Length; i += 2)
			{
				var x = (uint)c;
				if (x >= ranges[i] && x <= ranges[i + 1]) return true;
			}

			return false;
		}

		public static bool IsWordJoiner(char c)
		{
			return wordJoinerSet.Contains(c);
		}

		public static bool IsWordBoundary(char c)
		{
			return wordBoundarySet.Contains(c);
		}

		public static bool IsAnySpace(char c)
		{
			return spaceSet.Contains(c);
		}

		public static bool IsMarkSeparatorOrPunctuation(char c)
		{
			// Returns true for the three mark categories, the three separator categories, and
			// connector, dash, open, close and other punctuation. Initial-quote and final-quote
			// punctuation, symbols and letters return false.
			var category = CharUnicodeInfo.GetUnicodeCategory(c);

			if (category == UnicodeCategory.NonSpacingMark ||
								category == UnicodeCategory.SpacingCombiningMark ||
								category == UnicodeCategory.EnclosingMark ||
								category == UnicodeCategory.SpaceSeparator ||
								category == UnicodeCategory.LineSeparator ||
								category == UnicodeCategory.ParagraphSeparator ||
								category == UnicodeCategory.ConnectorPunctuation)
			{
				return true;
			}
			else if (category == UnicodeCategory.DashPunctuation ||
							   category == UnicodeCategory.OpenPunctuation ||
							   category == UnicodeCategory.ClosePunctuation ||
							   category == UnicodeCategory.OtherPunctuation)
			{
				return true;
			}

			return false;
		}

		public static bool IsCasedLetter(char c)
		{
			// Titlecase and other letter categories return false.
			var category = CharUnicodeInfo.GetUnicodeCategory(c);

			// LetterUppercase or LetterLowercase
			return category == UnicodeCategory.UppercaseLetter || category == UnicodeCategory.LowercaseLetter;
		}

		public static int CountWords(string text)
		{
			int x = 0;
			for (var i = 0; i < text.Length; i++)
			{
				// Each run that starts at a non-boundary character counts as one word. A boundary
				// character that is also a word joiner does not end the run. Setting i to n - 1
				// resumes the scan at the boundary that ended the run. Text that is empty or all
				// boundary characters returns 0.
				if (IsWordBoundary(text[i]) == false)
				{
					var n = i;
					for (; n < text.Length; n++)
					{
						var d = text[n];

						if (IsWordBoundary(d) && IsWordJoiner(d) == false) break;
					}
					x++;

					i = n - 1;
				}
			}

			return x;
		}

		public static bool ContainsWordBoundary(string text)
		{
			foreach (var e in text)
			{
				// Returns at the first boundary character found.
				if (IsWordBoundary(e))
				{
					return true;
				}
			}

			return false;
		}

		public static string RemoveNonBreakingSpaces(string text)
		{
			StringBuilder sb = new StringBuilder();

			foreach (var _ in text)
			{
				// Drops every character in nonBreakingSpaceSet, including U+00A0.
				if (IsNonBreakingSpace(_) == false)
				{
					sb.Append(_);
				}
			}

			return sb.ToString();
		}
	}

}
