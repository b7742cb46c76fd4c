namespace WelreLio.SkiaCommon;

using System;
using System.Collections.Generic;
using System.Text;
using Topten.RichTextKit;

/// <summary>
/// Line breaking and character classification helpers.
/// </summary>
public static class LineBreakHelper
{
	static HashSet<char> BreakCharSet = new();

	/// <summary>
	/// Characters after which a line may be broken.
	/// </summary>
	static char[] BreakChars = " -;,:–—、。".ToCharArray();

	static HashSet<char> NonBreakingCharSet = new();

	static readonly string NonBreakingChars = Decode("\u209Eₑ₍<%ÅÒ\u0092úâìê\u0088ûÎÃÛÔ^5$M@_VnE{}iwp_DOW@ₕₙ", "\u000Fç§ãªÙÅc^\u0080«$") + "\u00A0";

	static HashSet<char> JoinerCharSet = new();

	static readonly string JoinerChars = Decode("~⁹", "\u0012\u0081éÛ");

	static HashSet<char> StartAllowedCharSet = new();

	static readonly string StartAllowedChars = Decode("\u00164ä", "");

	static HashSet<char> EndAllowedCharSet = new();

	static readonly string EndAllowedChars = Decode("\u0087íÆ", "þ#8US");

	static HashSet<char> SeparatorCharSet = new();

	static HashSet<char> NoDivideCharSet = new();

	static HashSet<char> InvisibleCharSet = new();

	static readonly string InvisibleChars = Decode("îøï⃩ₛ₫₣", "");

	static HashSet<char> BreakExceptionCharSet = new();

	static readonly string BreakExceptionChars = Decode("¥\u00A0,3*\u0083\u0089ズコヌドマチナヾﺳﺪ￼（）Ｕｎ�ￆ", "\\ôRÝ\u0096\u008A\\Ë5") + Decode("", "Ít_Ö\u000E5C\\") + Decode("\u008Cð￩キトネヂホヌ・ーレß\"ｘ¥", "³Ý{\u0097uÑÜ");

	static HashSet<char> StartForbiddenCharSet = new();

	static readonly string StartForbiddenChars = Decode("@MFZS¾°\u00ADÄÝ\u0005\u001E\u0002\u009Bá⃪⃰⃢⇜⋐レヶヸ々〟〆〆﹅ﹺＬＶ＾ｅ｀｜ｙｄｾｳｲｇￜￖ", "\u009A °õìQu") + Decode("+841\u001C\u0016\u000Bf?ëç⁄⁊EKQ⁘¡らろゐゃケアスゴﻰﻶﻼﻦﺌﺲﺸﺢﺬ﹕﹑﹖﹏﹀ＢＣ］ＶＥ｝ｒ﹢﹣﹘﹕﹎︷︼ﻒﾱￏￇￅ", "Å¦c:Gï") + Decode("ë\u0094ﾍヂプヮメール〛〞』0<ｅ\u0097", "^¹-}êø") + Decode("はでぜ〆」【〛な〉〲〽〸〈〘。ズ\u3040くざけぼゥエコサプミㆠㆦㆬ㆖㆘ㆆㆌㅶㅰㅶㅬㅦㅘㅖㅌㅆヅー", "û»Ð\n×ì\u0002\nþ") + Decode("₰〇₽ォ", "") + Decode("ÛËÓÙ‽(⁈6⁕\u0004\u2062", "\u000FZn\rÅyØZ") + Decode("わぺ¸²¼", "") + Decode("ゅ\u00A0", "¢\u0081\u0094Îáî¢/{¤\u000BÙ");

	static HashSet<char> StickyCharSet = new();

	static readonly string StickyChars = Decode("⁆すぅき", ".\u00833~m´¡\u0098sU");

	static readonly string ReservedChars = Decode("‵\u200E", "\u0013\"\u0001êzÃ");

	/// <summary>
	/// Pairs of inclusive code point ranges of CJK ideographs.
	/// </summary>
	static readonly uint[] CjkRanges = new[]
	{
		0x4E00u,
		0x62FFu,
		0x6300u,
		0x77FFu,
		0x7800u,
		0x8CFFu,
		0x8D00u,
		0x9FFFu,
		0x3400u,
		0x4DBFu,
		0x20000u,
		0x215FFu,
		0x21600u,
		0x230FFu,
		0x23100u,
		0x245FFu,
		0x24600u,
		0x260FFu,
		0x26100u,
		0x275FFu,
		0x27600u,
		0x290FFu,
		0x29100u,
		0x2A6DFu,
		0x2A700u,
		0x2B73Fu,
		0x2B740u,
		0x2B81Fu,
		0x2B820u,
		0x2CEAFu,
		0x2CEB0u,
		0x2EBEFu,
		0xF900u,
		0xFAFFu,
	};

	/// <summary>
	/// Initializes static members of the <see cref="LineBreakHelper"/> class.
	/// </summary>
	static LineBreakHelper()
	{
		foreach (char breakChar in BreakChars)
		{
			BreakCharSet.Add(breakChar);
			SeparatorCharSet.Add(breakChar);
		}

		foreach (char nonBreakingChar in NonBreakingChars)
		{
			NonBreakingCharSet.Add(nonBreakingChar);
			SeparatorCharSet.Add(nonBreakingChar);
			NoDivideCharSet.Add(nonBreakingChar);
		}

		foreach (char joinerChar in JoinerChars)
		{
			JoinerCharSet.Add(joinerChar);
		}

		foreach (char startAllowedChar in StartAllowedChars)
		{
			StartAllowedCharSet.Add(startAllowedChar);
			NoDivideCharSet.Add(startAllowedChar);
		}

		foreach (char endAllowedChar in EndAllowedChars)
		{
			EndAllowedCharSet.Add(endAllowedChar);
		}

		foreach (char exceptionChar in BreakExceptionChars)
		{
			BreakExceptionCharSet.Add(exceptionChar);
		}

		foreach (char forbiddenChar in StartForbiddenChars)
		{
			StartForbiddenCharSet.Add(forbiddenChar);
		}

		foreach (char stickyChar in StickyChars)
		{
			StickyCharSet.Add(stickyChar);
		}

		foreach (char invisibleChar in InvisibleChars)
		{
			InvisibleCharSet.Add(invisibleChar);
		}
	}

	/// <summary>
	/// Removes hyphen characters.
	/// </summary>
	/// <param name="input">Input string.</param>
	/// <returns>Output string.</returns>
	public static string RemoveHyphens(string input)
	{
		StringBuilder builder = new();

		foreach (var character in input)
		{
			if (!IsHyphen(character))
			{
				builder.Append(character);
			}
		}

		return builder.ToString();
	}

	/// <summary>
	/// Get the characters around the given offset.
	/// </summary>
	/// <param name="text">The string.</param>
	/// <param name="offset">The offset.</param>
	/// <param name="left">The character to the left of the offset.</param>
	/// <param name="right">The character at (and to the right of) the offset.</param>
	public static void GetCharsAroundOffset(string text, int offset, out char left, out char right)
	{
		offset = Math.Min(offset, text.Length);

		if (offset == 0)
		{
			left = '\0';
		}
		else
		{
			left = text[offset - 1];
		}

		if (offset < text.Length)
		{
			right = text[offset];
		}
		else
		{
			right = '\0';
		}
	}

	/// <summary>
	/// Determines if the specified character is invisible/zero width char.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if invisible, otherwise false.</returns>
	public static bool IsInvisible(char character)
	{
		if (character == 0)
		{
			return false;
		}

		return InvisibleCharSet.Contains(character);
	}

	/// <summary>
	/// Determines if the specified character is a valid line break.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if it is a valid line break, otherwise false.</returns>
	public static bool IsValidLineBreak(char character)
	{
		if (character == 0)
		{
			return false;
		}

		return !BreakCharSet.Contains(character) && !NonBreakingCharSet.Contains(character) && !StartAllowedCharSet.Contains(character) && (character < 0xF000 || character > 0xF8FF);
	}

	/// <summary>
	/// Checks if 2 characters make for a valid line break.
	/// </summary>
	/// <param name="first">The first char.</param>
	/// <param name="second">The second char.</param>
	/// <returns>True if the 2 characters allow that.</returns>
	public static bool CanBreakBetween(char first, char second)
	{
		if (IsBreakOpportunity(first))
		{
			if (!IsAllowedAtLineStart(first))
			{
				if (StartForbiddenCharSet.Contains(second) || StickyCharSet.Contains(second))
				{
					return false;
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Break down the string.
	/// </summary>
	/// <param name="text">The string.</param>
	/// <param name="offset">The offset.</param>
	/// <param name="lookBack">The flag indicating whether to perform a look forward or back.</param>
	/// <param name="shiftDown">Indicates if the whole block is to be shifted down.</param>
	/// <returns>The trimmed string for current line.</returns>
	public static string BreakLine(string text, int offset, bool lookBack, out bool shiftDown)
	{
		shiftDown = false;

		if (offset < 1)
		{
			offset = 1;
		}

		if (offset >= text.Length)
		{
			offset = text.Length - 1;
		}

		if (lookBack && offset > 1 && !IsAllowedAtLineStart(text[offset]) && IsBreakOpportunity(text[offset]))
		{
			offset--;
		}

		var position = offset;

		while (position < text.Length && position > 0)
		{
			var nextChar = '\0';

			if ((position + 1) < text.Length)
			{
				nextChar = text[position + 1];
			}

			if (CanBreakBetween(text[position], nextChar) && text.Substring(0, position).Trim().Length > 0)
			{
				break;
			}

			if (lookBack)
			{
				position--;
			}
			else
			{
				position++;
			}
		}

		if (position == text.Length)
		{
			return text;
		}

		if (position == 0)
		{
			shiftDown = true;

			if (text.Length == 1 && IsBreakOpportunity(text[0]))
			{
				shiftDown = false;
			}

			return text.Substring(0, offset + 1);
		}

		return text.Substring(0, position + 1);
	}

	/// <summary>
	/// Determines if all characters of the string are allowed to be at the start of the line.
	/// </summary>
	/// <param name="text">The string.</param>
	/// <returns>True if every character is allowed, otherwise false.</returns>
	public static bool IsAllowedAtLineStart(string text)
	{
		foreach (var character in text)
		{
			if (!IsAllowedAtLineStart(character))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Determines if a character is allowed to be at the start of the line.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is allowed, otherwise false.</returns>
	public static bool IsAllowedAtLineStart(char character)
	{
		return StartAllowedCharSet.Contains(character);
	}

	/// <summary>
	/// Determines if a character is allowed to be at the end of the line.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is allowed, otherwise false.</returns>
	public static bool IsAllowedAtLineEnd(char character)
	{
		return EndAllowedCharSet.Contains(character);
	}

	/// <summary>
	/// Determines if a character is a non-breaking character.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is non-breaking, otherwise false.</returns>
	public static bool IsNonBreaking(char character)
	{
		return NonBreakingCharSet.Contains(character);
	}

	/// <summary>
	/// Determines if a line may be broken after the character.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if a break is possible after the character, otherwise false.</returns>
	public static bool IsBreakOpportunity(char character)
	{
		if (BreakCharSet.Contains(character) || IsInCjkRange(character))
		{
			if (!BreakExceptionCharSet.Contains(character))
			{
				return !StickyCharSet.Contains(character);
			}
		}

		return false;
	}

	/// <summary>
	/// Determines if a character is a CJK ideograph.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is a CJK ideograph, otherwise false.</returns>
	public static bool IsCjk(char character)
	{
		return IsInCjkRange(character);
	}

	/// <summary>
	/// Determines if a character lies in one of the CJK ranges.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character lies in a CJK range, otherwise false.</returns>
	public static bool IsInCjkRange(char character)
	{
		for (var index = 0; index < CjkRanges.Length; index += 2)
		{
			var codePoint = character;

			if (codePoint >= CjkRanges[index] && codePoint <= CjkRanges[index + 1])
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Determines if a character joins words across a separator.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is a joiner, otherwise false.</returns>
	public static bool IsJoiner(char character)
	{
		return JoinerCharSet.Contains(character);
	}

	/// <summary>
	/// Determines if a character is a separator.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is a separator, otherwise false.</returns>
	public static bool IsSeparator(char character)
	{
		return SeparatorCharSet.Contains(character);
	}

	/// <summary>
	/// Determines if a character is not allowed to divide.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is not allowed to divide, otherwise false.</returns>
	public static bool IsNoDivide(char character)
	{
		return NoDivideCharSet.Contains(character);
	}

	/// <summary>
	/// Determines if a character is a hyphen.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is an hyphen, otherwise false.</returns>
	public static bool IsHyphen(char character)
	{
		var category = CharacterClassifier.GetCategory(character);

		switch (category)
		{
			case CharacterCategory.HyphenMinus:
			case CharacterCategory.Hyphen:
			case CharacterCategory.NonBreakingHyphen:
			case CharacterCategory.FigureDash:
			case CharacterCategory.EnDash:
			case CharacterCategory.EmDash:
			case CharacterCategory.HorizontalBar:
			case CharacterCategory.SoftHyphen:
			case CharacterCategory.MinusSign:
			case CharacterCategory.SmallHyphenMinus:
			case CharacterCategory.FullwidthHyphenMinus:
				return true;
		}

		return false;
	}

	/// <summary>
	/// Determines if a character is a digit.
	/// </summary>
	/// <param name="character">The character.</param>
	/// <returns>True if the character is a digit, otherwise false.</returns>
	public static bool IsDigit(char character)
	{
		var category = CharacterClassifier.GetCategory(character);

		switch (category)
		{
			case CharacterCategory.DecimalDigit:
			case CharacterCategory.OtherDigit:
				return true;
		}

		return false;
	}

	/// <summary>
	/// Counts the number of words.
	/// </summary>
	/// <param name="text">The string.</param>
	/// <returns>The number of words.</returns>
	public static int CountWords(string text)
	{
		var wordCount = 0;

		for (var index = 0; index < text.Length; index++)
		{
			if (!IsSeparator(text[index]))
			{
				var end = index;

				for (; end < text.Length; end++)
				{
					var character = text[end];

					if (IsSeparator(character) && !IsJoiner(character))
					{
						break;
					}
				}

				wordCount++;
				index = end - 1;
			}
		}

		return wordCount;
	}

	/// <summary>
	/// Determines if the specified string contains a separator character.
	/// </summary>
	/// <param name="text">The string.</param>
	/// <returns>True if the string contains a separator, otherwise false.</returns>
	public static bool ContainsSeparator(string text)
	{
		foreach (var character in text)
		{
			if (IsSeparator(character))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Removes non-breaking characters.
	/// </summary>
	/// <param name="input">Input string.</param>
	/// <returns>Output string.</returns>
	public static string RemoveNonBreaking(string input)
	{
		var builder = new StringBuilder();

		foreach (var character in input)
		{
			if (!IsNonBreaking(character))
			{
				builder.Append(character);
			}
		}

		return builder.ToString();
	}

	private static string Decode(string data, string key)
	{
		var seed = (char)(key[0] + key[1] + key[2] + key[3]);
		var chars = data.ToCharArray();

		for (var index = 0; index < chars.Length; index++)
		{
			chars[index] = (char)(chars[index] ^ ((seed + (index * 7)) % 255));
		}

		return new string(chars);
	}
}
