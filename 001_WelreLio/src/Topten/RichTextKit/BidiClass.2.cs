/*
 * Lists the bidirectional character classes as byte values numbered from zero in declaration
 * order, so LeftToRight is 0 and PopDirectionalIsolate is 22. Min and Max alias those two ends,
 * and Unknown marks a value outside them.
 */
namespace Topten.RichTextKit
{
    internal enum BidiClass : byte
    {
        LeftToRight,
        RightToLeft,
        ArabicLetter,
        EuropeanNumber,
        EuropeanSeparator,
        EuropeanTerminator,
        ArabicNumber,
        CommonSeparator,
        NonspacingMark,
        BoundaryNeutral,
        ParagraphSeparator,
        SegmentSeparator,
        Whitespace,
        OtherNeutral,
        LeftToRightEmbedding,
        LeftToRightOverride,
        RightToLeftEmbedding,
        RightToLeftOverride,
        PopDirectionalFormat,
        LeftToRightIsolate,
        RightToLeftIsolate,
        FirstStrongIsolate,
        PopDirectionalIsolate,
        Min = 0,
        Max = 22,
        Unknown = byte.MaxValue
    }
}
