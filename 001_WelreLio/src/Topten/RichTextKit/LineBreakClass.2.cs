namespace Topten.RichTextKit
{
    /// <summary>
    /// The line breaking classes.
    /// </summary>
    internal enum LineBreakClass : byte
    {
        /// <summary>Break.</summary>
        Break = 0,

        /// <summary>Non-tailorable Line/Paragraph Break.</summary>
        NonTailorableBreak = 1,

        /// <summary>Combining Mark.</summary>
        CombiningMark = 2,

        /// <summary>Zero Width Space.</summary>
        ZeroWidthSpace = 3,

        /// <summary>Inseparable Characters.</summary>
        Inseparable = 4,

        /// <summary>Combining Mark for Prohibited Break Behavior.</summary>
        CombiningMarkProhibited = 5,

        /// <summary>Combining Mark for Direct Break Behavior.</summary>
        CombiningMarkDirect = 6,

        /// <summary>Word Joiner.</summary>
        WordJoiner = 7,

        /// <summary>Non-breaking.</summary>
        NonBreaking = 8,

        /// <summary>Opening.</summary>
        Opening = 9,

        /// <summary>Closing.</summary>
        Closing = 10,

        /// <summary>Quotation.</summary>
        Quotation = 11,

        /// <summary>Exclamation.</summary>
        Exclamation = 12,

        /// <summary>Non-starter.</summary>
        NonStarter = 13,

        /// <summary>Complex Context.</summary>
        ComplexContext = 14,

        /// <summary>Infix Separator (Numeric).</summary>
        InfixSeparator = 15,

        /// <summary>Prefix (Numeric).</summary>
        Prefix = 16,

        /// <summary>Postfix (Numeric).</summary>
        Postfix = 17,

        /// <summary>Numeric.</summary>
        Numeric = 18,

        /// <summary>Alphabetic</summary>
        Alphabetic = 19,

        /// <summary>Emoji Base</summary>
        EmojiBase = 20,

        /// <summary>Emoji Modifier</summary>
        EmojiModifier = 21,

        /// <summary>Regional Indicator</summary>
        RegionalIndicator = 22,

        /// <summary>Hangul LV Syllable.</summary>
        HangulLVSyllable = 0,

        /// <summary>Hangul LVT Syllable.</summary>
        HangulLVTSyllable = 22,

        /// <summary>Unknown.</summary>
        Unknown = 255,
    }
}
