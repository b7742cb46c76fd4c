/*
 * Turns a URL into a short name or identifier. Some URLs are answered from their text alone: a
 * fixed prefix is stripped, a name is built from the path sections on one host, or an identifier
 * is pulled from the path or query for a few hosts. Other URLs are fetched over HTTP and a name is
 * scraped from the HTML body, with the last path segment as the fallback when the fetch gives
 * nothing to parse. Both body readers share one charset normalisation with a fixed alias table and
 * fall back to UTF-8. Every string constant is stored scrambled and run through Decode, either
 * during static initialisation or when a method runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace WelreLio
{
    namespace _x_x_xxx__x____x_xx_xx
    {
        public static class __xx_xxxxx___xxxxx_xx
        {
            /// <summary>
            /// Created during static initialisation and already calls Decode; since Decode is a
            /// method, this does not depend on the order of the static string fields further down.
            /// </summary>
            private static readonly WelreLio.Sys.Logging.ILogger Log = WelreLio.Sys.Logging.LoggerFactory.GetLogger(
            Decode("ÕàêÔïÅÂÜ\u0097\u0093¾½û\u008B\u0086\u0088¤\u008CikgauFY", "ÁOó|Ç;c"));
            /// <summary>
            /// Builds and sends a GET request and returns the response. It returns null when the
            /// URL does not yield an HttpWebRequest or when creating or sending the request throws,
            /// and it logs each failure instead of passing it on, so callers only need a null
            /// check. A caller that gets a non-null response owns it and must close it.
            /// </summary>
            public static async Task<HttpWebResponse> __lorlerix__xx__x__lorlerix_(string url, int timeout)
            {
                try
                {
                    // The as-cast gives null for schemes whose WebRequest is not an
                    // HttpWebRequest; Create itself throws for malformed or unregistered URLs, and
                    // that lands in the catch below.
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    if (request == null)
                    {
                        Log.Info(
                            WelreLio.Sys.Logging.LogMessage.Create(
                                Decode("éÛÌ¬¥¿¶º°\u009E\u009F¨gz`xpVI\t\u001A1: 41\u0001\u0006R\u001DïðàùóÂÎØÖØæ¸¦·èÉÐ\u008CÎ{", "ní@\u0011"),
                                new object[]
                                {
                                    url
                                }),
                            21);
                        return null;
                    }
                    // A redirect chain longer than ten makes the request throw, which the catch
                    // turns into a null result.
                    request.MaximumAutomaticRedirections = 10;
                    request.MaximumResponseHeadersLength = 4;
                    // timeout is in milliseconds, as HttpWebRequest.Timeout expects.
                    request.Timeout = timeout;
                    request.UserAgent = Decode("\"\u0019\u0007íçþø\u008F\u0092\u0080\u0085\u009Cë\u009D¸¶»\u0089\u009A\u0087ÛM^1)/\u0008\u001D\u000F\u001B\u0015 >aj^L\u000BLµ¡¯×íÔÇ×î¥¥\u0085¼¨ÌßÂÏ.4854hbeusjm82\t\u000CP0\u001Bæçü³\u0081ëÇÄÒ©®ýèÓÞÀÅÒ4%\"9sFHTN*edkhH^B", "");
                    // Makes the request advertise gzip, and a gzip body is unpacked before either
                    // body reader sees the stream.
                    request.AutomaticDecompression = DecompressionMethods.GZip;
                    // MaximumResponseHeadersLength counts kilobytes, and this assignment replaces
                    // the value set a few lines earlier, so response headers up to 16 KB are
                    // accepted.
                    request.MaximumResponseHeadersLength = 16;
                    // GetResponseAsync throws a WebException for error status codes and timeouts,
                    // so those cases also end in the catch and give null.
                    return (HttpWebResponse)await request.GetResponseAsync();
                }
                catch (Exception x)
                {
                    Log.Info(
                        WelreLio.Sys.Logging.LogMessage.Create(
                            Decode("", "Ði\u009EíëÓ.aüä"),
                            new object[]
                            {
                                url, x.Message
                            }),
                        37);
                    return null;
                }
            }
            /// <summary>
            /// Resolves a name in order of cost: a seven-character prefix is stripped first, then
            /// the host-specific section rule is tried, and only then is the URL fetched. The last
            /// path segment without its extension is used when the fetch fails or the content type
            /// does not match.
            /// </summary>
            public static async Task<string> _x_x__xx_x_xx_xxx___xx_(string url, int timeout)
            {
                // Decode keeps the length of its input, so this prefix is seven characters long,
                // and Substring(7) returns exactly the text after it.
                if (url.StartsWith(
                        Decode("¨\u00ADº¶\u0095\u0087Õ", "ÕåÔ5\u008BFýâ:=\u00961g")))
                {
                    return url.Substring(7);
                }
                else if (GetSectionName(url) != null)
                {
                    // GetSectionName has no side effects, so this second call returns the same
                    // string the test above saw.
                    return GetSectionName(url);
                }
                // res is null both for a failed request and for a non-HTTP scheme; the check below
                // covers both.
                HttpWebResponse res = await __lorlerix__xx__x__lorlerix_(url, timeout);
                // When the content type matches, the parser's result is returned as it is, even
                // null, and the parser closes the response itself; the path fallback below is then
                // not reached.
                if (res != null && res.ContentType.StartsWith(
                        Decode("", "Uø|\u0081ú$´S\u008DÄ\u0011%÷´")))
                {
                    return await _x_x__xx_x_xx_xxx___xx_(res);
                }
                // Closed here because on this path the response is never handed to a parser.
                res?.Close();
                int pos = url.LastIndexOf('/');
                if (pos == url.Length - 1)
                {
                    url = url.Substring(0, pos);
                    pos = url.LastIndexOf('/');
                }

                // Only reached when no slash is left, such as for a bare word.
                if (pos == -1)
                {
                    return null;
                }

                string text = url.Substring(pos + 1);
                int dotPos = text.LastIndexOf('.');
                // A segment without a dot is returned whole; for "a.b.c" only the text after the
                // last dot is dropped, giving "a.b".
                if (dotPos == -1)
                {
                    return text;
                }

                return text.Substring(0, dotPos);
            }

            /// <summary>
            /// Builds a name from the path when the URL's host equals SectionMarker, ignoring case,
            /// and returns null for any other host or when building the name throws. A single
            /// section gets a prefix, and if KnownSections lists it, its first letter is also
            /// capitalised. Several sections give a second prefix, the first section and a suffix.
            /// </summary>
            private static string GetSectionName(string url)
            {
                string videoPlaylistId = null;
                if (Sys.StringUtils.GetHost(url).Equals(SectionMarker,
                        StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // The path is taken from one character past the marker, skipping the
                        // separator after it. Empty pieces from doubled or trailing slashes are
                        // dropped, so "/abc//" yields one section.
                        string[] sections = url.Substring(url.ToLowerInvariant()
                                .IndexOf(SectionMarker) +
                            SectionMarker.Length + 1)
                            .Split(new[]
                            {
                                '/'
                            }, StringSplitOptions.RemoveEmptyEntries);
                        if (sections.Length == 1)
                        {
                            // This is LINQ Contains with default string equality, so the match is
                            // case-sensitive; a listed section "abc" becomes "Abc" after the
                            // prefix.
                            if (KnownSections.Contains(sections[0]))
                            {
                                videoPlaylistId =
                                    Decode("", "MGåX%ß\\õ") +
                                    sections[0][0].ToString().ToUpperInvariant() +
                                    sections[0].Substring(1);
                            }
                            else
                            {
                                videoPlaylistId =
                                    Decode("c", "q©½Jø\rDP¸\u0098b") + sections[0];
                            }
                        }
                        else
                        {
                            // With no sections at all, this branch reads sections[0] and throws
                            // IndexOutOfRangeException, which the empty catch turns into a null
                            // result.
                            videoPlaylistId = Decode("\u0001", "\\Ø¯\\~_`ào") + sections[0] +
                                              Decode("", "");
                        }
                    }
                    catch
                    {
                    }
                }

                return videoPlaylistId;
            }

            /// <summary>
            /// Scrapes a name from an HTML body read in 256-character chunks, and the first marker
            /// found wins. The text after the first marker is preferred; otherwise the first
            /// capture group of a regex, tried near the second marker, is used. For any non-null
            /// response the response and reader are closed. The result is null for a null response
            /// and for an empty or whitespace-only value.
            /// </summary>
            public static async Task<string> _x_x__xx_x_xx_xxx___xx_(HttpWebResponse response)
            {
                if (response != null)
                {
                    Stream stream = response.GetResponseStream();
                    // CharacterSet is derived from the Content-Type header of the response.
                    string characterSet = response.CharacterSet;
                    // A charset starting with this prefix is replaced by one fixed name; any other
                    // charset is looked up in CharsetAliases, and a name not in the table is kept
                    // as it is.
                    if (characterSet.StartsWith(
                            Decode("ãâ÷\u0092þõáâÏ", "@\u009Co^ðßqB\u0080"),
                            StringComparison.OrdinalIgnoreCase))
                    {
                        characterSet = Decode("w}v:&", "S\u0085\u0005$^");
                    }
                    else
                    {
                        // Steps by two because even slots hold aliases and odd slots their
                        // replacements; the table has eighteen entries, so i + 1 stays in range.
                        for (int i = 0; i < CharsetAliases.Length; i += 2)
                        {
                            if (CharsetAliases[i].Equals(characterSet, StringComparison.OrdinalIgnoreCase))
                            {
                                characterSet = CharsetAliases[i + 1];
                                break;
                            }
                        }
                    }

                    Encoding outputFormat;
                    // GetEncoding throws for names the runtime does not know; that case is logged
                    // at Debug level and UTF-8 is used so reading can go on.
                    try
                    {
                        outputFormat = System.Text.Encoding.GetEncoding(characterSet);
                    }
                    catch
                    {
                        Log.Debug(
                            WelreLio.Sys.Logging.LogMessage.Create(
                                Decode("áÏÜÐ¦®ñ¬°Æ\u008A\u0091\u008F#o\u007F{pBDZ\\b", "") +
                                characterSet + Decode("", "\u008BÌ\u000Bj\u0003|Î"),
                                Array.Empty<object>()),
                            141);
                        outputFormat = System.Text.Encoding.UTF8;
                    }

                    StreamReader reader = new StreamReader(stream, outputFormat);
                    char[] buffer = new char[256];
                    // A window over the last three chunks, up to 768 characters, so a marker or
                    // value that straddles a chunk boundary is still seen whole; the oldest chunk
                    // drops out on each read.
                    string[] dataFromWebsiteStart = new[]
                    {
                        "", "", ""
                    };
                    string videoVoiceText = "";
                    string videoId1 = "";
                    bool valid = false;
                    // ReadAsync returns 0 at the end of the body, which ends the loop even if no
                    // marker was found.
                    int chars = await reader.ReadAsync(buffer, 0, 256);
                    while (chars > 0)
                    {
                        string retVal1 = new string(buffer, 0, chars);
                        dataFromWebsiteStart[0] = dataFromWebsiteStart[1];
                        dataFromWebsiteStart[1] = dataFromWebsiteStart[2];
                        dataFromWebsiteStart[2] = retVal1;
                        string dataFromWebsite =
                            dataFromWebsiteStart[0] + dataFromWebsiteStart[1] + dataFromWebsiteStart[2];
                        string videoIdLowerCase = Decode("Áhig{\u0001X]YM!9& ]E\u0001\u0012F÷ãåôú\u0084\u008D×Ô¬½µ¹ªØÎ",
                            "V\u0090§oÆíÏº");
                        // Tested before the second marker, so when both are in the window this
                        // branch decides.
                        if (dataFromWebsite.ToLower().Contains(videoIdLowerCase))
                        {
                            // i points just past the first case-insensitive occurrence of the
                            // marker, where the value starts.
                            int i = dataFromWebsite.IndexOf(videoIdLowerCase, StringComparison.OrdinalIgnoreCase) + videoIdLowerCase.Length;
                            // Confirms that a quote followed by '>' appears after the marker in
                            // the current window before copying. If it does not, the next chunk is
                            // read, and the marker, which stays in the window for two more reads,
                            // is tried again.
                            for (int j = i; j < dataFromWebsite.Length - 1; j++)
                            {
                                if (dataFromWebsite[j] == '"' && dataFromWebsite[j + 1] == '>')
                                {
                                    valid = true;
                                    break;
                                }
                            }

                            if (valid)
                            {
                                string videoId2 = "";
                                // Copies up to the next double quote; the scan above found a quote
                                // at or after i, so this loop stops inside the window.
                                for (; dataFromWebsite[i] != '"'; i++)
                                {
                                    videoId2 += dataFromWebsite[i].ToString();
                                }

                                // Entities such as &amp; in the copied attribute text are turned
                                // back into characters.
                                videoId1 = WebUtility.HtmlDecode(videoId2);
                                Log.Info(
                                    WelreLio.Sys.Logging.LogMessage.Create(
                                        Decode("", "»]>jãN^\u008A"),
                                        new object[]
                                        {
                                            videoId1
                                        }), 176);
                                break;
                            }

                            chars = await reader.ReadAsync(buffer, 0, 256);
                        }
                        else if (dataFromWebsite.ToLower().Contains(Decode("ª²ÐÂÆÕ¥ù", "å·ì\u000Cô\u000BH½\t")))
                        {
                            // Only the first match in the window counts, and group 1 holds the
                            // text. Without a match the next chunk is read and the regex runs
                            // again on the shifted window.
                            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(
                                dataFromWebsite,
                                Decode("%TNZYY}b\n\u0006c;F]", ""),
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                videoVoiceText = WebUtility.HtmlDecode(match.Groups[1].Value);
                                Log.Info(
                                    WelreLio.Sys.Logging.LogMessage.Create(
                                        Decode("0\u000Fàëáýû\u0086ÙÝÏ®¬ðíþ\u009EÜ\u008E", ""),
                                        new object[]
                                        {
                                            videoVoiceText
                                        }), 188);
                                break;
                            }

                            chars = await reader.ReadAsync(buffer, 0, 256);
                        }
                        else
                        {
                            chars = await reader.ReadAsync(buffer, 0, 256);
                        }
                    }
                    // valid is set only when the first marker's value was copied; otherwise the
                    // regex result is used, or an empty string if nothing matched.
                    string finaldataLazy = valid ? videoId1 : videoVoiceText;
                    // Drains the rest of the body before closing; nothing read here is parsed.
                    await reader.ReadToEndAsync();
                    response.Close();
                    reader.Close();
                    // Null and whitespace-only results become null, which the URL overload returns
                    // to its caller unchanged.
                    if (finaldataLazy == null || finaldataLazy.Trim().Length == 0)
                    {
                        return null;
                    }

                    // Removes two sequences and trims the ends before the repeated replacement
                    // below.
                    finaldataLazy =
                        finaldataLazy.Replace(Decode("V", "¿¯\u0017Ô"), "");
                    finaldataLazy = finaldataLazy.Replace(
                        Decode("\u000B", "\u0013\u0091bùà:½,>`¼Y"), "");
                    finaldataLazy = finaldataLazy.Trim();
                    // Passes repeat while the sequence tested here is still present. Each pass
                    // replaces every occurrence of the two-character sequence below with a
                    // one-character string.
                    while (finaldataLazy.Contains(Decode("\u0007\u000E", "9C!\u0089:ôÂ")))
                    {
                        finaldataLazy = finaldataLazy.Replace(Decode("DK", "ØF\u008AºÑN\u009D"),
                            Decode("\u0016", "åÕ\u001E\\Ë\u000C\u0010;ê¾"));
                    }

                    return finaldataLazy;
                }

                return null;
            }

            /// <summary>
            /// Synchronous reader that returns the whole body as text, with the same charset
            /// normalisation and UTF-8 fallback; returns null for a null response and closes the
            /// response otherwise.
            /// </summary>
            public static string ______xxxxx_lorlerix__x_x___(HttpWebResponse response)
            {
                if (response != null)
                {
                    Stream stream = response.GetResponseStream();
                    string characterSet = response.CharacterSet;
                    // Same prefix rule and alias table as the async parser, so a change to charset
                    // handling must be made in both places.
                    if (characterSet.StartsWith(
                            Decode(":)Î¥·®¨\u009D\u0086", "°ÚN\u0099lÐì\n9"),
                            StringComparison.OrdinalIgnoreCase))
                    {
                        characterSet = Decode("ÙÇÜìð", "");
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

                    Encoding outputFormat;
                    try
                    {
                        outputFormat = Encoding.GetEncoding(characterSet);
                    }
                    catch
                    {
                        Log.Debug(
                            WelreLio.Sys.Logging.LogMessage.Create(
                                Decode("àÌÝ×§\u00ADð£±Å\u008B\u0096\u008E\"l~tqAE]]a",
                                    "\u008FÖ©\u0096\u00ADç³") + characterSet +
                                Decode("", "Ìê¡\u0005ãÓþ\u0086í«\u0081²W"),
                                Array.Empty<object>()),
                            239);
                        outputFormat = Encoding.UTF8;
                    }

                    StreamReader reader = new StreamReader(stream, outputFormat);
                    // Reads 4096 characters at a time until Read returns 0, so the whole body is
                    // held in memory.
                    const int SIZE = 4096;
                    StringBuilder data = new StringBuilder();
                    char[] buffer = new char[SIZE];
                    int chars = reader.Read(buffer, 0, SIZE);
                    while (chars > 0)
                    {
                        data.Append(buffer, 0, chars);
                        chars = reader.Read(buffer, 0, SIZE);
                    }

                    // The reader is already at the end here, so this returns an empty string.
                    reader.ReadToEnd();
                    response.Close();
                    reader.Close();
                    return data.ToString();
                }

                return null;
            }

            /// <summary>
            /// Chooses an extractor by comparing the URL's host with four decoded names using
            /// ordinal, case-sensitive ==; two of the names share ExtractShortValue. kind always
            /// receives the host, even when no name matches and null is returned.
            /// </summary>
            public static string __xxx__xx___x_x___x_xx(string url,
                out string kind)
            {
                kind = Sys.StringUtils.GetHost(url);
                string videoPlaylistId = null;
                if (kind == Decode("ÎÑ°¸¦ô\u0083\u008D", "c\u0017\u0095§&\"¥}ºe"))
                {
                    videoPlaylistId = ExtractAfterPrefix(url);
                }
                else if (kind == Decode("`ORZ@^&d272", "Ýü\u0090\u00ADj\\"))
                {
                    videoPlaylistId = ExtractShortValue(url);
                }
                else if (kind == Decode("", "ò×ñ\nb\u00863<"))
                {
                    videoPlaylistId = ExtractShortValue(url);
                }
                else if (kind == Decode("", ""))
                {
                    videoPlaylistId = ExtractQueryValue(url);
                }

                return videoPlaylistId;
            }

            private static string ExtractAfterPrefix(string url)
            {
                string actChannelVideoPart = Sys.StringUtils.GetHost(url);
                string retValue = null;
                int startIndex = url
                                     .IndexOf(actChannelVideoPart, StringComparison.InvariantCultureIgnoreCase) + 9;
                int endIndex = url.IndexOf(
                    Decode("¢", "öxmÀ\u0014¥\u009D"), startIndex,
                    StringComparison.InvariantCultureIgnoreCase);
                if (endIndex != -1)
                {
                    retValue = url.Substring(startIndex, endIndex - startIndex);
                }
                else
                {
                    retValue = url.Substring(startIndex);
                }

                return retValue;
            }

            /// <summary>
            /// Finds a five-character marker and takes the text after it, up to the first of two
            /// delimiters or to the end. The value is kept only when IsAllDigits accepts it; no
            /// marker gives null.
            /// </summary>
            private static string ExtractQueryValue(string url)
            {
                string retValue = null;
                int startIndex = url.IndexOf(Decode("=yNE\0", "¿Ó¢ÜG"),
                    StringComparison.InvariantCultureIgnoreCase);
                if (startIndex != -1)
                {
                    // Adds the marker's length so the value starts right after it.
                    startIndex += 5;
                    int endIndex =
                        url.IndexOf(Decode("\u0090", "\u0019\u0087¢lÅõB;¯t"),
                            startIndex, StringComparison.InvariantCultureIgnoreCase);
                    // The second delimiter is searched only when the first is absent, so when both
                    // appear the first one wins, even if it lies further along.
                    if (endIndex == -1)
                    {
                        endIndex = url.IndexOf(Decode("\u0019", ""), startIndex,
                            StringComparison.InvariantCultureIgnoreCase);
                    }

                    if (endIndex != -1)
                    {
                        retValue = url.Substring(startIndex, endIndex - startIndex);
                    }
                    else
                    {
                        retValue = url.Substring(startIndex);
                    }

                    if (!Sys.StringUtils.IsAllDigits(retValue))
                    {
                        retValue = null;
                    }
                }

                return retValue;
            }

            /// <summary>
            /// Tries three three-character markers in order and uses the first one found. It takes
            /// the text after that marker up to a one-character delimiter or the end of the URL,
            /// and returns null when no marker is present. Unlike ExtractQueryValue, the value is
            /// not checked.
            /// </summary>
            private static string ExtractShortValue(string url)
            {
                string retValue = null;
                int startIndex = url.IndexOf(Decode("\u00ADï\u009D", "\u0091úú\u000BÞ\u0085ÅQ.êîÉ6"),
                    StringComparison.InvariantCultureIgnoreCase);
                if (startIndex == -1)
                {
                    startIndex = url.IndexOf(Decode("c%u", "r¯áHñ¼"),
                        StringComparison.InvariantCultureIgnoreCase);
                }

                if (startIndex == -1)
                {
                    startIndex = url.IndexOf(Decode("-d$", ""),
                        StringComparison.InvariantCultureIgnoreCase);
                }

                if (startIndex != -1)
                {
                    // All three markers are three characters long, so this skips whichever one
                    // matched.
                    startIndex += 3;
                    int endIndex = url.IndexOf(Decode("\u007F", "ìöJ+"),
                        startIndex, StringComparison.InvariantCultureIgnoreCase);
                    if (endIndex != -1)
                    {
                        retValue = url.Substring(startIndex, endIndex - startIndex);
                    }
                    else
                    {
                        retValue = url.Substring(startIndex);
                    }
                }

                return retValue;
            }

            /// <summary>
            /// The seed is the sum of the key's first four characters, wrapped to 16 bits by the
            /// char cast. Character i is XORed with (seed + 7 * i) % 255, because % binds tighter
            /// than ^. The key needs at least four characters, the output keeps the value's length,
            /// and applying the same call twice restores the input. With a seed of 100, index 2 is
            /// XORed with 114.
            /// </summary>
            private static string Decode(string value, string key)
            {
                char seed = (char)(key[0] + key[1] + key[2] + key[3]);
                char[] chars = value.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
                }

                return new string(chars);
            }

            /// <summary>
            /// Compared with the host in GetSectionName and also searched for in the lower-cased
            /// URL with a case-sensitive IndexOf, so that search only finds it if it has no
            /// upper-case letters.
            /// </summary>
            private static string SectionMarker = Decode(
                "\u0088sbfmEU\0VS.",
                "\\\\\u0001C43U3Û¨");

            /// <summary>
            /// Four section names whose first letter GetSectionName capitalises; matching against
            /// them is case-sensitive.
            /// </summary>
            private static readonly string[] KnownSections = new string[]
                {Decode("V*!6", ""), Decode("\u0011\u0003òåÿåû", "ßàRa\u0081\u0013ã#ÂU·"), Decode("\u0017ïóçóõÀËÅÑÐ¨¾", ""), Decode("^_2;.18\u0017", "")};

            /// <summary>
            /// Nine pairs read by both body readers: each even index holds a charset name as a
            /// server may send it, and the following odd index holds the name passed to
            /// Encoding.GetEncoding.
            /// </summary>
            private static readonly string[] CharsetAliases =
            {
                Decode("ÉÁ\u0089\u008Dóý", "%û\u009Dëù¦¬!ó"),
                Decode("íÈÆËÙÊ·æãëÕ×", "?²\u007F)ÒziÖú"),
                Decode("~T\u001A\0\u000Cq", "Mõ\u009D<å\u0090üJBY"),
                Decode("", ""),
                Decode("\u0002\u0018^DH¶", ""),
                Decode("", "ÑU*\u000F\u00ADG\u00993â¦"),
                Decode("", "FíÕ\u008DýK%ãÏD°`"),
                Decode("=86;\t\u001A\u0007V³»¥¤", "×S\u00A0~Tz\u001E¡(%\u00A0¼DÞ¢\u0083"),
                Decode("QIqu{a", "Àj'ß\u001A\u0018üºr©"),
                Decode("lKGTXI6abhT\\", "pyCí\u0005èd7"),
                Decode("¹\u0091ÙÝÃÈ", ""),
                Decode("ýøöûÉÚÇ\u0096óûåâ", "{ø0å\u0096Ö^&ï¶\u000Fº¦¢"),
                Decode("\u0011\t±µ»£", "\u0014_\u009F_'C³t"),
                Decode("\u008FiijzkP\u0007\0\n\np", "\u0007\u00947&6rÎ¸"),
                Decode("LF\u000Cv~e", ".\u0002Y¥\u000C\u008F©Ñò"),
                Decode("|{wDHYF\u0011rxdo", "\u00A0N1êL'g\"\u0095ù\u0002iI"),
                Decode("\u009Dv<&.\u001A", "þ\u0082K2¥\u001BÁp\u0007gK"),
                Decode("ÆÑÑ¢¢£¨ÏØÂÂÆ", "")
            };
        }
    }
}
