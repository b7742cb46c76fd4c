/*
 * Measures elapsed time per name and per name-and-group pair, plus one shared total, using
 * Stopwatch objects that keep adding time across repeated Begin/End pairs. Begin creates any
 * missing stopwatches and starts them, and End stops them. Report then prints each name's share of
 * the total and each of its groups' shares. Because these three methods are marked
 * Conditional("DEBUG"), calls to them are removed unless DEBUG is defined where they are called.
 * Initialize must run before the other methods, and the constructor does this.
 */
namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Profiling class.
    /// </summary>
    public class Profiler
    {
        /// <summary>
        /// Stopwatches per name.
        /// </summary>
        private Dictionary<string, Stopwatch> _starts;

        /// <summary>
        /// Stopwatches per name and group.
        /// </summary>
        private Dictionary<string, Stopwatch> _nstarts;

        /// <summary>
        /// Total time measured between begin and end calls.
        /// </summary>
        private Stopwatch _timer;

        /// <summary>
        /// Constructor of Profiling class
        /// </summary>
        public Profiler()
        {
            // Initialize is public, so calling it again later throws away all collected timings
            // and starts from zero.
            Initialize();
        }

        /// <summary>
        /// Initialize profiling.
        /// </summary>
        public void Initialize()
        {
            _starts = new Dictionary<string, Stopwatch>();
            _nstarts = new Dictionary<string, Stopwatch>();
            _timer = new Stopwatch();
        }

        private static string Unscramble(string text, string key)
        {
            // The seed is the sum of the first four key characters, so the key needs at least four
            // characters or indexing throws.
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Here % binds tighter than ^, so each character is XORed with (seed + 7 * i) %
                // 255, which changes with its position.
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }

        /// <summary>
        /// Call to begin profile. Can group by name.
        /// </summary>
        /// <param name="name">Name to display.</param>
        /// <param name="group">Name to group display.</param>
        [Conditional("DEBUG")]
        public void Begin(string name, string group)
        {
            if (!_starts.ContainsKey(name))
            {
                _starts[name] = new Stopwatch();
            }
            // The pair key is the name, then a separator, then the group. End builds its own key
            // and finds this stopwatch only if it produces the same string.
            string key = name + Unscramble("m", "ytÕ\u0093H¨Z\u000E&º") + group;
            if (!_nstarts.ContainsKey(key))
            {
                _nstarts[key] = new Stopwatch();
            }
            // Start on a stopwatch that is already running does nothing, and stopped stopwatches
            // resume, so repeated Begin/End pairs for one name add up.
            _starts[name].Start();
            _nstarts[key].Start();
            _timer.Start();
        }

        /// <summary>
        /// Call to end profile. Need same type of Begin function.
        /// </summary>
        /// <param name="name">Name to display.</param>
        /// <param name="group">Name to group display.</param>
        [Conditional("DEBUG")]
        public void End(string name, string group)
        {
            if (!_starts.ContainsKey(name))
            {
                // With no stopwatch for this name, End logs the name and returns without stopping
                // anything, including _timer.
                Log.___xx_____xx__xx_x_xx_x_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Unscramble("", "í¤ºÝó"), new object[] { name }), 45);
                return;
            }
            string key = name + Unscramble("æ", "m\u009D|UR\u0090  ç;") + group;
            if (!_nstarts.ContainsKey(key))
            {
                Log.___xx_____xx__xx_x_xx_x_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Unscramble("0.ÑÅÃ¸ÄîÂÀÈ²¦¤£»\u0097±ÉÚlf0|{\\\u000CUU3h,7)\u0001\u000C\u001D\u000Bù½®²ç\u0093×\u0096", "\n\u000F¦µn<b%í"), new object[] { name }), 50);
                return;
            }
            // Stopwatch.Stop leaves the elapsed time in place, so Report can read it later.
            _starts[name].Stop();
            _nstarts[key].Stop();
            // _timer is shared by every name, so with overlapping pairs the first End stops the
            // total.
            _timer.Stop();
        }

        /// <summary>
        /// Báo cáo hiệu suất.
        /// </summary>
        [Conditional("DEBUG")]
        public void Report()
        {
            // In tổng thể từng nhóm
            foreach (string group in _starts.Keys)
            {
                // The name's share of the total, truncated to an int. For example, 2 s measured
                // under the name and 4 s in total gives 50.
                int proportion = (int)(100.0 * _starts[group].Elapsed.TotalSeconds / _timer.Elapsed.TotalSeconds);
                Log.___x_x_x___xx_x_xxx___x_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Unscramble("", "\u0004V¬hìH"), new object[] { group, proportion }), 61);
                foreach (string name in _nstarts.Keys)
                {
                    // Pair keys belonging to this name are found by prefix match on the name.
                    if (name.StartsWith(group))
                    {
                        // For example, a pair with 1 s, inside a name with 2 s and a total of 4 s,
                        // gives proportionDo 50 and proportionNS 25.
                        int proportionDo = (int)(100.0 * _nstarts[name].Elapsed.TotalSeconds / _starts[group].Elapsed.TotalSeconds);
                        int proportionNS = (int)(100.0 * _nstarts[name].Elapsed.TotalSeconds / _timer.Elapsed.TotalSeconds);
                        // Removing the name plus separator leaves only the group part of the pair
                        // key for display.
                        Log.___x_x_x___xx_x_xxx___x_(WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x._x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(Unscramble("8?\u0006V\u0004\u0017ozc*~_LSZ¡ó¾º©Ù\u008E\u0092\u0099àçîõ§ÑÆÅ\u0085%'as<WEEYS", "©ðK2×Ðr6"), new object[] { name.Replace(group + Unscramble("2", "E¶½Nö\u0012Æí¤)gü8\u0090\u00A0"), ""), proportionDo, proportionNS }), 67);
                    }
                }
            }
        }

        /// <summary>
        /// Log is set once, when the class is first used, from the call below given an unscrambled
        /// string.
        /// </summary>
        private static readonly WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x.ILogger Log = WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x.______xx_x__x__lorlerix_xxx._lorlerix_x_lorlerix_xx_x__xx(Unscramble("ßúüâÕÏÜÒí\u0099¨«ñ®\u0082\u0080\u0088seelzT", "Ð¿\u008Fk[æ\u0003"));
    }
}
