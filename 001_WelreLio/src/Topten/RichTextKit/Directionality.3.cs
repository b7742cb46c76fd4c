/*
 * Bidirectional character classes stored as bytes with values 0 to 22, bounded by the aliases
 * First and Last, with Unknown kept outside that range at 255.
 */
namespace Topten.RichTextKit
{
    enum Directionality : byte
    {
        /// <summary>
        /// Alias of LeftToRight, since both equal 0.
        /// </summary>
        First = 0,
        LeftToRight = 0,
        RightToLeft = 1,
        EuropeanNumber = 3,
        OtherNeutral = 13,
        LeftToRightOverride = 15,
        RightToLeftOverride = 17,
        RightToLeftIsolate = 20,
        FirstStrongIsolate = 21,
        LeftToRightIsolate = 19,
        LeftToRightEmbedding = 14,
        RightToLeftEmbedding = 16,
        /// <summary>
        /// Alias of PopDirectionalIsolate, so the First..Last range is inclusive.
        /// </summary>
        Last = 22,
        WhiteSpace = 12,
        PopDirectionalFormat = 18,
        EuropeanSeparator = 4,
        ArabicLetter = 2,
        SegmentSeparator = 11,
        EuropeanTerminator = 5,
        /// <summary>
        /// Lies outside First..Last, so a range check rejects it.
        /// </summary>
        Unknown = 255,
        NonspacingMark = 8,
        BoundaryNeutral = 9,
        ParagraphSeparator = 10,
        CommonSeparator = 7,
        ArabicNumber = 6,
        PopDirectionalIsolate = 22,
    }
}
