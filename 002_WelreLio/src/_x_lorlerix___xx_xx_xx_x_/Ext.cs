/*
 * Fetches web pages with HttpWebRequest and works out a display title or an identifier from a URL.
 * GetTitleAsync(string, int) tries four sources in order: a prefix shortcut, a fixed title for one
 * configured host, an HTML page fetched through GetResponseAsync and parsed by
 * GetTitleAsync(HttpWebResponse), and finally the last path segment of the URL. Request failures
 * come back as a logged null, and an unknown charset falls back to UTF-8. The string constants are
 * built at run time by Unscramble. The static fields Logger, SiteHost, KnownPages and
 * CharsetAliases are shared by all methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_
{
    public static class Ext
    {
        #region Public Methods
        /// <summary>
        /// Returns null, never throws, when the created request is not an HttpWebRequest or when
        /// anything in sending or receiving fails. Because GetResponse raises WebException for
        /// error status codes, callers see those as null too. Timeout is in milliseconds and is
        /// passed straight to HttpWebRequest.Timeout.
        /// </summary>
        public static async Task<HttpWebResponse> GetResponseAsync(string url,
            int timeout)
        {
            try
            {
                var request = (WebRequest.Create(url)) as HttpWebRequest;

                // WebRequest.Create can return a non-HTTP request type for other URI schemes, and
                // the "as" cast turns that into null here.
                if (request == null)
                {
                    Logger.___x_x_x___xx_x_xxx___x_(
                        _x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(
                            Unscramble("ÀºÊÏË½", "Æ\u00111â<\u0087"),
                                        new object[] { url }), 21);
                    return null;
                }

                request.MaximumAutomaticRedirections = 10;
                request.MaximumResponseHeadersLength = 4;
                request.Timeout = timeout;
                request.UserAgent =
                    Unscramble(
                        "¯\u0086\u008A\u009E\u0092jl;.\u000C\u0019\u0010\u001Fi,\"75\u0016\u001BO8)¤º¢·\u0090\u009C\u008EâÕ\u00ADüåãÿ\u009EÛÀÒ#KahsCzQY\t $xkV[]I·¨§ÝÕðæþ\u0095à«§¾¹Ã\u00AD\u0094\u009Bkh'5_KX^UZi|gbLY^GPµ¬ÀûÇÉÝß\u0092ñøå÷ÓÑ",
                        "\u0010à\u0092_");

                // With GZip decompression on, the stream from GetResponseStream is already
                // inflated for the readers in this class.
                request.AutomaticDecompression = DecompressionMethods.GZip;
                // HttpWebRequest measures this limit in kilobytes.
                request.MaximumResponseHeadersLength = 16;

                return (HttpWebResponse) await request.GetResponseAsync();
            }
            catch (Exception exception)
            {
                // The catch covers exceptions from Create and from the awaited GetResponseAsync,
                // so a malformed URL, a timeout and an HTTP error all end up logged here.
                Logger.___x_x_x___xx_x_xxx___x_(
                    _x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(
                        Unscramble("ÀºÊÏË½", ""),
                                    new object[] { url, exception.Message }), 37);
                return null;
            }
        }

        public static async Task<string>
            GetTitleAsync(string url, int timeout)
        {
            // A URL with this seven-character prefix is not fetched; the rest of the string after
            // the prefix is returned as the title.
            if (url.StartsWith(Unscramble("arsM\\@\u000C", "\u0015ÂKèû;ëG")))
            {
                return url.Substring(7);
            }

            // GetKnownSiteTitle runs twice on a match, once for the test and once for the value;
            // it has no side effects, so both calls give the same result.
            if (GetKnownSiteTitle(url) != null)
            {
                return GetKnownSiteTitle(url);
            }

            HttpWebResponse
                response = await GetResponseAsync(url, timeout);

            // Only responses whose ContentType starts with the expected prefix are parsed; that
            // overload closes the response itself. Any other response is closed here before the
            // URL-based fallback.
            if (response != null && response.ContentType.StartsWith(Unscramble("~t`k\tE@V.", "Ý5\u0080v\rÎ")))
            {
                return await GetTitleAsync(response);
            }
            response?.Close();

            int
                slashIndex = url.LastIndexOf('/');
            if (slashIndex == url.Length - 1)
            {
                url =
                    url.Substring(0, slashIndex);
                slashIndex = url.LastIndexOf('/');
            }

            if (slashIndex == -1)
            {
                return null;
            }

            string fileName = url.Substring(slashIndex + 1);
            int dotIndex = fileName.LastIndexOf('.');
            if (dotIndex == -1)
            {
                return fileName;
            }

            return fileName.Substring(0, dotIndex);
        }

        /// <summary>
        /// Reads the body 256 characters at a time until it finds a title, then drains and closes
        /// both the stream and the response. Returns null for a null response or a blank title.
        /// </summary>
        public static async Task<string> GetTitleAsync(HttpWebResponse response)
        {
            if (response != null)
            {
                //Get the stream associated with the response.
                var stream = response.GetResponseStream();
                string charset = response.CharacterSet;
                Encoding encoding;
                // The charset is normalised before lookup. One prefix maps to a fixed name;
                // otherwise CharsetAliases is scanned as pairs, with the alias at an even index
                // and its replacement at the next index.
                if (charset.StartsWith(Unscramble("p\u0013\u0008cmdVS\\", "ª\t7NþöD³"), StringComparison.OrdinalIgnoreCase))
                {
                    charset = Unscramble("ÍË\u00A0àì", "");
                }
                else
                {
                    for (int index = 0;
                         index < CharsetAliases.Length;
                         index += 2)
                    {
                        if (CharsetAliases[index].Equals(charset,
                                StringComparison.OrdinalIgnoreCase))
                        {
                            charset = CharsetAliases[index + 1];
                            break;
                        }
                    }
                }

                // Encoding.GetEncoding throws for unknown names, so the failure is logged as an
                // error and decoding continues as UTF-8.
                try
                {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch
                {
                    Logger._xx_x_xx____xxxxxx_x_xx_(
                        _x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(
                            Unscramble("\u0003-:6\u0004\u000CO\u0002\u0012¤ì÷í\u0080ÂÀÖÓ§£¿¿ÿ",
                                "#{ûªLÓ\u009E_'\u001Bò\u000F") + charset +
                            Unscramble("Ô¼¡°ÍÄ¦¹¼ªýÞ­À­»©؁®ã€©øç°\u009D/émix·ÊÁ",
                                "ü-Ù_«\u009B"), Array.Empty<object>()), 142);

                    encoding = Encoding.UTF8;
                }

                StreamReader
                    reader = new StreamReader(stream, encoding);

                char[] buffer = new char[256];

                // The window keeps the last three chunks (up to 768 characters). A marker or tag
                // split across two reads still shows up whole in the joined string ht.
                var chunks = new[]
                    { "", "", "" };
                string patternTitle = "";
                string metaTitle = "";

                bool metaFound = false;

                int per = await reader.ReadAsync(
                    buffer, 0, 256);

                while (per > 0)
                {
                    string ch = new string(buffer, 0, per);
                    chunks[0] = chunks[1];
                    chunks[1] = chunks[2];
                    chunks[2] = ch;
                    string ht = chunks[0] + chunks[1] + chunks[2];
                    string marker = Unscramble("v<=+\u0007M\u0004\tíùõåêÜ\u0091\u0091Õ¦ò»¿©\u0088\u008EÐÙbgabxJ_\u000F\u001B", "»Õo·ØÞ×À]ÑùõÕ");

                    // The meta marker takes priority over the regex title. Once the marker is in
                    // the window, the regex branch is not tried for that chunk.
                    if (ht.ToLower().Contains(marker))
                    {
                        int railway = ht.IndexOf(marker, StringComparison.OrdinalIgnoreCase) +
                                      marker.Length;
                        // The search looks for a closing quote followed by '>' after the marker.
                        // If none is in the window yet, the next chunk is read and the search
                        // repeats on the extended window.
                        for (int train = railway; train < ht.Length - 1; train++)
                        {
                            if (ht[train] == '"' && ht[train + 1] == '>')
                            {
                                metaFound = true;
                                break;
                            }
                        }

                        if (metaFound)
                        {
                            string bus = "";
                            // This loop always ends inside ht, because the check above found a '"'
                            // at or after railway. Characters are copied up to the first quote.
                            for (; ht[railway] != '"'; railway++)
                            {
                                bus += ht[railway];
                            }

                            metaTitle = WebUtility.HtmlDecode(bus);

                            Logger.___x_x_x___xx_x_xxx___x_
                                (_x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(
                                    Unscramble("¯\u0082\u009Bawkq<WCETZfwt R\u0014", "\u00AD$.ê\u0098øJ"),
                                    new object[] { metaTitle }), 177);
                            break;
                        }
                        // The marker was present but incomplete, so more input is needed before
                        // deciding.
                        per = await reader.ReadAsync(buffer,
                            0, 256);
                    }
                    else
                    {
                        if (ht.ToLower().Contains(Unscramble("", "")))
                        {
                            // Group 1 of the pattern holds the title text, which is HTML-decoded
                            // before use. The first successful match ends reading.
                            Match mm = Regex.Match(ht, Unscramble("Còäà÷Ç\u0097\u0098ìàù\u0091øó", "zÕ#\u000C\u0016ÒÏ"),
                                RegexOptions.IgnoreCase);
                            if (mm.Success)
                            {
                                patternTitle = WebUtility.HtmlDecode(mm.Groups[1].Value);

                                Logger.___x_x_x___xx_x_xxx___x_(
                                    _x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(
                                        Unscramble(";öïòêÄÌ\u008FÂÔ°§·ùÚÇ\u0095Å\u0081",
                                            "Ì#ú\u0093ÌÕ\u008E\u001FÆ1ñã¼²"),
                                        new object[]
                                        {
                                            patternTitle
                                        }), 189);
                                break;
                            }
                        }

                        per = await reader.ReadAsync(buffer,
                            0, 256);
                    }
                }

                // When neither source matched before the end of the stream, patternTitle is still
                // "" and the blank check below returns null.
                string title = metaFound
                    ? metaTitle
                    : patternTitle;

                // The remaining body is read and discarded before closing, so the whole response
                // is consumed.
                await reader.ReadToEndAsync();

                //Response object
                response.Close();
                //Stream close
                reader.Close();

                if (title == null || title.Trim().Length == 0)
                {
                    return null;
                }

                // Cleanup removes two strings, then trims, then repeats a replacement for as long
                // as the Contains test succeeds.
                title = title.Replace(Unscramble("1","ê¿"), "");

                title = title.Replace(
                    Unscramble("Õ", "gØÉÕ÷°h"), "");

                title = title.Trim();

                while (title.Contains(Unscramble("äë", "}pµ!\u0015h\t"),
                           StringComparison.Ordinal))
                {
                    title = title.Replace(Unscramble("7>", "7Hä²'("),
                        Unscramble("õ", "x\u007F+²uP°\u0094"));
                }

                return title;
            }

            return null;
        }

        /// <summary>
        /// Reads the whole body into one string with the same charset normalisation and UTF-8
        /// fallback as GetTitleAsync. It reads synchronously in 4096-character blocks until Read
        /// returns 0, then closes the response and the reader. A null response gives null.
        /// </summary>
        public static string ReadContent(HttpWebResponse response)
        {
            if (response != null)
            {
                var stream = response.GetResponseStream();
                string charset = response.CharacterSet;
                Encoding encoding;
                if (charset.StartsWith(Unscramble("", "cÏþG["), StringComparison.OrdinalIgnoreCase))
                {
                    charset = Unscramble("ìÔÁ\u0083\u008D", "");
                }
                else
                {
                    for (int index = 0; index < CharsetAliases.Length; index += 2)
                    {
                        if (CharsetAliases[index].Equals(charset, StringComparison.OrdinalIgnoreCase))
                        {
                            charset = CharsetAliases[index + 1];
                            break;
                        }
                    }
                }

                try
                {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch
                {
                    Logger._xx_x_xx____xxxxxx_x_xx_(
                        _x__x_lorlerix__xx_x__x_xx_.________x___xx_____x_x_(
                            Unscramble("u[($*2}\u0010\u0004R\u001Eåó®ðòÀÅÕÑÑ¡í", "¾WMÏ\u009A\u000BÊ") + charset +
                            Unscramble("BU\u0018æìðíóÒÄÚÜâ½¿÷\u008B±ªË", "\u0093ð4µlOò¥\u0081ç±Q>"),
                            Array.Empty<object>()), 240);

                    encoding = Encoding.UTF8;
                }

                StreamReader reader = new StreamReader(stream, encoding);
                int bufferSize = 4096;
                StringBuilder content = new StringBuilder();
                char[] buffer = new char[bufferSize];

                int count = reader.Read(buffer, 0, bufferSize);
                while (count > 0)
                {
                    content.Append(buffer, 0, count);
                    count = reader.Read(buffer, 0, bufferSize);
                }

                // After the loop Read has already returned 0, so ReadToEnd only confirms the
                // reader is at the end before closing.
                reader.ReadToEnd();

                response.Close();
                reader.Close();

                return content.ToString();
            }

            return null;
        }

        /// <summary>
        /// The out provider is always set to the URL's host, even when no identifier is found. Each
        /// of four host values picks an extractor, two of them share ExtractParameter, and any
        /// other host returns null.
        /// </summary>
        public static string ExtractId(string url, out string provider)
        {
            provider = WelreLio.Sys.StringUtils.GetHost(url);

            string id = null;

            if (provider == Unscramble("ÖÙÈ°¾ü»\u0085",
                    "\u000Bh\u007F¼v\u009D¿"))
            {
                id = ExtractAfterProvider(url);
            }
            else if (provider == Unscramble("\u0012\u001D\u000Côòìð²ÀÅÜ", "\u000Bc\u0098dÜÂýr#g\u009CÚ"))
            {
                id = ExtractParameter(url);
            }
            else if (provider == Unscramble("\u0018\u0001\nªòýìÔÒÌÐ\u0092\u00A0¥¼", "yÐßäúñä"))
            {
                id = ExtractParameter(url);
            }
            else if (provider == Unscramble("˜¿", "kj$÷$©´®"))
            {
                id = ExtractCheckedId(url);
            }

            return id;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a fixed title for URLs on SiteHost from the path segments after the host, with
        /// empty segments dropped. One segment listed in KnownPages is capitalised, so "about"
        /// becomes prefix + "About". An unlisted single segment is appended as is. Two or more
        /// segments use the first one between a prefix and a suffix. Other hosts give null.
        /// </summary>
        private static string GetKnownSiteTitle(string url)
        {
            string title = null;
            if (WelreLio.Sys.StringUtils.GetHost(url)
                .Equals(SiteHost, StringComparison.InvariantCultureIgnoreCase))
            {
                // Any exception leaves title null. For example, a URL that ends right at the host
                // gives zero parts, so parts[0] throws and is swallowed.
                try
                {
                    string[] parts = url.Substring(url.ToLowerInvariant().IndexOf(SiteHost) + SiteHost.Length + 1)
                        .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 1)
                    {
                        if (KnownPages.Contains(parts[0]))
                        {
                            title = Unscramble("w]XLK#?t", "`<ÃÂ¦vÅ$ù") + parts[0][0].ToString().ToUpperInvariant() +
                                    parts[0].Substring(1);
                        }
                        else
                        {
                            title = Unscramble("Ê", "\u001CÂl?3Áu\u008B") + parts[0];
                        }
                    }
                    else
                    {
                        title = Unscramble("G", "") + parts[0] + Unscramble("", "k¯~P\u008E§");
                    }
                }
                catch
                {
                }
            }

            return title;
        }

        /// <summary>
        /// XORs each character with (seed + index * 7) % 255, where seed is the sum of the first
        /// four key characters; % binds tighter than ^. For key codes 1, 2, 3 and 4 the seed is 10,
        /// so characters 0, 1 and 2 are XORed with 10, 17 and 24. The key must have at least four
        /// characters, or the indexing throws.
        /// </summary>
        private static string Unscramble(string text, string key)
        {
            char seed = (char) (key[0] + key[1] + key[2] + key[3]);
            char[] result = text.ToCharArray();
            for (int index = 0; index < result.Length; index++)
            {
                result[index] = (char) (result[index] ^ (seed + index * 7) % 255);
            }

            return new string(result);
        }

        private static string ExtractAfterProvider(string url)
        {
            string provider = WelreLio.Sys.StringUtils.GetHost(url);

            string result = null;

            // The identifier is taken to start nine characters past where the host begins in the
            // URL. It ends at the first delimiter after that point, or at the end of the URL.
            int start = url.IndexOf(provider,
                          StringComparison.InvariantCultureIgnoreCase)
                      + 9;
            int end = url.IndexOf(Unscramble("»", ""),
                    start, System.StringComparison.InvariantCultureIgnoreCase);

            if (end != -1)
            {
                result = url.Substring(start, end - start);
            }
            else
            {
                result = url.Substring(start);
            }

            return result;
        }

        /// <summary>
        /// Finds a marker, skips its five characters, and ends the value at the first of two
        /// delimiters, tried in order, or at the end of the URL. The result is kept only if
        /// StringUtils.IsAllDigits accepts it, so "123" survives and "12a" becomes null. If the
        /// marker is absent, the result is null.
        /// </summary>
        private static string ExtractCheckedId(string url)
        {
            string result = null;
            int start = url.IndexOf(Unscramble("\u0089ÍÚÑì", "©\u0096È\u009E¤[¼"),
                System.StringComparison.InvariantCultureIgnoreCase);

            if (start != -1)
            {
                start += 5;
                int end = url.IndexOf(
                    Unscramble("\u000E", "æäÈ\u009Ckp"),
                        start, StringComparison.InvariantCultureIgnoreCase);

                if (end == -1)
                {
                    end = url.IndexOf(Unscramble("j",
                         "ª[IõrÌ"), start, System.StringComparison.InvariantCultureIgnoreCase);
                }

                if (end != -1)
                {
                    result = url.Substring(start, end - start);
                }
                else
                {
                    result = url.Substring(start);
                }

                if (!WelreLio.Sys.StringUtils.IsAllDigits(result))
                {
                    result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Tries three three-character markers in order and uses the first one found. The value
        /// runs from just after it to the next delimiter or to the end of the URL. The result is
        /// null when no marker occurs.
        /// </summary>
        private static string ExtractParameter(string url)
        {
            string result = null;
            int start = url.IndexOf(Unscramble("O\u0001C","D\u0095æ¯ñ&*\u0007_\u000C´\u008EB"),
                StringComparison.InvariantCultureIgnoreCase);
            if (start == -1)
            {
                start = url.IndexOf(Unscramble(";m\r",
                    "X\u0090Èb1"), StringComparison.InvariantCultureIgnoreCase);
            }

            if (start == -1)
            {
                start = url.IndexOf(Unscramble("\u009F¶ú",
                    "©"), StringComparison.InvariantCultureIgnoreCase);
            }

            if (start != -1)
            {
                start += 3;
                int end = url.IndexOf(Unscramble("$","Ò"), start,
                    StringComparison.InvariantCultureIgnoreCase);

                if (end != -1)
                {
                    result = url.Substring(start, end - start);
                }
                else
                {
                    result = url.Substring(start);
                }
            }

            return result;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// A single named logger is created once at type initialisation and shared by all methods.
        /// The numbers passed with each log call appear as the line field of the output.
        /// </summary>
        private static readonly ILogger Logger =
            ______xx_x__x__lorlerix_xxx._lorlerix_x_lorlerix_xx_x__xx(
                Unscramble("ÖáõÕìÄÅÝ\u0094\u0092±¼ø\u008A\u0081\u0089§\u008DhdfbtAX", ""));

        private static string SiteHost = Unscramble("", "W½Ùü\u0095Z»Û");

        /// <summary>
        /// GetKnownSiteTitle matches a single path segment against these four entries using
        /// case-sensitive array Contains.
        /// </summary>
        private static string[] KnownPages = new[]
        {
            Unscramble("ààûø", "ÐxÝaþ4üÌÜl¸"),
            Unscramble("\u0090\u0084tg}kE", "gÛkG1\u007F\u0093\u0005>ªb,å"),
            Unscramble("|vTNH\\_\">871\u0015", ""),
            Unscramble("aviRIHSN", "Þâ *´jc\u008AàÝ[\u0095Î")
        };

        /// <summary>
        /// Eighteen entries form nine pairs read two at a time: the even index is the charset name
        /// from the response and the odd index is the name handed to Encoding.GetEncoding.
        /// </summary>
        private static readonly string[] CharsetAliases = new[]
        {
            Unscramble("LF\u000Cv~b", "\u00A0¼C\u008E±\u0098ö\u0019ëuÙ®Æ"),
            Unscramble("Î©©ªº«\u0090ÇÀÊ57", ""),
            Unscramble("", ""),
            Unscramble("^YYZ*; wPZZG", "¾\u0090úÞÔÌ3\n\u0087V¶~$o"),
            Unscramble("ª\u00A0æìÐÞ", "*\u001DAA¶\u0087\u000C\u0093|È8³\u0096~ZÈ¯$"),
            Unscramble("ÛÚÔ¥§¸¥ðÕÙÇË", ""),
            Unscramble("ª\u00A0æìÐß", "Gh¿Z\u0004ÚU("),
            Unscramble("5 >31\u0012\u001F^K³½¼", ""),
            Unscramble("¶¬ÒØÄÌ", ""),
            Unscramble("jMEVV74cdnV^", "Ó¤s1XÈÙsn?"),
            Unscramble("", "w\u0014d!Ztæü\u0086Qàó"),
            Unscramble("", "NRM\u0003¼º\u001E_í"),
            Unscramble("\u0015\rµ¹§¯", ""),
            Unscramble("", ""),
            Unscramble("", "\n\u0005¡ê!"),
            Unscramble("ßÆØÙ«¼¡ôÑÕÛÂ", "\u000CÕF\u0080¸\u0086m"),
            Unscramble("", ""),
            Unscramble("", "")
        };

        #endregion
    }
}
