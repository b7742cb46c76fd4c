/*
 * Turns URLs and file paths into short display titles and reads HTTP response bodies. The async
 * title method first tries a prefix shortcut and a host-specific rule in GetSpecialTitle, then
 * fetches the page through the request method and scans matching responses for a meta value or a
 * title tag, else falls back to the last path segment. A second reader returns the whole body as
 * text, and the classification method picks a file, domain or folder name from the host that
 * StringUtils.GetHost reports. Most string constants, including the shared static fields, come
 * from the private Decode at runtime, and both response readers close the response they are given.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x;

namespace WelreLio.___x_xx_x___xx__x__x {
    /// <summary>
    /// This class provides methods for processing URLs, downloading HTML,
    /// and extracting a title from HTML.
    /// </summary>
    public static class _x_x__x__x__xxx_xx_x_x {
        /// <summary>
        /// Created once when the type initializes and shared by every method for warnings and
        /// diagnostics.
        /// </summary>
        private static readonly ILogger _logger = _x_lorlerix_xxxxxxxxx_x__x_x._x___xx__x___x_xx_xx__x(Decode("", "±6¯L\u000C-x£\u0097¨"));

        /// <summary>
        /// GetSpecialTitle compares this with the URL's host, ignoring case, and uses its length to
        /// find where the path begins.
        /// </summary>
        private static string _specialType = Decode("kQD@O';~41\u0008", "\u0016¾ñX\u0090ÈÓo");

        /// <summary>
        /// Only single-segment paths equal to one of these entries get the capitalized title;
        /// Contains compares with default, case-sensitive equality.
        /// </summary>
        private static string[] _knownPages = new[] {
            Decode("½³\u008E\u008F", "t\u0002[\u0004j]Äì"), Decode("", "I\u008Bã·'²/\u0004"),
            Decode("pJXZ\\(+.\"4\u000B\u0005\u0001", ""), Decode("\u0095et}t{FY", "¾\u000C'\u0007\u0084¢=")
        };

        /// <summary>
        /// Read as a flat list of pairs, 18 entries making 9 pairs: the even entry is a charset
        /// name as the server reports it and the next odd entry is the name passed to
        /// Encoding.GetEncoding; matching ignores case and the first hit wins.
        /// </summary>
        private static readonly string[] _charsetAliases = new[] {
            Decode("", ""), Decode("tc\u007F|pQ^\u0019\np|`", "p,B$Å"), Decode("µ\u00ADÕÙÇÈ", "D«»+^Qx\u0095»Øõ\r¼"), Decode("", "h°Ë\u0018t8/R\n"),
            Decode("\u0003\u0017_GI±", "ÌW\u007F¼9rA<"), Decode("", ""), Decode("Z0v|`o", ""),
            Decode("PG[X,=\"unTXG", ""), Decode("ÏÃ\u008Bóýû", "¬&ôäOÃ"), Decode("lKGTXI6abhT\\", ""),
            Decode("", "(Ë¨t¸"), Decode("ØßÓ\u00A0¤¥ªÍÖÜÀÉ", "%\u009D\u00A0L\nñ¨Í8V\u0011*¸K)"), Decode("9\u0011Y]CK", ""),
            Decode("íÈÆËÙÊ·æãëÕÑ", ""), Decode("\u0084\u009EÄÎ1<", "©ß?\u001Fi·\u0096"), Decode("õàþóñÒß\u009E\u008Bóýø", "ét9ê\u001Bì¤"),
            Decode("/#kS]W", "%\u008C\u001C~ë£®É"), Decode("hOCPT5:}flPT", "")
        };

        /// <summary>
        /// Takes a HTTP URL and attempts to connect to it.
        /// </summary>
        /// <returns>An instance of WebResponse.</returns>
        public static async Task<HttpWebResponse> __xx_x_x___xx_x__x_____x(string url, int timeout) {
            // Any exception from creating or sending the request, including the WebException that
            // GetResponseAsync throws for an error status, is logged and turned into a null
            // result; a non-null response must be closed by the caller.
            try {
                WebRequest webRequest = WebRequest.Create(url);
                // URLs whose scheme does not yield an HttpWebRequest are logged and rejected with
                // null.
                if (!(webRequest is HttpWebRequest httpRequest)) {
                    _logger._xx_x_lorlerix_xx___x____xx(
                        WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x._____xx__x___x_x__x_x._x___xx_x_x_x_xx__xxxxxx(
                            Decode("", "ºÀK\u009F"), url), 21);

                    return null;
                }
                // Redirects are capped at 10, and response headers are limited to 4 kilobytes,
                // since this property is measured in kilobytes.
                httpRequest.MaximumAutomaticRedirections = 10;
                httpRequest.MaximumResponseHeadersLength = 4;
                httpRequest.Timeout = timeout;
                // Only hosts containing the decoded substring get the custom user agent and gzip
                // decompression.
                if (webRequest.RequestUri.Host.IndexOf(Decode("îàþüûÁÅÝ\u0094¢§¢", "ü¹dg\u0019")) != -1) {
                    httpRequest.UserAgent = Decode("", "Äøm£\u0097à\u009E^");
                    httpRequest.AutomaticDecompression = DecompressionMethods.GZip;
                }
                return (HttpWebResponse)await httpRequest.GetResponseAsync();
            }
            catch (Exception ex) {
                _logger._xx_x_lorlerix_xx___x____xx(
                    WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x._____xx__x___x_x__x_x._x___xx_x_x_x_xx__xxxxxx(
                        Decode("bVVY3>871F\u001F\u0015\u0012ñìô·éÍÉÝ\u009Aµº¶¿³\u0083Ë\u0086\u0096!l`asHDS]`2<9VCJ\nH\u0002\u008C\u00AD´à\u0093Ô", "¼Úp\u001FýG§\u0098\n"), url, ex.Message), 40);

                return null;
            }
        }

        /// <summary>
        /// Attempts to get a title given a URL.
        /// </summary>
        /// <param name="url">The URL to fetch the title for.</param> 
        /// <param name="timeout">The time in milliseconds to wait before stopping the download.</param> 
        /// <returns>An instance of string.</returns> 
        public static async Task<string> _x____xxx_xx_lorlerix___x_x(string url, int timeout) {
            // URLs with the decoded prefix are answered by dropping their first seven characters,
            // with no network access.
            if (url.StartsWith(Decode("", "?\u0092Ö4ø3<t"))) {
                return url.Substring(7);
            }
            // A host-specific title is returned without fetching anything.
            string specialSite = GetSpecialTitle(url);
            if (specialSite != null) return specialSite;
            HttpWebResponse response = await __xx_x_x___xx_x__x_____x(url, timeout);
            // Only responses whose content type starts with the decoded prefix are parsed; the
            // overload called here closes the response itself.
            if (response != null && response.ContentType.StartsWith(Decode("", "\u001D\u008En(|$H¥{\r"))) {
                return await _x____xxx_xx_lorlerix___x_x(response);
            }
            // Closes a response that will not be parsed so its connection is released; the
            // response is null when the request failed.
            response?.Close();
            //
            // Attempt to get the title from the URL given
            int startIndex = url.LastIndexOf('/');
            if (startIndex == url.Length - 1) {
                url = url.Substring(0, startIndex);
                startIndex = url.LastIndexOf('/');
            }
            // Without any slash there is no segment to use, so the result is null.
            if (startIndex == -1) {
                return null;
            }
            string lastSegment = url.Substring(startIndex + 1);
            int dotIndex = lastSegment.LastIndexOf('.');
            if (dotIndex == -1) {
                return lastSegment;
            }
            return lastSegment.Substring(0, dotIndex);
        }

        /// <summary>
        /// Returns null unless the host matches _specialType; the path is taken from one character
        /// past the first occurrence of _specialType in the lowercased URL and split on '/' with
        /// empty parts dropped.
        /// </summary>
        private static string GetSpecialTitle(string url) {
            string result = null;

            if (WelreLio.Sys.StringUtils.GetHost(url).Equals(_specialType, StringComparison.InvariantCultureIgnoreCase)) {
                try {
                    // If nothing follows the host, the start position can pass the end of the
                    // string and Substring throws; an empty path gives zero segments, so
                    // segments[0] in the multi-segment branch throws; in both cases the empty
                    // catch leaves result null.
                    string[] segments = url.Substring(url.ToLowerInvariant().IndexOf(_specialType) + _specialType.Length + 1).Split(new[] {
                        '/'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length == 1) {
                        if (_knownPages.Contains(segments[0])) {
                            // Capitalizes only the first character with invariant-culture rules
                            // and keeps the rest as written.
                            result = Decode("Óùüè×ÏÃ\u0098", "") + segments[0][0].ToString().ToUpperInvariant() + segments[0].Substring(1);
                        }
                        else {
                            result = Decode("n", "EJ}!\u0002§?A\u000B") + segments[0];
                        }
                    }
                    else {
                        // Two or more segments produce a title from the first segment alone.
                        result = Decode("M", "ÇcJ\u0097>+é") + segments[0] + Decode("", "");
                    }
                }
                catch {
                }
            }

            return result;
        }

        /// <summary>
        /// Takes a string and attempts to decode it to make a 
        /// readable string.
        /// </summary>
        private static string Decode(string text, string key) {
            // Same XOR transform as the logger's: it sums the first four key characters into a
            // seed and XORs character i with (seed + 7*i) % 255.
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++) {
                array[i] = (char)(array[i] ^ ((seed + i * 7) % 255));
            }
            return new string(array);
        }

        /// <summary>
        /// Streams the body in small reads and stops as soon as a meta value or title tag has been
        /// captured; returns null for a null response or a blank title.
        /// </summary>
        public static async Task<string> _x____xxx_xx_lorlerix___x_x(HttpWebResponse response) {
            if (response != null) {
                Stream stream = response.GetResponseStream();
                string charset = response.CharacterSet;
                // Charset names with this prefix are replaced by one fixed name; all others go
                // through the alias pairs.
                if (charset.StartsWith(Decode("«º¿ÚÆ>8-6", ""), StringComparison.OrdinalIgnoreCase)) {
                    charset = Decode("YG\\lp", "\u0095fâMäF=|");
                }
                else {
                    for (int i = 0; i < _charsetAliases.Length; i += 2) {
                        if (_charsetAliases[i].Equals(charset, StringComparison.OrdinalIgnoreCase)) {
                            charset = _charsetAliases[i + 1];
                            break;
                        }
                    }
                }
                Encoding encoding;
                // An unrecognized charset name is logged as a warning and the body is read as
                // UTF-8.
                try {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch {
                    _logger._lorlerix_x_xxxxxxx__x_x_x_(
                        WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x._____xx__x___x_x__x_x._x___xx_x_x_x_xx__xxxxxx(
                            Decode("Q\u007FL@V^a< v:\u0001\u001FR\u001CîäáñõÍÍ\u0091", "") + charset + Decode("5\0CKS]6&%11\u0001M\0\u0014¢ÜÄÑ¦", "ÕVÇ%{+\u000E")), 154);

                    encoding = Encoding.UTF8;
                }
                StreamReader reader = new StreamReader(stream, encoding);
                char[] buffer = new char[256];
                // A sliding window over the last three reads, up to 768 characters, so a tag split
                // across read boundaries can still match.
                string[] chunks = new[] {
                    "", "", ""
                };
                string titleTag = "";
                string metaTitle = "";
                bool metaFound = false;
                int startIndex;
                // startIndex holds the count of characters read and is reused below as a search
                // position; the loop update reassigns it from the next read, so overwriting it
                // inside the body is harmless.
                for (startIndex = await reader.ReadAsync(buffer, 0, 256); startIndex > 0; startIndex = await reader.ReadAsync(buffer, 0, 256)) {
                    string str = new string(buffer, 0, startIndex);
                    chunks[0] = chunks[1];
                    chunks[1] = chunks[2];
                    chunks[2] = str;
                    string recentText = chunks[0] + chunks[1] + chunks[2];
                    string value = Decode("", "");
                    if (recentText.ToLower().Contains(value)) {
                        // The needle is found case-insensitively, and startIndex ends just past
                        // it, where the attribute value begins.
                        startIndex = recentText.IndexOf(value, StringComparison.OrdinalIgnoreCase) + value.Length;
                        // The value counts as complete only once a closing quote followed by '>'
                        // is inside the window; until then reading continues.
                        for (int i = startIndex; i < recentText.Length - 1; i++) {
                            if (recentText[i] == '"' && recentText[i + 1] == '>') {
                                metaFound = true;
                                break;
                            }
                        }
                        if (metaFound) {
                            string rawMetaTitle = "";
                            // Terminates within the window because the scan above found a quote at
                            // or after startIndex.
                            while (recentText[startIndex] != '"') {
                                rawMetaTitle += recentText[startIndex];
                                startIndex++;
                            }
                            metaTitle = WebUtility.HtmlDecode(rawMetaTitle);
                            _logger._xx_x_lorlerix_xx___x____xx(
                                WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x._____xx__x___x_x__x_x._x___xx_x_x_x_xx__xxxxxx(
                                    Decode("", ""), metaTitle), 189);

                            break;
                        }
                        // While the needle is in the window but the value is still incomplete, the
                        // title-tag check is skipped for this read.
                        continue;
                    }
                    if (recentText.ToLower().Contains(Decode("\u0010\u001CN(<#3c", ""))) {
                        // If the title start tag has arrived but the regex does not match yet, the
                        // loop reads on and retries on the wider window.
                        Match match = Regex.Match(recentText, Decode("\u001CSGAP&ty\u0003\u0001Z0_R", ""), RegexOptions.IgnoreCase);
                        if (match.Success) {
                            titleTag = WebUtility.HtmlDecode(match.Groups[1].Value);
                            _logger._xx_x_lorlerix_xx___x____xx(
                                WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x._____xx__x___x_x__x_x._x___xx_x_x_x_xx__xxxxxx(
                                    Decode("2\ræíãÿÅ\u0088ÛßÉ¨®òãÀ\u009CÞ\u0088", "=jÀ\u000Fn,Ô=\u009E½L\r"), titleTag), 201);

                            break;
                        }
                    }
                }
                //
                // Prefer the title found in the meta data, otherwise use the <title> tag
                string title = (metaFound ? metaTitle : titleTag);
                //
                // Free up connections
                await reader.ReadToEndAsync();
                response.Close();
                reader.Close();
                //
                // "Clean up" the title string a little bit
                if (title == null || title.Trim().Length == 0) {
                    return null;
                }
                title = title.Replace(Decode("\u0097", ".Cë=ýÃ"), "");
                title = title.Replace(Decode("ð", ""), "");
                title = title.Trim();
                // Replace repeats for as long as the Contains test still succeeds.
                while (title.Contains(Decode("HO", ""))) {
                    title = title.Replace(Decode("©°", ""), Decode("¼", "U}XqÛ \u008F\u00A0\u0084«Ç¥y"));
                }

                return title;
            }
            return null;
        }

        /// <summary>
        /// Synchronous counterpart that reads the whole body into one string with the same charset
        /// handling; it closes the response and returns null for a null response.
        /// </summary>
        public static string _xx__x__x_xx_xx___x_xx__(HttpWebResponse response) {
            if (response != null) {
                Stream stream = response.GetResponseStream();
                string charset = response.CharacterSet;
                if (charset.StartsWith(Decode("©´¡ØÄ<>+4", "Õ25£\u000C\"\u009FÎµ\u0086c"), StringComparison.OrdinalIgnoreCase)) {
                    charset = Decode("ÒÚÓ\u0091û", "");
                }
                else {
                    for (int i = 0; i < _charsetAliases.Length; i += 2) {
                        if (_charsetAliases[i].Equals(charset, StringComparison.OrdinalIgnoreCase)) {
                            charset = _charsetAliases[i + 1];
                            break;
                        }
                    }
                }
                Encoding encoding;
                try {
                    encoding = Encoding.GetEncoding(charset);
                }
                catch {
                    _logger._lorlerix_x_xxxxxxx__x_x_x_(
                        WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x._____xx__x___x_x__x_x._x___xx_x_x_x_xx__xxxxxx(
                            Decode("", "\u0093BÙH¿J¾\u0089") + charset + Decode("", "")), 252);

                    encoding = Encoding.UTF8;
                }
                StreamReader reader = new StreamReader(stream, encoding);
                // Reads in 4096-character blocks and appends each block until Read returns 0 at
                // the end of the stream.
                int bufferSize = 4096;
                StringBuilder stringBuilder = new StringBuilder();
                char[] buffer = new char[bufferSize];
                int charsRead = reader.Read(buffer, 0, bufferSize);
                while (charsRead > 0) {
                    stringBuilder.Append(buffer, 0, charsRead);
                    charsRead = reader.Read(buffer, 0, bufferSize);
                }
                reader.ReadToEnd();
                response.Close();
                reader.Close();
                return stringBuilder.ToString();
            }
            return null;
        }

        /// <summary>
        /// Determines what kind of string is given (for example a file, a folder or a link)
        /// and returns a short name for it: the file name, the folder name or the domain.
        /// </summary>
        /// <param name="text">A formatted string of filenames/URLs.</param>
        /// <param name="type">The type of the string.</param>
        /// <returns>An instance of string.</returns>
        public static string ___x__x______xx_______x_(string text, out string type) {
            // The out value is always the GetHost result, even when no branch matches and the
            // method returns null; the comparisons are ordinal and case-sensitive.
            type = WelreLio.Sys.StringUtils.GetHost(text);
            string result = null;
            if (type == Decode("p\u007FbjP\u0002Q_", "\u00927sË")) {
                result = GetFileName(text);
            }
            else if (type == Decode("[FECK')}9\u000E\u0005", "")) {
                result = GetDomain(text);
            }
            else if (type == Decode("\0\tò¢êõÔÜÚÔØê¨½´", "")) {
                result = GetDomain(text);
            }
            else if (type == Decode("lHEJY\u0013'$?", "")) {
                result = GetFolderName(text);
            }
            return result;
        }

        /// <summary>
        /// Takes a string and assumes it is a filename.  Outputs the name of the file
        /// without the extension.
        /// </summary>
        /// <param name="path">A string representing a filename</param>
        /// <returns>An instance of string.</returns>
        private static string GetFileName(string path) {
            string host = WelreLio.Sys.StringUtils.GetHost(path);
            string result = null;
            // The name starts nine characters past the start of the host text; if the host is not
            // found, IndexOf gives -1 and the name starts at index 8.
            int nameStart = path.IndexOf(host, StringComparison.InvariantCultureIgnoreCase) + 9;
            // The name ends at the next decoded delimiter after nameStart, or runs to the end of
            // the string when there is none.
            int nameEnd = path.IndexOf(Decode("\u000E", ""), nameStart, StringComparison.InvariantCultureIgnoreCase);
            if (nameEnd != -1) {
                result = path.Substring(nameStart, nameEnd - nameStart);
            }
            else {
                result = path.Substring(nameStart);
            }
            return result;
        }

        /// <summary>
        /// Takes a FILE url and assumes that it represents a directory, meaning it will
        /// output the final directory.
        /// </summary>
        /// <param name="path">A string representing a file path.</param>
        /// <returns>An instance of string.</returns>
        private static string GetFolderName(string path) {
            string result = null;
            // The offset of 5 added below skips this five-character marker.
            int folderStart = path.IndexOf(Decode("¹ýÊÁ\u009C", ""), StringComparison.InvariantCultureIgnoreCase);
            if (folderStart != -1) {
                folderStart += 5;
                // The first delimiter is tried first and the second is used only when the first is
                // absent; with neither, the name runs to the end.
                int folderEnd = path.IndexOf(Decode("\u007F", "37\u0005Ð"), folderStart, StringComparison.InvariantCultureIgnoreCase);
                if (folderEnd == -1) {
                    folderEnd = path.IndexOf(Decode("ª", ""), folderStart, StringComparison.InvariantCultureIgnoreCase);
                }
                if (folderEnd != -1) {
                    result = path.Substring(folderStart, folderEnd - folderStart);
                }
                else {
                    result = path.Substring(folderStart);
                }
                // Only names made entirely of digits are accepted; any other name yields null.
                if (!WelreLio.Sys.StringUtils.IsAllDigits(result)) {
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Takes a URL and outputs the root domain.
        /// </summary>
        /// <param name="url">A string representing a URL.</param>
        /// <returns>An instance of string.</returns>
        private static string GetDomain(string url) {
            string result = null;
            // Three three-character markers are tried in order, and the first one found sets where
            // the domain starts, three characters later.
            int domainStart = url.IndexOf(Decode("W\u0019K", ""), StringComparison.InvariantCultureIgnoreCase);
            if (domainStart == -1) {
                domainStart = url.IndexOf(Decode("§ù¹", ""), StringComparison.InvariantCultureIgnoreCase);
            }
            if (domainStart == -1) {
                domainStart = url.IndexOf(Decode("ø\u0093Ñ", ""), StringComparison.InvariantCultureIgnoreCase);
            }
            if (domainStart != -1) {
                domainStart += 3;
                // The domain ends at the next decoded delimiter or runs to the end; a URL with
                // none of the markers yields null.
                int domainEnd = url.IndexOf(Decode("å", ""), domainStart, StringComparison.InvariantCultureIgnoreCase);
                if (domainEnd != -1) {
                    result = url.Substring(domainStart, domainEnd - domainStart);
                }
                else {
                    result = url.Substring(domainStart);
                }
            }
            return result;
        }
    }
}
