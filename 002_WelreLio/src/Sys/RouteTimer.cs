/*
 * Accumulates elapsed time per route, per route and group pair, and overall, then logs each
 * route's share of the overall time and each group's share of its route and of the overall time.
 * Start and Stop are meant to be called in matching pairs with the same route and group. Each
 * stopwatch keeps accumulating across pairs until Reset replaces them all. Start, Stop and Report
 * carry the Conditional DEBUG attribute, so calls to them are dropped from builds where DEBUG is
 * not defined at the call site.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace WelreLio.Sys
{
    public class RouteTimer
    {
        /// <summary>
        /// Keyed by the route alone; each entry sums the time spent in that route across every
        /// group.
        /// </summary>
        private Dictionary<string, Stopwatch> _routeTimers;
        /// <summary>
        /// Keyed by the route, a decoded string and the group joined together, as Start builds
        /// them.
        /// </summary>
        private Dictionary<string, Stopwatch> _routeGroupTimers;
        /// <summary>
        /// One stopwatch shared by all routes; overlapping Start calls add no extra time because
        /// Stopwatch.Start has no effect on a running stopwatch.
        /// </summary>
        private Stopwatch _rootTimer;

        public RouteTimer()
        {
            Reset();
        }

        /// <summary>
        /// Discards all accumulated timings by replacing the dictionaries and the root stopwatch;
        /// the constructor relies on it to create them.
        /// </summary>
        public void Reset()
        {
            _routeTimers = new Dictionary<string, Stopwatch>();
            _routeGroupTimers = new Dictionary<string, Stopwatch>();
            _rootTimer = new Stopwatch();
        }

        private static string DecodeString(string encoded, string key)
        {
            var seed_ = (char)(key[0] + key[1] + key[2] +
                                          key[3]);
            var chars_ = encoded.ToCharArray();
            for (var i = 0; i < chars_.Length; i++)
                chars_[i] = (char)(chars_[i] ^ ((seed_ + i * 7) % 255));
            return new string(chars_);
        }

        [Conditional("DEBUG")]
        public void Start(string route, string group)
        {
            // Stopwatches are created on the first Start for a route or pair, so Stop and Report
            // only ever see keys that Start has added.
            if (!_routeTimers.ContainsKey(route))
            {
                _routeTimers[route] = new Stopwatch();
            }

            var RouteGroup_ = route + DecodeString("Ó", "tà_5ÎhgD\u0013\u0085®\\w") + group;
            if (!_routeGroupTimers.ContainsKey(RouteGroup_))
            {
                _routeGroupTimers[RouteGroup_] = new Stopwatch();
            }
            
            _routeTimers[route].Start();
            _routeGroupTimers[RouteGroup_].Start();
            _rootTimer.Start();
        }

        [Conditional("DEBUG")]
        public void Stop(string route, string group)
        {
            // An unknown route only logs a warning; nothing is stopped.
            if (!_routeTimers.ContainsKey(route))
            {
                Logger.Warn(Logging.LogMessage.Create(
                    DecodeString("\u009F³º\u00A0¤Ý^D|nRX@BI!9\u000Fc@\t\u0001U\u0017æó±þðÔ\u008D×Ú¶¬·¸¬\u009CÖÓÝy9m0",
                        "IÑðÎ\u0086)"), new object[] { route }));
            }
            else
            {
                var RouteGroup_ = route + DecodeString("·", "¡©ßb\u00955õLû®,") + group;
                // When the route is known but the pair is not, a warning is logged and the method
                // returns before stopping any stopwatch, including the route and root ones.
                if (!_routeGroupTimers.ContainsKey(RouteGroup_))
                {
                    Logger.Warn(Logging.LogMessage.Create(
                        DecodeString("", ""), new object[] { route }));
                    return;
                }

                _routeTimers[route].Stop();
                _routeGroupTimers[RouteGroup_].Stop();
                _rootTimer.Stop();
            }
        }

        [Conditional("DEBUG")]
        public void Report()
        {
            foreach (var route_ in _routeTimers.Keys)
            {
                // The int cast truncates toward zero; for example 3.95 route seconds out of 10
                // root seconds gives 39.
                int percentRouteOfRoot_ = (int)(100 * _routeTimers[route_].Elapsed.TotalSeconds /
                                                _rootTimer.Elapsed.TotalSeconds);
                Logger.Info(Logging.LogMessage.Create(
                    DecodeString("9y|zmS\u0011S@¡ó¾º©Ù\u008E", "\\ó¾3j¨¼¬\u0091\u00A0ð\u0092Rf{j"), new object[] { route_, percentRouteOfRoot_ }));
                foreach (var RouteGroup_ in _routeGroupTimers.Keys)
                {
                    // A group belongs to a route when its combined key begins with the route's
                    // name.
                    if (RouteGroup_.StartsWith(route_))
                    {
                        int percentGroupOfRoute_ = (int)(100 * _routeGroupTimers[RouteGroup_].Elapsed.TotalSeconds /
                                                         _routeTimers[route_].Elapsed.TotalSeconds);
                        int percentGroupOfRoot_ = (int)(100 * _routeGroupTimers[RouteGroup_].Elapsed.TotalSeconds /
                                                        _rootTimer.Elapsed.TotalSeconds);
                        // The group name is recovered by removing the route and the decoded string
                        // that follows it from the combined key.
                        Logger.Info(Logging.LogMessage.Create(
                            DecodeString("", ""), new object[] { RouteGroup_.Replace(route_ + DecodeString("F", "Å\nIcòC\u0005ðº2æK"), ""),
                            percentGroupOfRoute_, percentGroupOfRoot_ }));
                    }
                }
            }
        }

        private static readonly Logging.ILogger Logger = Logging.LoggerFactory.GetLogger(DecodeString("", "\u00A0ë3\u009C"));
    }
}
