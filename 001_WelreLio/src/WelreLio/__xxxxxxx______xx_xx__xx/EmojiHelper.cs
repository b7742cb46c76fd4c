/*
 * Splits a string into emoji spans and non-Latin script spans and picks SkiaSharp typefaces that
 * can draw a given text. A single shared instance holds a default font manager and an emoji
 * typeface matched once at construction; every glyph test here goes through that typeface. GetRuns
 * calls FindEmojis, which probes growing substrings with IsEmoji, then masks the found spans and
 * hands the rest to FindScriptRuns, which groups characters by their index in BlockStarts.
 * FindTypeface asks the font manager per code point and, when nothing matches, retries through the
 * lazily cached DefaultTypeface.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using WelreLio.Sys.Logging;

/*
 * This script manage the emoji/unicode symbols glyph between sentences
 */

namespace WelreLio.__xxxxxxx______xx_xx__xx
{
    public class EmojiHelper
    {
        /// <summary>
        /// The logger name comes from Decode at type initialisation, so Decode must be able to run
        /// before any instance exists.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(Decode("", "N#²\u008C8¾ê"));
        /// <summary>
        /// Only instance; the private constructor runs once, and FindScriptRuns calls
        /// ContainsNonLatin through this field rather than through this.
        /// </summary>
        public static readonly EmojiHelper Instance = new();

        /// <summary>
        /// Receives a span as UTF-16 start index and length in chars, not code points.
        /// </summary>
        public delegate void TargetCharacterTypeFound(int start, int length);
        public enum RunType : int { Text, Script, Emoji }

        /// <summary>
        /// Static cache filled on first read of DefaultTypeface and then returned unchanged.
        /// </summary>
        private static SKTypeface defaultTypeface = null;
        public readonly SKFontManager FontManager;

        /// <summary>
        /// Set by LoadZeroGlyph after the first probe, even when that probe returned no glyphs, so
        /// the probe is not retried.
        /// </summary>
        private bool zeroGlyphLoaded = false;
        private ushort zeroGlyph = 0;
        private int emojiCodepoint = 0x1F600;
        
        /// <summary>
        /// Appended to candidates in IsEmoji so the glyph counts with and without it can be
        /// compared.
        /// </summary>
        private string probeSuffix = Decode("𱋀", "ùñbk[7\u00150¸");
        private string zeroGlyphProbe = Decode("―", ";DWATÝ¼u");

        /// <summary>
        /// The five skin-tone modifiers and the sixteen variation selectors U+FE00 to U+FE0F;
        /// IsEmoji strips every one of them before its adjacency check.
        /// </summary>
        private string[] modifiers = { "🏻", "🏼", "🏽", "🏾", "🏿",
            "\uFE00", "\uFE01", "\uFE02", "\uFE03", "\uFE04", "\uFE05", "\uFE06", "\uFE07",
            "\uFE08", "\uFE09", "\uFE0A", "\uFE0B", "\uFE0C", "\uFE0D", "\uFE0E", "\uFE0F" };

        private SKTypeface EmojiTypeface { get; set; }

        /// <summary>
        /// When MatchCharacter finds no font for the emoji code point, EmojiTypeface stays null,
        /// and from then on HasAnyGlyph and IsEmoji return false, GetEmojiTypeface returns null,
        /// and LoadZeroGlyph does nothing.
        /// </summary>
        private EmojiHelper()
        {
            FontManager = SKFontManager.CreateDefault();

            EmojiTypeface = FontManager.MatchCharacter(emojiCodepoint);

            if (EmojiTypeface == null)
            {
                Logger.Error(LogMessage.Create(Decode("õÌÇÞÑ)*TupLD\u0014O;951?\u0006\tS\u0019îýãò½ÊÄÆ\u0099¢¢î¹³\u0082\u008E\u0094\u009C.'KxsICB\u0018H/!8{\u000C\u0006\u0004W\u001Cà¬÷óÒØÃ×Ä¡¯ò¸\u008E\u0083Î\u0082\u0095hg2wOS\u000EWYc/51+\u0007\u000F\u0018\u001E¬©Äÿ÷Ö\u008CÚÉá©ï½³\u008B\u009C\u009CÙmab\u007FiE_[V.g!;|4\u0003\u001F\u001C\u0010ñþ´¬\u008C\u0089\u009A\u009D\u0094ïæù", "@Á#º\u0090õ\tUuíËJ")));
            }
        }

        /// <summary>
        /// One span of the source string in UTF-16 units; GetRuns produces only Emoji and Script
        /// entries and lists no entry for the spans between them.
        /// </summary>
        public struct TextRun
        {
            public RunType Type;
            public int Start;
            public int Length;
        }

        /// <summary>
        /// Runs come back sorted by Start. Emoji spans are found first and overwritten with 'a' in
        /// a copy, so FindScriptRuns cannot start a run inside an emoji: 'a' gets block index 0,
        /// and runs start only at index 3 or above.
        /// </summary>
        public List<TextRun> GetRuns(string text)
        {
            List<TextRun> runs = new();

            char[] chars = text.ToCharArray();

            FindEmojis(text, delegate (int start, int length)
            {
                runs.Add(new TextRun
                {
                    Type = RunType.Emoji,
                    Start = start,
                    Length = length
                });
                for (int index = start; index < start + length; index++)
                {
                    // Masking acts on the char array, so it has to happen before the new string is
                    // built on the next step.
                    chars[index] = 'a';
                }
            });

            text = new string(chars);

            FindScriptRuns(text, delegate (int start, int length)
            {
                runs.Add(new TextRun
                {
                    Type = RunType.Script,
                    Start = start,
                    Length = length
                });
            });

            // Subtraction is a valid ordering here because Start values are non-negative string
            // indexes.
            runs.Sort(delegate (TextRun first, TextRun second)
            {
                return first.Start - second.Start;
            });

            return runs;
        }

        /// <summary>
        /// Glyph id 0 is the font's missing-glyph entry, so one non-zero id means at least one
        /// character of text is covered.
        /// </summary>
        public bool HasAnyGlyph(string text)
        {
            if (EmojiTypeface == null)
            {
                return false;
            }

            foreach (ushort glyph in EmojiTypeface.GetGlyphs(text))
            {
                if (glyph != 0)
                {
                    return true;
                }
            }

            return false;
        }

        // Get the zero glyph (which is the "no glyph" glyph) to compare against later
        private void LoadZeroGlyph()
        {
            // Returns early without setting the flag when there is no emoji typeface, leaving
            // zeroGlyph at 0. An empty probe result keeps 0 and logs a warning.
            if (!zeroGlyphLoaded)
            {
                if (EmojiTypeface == null)
                {
                    return;
                }

                ushort[] glyphs = EmojiTypeface.GetGlyphs(zeroGlyphProbe);
                if (glyphs.Length > 0)
                {
                    zeroGlyph = glyphs[0];
                }
                else
                {
                    Logger.Warn(LogMessage.Create(Decode("?ìÿýü¿ÈÂÀ\u009B¤\u00A0¾³þ¿\u0089\u0081\u0095U`tcvoCZT$:o11\u001D\u001B\u001A", "87_\u00AD«\u0093ñø2@")));
                }

                zeroGlyphLoaded = true;
            }
        }

        // acceptVariant determines if we should return true if the character actually exists accompanied by an U+FE0F variant selector.
        public bool IsEmoji(string text, bool acceptVariant)
        {
            if (EmojiTypeface == null)
            {
                return false;
            }

            LoadZeroGlyph();

            // Spaces become 'a' so a space inside a candidate counts as an ordinary non-emoji
            // glyph in the checks below.
            text = text.Replace(' ', 'a');

            ushort[] glyphs = EmojiTypeface.GetGlyphs(text);
            // Example: a candidate giving one glyph alone and two with the suffix is accepted at
            // once. Otherwise the suffix count must be exactly one more than the plain glyph
            // count, or the candidate is rejected.
            int countWithSuffix = EmojiTypeface.CountGlyphs(text + probeSuffix);
            if (glyphs.Length == 1 && countWithSuffix == 2)
            {
                return true;
            }
            else
            {
                if (glyphs.Length + 1 != countWithSuffix)
                {
                    return false;
                }
                else
                {
                    // With acceptVariant set, matching counts are enough. Otherwise the candidate
                    // still has to pass the stripped adjacency test below.
                    if (acceptVariant)
                    {
                        return true;
                    }
                }
            }

            // Glyphs are looked up again only when stripping actually removed something, so glyphs
            // always match the text being checked.
            string original = text;
            for (int i = 0; i < modifiers.Length; i++)
            {
                text = text.Replace(modifiers[i], "");
            }

            if (text != original)
            {
                glyphs = EmojiTypeface.GetGlyphs(text);
            }

            // Rejects any two non-zero glyphs in a row. Example with Z as zeroGlyph: [G, Z, G]
            // passes, [G, G] fails, and an empty array passes.
            bool previousWasZero = true;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == zeroGlyph)
                {
                    previousWasZero = true;
                    continue;
                }

                if (previousWasZero == false)
                {
                    return false;
                }

                previousWasZero = false;
            }

            return true;
        }

        /// <summary>
        /// Returns the typeface matched in the constructor, or null when none was found.
        /// </summary>
        public SKTypeface GetEmojiTypeface()
        {
            if (EmojiTypeface != null)
            {
                return EmojiTypeface;
            }

            return null;
        }

        /// <summary>
        /// The first call fills the static cache, preferring SKTypeface.Default. Only when that is
        /// null does it check the installed families for three preferred names in order and
        /// otherwise take the first family listed. Both log lines run on that first call only.
        /// </summary>
        public static SKTypeface DefaultTypeface
        {
            get
            {
                if (defaultTypeface != null)
                {
                    return defaultTypeface;
                }

                if (SKTypeface.Default != null)
                {
                    defaultTypeface = SKTypeface.Default;
                }
                else
                {
                    string[] families = SKFontManager.Default.GetFontFamilies();

                    string familyName;

                    if (families.Contains(Decode("", "")))
                    {
                        familyName = Decode(" \u001Fæçê", "");
                    }
                    else
                    {
                        if (families.Contains(Decode("\t=?<\u0008", "ò\u008C\u0003ÅÇ·}¬_P")))
                        {
                            familyName = Decode("[SANZ", "\u007FæÒà£\u008E·mÜ");
                        }
                        else
                        {
                            if (families.Contains(Decode("ÆôÀÆÄØ", "\u0086\u0094.K")))
                            {
                                familyName = Decode("ØþúðÒÂ", "î\u0089DÍ]<Ló\u0008\u0007ºUÈ");
                            }
                            else
                            {
                                familyName = families[0];
                            }
                        }
                    }

                    defaultTypeface = SKFontManager.Default.MatchFamily(familyName);
                }

                // Logs whether a typeface was obtained, then its family name and weight.
                Logger.Info(LogMessage.Create(Decode("¶\u0087\u009A\u009BVlhcV@@C_3f\u000B3;\u0005\u001E\u001E\rÔþþðúÂÉÔ\u0098Ì£¹ô", "Ô\u000B\u0018íÓ¡¸/\"óL*\u009D") + $"{defaultTypeface != null}"));
                Logger.Info(LogMessage.Create(Decode("", "") + defaultTypeface.FamilyName + Decode("ýÖÑÒ", "") + $"{defaultTypeface.FontWeight}"));

                return defaultTypeface;
            }
        }

        /// <summary>
        /// Returns current unchanged when it already covers all of text. Otherwise it matches each
        /// code point against the requested style. A match covering the whole text wins at once;
        /// failing that, the match with the highest CountGlyphs wins, and the first match is kept
        /// if no later one beats it.
        /// </summary>
        public SKTypeface FindTypeface(SKTypeface current,
            string familyName,
            int weight,
            SKFontStyleWidth width,
            SKFontStyleSlant slant,
            string[] bcp47,
            string text,
            int attempt = 0)
        {
            if (current != null &&
                current.ContainsGlyphs(text)
                )
            {
                return current;
            }

            // This saves the typeface whose glyphs cover the greatest number of characters in the string.
            int cm = 0;
            SKTypeface bestfinds = null;

            for (int i = 0; i < text.Length; i++)
            {
                SKTypeface match;
                // Surrogate pairs are joined into one UTF-32 value and i skips the low half; a
                // lone or trailing surrogate is skipped and never matched.
                if (char.IsSurrogate(text[i]))
                {
                    if (i == text.Length - 1 || !char.IsSurrogatePair(text[i], text[i + 1]))
                    {
                        continue;
                    }

                    int utf32 = char.ConvertToUtf32(text[i], text[i + 1]);
                    i++;
                    match = FontManager.MatchCharacter(familyName, weight, (int)width, slant, bcp47, utf32);
                }
                else
                {
                    match = FontManager.MatchCharacter(familyName, weight, (int)width, slant, bcp47, text[i]);
                }

                if (match != null)
                {
                    // Kept so that a match is still returned when every CountGlyphs result is 0
                    // and cm never rises.
                    if (bestfinds == null)
                    {
                        bestfinds = match;
                    }
                    if (match.ContainsGlyphs(text))
                    {
                        bestfinds = match;
                        break;
                    }
                    else
                    {
                        int count = match.CountGlyphs(text);
                        if (count > cm)
                        {
                            cm = count;
                            bestfinds = match;
                        }
                    }
                }
            }

            // When nothing matched, retries with the default family, normal width and upright
            // slant, moving the weight 100 toward the 300 to 500 band. Example: 700 goes to 600,
            // then 500, then 400. Weight 400 at attempt 0 retries once at 400.
            if (bestfinds == null)
            {
                if (weight != 400 || attempt == 0)
                {
                    int weigh = 400;
                    if (weight > 500)
                    {
                        weigh = weight - 100;
                    }
                    else if (weight < 300)
                    {
                        weigh = weight + 100;
                    }
                    return FindTypeface(null, DefaultTypeface.FamilyName, weigh, SKFontStyleWidth.Normal,
                        SKFontStyleSlant.Upright, bcp47, text, 1);
                }
            }

            // Reached at attempt 1 with weight 400. The last retry matches a fixed decoded string
            // instead of text, so a typeface found there was chosen for that string, not for the
            // caller's text. At attempt 2 null is returned.
            if (bestfinds == null)
            {
                if (attempt < 2)
                {
                    return FindTypeface(null, DefaultTypeface.FamilyName,
                        400, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, bcp47, Decode("\u0018", ""), 2);
                }
            }
            return bestfinds;
        }

        /// <summary>
        /// Scans left to right and reports each span IsEmoji accepts, then resumes after it. Spans
        /// never overlap, and the callback sees them in order.
        /// </summary>
        public void FindEmojis(string text, EmojiHelper.TargetCharacterTypeFound callback)
        {
            int index = 0;
            while (index < text.Length)
            {
                // Chars below 8000 are skipped without probing the font.
                if (text[index] < 8000u)
                {
                    index++;
                    continue;
                }

                int bestLength = -1;
                int misses = 0;

                // Candidates start at two chars, so one char alone is never tested. The loop keeps
                // the longest accepted length and stops after two rejections in a row. Example: 2
                // yes, 3 no, 4 yes, 5 no, 6 no gives bestLength 4.
                for (int length = 2; index + length <= text.Length; length++)
                {
                    string candidate = text.Substring(index, length);

                    if (IsEmoji(candidate, false))
                    {
                        bestLength = length;
                        misses = 0;
                    }
                    else
                    {
                        misses++;
                        if (misses > 1)
                        {
                            break;
                        }
                    }
                }

                if (bestLength > 0)
                {
                    callback(index, bestLength);
                    index += bestLength;
                }
                else
                {
                    // With no accepted length, only one char is skipped, so the next position
                    // still gets its own probe.
                    index++;
                }
            }
        }

        /// <summary>
        /// Reports maximal spans of chars that share one block index above 2, in order.
        /// Neighbouring runs with the same index are merged when the text between them has no
        /// significant char, and trailing gaps without one are added to the run before them.
        /// </summary>
        public void FindScriptRuns(string text, TargetCharacterTypeFound callback)
        {
            // Skips all work when every char is below 256 or one of the five typographic quotes.
            if (!Instance.ContainsNonLatin(text))
            {
                return;
            }

            int length;
            int block;
            int start = FindNextScriptRun(text, 0, out length, out block);

            while (start != -1)
            {
                int nextLength;
                int nextBlock;
                int nextStart = FindNextScriptRun(text, start + length, out nextLength, out nextBlock);
                if (nextStart != -1 && nextBlock == block)
                {
                    int gapStart = start + length;
                    int gapLength = nextStart - (start + length);
                    string gap = text.Substring(gapStart, gapLength);

                    if (!HasSignificantChar(gap))
                    {
                        // Extends the current run over the gap and the next run. The continue then
                        // looks for a further run from the new end, so a chain of same-block runs
                        // becomes one span.
                        length += gapLength + nextLength;
                        continue;
                    }
                }
                else
                {
                    // When there is no next run, the gap reaches the end of the string, so a
                    // trailing run of insignificant chars is absorbed.
                    int gapLength = ((nextStart != -1) ? nextStart : text.Length) - (start + length);
                    string gap = text.Substring(start + length, gapLength);
                    if (!HasSignificantChar(gap))
                    {
                        length += gapLength;
                    }
                }

                // A gap containing a significant char is left outside every run.
                callback(start, length);

                if (nextStart == -1)
                {
                    break;
                }

                start = nextStart;
                length = nextLength;
                block = nextBlock;
            }
        }

        /// <summary>
        /// True when any char is not undirected by WordBreaker.IsUndirected; an empty string gives
        /// false.
        /// </summary>
        private bool HasSignificantChar(string text)
        {
            string value = text;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];

                if (!WelreLio.SkiaCommon.WordBreaker.IsUndirected(c))
                {
                    return true;
                }
            }

            return false;
        }

        private bool ContainsNonLatin(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (IsNonLatin(text[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for chars at 256 or above, except the five typographic quote code points.
        /// </summary>
        private bool IsNonLatin(char c)
        {
            return c >= 256 && !IsTypographicQuote(c);
        }

        /// <summary>
        /// Checks the decimal code points of U+2018, U+2019, U+201A, U+201C and U+201D.
        /// </summary>
        static bool IsTypographicQuote(char c)
        {
            return c == 8216 || c == 8217 || c == 8218 ||
                c == 8220 || c == 8221;
        }

        /// <summary>
        /// Must be in ascending order, because GetBlockIndex returns the first entry greater than
        /// the char.
        /// </summary>
        private static readonly uint[] BlockStarts =
        {
            128, 256, 384, 592, 688, 768, 880, 1024, 1280, 1328, 1424,
            1536, 1792, 1872, 1920, 1984, 2048, 2112, 2144, 2208, 2304,
            2432, 2560, 2688, 2816, 2944, 3072, 3200, 3328, 3456, 3584,
            3712, 3840, 4096, 4256, 4352, 4608, 4992, 5024, 5120, 5760,
            5792, 5888, 5920, 5952, 5984, 6016, 6144, 6320, 6400, 6480,
            6528, 6624, 6656, 6688, 6832, 6912, 7040, 7104, 7168, 7248,
            7296, 7312, 7360, 7376, 7424, 7552, 7616, 7680, 7936, 8192,
            8304, 8352, 8400, 8448, 8528, 8592, 8704, 8960, 9216, 9280,
            9312, 9472, 9600, 9632, 9728, 9984, 10176, 10224, 10240, 10496,
            10624, 10752, 11008, 11264, 11360, 11392, 11520, 11568, 11648, 11744,
            11776, 11904, 12032, 12272, 12288, 12352, 12448, 12544, 12592, 12688,
            12704, 12736, 12784, 12800, 13056, 13312, 19904, 19968, 40960, 42128,
            42192, 42240, 42560, 42656, 42752, 42784, 43008, 43056, 43072, 43136,
            43232, 43264, 43312, 43360, 43392, 43488, 43520, 43616, 43648, 43744,
            43776, 43824, 43888, 43968, 44032, 55216, 55296, 57344, 63744, 64256,
            64336, 65024, 65040, 65056, 65072, 65104, 65136, 65280, 65520, 65536,
            65664, 65792, 65856, 65936, 66000, 66176, 66208, 66272, 66304, 66352,
            66384, 66432, 66464, 66560, 66640, 66688, 66736, 66816, 66864, 67072,
            67584, 67648, 67680, 67712, 67808, 67840, 67872, 67968, 68000, 68096,
            68192, 68224, 68288, 68352, 68416, 68448, 68480, 68608, 68736, 68864,
            69216, 69376, 69424, 69632, 69760, 69840, 69888, 69968, 70016, 70112,
            70144, 70272, 70320, 70400, 70656, 70784, 71040, 71168, 71264, 71296,
            71424, 71680, 71840, 72192, 72272, 72384, 72704, 72816, 72960, 73056,
            73440, 73728, 74752, 74880, 77824, 82944, 92160, 92736, 92880, 92928,
            93760, 93952, 94176, 94208, 100352, 110592, 110848, 110960, 113664, 113824,
            118784, 119040, 119296, 119520, 119552, 119648, 119808, 120832, 122880, 124928,
            125184, 126064, 126464, 126976, 127024, 127136, 127232, 127488, 127744, 128512,
            128592, 128640, 128768, 128896, 129024, 129280, 129536, 131072, 173824, 177984,
            178208, 183984, 194560, 917504, 917760, 983040, 1048576
        };

        /// <summary>
        /// Returns the index of the first char at or after startIndex whose block index is above 2,
        /// with the number of following chars sharing that index, or -1 and length 0 when there is
        /// none. Indexes 0 to 2 cover chars below 384 and the typographic quotes, so these never
        /// start a run.
        /// </summary>
        private static int FindNextScriptRun(string text, int startIndex, out int length, out int block)
        {
            block = 0;
            int start = -1;

            for (int i = startIndex; i < text.Length; i++)
            {
                int current = GetBlockIndex(text[i]);
                if (start == -1)
                {
                    if (current > 2)
                    {
                        start = i;
                    }
                }
                else if (current != block)
                {
                    length = i - start;
                    return start;
                }

                // Updated on every step, so once a run starts, block holds that run's index when
                // the method returns.
                block = current;
            }

            if (start != -1)
            {
                length = text.Length - start;
            }
            else
            {
                length = 0;
            }

            return start;
        }

        /// <summary>
        /// Takes a single UTF-16 char, so each half of a surrogate pair is classified by its own
        /// value and entries above 65535 are never reached. Example: 'a' (97) gives 0, since the
        /// first entry, 128, is already greater.
        /// </summary>
        private static int GetBlockIndex(char c)
        {
            if (IsTypographicQuote(c))
            {
                return 0;
            }

            for (int i = 0; i < BlockStarts.Length; i++)
            {
                if (BlockStarts[i] > c)
                {
                    return i;
                }
            }

            return BlockStarts.Length;
        }

        /// <summary>
        /// Reads the first four chars of key and adds them into a 16-bit seed. Each char i of text
        /// is then XORed with (seed + 7i) mod 255, so running the same key over the output again
        /// restores the input.
        /// </summary>
        private static string Decode(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] +
                            key[3]);

            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (char)((seed + i * 7) % 255));
            }

            return new string(chars);
        }
    }
}
