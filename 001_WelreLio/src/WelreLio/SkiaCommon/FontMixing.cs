/*
 * Picks SkiaSharp typefaces for text that one font cannot cover, and splits strings into regions
 * that need separate handling. A singleton matches one default typeface for a fixed code point
 * when it is built, and the glyph checks all query that typeface, giving false when none was
 * found. DetermineAllCharacterTypes first collects spans that pass HasNameCharacters through
 * DetectUnicodeBlockRegions and masks them. It then groups the remaining characters by Unicode
 * block with DetectCharacterTypesRegions. GetFont asks the font manager for each code point and
 * falls back through recursive calls toward the default family at normal weight, while stored text
 * constants are XOR-encoded and restored by DecodeText.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// Used through the static Instance. The constructor is private, so FontManager and FontDefault
    /// are set once per process.
    /// </summary>
    public class FontMixing
    {
        /// <summary>
        /// The platform default font manager, which GetFont queries for each code point.
        /// </summary>
        public readonly SKFontManager FontManager;
        /// <summary>
        /// Set by InitializeIfNecessary only once a typeface exists, so a missing typeface leaves
        /// it false and the setup is tried again on the next call.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Glyph id of the first character of _SPACE_CHARS in FontDefault. HasNameCharacters treats
        /// this id as the separator between glyphs, and it stays 0 if setup found no glyph.
        /// </summary>
        private ushort _spaceGlyph = 0;

        /// <summary>
        /// Typeface matched for _CROSS_CHAR in the constructor. It is null when no installed font
        /// matched, and then HasAllGlyphs and HasNameCharacters return false and GetDefaultFont
        /// returns null.
        /// </summary>
        private SKTypeface FontDefault { get; set; }

        private int _CROSS_CHAR = 128512;
        /// <summary>
        /// Appended to test strings in HasNameCharacters, where the glyph count of the combined
        /// string is compared with the glyph count of the test string alone.
        /// </summary>
        private string _CROSS_CHARS = DecodeText("𠚃", "Oùu½êêÌÄ\u0097Éw\u0001");
        private string _SPACE_CHARS = DecodeText("⃔", "À´+9±");

        /// <summary>
        /// Five emoji modifier characters and the sixteen variation selectors U+FE00 to U+FE0F.
        /// HasNameCharacters removes all of them before its separator check.
        /// </summary>
        private string[] _COLOR_MODIFIERS = new string[]
        {
            "🏻",
            "🏼",
            "🏽",
            "🏾",
            "🏿",
            "\uFE00",
            "\uFE01",
            "\uFE02",
            "\uFE03",
            "\uFE04",
            "\uFE05",
            "\uFE06",
            "\uFE07",
            "\uFE08",
            "\uFE09",
            "\uFE0A",
            "\uFE0B",
            "\uFE0C",
            "\uFE0D",
            "\uFE0E",
            "\uFE0F",
        };

        /// <summary>
        /// A region of a string measured in UTF-16 code units: CharacterIndex is its first unit and
        /// CharacterLength its number of units.
        /// </summary>
        public struct TargetCharacterType
        {
            public CHARACTERTYPE_TYPE CharacterType;
            public int CharacterIndex;
            public int CharacterLength;
        }

        /// <summary>
        /// DetermineAllCharacterTypes assigns only OTHER and LATIN, and no method in this class
        /// assigns MIXED.
        /// </summary>
        public enum CHARACTERTYPE_TYPE
        {
            CHARACTERTYPE_TYPE_MIXED = 0,
            CHARACTERTYPE_TYPE_LATIN = 1,
            CHARACTERTYPE_TYPE_OTHER = 2
        }

        /// <summary>
        /// Callback for the two region scanners, called once per region in ascending order of start
        /// index.
        /// </summary>
        public delegate void TargetCharacterTypeFound(int _CharacterIndex, int _CharacterLength);

        /// <summary>
        /// Declared before Instance because static initializers run in textual order, so Log is set
        /// before the constructor may call Log.Error.
        /// </summary>
        private static readonly ILogger Log = LoggerFactory.GetLogger(nameof(FontMixing));

        public static readonly FontMixing Instance = new FontMixing();

        /// <summary>
        /// Cache for FontMixingDefault. It stays null until a typeface is found, so the lookup
        /// repeats until then.
        /// </summary>
        private static SKTypeface sFontDefault = null;

        /// <summary>
        /// Ascending start code points of Unicode blocks. BlockIndexByLetterIndex returns the
        /// position of the first start above a character, so index 0 covers U+0000–U+007F, 1 covers
        /// U+0080–U+00FF and 2 covers U+0100–U+017F. A char is one UTF-16 unit, so the starts above
        /// U+FFFF only matter as the upper bound 0x10000.
        /// </summary>
        private static readonly uint[] _UnicodeBlockStarts = new uint[]
        {
            0x80,
            0x100,
            0x180,
            0x250,
            0x2b0,
            0x300,
            0x370,
            0x400,
            0x500,
            0x530,
            0x590,
            0x600,
            0x700,
            0x750,
            0x780,
            0x7c0,
            0x800,
            0x840,
            0x860,
            0x8a0,
            0x900,
            0x980,
            0xa00,
            0xA80,
            0xb00,
            0xb80,
            0xC00,
            0xc80,
            0xd00,
            0xd80,
            0xe00,
            0xe80,
            0xf00,
            0x1000,
            0x10A0,
            0x1100,
            0x1200,
            0x1380,
            0x13A0,
            0x1400,
            0x1680,
            0x16A0,
            0x1700,
            0x1720,
            0x1740,
            0x1760,
            0x1780,
            0x1800,
            0x18B0,
            0x1900,
            0x1950,
            0x1980,
            0x19E0,
            0x1A00,
            0x1A20,
            0x1AB0,
            0x1B00,
            0x1B80,
            0x1BC0,
            0x1C00,
            0x1C50,
            0x1C80,
            0x1C90,
            0x1CC0,
            0x1CD0,
            0x1D00,
            0x1D80,
            0x1DC0,
            0x1E00,
            0x1F00,
            0x2000,
            0x2070,
            0x20A0,
            0x20D0,
            0x2100,
            0x2150,
            0x2190,
            0x2200,
            0x2300,
            0x2400,
            0x2440,
            0x2460,
            0x2500,
            0x2580,
            0x25A0,
            0x2600,
            0x2700,
            0x27C0,
            0x27F0,
            0x2800,
            0x2900,
            0x2980,
            0x2A00,
            0x2B00,
            0x2C00,
            0x2C60,
            0x2C80,
            0x2D00,
            0x2D30,
            0x2D80,
            0x2DE0,
            0x2E00,
            0x2E80,
            0x2F00,
            0x2FF0,
            0x3000,
            0x3040,
            0x30A0,
            0x3100,
            0x3130,
            0x3190,
            0x31A0,
            0x31C0,
            0x31F0,
            0x3200,
            0x3300,
            0x3400,
            0x4DC0,
            0x4E00,
            0xA000,
            0xA490,
            0xA4D0,
            0xA500,
            0xA640,
            0xA6A0,
            0xA700,
            0xA720,
            0xA800,
            0xA830,
            0xA840,
            0xA880,
            0xA8E0,
            0xA900,
            0xA930,
            0xA960,
            0xA980,
            0xA9E0,
            0xAA00,
            0xAA60,
            0xAA80,
            0xAAE0,
            0xAB00,
            0xAB30,
            0xAB70,
            0xABC0,
            0xAC00,
            0xD7B0,
            0xD800,
            0xE000,
            0xF900,
            0xFB00,
            0xFB50,
            0xFE00,
            0xFE10,
            0xFE20,
            0xFE30,
            0xFE50,
            0xFE70,
            0xFF00,
            0xFFF0,
            0x10000,
            0x10080,
            0x10100,
            0x10140,
            0x10190,
            0x101D0,
            0x10280,
            0x102A0,
            0x102E0,
            0x10300,
            0x10330,
            0x10350,
            0x10380,
            0x103A0,
            0x10400,
            0x10450,
            0x10480,
            0x104B0,
            0x10500,
            0x10530,
            0x10600,
            0x10800,
            0x10840,
            0x10860,
            0x10880,
            0x108E0,
            0x10900,
            0x10920,
            0x10980,
            0x109A0,
            0x10A00,
            0x10A60,
            0x10A80,
            0x10AC0,
            0x10B00,
            0x10B40,
            0x10B60,
            0x10B80,
            0x10C00,
            0x10C80,
            0x10D00,
            0x10E60,
            0x10F00,
            0x10F30,
            0x11000,
            0x11080,
            0x110D0,
            0x11100,
            0x11150,
            0x11180,
            0x111E0,
            0x11200,
            0x11280,
            0x112B0,
            0x11300,
            0x11400,
            0x11480,
            0x11580,
            0x11600,
            0x11660,
            0x11680,
            0x11700,
            0x11800,
            0x118A0,
            0x11A00,
            0x11A50,
            0x11AC0,
            0x11C00,
            0x11C70,
            0x11D00,
            0x11D60,
            0x11EE0,
            0x12000,
            0x12400,
            0x12480,
            0x13000,
            0x14400,
            0x16800,
            0x16A40,
            0x16AD0,
            0x16B00,
            0x16E40,
            0x16F00,
            0x16FE0,
            0x17000,
            0x18800,
            0x1B000,
            0x1B100,
            0x1B170,
            0x1BC00,
            0x1BCA0,
            0x1D000,
            0x1D100,
            0x1D200,
            0x1D2E0,
            0x1D300,
            0x1D360,
            0x1D400,
            0x1D800,
            0x1E000,
            0x1E800,
            0x1E900,
            0x1EC70,
            0x1EE00,
            0x1F000,
            0x1F030,
            0x1F0A0,
            0x1F100,
            0x1F200,
            0x1F300,
            0x1F600,
            0x1F650,
            0x1F680,
            0x1F700,
            0x1F780,
            0x1F800,
            0x1F900,
            0x1FA00,
            0x20000,
            0x2A700,
            0x2B740,
            0x2B820,
            0x2CEB0,
            0x2F800,
            0xE0000,
            0xE0100,
            0xF0000,
            0x100000
        };

        /// <summary>
        /// XOR decoding of stored text. The seed is the sum of the first four key characters, cut
        /// to 16 bits by the char cast, so the key needs at least four characters. Character i is
        /// XORed with (seed + 7·i) mod 255, and because XOR is its own inverse the same routine
        /// also encodes. Example: with seed 10, character 0 is XORed with 10 and character 1 with
        /// 17.
        /// </summary>
        private static string DecodeText(string _Text, string _Key)
        {
            char _Seed = (char)(_Key[0] + _Key[1] + _Key[2] + _Key[3]);
            char[] _Chars = _Text.ToCharArray();

            for (int i = 0; i < _Chars.Length; i++)
            {
                _Chars[i] = (char)(_Chars[i] ^ (_Seed + i * 7) % 255);
            }

            return new string(_Chars);
        }

        /// <summary>
        /// Creates the default font manager and matches FontDefault for _CROSS_CHAR. A failed match
        /// is only logged, which leaves FontDefault null.
        /// </summary>
        private FontMixing()
        {
            FontManager = SKFontManager.CreateDefault();
            FontDefault = FontManager.MatchCharacter(_CROSS_CHAR);

            if (FontDefault == null)
            {
                Log.Error(LogMessage.Create(DecodeText(") ;25\u000C\rqV-#9w*\u001C\u001C\u0016\u001Càëê¶þËÞÞÝà©¡¡ü\u0081\u008FÑ\u0094ofjpx\r\ntUP,$'{\u0015\0\u001C\u001B^ëãçºÃÍ\u008FÒÔ·»¾¸\u0099\u0082\u008AÕ\u009Djo2nIKB\u0015R,>q::F\u0008\u0010\u0012öèòûû\u008B\u008CçÒ¨»ï¿®Ä\u008AÒ\u0092ogxx=HB_P4&:<3\rJ\u001E\u0016_ÑäúÿÍÞÃ\u0097\u0089ëìùðËÂÅÜ", "æ²zî¯L£\u000FÀ\u001CÃ½Ö\u0083"), Array.Empty<object>()), 52);
            }
        }

        /// <summary>
        /// Returns regions sorted by start index. The first pass tags spans from
        /// DetectUnicodeBlockRegions as OTHER and overwrites them with 'a' in a copy of the text.
        /// 'a' is below U+0080, so it falls in block 0 and no block run can start on it. The second
        /// pass runs DetectCharacterTypesRegions on the masked copy and tags its runs LATIN.
        /// Characters outside both kinds of region get no entry.
        /// </summary>
        public List<TargetCharacterType> DetermineAllCharacterTypes(string _Source)
        {
            List<TargetCharacterType> _CharacterTypes = new List<TargetCharacterType>();
            char[] _SourceChars = _Source.ToCharArray();

            DetectUnicodeBlockRegions(_Source, (_CharacterIndex, _CharacterLength) =>
            {
                _CharacterTypes.Add(new TargetCharacterType { CharacterType = CHARACTERTYPE_TYPE.CHARACTERTYPE_TYPE_OTHER, CharacterIndex = _CharacterIndex, CharacterLength = _CharacterLength });

                // The indices refer to _Source, which has the same length as _SourceChars, so the
                // masking stays in range.
                for (int i = _CharacterIndex; i < _CharacterIndex + _CharacterLength; i++)
                {
                    _SourceChars[i] = 'a';
                }
            });

            _Source = new string(_SourceChars);

            DetectCharacterTypesRegions(_Source, (_CharacterIndex, _CharacterLength) =>
            {
                _CharacterTypes.Add(new TargetCharacterType { CharacterType = CHARACTERTYPE_TYPE.CHARACTERTYPE_TYPE_LATIN, CharacterIndex = _CharacterIndex, CharacterLength = _CharacterLength });
            });

            // The subtraction comparer orders by start index. Both values are string positions, so
            // their difference cannot overflow.
            _CharacterTypes.Sort((_CharacterType1, _CharacterType2) => { return _CharacterType1.CharacterIndex - _CharacterType2.CharacterIndex; });
            return _CharacterTypes;
        }

        /// <summary>
        /// True only when FontDefault exists, the string yields at least one glyph, and none of the
        /// glyphs is id 0, the id for a missing character. An empty string gives false.
        /// </summary>
        public bool HasAllGlyphs(string _TestString)
        {
            if (FontDefault == null)
            {
                return false;
            }

            ushort[] _Glyphs = FontDefault.GetGlyphs(_TestString);

            foreach (var _Glyph in _Glyphs)
            {
                if (_Glyph == 0) return false;
            }

            return _Glyphs.Length > 0;
        }

        /// <summary>
        /// One-time setup of _spaceGlyph from _SPACE_CHARS. It returns early without setting
        /// _isInitialized while FontDefault is null. A missing glyph is only logged and still marks
        /// setup as done, leaving _spaceGlyph at 0.
        /// </summary>
        private void InitializeIfNecessary()
        {
            if (_isInitialized)
            {
                return;
            }

            if (FontDefault == null)
            {
                return;
            }

            var _Glyphs = FontDefault.GetGlyphs(_SPACE_CHARS);
            if (_Glyphs.Length > 0)
            {
                _spaceGlyph = _Glyphs[0];
            }
            else
            {
                Log.Warn(LogMessage.Create(DecodeText("ñÖµ«ªõ²\u008C\u009EÑ\u009Eiij5FFX^oV\"9<\u0011\r\0\u001E\u0012\u000C¥ëÿãÑÀ", "fe0ed"), Array.Empty<object>()), 132);
            }

            _isInitialized = true;
        }

        /// <summary>
        /// Tests whether a string renders in FontDefault as glyphs kept apart by the space glyph.
        /// Spaces are first replaced with 'a', so a literal space counts as an ordinary glyph
        /// rather than a separator. The count test requires CountGlyphs of the text with
        /// _CROSS_CHARS appended to be exactly one more than the length of the text's glyph array.
        /// When _IsIgnoringInvisibleChars is set, the method returns right after that test.
        /// </summary>
        public bool HasNameCharacters(string _TestString, bool _IsIgnoringInvisibleChars)
        {
            if (FontDefault == null)
            {
                return false;
            }

            InitializeIfNecessary();
            _TestString = _TestString.Replace(' ', 'a');

            var _glyphs = FontDefault.GetGlyphs(_TestString);
            var _crossGlyphsCount = FontDefault.CountGlyphs(_TestString + _CROSS_CHARS);

            // A single glyph that passes the count test returns here, before the modifier
            // stripping below.
            if (_glyphs.Length == 1 && _crossGlyphsCount == 2)
            {
                return true;
            }

            if (_glyphs.Length + 1 != _crossGlyphsCount)
            {
                return false;
            }

            if (_IsIgnoringInvisibleChars)
            {
                return true;
            }

            // The modifiers are removed only for the separator check. The count test above used
            // the text with the modifiers still in it.
            string _SourceBackup = _TestString;

            for (int i = 0; i < _COLOR_MODIFIERS.Length; i++)
            {
                _TestString = _TestString.Replace(_COLOR_MODIFIERS[i], (""));
            }

            if (_TestString != _SourceBackup)
            {
                _glyphs = FontDefault.GetGlyphs(_TestString);
            }

            // Walks the glyphs and fails as soon as two non-space glyphs are adjacent. Example,
            // with S as _spaceGlyph: [5, S, 7] passes, [5, 7] fails at the 7, and [S, S] and an
            // empty array both pass.
            bool _IsAllWhiteSpace = true;

            for (int i = 0; i < _glyphs.Length; i++)
            {
                if (_glyphs[i] == _spaceGlyph)
                {
                    _IsAllWhiteSpace = true;
                    continue;
                }

                if (!_IsAllWhiteSpace)
                {
                    return false;
                }

                _IsAllWhiteSpace = false;
            }

            return true;
        }

        /// <summary>
        /// Same as reading FontDefault, which is null when the constructor found no typeface.
        /// </summary>
        public SKTypeface GetDefaultFont()
        {
            if (FontDefault != null)
            {
                return FontDefault;
            }

            return null;
        }

        /// <summary>
        /// Resolves a process-wide fallback typeface and caches it once it is non-null. It tries
        /// SKTypeface.Default first, then the first of three candidate family names present in
        /// SKFontManager.Default, then the first family listed. The two log lines run only on calls
        /// that compute the value, not on cached returns.
        /// </summary>
        public static SKTypeface FontMixingDefault
        {
            get
            {
                if (sFontDefault != null)
                {
                    return sFontDefault;
                }

                if (SKTypeface.Default != null)
                {
                    sFontDefault = SKTypeface.Default;
                }
                else
                {
                    var _Fonts = SKFontManager.Default.GetFontFamilies();
                    string _FontName;

                    if (_Fonts.Contains(DecodeText("-àëüÿ", "/\nÐtgvÑI")))
                    {
                        _FontName = DecodeText("ÇþÅÆÕ", "¼º\"úÁFØÇ");
                    }
                    else if (_Fonts.Contains(DecodeText("D~z{M", "?·\u009EolVÍ#ÃB")))
                    {
                        _FontName = DecodeText("Ãûùöò", "\u0082~7Jy#");
                    }
                    else if (_Fonts.Contains(DecodeText("ã×Ý©¹»", "jsq1")))
                    {
                        _FontName = DecodeText("\\z~L^^", "¶A\u000E\u0008q");
                    }
                    else
                    {
                        _FontName = _Fonts[0];
                    }

                    sFontDefault = SKFontManager.Default.MatchFamily(_FontName);
                }

                Log.Info(LogMessage.Create(DecodeText(";\u0004\u001F\u001CÐîêíèÂÂÅÙ±ä\u0095½¹\u0087\u0098\u0098\u008FWsa}yGNQ\u001B1,$w", "h÷>Éh<²o\nÜ¦\u0085ÁÇ") + string.Format("{0}", sFontDefault != null), Array.Empty<object>()), 223);
                Log.Info(LogMessage.Create(DecodeText("ÈÉÀÑãÛ½¸\u009B¿\u008D\u0098\u008A\u0084ÓAiu{TD[bD4.48\u0003\u0002NDF£", "¬ÃäF²\u0015^Æ\r÷") + sFontDefault.FamilyName + DecodeText("", "ÒÎ\u0082\u0083W¢TÈ¤°¨¥3Ë") + string.Format("{0}", sFontDefault.FontWeight), Array.Empty<object>()), 224);

                return sFontDefault;
            }
        }

        /// <summary>
        /// Returns _DefaultFont unchanged when it covers all of _Text. Otherwise it asks
        /// FontManager for a typeface per code point in the requested style. It keeps the first
        /// match as a fallback, stops at the first match that covers the whole text, and otherwise
        /// keeps the match with the highest CountGlyphs result for the text. _Level tracks the
        /// fallback recursion below and starts at its default 0.
        /// </summary>
        public SKTypeface GetFont(SKTypeface _DefaultFont, String _FontFamily, int _FontWeight, SKFontStyleWidth _FontWidth, SKFontStyleSlant _FontSlant, string[] _Languages, string _Text, int _Level = 0)
        {
            if (_DefaultFont != null && _DefaultFont.ContainsGlyphs(_Text))
            {
                return _DefaultFont;
            }

            int _MaxGlyphsCount = 0;
            SKTypeface _FontResult = null;

            for (int i = 0; i < _Text.Length; i++)
            {
                SKTypeface _Font;

                // https://stackoverflow.com/questions/62230048/c-sharp-string-character-around-emoji-may-be-empty-should-i-treat-it-as?r=SearchResults
                if (char.IsSurrogate(_Text[i]))
                {
                    // A valid surrogate pair is matched as one code point and i skips its low
                    // surrogate. A lone surrogate, or a high surrogate at the end of the text, is
                    // skipped without a lookup.
                    if (i == _Text.Length - 1)
                    {
                        continue;
                    }
                    if (!char.IsSurrogatePair(_Text[i], _Text[i + 1]))
                    {
                        continue;
                    }

                    var _Character = char.ConvertToUtf32(_Text[i], _Text[i + 1]);
                    i++;
                    _Font = FontManager.MatchCharacter(_FontFamily, _FontWeight, (int)_FontWidth, _FontSlant, _Languages, _Character);
                }
                else
                {
                    _Font = FontManager.MatchCharacter(_FontFamily, _FontWeight, (int)_FontWidth, _FontSlant, _Languages, _Text[i]);
                }

                if (_Font != null)
                {
                    // The first non-null match is kept even if its count below is 0, so a result
                    // exists whenever any lookup succeeded.
                    if (_FontResult == null)
                    {
                        _FontResult = _Font;
                    }

                    if (_Font.ContainsGlyphs(_Text))
                    {
                        _FontResult = _Font;
                        break;
                    }

                    var _GlyphsCount = _Font.CountGlyphs(_Text);
                    if (_GlyphsCount > _MaxGlyphsCount)
                    {
                        _MaxGlyphsCount = _GlyphsCount;
                        _FontResult = _Font;
                    }
                }
            }

            if (_FontResult == null)
            {
                // Retry with the default family and a weight closer to normal.
                if (_FontWeight != 400 || _Level == 0)
                {
                    // Moves the weight 100 toward the 300–500 band and sets it to 400 once inside.
                    // Example: 700 gives 600, then 500, then 400, and 100 gives 200, 300, then
                    // 400. Each step is a level-1 call, and at weight 400 and level 1 this branch
                    // no longer applies, which ends the chain.
                    int _FontWeightCurrent = 400;

                    if (_FontWeight > 500)
                    {
                        _FontWeightCurrent = _FontWeight - 100;
                    }
                    else if (_FontWeight < 300)
                    {
                        _FontWeightCurrent = _FontWeight + 100;
                    }

                    return GetFont(null, FontMixingDefault.FamilyName, _FontWeightCurrent, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, _Languages, _Text, 1);
                }
            }

            // Reached only with weight 400 and level 1 or higher. The level-2 call searches for a
            // fixed probe string instead of _Text, so its result is matched to that string. At
            // level 2 neither branch fires, and null can be returned.
            if (_FontResult == null && _Level < 2)
            {
                return GetFont(null, FontMixingDefault.FamilyName, 400, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, _Languages, DecodeText("È", "áMnë\u0088ö\u00AD·"), 2);
            }

            return _FontResult;
        }

        /// <summary>
        /// Scans for spans that start at a UTF-16 unit of 8000 (decimal) or more and pass
        /// HasNameCharacters with invisible characters counted. From each such start it tries
        /// lengths 2, 3 and so on up to the end of the text, keeping the longest length that
        /// passes. A found span is reported and skipped whole; otherwise the scan moves on one
        /// unit. Single units are never reported, because lengths start at 2.
        /// </summary>
        public void DetectUnicodeBlockRegions(string _Source, TargetCharacterTypeFound _CharacterTypeFound)
        {
            int _CharacterIndex = 0;

            while (_CharacterIndex < _Source.Length)
            {
                if (_Source[_CharacterIndex] < 8000)
                {
                    _CharacterIndex++;
                    continue;
                }

                int _RegionLengthMax = -1;
                // _Cheatings counts failures in a row, and the search stops at the second one.
                // Example: length 2 passes, 3 fails, 4 passes, then 5 and 6 fail, which gives a
                // span of 4.
                int _Cheatings = 0;

                for (int _RegionLengthCurrent = 2; _CharacterIndex + _RegionLengthCurrent <= _Source.Length; _RegionLengthCurrent++)
                {
                    if (HasNameCharacters(_Source.Substring(_CharacterIndex, _RegionLengthCurrent), false) == true)
                    {
                        _RegionLengthMax = _RegionLengthCurrent;
                        _Cheatings = 0;
                    }
                    else
                    {
                        _Cheatings++;

                        if (_Cheatings > 1)
                        {
                            break;
                        }
                    }
                }

                if (_RegionLengthMax > 0)
                {
                    _CharacterTypeFound(_CharacterIndex, _RegionLengthMax);
                    _CharacterIndex += _RegionLengthMax;
                }
                else
                {
                    _CharacterIndex++;
                }
            }
        }

        /// <summary>
        /// Reports runs of characters from one Unicode block at U+0180 or above, after checking
        /// that the text has any non-Latin character at all. Runs of the same block separated only
        /// by characters that WordBreaker.IsUndirected accepts are joined into one region, and a
        /// separator-only gap after the joined runs is added to it. The run that ended a merge
        /// becomes the start of the next region.
        /// </summary>
        public void DetectCharacterTypesRegions(string _Text, TargetCharacterTypeFound _CharacterTypeFound)
        {
            if (!Instance.HasNonLatinCharacters(_Text))
            {
                return;
            }

            int _Length;
            int _BlockIndex;
            int _Start = BlockIndexByText(_Text, 0, out _Length, out _BlockIndex);

            while (_Start != -1)
            {
                int _StartNext;
                int _LengthNext;
                int _BlockIndexNext;

                while (true)
                {
                    // Example, assuming IsUndirected accepts a space: for "ЖЖ ЖЖ " the first run
                    // (0, 2) joins the run at 3 across the space to give length 5. No further run
                    // exists, so the trailing space is added and (0, 6) is reported.
                    var _End = _Start + _Length;
                    _StartNext = BlockIndexByText(_Text, _End, out _LengthNext, out _BlockIndexNext);

                    if (_StartNext != -1 && _BlockIndexNext == _BlockIndex)
                    {
                        // Join the next run of the same block when only separators lie in between.
                        var _SkippedLength = _StartNext - _End;

                        // A gap holding any other character ends the region here without adding
                        // trailing separators, and the next run starts a new region.
                        if (HasNonSeparatorCharacters(_Text.Substring(_End, _SkippedLength)))
                        {
                            break;
                        }

                        _Length += _SkippedLength + _LengthNext;
                        continue;
                    }

                    // Take trailing separators into the region as well.
                    var _TrailingLength = (_StartNext != -1 ? _StartNext : _Text.Length) - _End;

                    // The gap runs to the start of the next run of a different block, or to the
                    // end of the text.
                    if (!HasNonSeparatorCharacters(_Text.Substring(_End, _TrailingLength)))
                    {
                        _Length += _TrailingLength;
                    }

                    break;
                }

                _CharacterTypeFound(_Start, _Length);

                if (_StartNext == -1)
                {
                    return;
                }

                _Start = _StartNext;
                _Length = _LengthNext;
                _BlockIndex = _BlockIndexNext;
            }
        }

        /// <summary>
        /// True if any character is one that WordBreaker.IsUndirected rejects. An empty string
        /// gives false, so a zero-length gap passes and adds nothing.
        /// </summary>
        private bool HasNonSeparatorCharacters(string _Text)
        {
            for (int i = 0; i < _Text.Length; i++)
            {
                if (!WordBreaker.IsUndirected(_Text[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Quick check made before the block scan. It is true at the first character at U+0100 or
        /// above that is not a typographic quote.
        /// </summary>
        private bool HasNonLatinCharacters(string _Text)
        {
            for (int i = 0; i < _Text.Length; i++)
            {
                if (IsNonLatinCharacter(_Text[i]))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsNonLatinCharacter(char _Char)
        {
            return _Char >= 256u && !IsTypographicQuote(_Char);
        }

        /// <summary>
        /// U+2018, U+2019, U+201A, U+201C and U+201D, the curly and low quotation marks. They count
        /// as Latin here and map to block 0.
        /// </summary>
        private static bool IsTypographicQuote(char _Char)
        {
            return _Char == 8216 || _Char == 8217 || _Char == 8218 || _Char == 8220 || _Char == 8221;
        }

        /// <summary>
        /// Finds the first maximal run, at or after _Start, of characters that share one block
        /// index above 2. It returns the run's start with _Length and _BlockIndexFound set, or -1
        /// with _Length 0 when there is none. In that case _BlockIndexFound holds the block of the
        /// last character scanned, and the caller does not use it.
        /// </summary>
        private static int BlockIndexByText(string _Text, int _Start, out int _Length, out int _BlockIndexFound)
        {
            _BlockIndexFound = 0;
            var _Index = -1;

            for (var _Offset = _Start; _Offset < _Text.Length; _Offset++)
            {
                var _BlockIndex = BlockIndexByLetterIndex(_Text[_Offset]);

                if (_Index == -1)
                {
                    if (_BlockIndex > 2)
                    {
                        _Index = _Offset;
                    }
                }
                else
                {
                    // _BlockIndexFound still holds the previous character's block, which equals
                    // the run's block for as long as the run lasts.
                    if (_BlockIndex != _BlockIndexFound)
                    {
                        _Length = _Offset - _Index;
                        return _Index;
                    }
                }

                _BlockIndexFound = _BlockIndex;
            }

            if (_Index != -1)
            {
                _Length = _Text.Length - _Index;
            }
            else
            {
                _Length = 0;
            }

            return _Index;
        }

        /// <summary>
        /// Returns how many block starts lie at or below the character. Example: 'a' (0x61) gives
        /// 0, 'é' (0xE9) gives 1, and 'Ж' (0x416) gives 8 because 0x500 is the first start above
        /// it.
        /// </summary>
        private static int BlockIndexByLetterIndex(char _Char)
        {
            if (IsTypographicQuote(_Char))
            {
                return 0;
            }

            for (var i = 0; i < _UnicodeBlockStarts.Length; i++)
            {
                if (_UnicodeBlockStarts[i] > _Char)
                {
                    return i;
                }
            }

            return _UnicodeBlockStarts.Length;
        }
    }
}
