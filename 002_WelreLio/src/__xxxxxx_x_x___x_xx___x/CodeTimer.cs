using System;
using System.Collections.Generic;
using System.Diagnostics;
using WelreLio.Sys.Logging;

namespace WelreLio.__xxxxxx_x_x___x_xx___x
{
    /// <summary>
    /// Utility to help measure specific sections of code, used in conjuction with code area parameter
    /// </summary>
    public class CodeTimer
    {

        /// <summary>
        /// Store the timer data
        /// </summary>
        Dictionary<string, Stopwatch> _timers;

        /// <summary>
        /// Store the timer data of diagnostics per measurement
        /// </summary>
        Dictionary<string, Stopwatch> _subTimers;

        /// <summary>
        /// Keep a reference to a global timer to get a better clue to the percentage of time lapsed
        /// </summary>
        Stopwatch _globalTimer;

        private static readonly ILogger Logger = LoggerFactory.GetLogger(DecodeText("", ""));

        /// <summary>
        /// Default constructor
        /// </summary>
        public CodeTimer()
        {
            Initialise();
        }

        /// <summary>
        /// Initialise the class
        /// </summary>
        public void Initialise()
        {
            _timers = new Dictionary<string, Stopwatch>();
            _subTimers = new Dictionary<string, Stopwatch>();
            _globalTimer = new Stopwatch();
        }

        /// <summary>
        /// Start a timer, which will be used with the StopTimer method
        /// </summary>
        /// <param name="area">The name of the section of code that we're measuring</param>
        /// <param name="subArea">For extra diagnostic, we can measure within the measurement</param>
        [Conditional("DEBUG")]
        public void StartTimer(string area, string subArea)
        {
            //store a new timing area
            if (!_timers.ContainsKey(area)) { _timers[area] = new Stopwatch(); }

            string subKey = area + DecodeText("Ô", "\u001C³]Á\u000CÈ½\u008C") + subArea;
            if (!_subTimers.ContainsKey(subKey)) { _subTimers[subKey] = new Stopwatch(); }

            //start the timing
            _timers[area].Start();
            _subTimers[subKey].Start();
            _globalTimer.Start();
        }

        private static string DecodeText(string encoded, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] characters = encoded.ToCharArray();
            for (int position = 0; position < characters.Length; position++)
            {
                characters[position] = (char)(characters[position] ^ (seed + position * 7) % 255);
            }
            return new string(characters);
        }

        /// <summary>
        /// Stop an existing timer
        /// </summary>
        /// <param name="area">The name of the section of code that we're measuring</param>
        /// <param name="subArea">For extra diagnostic, we can measure within the measurement</param>
        [Conditional("DEBUG")]
        public void StopTimer(string area, string subArea)
        {
            //check if the area exists
            if (!_timers.ContainsKey(area))
            {
                Logger.Warn(LogMessage.Create(DecodeText("", "A©\u00819Oç{\u0083ÄÍ"), new object[] { area }), 45);
                return;
            }
            string subKey = area + DecodeText("Ô", "\u001C³]Á\u000CÈ½\u008C") + subArea;
            if (!_subTimers.ContainsKey(subKey))
            {
                Logger.Warn(LogMessage.Create(DecodeText("EU\\ZN\u0003qyWK5=;/\u0016\u000C\u0002*D¥âüºÊÍÖ\u0096Û«¹òº\u0081\u0093\u008B\u0092\u0093vr(9\u0007\\\u001EH\u001B", "\u0094h6Ì"), new object[] { area }), 50);
                return;
            }

            //stop the timers
            _timers[area].Stop();
            _subTimers[subKey].Stop();
            _globalTimer.Stop();
        }

        /// <summary>
        /// Find and output the timer results to the log
        /// </summary>
        [Conditional("DEBUG")]
        public void OutputResults()
        {
            //use this to get a percentage of the overall time
            foreach (string area in _timers.Keys)
            {
                int percentage = (int)(100 * _timers[area].Elapsed.TotalSeconds / _globalTimer.Elapsed.TotalSeconds);
                Logger.Info(LogMessage.Create(DecodeText("", "\u009C*\u0090ú"), new object[] { area, percentage }), 61);

                foreach (string subKey in _subTimers.Keys)
                {
                    if (subKey.StartsWith(area))
                    {
                        int areaPercentage = (int)(100 * _subTimers[subKey].Elapsed.TotalSeconds / _timers[area].Elapsed.TotalSeconds);
                        int totalPercentage = (int)(100 * _subTimers[subKey].Elapsed.TotalSeconds / _globalTimer.Elapsed.TotalSeconds);
                        Logger.Info(LogMessage.Create(DecodeText("LSZú¸£»®\u0097Ö\u0092\u0083àçîõ§ÒÆÅ\u0085%'.5<\u0003\nJ\n\u0013r0q{\r\u000FP\u0003\u0011ñíÿ", ""), new object[] { subKey.Replace(area + DecodeText("\u0090", ":@WØ%\u0098%"), ""), areaPercentage, totalPercentage }), 67);
                    }
                }
            }
            return;
        }
    }
}
