/*
 * Splits a string into runs of emoji and of non-Latin script, and picks SkiaSharp typefaces that
 * can draw a given text. FindCharacterRuns calls FindEmoji first; FindEmoji grows candidate
 * substrings and asks IsEmojiSequence whether the emoji typeface accepts them. Each emoji span is
 * overwritten with 'a' in a copy of the text, so FindNonLatinRuns does not report it again when it
 * groups characters by their index in BlockStarts. Both lists are merged and sorted by start. The
 * single shared instance keeps the font manager and emoji typeface matched in its constructor,
 * plus a joiner glyph id that is read lazily, while MatchTypeface falls back to the
 * DefaultTypeface family when no per-character match is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace WelreLio.__xxxxxxx_xx_x_x_xxx_x__ {
    public class CharacterTypeDetector {
        /// <summary>
        /// Callback used by FindEmoji and FindNonLatinRuns; start and length count UTF-16 code
        /// units of the scanned string.
        /// </summary>
        public delegate void TargetCharacterTypeFound(int start,int length);
        /// <summary>
        /// Static logger for the missing emoji font error, the joiner glyph warning and the default
        /// typeface info messages.
        /// </summary>
        private static readonly WelreLio.Sys.Logging.ILogger Log = WelreLio.Sys.Logging.LoggerFactory.GetLogger(Decode("\u0098»¿£\u009A\u008E\u009F\u0093+_xs@k@[P+%|\n\u000B\u000E\u000F!\u0019ûþÙýóÖÈÆ", "Ë©5\"E¦ü\u007F-æ^\u00A0"));
        /// <summary>
        /// Created once in the constructor; MatchTypeface asks it for a fallback typeface per code
        /// point.
        /// </summary>
        public readonly SkiaSharp.SKFontManager FontManager;
        private SkiaSharp.SKTypeface EmojiTypeface { get; set; }
        /// <summary>
        /// The constructor is private, so this instance is the only one and its font lookups run
        /// once, at type initialization.
        /// </summary>
        public static readonly CharacterTypeDetector Instance = new CharacterTypeDetector();
        /// <summary>
        /// Sums the first four key characters into a seed and XORs each character with (seed + 7 ×
        /// position) % 255; since % binds tighter than ^, position 2 uses (seed + 14) % 255.
        /// </summary>
        private static string Decode(string text, string key)
        {
            char i = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();

            for (int j = 0; j < chars.Length; j++)
            {
                chars[j] = (char)(chars[j] ^ (i + (j * 7)) % 255);
            }
            return new string(chars);
        }
        /// <summary>
        /// Glyph id of _joinerText in the emoji typeface, filled by EnsureJoinerGlyph; it stays 0
        /// if the lookup returns no glyphs.
        /// </summary>
        ushort _joinerGlyph;
        /// <summary>
        /// Code point passed to MatchCharacter in the constructor to find a typeface that covers
        /// it, which then serves as the emoji typeface.
        /// </summary>
        int _emojiCodePoint = 0x1F600;
        string _probeSuffix = Decode("\uD8A5\uDE9F", "");
        string _joinerText = Decode("ₖ", "");
        /// <summary>
        /// The five skin-tone modifiers and the sixteen variation selectors U+FE00 to U+FE0F;
        /// strict IsEmojiSequence strips them before checking how glyphs are ordered.
        /// </summary>
        string[] _modifiers = { "🏻", "🏼", "🏽", "🏾", "🏿", "\uFE00", "\uFE01", "\uFE02", "\uFE03", "\uFE04", "\uFE05", "\uFE06", "\uFE07", "\uFE08", "\uFE09", "\uFE0A", "\uFE0B", "\uFE0C", "\uFE0D", "\uFE0E", "\uFE0F" };
        /// <summary>
        /// Kept apart from _joinerGlyph so a lookup that yields no glyph still counts as done and
        /// is not repeated.
        /// </summary>
        bool _joinerGlyphLoaded;
        private CharacterTypeDetector()
        {
            FontManager = SkiaSharp.SKFontManager.CreateDefault();
            EmojiTypeface = FontManager.MatchCharacter(_emojiCodePoint );
            // MatchCharacter can return null; then HasEmojiGlyph and IsEmojiSequence return false,
            // and FindEmoji reports nothing.
            if(EmojiTypeface == null) {
                Log.Error(WelreLio.Sys.Logging.LogMessage.Create(Decode("`{ruLGT>ïæúþ¾ÑÕÃß§©¬³ý\u0087\u0084\u0087\u0095e(ayi\u0004IW\u0019,(/19\u0007DQ=\u0012éçýè\u0082ÞÙÛÒå¢¼®Á\u008A\u008AÖ\u0099l\u007Fcv@QJR\u001D%%6y\u0017\u000E\u0002\u0019\\íåå¸ýÃ\u008DÑß«½±µ²\u0080ÂÓ®j`c7wV\u000CR\u001A*& !3D\u0007\u001B\u0014éóïáõÌÄ\u0091×Ñæ\u009A½µ\u0086\u0086\u0087\u0084Þ1#41\u0008\u0003\u001A\u001D\u0014", ""),new object[0]),52);
            }
        }
        
        /// <summary>
        /// One classified span; Start and Length are in UTF-16 code units of the text passed to
        /// FindCharacterRuns.
        /// </summary>
        public struct CharacterRun
        {
            public CharacterType Type;
            public Int32 Start;
            public Int32 Length;
        }
        public enum CharacterType { Other,NonLatin,Emoji }
        /// <summary>
        /// Emoji runs are found on the original text, then non-Latin runs on a copy in which every
        /// emoji code unit is 'a', so the two kinds never overlap; for "ab" plus a surrogate-pair
        /// emoji found as (2,2), the copy is "abaa".
        /// </summary>
        public List<CharacterRun> FindCharacterRuns(String text)
        {
            List<CharacterRun> runs = new List<CharacterRun>();
            Char[] chars = text.ToCharArray();
            FindEmoji(text,delegate (Int32 start,Int32 length)
    {
        runs.Add(new CharacterRun
        {Type = CharacterType.Emoji,Start = start,Length = length});
        for (int i = start; i < start + length; i++)
        {
            // 'a' is below 128, so GetUnicodeBlock gives it block 0 and FindScriptRun never starts
            // a run on a masked emoji.
            chars[i] = ('a');
        }
        return;
    }
    );
            text = new String(chars); 
            FindNonLatinRuns(text,delegate (Int32 start,Int32 length)
    {
        runs.Add(new CharacterRun
        {Type = CharacterType.NonLatin,Start = start,Length = length});
        return;
    }
    );
            // Subtraction cannot overflow because every Start is a non-negative string index.
            runs.Sort((left, right) => {return left.Start - right.Start;});
            return runs;
        }
        /// <summary>
        /// Glyph id 0 is the font's missing glyph, so this returns true as soon as any code point
        /// of text maps to a real glyph.
        /// </summary>
        public Boolean HasEmojiGlyph(String text)
        {
            if(EmojiTypeface == null) {
                return false;
            }
            UInt16[] glyphs = EmojiTypeface.GetGlyphs(text);
            foreach(UInt16 glyph in glyphs)
            {
                if(glyph != 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns without setting the flag when there is no emoji typeface, so the lookup is tried
        /// again on the next call.
        /// </summary>
        void EnsureJoinerGlyph() {
            if(!(_joinerGlyphLoaded)) {
                if(EmojiTypeface == null) {
                    return;
                }
                var glyphs = EmojiTypeface.GetGlyphs(_joinerText);
                if(glyphs.Length > 0) {
                    _joinerGlyph = glyphs[0];
                } else {
                    Log.Warn(WelreLio.Sys.Logging.LogMessage.Create(Decode("Š`<8ĩ","KYv\u0087\t:b"),new object[0]),132);
                }
                _joinerGlyphLoaded = true;
            }
        }

        /// <summary>
        /// Decides by glyph counts in the emoji typeface: one glyph for text with two once the
        /// probe suffix is appended is an immediate yes. Otherwise the suffix must add exactly one
        /// to the count. Lenient mode stops there, while strict mode also requires that, once
        /// modifiers are removed, no two non-joiner glyphs are adjacent.
        /// </summary>
        public Boolean IsEmojiSequence(String text,Boolean lenient) {
            if(EmojiTypeface == null) {
                return false;
            }
            EnsureJoinerGlyph();
            text = text.Replace(' ','a'); // Hack.
            var glyphs = EmojiTypeface.GetGlyphs(text);
            var probeCount = EmojiTypeface.CountGlyphs(text + _probeSuffix);
            if(glyphs.Length == 1 && probeCount == 2) {
                return true;
            }
            if(glyphs.Length+1 != probeCount) {
                return false;
            }
            if(lenient) {
                return true;
            }
            // Glyphs are fetched again only if removing modifiers changed the text, saving a
            // lookup in the common case.
            var original = text;
            for(int i=0; i<_modifiers.Length; i++) {
                text = text.Replace(_modifiers[i],"");
            }
            if(text != original) {
                glyphs = EmojiTypeface.GetGlyphs(text);
            }
            // Starts as true so the first glyph is accepted; for ids [A, J, B] with J the joiner
            // this returns true, for [A, B] it returns false at B.
            Boolean afterJoiner = true;
            for(Int32 index = 0; index<glyphs.Length; index++) {
                if(glyphs[index] == _joinerGlyph) {
                    afterJoiner = true;
                } else if(afterJoiner) {
                    afterJoiner = false;
                } else {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Cache for DefaultTypeface, filled on the first access whose lookup succeeds.
        /// </summary>
        static SkiaSharp.SKTypeface _defaultTypeface = null;
        /// <summary>
        /// Prefers SKTypeface.Default; otherwise tries three family names in a fixed order, then
        /// the first installed family, and logs the choice and its weight before returning it.
        /// </summary>
        public static SkiaSharp.SKTypeface DefaultTypeface { get {
                if(_defaultTypeface != null) {
                    return _defaultTypeface;
                }
                if(SkiaSharp.SKTypeface.Default != null) {
                    _defaultTypeface = SkiaSharp.SKTypeface.Default;
                } else {
                    var families = SkiaSharp.SKFontManager.Default.GetFontFamilies();
                    string familyName = null;
                    if(families.Contains(Decode("©gn\u007Fr",""))) {
                        familyName = Decode("®`k|\u007F","");
                    } else if(families.Contains(Decode("z0 1;","ª\u0007³Õ&hNÊ\u0089ÍÈ"))) {
                        familyName = Decode("Bxxys","4àµ8B:");
                    } else if(families.Contains(Decode("MIO[O-","àÒ47õ\u0008¯©Àï¡m\u0093"))) {
                        familyName = Decode("ÈÎÊÀÂÒ","{,\u0089ic»ÇE~>");
                    } else {
                        familyName = families[0]; // First on this machine.
                    }
                    _defaultTypeface = SkiaSharp.SKFontManager.Default.MatchFamily(familyName);
                }
                Log.Info(WelreLio.Sys.Logging.LogMessage.Create(Decode("RcfwIASFq%+>0.M.\u0014\u001E\u001EóáàÏÛÙÕÑß¦©ó©\u0084\u009CÏ", "\n¼\u0092§Hà+H\u0084@") + string.Format("{0}",(_defaultTypeface != null)),new object[0]),223);
                Log.Info(WelreLio.Sys.Logging.LogMessage.Create(Decode("XypAsKMH\u000B/=(:\u0014C0\u001EäèåûêñÕÃß§©¬³ýÕÑÒ", "¢Ò&oE«") + _defaultTypeface.FamilyName +Decode("¨½¬½","\u0099^\u009Có") + string.Format("{0}",_defaultTypeface.FontWeight),new object[0]),224);
                return _defaultTypeface;
            } }
        /// <summary>
        /// Ascending start code points of Unicode blocks, beginning at 128; GetUnicodeBlock returns
        /// the index of the first entry greater than a character, so 'A' gets 0, 'é' (233) gets 1
        /// and Cyrillic 'м' (1084) gets 8.
        /// </summary>
        private static readonly UInt32[] BlockStarts = new UInt32[] { 128, 256, 384, 592, 688, 768, 880, 1024, 1280, 1328, 1424, 1536, 1792, 1872, 1920, 1984, 2048, 2112, 2144, 2208, 2304, 2432, 2560, 2688, 2816, 2944, 3072, 3200, 3328, 3456, 3584, 3712, 3840, 4096, 4256, 4352, 4608, 4992, 5024, 5120, 5760, 5792, 5888, 5920, 5952, 5984, 6016, 6144, 6320, 6400, 6480, 6528, 6624, 6656, 6688, 6832, 6912, 7040, 7104, 7168, 7248, 7296, 7312, 7360, 7376, 7424, 7552, 7616, 7680, 7936, 8192, 8304, 8352, 8400, 8448, 8528, 8592, 8704, 8960, 9216, 9280, 9312, 9472, 9600, 9632, 9728, 9984, 10176, 10224, 10240, 10496, 10624, 10752, 11008, 11264, 11360, 11392, 11520, 11568, 11648, 11744, 11776, 11904, 12032, 12272, 12288, 12352, 12448, 12544, 12592, 12688, 12704, 12736, 12784, 12800, 13056, 13312, 19904, 19968, 40960, 42128, 42192, 42240, 42560, 42656, 42752, 42784, 43008, 43056, 43072, 43136, 43232, 43264, 43312, 43360, 43392, 43488, 43520, 43616, 43648, 43744, 43776, 43824, 43888, 43968, 44032, 55216, 55296, 57344, 63744, 64256, 64336, 65024, 65040, 65056, 65072, 65104, 65136, 65280, 65520, 65536, 65664, 65792, 65856, 65936, 66000, 66176, 66208, 66272, 66304, 66352, 66384, 66432, 66464, 66560, 66640, 66688, 66736, 66816, 66864, 67072, 67584, 67648, 67680, 67712, 67808, 67840, 67872, 67968, 68000, 68096, 68192, 68224, 68288, 68352, 68416, 68448, 68480, 68608, 68736, 68864, 69216, 69376, 69424, 69632, 69760, 69840, 69888, 69968, 70016, 70112, 70144, 70272, 70320, 70400, 70656, 70784, 71040, 71168, 71264, 71296, 71424, 71680, 71840, 72192, 72272, 72384, 72704, 72816, 72960, 73056, 73440, 73728, 74752, 74880, 77824, 82944, 92160, 92736, 92880, 92928, 93760, 93952, 94176, 94208, 100352, 110592, 110848, 110960, 113664, 113824, 118784, 119040, 119296, 119520, 119552, 119648, 119808, 120832, 122880, 124928, 125184, 126064, 126464, 126976, 127024, 127136, 127232, 127488, 127744, 128512, 128592, 128640, 128768, 128896, 129024, 129280, 129536, 131072, 173824, 177984, 178208, 183984, 194560, 917504, 917760, 983040, 1048576 };
        /// <summary>
        /// Matches U+2018, U+2019, U+201A, U+201C and U+201D, the curly single and double quotes
        /// and the low single quote.
        /// </summary>
        private static Boolean IsTypographicQuote(Char character)
        {
            return (character == '\u2018') || (character == '\u2019') || (character == '\u201A') || (character == '\u201C') || (character == '\u201D');
        }

        /// <summary>
        /// Asks WordBreaker.IsUndirected about each character; an empty string yields false, which
        /// lets an empty gap be merged.
        /// </summary>
        private Boolean HasNonNeutralCharacter(String text)
        {
            var chars =text;
            for(int i = 0; i<chars.Length; i++) {
                if(!WelreLio.SkiaCommon.WordBreaker.IsUndirected(chars[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Used only as a cheap pre-check before FindNonLatinRuns scans for script runs.
        /// </summary>
        private Boolean ContainsNonLatin(String text)
        {
            for(Int32 index = 0; index<text.Length; index++) {
                if(IsNonLatin(text[index])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Code units 256 to 383 count as non-Latin here, yet FindScriptRun only starts runs at
        /// block 3, which begins at 384.
        /// </summary>
        private Boolean IsNonLatin(Char character)
        {
            return (character >= 256) && !(IsTypographicQuote(character));
        }
        /// <summary>
        /// If the given typeface covers the whole text it is returned as is. Otherwise every code
        /// point is matched through FontManager: lone surrogates are skipped, a candidate covering
        /// all of text wins at once, and else the one with the most glyphs is kept. With no
        /// candidate at all, it retries with the default family. For example, weight 700 at attempt
        /// 0 retries at 600, then 500, then 400, all at attempt 1, and finally once with a fixed
        /// probe text at attempt 2.
        /// </summary>
        public SkiaSharp.SKTypeface MatchTypeface(SkiaSharp.SKTypeface typeface, String familyName, Int32 weight, SkiaSharp.SKFontStyleWidth width , SkiaSharp.SKFontStyleSlant slant, String[] bcp47, String text, Int32 attempt = 0)
        {
            if(typeface != null && typeface.ContainsGlyphs(text)) {
                return typeface;
            }
            int bestCount = 0;
            SkiaSharp.SKTypeface bestTypeface = null;
            for (int i = 0; i < text.Length; i++)
            {
                SkiaSharp.SKTypeface candidate = null;
                if(Char.IsSurrogate(text[i])) {
                    if(i == text.Length - 1 || !Char.IsSurrogatePair(text[i],text[i+1])) {
                        continue;
                    }
                    int codePoint = Char.ConvertToUtf32(text[i],text[i+1]);
                    i++;
                    candidate = FontManager.MatchCharacter(familyName,weight,(int)width,slant,bcp47,codePoint);
                } else {
                    candidate = FontManager.MatchCharacter(familyName, weight, (int)width, slant, bcp47, text[i]);
            
                }
                if(candidate != null) {
                    // The first candidate found is kept even if CountGlyphs later finds no better
                    // one.
                    if(bestTypeface == null) {
                        bestTypeface = candidate;
                    }
                    if(candidate.ContainsGlyphs(text)) {
                        bestTypeface = candidate;
                        break;
                    } else {
                        var count = candidate.CountGlyphs(text);
                        if(count > bestCount) {
                            bestCount = count;
                            bestTypeface = candidate;
                        }
                    }
                }
            }
            if(bestTypeface == null) {
                // Moves the weight 100 toward the 300 to 500 band, or resets it to Normal (400)
                // inside that band, so the recursion always ends at weight 400.
                if(weight != 400 || attempt == 0) {
                    SkiaSharp.SKFontStyleWeight fallbackWeight = SkiaSharp.SKFontStyleWeight.Normal;
                    if (weight > 500) {
                        fallbackWeight = (SkiaSharp.SKFontStyleWeight)(weight - 100);
                    } else if (weight < 300) {
                        fallbackWeight = (SkiaSharp.SKFontStyleWeight)(weight + 100);
                    }
                    return MatchTypeface(null, DefaultTypeface.FamilyName, (Int32)fallbackWeight, SkiaSharp.SKFontStyleWidth.Normal, SkiaSharp.SKFontStyleSlant.Upright, bcp47, text, 1);
                }
            }
            // Reached only at weight 400 on attempt 1 or 2; attempt 2 stops the recursion, and
            // null is returned if even the probe text has no match.
            if (bestTypeface == null && attempt < 2) {
                return MatchTypeface(null, DefaultTypeface.FamilyName, (Int32)SkiaSharp.SKFontStyleWeight.Normal,
                    SkiaSharp.SKFontStyleWidth.Normal, SkiaSharp.SKFontStyleSlant.Upright, bcp47,
                    Decode("B" , ""), 2);
            }
            return bestTypeface;
        }

        /// <summary>
        /// Returns null when the constructor found no emoji typeface.
        /// </summary>
        public SkiaSharp.SKTypeface GetEmojiTypeface() {
            if(EmojiTypeface != null) {
                return EmojiTypeface;
            }
            return null;
        }

        /// <summary>
        /// Code units below 8000 are skipped at once. From any other index, lengths 2, 3 and so on
        /// are tried with strict IsEmojiSequence, keeping the longest accepted, and the search
        /// stops after two rejections in a row. If lengths 2 and 4 pass while 3, 5 and 6 fail, it
        /// stops at 6 and reports length 4.
        /// </summary>
        public void FindEmoji(String text ,TargetCharacterTypeFound found)
        {
            int index = 0;
            while (index < text.Length) {
                var character = text[index];
                if(character < 8000) {
                    index++;
                    continue;
                }
                int bestLength = -1;
                int misses = 0;
                for (int length = 2; index + length <= text.Length; length++) {
                    if(IsEmojiSequence(text.Substring(index,length),false)) {
                        bestLength = length;
                        misses = 0;
                    } else {
                        misses++;
                        if(misses > 1) {
                            break;
                        }
                    }
                }
                if(bestLength > 0) {
                    found(index, bestLength);
                    index = index + bestLength;
                } else {
                    index = index + 1; // Skip to next character if we didn't find any emoji.
                }
            }
        }
        /// <summary>
        /// Each script run is extended over following runs of the same block when the gap holds
        /// only IsUndirected characters, and over the trailing gap up to the next run or the end
        /// under the same condition. For "мир, да" the run starts as (0,3); if both ", " characters
        /// are undirected it becomes (0,7).
        /// </summary>
        public void FindNonLatinRuns(String text , TargetCharacterTypeFound found)
        {
            if(Instance.ContainsNonLatin(text)) {
                Int32 start = FindScriptRun(text,0,out Int32 length,out Int32 block);
                while(start != -1) {
                    Int32 next;
                    Int32 nextLength;
                    Int32 nextBlock;
                    while(true) {
                        next = FindScriptRun(text,start+length,out nextLength,out nextBlock);
                        if(next != -1 && nextBlock == block) {
                            Int32 gap = next - (start + length);
                            if(HasNonNeutralCharacter(text.Substring(start+length,gap))) {
                                // A directed character in the gap ends this run; the same-block
                                // run found at next becomes the following one.
                                break;
                            }
                            length = length + gap + nextLength;
                            continue;
                        }
                        Int32 rest = ((next != -1 ? next : text.Length) - (start+length));
                        if(!HasNonNeutralCharacter(text.Substring(start+length,rest))) {
                            length += rest;
                        }
                        break;
                    }
                    found(start,length);
                    // When no further run exists, the text has been fully scanned.
                    if(next == -1) {
                        break;
                    }
                    start = next;
                    length = nextLength;
                    block = nextBlock;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first character at or after startIndex whose block is above 2,
        /// or -1, and sets length to the number of following characters sharing that block. block
        /// is updated on every step, so while a run is open it holds the run's own block.
        /// </summary>
        private static Int32 FindScriptRun(String text,Int32 startIndex,out Int32 length,out Int32 block)
        {
            block = 0;
            Int32 runStart = -1;
            for(Int32 index = startIndex; index<text.Length; index++) {
                Int32 currentBlock = GetUnicodeBlock(text[index]);
                if(runStart == -1) {
                    if(currentBlock > 2) {
                        runStart = index;
                    }
                } else if(currentBlock != block) {
                    length  = index-runStart;
                    return runStart;
                }
                block = currentBlock;
            }

            if(runStart != -1) {
                length = text.Length-runStart;
            } else {
                length = 0;
            }

            return runStart;
        }
        /// <summary>
        /// Typographic quotes are forced to block 0 like ASCII, so they never start a script run
        /// and end any run they appear in; a character at or above every entry would get
        /// BlockStarts.Length.
        /// </summary>
        private static Int32 GetUnicodeBlock(Char character)
        {
            if(IsTypographicQuote(character)) {
                return 0;
            }
            for(Int32 index = 0; index<BlockStarts.Length; index++) {
                if(BlockStarts[index] > character) {
                    return index;
                }
            }
            return BlockStarts.Length;
        }
    }
}
