/*
 * Classifies characters for line breaking, word counting and bidirectional handling, and splits
 * text at a break point. Static field initializers build the character strings through Unscramble,
 * then the static constructor copies them into lookup sets, and some characters land in several
 * sets: spaces go into SpaceChars, WordSeparatorChars and WhitespaceChars. The predicates read
 * only those sets, the CJK range table or the RichTextKit bidi class. SplitAtBreak builds on
 * IsBreakChar and CanBreakAt to walk from a position to a usable break.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WelreLio.SkiaCommon
{
	public static class TextTools
	{
		private static HashSet<char> BreakChars = new HashSet<char>();

		private static char[] BreakCharList = new char[] { ' ', '-', ';', ',', ':', '–', '—', '、', '。' };

		private static HashSet<char> SpaceChars = new HashSet<char>();

		private static readonly string SpaceText = Unscramble("‽‰′\u009D\u0086$5s\u0019CCK+Z©¢¸µÀ\u009B\u0086ïæ¹´\u008C«åßËÑÖ>'.8!‶‸", "") + "\u00A0";

		private static HashSet<char> WordJoinerChars = new HashSet<char>();

		private static readonly string WordJoinerText = Unscramble("X\u209F", "Z%Ø'\u0089ä\u00833");

		private static HashSet<char> NewlineChars = new HashSet<char>();

		private static readonly string NewlineText = Unscramble("\u0019Iç", "#Ú\u0018#\u0010");

		private static HashSet<char> SymbolChars = new HashSet<char>();

		private static readonly string SymbolText = Unscramble("°ÄÝ", "5\u00A0\u000F³}\u000FõDq$Gu");

		private static HashSet<char> WordSeparatorChars = new HashSet<char>();

		private static HashSet<char> WhitespaceChars = new HashSet<char>();

		private static HashSet<char> DirectionalChars = new HashSet<char>();

		private static readonly string DirectionalText = Unscramble("\u0011yl\u2068“\u202A†", "");

		private static HashSet<char> NoBreakAfterChars = new HashSet<char>();

		private static readonly string NoBreakAfterText = Unscramble("\u0017\u0012âíøq\u007Fぬちまぷゐん\u3098よﻅﻸﾮﾹﾶﾄﾝＬＱ", "\u000C¢<Ht") + Unscramble("*Rk´»\u0002\u000E\u2006〲かいぁあ\u3040﹐︲︩ｱￛﺲﺹﺬﺧﺞﺕﻰﻻﻰ", "\u0014U\u008E\n.lÀ") + Unscramble("\u0012\u001A３せぞしとづぢちゖ゚©·ￃ\u0008", "Dû¦S$ØwIëëvG");

		private static HashSet<char> NoBreakBeforeChars = new HashSet<char>();

		private static readonly string NoBreakBeforeText = Unscramble("¡¢§¹²\u0099\u0091\u008EåÂd}cüÀ\u20C9⃑\u20CD⇽∰「〖〘〤〼〧〩﹤︙ｍｑ｟ｦ｡｣ｸｧﾟﾔﾓﾤ�\uFFF9", "«ÐS°ía\u0015") + Unscramble("ÀÁÃØÇ>3Ng\u0083\u009F‼•\u001Dci⁰yちづとにどりめ゜ﺨﺮﺔﺞﻤﻪﺐﺚﺄﺂﺈﺽﺶﺯ\uFFFB＋％＞－％Ｚ\uFE1A\uFE0B\uFE00ﹽﹶ\uFE0F︔\uFE0AｙＷＯ＝", "¢À\u0098å") + Unscramble("ï\u0090ﾉノルモヽヸワ〟〚》<\0ｉ\u008B", "") + Unscramble("・ンヨズめれ\u3097ゞヽウォゴゴゔゞ〮〵〸ッヂヱ〚〥〠〠〠〪ㄳㄻㄣㄫㄫㄓㄛ\u3103\u3103ㇺㇰ\u31EA㇤㇢㇘㇒〱\u3000", "rE\u0099´?ÀÅ&Ëè\u000E") + Unscramble("⃞ふ\u20CFヿ", "ã³\u00025©Æt") + Unscramble("", "HÅM)¦®\u009B\u0091¡\u000B") + Unscramble("〽ヌîàÎ", "#\u0096N¾6") + Unscramble("はZ", "");

		private static HashSet<char> NoBreakAroundChars = new HashSet<char>();

		private static readonly string NoBreakAroundText = Unscramble("₊ゅらヱ", "!¿2\u009CFÃ²");

		/// <summary>
		/// Inclusive start and end code point pairs that IsCjkChar reads two at a time, so the
		/// array length must stay even.
		/// </summary>
		private static readonly uint[] CjkRanges = new uint[] { 19968, 25343, 25344, 30719, 30720, 36095, 36096, 40959, 13312, 19903, 131072, 136703, 136704, 143615, 143616, 148991, 148992, 155903, 155904, 161279, 161280, 168191, 168192, 173791, 173824, 177983, 177984, 178207, 178208, 183983, 183984, 191471, 63744, 64255 };

		/// <summary>
		/// Static field initializers run before this body, so every text string is already built
		/// here. Newlines go into WhitespaceChars but not WordSeparatorChars.
		/// </summary>
		static TextTools()
		{
			foreach (char breakChar in BreakCharList)
			{
				BreakChars.Add(breakChar);
				WordSeparatorChars.Add(breakChar);
			}
			string text = SpaceText;
			foreach (char spaceChar in text)
			{
				SpaceChars.Add(spaceChar);
				WordSeparatorChars.Add(spaceChar);
				WhitespaceChars.Add(spaceChar);
			}
			text = WordJoinerText;
			foreach (char joinerChar in text)
			{
				WordJoinerChars.Add(joinerChar);
			}
			text = NewlineText;
			foreach (char newlineChar in text)
			{
				NewlineChars.Add(newlineChar);
				WhitespaceChars.Add(newlineChar);
			}
			text = SymbolText;
			foreach (char symbolChar in text)
			{
				SymbolChars.Add(symbolChar);
			}
			text = NoBreakAfterText;
			foreach (char noBreakAfterChar in text)
			{
				NoBreakAfterChars.Add(noBreakAfterChar);
			}
			text = NoBreakBeforeText;
			foreach (char noBreakBeforeChar in text)
			{
				NoBreakBeforeChars.Add(noBreakBeforeChar);
			}
			text = NoBreakAroundText;
			foreach (char noBreakAroundChar in text)
			{
				NoBreakAroundChars.Add(noBreakAroundChar);
			}
			text = DirectionalText;
			foreach (char directionalChar in text)
			{
				DirectionalChars.Add(directionalChar);
			}
		}

		/// <summary>
		/// Keeps only characters whose bidi class is strong or an explicit formatting class. For
		/// example, "a1 b" becomes "ab", because '1' is EuropeanNumber and the space is WhiteSpace.
		/// </summary>
		public static string StripNeutralChars(string text)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char c in text)
			{
				if (!IsWeakOrNeutral(c))
				{
					stringBuilder.Append(c);
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// An index past the end is clamped to the length, and '\0' stands for a missing neighbour
		/// at either edge. For example, index 0 of "ab" gives before '\0' and after 'a'.
		/// </summary>
		public static void GetCharsAround(string text, int index, out char before, out char after)
		{
			index = Math.Min(index, text.Length);
			before = ((index != 0) ? text[index - 1] : '\0');
			after = ((index < text.Length) ? text[index] : '\0');
		}

		public static bool IsDirectionalChar(char c)
		{
			if (c == '\0')
			{
				return false;
			}
			return DirectionalChars.Contains(c);
		}

		/// <summary>
		/// XORs each char with (b + 7*i) % 255, where b is the sum of the first four key chars; the
		/// result has the same length as data.
		/// </summary>
		private static string Unscramble(string data, string key)
		{
			char b = (char)(key[0] + key[1] + key[2] + key[3]);
			char[] array = data.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = (char)(array[i] ^ ((b + i * 7) % 255));
			}
			return new string(array);
		}

		/// <summary>
		/// Excludes '\0' and the U+F000 to U+F8FF range as well as the break, space and newline
		/// sets. CJK chars still count as word chars here, although IsBreakChar may treat them as
		/// breaks.
		/// </summary>
		public static bool IsWordChar(char c)
		{
			if (c == '\0' || BreakChars.Contains(c) || SpaceChars.Contains(c) || NewlineChars.Contains(c) || (c >= '\uf000' && c <= '\uf8ff'))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A break after c is allowed when c is a break char, unless next is in the no-break-before
		/// or no-break-around set. A newline c ignores next entirely.
		/// </summary>
		public static bool CanBreakAt(char c, char next)
		{
			if (IsBreakChar(c))
			{
				if (!IsNewline(c) && (NoBreakBeforeChars.Contains(next) || NoBreakAroundChars.Contains(next)))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Position is first clamped to 1 through Length-1. The returned prefix ends with the break
		/// char itself, so that char stays with the first piece.
		/// </summary>
		public static string SplitAtBreak(string text, int position, bool searchBackward, out bool brokeWord)
		{
			brokeWord = false;
			if (position < 1)
			{
				position = 1;
			}
			if (position >= text.Length)
			{
				position = text.Length - 1;
			}
			// When searching backward from a non-newline break char, the walk starts one char
			// earlier.
			if (searchBackward && position > 1 && !IsNewline(text[position]) && IsBreakChar(text[position]))
			{
				position--;
			}
			int breakIndex = position;
			while (breakIndex < text.Length && breakIndex > 0)
			{
				char next = '\0';
				if (breakIndex + 1 < text.Length)
				{
					next = text[breakIndex + 1];
				}
				// Rejects a break whose preceding text is blank, so leading whitespace plus its
				// break is never returned alone. For example, in "hello world" searched backward
				// from 8, the walk stops at the space at index 5 if it passes CanBreakAt, and
				// returns "hello ".
				if (CanBreakAt(text[breakIndex], next) && text.Substring(0, breakIndex).Trim().Length > 0)
				{
					break;
				}
				if (searchBackward)
				{
					breakIndex--;
				}
				else
				{
					breakIndex++;
				}
			}
			// Only a forward search can run past the end; in that case the whole text is returned.
			if (breakIndex == text.Length)
			{
				return text;
			}
			// A backward search that found no break falls back to cutting at position and reports
			// a broken word. The exception is a lone break char, which is not counted as breaking
			// a word.
			if (breakIndex == 0)
			{
				brokeWord = true;
				if (text.Length == 1 && IsBreakChar(text[0]))
				{
					brokeWord = false;
				}
				return text.Substring(0, position + 1);
			}
			return text.Substring(0, breakIndex + 1);
		}

		/// <summary>
		/// True only when every char is a newline; an empty string yields true because the loop
		/// never runs.
		/// </summary>
		public static bool IsNewline(string text)
		{
			foreach (char c in text)
			{
				if (!IsNewline(c))
				{
					return false;
				}
			}
			return true;
		}

		public static bool IsNewline(char c)
		{
			return NewlineChars.Contains(c);
		}

		public static bool IsSymbolChar(char c)
		{
			return SymbolChars.Contains(c);
		}

		public static bool IsSpace(char c)
		{
			return SpaceChars.Contains(c);
		}

		public static bool IsBreakChar(char c)
		{
			if (BreakChars.Contains(c) || IsCjkChar(c))
			{
				if (!NoBreakAfterChars.Contains(c))
				{
					return !NoBreakAroundChars.Contains(c);
				}
				return false;
			}
			return false;
		}

		public static bool IsCjk(char c)
		{
			return IsCjkChar(c);
		}

		/// <summary>
		/// Scans the pairs linearly and matches if the char falls inside any inclusive range. For
		/// example, U+4E00 (19968) hits the first pair.
		/// </summary>
		public static bool IsCjkChar(char c)
		{
			for (int i = 0; i < CjkRanges.Length; i += 2)
			{
				uint codePoint = c;
				if (codePoint >= CjkRanges[i] && codePoint <= CjkRanges[i + 1])
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsWordJoiner(char c)
		{
			return WordJoinerChars.Contains(c);
		}

		public static bool IsWordSeparator(char c)
		{
			return WordSeparatorChars.Contains(c);
		}

		public static bool IsWhitespaceOrNewline(char c)
		{
			return WhitespaceChars.Contains(c);
		}

		/// <summary>
		/// The unsigned subtraction folds a range test into one compare. class - 3 &lt;= 6 covers
		/// EuropeanNumber (3) through BoundaryNeutral (9), and classes below 3 wrap to huge values
		/// and fail. class - 10 &lt;= 3 covers ParagraphSeparator through OtherNeutral.
		/// </summary>
		public static bool IsWeakOrNeutral(char c)
		{
			Topten.RichTextKit.BidiClass bidiClass = Topten.RichTextKit.UnicodeClasses.GetBidiClass(c);
			if ((uint)(byte)bidiClass - 3u <= 6u)
			{
				return true;
			}
			if ((uint)(byte)bidiClass - 10u <= 3u)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the same unsigned trick: only classes 1 and 2, RightToLeft and ArabicLetter, count,
		/// so ArabicNumber is not right-to-left.
		/// </summary>
		public static bool IsRightToLeft(char c)
		{
			Topten.RichTextKit.BidiClass bidiClass = Topten.RichTextKit.UnicodeClasses.GetBidiClass(c);
			if ((uint)(byte)bidiClass - 1u <= 1u)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each run that starts at a non-separator counts once and extends until a separator that
		/// is not also a word joiner. For example, "a b  c" gives 3, because the extra spaces are
		/// skipped by continue.
		/// </summary>
		public static int CountWords(string text)
		{
			int wordCount = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (IsWordSeparator(text[i]))
				{
					continue;
				}
				int j;
				for (j = i; j < text.Length; j++)
				{
					char c2 = text[j];
					if (IsWordSeparator(c2) && !IsWordJoiner(c2))
					{
						break;
					}
				}
				wordCount++;
				// Resumes the outer loop at the separator that ended the run, since the for
				// increment adds one.
				i = j - 1;
			}
			return wordCount;
		}

		public static bool ContainsWordSeparator(string text)
		{
			foreach (char c in text)
			{
				if (IsWordSeparator(c))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Drops only SpaceChars members, unlike IsWhitespaceOrNewline, which also checks the
		/// newline set.
		/// </summary>
		public static string RemoveSpaces(string text)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char c in text)
			{
				if (!IsSpace(c))
				{
					stringBuilder.Append(c);
				}
			}
			return stringBuilder.ToString();
		}
	}
}
