/*
 * Byte-sized character categories, from spacing and line-break kinds through invisible format
 * marks to letters, scripts and emoji.
 */
namespace Topten.RichTextKit
{
    internal enum CharacterClass : byte
    {
        Unknown,
        Space,
        NonBreakingSpace,
        LineFeed,
        CarriageReturn,
        ParagraphSeparator,
        LineSeparator,
        FormFeed,
        Control,
        Format,
        ZeroWidthSpace,
        ZeroWidthJoiner,
        ZeroWidthNonJoiner,
        DirectionMark,
        Letter,
        Digit,
        Punctuation,
        Symbol,
        Ideograph,
        Kana,
        Hangul,
        Combining,
        Emoji,
        /// <summary>
        /// Aliases: Default equals Unknown (0), Last equals Emoji (22), and Invalid (255) lies
        /// outside that span.
        /// </summary>
        Default = 0,
        Last = 22,
        Invalid = 255,
    };
}
