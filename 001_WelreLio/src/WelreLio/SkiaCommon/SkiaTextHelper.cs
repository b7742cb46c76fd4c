/*
 * Splits text into runs that need special font handling, and picks typefaces that can draw a given
 * string. The single shared instance looks up an emoji-capable typeface once, in its constructor.
 * GetCharacterGroupings first walks the text with FindAllEmoji, which tests growing substrings
 * with IsEmoji. It then masks the emoji it found and walks the rest with
 * FindAllExtendedCharacters, which groups characters by the slot GetUnicodeBlock finds for them in
 * the boundary table. GetTypefaceForString separately searches the font manager for a typeface
 * covering a string, falling back through other weights of the default family. When no emoji
 * typeface was found, the emoji methods return false or report nothing.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using System.Linq;
using WelreLio.Sys.Logging;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// The constructor is private, so Instance is the only object built. Its emoji typeface and
    /// joiner glyph are per-object state that every caller shares.
    /// </summary>
    public class SkiaTextHelper
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(SkiaTextHelper).FullName);

        /// <summary>
        /// Created once in the constructor. GetTypefaceForString does all its per-character lookups
        /// through it, while DefaultTypeface uses the static SKFontManager.Default instead.
        /// </summary>
        public readonly SKFontManager DefaultFontManager;

        public static readonly SkiaTextHelper Instance = new SkiaTextHelper();

        /// <summary>
        /// The same character as GrinningFaceEmoji, given as a code point so the font manager can
        /// be asked for a typeface that has it.
        /// </summary>
        private int GrinningFaceEmojiCodepoint = 0x1F600;

        /// <summary>
        /// Appended to the candidate text in IsEmoji as a character the emoji typeface maps, so its
        /// glyph count can be compared with the candidate's glyph array.
        /// </summary>
        private string GrinningFaceEmoji = "😀";
        private string ZeroWidthJoiner = "\u200d";

        private bool glyphsInitialized = false;
        /// <summary>
        /// Glyph id of the zero-width joiner in the emoji typeface, filled by InitializeGlyphs. It
        /// stays 0 if the lookup returns no glyphs.
        /// </summary>
        private ushort ZeroWidthJointerGlyph;

        /// <summary>
        /// IsEmoji strips each of these from a candidate before checking how its remaining glyphs
        /// alternate with joiners, so a modified emoji is judged like its base.
        /// </summary>
        private string[] Modifiers = new[] { "🏻", "🏼", "🏽", "🏾", "🏿", //different skin tones for emojis that have the option
            "\xfe00", "\xfe01", "\xfe02", "\xfe03", "\xfe04", "\xfe05", "\xfe06", "\xfe07", "\xfe08", "\xfe09", "\xfe0A", "\xfe0B", "\xfe0C", "\xfe0D", "\xfe0E", "\xfe0F" }; //dark and color modifiers

        private SKTypeface EmojiTypeface { get; set; }

        /// <summary>
        /// Runs once, when Instance is initialised. MatchCharacter gives null when no installed
        /// typeface has the grinning-face glyph; EmojiTypeface then stays null and the emoji
        /// methods below all short-circuit.
        /// </summary>
        private SkiaTextHelper()
        {
            DefaultFontManager = SKFontManager.CreateDefault();

            EmojiTypeface = DefaultFontManager.MatchCharacter(GrinningFaceEmojiCodepoint);

            if (EmojiTypeface == null)
                logger.Warn(LogMessage.Create("****** Emoji typeface could not be loaded. Emojis will not be displayed and will not be editable. This is a known limitation on Windows 7. ******"));
        }

        /// <summary>
        /// GetCharacterGroupings only ever produces Extended and Emoji entries; Normal is never
        /// assigned by the code shown here.
        /// </summary>
        public enum CharacterType
        {
            Normal,
            Extended,
            Emoji
        }

        /// <summary>
        /// start and length are UTF-16 char offsets into the string passed to
        /// GetCharacterGroupings. An emoji made of a surrogate pair therefore has a length of 2 or
        /// more.
        /// </summary>
        public struct CharacterGrouping
        {
            public CharacterType characterType;
            public int start;
            public int length;
        }

        /// <summary>
        /// Returns the emoji and extended runs ordered by start; characters outside every run are
        /// not listed. Emoji are found first, and their chars are overwritten with 'a' in a copy.
        /// Otherwise surrogate halves, which are at or above 256 and not exceptions, would also be
        /// reported as extended, giving overlapping groupings.
        /// </summary>
        public List<CharacterGrouping> GetCharacterGroupings(string text)
        {
            var groupings = new List<CharacterGrouping>();
            var textChars = text.ToCharArray();

            FindAllEmoji(text, delegate (int start, int length)
            {
                groupings.Add(new CharacterGrouping { characterType = CharacterType.Emoji, start = start, length = length });
                for (var i = start; i < start + length; i++)
                    textChars[i] = 'a';
            });

            // Each replaced char is swapped one for one, so every index in the masked copy still
            // matches the original text.
            text = new string(textChars);

            FindAllExtendedCharacters(text, delegate (int start, int length)
            {
                groupings.Add(new CharacterGrouping { characterType = CharacterType.Extended, start = start, length = length });
            });

            // The emoji entries were added before the extended ones, so sorting by start is what
            // puts the two passes into text order.
            groupings.Sort(new Comparison<CharacterGrouping>((x, y) =>
            {
                return x.start - y.start;
            }));

            return groupings;
        }

        /// <summary>
        /// True as soon as any char of text maps to a non-zero glyph in the emoji typeface, since
        /// glyph 0 is a font's missing-glyph id. Unlike IsEmoji, one covered char among other text
        /// is enough.
        /// </summary>
        public bool ContainsEmojiGlyphs(string text)
        {
            if (EmojiTypeface == null)
                return false;

            foreach (var c in EmojiTypeface.GetGlyphs(text))
            {
                if (c != 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lazy, once-only lookup of the joiner glyph, called from IsEmoji. With no emoji typeface
        /// it returns without setting the flag, but IsEmoji has already returned false in that
        /// case.
        /// </summary>
        private void InitializeGlyphs()
        {
            if (glyphsInitialized)
                return;

            if (EmojiTypeface == null)
                return;

            var glyphs = EmojiTypeface.GetGlyphs(ZeroWidthJoiner);
            if (glyphs.Length > 0)
                ZeroWidthJointerGlyph = glyphs[0];
            else
                logger.Error(LogMessage.Create("Could not find ZeroWidthJoiner glyph"));

            glyphsInitialized = true;
        }

        /// <summary>
        /// Two glyph counts are compared: the glyph array for text, and CountGlyphs for text with
        /// the grinning face appended. A single glyph with a count of 2 passes at once; any other
        /// pair must differ by exactly one, or the text is rejected. With allowMultiple that is the
        /// whole test. Otherwise the glyphs must not contain two non-joiner glyphs in a row, so [A,
        /// joiner, B] passes and [A, B] fails.
        /// </summary>
        public bool IsEmoji(string text, bool allowMultiple)
        {
            if (EmojiTypeface == null)
                return false;

            InitializeGlyphs();

            text = text.Replace(' ', 'a');

            var glyphs = EmojiTypeface.GetGlyphs(text);
            var count = EmojiTypeface.CountGlyphs(text + GrinningFaceEmoji);

            if (glyphs.Length == 1 && count == 2)
                return true;

            if (glyphs.Length + 1 != count)
                return false;

            if (allowMultiple)
                return true;

            var baseText = text;

            //remove skin tones, color and dark modifiers
            for (var i = 0; i < Modifiers.Length; i++)
                text = text.Replace(Modifiers[i], "");

            // Glyphs are fetched again only when stripping changed the text; otherwise the array
            // from the counting step is reused.
            if (text != baseText)
                glyphs = EmojiTypeface.GetGlyphs(text);

            // Starts true so the first glyph is accepted. Each joiner sets the flag and each other
            // glyph clears it, so repeated or trailing joiners are accepted, and so is a list
            // emptied by stripping.
            var lastCharWasJoiner = true;
            for (var i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == ZeroWidthJointerGlyph)
                {
                    lastCharWasJoiner = true;
                    continue;
                }

                if (!lastCharWasJoiner)
                    return false;

                lastCharWasJoiner = false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the constructor found no emoji typeface.
        /// </summary>
        public SKTypeface GetEmojiTypeface()
        {
            if (EmojiTypeface != null)
                return EmojiTypeface;
            
            return null;
        }

        /// <summary>
        /// Static cache for DefaultTypeface; once it is set, the lookup below is not repeated.
        /// </summary>
        static SKTypeface defaultTypeface = null;
        /// <summary>
        /// Prefers SKTypeface.Default. Only when that is null does it list the installed families
        /// and match the first of three preferred names that is present, or else the first family
        /// listed.
        /// </summary>
        public static SKTypeface DefaultTypeface
        {
            get
            {
                if (defaultTypeface != null)
                    return defaultTypeface;

                // https://developer.mozilla.org/en-US/docs/Web/CSS/font-family#Web_fonts

                if (SKTypeface.Default != null)
                {
                    defaultTypeface = SKTypeface.Default;
                }
                else
                {
                    // arr[0] is read when none of the preferred names is listed, so this branch
                    // expects at least one installed family.
                    var arr = SKFontManager.Default.GetFontFamilies();

                    string defaultFont;
                    if (arr.Contains("Segoe"))
                        defaultFont = "Segoe";
                    else if (arr.Contains("Arial"))
                        defaultFont = "Arial";
                    else if (arr.Contains("Roboto"))
                        defaultFont = "Roboto";
                    else
                        defaultFont = arr[0];

                    defaultTypeface = SKFontManager.Default.MatchFamily(defaultFont);
                }

               logger.Info(LogMessage.Create($"SkiaTextHelper.DefaultTypeface set {defaultTypeface != null}"));
                logger.Info(LogMessage.Create($"SkiaTextHelper.DefaultTypeface 1: {defaultTypeface.FamilyName} 2: {defaultTypeface.FontWeight}"));

                return defaultTypeface;
            }
        }

        /// <summary>
        /// Returns targetTypeface unchanged when it covers every char. Otherwise it matches a
        /// typeface per char and keeps the best, then steps weight toward 400 and finally falls
        /// back to any face of the default family that draws "A". recurseState records how far down
        /// that chain a call is.
        /// </summary>
        public SKTypeface GetTypefaceForString(SKTypeface targetTypeface, string fontFamily, int weight, SKFontStyleWidth fontStyleWidth, SKFontStyleSlant fontStyleSlant, string[] bcp47, string text, int recurseState = 0)
        {
            if (targetTypeface != null)
            {
                if (targetTypeface.ContainsGlyphs(text))
                    return targetTypeface;
            }

            var maxMatched = 0;
            SKTypeface chosenTypeface = null;

            // Each char or surrogate pair is matched against the requested style and languages. A
            // match covering the whole string ends the search; otherwise the match mapping the
            // most glyphs is kept, and the first match stays chosen when every count is 0.
            for (var i = 0; i < text.Length; i++)
            {
                SKTypeface found;
                int matchedChars;
                if (char.IsSurrogate(text[i]))
                {
                    // A lone surrogate, including a high surrogate at the very end, is skipped
                    // rather than matched.
                    if (i == text.Length - 1)
                        continue;

                    if (!char.IsSurrogatePair(text[i], text[i + 1]))
                        continue;

                    var unicode32 = char.ConvertToUtf32(text[i], text[i + 1]);
                    // Skips the low surrogate already combined into unicode32.
                    i++;
                    found = DefaultFontManager.MatchCharacter(fontFamily, weight, (int)fontStyleWidth, fontStyleSlant, bcp47, unicode32);

                }
                else
                {
                    found = DefaultFontManager.MatchCharacter(fontFamily, weight, (int)fontStyleWidth, fontStyleSlant, bcp47, text[i]);
                }

                if (found != null)
                {
                    if (chosenTypeface == null)
                        chosenTypeface = found;

                    if (found.ContainsGlyphs(text))
                    {
                        chosenTypeface = found;
                        break;
                    }

                    matchedChars = found.CountGlyphs(text);
                    if (matchedChars > maxMatched)
                    {
                        maxMatched = matchedChars;
                        chosenTypeface = found;
                    }
                }
            }

            // When nothing matched, the call retries with the default family, upright and at
            // normal width, moving the weight 100 toward 400. For example, 700 retries as 600,
            // then 500, then 400, and 200 retries as 300, then 400. A first call already at 400
            // also retries once at 400.
            if (chosenTypeface == null)
            {
                if (weight != 400 || recurseState == 0)
                {
                    var newWeight = 400;
                    if (weight > 500)
                        newWeight = weight - 100;
                    else if (weight < 300)
                        newWeight = weight + 100;

                    return GetTypefaceForString(null, DefaultTypeface.FamilyName, newWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, bcp47, text, 1);
                }
            }

            // Reached only at weight 400 after a retry. It asks the default family for a face that
            // draws 'A' and returns null if even that finds nothing, since state 2 recurses no
            // further.
            if (chosenTypeface == null && recurseState < 2)
                return GetTypefaceForString(null, DefaultTypeface.FamilyName, 400, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, bcp47, "A", 2);

            return chosenTypeface;
        }

        public delegate void TargetCharacterTypeFound(int index, int length);

        /// <summary>
        /// Emoji runs are reported in text order through the callback and never overlap, because
        /// the scan resumes after each hit.
        /// </summary>
        public void FindAllEmoji(string text, TargetCharacterTypeFound charactersFound)
        {
            var i = 0;

            while (i < text.Length)
            {
                // Chars below this value are not tried as the start of an emoji and are passed
                // over one at a time.
                if (text[i] < 0x1F40)
                {
                    i++;
                    continue;
                }

                var bestLength = -1;
                var blanksFound = 0;

                // Grows the candidate from 2 chars, keeping the longest one IsEmoji accepts as a
                // single emoji, and gives up after two failures in a row. For example, if lengths
                // 2 and 4 pass and 3, 5 and 6 fail, the loop stops after 6 with bestLength 4.
                for (var length = 2; i + length <= text.Length; length++)
                {
                    if (IsEmoji(text.Substring(i, length), false))
                    {
                        bestLength = length;
                        blanksFound = 0;
                    }
                    else
                    {
                        blanksFound++;
                        if (blanksFound > 1)
                            break;
                    }
                }

                if (bestLength > 0)
                {
                    charactersFound(i, bestLength);
                    i += bestLength;
                }
                else
                    i++;
            }
        }

        /// <summary>
        /// Reports ranges of chars that share one block index, widened over neighbouring undirected
        /// chars where no directed char intervenes.
        /// </summary>
        public void FindAllExtendedCharacters(string text, TargetCharacterTypeFound charactersFound)
        {
            // A quick pre-check on the shared Instance: text with no char at or above 256, other
            // than the five exception chars, reports nothing.
            if (!Instance.ContainsExtendedCharacters(text))
                return;

            // Each range is a maximal run of chars sharing one table index above 2, and
            // unicodeBlock holds that index.
            int rangeStart = GetExtendedRange(text, 0, out int rangeLength, out int unicodeBlock);

            while (rangeStart != -1)
            {
                int nextRangeStart = GetExtendedRange(text, rangeStart + rangeLength, out int nextRangeLength, out int nextUnicodeBlock);

                // Two runs with the same index and only undirected chars between them are merged,
                // and the grown range is checked again against the run after it. For example, runs
                // at 0 (length 3) and 5 (length 2) with an undirected gap at 3..4 become one range
                // at 0 with length 7.
                if (nextRangeStart != -1 && nextUnicodeBlock == unicodeBlock)
                {
                    int betweenRangeStart = rangeStart + rangeLength;
                    int betweenRangeLength = nextRangeStart - (rangeStart + rangeLength);
                    if (ContainsDirectedCharacters(text.Substring(betweenRangeStart, betweenRangeLength)))
                    {
                        // A directed char in the gap ends the range before the gap.
                        charactersFound(rangeStart, rangeLength);
                    }
                    else
                    {
                        //we extend the length of this extendedtext to now include undirected characters and the next extendedtext, these are separated by undirected characters, we will add another range later for these undirected characters
                        rangeLength += betweenRangeLength + nextRangeLength;
                        continue;
                    }
                }
                else
                {
                    //we extend the length of this extendedtext to now include undirected characters
                    var length = (nextRangeStart != -1 ? nextRangeStart : text.Length) - (rangeStart + rangeLength);
                    // When the next run has a different index, or there is none, the gap up to it
                    // (or to the end of text) is appended only if it holds no directed char.
                    if (ContainsDirectedCharacters(text.Substring(rangeStart + rangeLength, length)))
                        charactersFound(rangeStart, rangeLength);
                    else
                        charactersFound(rangeStart, rangeLength + length);
                }

                // Without a further run the scan ends; otherwise that run becomes the current one,
                // with its own index.
                if (nextRangeStart == -1)
                    break;

                rangeStart = nextRangeStart;
                rangeLength = nextRangeLength;
                unicodeBlock = nextUnicodeBlock;
                continue;
            }
        }

        /// <summary>
        /// True when any char is not undirected according to WordBreaker; an empty string gives
        /// false, so a zero-length gap never blocks a merge.
        /// </summary>
        private bool ContainsDirectedCharacters(string text)
        {
            foreach (var c in text)
            {
                if (!WordBreaker.IsUndirected(c))
                    return true;
            }

            return false;
        }

        private bool ContainsExtendedCharacters(string text)
        {
            for (var i = 0; i < text.Length; i++)
            {
                if(IsExtendedCharacter(text[i]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Chars below 256 and the five exception chars are not extended; every other char is,
        /// including surrogate halves.
        /// </summary>
        private bool IsExtendedCharacter(char c)
        {
            if (c < 256)
                return false;

            if (IsExtendedCharacterException(c))
                return false;

            return true;
        }

        /// <summary>
        /// GetUnicodeBlock maps the same chars to index 0, so they never start a run and they end
        /// any run they meet.
        /// </summary>
        private static bool IsExtendedCharacterException(char c)
        {
            return c == 0x2018 || c == 0x2019 || c == 0x201A || c == 0x201C || c == 0x201D;
        }

        /// <summary>
        /// Sorted ascending; GetUnicodeBlock turns a char into the index of the first entry greater
        /// than it.
        /// </summary>
        private static uint[] unicodeBlocksBoundaries = {
            0x0080,
            0x0100,
            0x0180,
            0x0250,
            0x02B0,
            0x0300,
            0x0370,
            0x0400,
            0x0500,
            0x0530,
            0x0590,
            0x0600,
            0x0700,
            0x0750,
            0x0780,
            0x07C0,
            0x0800,
            0x0840,
            0x0860,
            0x08A0,
            0x0900,
            0x0980,
            0x0A00,
            0x0A80,
            0x0B00,
            0x0B80,
            0x0C00,
            0x0C80,
            0x0D00,
            0x0D80,
            0x0E00,
            0x0E80,
            0x0F00,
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
        /// A linear scan. For example, 0x41 gives 0 because the first entry already exceeds it,
        /// 0xE9 gives 1, and a char at or beyond every entry would give the array length.
        /// </summary>
        private static int GetUnicodeBlock(char c)
        {
            if (IsExtendedCharacterException(c))
                return 0;

            for (var i = 0; i < unicodeBlocksBoundaries.Length; i++)
            {
                if (unicodeBlocksBoundaries[i] > c)
                    return i;
            }

            return unicodeBlocksBoundaries.Length;
        }

        /// <summary>
        /// Finds the first run from startFrom whose chars share one index above 2, which means
        /// chars at or above the third entry. It returns the run's start, or -1 with length 0 when
        /// there is none; the run ends at the first char with a different index, or at the end of
        /// text.
        /// </summary>
        private static int GetExtendedRange(string text, int startFrom, out int length, out int unicodeBlock)
        {
            unicodeBlock = 0;
            var rangeStarts = -1;

            for (var i = startFrom; i < text.Length; i++)
            {
                var currentUnicodeBlock = GetUnicodeBlock(text[i]);
                if (rangeStarts == -1)
                {
                    if (currentUnicodeBlock > 2)
                        rangeStarts = i;
                }
                else
                {
                    if (currentUnicodeBlock != unicodeBlock)
                    {
                        length = i - rangeStarts;
                        return rangeStarts;
                    }
                }

                // unicodeBlock trails the char just scanned, so inside a run it holds the run's
                // index when the next char is compared.
                unicodeBlock = currentUnicodeBlock;
            }

            if (rangeStarts != -1)
                length = text.Length - rangeStarts;
            else
                length = 0;

            return rangeStarts;
        }
    }
}
