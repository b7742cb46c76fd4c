/*
 * Times named sections of work, and parts within them, with stopwatches and logs each one's share
 * of the total time; it also turns HTML into plain text by stripping tags, decoding character
 * entities and tidying lines. In the profiler, Reset creates the three timer stores, Begin creates
 * any missing timers and starts them, End stops them, and Report reads the accumulated times.
 * Calls to Begin, End and Report are dropped from builds without the DEBUG symbol. Both classes
 * build their literal strings at run time through a private Decode, which XORs each character with
 * a value that depends on a key and the character's position.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WelreLio.Sys
{
    /// <summary>
    /// Stopwatches keep accumulating across repeated Begin/End pairs until Reset, so Report shows
    /// totals over every call since construction or the last Reset.
    /// </summary>
    public class Profiler
    {
        // Different portions to time
        Dictionary<string, Stopwatch> sectionTimers;

        // Different portions relative to each other
        Dictionary<string, Stopwatch> partTimers;

        // Entire operation
        Stopwatch totalTimer;


        public Profiler()
        {
            Reset();
        }

        /// <summary>
        /// Discards all accumulated timings; the constructor calls it so the fields are never null.
        /// </summary>
        public void Reset()
        {
            sectionTimers = new Dictionary<string, Stopwatch>();
            partTimers = new Dictionary<string, Stopwatch>();
            totalTimer = new Stopwatch();
        }

        /// <summary>
        /// Because of Conditional, call sites compiled without DEBUG drop both the call and the
        /// evaluation of its arguments.
        /// </summary>
        [Conditional("DEBUG")]
        public void Begin(string section, string part)
        {
            if (!sectionTimers.ContainsKey(section))
            {
                sectionTimers[section] = new Stopwatch();
            }

            // Part timers are keyed by section, a decoded separator and the part, so one part name
            // under two sections gets two timers, and Report can find a section's parts by prefix.
            var partKey = section + Decode("¹", "1MCÁ´") + part;
            if (!partTimers.ContainsKey(partKey))
            {
                partTimers[partKey] = new Stopwatch();
            }

            // Start on a running Stopwatch has no effect, so a second Begin before End neither
            // restarts nor double-counts.
            sectionTimers[section].Start();
            partTimers[partKey].Start();
            totalTimer.Start();
        }

        [Conditional("DEBUG")]
        public void End(string section, string part)
        {
            // End for a section or part that Begin never saw only logs a warning and returns,
            // stopping nothing.
            if (!sectionTimers.ContainsKey(section))
            {
                Logger.Warn(Logging.LogMessage.Create(Decode("¸\u00225J`-\u0014aLa¸»æñã<:@.)4i~\u007Fp\u007FGH\rëÓä0»~|OpsOymNo~\tccJjV!ìÔö\u0087Ñ­n\n\u0014\u0001\u0003÷ö{ÿÿ?*>M{\u007F\u000F\u000F\u008F÷ÕÛ<<(@[\r\u0008\r\n\u000E$=\u0014 §ÏÜ", "1·\u0008±Å\u000CP"), new object[] { section }), 44);
                return;
            }

            var partKey = section + Decode("¹", "1MCÁ´") + part;
            if (!partTimers.ContainsKey(partKey))
            {
                Logger.Warn(Logging.LogMessage.Create(Decode("\u0012\u000C7#!ZÚÀàâîÔÄÆÍ¥µ\u0093ïü\u008D\u0085Ñ\u0093e~.ssQ\nRYK#*;)\u001BSPP\u0005µñ´", "Z÷9ËVA&"), new object[] { section }), 49);
                return;
            }

            // One End stops the shared total timer even while another section's Begin is still
            // open.
            sectionTimers[section].Stop();
            partTimers[partKey].Stop();
            totalTimer.Stop();
        }

        /// <summary>
        /// Sums the first four key characters into x, so the key needs at least four characters,
        /// then XORs character i with (x + 7i) % 255; for example, a key sum of 300 gives 45 for i
        /// = 0 and 59 for i = 2. Running it twice with the same key restores the input.
        /// </summary>
        private static string Decode(string text, string key)
        {
            var x = (char)(key[0] + key[1] + key[2] + key[3]);
            var y = text.ToCharArray();
            for (int i = 0; i < y.Length; i++)
            {
                y[i] = (char)(y[i] ^ ((x + (i * 7)) % 255));
            }
            return new string(y);
        }

        [Conditional("DEBUG")]
        public void Report()
        {
            foreach (var entry in sectionTimers.Keys)
            {
                // The section's share of the total, truncated to an integer; for example, 1.5 s
                // out of a 4 s total gives 37.
                var sectionPercentage = (int)(100 * sectionTimers[entry].Elapsed.TotalSeconds / totalTimer.Elapsed.TotalSeconds);
                Logger.Info(Logging.LogMessage.Create(Decode("", "\u0001\ruÝ\u0091Õy¯:"), new object[] { entry, sectionPercentage }), 70);

                foreach (var refEntry in partTimers.Keys)
                {
                    if (refEntry.StartsWith(entry))
                    {
                        // The first value is the part's share of its section and the second its
                        // share of the total; for example, a 0.5 s part in a 2 s section of a 4 s
                        // total gives 25 and 12.
                        var refPercentageOfTotal = (int)(100 * partTimers[refEntry].Elapsed.TotalSeconds / sectionTimers[entry].Elapsed.TotalSeconds);
                        var refPercentageSection = (int)(100 * partTimers[refEntry].Elapsed.TotalSeconds / totalTimer.Elapsed.TotalSeconds);
                        // The section prefix and separator are removed, so only the part name is
                        // logged.
                        Logger.Info(Logging.LogMessage.Create(Decode("ãV³S`pNB@6+\r?=", "[pê2è\u0087w~"), new object[] { refEntry.Replace(entry + Decode("ä", "\u0007ST0\u0003G:¸"), ""), refPercentageOfTotal, refPercentageSection }), 76);
                    }
                }
            }
        }

        /// <summary>
        /// One static logger serves every instance; it is created once, with a decoded name.
        /// </summary>
        private static readonly Logging.ILogger Logger = Logging.LoggerFactory.GetLogger(Decode("\u0014/+\u0017.\u0002\u0003\u001FV,ÿþºÓÍÝÃÇÑ±¸¶¨", "¥-nþäÃû\u0085'R\u0092»"));
    }

    public class HtmlText
    {
        /// <summary>
        /// Returns null for null input; otherwise one pass removes tags and decodes entities into
        /// builder, and a second pass trims and rejoins the lines.
        /// </summary>
        public static string ToPlainText(string html)
        {
            if (html != null)
            {
            System.Text.StringBuilder builder = new System.Text.StringBuilder("");

            //
            // Cut html tags
            //
            for (int i = 0; i < html.Length;
                    i++)
            {
                char ch = html[i];
                if (ch == '<')
                {
                    // Tags are skipped with a nesting count, so a '<' inside a tag needs its own
                    // '>'; for example, "a<b<c>>d" reaches depth 2, falls back to 0 and yields
                    // "ad". An unclosed tag drops the rest of the text.
                    int depth = 1;
                    i++;
                    for (;
                            i < html.Length;
                            i++)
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

                        if (depth == 0) break;
                    }

                    continue;
                }

                if (ch == '&')
                {
                    System.Text.StringBuilder entityBuilder =
                            new System.Text.StringBuilder("");
                    // Entity text runs to the next ';' or to the end of input, and i is left on
                    // the ';' so the outer loop steps past it.
                    i++;
                    for (;
                            i < html.Length;
                            i++)
                    {
                        ch = html[i];
                        if (ch == ';') break;
                        entityBuilder.Append(ch);
                    }

                    string entity = DecodeEntity(
                            entityBuilder.ToString());

                    // When the decoded entity equals a decoded constant, the next ';'-terminated
                    // chunk is tried as well; if it decodes to something, it replaces the first
                    // result and its characters are consumed.
                    if (entity == Decode("u", "'\u0003ì<í&\u001F\u001B"))
                    {
                        System.Text.StringBuilder nextBuilder =
                                new System.Text.StringBuilder("");
                        int j = i + 1;
                        for (;
                                j < html.Length;
                                j++)
                        {
                                ch = html[j];
                            if (ch == ';') break;
                            nextBuilder.Append(ch);
                        }

                        string nextEntity =
                                DecodeEntity(nextBuilder.ToString());
                        if (nextEntity.Length > 0)
                        {
                            entity = nextEntity;
                            i = j;
                        }
                    }
                    else if (entity.Length == 0)
                    {
                        // An entity that decodes to nothing is replaced by a decoded fallback
                        // instead of vanishing.
                        entity = Decode("³",
                                "V-¢m\u0088Þ\u0087t");
                    }

                    builder.Append(entity);
                    continue;
                }

                builder.Append(ch);
            }

            string[] lines =
                    builder.ToString().Split('\n');

            //
            // Trim lines and collapse runs of blank lines
            //
            builder = new System.Text.StringBuilder("");
            // Tracks blank lines so that a run of whitespace-only lines becomes a single empty
            // line.
            var lastWasEmpty = false;
            for (int i = 0; i < lines.Length;
                    i++)
            {
                if (lines[i].Trim().Length == 0)
                {
                    if (lastWasEmpty) continue;
                    lastWasEmpty = true;
                }
                else
                {
                    lastWasEmpty = false;
                }

                // Each kept line is trimmed and followed by a decoded separator; the final Trim
                // removes blank output at both ends.
                builder.Append(lines[i].Trim() +
                                               Decode("O", "z\u008CIô¢"));
            }

            return builder.ToString().Trim();
            }

            return null;
        }

        private static string DecodeEntity(string entity)
        {
            if (entity.StartsWith(Decode("Ú",
                    "&!\u007F0£ÀÓgÉ§¨¿å×ÅÍýðÜêÔÅÇ¿Ç¿÷ÑÊ¾ÏûÙÙæïÿÜ÷CØßáäùåíç")))
            {
                var code = 0;
                // A second character of x or X selects hex parsing from index 2, and anything else
                // selects decimal parsing from index 1; a failed parse returns an empty string,
                // which the caller replaces with its fallback.
                if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entity.Substring(1), out code))) return "";
                // Code points above 0xFFFF and up to 0x10FFFF become surrogate pairs; smaller
                // values are cast to a single char.
                return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
            }

            // Any other name is wrapped between two decoded strings and passed to
            // WebUtility.HtmlDecode.
            return System.Net.WebUtility.HtmlDecode(Decode("]", "ä2\u009FÄ\u009DËÕa6³") + entity +
                                                    Decode("\u0089", ""));
        }

        /// <summary>
        /// Applies the same transform as Profiler.Decode; each class keeps its own private copy.
        /// </summary>
        private static string Decode(string text,
                string key)
        {
            var x = (char)(key[0] + key[1] +
                           key[2] + key[3]);
            var y = text.ToCharArray();
            for (int i = 0; i < y.Length; i++)
            {
                y[i] = (char)(y[i] ^ ((x + (i * 7)) % 255));
            }
            return new string(y);
        }
    }
}
