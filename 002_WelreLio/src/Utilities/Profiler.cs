/*
 * Adds up elapsed time per section and per section-and-subsection pair, along with a running
 * total, and logs each share as a percentage. Every Start for a pair should be matched by a Stop.
 * Because stopwatches resume rather than restart, repeated pairs add up over time. Start, Stop and
 * Report carry Conditional("DEBUG"), so calls to them are left out of builds without DEBUG.
 */
using System.Collections.Generic;
using System.Diagnostics;
using WelreLio.Sys.Logging;

namespace WelreLio.Utilities
{
    public class Profiler
    {
        /// <summary>
        /// Keyed by section name, with one stopwatch per section.
        /// </summary>
        Dictionary<string, Stopwatch> _sectionTimers;
        /// <summary>
        /// Keyed by the section, a separator and the subsection joined into one string.
        /// </summary>
        Dictionary<string, Stopwatch> _subsectionTimers;
        /// <summary>
        /// Runs while any timed section is active, and is the denominator for the overall
        /// percentages.
        /// </summary>
        Stopwatch _totalTimer;

        public Profiler()
        {
            Reset();
        }

        /// <summary>
        /// Creating new dictionaries and a new total discards all earlier timings. The constructor
        /// calls this so the fields are never null.
        /// </summary>
        public void Reset()
        {
            _sectionTimers = new Dictionary<string, Stopwatch>();
            _subsectionTimers = new Dictionary<string, Stopwatch>();
            _totalTimer = new Stopwatch();
        }

        [Conditional("DEBUG")]
        public void Start(string section, string subsection)
        {
            // Stopwatches are created the first time they are used. Starting one that is already
            // running has no effect, so overlapping Starts don't count time twice.
            if (!_sectionTimers.ContainsKey(section))
            {
                _sectionTimers[section] = new Stopwatch();
            }
            var key = section + Decode("\u008B", "") + subsection;
            if (!_subsectionTimers.ContainsKey(key))
            {
                _subsectionTimers[key] = new Stopwatch();
            }
            _sectionTimers[section].Start();
            _subsectionTimers[key].Start();
            _totalTimer.Start();
        }

        static string Decode(string text, string key)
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
        public void Stop(string section, string subsection)
        {
            // A Stop with no earlier Start logs a warning and returns without stopping any timer.
            if (!_sectionTimers.ContainsKey(section))
            {
                Logger.Warn(LogMessage.Create(Decode("rl\u0017\u0003\u0001z: \0\u0002\u000EôäæíÅÕó\u008F\u009C\u00AD¥ñ³º\u009FÍ\u0092\u0094q*rykCJ[I;spp%U\u0011T", "Ê3û=J"), section), 54);
                return;
            }
            var key = section + Decode("Ø", ")F¿³nØ") + subsection;
            if (!_subsectionTimers.ContainsKey(key))
            {
                Logger.Warn(LogMessage.Create(Decode("\u0092\u008C·£¡ÚYA\u007FcmUCGN$:\u0012l}\n\u0004R\u0012åþ®óóÑ\u008AÒÙË£ª»©\u009BÓÐÐ\u00856p3", "\u001C%¦ïp"), section), 59);
                return;
            }
            _sectionTimers[section].Stop();
            _subsectionTimers[key].Stop();
            _totalTimer.Stop();
        }

        [Conditional("DEBUG")]
        public void Report()
        {
            foreach (var section in _sectionTimers.Keys)
            {
                // Percentages are truncated by the int cast. For example, a 2 s section within an
                // 8 s total gives 25.
                var sectionPercent = (int)(((100.0 * _sectionTimers[section].Elapsed.TotalSeconds) / _totalTimer.Elapsed.TotalSeconds));
                Logger.Info(LogMessage.Create(Decode("Î\u008Cïçâî¢Æ×Ô\u00802&%e:", "Y'\u00032q\u0086ZEÅÀè"), section, sectionPercent), 70);
                foreach (var key in _subsectionTimers.Keys)
                {
                    // A subsection key is matched to its section by prefix.
                    if (key.StartsWith(section))
                    {
                        // For example, a 1 s subsection in a 2 s section of an 8 s total gives 50
                        // of the section and 12 of the total, since 12.5 is truncated.
                        var percentOfSection = (int)(((100.0 * _subsectionTimers[key].Elapsed.TotalSeconds) / _sectionTimers[section].Elapsed.TotalSeconds));
                        var percentOfTotal = (int)(((100.0 * _subsectionTimers[key].Elapsed.TotalSeconds) / _totalTimer.Elapsed.TotalSeconds));
                        // The section name and separator are removed from the key so only the
                        // subsection name is logged.
                        Logger.Info(LogMessage.Create(Decode("29\0\\\u001E\u0019\u0011py,xeFMT[ù¸¼£ã\u0080\u008C\u0093\u009Aáèï\u00ADïÈß\u008FÜ!gi6iK_SU", "\u00ADë.J\u0002âî\u0002YY"), key.Replace(section + Decode("\u0092", "Ä½y¬î"), ""), percentOfSection, percentOfTotal), 76);
                    }
                }
            }
        }

        private static readonly ILogger Logger = LoggerFactory.GetLogger(Decode("àÓ§\u008B¢¶·\u008BÂ\u00A0\u0083q'XxjV\\\\N5-=", "ý\u0018èµ\u0084.ö³ÇnS~"));
    }
}
