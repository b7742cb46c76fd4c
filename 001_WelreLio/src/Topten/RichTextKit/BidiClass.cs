/*
 * Declares byte-sized bidirectional character classes numbered 0 through 22. Callers such as
 * TextTools test these classes by numeric range, so renumbering or reordering a member changes
 * those checks.
 */
namespace Topten.RichTextKit
{
    internal enum BidiClass : byte
    {
        LeftToRight = 0,

        RightToLeft = 1,

        ArabicLetter = 2,

        EuropeanNumber = 3,

        EuropeanSeparator = 4,

        EuropeanTerminator = 5,

        ArabicNumber = 6,

        CommonSeparator = 7,

        NonspacingMark = 8,

        BoundaryNeutral = 9,

        ParagraphSeparator = 10,

        SegmentSeparator = 11,

        WhiteSpace = 12,

        OtherNeutral = 13,

        LeftToRightEmbedding = 14,

        LeftToRightOverride = 15,

        RightToLeftEmbedding = 16,

        RightToLeftOverride = 17,

        PopDirectionalFormat = 18,

        LeftToRightIsolate = 19,

        RightToLeftIsolate = 20,

        FirstStrongIsolate = 21,

        PopDirectionalIsolate = 22,

        /// <summary>
        /// First and Last alias the lowest and highest real classes, bounding the span 0 to 22;
        /// Unknown sits at 255, outside that span.
        /// </summary>
        First = 0,

        Last = 22,

        Unknown = byte.MaxValue
    }
}
