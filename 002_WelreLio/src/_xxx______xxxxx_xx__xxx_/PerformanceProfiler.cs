/*
 * Accumulates elapsed time per section, per section-and-subsection pair, and in total, using
 * Stopwatches held in two dictionaries plus one shared timer. Start and Stop resume and pause the
 * matching watches, so repeated pairs add up. Report then logs each section's share of the total
 * and each subsection's share of its section and of the total. All three are Conditional("DEBUG"),
 * so calls to them vanish from builds without that symbol. Reset discards all timings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using WelreLio.Sys.Logging;

namespace WelreLio._xxx______xxxxx_xx__xxx_
{
    public class PerformanceProfiler
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(Decrypt("ÊÍÉñÈ\u00A0¡¡ø\u008E\u009D\u0098Ü±n||frP_WK", "Wòó`R¦"));

        /// <summary>
        /// Keyed by section name; subsection keys are the section name, a separator and the
        /// subsection name.
        /// </summary>
        private Dictionary<string, Stopwatch> _sectionTimers;
        private Dictionary<string, Stopwatch> _subsectionTimers;
        private Stopwatch _totalTimer;

        public PerformanceProfiler()
        {
            Reset();
        }
        /// <summary>
        /// Also called by the constructor, so the dictionaries are never null.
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
            if (!_sectionTimers.ContainsKey(section))
            {
                _sectionTimers[section] = new Stopwatch();
            }

            // Watches are created on first use and reused afterward. Starting a watch that is
            // already running leaves it running.
            var key = section + Decrypt("N", "g\u0002\u0002\tôz$") + subsection;
            if (!_subsectionTimers.ContainsKey(key))
            {
                _subsectionTimers[key] = new Stopwatch();
            }

            _sectionTimers[section].Start();
            _subsectionTimers[key].Start();
            // All three watches share the total timer, so with overlapping pairs the first Stop
            // pauses the total for everyone.
            _totalTimer.Start();
        }

        [Conditional("DEBUG")]
        public void Stop(string section, string subsection)
        {
            // Stopping an unknown section or subsection logs a warning and changes no timers.
            if (!_sectionTimers.ContainsKey(section))
            {
                Logger.Warn(LogMessage.Create(Decrypt("tjm\t\u001Ft\0*\u0006\u0004\u0004\u000EêøçÿÓõ\u0095\u0096Ó«ë¹¼\u0099Ç\u0088\u009A\u008E$hsmE@AGEyjv#o\u001BJ", ""), new object[] { section }), 54);
                return;
            }

            var key = section + Decrypt("G", "«\u000B`f\u0007?EÅÇ") + subsection;
            if (!_subsectionTimers.ContainsKey(key))
            {
                Logger.Warn(LogMessage.Create(Decrypt(")!(ÎÚ¯ÍÕËßÁÉ¯³º°®¾ÐÑ\u0096o'epe\u0003L^J\u001F%, >\u0005\u0006\u0002\u000ED¥«èªÜ\u008F", ""), new object[] { section }), 59);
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
                // Shares are truncated by the int cast. For example, 1.5 s out of 4 s gives 37.
                var sectionPercent = (int)(100.0 * _sectionTimers[section].Elapsed.TotalSeconds / _totalTimer.Elapsed.TotalSeconds);
                Logger.Info(LogMessage.Create(Decrypt("1atrU[\t[¸©ë¦²\u0091Ñ\u0096", ""), new object[] { section, sectionPercent }), 70);

                foreach (var key in _subsectionTimers.Keys)
                {
                    // Subsections are matched to their section by plain string prefix.
                    if (key.StartsWith(section))
                    {
                        var sectionShare = (int)(100.0 * _subsectionTimers[key].Elapsed.TotalSeconds / _sectionTimers[section].Elapsed.TotalSeconds);
                        var totalShare = (int)(100.0 * _subsectionTimers[key].Elapsed.TotalSeconds / _totalTimer.Elapsed.TotalSeconds);
                        // The section name and separator are stripped from the key, so only the
                        // subsection name is logged.
                        Logger.Info(LogMessage.Create(Decrypt("", "\u0015W[0\u0089"), new object[] { key.Replace(section + Decrypt("d", "\u0010O\u0015é"), ""), sectionShare, totalShare }), 76);
                    }
                }
            }
        }

        private static string Decrypt(string encryptString, string encryptKey)
        {
            var q = (char)(encryptKey[0] + encryptKey[1] + encryptKey[2] + encryptKey[3]);
            char[] array = encryptString.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                char c = array[i];
                c = (char)(c ^ (q + i * 7) % 255);
                array[i] = c;
            }

            return new string(array);
        }
    }
}
