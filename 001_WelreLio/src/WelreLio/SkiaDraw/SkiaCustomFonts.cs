/*
 * Splits text into runs of emoji and of non-Latin script so that each run can be drawn with a
 * suitable SkiaSharp typeface, and picks fallback typefaces for text that a given typeface can't
 * cover. One shared instance asks the default font manager once for a typeface matching an emoji
 * codepoint. The emoji checks then compare glyph lookups in that typeface, caching the glyph of a
 * joiner character on first use. GetCharacterRuns lets FindEmoji report emoji spans, masks them
 * out, then lets FindForeignScript group the remaining characters by Unicode block, and returns
 * all runs ordered by start. MatchTypeface searches character by character through the font
 * manager and, when nothing matches, retries with the default family and a relaxed style.
 */
using SkiaSharp;
using SkiaSharp.HarfBuzz;
using System;
using System.Collections.Generic;
using System.Linq;
using WelreLio.Sys;

namespace WelreLio.SkiaDraw
{
    using Logging = WelreLio.Sys.Logging;

    public class SkiaCustomFonts
    {
        /// <summary>
        /// Kind of span reported by GetCharacterRuns; Normal is never produced by the code here,
        /// since only emoji and foreign-script spans are collected.
        /// </summary>
        public enum CharacterType
        {
            Normal,
            ForeignScript,
            Emoji
        }

        /// <summary>
        /// Callback used by FindEmoji and FindForeignScript; start and length are UTF-16 char
        /// offsets into the string that was scanned.
        /// </summary>
        public delegate void TargetCharacterTypeFound(int start, int length);

        /// <summary>
        /// One classified span; Start and Length index chars of the original text, so a
        /// surrogate-pair emoji has a Length of at least 2.
        /// </summary>
        public struct CharacterRun
        {
            public CharacterType Type;
            public int Start;
            public int Length;
        }

        private static readonly Logging.ILogger Log = Logging.LoggerFactory.GetLogger(DecodeString("»\u009E\u0098G~rsO\u0006|]T%\u0008=4\r\u0008\0[/èãðÌúÞÙüÞ®¹µ¥", ""));

        public readonly SKFontManager FontManager;

        /// <summary>
        /// Set by EnsureJoinerGlyph once a lookup has been tried, even when the lookup found
        /// nothing.
        /// </summary>
        private bool joinerGlyphLoaded;

        /// <summary>
        /// Stays 0 until EnsureJoinerGlyph succeeds; IsEmoji treats any glyph equal to this value
        /// as a joiner between emoji parts.
        /// </summary>
        private ushort joinerGlyph;

        /// <summary>
        /// Null when the font manager found no match for the probe codepoint; every emoji method
        /// then returns false or null instead of touching it.
        /// </summary>
        private SKTypeface EmojiTypeface { get; set; }

        /// <summary>
        /// The constructor passes this codepoint to MatchCharacter to find the emoji typeface; it
        /// equals the block start 128512 listed in UnicodeBlockStarts.
        /// </summary>
        private int emojiProbeCodepoint = 128512; // 0x1F600

        private string probeSuffix = DecodeString("\uD89B\uDEAD", "");

        private string joinerCharacter = DecodeString("‶", "7cü£I=h");

        /// <summary>
        /// Skin-tone modifiers U+1F3FB to U+1F3FF and variation selectors U+FE00 to U+FE0F, 21
        /// strings in all; IsEmoji strips them before checking glyph order, so they never count as
        /// separate glyphs.
        /// </summary>
        private string[] modifierCharacters = new string[21]
        {
            "🏻",
            "🏼",
            "🏽",
            "🏾",
            "🏿",
            "\ufe00",
            "\ufe01",
            "\ufe02",
            "\ufe03",
            "\ufe04",
            "\ufe05",
            "\ufe06",
            "\ufe07",
            "\ufe08",
            "\ufe09",
            "\ufe0a",
            "\ufe0b",
            "\ufe0c",
            "\ufe0d",
            "\ufe0e",
            "\ufe0f"
        };

        /// <summary>
        /// Cache behind DefaultTypeface; it is filled on the first read and reused afterwards.
        /// </summary>
        private static SKTypeface defaultTypeface = null;

        /// <summary>
        /// Eagerly created singleton; the constructor is private, so all callers share one font
        /// manager and one emoji typeface.
        /// </summary>
        public static readonly SkiaCustomFonts Instance = new SkiaCustomFonts();

        /// <summary>
        /// Ascending start codepoints of Unicode blocks. GetUnicodeBlock returns the index of the
        /// first entry greater than a char, so chars below 128 map to 0, chars 128 to 255 map to 1
        /// and chars 256 to 383 map to 2.
        /// </summary>
        private static readonly uint[] UnicodeBlockStarts = new uint[]
        {
            128u, 256u, 384u, 592u, 688u, 768u, 880u, 1024u, 1280u, 1328u,
            1424u, 1536u, 1792u, 1872u, 1920u, 1984u, 2048u, 2112u, 2144u, 2208u,
            2304u, 2432u, 2560u, 2688u, 2816u, 2944u, 3072u, 3200u, 3328u, 3456u,
            3584u, 3712u, 3840u, 4096u, 4256u, 4352u, 4608u, 4992u, 5024u, 5120u,
            5760u, 5792u, 5888u, 5920u, 5952u, 5984u, 6016u, 6144u, 6320u, 6400u,
            6480u, 6528u, 6624u, 6656u, 6688u, 6832u, 6912u, 7040u, 7104u, 7168u,
            7248u, 7296u, 7312u, 7360u, 7376u, 7424u, 7552u, 7616u, 7680u, 7936u,
            8192u, 8304u, 8352u, 8400u, 8448u, 8528u, 8592u, 8704u, 8960u, 9216u,
            9280u, 9312u, 9472u, 9600u, 9632u, 9728u, 9984u, 10176u, 10224u, 10240u,
            10496u, 10624u, 10752u, 11008u, 11264u, 11360u, 11392u, 11520u, 11568u, 11648u,
            11744u, 11776u, 11904u, 12032u, 12272u, 12288u, 12352u, 12448u, 12544u, 12592u,
            12688u, 12704u, 12736u, 12784u, 12800u, 13056u, 13312u, 19904u, 19968u, 40960u,
            42128u, 42192u, 42240u, 42560u, 42656u, 42752u, 42784u, 43008u, 43056u, 43072u,
            43136u, 43232u, 43264u, 43312u, 43360u, 43392u, 43488u, 43520u, 43616u, 43648u,
            43744u, 43776u, 43824u, 43888u, 43968u, 44032u, 55216u, 55296u, 57344u, 63744u,
            64256u, 64336u, 65024u, 65040u, 65056u, 65072u, 65104u, 65136u, 65280u, 65520u,
            65536u, 65664u, 65792u, 65856u, 65936u, 66000u, 66176u, 66208u, 66272u, 66304u,
            66352u, 66384u, 66432u, 66464u, 66560u, 66640u, 66688u, 66736u, 66816u, 66864u,
            67072u, 67584u, 67648u, 67680u, 67712u, 67808u, 67840u, 67872u, 67968u, 68000u,
            68096u, 68192u, 68224u, 68288u, 68352u, 68416u, 68448u, 68480u, 68608u, 68736u,
            68864u, 69216u, 69376u, 69424u, 69632u, 69760u, 69840u, 69888u, 69968u, 70016u,
            70112u, 70144u, 70272u, 70320u, 70400u, 70656u, 70784u, 71040u, 71168u, 71264u,
            71296u, 71424u, 71680u, 71840u, 72192u, 72272u, 72384u, 72704u, 72816u, 72960u,
            73056u, 73440u, 73728u, 74752u, 74880u, 77824u, 82944u, 92160u, 92736u, 92880u,
            92928u, 93760u, 93952u, 94176u, 94208u, 100352u, 110592u, 110848u, 110960u, 113664u,
            113824u, 118784u, 119040u, 119296u, 119520u, 119552u, 119648u, 119808u, 120832u, 122880u,
            124928u, 125184u, 126064u, 126464u, 126976u, 127024u, 127136u, 127232u, 127488u, 127744u,
            128512u, 128592u, 128640u, 128768u, 128896u, 129024u, 129280u, 129536u, 131072u, 173824u,
            177984u, 178208u, 183984u, 194560u, 917504u, 917760u, 983040u, 1048576u
        };

        /// <summary>
        /// Runs once, while the static Instance is being initialised, and only logs an error when
        /// no emoji typeface is found, leaving the instance usable for non-emoji work.
        /// </summary>
        private SkiaCustomFonts()
        {
            FontManager = SKFontManager.CreateDefault();
            EmojiTypeface = FontManager.MatchCharacter(emojiProbeCodepoint);
            if (EmojiTypeface == null)
            {
                Log.Error(Logging.LogMessage.Create(DecodeString("4\u000F\u0006\u0019\u0010kh\n;2\u000E\u0002R\rù÷ëóýÀÏ\u0091ÛÐ³¡°û\u008C\u0086\u0084×\u009Cc-xtCMUS\u0010e\t>5\u000B\u0001\u001CV\níçþ¹ÎÈÚ\u0095Þ¦êµ±¬\u0096\u0081\u0095\u0082fn1yqB\rCR.%p91\u0011L\u0011\u001F¡íëÿéÅÉÞÜîç\u009A½µ\u0090Ê\u0098\u008B f.~rL]_\u0018S/ =/\u0003\u001D\u0019\u0018\u0010¥ãýºöÁÁÒÒ³¸òîÎÇÄßÖ.!8", "O~¯\u00A0®e\u0085/BÉ"), Array.Empty<object>()), 42);
            }
        }

        public List<CharacterRun> GetCharacterRuns(string text)
        {
            List<CharacterRun> runs = new List<CharacterRun>();
            // Works on a char copy so emoji positions can be overwritten without changing the
            // length or the indices of any other char.
            char[] characters = text.ToCharArray();
            FindEmoji(text, delegate (int start, int length)
            {
                runs.Add(new CharacterRun
                {
                    Type = CharacterType.Emoji,
                    Start = start,
                    Length = length
                });
                for (int n = start; n < start + length; n++)
                {
                    // Masking emoji chars with a plain Latin letter keeps FindForeignScript from
                    // also reporting them, because block 0 never starts a foreign run.
                    characters[n] = 'a';
                }
            });
            text = new string(characters);
            FindForeignScript(text, delegate (int start, int length)
            {
                runs.Add(new CharacterRun
                {
                    Type = CharacterType.ForeignScript,
                    Start = start,
                    Length = length
                });
            });
            // Emoji runs are added before foreign runs, so sorting by Start restores text order;
            // the two kinds never overlap because of the masking.
            runs.Sort((CharacterRun first, CharacterRun second) =>
            {
                return first.Start - second.Start;
            });
            return runs;
        }

        /// <summary>
        /// Glyph 0 means the typeface has no glyph for that character, so a single nonzero glyph
        /// anywhere in the text is enough to return true.
        /// </summary>
        public bool HasEmojiGlyphs(string text)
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

        /// <summary>
        /// Lazily looks up the joiner's glyph once; if the emoji typeface is missing it returns
        /// without setting the flag, so a later call tries again.
        /// </summary>
        private void EnsureJoinerGlyph()
        {
            if (!joinerGlyphLoaded)
            {
                if (EmojiTypeface == null)
                {
                    return;
                }
                ushort[] glyphs = EmojiTypeface.GetGlyphs(joinerCharacter);
                if (glyphs.Length != 0)
                {
                    joinerGlyph = glyphs[0];
                }
                else
                {
                    // With no glyph found, joinerGlyph keeps the value 0, and the flag is still
                    // set below so the lookup isn't repeated.
                    Log.Warn(Logging.LogMessage.Create(DecodeString("\u0096³\u0096\u0086\u0095Ønhz5zJDU\u0018e#?;\u000C\u000B\r\u0004\u001F4êåýÿÓ\u0088ÈÚÄ´£", "\u0089\u0005É}©CR5"), Array.Empty<object>()), 122);
                }
                joinerGlyphLoaded = true;
            }
        }

        /// <summary>
        /// XORs each char with a value built from the sum of the first four key chars plus 7 per
        /// position, taken modulo 255; applying it twice with the same key gives back the input.
        /// </summary>
        private static string DecodeString(string encoded, string key)
        {
            char c = (char)((key[0] + key[1]) + key[2] + key[3]);
            char[] array = encoded.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)(array[i] ^ (c + i * 7) % 255);
            }
            return new string(array);
        }

        /// <summary>
        /// Decides from glyph lookups alone whether the text is one emoji; quickCheck skips the
        /// test that checks how parts are joined.
        /// </summary>
        public bool IsEmoji(string text, bool quickCheck)
        {
            if (EmojiTypeface == null)
            {
                return false;
            }
            EnsureJoinerGlyph();
            // Spaces are replaced so they map to an ordinary glyph instead of being treated
            // differently by the lookup.
            text = text.Replace(' ', 'a');
            ushort[] glyphs = EmojiTypeface.GetGlyphs(text);
            int probeGlyphCount = EmojiTypeface.CountGlyphs(text + probeSuffix);
            // One glyph whose probe count comes out one higher is accepted at once; otherwise the
            // probe count must still be exactly one more than the glyph count, or the text is
            // rejected.
            if (glyphs.Length == 1 && probeGlyphCount == 2)
            {
                return true;
            }
            if (glyphs.Length + 1 != probeGlyphCount)
            {
                return false;
            }
            if (quickCheck)
            {
                return true;
            }
            string original = text;
            // Removing modifiers leaves only base glyphs and joiners, so the pattern check below
            // sees, for example, one base glyph instead of base plus tone.
            for (int i = 0; i < modifierCharacters.Length; i++)
            {
                text = text.Replace(modifierCharacters[i], "");
            }
            if (text != original)
            {
                glyphs = EmojiTypeface.GetGlyphs(text);
            }
            // Base glyphs must alternate with joiner glyphs: base, joiner, base passes, while
            // base, base returns false at the second base. A leading joiner, or two joiners in a
            // row, is allowed.
            bool glyphAllowed = true;
            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == joinerGlyph)
                {
                    glyphAllowed = true;
                    continue;
                }
                if (!glyphAllowed)
                {
                    return false;
                }
                glyphAllowed = false;
            }
            return true;
        }

        public SKTypeface GetEmojiTypeface()
        {
            if (EmojiTypeface != null)
            {
                return EmojiTypeface;
            }
            return null;
        }

        /// <summary>
        /// Resolved once and cached: SkiaSharp's default typeface if there is one, otherwise the
        /// first of three preferred families that is installed, else the first installed family.
        /// Both log calls run on every first resolution.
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
                    string[] fontFamilies = SKFontManager.Default.GetFontFamilies();
                    string text;
                    if (fontFamilies.Contains(DecodeString("i$/ 3", "")))
                    {
                        text = DecodeString("ÆùÄÅÔ", "q\u009Be#\nx1\u001BÐBz");
                    }
                    else  if (fontFamilies.Contains(DecodeString("%\u0019\u001B\u0018ì", "")))
                    {
                        text = DecodeString("", "¬¨Þ\u00A0t");
                    }
                    else  if (fontFamilies.Contains(DecodeString("", ")\u0098ÌÃ[59\u001D½²")))
                    {
                        text = DecodeString("9\u001D\u001Bïóá", "ÕFçg\r?g");
                    }
                    else
                    {
                        text = fontFamilies[0];
                    }
                    defaultTypeface = SKFontManager.Default.MatchFamily(text);
                }
                Log.Info(Logging.LogMessage.Create(string.Concat(DecodeString("SlgtHFREpZ*=1)L-\u0015\u0011\u001FðàçÎØØÊÐÜ§®òª\u0085\u0093Î", "\t\u008C=-Þµ¶¤\u008E"), $"{defaultTypeface != null}"), Array.Empty<object>()), 214);
                Log.Info(Logging.LogMessage.Create(string.Concat(DecodeString("$\u0015ìíÇÿÙÜçÓÑ´®\u00A0÷¤\u0082\u0088\u0094\u0089h\u007FF`PBHT_&j`b\u007F", "6.LÆ\u0088Z\u000B\u0003"), defaultTypeface.FamilyName, DecodeString("", "%\u009E\u0099CÇlAÓÝ1"), $"{defaultTypeface.FontWeight}"), Array.Empty<object>()), 215);
                return defaultTypeface;
            }
        }

        /// <summary>
        /// Returns current when it already covers all of text. Otherwise it tries a typeface per
        /// character and falls back to the default family, and depth limits how far that fallback
        /// recurses.
        /// </summary>
        public SKTypeface MatchTypeface(SKTypeface current, string familyName, int weight, SKFontStyleWidth width, SKFontStyleSlant slant, string[] bcp47, string text, int depth = 0)
        {
            if (current != null && current.ContainsGlyphs(text))
            {
                return current;
            }
            int bestGlyphCount = 0;
            SKTypeface bestTypeface = null;
            for (int i = 0; i < text.Length; i++)
            {
                SKTypeface candidate;
                if (char.IsSurrogate(text[i]))
                {
                    // A lone surrogate, or a high surrogate at the end of the text, is skipped
                    // because it can't form a codepoint.
                    if (i == text.Length - 1 || !char.IsSurrogatePair(text[i], text[i + 1]))
                    {
                        continue;
                    }
                    int codepoint = char.ConvertToUtf32(text[i], text[i + 1]);
                    // Skips the low half so the pair is matched once as a single codepoint.
                    i++;
                    candidate = FontManager.MatchCharacter(familyName, weight, (int)width, slant, bcp47, codepoint);
                }
                else
                {
                    candidate = FontManager.MatchCharacter(familyName, weight, (int)width, slant, bcp47, text[i]);
                }
                if (candidate != null)
                {
                    // The first match is kept as a baseline, so some typeface is returned even if
                    // none scores higher.
                    if (bestTypeface == null)
                    {
                        bestTypeface = candidate;
                    }
                    // A candidate that covers the whole text ends the search at once.
                    if (candidate.ContainsGlyphs(text))
                    {
                        bestTypeface = candidate;
                        break;
                    }
                    int glyphCount = candidate.CountGlyphs(text);
                    if (glyphCount > bestGlyphCount)
                    {
                        bestGlyphCount = glyphCount;
                        bestTypeface = candidate;
                    }
                }
            }
            // Nothing matched any character: the weight is moved 100 toward 400 and the search
            // retries with the default family. For example 700 goes to 600, then 500, then 400,
            // and 200 goes to 300.
            if (bestTypeface == null)
            {
                // At depth 1 the weight steps toward 400 on every retry, so this branch stops once
                // the weight reaches 400.
                if (weight != 400 || depth == 0)
                {
                    int fontWeight = 400;
                    if (weight > 500)
                    {
                        fontWeight = weight - 100;
                    }
                    else if (weight < 300)
                    {
                        fontWeight = weight + 100;
                    }
                    return MatchTypeface(null, DefaultTypeface.FamilyName, fontWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, bcp47, text, 1);
                }
            }
            // Last resort at depth 2 matches a fixed sample string, so the result may be a
            // typeface that doesn't cover text, or null if even that fails.
            if (bestTypeface == null && depth < 2)
            {
                return MatchTypeface(null, DefaultTypeface.FamilyName, 400, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, bcp47, DecodeString("\u0099", "bº!\u009A©¯ÚU"), 2);
            }
            return bestTypeface;
        }

        /// <summary>
        /// Scans left to right and reports the longest emoji accepted at each position, then
        /// resumes after it; chars below 8000 are never tried as a start.
        /// </summary>
        public void FindEmoji(string text, TargetCharacterTypeFound found)
        {
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] < 8000)
                {
                    i++;
                    continue;
                }
                int emojiLength = -1;
                int missCount = 0;
                // Lengths start at 2 and grow; one rejected length is tolerated, and two
                // rejections in a row stop the search. For example, if 2 is accepted, 3 is not, 4
                // is, and 5 and 6 are not, the emoji length is 4.
                for (int j = 2; i + j <= text.Length; j++)
                {
                    if (IsEmoji(text.Substring(i, j), false))
                    {
                        emojiLength = j;
                        missCount = 0;
                        continue;
                    }
                    missCount++;
                    if (missCount > 1)
                    {
                        break;
                    }
                }
                if (emojiLength > 0)
                {
                    found(i, emojiLength);
                    i += emojiLength;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Reports runs of chars that share one Unicode block above 2, joining runs of the same
        /// block separated only by chars that WordBreaker.IsUndirected accepts, and adding such
        /// chars to a run's end.
        /// </summary>
        public void FindForeignScript(string text, TargetCharacterTypeFound found)
        {
            // Quick exit: text with no char at or above 256, other than smart quotes, has no
            // foreign runs.
            if (!Instance.ContainsNonLatin(text))
            {
                return;
            }

            var index = FindNextRun
                (text, 0, out var length, out var category);

            while (index != -1)
            {
                var nextIndex = FindNextRun
                    (text, index + length, out var nextLength, out var nextCategory);

                // Same block again: if the gap holds only undirected chars, the run absorbs gap
                // and next run, and the loop looks again from the new end. Otherwise the current
                // run is reported unchanged.
                if (nextIndex != -1 && nextCategory == category)
                {
                    var substartIndex = index + length;
                    var subLength = nextIndex - (index + length);

                    var substring = text.Substring(substartIndex, subLength);

                    if (!ContainsNonSeparator(substring))
                    {
                        // The intervening characters only contain
                        // simple characters and we'll be combining
                        // these into one type, so keep going
                        length += subLength + nextLength;
                        continue;
                    }
                }
                else
                {
                    // Next run differs or doesn't exist: the gap up to it, or to the text's end,
                    // is added to the current run only if every char in the gap is undirected.
                    var sendLength = (nextIndex != -1 ? nextIndex : text.Length) - (index + length);

                    // If there's punctuation or white space, include it in the highlight section
                    var p = text.Substring(index + length, sendLength);
                    if (!ContainsNonSeparator(p))
                    {
                        length += sendLength;
                    }
                }

                found(index, length);

                // Stops after the last run; otherwise the already computed next run becomes the
                // current one.
                if (nextIndex == -1)
                {
                    break;
                }

                index = nextIndex;
                length = nextLength;
                category = nextCategory;
            }
        }

        /// <summary>
        /// True as soon as one char is not undirected; an empty string gives false, so an empty gap
        /// always counts as joinable.
        /// </summary>
        private bool ContainsNonSeparator(string value)
        {
            var stringToCheck = value;
            for (int i = 0; i < stringToCheck.Length; i++)
            {
                if (!WelreLio.SkiaCommon.WordBreaker.IsUndirected(stringToCheck[i]))
                {
                    return true;
                }
            }
            return false;
        }

        private bool ContainsNonLatin(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (IsNonLatin(value[i])) return true;
            }
            return false;
        }

        private bool IsNonLatin(char c)
        {
            // Chars 0 to 255 count as Latin, and smart quotes are excluded too, since they often
            // appear in Latin text.
            return c >= 256 && !IsSmartQuote(c);
        }

        /// <summary>
        /// Matches the curly single quotes U+2018, U+2019 and U+201A and the curly double quotes
        /// U+201C and U+201D.
        /// </summary>
        private static bool IsSmartQuote(char c)
        {
            return c == 8216
                || c == 8217
                || c == 8218
                || c == 8220
                || c == 8221;
        }

        /// <summary>
        /// Returns the start of the first run at or after startIndex whose chars share one block
        /// index above 2, or -1 with length 0. category returns that block, and the run ends at the
        /// first char of any other block, spaces included.
        /// </summary>
        private static int FindNextRun(string text, int startIndex, out int length, out int category)
        {
            category = 0; // normal alphabetic

            int runStart = -1;

            for (int i = startIndex; i < text.Length; i++)
            {
                // Example: Cyrillic 'Д' (1044) gets block 8, since 1280 is the first start greater
                // than it, so it can begin a run, while 'é' (233) gets 1 and cannot.
                var block = GetUnicodeBlock(text[i]);

                if (runStart == -1)
                {
                    if (block > 2)
                    {
                        runStart = i;
                    }
                }
                else if (block != category)
                {
                    length = i - runStart;
                    return runStart;
                }

                // Updated for every char, so once a run has started, category holds the run's
                // block for the comparison above.
                category = block;
            }

            if (runStart != -1)
            {
                length = text.Length - runStart;
            }
            else
            {
                length = 0;
            }

            return runStart;
        }

        /// <summary>
        /// Linear search through UnicodeBlockStarts; smart quotes are forced to 0 so they never
        /// start or split a foreign run.
        /// </summary>
        private static int GetUnicodeBlock(char c)
        {
            if (IsSmartQuote(c)) return 0; // normal alphabetic

            for (int i = 0; i < UnicodeBlockStarts.Length; i++)
            {
                if (UnicodeBlockStarts[i] > c)
                {
                    // it's less than this item (greater than the one before)
                    return i;
                }
            }
            // it's above the last block:
            return UnicodeBlockStarts.Length;
        }
    }
}
