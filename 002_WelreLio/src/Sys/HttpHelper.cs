/*
 * Fetches web pages with HttpWebRequest and derives a display title for a URL by falling back
 * through several sources: a fixed URL prefix, a host kept in GitHubHost, the page's HTML, and
 * finally the last path segment. GetTitleAsync(url) tries the two string-only shortcuts first. It
 * then calls GetResponseAsync, and when the content type matches it passes the response to
 * GetTitleAsync(response), which reads the body in 256-character chunks until a title is found.
 * ReadContent reads a whole body using the same charset mapping, and GetResourceId chooses one of
 * three extractors by host to pull an identifier out of a URL.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using WelreLio.Sys.Logging;

namespace WelreLio.Sys;

public static class HttpHelper
{
    private static readonly ILogger Logger = LoggerFactory.GetLogger(Decrypt("", "L\u0018á\u001CùûÓzR"));

    /// <summary>
    /// Compared case-insensitively against the URL's host in GetGitHubName, and also used there to
    /// find where the path starts.
    /// </summary>
    private static string GitHubHost = Decrypt("", "IA5ªÁm+\u009F");

    /// <summary>
    /// A single path segment found in this table gets its first letter upper-cased behind a fixed
    /// prefix, instead of going through the other single-segment branch.
    /// </summary>
    private static string[] SpecialPages = new string[4]
    {
        Decrypt("¼´\u008F\u008C", ""),
        Decrypt("ÀÔÃÖ®ºª", " b\u0081¡OUçXã¯'L"),
        Decrypt("\u000F\u0007\u001B\u001F\u001BíèóíÉÈÀÆ", ""),
        Decrypt("Z[6?2=\u0004\u001B", "H\u0013áùv")
    };

    /// <summary>
    /// Read as pairs: each even index holds a charset name as a server may report it, and the
    /// following odd index holds the name passed to Encoding.GetEncoding in its place, so the 18
    /// entries form nine pairs.
    /// </summary>
    private static readonly string[] CharsetAliases = new string[18]
    {
        Decrypt("", "Ü¹\u007Fô\u0092¦"),
        Decrypt("|{wDHYF\u0011rxdh", "<F\u008CûD\n%Þ\u008Aü"),
        Decrypt("áù¡¥«\u0094", "Z±:<á"),
        Decrypt("J-%66\u0017\u0014CDN¶»", ""),
        Decrypt("LF\u000Cv~`", ""),
        Decrypt("ÂÕ\u00AD®¾¯¬ËÜÆÎ1", ""),
        Decrypt("5-UYGJ", "¤å#¨\u009E\"+s"),
        Decrypt("_FXY+<!tQU[F", "è\u009A5oüG'çÈ#"),
        Decrypt("\u0082\u0098ÞÄÈ1", ""),
        Decrypt("L+'48)\u0016ABH´¼", "\u0014\u00A0K;\u001Fk"),
        Decrypt("/#kS]Z", "´|ã7\u0092\u001B×"),
        Decrypt("¶¡¡²²\u0093\u0098ßÈ3=:", "mß\u00A0Ó¸°Æ"),
        Decrypt("\u0012\u0008N´¸¢", "³(ÁÓ³Ó7\r(×"),
        Decrypt("", "/=R$µ\u0012P7\u0098"),
        Decrypt("\u0099r8\"\")", "\u0097\u0086%·E×tõ"),
        Decrypt("ovHI[L1daekR", ""),
        Decrypt(".$jP\\H", "\u000C3#ê\u008B\u00A0_Hñ"),
        Decrypt("", "Ø¶4\u00A0Rb^y@«?j")
    };

    /// <summary>
    /// 获取Http连接
    /// Get Http connection
    /// </summary>
    /// <param name="url"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    public static async Task<HttpWebResponse?> GetResponseAsync(string url, int timeout)
    {
        // Any exception from creating the request or awaiting it is logged and turned into null,
        // so callers only need a null check. This includes timeouts and HTTP error statuses, which
        // HttpWebRequest raises as WebException.
        try
        {
            // WebRequest.Create returns other request types for non-HTTP schemes such as file or
            // ftp, and those are rejected with null.
            if (System.Net.WebRequest.Create(url) is not HttpWebRequest httpWebRequest)
            {
                Logger.Info(LogMessage.Create(Decrypt("JzkMF^Y[\u0013?8\t\u0007\u001A\0\u0018\u0010öé©ºÑÚÀÔÑ¡¦ò½\u008F\u0090\u0080\u0099\u0093eo{wG\u0007[GPIjq#o\u001B", " Æ \u0007\u0087,@Â3Ha"), new object[1] { url }));
                return null;
            }
            httpWebRequest.MaximumAutomaticRedirections = 10;
            httpWebRequest.MaximumResponseHeadersLength = 4;
            // HttpWebRequest.Timeout is in milliseconds.
            httpWebRequest.Timeout = timeout;
            httpWebRequest.UserAgent = Decrypt("", "D»\u008D\u008DPý;");
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip;
            // Only this later value of 16 (kilobytes) is in effect when the request is sent. The
            // earlier assignment of 4 is overwritten.
            httpWebRequest.MaximumResponseHeadersLength = 16;
            // The caller owns the returned response and must close it to release the connection.
            return (HttpWebResponse)(await httpWebRequest.GetResponseAsync());
        }
        catch (Exception ex)
        {
            Logger.Info(LogMessage.Create(Decrypt("ÇñóòîÑÅÜÔáº®¿®\u0081\u008FÒ\u008Eima6iVR[W'g::|\u0007\u0005\u0006\u0016\u0013éìð»×ÛÜ½\u009Eå·ã§ëÈÏ\u008DÌx", "¨\u0086\u008BÇ\tËy`"), new object[2] { url, ex.Message }));
            return null;
        }
    }

    /// <summary>
    /// Builds a string from text and key: the first four key characters are summed into a seed c,
    /// and each character at position i is XORed with (c + 7*i) % 255. For example, a seed of 300
    /// gives mask 45 at position 0 and 52 at position 1. The result always has the same length as
    /// text.
    /// </summary>
    private static string Decrypt(string text, string key)
    {
        char c = (char)(key[0] + key[1] + key[2] + key[3]);
        char[] array = text.ToCharArray();
        for (int i = 0; i < array.Length; i++)
        {
            // Because % binds tighter than ^, the mask is (c + i*7) % 255, which is always in the
            // range 0 to 254.
            array[i] = (char)(array[i] ^ (c + i * 7) % 255);
        }
        return new string(array);
    }

    /// <summary>
    /// 获取网页uri网站的成品
    /// Obtaining a finished product of the web page URI
    /// </summary>
    /// <param name="url"></param>
    /// <param name="timeout"></param>
    /// <returns>网页title</returns>
    public static async Task<string> GetTitleAsync(string url, int timeout)
    {
        // A URL with this fixed prefix is titled by itself minus its first seven characters, and
        // no request is made.
        if (url.StartsWith(Decrypt("", "\u00AD5°8")))
        {
            return url.Substring(7);
        }
        // GetGitHubName is evaluated twice, but it only does string work on the URL and no I/O.
        if (GetGitHubName(url) != null)
        {
            return GetGitHubName(url);
        }
        // A null response, which covers any request failure, skips straight to the URL-based
        // fallback below.
        HttpWebResponse httpWebResponse = await GetResponseAsync(url, timeout);
        // Only responses whose content type starts with the expected prefix are parsed. The
        // response overload closes the response itself.
        if (httpWebResponse != null && httpWebResponse.ContentType.StartsWith(Decrypt("RHLOm!$:2", "\u00A0HgÕVT\u000C")))
        {
            return await GetTitleAsync(httpWebResponse);
        }
        // Closes a response that was not parsed, so its connection is released.
        httpWebResponse?.Close();
        int lastSlash = url.LastIndexOf('/');
        if (lastSlash == url.Length - 1)
        {
            url = url.Substring(0, lastSlash);
            lastSlash = url.LastIndexOf('/');
        }
        if (lastSlash == -1)
        {
            return null;
        }
        string text = url.Substring(lastSlash + 1);
        int lastDot = text.LastIndexOf('.');
        if (lastDot == -1)
        {
            return text;
        }
        return text.Substring(0, lastDot);
    }

    /// <summary>
    /// 获取 GitHub 仓库名称
    /// Get the GitHub repository name
    /// </summary>
    /// <param name="url"></param>
    /// <returns>仓库名称</returns>
    private static string GetGitHubName(string url)
    {
        // Stays null unless the host matches, and the caller reads null as "not handled here".
        string result = null;
        if (StringUtils.GetHost(url).Equals(GitHubHost, StringComparison.InvariantCultureIgnoreCase))
        {
            // Any exception while slicing or indexing is swallowed and leaves the result null.
            try
            {
                // Takes everything after the first occurrence of the host plus one character (the
                // slash after it) and splits on '/', dropping empty parts. For example, a path
                // /owner/repo/issues gives owner, repo and issues.
                string[] segments = url.Substring(url.ToLowerInvariant().IndexOf(GitHubHost) + GitHubHost.Length + 1).Split(new char[1] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                // Zero segments falls into the else branch, where segments[0] throws and the catch
                // keeps null. With two or more segments only the first is used, so every deeper
                // path under it gets the same title.
                if (segments.Length == 1)
                {
                    if (SpecialPages.Contains(segments[0]))
                    {
                        // Upper-cases only the first character, so a segment abc becomes Abc after
                        // the fixed prefix.
                        result = Decrypt("", "z¶ÅTÙÄL\u0098\u001BÇ§\u0004¸M") + segments[0][0].ToString().ToUpperInvariant() + segments[0].Substring(1);
                    }
                    else
                    {
                        result = Decrypt("\u0005", "]ÓRÁ´¯\u009EAÍ\u0019BØ") + segments[0];
                    }
                }
                else
                {
                    result = Decrypt("ã", "") + segments[0] + Decrypt("", "(ÄggT\u001AJ5");
                }
            }
            catch
            {
            }
        }
        return result;
    }

    /// <summary>
    /// 获取网页title Get web page title
    /// </summary>
    /// <param name="response"></param>
    /// <returns></returns>
    public static async Task<string> GetTitleAsync(HttpWebResponse response)
    {
        if (response != null)
        {
            Stream stream = response.GetResponseStream();
            // CharacterSet comes from the response's Content-Type header.
            string characterSet = response.CharacterSet;
            // A charset with this prefix is replaced by one fixed name. Otherwise the pair table
            // maps known aliases, and unknown names pass through unchanged.
            if (characterSet.StartsWith(Decrypt("", "å\\\u009B°ûó<¸"), StringComparison.OrdinalIgnoreCase))
            {
                characterSet = Decrypt("\u00A0¨\u0085ÇÉ", "{#ª\u008Cóö=ê");
            }
            else
            {
                for (int i = 0; i < CharsetAliases.Length; i += 2)
                {
                    if (CharsetAliases[i].Equals(characterSet, StringComparison.OrdinalIgnoreCase))
                    {
                        characterSet = CharsetAliases[i + 1];
                        break;
                    }
                }
            }
            Encoding encoding;
            try
            {
                // GetEncoding throws for names it does not know. The catch logs the name and falls
                // back to UTF-8, so reading always goes ahead.
                encoding = Encoding.GetEncoding(characterSet);
            }
            catch
            {
                Logger.Debug(LogMessage.Create(Decrypt("", "½OªÂ\u0006") + characterSet + Decrypt("", "")));
                encoding = Encoding.UTF8;
            }
            StreamReader streamReader = new StreamReader(stream, encoding);
            // Reads 256 characters at a time and keeps the last three reads in chunks. A marker
            // split across read boundaries is therefore still found in window, which spans up to
            // 768 characters.
            char[] buffer = new char[256];
            string[] chunks = new string[3]
            {
                "",
                "",
                ""
            };
            string result = "";
            string attributeValue = "";
            bool attributeFound = false;
            int read = await streamReader.ReadAsync(buffer, 0, 256);
            while (read > 0)
            {
                string chunk = new string(buffer, 0, read);
                chunks[0] = chunks[1];
                chunks[1] = chunks[2];
                chunks[2] = chunk;
                string window = chunks[0] + chunks[1] + chunks[2];
                // text4 is a fixed marker that is searched for case-insensitively. The value after
                // it is taken only once a closing quote followed by > is inside the window.
                string text4 = Decrypt("·ÿüÔÆ\u008EÅÎ¬º´ª«\u009FÐÖ\u0094d0eqkJH\u0016\u001B!&>#;\u000B\u0018NX", "");
                if (window.ToLower().Contains(text4))
                {
                    // valueIndex points at the first character after the marker.
                    int valueIndex = window.IndexOf(text4, StringComparison.OrdinalIgnoreCase) + text4.Length;
                    // The loop stops at Length - 1 so that window[j + 1] stays in range.
                    for (int j = valueIndex; j < window.Length - 1; j++)
                    {
                        if (window[j] == '"' && window[j + 1] == '>')
                        {
                            attributeFound = true;
                            break;
                        }
                    }
                    if (attributeFound)
                    {
                        string rawAttributeValue = "";
                        // The scan above found a quote at or after valueIndex, so this loop stops
                        // inside the window at the first quote.
                        while (window[valueIndex] != '"')
                        {
                            rawAttributeValue += window[valueIndex];
                            valueIndex++;
                        }
                        // HtmlDecode turns entities such as &amp; back into characters.
                        attributeValue = WebUtility.HtmlDecode(rawAttributeValue);
                        Logger.Info(LogMessage.Create(Decrypt("", ""), new object[1] { attributeValue }));
                        break;
                    }
                    // The marker was seen but not yet closed, so the next chunk is read and the
                    // check is retried. The regex branch is skipped for this window.
                    read = await streamReader.ReadAsync(buffer, 0, 256);
                    continue;
                }
                // The regex runs only when the lowercased window contains this second marker, and
                // its first capture group becomes the title.
                if (window.ToLower().Contains(Decrypt("IS÷ãåôú\u0098", "Ì3\u00A0ÔON\u009E\u0018")))
                {
                    Match match = Regex.Match(window, Decrypt("ñ\u00A0²\u0096\u0085\u0095ÉÖ]S(F\t\0", "{u$¸Z\u0080o\u009F"), RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        result = WebUtility.HtmlDecode(match.Groups[1].Value);
                        Logger.Info(LogMessage.Create(Decrypt("", ""), new object[1] { result }));
                        break;
                    }
                }
                read = await streamReader.ReadAsync(buffer, 0, 256);
            }
            // attributeFound is set only on the break path above, so the attribute value is used
            // whenever it was found.
            string title = (attributeFound ? attributeValue : result);
            // The rest of the body is read and discarded before the response and reader are
            // closed.
            await streamReader.ReadToEndAsync();
            response.Close();
            streamReader.Close();
            // Titles that are empty or only whitespace become null, the same result as finding no
            // title.
            if (title == null || title.Trim().Length == 0)
            {
                return null;
            }
            // Two fixed strings are removed, and then the loop replaces a two-character sequence
            // with a one-character one until none is left. Each replacement shortens the string,
            // so the loop ends.
            title = title.Replace(Decrypt("\u0003", "ü®Õ\u008C\u0090s"), "");
            title = title.Replace(Decrypt("V", ""), "");
            title = title.Trim();
            while (title.Contains(Decrypt("òù", "Yà<\\ó")))
            {
                title = title.Replace(Decrypt("ôû", "\"8p\nPLÄÝ\u0094¶\u0094"), Decrypt("Å", "\u00AD\"\u00ADhE&¸\u009A<g"));
            }
            return title;
        }
        return null;
    }

    /// <summary>
    /// Uses the same charset mapping and UTF-8 fallback as GetTitleAsync(response), but reads the
    /// whole body synchronously in 4096-character blocks into a StringBuilder. A null response
    /// gives null.
    /// </summary>
    public static string ReadContent(HttpWebResponse response)
    {
        if (response != null)
        {
            Stream responseStream = response.GetResponseStream();
            string characterSet = response.CharacterSet;
            if (characterSet.StartsWith(Decrypt("r\u0011\u0006}ofPU^", "ÇÓt+e-·ì\u001A·xÔ\u0088E"), StringComparison.OrdinalIgnoreCase))
            {
                characterSet = Decrypt("\u0003\tâ¦ª", "Ï#<G¢");
            }
            else
            {
                for (int i = 0; i < CharsetAliases.Length; i += 2)
                {
                    if (CharsetAliases[i].Equals(characterSet, StringComparison.OrdinalIgnoreCase))
                    {
                        characterSet = CharsetAliases[i + 1];
                        break;
                    }
                }
            }
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(characterSet);
            }
            catch
            {
                Logger.Debug(LogMessage.Create(Decrypt("", "¬Dc\u009DÃ") + characterSet + Decrypt("", "nøüÑéTÍ\u000FÐð")));
                encoding = Encoding.UTF8;
            }
            StreamReader streamReader = new StreamReader(responseStream, encoding);
            int bufferSize = 4096;
            StringBuilder stringBuilder = new StringBuilder();
            char[] buffer = new char[bufferSize];
            int charsRead = streamReader.Read(buffer, 0, bufferSize);
            while (charsRead > 0)
            {
                stringBuilder.Append(buffer, 0, charsRead);
                charsRead = streamReader.Read(buffer, 0, bufferSize);
            }
            streamReader.ReadToEnd();
            response.Close();
            streamReader.Close();
            return stringBuilder.ToString();
        }
        return null;
    }

    /// <summary>
    /// 从已知站点的地址中提取标识
    /// Extract the identifier from the URL of a known host
    /// </summary>
    /// <param name="url"></param>
    /// <param name="host"></param>
    public static string GetResourceId(string url, out string host)
    {
        // host is always set from the URL, even when no host matches and null is returned.
        host = StringUtils.GetHost(url);
        string text = null;
        // Exact, case-sensitive host comparisons choose the extractor, and two of the hosts share
        // ExtractPathId.
        if (host == Decrypt("", "ðkÎ>X\u0092"))
        {
            text = ExtractAfterHost(url);
        }
        else if (host == Decrypt("", "8\u0019ãùz\u009D^Ù"))
        {
            text = ExtractPathId(url);
        }
        else if (host == Decrypt("óüå·ÙÈÛÁÉ¡¯ÿ»°\u008B", ""))
        {
            text = ExtractPathId(url);
        }
        else if (host == Decrypt("íËÄÕØ\u0090¦£¾", "Ñ77[ÏæF22"))
        {
            text = ExtractQueryValue(url);
        }
        return text;
    }

    private static string ExtractAfterHost(string url)
    {
        string host = StringUtils.GetHost(url);
        string result = null;
        // Starts 9 characters after the position where the host begins. The result runs to the
        // next delimiter, or to the end of the URL if there is none.
        int start = url.IndexOf(host, StringComparison.InvariantCultureIgnoreCase) + 9;
        int end = url.IndexOf(Decrypt("\u0015", "~N\u009E¾Åe\u001C"), start, StringComparison.InvariantCultureIgnoreCase);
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

    private static string ExtractQueryValue(string url)
    {
        string result = null;
        // The value starts 5 characters after this fixed marker. It ends at the first of two
        // delimiters, tried in order, or at the end of the URL.
        int start = url.IndexOf(Decrypt("", "Ù\u0083ð\u0011é~"), StringComparison.InvariantCultureIgnoreCase);
        if (start != -1)
        {
            start += 5;
            int end = url.IndexOf(Decrypt("L", "ÞìÒÔ'\u0087ë\u0090±"), start, StringComparison.InvariantCultureIgnoreCase);
            if (end == -1)
            {
                end = url.IndexOf(Decrypt("N", "4a\u00938=\u0098a¬,z0"), start, StringComparison.InvariantCultureIgnoreCase);
            }
            if (end != -1)
            {
                result = url.Substring(start, end - start);
            }
            else
            {
                result = url.Substring(start);
            }
            // Values that fail StringUtils.IsAllDigits are discarded as null.
            if (!StringUtils.IsAllDigits(result))
            {
                result = null;
            }
        }
        return result;
    }

    private static string ExtractPathId(string url)
    {
        string result = null;
        // Three fixed three-character markers are tried in order, and the first one found wins.
        // The identifier starts right after it, at start + 3, and runs to the next delimiter or
        // the end of the URL.
        int start = url.IndexOf(Decrypt("\u0007I{", ""), StringComparison.InvariantCultureIgnoreCase);
        if (start == -1)
        {
            start = url.IndexOf(Decrypt("µ×\u0087", "í©£_]©\u0018 ?8"), StringComparison.InvariantCultureIgnoreCase);
        }
        if (start == -1)
        {
            start = url.IndexOf(Decrypt("\rD\u0004", "§\u009D\u0088]\u0002~b¸0xn\u000C}"), StringComparison.InvariantCultureIgnoreCase);
        }
        if (start != -1)
        {
            start += 3;
            int end = url.IndexOf(Decrypt("P", "µ»9Ëè\r\u009A"), start, StringComparison.InvariantCultureIgnoreCase);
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
}
