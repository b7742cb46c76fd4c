namespace Topten.RichTextKit
{
    // Unicode character classification.

    internal enum UnicodeClass : byte
    {
        // Letters
        UppercaseLetter = 0,   // Lu
        LowercaseLetter = 1,   // Ll
        TitlecaseLetter = 2,   // Lt
        ModifierLetter = 3,   // Lm
        OtherLetter = 4,   // Lo

        // Numbers
        DecimalNumber = 5,   // Nd
        LetterNumber = 6,   // Nl

        // Punctuation
        DashPunctuation = 7,   // Pd - dash
        ClosePunctuation = 8,   // Pe - close
        FinalPunctuation = 9,   // Pf - end quote
        InitialPunctuation = 10,  // Pi - start quote
        OtherPunctuation = 11,  // Po - other
        OpenPunctuation = 12,  // Ps - open 

        // Symbols
        CurrencySymbol = 13,  // Sc - currency
        ModifierSymbol = 14,  // Sk - modifier
        MathSymbol = 15,  // Sm - math 
        OtherSymbol = 16,  // So - other

        // Spacing within run
        SpaceSeparator = 17,  // Zs - spaces

        // Other
        LineFeed = 18,    // Lf - line feed
        Format = 19,    // Cf - format control

        ParagraphSeparator = 20,    // Zp - unicode paragraph separator
        LineSeparator = 21,    // Zl - unicode line separator
        Control = 22,    // Cc

        First = UppercaseLetter,
        Last = Control,

        Unknown = 0xff,
    }

}
