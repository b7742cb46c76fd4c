/*
 * Times named sections and their subsections, and logs how the time was split among them. Each
 * instance keeps three kinds of Stopwatch: one per section, one per section-and-subsection pair,
 * and one total that all sections share. A start call and a stop call take the same section and
 * subsection names. The report method turns the elapsed times into whole-number percentages and
 * logs them. The reset method discards every timer, and the constructor calls it so the
 * dictionaries exist before any other call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using WelreLio.Sys.Logging;

namespace WelreLio._xxx_x_x_xxx_lorlerix__x_xx
{
    public class __xx_xx_xx__x____lorlerix
    {
        /// <summary>
        /// Static, so every instance writes through the same logger.
        /// </summary>
        static readonly ILogger _logger = LoggerFactory
            .GetLogger(Unscramble("", "\u0091\u001D¼õÚñ\u00AD"));

        /// <summary>
        /// Keyed by section name; an entry is added on the first start for that section and removed
        /// only when the reset method replaces the dictionary.
        /// </summary>
        private Dictionary<string, Stopwatch> 
            _sectionTimers;

        /// <summary>
        /// Keyed by the section name joined to the subsection name; the report method finds a
        /// section's entries by testing whether the key starts with the section name.
        /// </summary>
        private Dictionary<string, Stopwatch> 
            _subSectionTimers;

        /// <summary>
        /// Every start call starts this watch and every stop call stops it, whatever the section.
        /// </summary>
        private Stopwatch
            _totalTimer;

        public __xx_xx_xx__x____lorlerix()
        {
            _____x_x____xx_lorlerix___x();
        }

        /// <summary>
        /// Replaces both dictionaries and the total watch with new, empty ones, so all elapsed time
        /// gathered so far is dropped.
        /// </summary>
        public void _____x_x____xx_lorlerix___x()
        {
            _sectionTimers = 
                new Dictionary<string, Stopwatch>();

            _subSectionTimers = 
                new Dictionary<string, Stopwatch>();

            _totalTimer = 
                new Stopwatch();
        }

        /// <summary>
        /// Calls to this method and the other two marked methods are dropped unless the calling
        /// code is built with DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void __xx______xx_xxxxxx____x(
            string ___xx_x___x_xxxxxx____x, string ____xx_xxxxxxxx__x_x_)
        {
            // Existing timers are reused rather than replaced, and Stopwatch.Start resumes without
            // resetting, so time adds up over repeated start and stop pairs: two 30 ms runs give
            // 60 ms.
            if (_sectionTimers.ContainsKey(
                ___xx_x___x_xxxxxx____x) == false)
            {
                _sectionTimers[___xx_x___x_xxxxxx____x] =
                    new Stopwatch();
            }

            // The key is the section name, then the one character that Unscramble returns for a
            // one-character text, then the subsection name, so "Load" and "Parse" give "Load",
            // that character, then "Parse".
            string
                subKey = 
                    ___xx_x___x_xxxxxx____x + 
                    Unscramble(
                        "~", "÷è\u0088Úr9²\u0015") + 
                    ____xx_xxxxxxxx__x_x_;

            if (_subSectionTimers.ContainsKey(
                subKey) == false)
            {
                _subSectionTimers[
                    subKey] =
                        new Stopwatch();
            }

            // Calling Start on a watch that is already running has no effect, so starting an open
            // section again changes nothing.
            _sectionTimers[___xx_x___x_xxxxxx____x].Start();
            _subSectionTimers[subKey].Start();

            _totalTimer.Start();
        }

        /// <summary>
        /// The seed is the sum of the key's first four characters, cut to 16 bits by the cast, so a
        /// key shorter than four characters throws IndexOutOfRangeException. Because % binds
        /// tighter than ^, each character is XORed with (seed + index * 7) % 255. With seed 300 the
        /// masks are 45 at index 0 and 52 at index 1. The output is always as long as the text.
        /// </summary>
        static string Unscramble(string text, string key)
        {
            char
                seed = 
                    (char)(key[0] +
                    key[1] +
                    key[2] +
                    key[3]);

            char[] 
                characters = 
                    text.ToCharArray();

            for (int index = 0; 
                index < characters.Length; index++)
            {
                characters[index] = 
                    (char)(
                        characters[index] ^ 
                        (seed + 
                        index * 7) % 255);
            }

            return new string(characters);
        }

        [Conditional("DEBUG")]
        public void ___xx_xx__x__xx_x_x___xx(
            string __xx_x_xx__xxx_xxx__xxx_, string ____x_xxxxxxx____x_____)
        {
            // If the section was never started, the method warns and returns without stopping
            // anything, the total watch included.
            if (_sectionTimers.ContainsKey(
                __xx_x_xx__xxx_xxx__xxx_) == false)
            {
                _logger.
                    Warn(
                        LogMessage.Create(
                            Unscramble(
                                "\u0098¶¹½«!SGyiW[]M4\"<\u0008fC\u0004\u001EX\u0014ãô´ýÍÛ\u0090Ôß±©´µ\u0093\u0091ÕÖÚ~<n=",
                                "ñ,ßß\u001A;¹"),
                            new object[] { __xx_x_xx__xxx_xxx__xxx_ }),
                        45);
                return;
            }

            string
                subKey =
                    __xx_x_xx__xxx_xxx__xxx_ + 
                    Unscramble("p", "_Õ\u00ADg¤\u009B«²êÞä")+
                    ____x_xxxxxxx____x_____;

            // If the pair was never started, the method warns and returns, and the section and
            // total watches keep running.
            if (_subSectionTimers.ContainsKey(
                subKey) == false)
            {
                _logger.
                    Warn(
                        LogMessage.Create(
                            Unscramble(
                                "\u0081\u0099\u0080\u0096²Çµ½\u0093pxbvTSKGayj?7\u007F\r\u0008\r[äæâ·ýÄØÖÝ®º¶ìýÃ\u0090Â\u0084&",
                                "²\u0097><»"),
                            new object[] { __xx_x_xx__xxx_xxx__xxx_ }),
                        50);

                return;
            }

            _sectionTimers[
                __xx_x_xx__xxx_xxx__xxx_].Stop();

            _subSectionTimers[
                subKey].Stop();

            _totalTimer.Stop();
        }

        [Conditional("DEBUG")]
        public void ______x_xxx___xxxxxxx_xx()
        {
            // Each percentage is cut toward zero by the int cast: 0.37 s of a 1.5 s total gives
            // 24.66, which is logged as 24.
            foreach (string section in 
                _sectionTimers.Keys)
            {
                int
                    sectionPercent =
                        (int)(100 *
                            _sectionTimers[
                                section].Elapsed.TotalSeconds /
                            _totalTimer.Elapsed.TotalSeconds);

                _logger.
                    Info(
                        LogMessage.Create(
                            Unscramble(
                                "%51#x>.. )55xu{%<87$11|2*@i*5_\"o+5#p<312&&4>`srd\'tP\'u$%7.%}8," + 
                                "/{,=C[J5]DJV5.KC?)E4q?!D@7}'&(-01*0.~q63-3!%?rj<$/)vcl0%9~#|();(nh@.Yg/n" + 
                                "bib=/b#3<%@@8B7Rc6$.\"~b<WM<\'r('(*2;&.>*.`Oh;||0_\\z3?X .1<&/`k),\'- (0<)/ .~" + 
                                "- ) 5#& ,)5/'4'%=#.X_}*)76&;~*n|*`+Yw~}/269)2*.:S7X K 2% $$E`U 9/(]Oa8.x06= ?" + 
                                "{:j'^&1)tz:=sz3/+/{-*.0.:7o2(_Ok;9~!=:0y+-+5 `}d  pnQc01%#*?+,. /,.;vu2~%$}9){" + 
                                "V1~\'8||88|zv++%. ~l/_6&$0._z, 4##/VTN 4.*3+~-;8H u|90&O.$G-##k.?;~3<?q8/#cw,~" + 
                                "/          `r`_006&2%98\'e:5)`zl/4 '$8h$0  u: 9}!?. `z 9*>h$=7 9?)%-). 6>!'?quyxl?NM z " + 
                                " rsl2 }$=,#K;fin%|{e<9$l4#8\"e _ 5)%$z}q;s7y9}q~{q43b\">/ + '9 81l47$(}:' `: q" + 
                                "9&1*;8%2%~:  2~+*7_ mf  2#4`$'c&-`` $c l- %\'e)`Yca -2;*9%29~\"hm */1oz+_ :/=^:3`" + 
                                " #76> 6_}~<|- 0%28';>%}#*_6\"> 01,>m  /0 /}+$$<1 %+3 0 / b *; 2z| * /%7_ .- filenam",
                                "Ç¹Ð\u0095\u0014¢6ìþþðy\u009EJ"),
                            new object[] { section, sectionPercent }),
                        61);

                // Every subsection key is checked against each section, so the inner loop runs
                // once for each pair of section and key.
                foreach (string subKey in
                    _subSectionTimers.Keys)
                {
                    if (subKey.StartsWith(
                        section))
                    {
                        // A subsection with 0.2 s inside a 0.8 s section and a 1.6 s total is
                        // logged as 25 percent of its section and 12 percent of the total.
                        int
                            percentOfSection =
                                (int)(100 * _subSectionTimers[
                                    subKey].Elapsed.TotalSeconds /
                                    _sectionTimers[
                                        section].Elapsed.TotalSeconds);

                        int
                            percentOfTotal = 
                                (int)(100 * 
                                    _subSectionTimers[
                                        subKey].Elapsed.TotalSeconds /
                                    _totalTimer.Elapsed.TotalSeconds);

                        // The logged name is the key with every occurrence of the section name
                        // plus one Unscramble character removed by Replace.
                        _logger.
                            Info(
                                LogMessage.Create(
                                    Unscramble(
                                        "\u0090\u0097\u009E¾üÿ÷ÒÛ\u0092ÖÇ%,3:Z\u0019\u0003\u0002@akry@GN\u000EN¯¾ì½¿ÉË\u0094Ï\u00AD½±»",
                                        "ÉúìþÆ\u0097Ð"),
                                    new object[]
                                    {
                                        subKey.Replace(section + Unscramble("\u0090", "ExÊ\"{\u0099\u0082Â"), ""),
                                        percentOfSection,
                                        percentOfTotal
                                    }),
                                67);
                    }
                }
            }
        }
    }
}
