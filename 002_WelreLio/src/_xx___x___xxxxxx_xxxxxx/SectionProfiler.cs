/*
 * Times named sections and named steps within them, using Stopwatch objects that are created on
 * first use and then reused, so repeated Start/Stop pairs add up their time. One total stopwatch
 * runs alongside every pair, and LogReport divides by its time. Each Stop is checked against
 * watches that an earlier Start created. The Start, Stop and LogReport calls only compile in DEBUG
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WelreLio._xx___x___xxxxxx_xxxxxx
{
    public class SectionProfiler
    {
        private static readonly WelreLio.Sys.Logging.ILogger Logger =
            WelreLio.Sys.Logging.LoggerFactory.GetLogger(Decode("pCW{2&';r0\u0013\u0002V7éùçëÍÝÄÒÌ", ""));
        /// <summary>
        /// Keyed by section name; the step dictionary uses the section, a separator and the step
        /// name, so the same step under different sections is timed apart.
        /// </summary>
        private Dictionary<string, System.Diagnostics.Stopwatch> _sectionWatches;
        private Dictionary<string, System.Diagnostics.Stopwatch> _stepWatches;
        /// <summary>
        /// Its elapsed time is the denominator for every percentage in LogReport.
        /// </summary>
        private System.Diagnostics.Stopwatch _totalWatch;

        public SectionProfiler()
        {
            Reset();
        }

        /// <summary>
        /// Discards all watches and their time; the constructor calls it so the fields are never
        /// null.
        /// </summary>
        public void Reset()
        {
            this._sectionWatches =
                new Dictionary<string, System.Diagnostics.Stopwatch>();
            this._stepWatches =
                new Dictionary<string, System.Diagnostics.Stopwatch>();
            this._totalWatch = new System.Diagnostics.Stopwatch();
        }


        /// <summary>
        /// With DEBUG undefined, callers' calls to this method are removed entirely.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void Start(string section,
                          string step)
        {
            // An existing watch is kept, so its elapsed time carries over from earlier pairs.
            if (!this._sectionWatches.ContainsKey(section))
            {
                this._sectionWatches[section] =
                    new System.Diagnostics.Stopwatch();
            }

            string key = section +
                         Decode("b", "R[n<ß\u0096") +
                         step;
            if (!this._stepWatches.ContainsKey(key))
            {
                this._stepWatches[key] =
                    new System.Diagnostics.Stopwatch();
            }

            // Stopwatch.Start on a running watch has no effect, so a second Start before Stop
            // neither resets nor double-counts.
            this._sectionWatches[section].Start();
            this._stepWatches[key].Start();
            this._totalWatch.Start();
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public void Stop(string section,
                         string step)
        {
            // An unknown section only logs a warning and stops nothing, so unmatched Stops leave
            // all timings untouched.
            if (!this._sectionWatches
                    .ContainsKey(section))
            {
                Logger.Warn(
                    WelreLio.Sys.Logging.LogMessage.Create(
                        Decode("", "\u008CÊ¾üUQ"),
                        new object[] { section }), 44);
                return;
            }

            string key = section +
                         Decode("Õ", ")©=ßxþ9\u0094\u0085´áî") +
                         step;
            if (!this._stepWatches.ContainsKey(key))
            {
                Logger.Warn(
                    WelreLio.Sys.Logging.LogMessage.Create(
                        Decode("", "\u000FËÂh÷³\u0010"),
                        new object[] { section }), 49);
                return;
            }

            // All three watches are stopped together, so section, step and total time grow over
            // the same intervals.
            this._sectionWatches[section].Stop();
            this._stepWatches[key].Stop();
            this._totalWatch.Stop();
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public void LogReport()
        {
            foreach (string key in this._sectionWatches.Keys)
            {
                // The cast truncates, so 3 s of a 4 s total gives 75.
                int percentage = (int)(100d *
                                       this._sectionWatches[key].Elapsed.TotalSeconds /
                                       this._totalWatch.Elapsed.TotalSeconds);
                Logger.Info(
                    WelreLio.Sys.Logging.LogMessage.Create(
                        Decode("1atrU[\t[¸©ë¦²\u0091Ñ\u0096", ""),
                        new object[] { key, percentage }), 60);

                foreach (string stepKey in this._stepWatches.Keys)
                {
                    // Steps are matched to their section by the key prefix.
                    if (stepKey.StartsWith(key))
                    {
                        // A 1.5 s step in a 3 s section within a 4 s total gives 50 and 37, the
                        // 37.5 being truncated.
                        int sectionPercentage = (int)
                            (100d * this._stepWatches[stepKey].Elapsed.TotalSeconds /
                             this._sectionWatches[key].Elapsed.TotalSeconds);
                        int totalPercentage = (int)
                            (100d * this._stepWatches[stepKey].Elapsed.TotalSeconds /
                             this._totalWatch.Elapsed.TotalSeconds);
                        Logger.Info(
                            WelreLio.Sys.Logging.LogMessage.Create(
                                Decode("·¾\u0085×\u0083\u0096ìûü«ýÞËÒÙ!s>:)Y\u000E\u0012\u0019`gnu'QFE\u0005Z¦âò»ÖÆÄÖÒ", "ïÙ]pdCqC\u0099³\u0018«<åÁý"),
                                new object[]
                                {
                                    stepKey.Replace(
                                        key + Decode("Y", "»'ü\u0083"),
                                        ""), sectionPercentage, totalPercentage
                                }), 66);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same XOR routine as HtmlTextConverter.Decode.
        /// </summary>
        private static string Decode(
        string text, string key)
        {
            char num = (char)(key[0] +
                              key[1] +
                              key[2] +
                              key[3]);
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = (char)(array[i] ^ (num + i * 7) % 255);
            }

            return new string(array);
        }
    }
}
