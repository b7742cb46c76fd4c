/*
 * Turns a URL into a short readable title, and pulls fixed-form values out of URLs. The title path
 * starts in the url overload of ___xxxxxxxx_xxxxxx__x__. It first tries a prefix shortcut, then
 * GetKnownSiteTitle, then downloads with _xx___xxx__x____xx_xx___ and scans the body with the
 * response overload, and finally falls back to the last path segment. Both response readers map
 * the reported charset through the CharsetAliases pairs and use UTF-8 when Encoding.GetEncoding
 * throws. _xxxxx___xx___x__x_lorlerix picks one of three URL parsers by exact host match.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___;
using System.Text.RegularExpressions;
using ILogger = WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.ILogger;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace WelreLio._xx_x__x__x_x__x_x_xx
{
    public static class ___x_x__x_x_x__________
    {
        /// <summary>
        /// Shared logger for every method here, created once when the type is initialized.
        /// </summary>
        static readonly ILogger Log = WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___.__x__x__x_xxx_lorlerix_x_x__.__x_x__xxx___x_xx_xx_xx(Unscramble("`S'\u000B\"67\u000BB \u0003ò¦ØóÿñßÛÕ©³§°¯",
            "\u0092\u0088°h¶NÏÛ8"));

        /// <summary>
        /// Host compared case-insensitively in GetKnownSiteTitle; its length also marks where the
        /// path begins in the url.
        /// </summary>
        private static string KnownSiteHost = Unscramble("", "îÃ9À\u0015\u007F¤iUè");

        /// <summary>
        /// Single path segments that GetKnownSiteTitle turns into a title with the first letter
        /// upper-cased; Contains compares them case-sensitively.
        /// </summary>
        private static string[] KnownSitePages = new string[]
        {
            Unscramble("ÚÖ\u00AD¢", ""),
            Unscramble("äðÿúòÖÎ", "\u0083oØµ\u0084nx"),
            Unscramble("ÿ÷ëÏËÝØ£½¹¸°\u0096", ""),
            Unscramble("DUDM$+6)", "\u008D$2E"),
        };

        /// <summary>
        /// Download HTTP.
        /// </summary>
        /// <returns>The download http.</returns>
        /// <param name="url">The URL.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        public static async Task<HttpWebResponse> _xx___xxx__x____xx_xx___(string url, int timeout)
        {
            // Any exception from creating the request or getting the response is logged with the
            // url and its message and becomes a null result. That includes the WebException
            // GetResponseAsync throws for error status codes.
            try
            {
                WebRequest request = WebRequest.Create(url);
                // WebRequest.Create returns other request types for non-HTTP schemes; those are
                // logged and rejected with null instead of throwing.
                HttpWebRequest httpRequest = request as HttpWebRequest;
                if (httpRequest == null)
                {
                    Log._x_x__xxxxx_xxxxxxx(__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(Unscramble("«\u0099\u008Ak`|{E}]Zo!8\"6\u000E\u0014\u000BO\\óøþúóÃÀ\u0094ß\u00AD¾¾»±\u0084\u0088\u009A\u0094e)eer/\u000C\u0013Aq5",
                            "o\u0001§×-\u0010¯z¨Õºõþ¨\u0083"), url));
                    return null;
                }

                httpRequest.MaximumAutomaticRedirections = 10;
                // This limit is measured in kilobytes, so response headers may total at most 4 KB;
                // Timeout is in milliseconds.
                httpRequest.MaximumResponseHeadersLength = 4;
                httpRequest.Timeout = timeout;

                // Only hosts containing a certain substring get the browser-style user agent and
                // gzip decompression.
                if (request.RequestUri.Host.IndexOf(Unscramble("\u0097jdz}{OC\u001AX-$", "À\u000F\t#·V")) != -1)
                {
                    httpRequest.UserAgent = Unscramble("d_MW) 2uTF_VUÜº£¢\u0080ëÇÛÉ»ê©àé¹ÛÀÒ#KahsCzQY\t $xkV[]I·¨§ÝÕðæþ\u0095à«§¾¹Ã\u00AD\u0094\u009Bkh'5_KX^UZixduRGBAH´¢ª®\u0081ûÎÐÜ¶¢ýìÓÐÀÆÊ", "");
                    httpRequest.AutomaticDecompression = DecompressionMethods.GZip;
                }

                // The caller owns the returned response and must close it; both readers below
                // close it when done.
                return (HttpWebResponse)(await httpRequest.GetResponseAsync());
            }
            catch (Exception ex)
            {
                Log._x_x__xxxxx_xxxxxxx(__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(Unscramble("gQSRN1%<4A\u001A\u000E\u001F\u000Eáï²îÈÂÀ\u0095È±³¸¶¸Æ\u0099\u009BÛgefvsILP\u001B7;<]~E\u0017C\u0007\u008B¨¯í¬Ù",
                        "²3¦\u0095P"), url, ex.Message));
                return null;
            }
        }

        public static async Task<string> ___xxxxxxxx_xxxxxx__x__(string url, int timeout)
        {
            if (url.StartsWith(Unscramble("", "=\u0089¡\u008DnY")))
                return url.Substring(7);
            // Non-null only when the url's host is KnownSiteHost.
            if (GetKnownSiteTitle(url) != null)
                return GetKnownSiteTitle(url);

            HttpWebResponse response = await _xx___xxx__x____xx_xx___(url, timeout);
            // Only responses whose content type starts with a fixed prefix are scanned; that call
            // goes to the response overload, which also closes the response.
            if (response != null && response.ContentType.StartsWith(Unscramble("\u0085\u009Dxs!}hNF", "")))
                return await ___xxxxxxxx_xxxxxx__x__(response);
            // Any other response is closed here before the name-based fallback.
            response?.Close();

            int slash = url.LastIndexOf('/');
            // A trailing slash is removed first, so the segment before it is used instead of an
            // empty string.
            if (slash == url.Length - 1)
            {
                url = url.Substring(0, slash);
                slash = url.LastIndexOf('/');
            }

            // With no slash at all there is no segment to use, so the result is null.
            if (slash == -1)
                return null;
            string fileName = url.Substring(slash + 1);
            int dot = fileName.LastIndexOf('.');
            if (dot == -1)
                return fileName;
            return fileName.Substring(0, dot);
        }

        /// <summary>
        /// Each character is XORed with (seed + 7*i) % 255, where seed is the sum of the first four
        /// key characters truncated to 16 bits by the char cast. With seed 300, character 0 is
        /// XORed with 45 and character 1 with 52. Applying it twice with the same key gives back
        /// the input, and the output length always equals the input length.
        /// </summary>
        private static string Unscramble(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }

        /// <summary>
        /// For the known host, the path is split into non-empty segments. A single segment listed
        /// in KnownSitePages gets a fixed prefix plus the capitalized segment, any other single
        /// segment gets a different prefix plus the segment, and more segments put the first one
        /// between two fixed strings. A bare host yields zero segments, so parts[0] throws and the
        /// empty catch leaves null.
        /// </summary>
        private static string GetKnownSiteTitle(string url)
        {
            string title = null;
            if (Sys.StringUtils.GetHost(url).Equals(KnownSiteHost, StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // The +1 skips the one character right after the host, normally the slash that
                    // starts the path.
                    string[] parts = url.Substring(url.ToLowerInvariant().IndexOf(KnownSiteHost) + KnownSiteHost.Length + 1).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 1)
                    {
                        if (KnownSitePages.Contains(parts[0]))
                        {
                            title = Unscramble("lH/9 >\u0010I", "Bó$Ý\\øÞ\u0013\u008E") + parts[0][0].ToString().ToUpperInvariant() + parts[0].Substring(1);
                        }
                        else
                        {
                            title = Unscramble("\u009A", "¦ëiÞxº¡\u0012þÞ;") + parts[0];
                        }
                    }
                    else
                    {
                        title = Unscramble("5", "\t\u008Bâý\u009Aý@õM»UÄ\u00AD") + parts[0] + Unscramble("-@lGLDRZkb}", "kT\u008E¾½");
                    }
                }
                catch
                {
                }
            }

            return title;
        }

        /// <summary>
        /// Reads the body 256 characters at a time and keeps the last three chunks, so a marker
        /// split across reads is still seen in the joined window of up to 768 characters. A meta
        /// value, once complete, wins over a page title matched by the regex. The rest of the body
        /// is then drained, the response and reader are closed, a blank result becomes null, and
        /// the title is cleaned up. A null response gives null.
        /// </summary>
        public static async Task<string> ___xxxxxxxx_xxxxxx__x__(HttpWebResponse response)
        {
            if (response != null)
            {
                var stream = response.GetResponseStream();
                var charset = response.CharacterSet;
                // Charsets with a certain prefix are mapped straight to one fixed name; all others
                // go through the CharsetAliases lookup.
                if (charset.StartsWith(Unscramble("ëúÿ\u009A\u0086ýùê÷", "\r\u0097¡\\åWM"), StringComparison.OrdinalIgnoreCase))
                {
                    charset = Unscramble("êÒË\u0099\u0083", "ANFÉ\n");
                }
                else
                {
                    // The table holds pairs: the even index is the name as reported and the next
                    // index is its replacement, and the first case-insensitive match wins.
                    for (var i = 0; i < CharsetAliases.Length; i += 2)
                        if (CharsetAliases[i].Equals(charset, StringComparison.OrdinalIgnoreCase))
                        {
                            charset = CharsetAliases[i + 1];
                            break;
                        }
                }

                Encoding encoding = null;
                // An unknown or unsupported charset name makes GetEncoding throw; a warning is
                // logged and UTF-8 is used instead.
                try
                {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch
                {
                    Log.____xxxxx___xx__xx_x__x_(__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(Unscramble("ïÑÞÒ\u00A0¨ó®\u008EÈ\u0088\u0093\u0089%i}yNLFXZd", "") + charset + Unscramble("", "")));
                    encoding = System.Text.Encoding.UTF8;
                }

                StreamReader reader = new StreamReader((Stream)stream, encoding);
                System.Char[] buffer = new System.Char[256];
                // Starting with empty strings lets the window be joined before three real chunks
                // have been read.
                string[] chunks = new string[] { "", "", "" };
                string pageTitle = "";
                string metaTitle = "";
                bool metaFound = false;
                int read = await reader.ReadAsync(buffer, 0, 256);
                while (read > 0)
                {
                    string chunk = new string(buffer, 0, read);
                    chunks[0] = chunks[1];
                    chunks[1] = chunks[2];
                    chunks[2] = chunk;
                    string window = chunks[0] + chunks[1] + chunks[2];
                    string marker = Unscramble("Ú\u0080\u0091\u008Fb*ajpVHFO;tr89_\u0018\u001A\u000Eíí\u00AD¶þËÅÆÜ®³ó÷", "");
                    // The marker is detected on the lower-cased window, then located with
                    // OrdinalIgnoreCase to get the index just past it.
                    if (window.ToLower().Contains(marker))
                    {
                        int start = window.IndexOf(marker, StringComparison.OrdinalIgnoreCase) + marker.Length;
                        // The value counts only if a quote followed by > appears later in the
                        // window; otherwise the next chunk is read and the search repeats on the
                        // shifted window.
                        for (int i = start; i < window.Length - 1; i++)
                        {
                            if (window[i] == '"' && window[i + 1] == '>')
                            {
                                metaFound = true;
                                break;
                            }
                        }
                        if (metaFound)
                        {
                            string value = "";
                            // The quote-and-> check above guarantees that a quote exists at or
                            // after start, so this copy stops inside the window.
                            while (window[start] != '"')
                            {
                                value += window[start];
                                start++;
                            }
                            metaTitle = WebUtility.HtmlDecode(value);
                            Log._x_x__xxxxx_xxxxxxx(__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(Unscramble("", ""), metaTitle));
                            break;
                        }
                        read = await reader.ReadAsync(buffer, 0, 256);
                    }
                    else if (window.ToLower().Contains(Unscramble("", "")))
                    {
                        Match match = Regex.Match(window, Unscramble("", "Ó´Ý{ "), RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            pageTitle = WebUtility.HtmlDecode(match.Groups[1].Value);
                            Log._x_x__xxxxx_xxxxxxx(__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(Unscramble("Tk|G]Q_b=9#2\0LIZú¸ò", "æØ\u009A¶ê\u0013\u00A06W\u009DIO¼"), pageTitle));
                            break;
                        }
                        read = await reader.ReadAsync(buffer, 0, 256);
                    }
                    else
                    {
                        read = await reader.ReadAsync(buffer, 0, 256);
                    }
                }

                // metaFound is set only on the path that also filled metaTitle, so a meta value
                // takes priority over the page title.
                string title = metaFound ? metaTitle : pageTitle;
                // The remainder of the body is read and discarded so the stream is consumed to its
                // end before closing.
                await reader.ReadToEndAsync();
                response.Close();
                reader.Close();

                // A whitespace-only title, or no title found at all, gives null rather than an
                // empty string.
                if (title == null || title.Trim().Length == 0)
                    return null;
                // Two fixed strings are removed and the result is trimmed before the repeated
                // replacement below.
                title = title.Replace(Unscramble("3", "Iq¤Þk\u000CÃ\u00ADh"), "");
                title = title.Replace(Unscramble("\u001A", "C®LÑÑÀG\u0002Ô\u0081_"), "");
                title = title.Trim();
                while (title.Contains(Unscramble("ûÂ", "ðâä#\u008D\u008C")))
                    title = title.Replace(Unscramble("y@", ""), Unscramble("Ú", "\\ºiz¥bm"));
                return title;
            }

            return null;
        }


        /// <summary>
        /// Synchronous counterpart that decodes the whole body, using the same charset mapping and
        /// UTF-8 fallback. It appends 4096-character reads to a StringBuilder, then closes the
        /// response and reader; a null response gives null.
        /// </summary>
        public static string _xxxxx_x__xxx______xx(HttpWebResponse response)
        {
            if (response != null)
            {
                Stream stream = response.GetResponseStream();
                string charset = response.CharacterSet;
                if (charset.StartsWith(Unscramble("×öã\u009E\u0082ùýöû", "G\u000CÍ}R_+\u0012GÂ¹"), StringComparison.OrdinalIgnoreCase))
                {
                    charset = Unscramble("v~w5'", "{Ö\u0085+\t..K");
                }
                else
                {
                    for (int i = 0; i < CharsetAliases.Length; i += 2)
                        if (CharsetAliases[i].Equals(charset, StringComparison.OrdinalIgnoreCase))
                        {
                            charset = CharsetAliases[i + 1];
                            break;
                        }
                }

                Encoding encoding = null;
                try
                {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch
                {
                    Log.____xxxxx___xx__xx_x__x_(__xxxxxxxx_____x_x_x__xx.__xxxxxx_xx__x_xx_lorlerix_(Unscramble("ù§¤¸¾\u0086É\u0084\u0098Þah`;GGSXZ,\"4z", "") + charset + Unscramble("\u000F\nU]Y'88/\u000B\u0007\u0017W\nê¬ÆÎç\u0090", "")));
                    encoding = System.Text.Encoding.UTF8;
                }

                StreamReader reader = new StreamReader(stream, encoding);
                int bufferSize = 4096;
                StringBuilder text = new StringBuilder();
                char[] buffer = new char[bufferSize];
                int read = reader.Read(buffer, 0, bufferSize);
                while (read > 0)
                {
                    text.Append(buffer, 0, read);
                    read = reader.Read(buffer, 0, bufferSize);
                }

                reader.ReadToEnd();
                response.Close();

                reader.Close();
                return text.ToString();
            }

            return null;
        }


        /// <summary>
        /// host is set from the url in every case. The parser is then chosen by exact,
        /// case-sensitive host comparison; two hosts share ParseMarkedValue, and a host matching
        /// none gives null.
        /// </summary>
        public static string _xxxxx___xx___x__x_lorlerix(string url, out string host)
        {
            host = Sys.StringUtils.GetHost(url);

            string result = null;
            if (host == Unscramble("úåäìê\u0088ÏÑ", ""))
            {
                result = ParseAfterHost(url);
            }
            else if (host == Unscramble("\u0014\u001B\u000Eöüòò°ÆÃÞ", "«xRöO"))
            {

                result = ParseMarkedValue(url);
            }
            else if (host == Unscramble("", ">eÞm°\u00A0yÏC\u00ADAÒ"))
            {
                result = ParseMarkedValue(url);
            }
            else if (host == Unscramble("", "âtÂP\u0085ÙK"))
            {
                result = ParseCheckedValue(url);
            }

            return result;
        }


        /// <summary>
        /// Nine name/replacement pairs read two at a time by both response readers; the odd-indexed
        /// entry replaces the even-indexed one before it.
        /// </summary>
        static readonly string[] CharsetAliases = new string[] { Unscramble("nd*\u0010\u001C\0", ""), Unscramble("TC_\\P1>yjP\\@", ""), Unscramble("\u0001\u0019AEK´", "\u0011§^K4!·¹ì\u0008ö"), Unscramble("Ì«§´¸©\u0096ÁÂÈ78", "îk²®iÉË0\u009F&s°"),
            Unscramble("ÌÆ\u008Cöþà", "\u001Dãù´Ý!\u0008Þîc\t8Q"), Unscramble("", "y2´ë\u0011x"), Unscramble("", "Â\u008E\u0091%õóVk"), Unscramble("dsOL@ANiz`lS", "\tt\u0014\u0081Uó>"), Unscramble("5-UYGM", "Üc\u0018ý¿¸Q\u001CÌà"), Unscramble("6!!22\u0013\u0018_H²²º", "ï\u0096û¾nz¦\u0003Û\u0018àýÀ"),
            Unscramble(" :`jjS", "vp\u008FÌ¸×ç\u0016ût?UoI¿"), Unscramble("", "y\u0011¸2]O\u008B×"), Unscramble("6,RXDN", "ø\u0090$§ÙHÞ\u0012°"), Unscramble("L+'48)\u0016ABH´¾", "  \u000FëÔ\u008DÁÙ"), Unscramble("\u0014\u000E´¾¦\u00AD", "\u0097]ö\u008BÖ¡"), Unscramble("øÿóÀÄÅÊíöüàë", "Ù6\u0086øk¾5c²\u001C%Ï\u000EÝ"), Unscramble("êà¦¬\u0090\u0094", "a\u009CÎ¼¶R\u0018¦"),
            Unscramble("¶¡¡²²\u0093\u0098ßÈ3=7", "èõJ\u0098<ß~\u0019LÒ¢") };

        /// <summary>
        /// Takes the text starting nine characters after the first case-insensitive occurrence of
        /// the host, up to a one-character terminator or the end of url. If the host is found at
        /// index 8, the value starts at index 17.
        /// </summary>
        private static string ParseAfterHost(string url)
        {
            string host = Sys.StringUtils.GetHost(url);
            string value = null;
            int start = url.IndexOf(host, StringComparison.InvariantCultureIgnoreCase) + 9;
            int end = url.IndexOf(Unscramble("\"", ""), start, StringComparison.InvariantCultureIgnoreCase);
            if (end != -1)
            {
                value = url.Substring(start, end - start);
            }
            else
            {
                value = url.Substring(start);
            }

            return value;
        }

        /// <summary>
        /// Finds a marker and starts five characters past where it is found. The value ends at one
        /// terminator, or, if that one is absent, at a second one, else at the end of url. It is
        /// kept only when Sys.StringUtils.IsAllDigits returns true, otherwise null.
        /// </summary>
        private static string ParseCheckedValue(string url)
        {
            string value = null;
            int start = url.IndexOf(Unscramble("", "?Y*¡\u009F \u0081\\¥\u0013ÒÉ¾£Û"), StringComparison.InvariantCultureIgnoreCase);
            if (start != -1)
            {
                start += 5;
                int end = url.IndexOf(Unscramble("6", "\u0013\"}V\u0019©"), start, StringComparison.InvariantCultureIgnoreCase);
                if (end == -1)
                {
                    end = url.IndexOf(Unscramble("E", "\"ºÇÅ"), start, StringComparison.InvariantCultureIgnoreCase);
                }

                if (end != -1)
                {

                    value = url.Substring(start, end - start);
                }
                else
                {

                    value = url.Substring(start);
                }

                if (!Sys.StringUtils.IsAllDigits(value))
                {
                    value = null;
                }
            }

            return value;
        }

        /// <summary>
        /// Tries three three-character markers in turn and takes the text after the first one
        /// found, up to a terminator or the end of url. No marker found gives null.
        /// </summary>
        private static string ParseMarkedValue(string url)
        {
            string value = null;
            int start = url.IndexOf(Unscramble("N\u000EB", ""), StringComparison.InvariantCultureIgnoreCase);
            if (start == -1)
            {
                start = url.IndexOf(Unscramble("n>`", "\u00148O¥ßÎ}\u009B\\;"), StringComparison.InvariantCultureIgnoreCase);
            }
            if (start == -1)
            {
                start = url.IndexOf(Unscramble("\u00ADä¤", ""), StringComparison.InvariantCultureIgnoreCase);
            }
            if (start != -1)
            {
                start += 3;
                int end = url.IndexOf(Unscramble("\u001B", "ÓÎ¯ê\u000Fm\u0081J"), start, StringComparison.InvariantCultureIgnoreCase);
                if (end != -1)
                {
                    value = url.Substring(start, end - start);
                }
                else
                {
                    value = url.Substring(start);
                }
            }

            return value;
        }

    }

}
