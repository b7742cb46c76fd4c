/*
 * Lists the byte-sized word-wrap classes, which the wrap helper tests by exact value or by ordered
 * range.
 */
namespace Topten.RichTextKit
{
	/// <summary>
	/// Word wrap class of a character
	/// </summary>
	internal enum WrapCharClass : byte
	{
		None = 0,
		CombiningBase = 1,
		CombiningPreceding = 2,
		/// <summary>
		/// CjkNonStarter through EndIsolated are tested as one range for stripping, so reordering
		/// them changes results.
		/// </summary>
		CjkNonStarter = 3,
		BreakBeforeOnly = 4,
		BreakAfterOnly = 5,
		ClosePunctuation = 6,
		Alphabetic = 7,
		Unresolved = 8,
		Ideographic = 9,
		Virama = 10,
		IsolatedStartCjk = 11,
		IsolatedEndCjk = 12,
		EndIsolated = 13,
		Discontinuous = 14,
		WesternPunctuation = 15,
		LigatureHalf = 16,
		Numeric = 17,
		Prefix = 18,
		Postfix = 19,
		Quotation = 20,
		Symbol = 21,
		ZeroWidthBreak = 22,
		/// <summary>
		/// Default and Last are aliases of None and ZeroWidthBreak.
		/// </summary>
		Default = 0,
		Last = 22,
		Invalid = 255,
	}

}
