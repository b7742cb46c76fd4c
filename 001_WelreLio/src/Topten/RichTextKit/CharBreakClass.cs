/*
 * Names the byte-sized break classes that TextBreakHelper switches on after classing a char.
 */
namespace Topten.RichTextKit
{
    /// <summary>
    /// 文字属性, 如空格
    /// </summary>
    internal enum CharBreakClass : byte
    {
        Ideographic = 0,
        Alphabetic = 1,
        BreakBoth = 2,
        ClosePunctuation = 3,
        OpenPunctuation = 4,
        Ellipsis = 5,
        Control = 6,
        Letter = 7,
        Infix = 8,
        FullWidthExclamation = 9,
        FullWidthSeparator = 10,
        FullWidthFullStop = 11,
        Whitespace = 12,
        PartialBlock = 13,
        NonBreakingSpace = 14,
        LineFeed = 15,
        Quotation = 16,
        NonBreaking = 17,
        Joined = 18,
        Mark = 19,
        FullStop = 20,
        Bracket = 21,
        Attached = 22,
        /// <summary>
        /// Default and Last repeat the values of Ideographic and Attached, marking the first and
        /// last real classes; Unknown stands apart at 255.
        /// </summary>
        Default = 0,
        Last = 22,
        Unknown = 255
    }
}
