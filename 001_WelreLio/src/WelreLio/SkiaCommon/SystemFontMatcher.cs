/*
 * Splits a string into runs that need special font handling, namely emoji sequences and stretches
 * of non-Latin script, and picks fallback typefaces from the system font manager. One shared
 * instance asks the font manager once for a typeface covering a fixed emoji code point, and every
 * emoji check later asks that typeface for glyph ids. FindTextRuns reports emoji runs first and
 * masks them, then reports script runs found by grouping characters by Unicode block, and returns
 * all runs sorted by start. MatchTypeface separately walks text code point by code point for the
 * typeface that covers most of it, retrying with the default family when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using SkiaSharp;
using WelreLio;
using WelreLio._xxxxxx__xx__xx_xxxxxx._x_x_x_x___x_______xxx__;

namespace WelreLio.SkiaCommon
{
    /// <summary>
    /// Support system font matching and searching font for Emoji, Khmer, Latin, and other difficult characters.
    /// </summary>
    public class SystemFontMatcher
    {
        /// <summary>
        /// Shared by the whole type; written to when no emoji typeface is found, when the separator
        /// glyph lookup returns nothing, and each time DefaultTypeface resolves a new typeface.
        /// </summary>
        private readonly static ILogger _logger = __x_xx__x_x____x____x_x_.____x_______xx___x_xx_x(Decode("¦\u0091dJ}wtJ\u0005aR)&\r:1\u000E\u0005\u001FV,íäõÏÇÑÄÿÛ©¼¶¨", "\u0015ù³0*ÂriÈÍ\u000BwP\u0097?"));

        /// <summary>
        /// Tags each TextRun; FindTextRuns only produces ComplexScript and Emoji, so None appears
        /// only as the zero value of a fresh TextRun.
        /// </summary>
        public enum TextRunType
        {
            None = 0,
            ComplexScript = 1,
            Emoji = 2,
        };


        /// <summary>
        /// Callback through which FindEmojiRuns and FindComplexScriptRuns report each run, as a
        /// start index and a length in UTF-16 chars of the string they scanned.
        /// </summary>
        public delegate void TargetCharacterTypeFound(int start, int length);

        /// <summary>
        /// Matched once in the constructor; when it is null, HasEmojiGlyphs and IsRenderableAsEmoji
        /// return false, so FindEmojiRuns never reports a run.
        /// </summary>
        private SKTypeface EmojiTypeface
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor is private, so the font manager and emoji typeface are created once,
        /// when this field is initialised on first use of the type.
        /// </summary>
        public static readonly SystemFontMatcher Instance = new SystemFontMatcher();

        public readonly SKFontManager FontManager;
        /// <summary>
        /// Set after the first lookup even when it returned no glyphs, so EnsureSeparatorGlyph
        /// queries the typeface at most once and _separatorGlyph then stays 0.
        /// </summary>
        private bool _separatorGlyphLoaded = false;
        private ushort _separatorGlyph;

        /// <summary>
        /// U+1F600 is also an entry in UnicodeBlockStarts; the constructor asks the font manager
        /// for a typeface that covers this code point.
        /// </summary>
        private int _emojiProbeCodepoint = 0x1F600;
        /// <summary>
        /// Appended to the candidate text in IsRenderableAsEmoji, which expects it to add exactly
        /// one to the glyph count.
        /// </summary>
        private string _probeSuffix = Decode("\uD8EB\uDEDD", "\u000BÖp\u0084$Ø:j\u008Eä");
        /// <summary>
        /// The first glyph this text maps to in the emoji typeface becomes the separator glyph.
        /// </summary>
        private string _separatorText = Decode("※", "\u0001Ù6%v]\u008Aõü");
        /// <summary>
        /// Stripped before the separator check in IsRenderableAsEmoji so they do not count as extra
        /// glyphs: the first five are the skin tone modifiers U+1F3FB to U+1F3FF, the rest are
        /// variation selectors U+FE00 to U+FE0F.
        /// </summary>
        private string[] _modifierCharacters = new string[] { "🏻", "🏼", "🏽", "🏾", "🏿", "\uFE00", "\uFE01", "\uFE02", "\uFE03", "\uFE04", "\uFE05", "\uFE06", "\uFE07", "\uFE08", "\uFE09", "\uFE0A", "\uFE0B", "\uFE0C", "\uFE0D", "\uFE0E", "\uFE0F" };

        /// <summary>
        /// Must stay in ascending order, because GetUnicodeBlock returns the index of the first
        /// start above a char. For example 'A' gets 0, U+00E9 gets 1, U+0100 gets 2 and U+0391 gets
        /// 7; FindNextHardSection treats only indices above 2, that is chars from U+0180 up, as
        /// hard.
        /// </summary>
        private static readonly UInt32[] UnicodeBlockStarts = new UInt32[]
        {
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
        /// Start and Length index UTF-16 chars of the string given to FindTextRuns; emoji and
        /// script runs never overlap, because emoji runs are masked before the script scan.
        /// </summary>
        public struct TextRun
        {
            public SystemFontMatcher.TextRunType Type;
            public int Start;
            public int Length;
        };


        private SystemFontMatcher()
        {
            FontManager = SKFontManager.CreateDefault();

            // The typeface that has a glyph for the probe code point serves as the emoji typeface
            // for the life of the instance.
            EmojiTypeface = FontManager.MatchCharacter(_emojiProbeCodepoint);


            // Construction still succeeds without it; the emoji checks just return false from then
            // on.
            if (EmojiTypeface == null)
            {
                _logger._x___x_x_xxx_xxx_xxx_x(_xx_x_x___x_xxx_xx_x_._xx_x___xx_____xxxxx_(Decode("þñÈÃÚÝÞC`{qK\tDNN *29\u0004H\u000C\u0019\u0008èï²÷ÏÓ\u008E×Ùã¦¾¹»\u0083\u0089ÚÛFg~rvU\rCR.%p91\u0011L\u0011\u001F¡ìæåíÈÊËÜ¤ç¯»¸Ã\u009D\u0098\u0094l'`zh\u0003HT\u0018Z\"$ :\0\u0005\u0015Y^Ñäúé\u0081ÁÜ\u0096Üä\u00A0¼¶\u0097\u0089Î\u0099\u0095ibfxTNA[\u001C,$q\u000F6\u0008\t\u001B\u000Cñ©§¹¾\u008F\u0086\u0099\u0090ëâ", "Û·å[þ:ùµfÂ")));
            }
        }

        /// <summary>
        /// Emoji runs must be found first, because the script scan runs on a copy with the emoji
        /// masked out.
        /// </summary>
        public List<TextRun> FindTextRuns(string text)
        {
            List<TextRun> runs = new List<TextRun>();

            // Copied so the caller's string is untouched and the masked copy keeps the same length
            // and indices.
            char[] maskedText = text.ToCharArray();


            FindEmojiRuns(text, (int start, int length) =>
            {
                runs.Add(new TextRun()
                {
                    Type = TextRunType.Emoji,
                    Start = start,
                    Length = length,
                });

                for (int n = start; n < start + length; n++)
                {
                    // 'a' is in block 0 and below U+0100, so the script scan neither starts nor
                    // continues a section inside an emoji run, while every index outside it stays
                    // aligned.
                    maskedText[n] = 'a';
                }
            });

            text = new string(maskedText);

            FindComplexScriptRuns(text, (int start, int length) =>
            {
                runs.Add(new TextRun()
                {
                    Type = TextRunType.ComplexScript,
                    Start = start,
                    Length = length,
                });
            });

            // Both starts are non-negative string indices, so the subtraction cannot overflow;
            // runs end up in text order whichever pass found them.
            runs.Sort((TextRun first, TextRun second) =>
            {
                return (int)(first.Start - second.Start);
            });

            return runs;
        }

        /// <summary>
        /// True as soon as any char maps to a nonzero glyph id, since glyph 0 is the font's missing
        /// glyph; an empty string gives false.
        /// </summary>
        public bool HasEmojiGlyphs(string text)
        {
            if (EmojiTypeface == null)
            {
                return false;
            }

            ushort[] glyphs = EmojiTypeface.GetGlyphs(text);

            foreach (ushort glyph in glyphs)
            {
                if (glyph != (UInt16)0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both encodes and decodes, since XOR with the same stream undoes itself. The seed is the
        /// sum of the first four key chars truncated to 16 bits, and the rest of the key is unused;
        /// with seed 300, char 2 is XORed with (300 + 14) % 255 = 59.
        /// </summary>
        private static string Decode(string value, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; ++i)
            {
                chars[i] = (char)(chars[i] ^ (int)((seed + i * 7) % 255));
            }

            return new string(chars);
        }

        /// <summary>
        /// Lazily loads the glyph IsRenderableAsEmoji uses to split a candidate's glyphs; does
        /// nothing until an emoji typeface exists.
        /// </summary>
        private void EnsureSeparatorGlyph()
        {
            if (_separatorGlyphLoaded == false)
            {
                if (EmojiTypeface == null)
                {
                    return;
                }

                ushort[] glyphs = EmojiTypeface.GetGlyphs(_separatorText);

                if (glyphs.Length > 0)
                {
                    _separatorGlyph = glyphs[0];
                }
                else
                {
                    _logger._xxxxxx_xxx____________x(_xx_x_x___x_xxx_xx_x_._xx_x___xx_____xxxxx_(Decode("", "qnMªóÑ¶!")));
                }
                _separatorGlyphLoaded = true;
            }
        }

        /// <summary>
        /// Decides whether a candidate substring draws as emoji in the emoji typeface;
        /// FindEmojiRuns always passes countOnly false, so the later separator check runs there.
        /// </summary>
        public bool IsRenderableAsEmoji(string text, bool countOnly)
        {
            if (EmojiTypeface == null)
            {
                return false;
            }

            EnsureSeparatorGlyph();

            // Spaces become 'a' before lookup, so a space inside the candidate is judged like an
            // ordinary letter.
            text = text.Replace(' ', 'a');

            ushort[] glyphs = EmojiTypeface.GetGlyphs(text);

            int glyphCount = EmojiTypeface.CountGlyphs(text + _probeSuffix);

            // A candidate that maps to exactly one glyph, with the suffix adding exactly one more,
            // is accepted at once.
            if (glyphs.Length == 1 && glyphCount == 2)
            {
                return true;
            }

            // Otherwise the suffix must still add exactly one to the count or the candidate is
            // rejected; with countOnly this count test alone decides.
            if (glyphCount - 1 != glyphs.Length)
            {
                return false;
            }
            else
            {
                if (countOnly)
                {
                    return true;
                }
            }

            string originalText = text;

            for (int i = 0; i < _modifierCharacters.Length; i++)
            {
                text = text.Replace(_modifierCharacters[i], "");
            }

            // Glyphs are looked up again only when a modifier was actually removed.
            if (text != originalText)
            {
                glyphs = EmojiTypeface.GetGlyphs(text);
            }

            // Starting as true lets the first glyph through; after that, two non-separator glyphs
            // in a row reject the candidate. For example [A, S, B] passes and [A, B] fails at B,
            // while an empty array passes.
            bool afterSeparator = true;

            for (int i = 0; i < glyphs.Length; i++)
            {
                if (glyphs[i] == _separatorGlyph)
                {
                    afterSeparator = true;
                }
                else
                {
                    if (afterSeparator == false)
                    {
                        return false;
                    }

                    afterSeparator = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gives the emoji typeface chosen in the constructor, or null when none was found.
        /// </summary>
        public SKTypeface GetEmojiTypeface() => EmojiTypeface != null ? EmojiTypeface : null;

        /// <summary>
        /// Cache for DefaultTypeface; once it is set, later reads skip the lookups and the logging.
        /// </summary>
        private static SKTypeface _defaultTypeface = null;

        public static SKTypeface DefaultTypeface
        {
            get
            {
                if (_defaultTypeface != null)
                {
                    return _defaultTypeface;
                }

                // The library's default typeface wins when present; only without it are the
                // installed families searched.
                if (SKTypeface.Default != null)
                {
                    _defaultTypeface = SKTypeface.Default;
                }
                else
                {
                    // Three fixed family names are tried in order, and the first installed one is
                    // used; otherwise the first family the manager lists is taken.
                    var familyNames = SKFontManager.Default.GetFontFamilies();

                    string familyName;
                    {
                        if (familyNames.Contains(Decode("\u0094«²³\u0086", "OÄïÃ\u00A0¶\u00A0Ò·\u0091\u0090")))
                        {
                            familyName = (Decode("D{BCV", ""));
                        }
                        else if (familyNames.Contains(Decode("ðÊÖ§¡", "/NÐc$ò")))
                        {
                            familyName = (Decode("ÏçõÂÆ", "\u008A\u001Fïôe^#"));
                        }
                        else if (familyNames.Contains(Decode("DrFDFV", "X¢\u0003\u0018[Çz")))
                        {
                            familyName = (Decode("JpDB@T", "ê¡Ó·N\u0001j³cY)"));
                        }
                        else
                        {
                            familyName = familyNames[0];
                        }
                    }

                    _defaultTypeface = SKFontManager.Default.MatchFamily(familyName);
                }

                // Both log lines run only on the call that resolves the typeface, because later
                // calls return from the cache above.
                _logger.___xx__x__xx___x__x_x_x(_xx_x_x___x_xxx_xx_x_._xx_x___xx_____xxxxx_(Decode("?\u0018\u0013àÜêîéìÎÞÉ¥µà\u0091¹\u0085\u008B\u0084\u0094tSweyEKR]\u001F5( {", "") + string.Format("{0}", _defaultTypeface != null)), 223);
                _logger.___xx__x__xx___x__x_x_x(_xx_x_x___x_xxx_xx_x_._xx_x___xx_____xxxxx_(Decode("}^U\"\u001E4 +.\u0008\u0018\u000Bçû¾ÓûÃÍÆÖµ\u009C¶¦¸\u0082\u008A\u0091\u009C!956", "ÍY\u0008þ") + _defaultTypeface.FamilyName + Decode("³¨\u009B\u0088", "Ù¥\u001FôÓÞEÓ") + string.Format("{0}", _defaultTypeface.FontWeight)), 224);
                return _defaultTypeface;
            }
        }


        /// <summary>
        /// Returns the given typeface when it already has glyphs for every char of text; otherwise
        /// searches the font manager per code point, then falls back to the default family with a
        /// recursive retry whose stage is counted by attempt.
        /// </summary>
        public SKTypeface MatchTypeface(SKTypeface typeface, string familyName, int weight, SKFontStyleWidth width, SKFontStyleSlant slant, string[] bcp47, string text, int attempt = 0)
        {
            if (typeface != null && typeface.ContainsGlyphs(text))
                return typeface;

            int bestGlyphCount = 0;
            SKTypeface bestTypeface = null;

            // Walks code points rather than chars, so each supplementary character is matched by
            // its full value.
            for (int i = 0; i < text.Length; i++)
            {
                SKTypeface candidate;

                if (Char.IsSurrogate(text[i]))
                {
                    // A lone surrogate, or a high surrogate at the end, has no code point to match
                    // and is skipped.
                    if (i == text.Length - 1 ||
                        !Char.IsSurrogatePair(text[i], text[i + 1]))
                    {
                        continue;
                    }

                    int codepoint = Char.ConvertToUtf32(text[i], text[i + 1]);

                    // Steps over the low surrogate so the loop does not visit it on its own.
                    i++;

                    candidate = FontManager.MatchCharacter(familyName, weight, (int)width, slant, bcp47, codepoint);
                }
                else
                {
                    candidate = FontManager.MatchCharacter(familyName, weight, (int)width, slant, bcp47, text[i]);
                }

                // The first match is kept even if it covers nothing, so some typeface is returned;
                // a match covering all of text ends the search, otherwise the highest CountGlyphs
                // wins.
                if (candidate != null)
                {
                    if (bestTypeface == null)
                    {
                        bestTypeface = candidate;
                    }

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

            // Nothing matched, so the default family is retried at a weight one step nearer 400:
            // 700 becomes 600, 200 becomes 300, and 300 to 500 become 400. Each retry repeats this
            // until the weight is 400, for example 900, 800, 700, 600, 500, 400.
            if (bestTypeface == null)
            {
                if (weight != 400 || attempt == 0)//sometimes required, not sure why
                {
                    int fallbackWeight = 400;//most fonts have normal/regular/400 for their main font.

                    if (weight > 500)
                    {
                        fallbackWeight = weight - 100;
                    }
                    else if (weight < 300)
                    {
                        fallbackWeight = weight + 100;
                    }

                    return MatchTypeface(null, DefaultTypeface.FamilyName, fallbackWeight, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, bcp47, text, 1);
                }
            }


            // A last try, at attempt 2, matches a fixed one-character text in the default family,
            // so its result covers that character rather than the caller's text; at attempt 2 both
            // branches are skipped and null is returned.
            if (bestTypeface == null && attempt < 2)
            {
                return MatchTypeface(null, DefaultTypeface.FamilyName, 400, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright, bcp47, Decode("§", ",Ïd\u0086BÜ\\±¹"), 2);
            }

            return bestTypeface;
        }

        /// <summary>
        /// Scans left to right and reports each emoji run through found, then jumps past it; runs
        /// never overlap.
        /// </summary>
        public void FindEmojiRuns(string text, SystemFontMatcher.TargetCharacterTypeFound found)
        {
            int position = 0;
            while (position < text.Length)
            {
                // Skip characters below the emoji range
                if (text[position] < 8000)
                {
                    position++;
                }
                else
                {
                    // Find next substring we can render with a non-fallback font
                    int bestLength = -1;
                    int misses = 0;
                    // Lengths start at 2 and grow. For example, if lengths 2 and 4 pass while 3, 5
                    // and 6 fail, the search stops at 6 after two misses in a row and the run has
                    // length 4.
                    for (int length = 2; position + length <= text.Length; length++)
                    {
                        if (IsRenderableAsEmoji(text.Substring(position, length), false))
                        {
                            // Rendered ok with default typeface
                            bestLength = length;
                            misses = 0;
                        }
                        else
                        {
                            // Only allow 1 fallback character
                            misses++;
                            if (misses > 1)
                                break;
                        }
                    }

                    // With no renderable substring, only one char is skipped, so the next position
                    // is tried as a possible start.
                    if (bestLength > 0)
                    {
                        found(position, bestLength);
                        position += bestLength;
                    }
                    else
                    {
                        position++;
                    }
                }
            }
        }


        /// <summary>
        /// Reports each stretch of same-block hard characters, merged across gaps that hold only
        /// characters WordBreaker.IsUndirected accepts; text with no char at or above U+0100, apart
        /// from curly quotes, is not scanned at all.
        /// </summary>
        public void FindComplexScriptRuns(string text, SystemFontMatcher.TargetCharacterTypeFound found)
        {
            if (ContainsNonAscii(text))
            {
                // Scan through the string
                int start, length, blockType;
                start = FindNextHardSection(text, 0, out length, out blockType);

                while (start != -1)
                {
                    // Extend it as much as possible
                    int next, nextLength, nextBlockType;

                    while (true)
                    {
                        // The next section's search starts right after the current one, so between
                        // the two lies only the gap.
                        next = FindNextHardSection(text, start + length, out nextLength, out nextBlockType);
                        // Merge two consecutive sections of the same script when only whitespace lies between them
                        if (next != -1 && nextBlockType == blockType)
                        {
                            int gapStart = start + length;     // offset of whitespace between the sections
                            int gapLength = next - (start + length);  // length of the whitespace

                            // If the middle is all whitespace, then accept it
                            if (!ContainsNonWhitespace(text.Substring(gapStart, gapLength)))
                            {
                                // For sections at 0 and 3, each of length 2, with a one-char gap,
                                // the merged length is 2 + 1 + 2 = 5, and the loop then looks for
                                // a further section.
                                length += gapLength + nextLength;
                                continue;   // skip to next sequence of whitespace
                            }
                            break;
                        }

                        // The gap up to the next section, or to the end of text, joins the run
                        // only when it holds nothing but such characters.
                        int trailingLength = (next != -1 ? next : text.Length) - (start + length);
                        if (!ContainsNonWhitespace(text.Substring(start + length, trailingLength)))
                        {
                            length += trailingLength;
                        }
                        break;
                    }

                    // Report the section that we now know we can translate
                    found(start, length);

                    // Setup for the next section of hard to translate text
                    if (next != -1)
                    {
                        // The next section is already found, so it becomes the current one without
                        // another search.
                        start = next;
                        length = nextLength;
                        blockType = nextBlockType;
                    }
                    else
                    {
                        break;  // that was the last section
                    }
                }
            }
        }

        /// <summary>
        /// Uses WordBreaker.IsUndirected as the test for whitespace; an empty string gives false,
        /// which lets two adjacent sections of the same block merge.
        /// </summary>
        private bool ContainsNonWhitespace(string text)
        {
            // Check to see if this string holds anything but whitespace
            string value = text;
            for (int i = 0; i < value.Length; i++)
            {
                if (!WordBreaker.IsUndirected(value[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A text made only of chars below U+0100 and curly quotes gives false.
        /// </summary>
        private bool ContainsNonAscii(string text)
        {
            // Non-existant characters, or surrogates, all count as non ASCII
            for (int i = 0; i < text.Length; i++)
            {
                if (IsNonAscii(text[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The limit is U+0100, so Latin-1 letters such as U+00E9 do not count.
        /// </summary>
        private bool IsNonAscii(char c)
        {
            return c >= 0x100 && !IsFancyQuote(c);
        }

        /// <summary>
        /// These curly quotes are treated like ASCII, so they neither trigger the script scan nor
        /// start a hard section.
        /// </summary>
        private static bool IsFancyQuote(char c)
        {
            return c == 0x2018   // fancy single quote a
                || c == 0x2019   // fancy single quote b
                || c == 0x201A   // fancy single quote c
                || c == 0x201C   // fancy double quote open
                || c == 0x201D;  // fancy double quote close
        }

        // Look for the next stretch of "hard to translate" characters
        private static int FindNextHardSection(string text, int startIndex, out int length, out int blockType)
        {
            // Find the extent of the hard to translate
            int sectionStart = -1;
            // A section is a maximal stretch of chars sharing one block index, starting at the
            // first char whose index is above 2; length is 0 and the result -1 when none is found.
            blockType = 0;
            for (int i = startIndex; i < text.Length; i++)
            {
                int block = GetUnicodeBlock(text[i]);
                if (sectionStart == -1)
                {
                    if (block > 2)
                        sectionStart = i;
                }
                else if (block != blockType)
                {
                    length = i - sectionStart;
                    // Found a section of hard to translate text
                    return sectionStart;
                }

                // Tracks the block of the previous char, so any change of block, including a drop
                // back to Latin, ends the section.
                blockType = block;
            }

            // Found the end of the string
            if (sectionStart != -1)
                length = text.Length - sectionStart;
            else
                length = 0;

            // Return it if found
            return sectionStart;
        }

        /// <summary>
        /// A linear scan of UnicodeBlockStarts; a char's block is the index of the first start
        /// above it, so U+0041 gives 0 and U+0391 gives 7.
        /// </summary>
        private static int GetUnicodeBlock(char c)
        {
            // Fancy quotes count as block 0
            if (IsFancyQuote(c))
                return 0;

            // Find the Unicode block the character falls in
            for (int i = 0; i < UnicodeBlockStarts.Length; i++)
            {
                if (UnicodeBlockStarts[i] > c)
                    return i;
            }

            // Otherwise past the last block
            return UnicodeBlockStarts.Length;
        }

    }
}
