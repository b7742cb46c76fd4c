/*
 * Adds up elapsed time with Stopwatches per category, per category/subcategory pair, and overall.
 * The three timers run together from Start to Stop. Report logs each category's share of the
 * total, and each subcategory's share of its category and of the total. Start, Stop and Report are
 * marked Conditional("DEBUG"), so calls to them are dropped from callers compiled without DEBUG. A
 * Stop with no earlier Start for that pair logs a warning and stops nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WelreLio._x_______xxx_xxx__x_x_
{
    public class Profiler
    {
        /// <summary>
        /// Created lazily in Start, keyed by category name.
        /// </summary>
        private Dictionary<string, Stopwatch> _categoryTimers;
        /// <summary>
        /// Keyed by the category, a separator string and the subcategory; Start and Stop must build
        /// the same key.
        /// </summary>
        private Dictionary<string, Stopwatch> _subCategoryTimers;
        /// <summary>
        /// Stopwatch.Start on a running watch does nothing. So overlapping pairs share one run of
        /// the total and category timers, and the first Stop ends it for all of them.
        /// </summary>
        private Stopwatch _totalTimer;

        public Profiler()
        {
            Reset();
        }

        /// <summary>
        /// Throws away all recorded times by replacing every collection and timer.
        /// </summary>
        public void Reset()
        {
            _categoryTimers = new Dictionary<string, Stopwatch>();
            _subCategoryTimers = new Dictionary<string, Stopwatch>();
            _totalTimer = new Stopwatch();
        }

        [Conditional("DEBUG")]
        public void Start(string category, string subCategory)
        {
            if (!_categoryTimers.ContainsKey(category))
            {
                _categoryTimers[category] = new Stopwatch();
            }

            var key = category + DecodeString("Þ", "_Y \u000C\u001B¤½:") + subCategory;
            if (!_subCategoryTimers.ContainsKey(key))
            {
                _subCategoryTimers[key] = new Stopwatch();
            }

            _categoryTimers[category].Start();
            _subCategoryTimers[key].Start();
            _totalTimer.Start();
        }

        [Conditional("DEBUG")]
        public void Stop(string category, string subCategory)
        {
            if (!_categoryTimers.ContainsKey(category))
            {
                Logger.Warn(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("\u001E0;?%^ÞÄüîÒØÀÂÉ¡¹\u008FãÀ\u0089\u0081Õ\u0097ar2\u007FOU\u000EV]7/67-\u001FWT\\ù¹í°", "NAxS\u00989#ðv"), new object[] { category }), 44);
                return;
            }

            var key = category + DecodeString("Þ", "_Y \u000C\u001B¤½:") + subCategory;
            if (!_subCategoryTimers.ContainsKey(key))
            {
                Logger.Warn(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("\u009E°»¿¥Þ]E{oQY_CJ >\u000E`A\u0006\0V\u0016áò²ÿÏÕ\u008EÖÝ·¯¶·\u00AD\u009F×ÔÜx:l?", "\u0007(6v-\u0015"), new object[] { category }), 49);
                return;
            }

            _categoryTimers[category].Stop();
            _subCategoryTimers[key].Stop();
            _totalTimer.Stop();
        }

        [Conditional("DEBUG")]
        public void Report()
        {
            foreach (var category in _categoryTimers.Keys)
            {
                // The int cast truncates, so 3 s out of a 4 s total gives 75.
                var categoryPercent = (int)(100.0 * _categoryTimers[category].Elapsed.TotalSeconds / _totalTimer.Elapsed.TotalSeconds);
                Logger.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("P\u0002\u0015mtx(|YJ\nIS²ð±", "Bùê\u0004D"), new object[] { category, categoryPercent }), 60);
                foreach (var key in _subCategoryTimers.Keys)
                {
                    if (key.StartsWith(category))
                    {
                        // For example, a 1 s subcategory in a 2 s category with a 4 s total logs
                        // 50 and 25.
                        var percentOfCategory = (int)(100.0 * _subCategoryTimers[key].Elapsed.TotalSeconds / _categoryTimers[category].Elapsed.TotalSeconds);
                        var percentOfTotal = (int)(100.0 * _subCategoryTimers[key].Elapsed.TotalSeconds / _totalTimer.Elapsed.TotalSeconds);
                        Logger.Info(WelreLio.Sys.Logging.LogMessage.Create(DecodeString("ñøÿ\u009DÝØÖ09l8%\u0006\r\u0014\u001B9x|c#@LSZ¡¨¯í¯\u0088\u009FÏ\u009Cà¨¨õ¨\u008C\u009E\u0090\u0094", "\u009DL\u0089^Ð¿ü¨Îò"), new object[] { key.Replace(category + DecodeString("\u0087", ""), ""), percentOfCategory, percentOfTotal }), 66);
                    }
                }
            }
        }

        /// <summary>
        /// Same XOR transform as the converter's: each char is XORed with (seed + i*7) % 255, with
        /// seed taken from the key's first four chars.
        /// </summary>
        private static string DecodeString(string value, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            return new string(chars);
        }

        private static readonly WelreLio.Sys.Logging.ILogger Logger = WelreLio.Sys.Logging.LoggerFactory.GetLogger(DecodeString("", "B\u000BÎ\\\u0091<;ÊØ¹ò"));
    }
}
