/*
 * Classifies single characters for line breaking, word counting and text cleanup, and cuts strings
 * at allowed break points. Static field initializers build character strings, several through
 * Decode, and the static constructor then copies each string into its lookup set; only that
 * constructor adds to the sets, so every later query is a read. IsBreakChar joins the break set
 * and the CJK ranges, minus no-break and glued characters, and CanBreakAfter adds a check on the
 * following character. TruncateAtBreak scans with CanBreakAfter, while ShouldStrip and
 * IsBreakClass ask a RichTextKit classifier for a CharacterClass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelreLio.SkiaCommon;

public static class TextBreakHelper
{
	private static HashSet<char> breakCharSet = new HashSet<char>();

	/// <summary>
	/// Readable break characters: space, hyphen, semicolon, comma, colon, en dash, em dash, and the
	/// ideographic comma and full stop.
	/// </summary>
	private static char[] breakChars = " -;,:–—、。".ToCharArray();

	private static HashSet<char> whitespaceSet = new HashSet<char>();

	/// <summary>
	/// The no-break space U+00A0 is appended after decoding, so it always counts as whitespace and
	/// as a separator.
	/// </summary>
	private static readonly string whitespaceChars = Decode("⃫⃦‛¦¯{\\\u0008p\u0014\u001A`\u0012upIAB)@¯ÐÏâÝûÒ\u008E\u0086äèýäñØÂË⃨‗", "")
            + "\u00a0";

	private static HashSet<char> wordJoinerSet = new HashSet<char>();

	private static readonly string wordJoinerChars = Decode("]ₘ", "ºN.CqçX\u0080");

	private static HashSet<char> punctuationSet = new HashSet<char>();

	private static readonly string punctuationChars = Decode("ÈæV", "´\u00ADO7úP,ât%H");

	private static HashSet<char> symbolSet = new HashSet<char>();

	private static readonly string symbolChars = Decode("P$ý", "\\ÑþKÕZp¤830\u00ADù¤¼");

	/// <summary>
	/// Union of the break characters and the whitespace characters, used by CountWords and
	/// ContainsSeparator.
	/// </summary>
	private static HashSet<char> separatorSet = new HashSet<char>();

	/// <summary>
	/// Union of the whitespace and punctuation characters.
	/// </summary>
	private static HashSet<char> whitespaceOrPunctuationSet = new HashSet<char>();

	private static HashSet<char> leadingSet = new HashSet<char>();

	private static readonly string leadingChars = Decode("1\u0019\u000C\u2008⁼\u200A\u2000", "");

	private static HashSet<char> noBreakSet = new HashSet<char>();

	private static readonly string noBreakChars = Decode("¼·\u0005\u0008\u0003\u009Càチペホバヵヸュョ﹛﹒４？０＞ｷￒ\uFFDF", "òvËcÝ\u0014Ø(+<")
            + Decode(">F_\u0088\u0097\u001Eb\u2072うたぐねまぬ﹌︦ﻝﾅￏﺮﺕﺐﺋﺊﺁﺄﺏﺜ", "\u00968É}\u008BÜi")
            + Decode("", "T\u0004X#©¹\\Ç/4");

	private static HashSet<char> noLineStartSet = new HashSet<char>();

	private static readonly string noLineStartChars = Decode("jwpLITNCÞ÷3((\u0081\u008Fₔₚ\u20F8⇊⋦ブボユリユロ〜\uFE53﹌６＜＠ＫＺＶｏｒｔｉ｜ｙＶＬ", "")
            + Decode("¥¢¾·\u009A\u009C\u0091èÁa}\u20C2\u20CCÿÁÏ⃖Û。〈〗〆《〯〦〹\uFE0Bﹳﹻ﹣\uFE07\uFE0F︷︿︧︯ﻗﻐﻕﻊﾜﾭﾧﾼﾣￛ\uFFD8ﻸﻭﻦﻟﻔﺱﺺ﹗Ｚｒｈｸ", "Kçaïã\u0090m")
            + Decode("=Fｿ〼〹〼〳おそおきまOM６Æ", "\u0088|ÈF`")
            + Decode("ヂジケヵヸデノベゴゝだにぽはしラレンヺろエけぜでどほっㄌㇵㇹ㇡\u31ED㇕㇑㇙㇍㇅ㆹㆱㆭㆥㆡ㆙とく", "ò\u0011êPP±5\u008C\u00AD")
            + Decode("\u2066ポₗ\u3097", "")
            + Decode("", "»6JSüÈ")
            + Decode("〒ヱÍÅ*", "BÓåíDÏÝ\u0010gæ")
            + Decode("゛\u008E", "\"\u00AD*\u009FdsÌ6");

	private static HashSet<char> gluedSet = new HashSet<char>();

	private static readonly string gluedChars = Decode("⁈ぇくシ", "[\"!ÎN2\rüàÞÏ");

	private static readonly string extraChars = Decode("‽‖", "àÐ\u0004s´½!\u0005");

	/// <summary>
	/// Pairs of inclusive code-point bounds, read two at a time by IsInCjkRange as start then end.
	/// </summary>
	private static readonly uint[] cjkRanges = new uint[34]
	{
		19968u, 25343u, 25344u, 30719u, 30720u, 36095u, 36096u, 40959u, 13312u, 19903u,
		131072u, 136703u, 136704u, 143615u, 143616u, 148991u, 148992u, 155903u, 155904u, 161279u,
		161280u, 168191u, 168192u, 173791u, 173824u, 177983u, 177984u, 178207u, 178208u, 183983u,
		183984u, 191471u, 63744u, 64255u
	};

	/// <summary>
	/// The field initializers, including every Decode call, run before this body, so each source
	/// string is ready when its set is filled.
	/// </summary>
	static TextBreakHelper()
	{
		char[] array = breakChars;
		foreach (char item in array)
		{
			breakCharSet.Add(item);
			separatorSet.Add(item);
		}
		string text = whitespaceChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item2 = text[j];
			whitespaceSet.Add(item2);
			separatorSet.Add(item2);
			whitespaceOrPunctuationSet.Add(item2);
		}
		text = wordJoinerChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item3 = text[j];
			wordJoinerSet.Add(item3);
		}
		text = punctuationChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item4 = text[j];
			punctuationSet.Add(item4);
			whitespaceOrPunctuationSet.Add(item4);
		}
		text = symbolChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item5 = text[j];
			symbolSet.Add(item5);
		}
		text = noBreakChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item6 = text[j];
			noBreakSet.Add(item6);
		}
		text = noLineStartChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item7 = text[j];
			noLineStartSet.Add(item7);
		}
		text = gluedChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item8 = text[j];
			gluedSet.Add(item8);
		}
		text = leadingChars;
		for (int j = 0; j < text.Length; j++)
		{
			char item9 = text[j];
			leadingSet.Add(item9);
		}
	}

	public static string StripCharacters(string value)
	{
		StringBuilder stringBuilder = new StringBuilder();
		string text = value;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (!ShouldStrip(c))
			{
				stringBuilder.Append(c);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Clamps position to the text length and reports '\0' for a side with no character, so
	/// position 0 gives previous '\0' and, for "ab", position 5 becomes 2, giving previous 'b' and
	/// next '\0'.
	/// </summary>
	public static void GetCharsAround(string text, int position, out char previous, out char next)
	{
		position = Math.Min(position, text.Length);
		if (position == 0)
		{
			previous = '\0';
		}
		else
		{
			previous = text[position - 1];
		}
		if (position < text.Length)
		{
			next = text[position];
		}
		else
		{
			next = '\0';
		}
	}

	/// <summary>
	/// '\0' is rejected first because GetCharsAround uses it to mean no character at a boundary.
	/// </summary>
	public static bool IsLeadingChar(char c)
	{
		if (c == '\0')
		{
			return false;
		}
		return leadingSet.Contains(c);
	}

	/// <summary>
	/// A word character belongs to none of the break, whitespace or punctuation sets and lies
	/// outside U+F000 to U+F8FF; '\0' from a boundary is never one.
	/// </summary>
	public static bool IsWordChar(char c)
	{
		if (c == '\0')
		{
			return false;
		}
		return !breakCharSet.Contains(c) && !whitespaceSet.Contains(c) && !punctuationSet.Contains(c) && ((c < '\uf000') || (c > '\uf8ff'));
	}

	/// <summary>
	/// Only a break character allows a break after it: punctuation always does, and any other break
	/// character refuses when the next character may not start a line or is glued.
	/// </summary>
	public static bool CanBreakAfter(char c, char next)
	{
		if (IsBreakChar(c))
		{
			if (!IsPunctuation(c))
			{
				if (noLineStartSet.Contains(next) || gluedSet.Contains(next))
				{
					return false;
				}
				return true;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clamps index to 1 through Length-1, then scans backward or forward for the first position
	/// where a break is allowed after it. Forced reports that no break was found and the cut was
	/// made at index. A one-character text clamps index to 0, skips the loop and returns that
	/// character, with forced true unless it is a break character.
	/// </summary>
	public static string TruncateAtBreak(string text, int index, bool backwards, out bool forced)
	{
		forced = false;
		if (index < 1)
		{
			index = 1;
		}
		if (index >= text.Length)
		{
			index = text.Length - 1;
		}
		// Stepping back off a non-punctuation break character starts the backward search on the
		// character before it.
		if (backwards && index > 1 && !IsPunctuation(text[index]) && IsBreakChar(text[index]))
		{
			index--;
		}
		int i;
		for (i = index; i < text.Length && i > 0; i = ((!backwards) ? (i + 1) : (i - 1)))
		{
			char next = '\0';
			if (i + 1 < text.Length)
			{
				next = text[i + 1];
			}
			// The trimmed-prefix test stops a break whose earlier text is only whitespace, which
			// would leave an empty line.
			if (CanBreakAfter(text[i], next) && text.Substring(0, i).Trim().Length > 0)
			{
				break;
			}
		}
		if (i == text.Length)
		{
			return text;
		}
		// Reaching 0 means the backward scan found nothing, because the loop stops before testing
		// position 0.
		if (i == 0)
		{
			forced = true;
			if (text.Length == 1 && IsBreakChar(text[0]))
			{
				forced = false;
			}
			return text.Substring(0, index + 1);
		}
		// The result ends at i inclusive, so the character that allows the break stays on the
		// returned part.
		return text.Substring(0, i + 1);
	}

	/// <summary>
	/// An empty string returns true, since the loop finds no character that isn't punctuation.
	/// </summary>
	public static bool IsPunctuation(string value)
	{
		string text = value;
		for (int i = 0; i < text.Length; i++)
		{
			if (!IsPunctuation(text[i]))
			{
				return false;
			}
		}
		return true;
	}

	public static bool IsPunctuation(char c)
	{
		return punctuationSet.Contains(c);
	}

	public static bool IsSymbol(char c)
	{
		return symbolSet.Contains(c);
	}

	public static bool IsWhitespace(char c)
	{
		return whitespaceSet.Contains(c);
	}

	/// <summary>
	/// A character qualifies if it is in the break set or a CJK range, and is in neither the
	/// no-break set nor the glued set, so those two sets override both sources.
	/// </summary>
	public static bool IsBreakChar(char c)
	{
		if ((breakCharSet.Contains(c) || IsInCjkRange(c)) && !noBreakSet.Contains(c))
		{
			return !gluedSet.Contains(c);
		}
		return false;
	}

	/// <summary>
	/// Sums the first four key characters into a seed, then XORs the character at index i with
	/// (seed + 7*i) % 255. The mask therefore stays within 0 to 254, and the output length matches
	/// value.
	/// </summary>
	private static string Decode(string value, string key)
	{
		char c = (char)(key[0] + key[1] + key[2] + key[3]);
		char[] array = value.ToCharArray();
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = (char)(array[i] ^ ((c + i * 7) % 255));
		}
		return new string(array);
	}

	public static bool IsCjk(char c)
	{
		return IsInCjkRange(c);
	}

	/// <summary>
	/// Scans the pairs in order and returns at the first range holding the code point.
	/// </summary>
	public static bool IsInCjkRange(char c)
	{
		for (int i = 0; i < cjkRanges.Length; i += 2)
		{
			uint num = c;
			if (num >= cjkRanges[i] && num <= cjkRanges[i + 1])
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsWordJoiner(char c)
	{
		return wordJoinerSet.Contains(c);
	}

	public static bool IsSeparator(char c)
	{
		return separatorSet.Contains(c);
	}

	public static bool IsWhitespaceOrPunctuation(char c)
	{
		return whitespaceOrPunctuationSet.Contains(c);
	}

	/// <summary>
	/// Classes 3 through 13 are stripped; every other class, including Unknown, is kept.
	/// </summary>
	public static bool ShouldStrip(char c)
	{
		switch (Topten.RichTextKit._xx________x_xx___x_x_._xx_lorlerix_____x__x_xxxxx(c))
		{
		case Topten.RichTextKit.CharacterClass.Class3:
		case Topten.RichTextKit.CharacterClass.Class4:
		case Topten.RichTextKit.CharacterClass.Class5:
		case Topten.RichTextKit.CharacterClass.Class6:
		case Topten.RichTextKit.CharacterClass.Class7:
		case Topten.RichTextKit.CharacterClass.Class8:
		case Topten.RichTextKit.CharacterClass.Class9:
			return true;
		case Topten.RichTextKit.CharacterClass.Class10:
		case Topten.RichTextKit.CharacterClass.Class11:
		case Topten.RichTextKit.CharacterClass.Class12:
		case Topten.RichTextKit.CharacterClass.Class13:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Only Class1 and Class2 count as break classes.
	/// </summary>
	public static bool IsBreakClass(char c)
	{
		switch (Topten.RichTextKit._xx________x_xx___x_x_._xx_lorlerix_____x__x_xxxxx(c))
		{
		case Topten.RichTextKit.CharacterClass.Class1:
		case Topten.RichTextKit.CharacterClass.Class2:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Skips separators, then extends a word while its characters aren't separators or are word
	/// joiners. A separator that is also a word joiner therefore keeps the runs on either side as
	/// one word.
	/// </summary>
	public static int CountWords(string text)
	{
		int num = 0;
		for (int i = 0; i < text.Length; i++)
		{
			if (IsSeparator(text[i]))
			{
				continue;
			}
			int j;
			for (j = i; j < text.Length && (!IsSeparator(text[j]) || IsWordJoiner(text[j])); j++)
			{
			}
			num++;
			// Setting i to j-1 lets the loop's increment land on j, the first character after the
			// word.
			i = j - 1;
		}
		return num;
	}

	public static bool ContainsSeparator(string value)
	{
		string text = value;
		for (int i = 0; i < text.Length; i++)
		{
			if (IsSeparator(text[i]))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes only characters in this helper's whitespace set, not everything char.IsWhiteSpace
	/// would match.
	/// </summary>
	public static string RemoveWhitespace(string value)
	{
		StringBuilder stringBuilder = new StringBuilder();
		string text = value;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (!IsWhitespace(c))
			{
				stringBuilder.Append(c);
			}
		}
		return stringBuilder.ToString();
	}
}
