namespace Topten.RichTextKit
{
    enum Directionality : byte
    {
	    L = 0,           // left-to-right
	    R = 1,           // right-to-left
	    AL = 2,          // right-to-left Arabic

	    EN = 3,          // European Number
	    ES = 4,          // European Number Separator
	    ET = 5,          // European Number Terminator
	    AN = 6,          // Arabic Number
	    CS = 7,          // Common Number Separator
	    NSM = 8,         // Non-Spacing Mark
	    BN = 9,          // Boundary Neutral
	    B = 10,          // Paragraph Separator
	    S = 11,          // Segment Separator
	    WS = 12,         // Whitespace
	    ON = 13,         // Other Neutrals
	    LRE = 14,        // Start LTR embedding
	    LRO = 15,        // Start LTR override
	    RLE = 16,        // Start RTL embedding
	    RLO = 17,        // Start RTL override
	    PDF = 18,        // Pop Directional Format
	    LRI = 19,        // Left-To-Right Isolate (new in 6.3)
	    RLI = 20,        // Right-To-Left Isolate (new in 6.3)
	    FSI = 21,        // First-Strong Isolate (new in 6.3)
	    PDI = 22,        // Pop Directional Isolate (new in 6.3)

	    TYPE_MIN = 0,
	    TYPE_MAX = PDI,

        Unknown = 0xff // Used when extended type information is required
    };
}
