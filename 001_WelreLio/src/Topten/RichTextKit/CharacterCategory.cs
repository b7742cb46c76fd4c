/*
 * Defines byte-sized character categories; the hyphen check in LineBreakHelper treats values 3 to
 * 13 as hyphens and dashes, and its digit check treats 1 and 2 as digits.
 */
namespace Topten.RichTextKit;

/// <summary>
/// Character category.
/// </summary>
internal enum CharacterCategory : byte
{
	Other = 0,
	DecimalDigit = 1,
	OtherDigit = 2,
	HyphenMinus = 3,
	Hyphen = 4,
	NonBreakingHyphen = 5,
	FigureDash = 6,
	EnDash = 7,
	EmDash = 8,
	HorizontalBar = 9,
	SoftHyphen = 10,
	MinusSign = 11,
	SmallHyphenMinus = 12,
	FullwidthHyphenMinus = 13,
	Letter = 14,
	Mark = 15,
	Punctuation = 16,
	Symbol = 17,
	Space = 18,
	Ideograph = 19,
	Kana = 20,
	Hangul = 21,
	Control = 22,
	/// <summary>
	/// First and Last alias Other and Control to bound the contiguous range 0 to 22; Unknown stays
	/// outside it at 255.
	/// </summary>
	First = 0,
	Last = 22,
	Unknown = 255,
}
