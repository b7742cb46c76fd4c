/*
 * Sorts single characters into sets and uses them to decide where a run of text may be split into
 * lines. The sets cover break-after punctuation, separators, non-breaking spaces, characters that
 * may not end or start a line, and CJK ideograph ranges. A static constructor fills every hash set
 * once, from a fixed punctuation array and from strings built by Decode; after that the shown code
 * only reads them. CanBreakAfter combines IsBreakable, IsSeparator and the no-line-start and
 * no-break-around sets, and GetLineUpToBreak walks the text calling it to cut off a prefix. Other
 * helpers count words, strip characters and test RichTextKit line-break classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Topten.RichTextKit;
namespace WelreLio.SkiaCommon {
	/// <summary>
	/// Helper class to calculate opportunities to break a string of text into individual lines.
	/// </summary>
	public static class LineBreaking {
		static HashSet<char> breakAfterChars = new HashSet<char>();
		/// <summary>
		/// The static constructor adds each of these to both breakAfterChars and whitespaceChars,
		/// so a comma or hyphen also counts as whitespace for IsWhitespace, ContainsWhitespace and
		/// CountWords.
		/// </summary>
		static char[] breakAfterCharList = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };
		static HashSet<char> nonBreakingSpaceChars = new HashSet<char>();
		/// <summary>
		/// Static field initializers run in textual order before the static constructor body, so
		/// every decoded string is ready when the constructor loops over it.
		/// </summary>
		static readonly string NonBreakingSpaces = Decode("ek\ffl\u0001>", "ek\u000Cfl\u0001>") + '\u00A0';
		static HashSet<char> multiWhitespaceChars = new HashSet<char>();
		static readonly string MultiWhitespaces = Decode("á⃔", "\u0091ëº\u008E:[ÛÉÃ");
		static HashSet<char> separatorChars = new HashSet<char>();
		static readonly string Separators = Decode("ª\u00988", "@&\u0006\u001Enì\u001B\u009C©¹Á?-m");
		static HashSet<char> specialChars = new HashSet<char>();
		static readonly string Specials = Decode("â\u008A£", "");
		static HashSet<char> whitespaceChars = new HashSet<char>();
		static HashSet<char> nonBreakingChars = new HashSet<char>();
		static HashSet<char> spaceChars = new HashSet<char>();
		static readonly string Spaces = Decode("`j}\u205F\u202D‹‱", "|ÔÙ#\u0002\u00938¾O¹6×\u009Ba-a\u0081");
		static HashSet<char> noBreakAfterChars = new HashSet<char>();
		static readonly string NoBreakAfter = Decode("\u0008\u001B\u0099äÿhtさのでぼどゔゑんﻌﻇﾧﾢ\uFFBFﾃ￤ＧＨ", "") + Decode("`\u0014-þÁLP⁌よろも゛よゾﺞﻨﻣﾷﾝﻸﻣﻢﻙﻔﻏﺶﺽ﹉", "$÷î=.Ê\u0018¡«\u0081ÎÝ\u00AD\u009E") + Decode("\u001C`９そじそげにぼにぬ゜¯\u00AD\uFFC96", "Æ3\u0010*j¯s");
		static HashSet<char> noLineStartChars = new HashSet<char>();
		static readonly string NoLineStart = Decode("OPU¯¤«£\u00A0ûÐ\u0016\u000Buîò\u20F7\u20FF⃟⇯⋅・\u3000《〖。〉〻ﹶ\uFE6F［ｃｍｈ｟ｑｪｱｩｦﾁﾺￓￋ", "¥÷öÙß£\u0080\"") + Decode("º\u008B\u0085\u009E\u008D\u0085ú\u0091®xV\u20FB\u20FBÖÚ'\u202E3〛〣〮〱〣〴くう﹢﹨﹒﹔︾︤︮ﻐﻞﻄﻎﻇﻼﻱﾵﾲￎￇￊￌ\uFFC1ﻓﻔﻉﻆ︼﹉﹒﹀Ｃｹｱｗ", "Jk©<©f\u0089_1\u0003ºOÑ") + Decode("\u009Fàﾙマホヒロヨヿレル〛,0ｹ\u009B", "\u008CáùN ") + Decode("ヾヴロスゼゃりゝヸァガシスカん〭〰〿テチレ〕〘〣〥〧〯\u3130ㄶㄼㄦㄨㄖㄜㄆ\u3100ㇹㇽㇵ\u31E9㇡㇝㇕〴〃", "ë\u00087×2(\u00A0") + Decode("\u20CFう\u20FEヨ", "q\u0008\u0004bi") + Decode("ßÇÏÕ⃀$⁌2⁑\0\u206E", "Ç±×\u008Fê\u001C¿Þé") + Decode("リ〙%\u001D\u0001", "]ãwX\u009B°EÇ\u0082") + Decode("〙\u000C", "з");
		static HashSet<char> noBreakAroundChars = new HashSet<char>();
		static readonly string NoBreakAround = Decode("⁂そぁぉ", "\u001EäÑ\u0092´úK´W");
		static readonly string ExtraChars = Decode("\u20CB⃀", "ó·Kèã");
		/// <summary>
		/// Inclusive start/end pairs: even indexes hold starts and odd indexes hold ends, read two
		/// at a time by IsCjkIdeograph.
		/// </summary>
		static readonly uint[] cjkRanges = new uint[] {
			0x4E00, 0x62FF,
			0x6300, 0x77FF,
			0x7800, 0x8CFF,
			0x8D00, 0x9FFF,
			0x3400, 0x4DBF,
			0x20000, 0x215FF,
			0x21600, 0x230FF,
			0x23100, 0x245FF,
			0x24600, 0x261FF,
			0x26200, 0x283FF,
			0x28400, 0x2A6DF,
			0x2A700, 0x2B73F,
			0x2B740, 0x2B81F,
			0x2B820, 0x2CEAF,
			0x2CEB0, 0x2EBEF,
			0xF900, 0xFAFF
		};
		/// <summary>
		/// A character can land in several sets: each non-breaking space also goes into
		/// whitespaceChars and nonBreakingChars, and each separator also goes into
		/// nonBreakingChars.
		/// </summary>
		static LineBreaking() {

			foreach (var ch in breakAfterCharList) {
				breakAfterChars.Add(ch);
				whitespaceChars.Add(ch);
			}

			foreach (var ch in NonBreakingSpaces) {
				nonBreakingSpaceChars.Add(ch);
				whitespaceChars.Add(ch);
				nonBreakingChars.Add(ch);
			}

			foreach (var ch in MultiWhitespaces) {
				multiWhitespaceChars.Add(ch);
			}

			foreach (var ch in Separators) {
				separatorChars.Add(ch);
				nonBreakingChars.Add(ch);
			}

			foreach (var ch in Specials) {
				specialChars.Add(ch);
			}

			foreach (var ch in NoBreakAfter) {
				noBreakAfterChars.Add(ch);
			}

			foreach (var ch in NoLineStart) {
				noLineStartChars.Add(ch);
			}

			foreach (var ch in NoBreakAround) {
				noBreakAroundChars.Add(ch);
			}

			foreach (var ch in Spaces) {
				spaceChars.Add(ch);
			}
		}

		/// <summary>
		/// Only the first four characters of key are read; their sum, cast to char, is the seed.
		/// The % binds tighter than ^, so character i is XORed with (seed + 7*i) % 255, a mask from
		/// 0 to 254 that alters only the low byte. For example, seed 100 and i = 2 give mask 114.
		/// </summary>
		private static string Decode(string text, string key) {
			var seed = (char)(key[0] + key[1] + key[2] + key[3]);
			var result = text.ToCharArray();
			for (int i = 0; i < result.Length; i++) {
				result[i] = (char)(result[i] ^ (seed + i * 7) % 255);
			}
			return new string(result);
		}
		/// <summary>
		/// Keeps every character for which IsZeroWidth is false, in its original order.
		/// </summary>
		public static string RemoveZeroWidthChars(string text) {
			var sb = new System.Text.StringBuilder();
			foreach (var ch in text) {
				if (!IsZeroWidth(ch)) {
					sb.Append(ch);
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// The index is clamped only from above, and '\0' marks a missing neighbour. For example,
		/// "ab" with index 5 becomes 2, giving before 'b' and after '\0'.
		/// </summary>
		public static void GetCharsAround(string text, int index, out char before, out char after) {
			index = Math.Min(index, text.Length);
			if (index == 0) {
				before = '\0';
			} else
				before = text[index - 1];

			if (index < text.Length) {
				after = text[index];
			} else
				after = '\0';
		}

		public static bool IsSpace(char ch) {
			if (ch == 0) return false;
			return spaceChars.Contains(ch);
		}

		/// <summary>
		/// A word character is anything that is not '\0', a break-after character, a non-breaking
		/// space, a separator or a code in U+F000–U+F8FF, which lies in the Private Use Area.
		/// </summary>
		public static bool IsWordChar(char ch) {
			if (ch == 0) return false;
			return !breakAfterChars.Contains(ch)
				&& !nonBreakingSpaceChars.Contains(ch)
				&& !separatorChars.Contains(ch)
			    && !(ch >= 0xf000 && ch <= 0xf8ff);
		}

		/// <summary>
		/// The separator test comes before the checks on next, so a breakable separator allows a
		/// break even when the following character may not start a line.
		/// </summary>
		public static bool CanBreakAfter(char ch, char next) {
			if (!IsBreakable(ch)) {
				return false;
			}

			if (IsSeparator(ch)) {
				return true;
			}


			if (noLineStartChars.Contains(next)) {
				return false;
			}

			if (noBreakAroundChars.Contains(next))
				return false;
			return true;
		}

		/// <summary>
		/// Position is clamped to 1..Length-1. When scanning backward, a breakable non-separator at
		/// position is skipped. The scan then stops at the first j where CanBreakAfter holds and
		/// text before j is not all whitespace, and returns text through j. For "ab cd" scanning
		/// backward from 3: 'c' fails, then ' ' at 2 passes with prefix "ab", so the result is "ab
		/// ". A forward scan that reaches Length returns the whole text. Reaching 0 sets
		/// forcedBreak and cuts at position, except for a single breakable character.
		/// </summary>
		public static string GetLineUpToBreak(string text, int position, bool backward, out bool forcedBreak) {
			forcedBreak = false;

			if (position < 1)
				position = 1;
			if (position >= text.Length)
				position = text.Length - 1;

			if (backward && position > 1 &&
				(!IsSeparator(text[position])
				&& IsBreakable(text[position]))) {
				position--;
			}

			var j = position;
			while (j < text.Length && j > 0) {
				char chNext = '\0';
				if (j + 1 < text.Length) {
					chNext = text[j + 1];
				}
				var canBreak = CanBreakAfter(text[j], chNext);
				if (backward) {
					if (canBreak && text.Substring(0, j).Trim().Length > 0)
						break;
					--j;
				} else {
					if (canBreak && text.Substring(0, j).Trim().Length > 0)
						break;
					++j;
				}
			}
			if (j == text.Length) {
				return text;
			}
			if (j == 0) {
				forcedBreak = true;
				if (text.Length == 1 && IsBreakable(text[0])) {
					forcedBreak = false;
				}
				return text.Substring(0, position + 1);
			}
			return text.Substring(0, j + 1);
		}



		/// <summary>
		/// Returns true only if no character fails the per-character separator test.
		/// </summary>
		public static bool IsSeparator(string text) {
			foreach (var ch in text) {
				if (!IsSeparator(ch)) return false;
			}
			return true;
		}

		public static bool IsSeparator(char ch) {
			return separatorChars.Contains(ch);
		}

		public static bool IsSpecialChar(char ch) {
			return specialChars.Contains(ch);
		}
		public static bool IsNonBreakingSpace(char ch) {
			return nonBreakingSpaceChars.Contains(ch);
		}

		/// <summary>
		/// The character must be in the break-after list or a CJK range, and in neither
		/// noBreakAfterChars nor noBreakAroundChars.
		/// </summary>
		public static bool IsBreakable(char ch) {
			if (breakAfterChars.Contains(ch) ||
				IsCjkIdeograph(ch)) {
				if (
					!noBreakAfterChars.Contains(ch)
					&& !noBreakAroundChars.Contains(ch))
						return true;
			}
			return false;
		}

		// Test whether a character is a CJK character
		public static bool IsCjk(char ch) {
			return IsCjkIdeograph(ch);
		}
		/// <summary>
		/// Linear scan over the range pairs, with both bounds inclusive.
		/// </summary>
		public static bool IsCjkIdeograph(char ch) {
			for (int i = 0; i < cjkRanges.Length; i += 2) {
				var de = ch;
				if (de >= cjkRanges[i] && de <= cjkRanges[i + 1]) {
					return true;
				}
			}
			return false;
		}

		public static bool IsMultiWhitespace(char ch) {
			return multiWhitespaceChars.Contains(ch);
		}
		public static bool IsWhitespace(char ch) {
			return whitespaceChars.Contains(ch);
		}
		public static bool IsNonBreaking(char ch) {
			return nonBreakingChars.Contains(ch);
		}

		/// <summary>
		/// The GL, AL, PO and PR cases return the same false as the default, so only the seven
		/// classes listed first count as zero-width.
		/// </summary>
		public static bool IsZeroWidth(char ch) {
			switch (ch.GetLineBreakClass()) {
				case LineBreakClass.ZW:
				case LineBreakClass.CL:
				case LineBreakClass.CP:
				case LineBreakClass.EX:
				case LineBreakClass.IS:
				case LineBreakClass.SY:
				case LineBreakClass.WJ:
					return true;
				case LineBreakClass.GL:
				case LineBreakClass.AL:
				case LineBreakClass.PO:
				case LineBreakClass.PR:

					return false;
			}
			return false;
		}

		public static bool IsBreakAfterClass(char ch) {
			switch (ch.GetLineBreakClass()) {
				case LineBreakClass.BA:
				case LineBreakClass.HY:
					return true;
			}
			return false;
		}

		/// <summary>
		/// A word starts at a non-whitespace character and runs until whitespace that is not in
		/// multiWhitespaceChars. Setting i to j - 1 makes the loop's increment resume at the
		/// character that ended the word.
		/// </summary>
		public static int CountWords(string text) {
			var count = 0;
			for (int i = 0; i < text.Length; i++) {
				if (!IsWhitespace(text[i])) {
					int j;
					for (j = i; j < text.Length; j++) {
						var c = text[j];
						if (IsWhitespace(c) && !IsMultiWhitespace(c))
							break;
					}
					count++;
					i = j - 1;
				}
			}
			return count;
		}
		public static bool ContainsWhitespace(string text) {
			foreach (char ch in text) {
				if (IsWhitespace(ch))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Drops every character in nonBreakingSpaceChars and keeps the rest in order.
		/// </summary>
		public static string RemoveNonBreakingSpaces(string text) {
			var sb = new System.Text.StringBuilder();
			foreach (var ch in text) {
				if (!IsNonBreakingSpace(ch)) {
					sb.Append(ch);
				}
			}
			return sb.ToString();
		}
	}
}
namespace Topten.RichTextKit {
	/// <summary>
	/// Byte-backed. First and Last alias OP and SP to bound the contiguous range 0–22, while XX
	/// (255) lies outside it.
	/// </summary>
	enum LineBreakClass : byte {
		OP = 0,
		BA = 1,
		HY = 2,
		ZW = 3,
		CL = 4,
		CP = 5,
		EX = 6,
		IS = 7,
		SY = 8,
		WJ = 9,
		GL = 10,
		AL = 11,
		PO = 12,
		PR = 13,
		QU = 14,
		NS = 15,
		NU = 16,
		ID = 17,
		IN = 18,
		B2 = 19,
		BB = 20,
		CM = 21,
		SP = 22,
		First = OP,
		Last = SP,
		XX = 255
	}
}
