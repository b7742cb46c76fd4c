/*
 * Two helpers for diagnostics and text. Profiler sums elapsed time per section and per
 * section-and-subsection pair in Stopwatches kept in dictionaries, plus one total Stopwatch, and
 * Report prints each section's share of the total and each subsection's share of its section and
 * of the total. Start, Stop and Report carry Conditional("DEBUG"), so calls to them are dropped
 * from builds without that symbol. HtmlText.ToPlainText removes tags, replaces entities through
 * DecodeEntity, then trims lines and keeps only one blank line from each run. Both classes build
 * their literal strings at run time through a private DecodeString.
 */
namespace WelreLio.Sys
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    public class Profiler
    {
        /// <summary>
        /// Keyed by section name; a stopwatch is created on first Start and reused, so time adds up
        /// across calls until Reset.
        /// </summary>
        private Dictionary<string, Stopwatch> sectionTimers;

        /// <summary>
        /// Keyed by the section name, a separator string and the subsection name.
        /// </summary>
        private Dictionary<string, Stopwatch> subSectionTimers;

        private Stopwatch totalTimer;

        public Profiler()
        {
            Reset();
        }

        /// <summary>
        /// Replaces rather than clears the dictionaries, so all earlier timings are gone.
        /// </summary>
        public void Reset()
        {
            this.sectionTimers = new Dictionary<string, Stopwatch>();
            this.subSectionTimers = new Dictionary<string, Stopwatch>();
            this.totalTimer = new Stopwatch();
        }

        /// <summary>
        /// XORs character i with (seed + 7*i) % 255, where seed is the sum of the key's first four
        /// characters; key needs at least four characters. Example: seed 300 gives 300 % 255 = 45
        /// for i = 0 and 307 % 255 = 52 for i = 1.
        /// </summary>
        private static string DecodeString(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + (i * 7)) % 255);
            }

            return new string(chars);
        }

        [Conditional("DEBUG")]
        public void Start(string section, string subSection)
        {
            if (!this.sectionTimers.ContainsKey(section))
            {
                this.sectionTimers[section] = new Stopwatch();
            }

            string key = section + DecodeString("\0", "") + subSection;
            if (!this.subSectionTimers.ContainsKey(key))
            {
                this.subSectionTimers[key] = new Stopwatch();
            }

            // Starting a running Stopwatch has no effect, so overlapping sections do not count
            // twice in the total.
            this.sectionTimers[section].Start();
            this.subSectionTimers[key].Start();
            this.totalTimer.Start();
        }

        [Conditional("DEBUG")]
        public void Stop(string section, string subSection)
        {
            // Stopping a section that was never started only logs a warning and returns without
            // touching any timer.
            if (!this.sectionTimers.ContainsKey(section))
            {
                Log.Warn(WelreLio.Sys.Logging.LogFormatter.Format(DecodeString("", "^ª\u0006\t\u008CaÕ1ÀÜ$"), new object[] { section }), 54);
                return;
            }

            string key = section + DecodeString("³", "?NÂ×Ç\u0094åÄÏãÐOæ¸¼ðòêáÎýÂú¬l}\u0017x²ºÎ·¯\u001a\u008Ay") + subSection;
            if (!this.subSectionTimers.ContainsKey(key))
            {
                Log.Warn(WelreLio.Sys.Logging.LogFormatter.Format(DecodeString("", "ýäC~\u0013\u0085uYÂ¦"), new object[] { section }), 59);
                return;
            }

            this.sectionTimers[section].Stop();
            this.subSectionTimers[key].Stop();
            // The total stops whenever any section stops, even if another section is still
            // running.
            this.totalTimer.Stop();
        }

        [Conditional("DEBUG")]
        public void Report()
        {
            foreach (string section in this.sectionTimers.Keys)
            {
                // Truncating cast: a section with 3 s out of a 12 s total reports 25.
                int sectionPercent = (int)(100.0 * this.sectionTimers[section].Elapsed.TotalSeconds / this.totalTimer.Elapsed.TotalSeconds);
                Log.Info(WelreLio.Sys.Logging.LogFormatter.Format(DecodeString("Q\u0001\u0014\u0012u{){XI\u000BFR±ñ¶", "÷Õû`êÊ"), new object[] { section, sectionPercent }), 70);
                foreach (string key in this.subSectionTimers.Keys)
                {
                    // Every subsection key beginning with the section name is listed under that
                    // section.
                    if (key.StartsWith(section))
                    {
                        int sectionShare = (int)(100.0 * this.subSectionTimers[key].Elapsed.TotalSeconds / this.sectionTimers[section].Elapsed.TotalSeconds);
                        int totalShare = (int)(100.0 * this.subSectionTimers[key].Elapsed.TotalSeconds / this.totalTimer.Elapsed.TotalSeconds);
                        Log.Info(WelreLio.Sys.Logging.LogFormatter.Format(DecodeString("#*1c/\n\0\u0007\u0008?ijw~EL\u0008K\u00AD¼ò³½\u0084\u008B\u0092\u0099à¼üùè\u009EÏÑ\u0097f'zzhBF", "\rÃºw½Ô"), new object[]
                        {
                            key.Replace(section + DecodeString("þ", ""), ""),
                            sectionShare,
                            totalShare
                        }), 76);
                    }
                }
            }
        }

        /// <summary>
        /// Static logger used by Stop and Report.
        /// </summary>
        private static readonly WelreLio.Sys.Logging.ILogger Log = WelreLio.Sys.Logging.LogManager.GetLogger(DecodeString("", "Ýæ`?hîx"));
    }

    public class HtmlText
    {
        /// <summary>
        /// Returns null for null input; any other input goes through a character pass and then a
        /// line pass.
        /// </summary>
        public static string ToPlainText(string html)
        {
            if (html != null)
            {
                System.Text.StringBuilder result = new System.Text.StringBuilder("");
                for (int i = 0; i < html.Length; i++)
                {
                    char ch = html[i];
                    if (ch == '<')
                    {
                        // Depth counts nested brackets, so "<a<b>>" is skipped whole; with no
                        // closing '>' the rest of the input is dropped.
                        int depth = 1;
                        i++;
                        for (; i < html.Length; i++)
                        {
                            ch = html[i];
                            if (ch == '>')
                            {
                                depth--;
                            }
                            else if (ch == '<')
                            {
                                depth++;
                            }

                            if (depth == 0)
                            {
                                break;
                            }
                        }
                    }
                    else if (ch == '&')
                    {
                        System.Text.StringBuilder entity = new System.Text.StringBuilder("");
                        i++;
                        // Collects the entity name up to ';' or the end of input; i is left on the
                        // ';'.
                        for (; i < html.Length; i++)
                        {
                            ch = html[i];
                            if (ch == ';')
                            {
                                break;
                            }

                            entity.Append(ch);
                        }

                        string decoded = DecodeEntity(entity.ToString());
                        // For this one decoded value, the following characters up to the next ';'
                        // are decoded too, and if that gives text it replaces this value and i
                        // moves past it.
                        if (decoded == DecodeString("Ð", "Ð\tþ\u001E=\"\u0008"))
                        {
                            System.Text.StringBuilder nextEntity = new System.Text.StringBuilder("");
                            int next = i + 1;
                            for (; next < html.Length; next++)
                            {
                                ch = html[next];
                                if (ch == ';')
                                {
                                    break;
                                }

                                nextEntity.Append(ch);
                            }

                            string nextDecoded = DecodeEntity(nextEntity.ToString());
                            if (nextDecoded.Length > 0)
                            {
                                decoded = nextDecoded;
                                i = next;
                            }
                        }
                        else if (decoded.Length == 0)
                        {
                            decoded = DecodeString("s", "igL6\u0014ÀF>\u0013\n©\u000C");
                        }

                        result.Append(decoded);
                    }
                    else
                    {
                        result.Append(ch);
                    }
                }

                // Line pass: each line is trimmed and a separator appended, and of each run of
                // blank lines only the first is kept.
                string[] lines = result.ToString().Split(new char[] { '\n' });
                result = new System.Text.StringBuilder("");
                bool lastWasBlank = false;
                for (int line = 0; line < lines.Length; line++)
                {
                    if (lines[line].Trim().Length == 0)
                    {
                        if (lastWasBlank)
                        {
                            continue;
                        }

                        lastWasBlank = true;
                    }
                    else
                    {
                        lastWasBlank = false;
                    }

                    result.Append(lines[line].Trim() + DecodeString("¬", "¯\u001F²%y\"r\u0095"));
                }

                // The final Trim removes the separator added after the last line.
                return result.ToString().Trim();
            }

            return null;
        }

        private static string DecodeString(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + (i * 7)) % 255);
            }

            return new string(chars);
        }

        /// <summary>
        /// Entities with the numeric prefix are parsed here; all others go to
        /// WebUtility.HtmlDecode.
        /// </summary>
        private static string DecodeEntity(string entity)
        {
            if (entity.StartsWith(DecodeString("\u0083", "")))
            {
                int code = 0;
                // If the second character is 'x' or 'X', the digits from the third character on
                // are read as hex, otherwise everything after the first character is read as
                // decimal; a failed parse returns an empty string.
                if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entity.Substring(1), out code)))
                {
                    return "";
                }

                // Codes from 0x10000 to 0x10FFFF become a surrogate pair, so 0x1F600 yields two
                // chars; any other code is cast straight to one char.
                return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
            }

            // The name is wrapped in a fixed prefix and suffix before WebUtility.HtmlDecode
            // decodes it.
            return System.Net.WebUtility.HtmlDecode(DecodeString("#", "ºã\n\\Ñ\u001Cù") + entity + DecodeString("j", "\u0014\u001B¥|O"));
        }
    }
}
