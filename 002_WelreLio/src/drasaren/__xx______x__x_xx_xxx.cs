/*
 * Times named sections inside named groups and logs what share of the measured time each one took.
 * Each group, each group-plus-section pair and one overall span keep their own stopwatch, stored
 * in two dictionaries and one field that the reset method recreates. A caller starts a group and
 * section together and later stops the same pair; the report method then logs each group's share
 * of the overall time and each section's share of its group and of the overall time. All three
 * timing methods are marked Conditional("DEBUG"), so calls to them are dropped from callers
 * compiled without DEBUG.
 */
#region

using System.Diagnostics;

#endregion

namespace WelreLio.drasaren;

public class __xx______x__x_xx_xxx
{
    /// <summary>
    /// The logger name is decoded once, when the type is first initialized.
    /// </summary>
    private static readonly WelreLio.Sys.Logging.ILogger Logger =
        WelreLio.Sys.Logging.LoggerFactory.GetLogger(DecryptString(
            @"™ƒ†­ÉÓÆ‚qŠpmvS]TO_|ºÈ²À†²ÀÁ±©²ÉÃ¸ñûïêóíï¶ì§Ôüöôô»", "]bf)È"));

    /// <summary>
    /// Keyed by group name; a group's stopwatch keeps adding time over every start and stop of any
    /// of its sections.
    /// </summary>
    private Dictionary<string, Stopwatch>
        _groupTimers;

    /// <summary>
    /// Keyed by the group name, a decoded separator and the section name joined into one string.
    /// </summary>
    private Dictionary<string, Stopwatch>
        _sectionTimers;

    private Stopwatch
        _totalTimer;

    public __xx______x__x_xx_xxx()
    {
        _xx_x_xxx_xx_______xx___();
    }

    /// <summary>
    /// Replaces both dictionaries and the overall stopwatch, so all time measured so far is
    /// dropped; the constructor calls it so the fields are never null.
    /// </summary>
    public void _xx_x_xxx_xx_______xx___()
    {
        _groupTimers = new Dictionary<string, Stopwatch>();
        _sectionTimers = new Dictionary<string, Stopwatch>();
        _totalTimer = new Stopwatch();
    }

    [Conditional("DEBUG")]
    public void __x_x_xxx_xx_x_______xx_(string _x_lorlerix_x__x_xx__xx_xx,
                                         string lorlerix_xx_xxx_xx_x_lorlerix)
    {
        // Missing stopwatches are created on first use, so starting an unknown group or section
        // never fails.
        if (!_groupTimers.ContainsKey(_x_lorlerix_x__x_xx__xx_xx))
            _groupTimers[_x_lorlerix_x__x_xx__xx_xx] = new Stopwatch();
        var section = _x_lorlerix_x__x_xx__xx_xx + DecryptString("R", "|¦\u000F6ÜS") +
                      lorlerix_xx_xxx_xx_x_lorlerix;
        if (!_sectionTimers.ContainsKey(section))
            _sectionTimers[section] = new Stopwatch();
        // Stopwatch.Start does nothing on a stopwatch that is already running, so overlapping
        // starts do not count time twice.
        _groupTimers[_x_lorlerix_x__x_xx__xx_xx].Start();
        _sectionTimers[section].Start();
        _totalTimer.Start();
    }

    [Conditional("DEBUG")]
    public void _xx_x__x____x__xx__x_x(string ____x__x___xx___xxxxx_x_,
                                       string ___x__xxxxx_xxx___xxx__x)
    {
        // Stopping a pair that was never started logs a warning and returns without touching any
        // stopwatch.
        if (!_groupTimers.ContainsKey(____x__x___xx___xxxxx_x_))
        {
            Logger.Warn(
                WelreLio.Sys.Logging.LogMessage.Create(
                    DecryptString(
                        "\u008C\u0082\u0085\u0091·Ì¨²m}cgqQXVH\u001Cro82D\0\u0017\0\u00A0ááç¼ÀËÅÝØ©¿\u00ADáÂÎ\u008BÇ\u0083!",
                        @"NicEf≠ú"), new object[] { ____x__x___xx___xxxxx_x_ }), 44);
            return;
        }

        var section = ____x__x___xx___xxxxx_x_ + DecryptString("&", "ó\n\u0085\u0098·0Í") + ___x__xxxxx_xxx___xxx__x;
        if (!_sectionTimers.ContainsKey(section))
        {
            Logger.Warn(
                WelreLio.Sys.Logging.LogMessage.Create(
                    DecryptString(@"""1BpkåÏÐ¼Î", @"äíúåçÖÈÁ¿Â"),
                    new object[] { ____x__x___xx___xxxxx_x_ }), 49);
            return;
        }

        _groupTimers[____x__x___xx___xxxxx_x_].Stop();
        _sectionTimers[section].Stop();
        // The overall stopwatch is shared by all groups, so the first stop after overlapping
        // starts halts it even while other sections are still running.
        _totalTimer.Stop();
    }

    [Conditional("DEBUG")]
    public void _xx_x_x__x_lorlerix__xx___()
    {
        foreach (var keyParent in _groupTimers.Keys)
        {
            // The division is done in double and truncated by the int cast; for example 1.5 s of
            // group time over 4 s overall gives 37.
            var percentage = (int)(100 * _groupTimers[keyParent].Elapsed.TotalSeconds /
                                   _totalTimer.Elapsed.TotalSeconds);
            Logger.Info(
                WelreLio.Sys.Logging.LogMessage.Create(
                    DecryptString(
                        "Bpkcfj\u001EJKX\u0004·¡\u00A0æ\u0087",
                        @"×w^CË*gÒe"),
                    new object[] { keyParent, percentage }), 60);

            // Picks every section key whose text begins with the group name.
            foreach (var key in
                     _sectionTimers.Keys.Where(sectionKey =>
                                                   sectionKey.StartsWith(keyParent)))
            {
                // The first figure is the section's share of its own group and the second is its
                // share of the overall time.
                var percentageSelf = (int)(100 * _sectionTimers[key].Elapsed.TotalSeconds /
                                           _groupTimers[keyParent].Elapsed.TotalSeconds);

                var percentageTotal = (int)(100 * _sectionTimers[key].Elapsed.TotalSeconds /
                                            _totalTimer.Elapsed.TotalSeconds);

                Logger.Info(
                    WelreLio.Sys.Logging.LogMessage.Create(
                        DecryptString(
                            "=\u0004\u000BI\tlj}f!CPQX_¦ö¥·\u0096Ô\u0095\u0097\u009Eåìóú\u009AÚÃÂ\u0080 ,||\u0001\\@B\\(",
                            @"ß§XéFúËOª£ìÝä»Õ"),
                        new object[]
                        {
                            key.Replace(keyParent + DecryptString("\u009E", "ýôÎâ³BÅ\u0097\u009FÒ"), ""), percentageSelf,
                            percentageTotal
                        }), 66);
            }
        }
    }

    /// <summary>
    /// Sums the first four characters of the key into one char, so the key needs at least four
    /// characters. Each character is then XORed with (sum + 7 × index) % 255; for a sum of 300 the
    /// masks are 45, 52, 59 and so on.
    /// </summary>
    private static string DecryptString(string cipherText,
                                        string key)
    {
        var keyChar = (char)(key[0] + key[1] + key[2] +
                             key[3]);
        var chars = cipherText.ToCharArray();
        for (var charIndex = 0; charIndex < chars.Length; charIndex++)
            chars[charIndex] = (char)(chars[charIndex] ^ ((keyChar + (charIndex * 7)) % 255));
        return new string(chars);
    }
}
