/*
 * Defines a byte-sized list of Unicode general character categories numbered 0 to 22. First and
 * Last mark the two ends of that range, and Unknown sits outside it at 255.
 */
namespace Topten.RichTextKit
{
	enum UnicodeCharCategory : byte
	{
		Unassigned = 0,
		LetterUppercase = 1,

		LetterLowercase = 2,
		MarkNonSpacing = 3,


		MarkSpacingCombining = 4,
		MarkEnclosing = 5,
		SeparatorSpace = 6,
		SeparatorLine = 7,
		SeparatorParagraph = 8,
		PunctuationConnector = 9,
		PunctuationDash = 10,
		PunctuationOpen = 11,
		PunctuationClose = 12,

		PunctuationOther = 13,
		NumberDecimalDigit = 14,
		NumberOther = 15,

		LetterTitlecase = 16,
		LetterModifier = 17,
		LetterOther = 18,
		Symbol = 19,
		Control = 20,
		Format = 21,
		PrivateUse = 22,
		First = 0,
		Last = 22,
		Unknown = 255,
	}
}
