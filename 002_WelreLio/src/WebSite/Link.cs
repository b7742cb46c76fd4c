/*
 * Fetches web pages over HTTP and derives a short title for a link. toGetMetaTitle tries sources
 * in a fixed order: a 7-character URL prefix is stripped, a matching host gets a title built from
 * its path, an HTML response is scanned for a description or title, and otherwise the last path
 * segment without its extension is used. toGetResponse builds and sends the request, while
 * toReadDescription and toGetHttpPage decode a response with a charset looked up in the ENCODING
 * pair table and then close it, so that response cannot be read again.
 * getSiteLinkTitleWithoutProtocol picks one of three string parsers by host, and many string
 * constants pass through toOrigin before use.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using WelreLio.Sys.Logging;

namespace WelreLio.WebSite
{

    public static class Link
    {
        /// <summary>
        /// Created once when the type initializes; its name comes from toOrigin like the other
        /// constants.
        /// </summary>
        static readonly ILogger Log = LoggerFactory.GetLogger(toOrigin("ÅðúäßÕÒ¬ç\u0083®\u00ADË»\u0096\u0098W}y{wQEVI", "\u007F¹Zý8Q\u0095«sc"));

        /// <summary>
        /// Returns an open HttpWebResponse that the caller must close, or pass to toReadDescription
        /// or toGetHttpPage, which close it. Returns null when the URL yields no HttpWebRequest or
        /// any exception occurs, including a malformed URL, a timeout or an error status that
        /// GetResponse raises as WebException. timeout is in milliseconds.
        /// </summary>
        public static System.Net.HttpWebResponse toGetResponse(string url, int timeout)
        {
            try
            {
                WebRequest req = WebRequest.Create(url);
                var hRequest = req as HttpWebRequest;
                // The as-cast gives null for schemes that WebRequest.Create maps to other request
                // types; such URLs are logged and rejected.
                if (hRequest == null)
                {
                    Log.Info(LogMessage.Create(toOrigin("h\\M/$ 791\u0019\u001E+åôþúòÐÏ\u008B\u0098Ï´¢¶·\u0087\u0084Ð\u0093\u0091qcxtCMYYYe9!6kHO\rMù", "Õïgþ°\u000B-\r@"), new object[] { url }));
                    return null;
                }
                hRequest.MaximumAutomaticRedirections = 10;
                // MaximumResponseHeadersLength is measured in kilobytes, so a response whose
                // headers exceed 4 KB fails and ends in the catch block.
                hRequest.MaximumResponseHeadersLength = 4;

                hRequest.Timeout = timeout;

                // Only hosts containing this substring get the custom User-Agent and gzip
                // decompression; all other hosts use the defaults.
                if (req.RequestUri.Host.IndexOf(toOrigin("çû÷ËÂÊÜÒí©¾µ", "")) != -1)
                {
                    hRequest.UserAgent = toOrigin("nEKQS*,{nLYP_&´½¨ºíÁÁÃÅä³êï¿ÑÚÜÜE{buEpKWw*>~mlQCGM¢¡ÛßÊèà\u009F\u009A\u00AD¡¤³ý£\u008E\u0091\u0092n!/UuVD_\\or~{lMXGNN¨´\u00A0»ñÈÖÖÌ¬ãæéÖÆÜÀ", "\u007F¸+¿Zá>Ó):");
                    hRequest.AutomaticDecompression = DecompressionMethods.GZip;
                }

                return (HttpWebResponse)hRequest.GetResponse();
            }
            catch (Exception ex)
            {
                // Every failure becomes null after the URL and exception message are logged, so
                // callers cannot tell a timeout from a bad URL.
                Log.Info(LogMessage.Create(toOrigin("<++; w$=w$-,*0#Tg Mkbcbopwzwm\u007f\u007fivMwkxvwUZ\u007c`fifipl5:;@|Ro~ {'),&?/.c!1:9, * t#,/*4$:Counable:=`j;i ! ,(g;,3 2=rz=>('#`\"\"7*),68\u007bl\r 6w'/7r$4$21$=  ..76 \"r<$ -3  &?/$.g ", "3W\u0098»O\u0001\u001B)^æ"), new object[] { url, ex.Message }));
                return null;
            }
        }

        public static string toGetMetaTitle(string url, int timeout)
        {
            // URLs with this 7-character prefix skip the network entirely, and the title is
            // whatever follows the prefix.
            if (url.StartsWith(toOrigin("LIFZI+q", "¿bÐ.\u0010ÊR")))
            {
                return url.Substring(7);
            }
            // getSiteTitle runs twice when it succeeds; it only reads its input and fields, so the
            // second call gives the same result.
            if (getSiteTitle(url) != null)
            {
                return getSiteTitle(url);
            }
            var response = toGetResponse(url, timeout);
            // toReadDescription closes the response itself, which is why the response is closed
            // below only when this branch is not taken.
            if (response != null &&
                response.ContentType.StartsWith(toOrigin("èÆÒÅ\u0097×²\u00A0¸", ""))
                )
            {
                return toReadDescription(response);
            }
            if (response != null)
                response.Close();

            int lastSlash = url.LastIndexOf('/');
            if (lastSlash == url.Length - 1)
            {
                url = url.Substring(0, lastSlash);
                lastSlash = url.LastIndexOf('/');
            }
            if (lastSlash == -1)
                return null;
            string name = url.Substring(lastSlash + 1);
            int lastDot = name.LastIndexOf('.');
            if (lastDot == -1)
                return name;
            return name.Substring(0, lastDot);
        }
        /// <summary>
        /// Host that getSiteTitle compares against; it is also searched for in the lowercased URL,
        /// so that search only matches if this value is lowercase.
        /// </summary>
        static private string _siteName = toOrigin("", "þ³ô\u0018WK\u000F\\5");

        /// <summary>
        /// Case-sensitive list of single path segments that get the capitalized title form in
        /// getSiteTitle.
        /// </summary>
        static private string[] _commonSitesNames = new[] { toOrigin("\u00AD£¾¿", "e'Jî"), toOrigin("\u000E\n\tìèüð", "\u0002ÅÛÇêÊ"), toOrigin("\u0003\u001B\u000FëïùôÿÑÅÜÔ²", "\\ì\"\u0002&Îgs¹Æ"), toOrigin("yWR]\u00ff\u00fd\u00fa\u009B\u00c5\u00c5&dh]oahirjyDos-tYnH", "Â4ñæÝN[") };

        /// <summary>
        /// Returns null unless the URL's host equals _siteName, ignoring case. The text after the
        /// site name and one more character is split on '/' with empty entries dropped. One segment
        /// gives a prefix plus that segment, with its first letter capitalized if it is in
        /// _commonSitesNames; more segments give a prefix, the first segment and a suffix. Example:
        /// "a/b/" splits into ["a","b"], and only "a" is used.
        /// </summary>
        static private string getSiteTitle(string url)
        {
            string siteMetaTitle = null;
            if (Sys.StringUtils.GetHost(url).Equals(_siteName, StringComparison.InvariantCultureIgnoreCase))
            {
                // Any exception, including parts[0] when the path has no segments, is swallowed
                // and leaves the result null.
                try
                {
                    string[] parts = url.Substring(url.ToLowerInvariant().IndexOf(_siteName) + _siteName.Length + 1)
                        .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 1)
                    {
                        if (_commonSitesNames.Contains(parts[0]))
                            siteMetaTitle = toOrigin("òÚÝÏ¶¬¢÷", "") + parts[0][0].ToString().ToUpperInvariant() + parts[0].Substring(1);
                        else
                            siteMetaTitle = toOrigin("¼", "Ô5<¶³Â¬\u001AÍ¢\u008FÓúû\u0019") + parts[0];
                    }
                    else
                    {
                        siteMetaTitle = toOrigin("\u001C", "-ßXö\u001E\u001Fã") + parts[0] + toOrigin("", "J«»;\u0006Z");
                    }
                }
                catch
                {
                }
            }
            return siteMetaTitle;
        }

        /// <summary>
        /// Each character is XORed with (shift + 7*i) % 255, where shift is the sum of the key's
        /// first four characters. Example: if they sum to 300, character 0 is XORed with 45 and
        /// character 1 with 52. XOR is its own inverse, so applying this twice with the same key
        /// restores the text.
        /// </summary>
        static private string toOrigin(string text, string key)
        {
            char shift = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((shift + i * 7) % 255));
            }
            return new string(chars);
        }

        /// <summary>
        /// Reads the HTML body in 256-character chunks until a description or title is found, then
        /// drains and closes the response and cleans the text. Returns null for a null response or
        /// when the found text is blank.
        /// </summary>
        public static string toReadDescription(HttpWebResponse response)
        {
            if (response != null)
            {
                string mt = null;
                Stream stream = response.GetResponseStream();
                string charSet = response.CharacterSet;
                // A charset starting with this prefix is replaced outright. Otherwise ENCODING is
                // searched as name/replacement pairs at even/odd indexes, and the first
                // case-insensitive match is substituted; unmatched names pass through unchanged.
                if (charSet.StartsWith(toOrigin("s|prqqprsy~s0#../*.<=,*/`?<`\u00a3", ""), StringComparison.OrdinalIgnoreCase))
                {
                    charSet = toOrigin("K1*~b", " q\u00A0\u000C");
                }
                else
                {
                    for (int i = 0; i < ENCODING.Length; i += 2)
                    {
                        if (ENCODING[i].Equals(charSet, StringComparison.OrdinalIgnoreCase))
                        {
                            charSet = ENCODING[i + 1];
                            break;
                        }
                    }
                }

                 System.Text.Encoding ecdg;
                #pragma warning disable CA1031
                // GetEncoding throws on an unknown name; the body is then decoded as UTF-8 after a
                // warning.
                try
                {
                    ecdg =  System.Text.Encoding.GetEncoding(charSet);
                }
                catch
                {
                    Log.Warn(LogMessage.Create(toOrigin("×ùöÊÈÐ\u009B¶¦ð°»\u0091Ì\u0096\u0094aft~pB\u000C", "") + charSet + toOrigin("),w\u007FGIZZI-%5y\u0014\u0008N (Å²", ""), Array.Empty<object>()));
                    ecdg = Encoding.UTF8;
                }
                #pragma warning restore CA1031
                var reader = new StreamReader(stream, ecdg);
                var bufferSize = 256;
                // Sliding window of the last three chunks, so a marker split across a chunk
                // boundary still appears in the concatenation of up to 768 characters.
                var lineLower = new string[] {
                        "",
                        "",
                        ""
                };

                char[] buffer = new char[bufferSize];
                string line = "";
                string tempLine = "";
                bool isDescriptionStart = false;
                // Read returns the number of characters decoded; 0 means end of stream and ends
                // the loop.
                int bytes = reader.Read(buffer, 0, bufferSize);
                while (bytes > 0)
                {
                    var str = new string(buffer, 0, bytes);

                    // Shifts the window by one chunk, dropping the oldest and placing the newest
                    // last.
                    lineLower[0] = lineLower[1];
                    lineLower[1] = lineLower[2];
                    lineLower[2] = str;
                    string l = lineLower[0] + lineLower[1] + lineLower[2];

                    string metaName = "";

                    if (l.ToLower().Contains(metaName))
                    {
                        int index = l.IndexOf(metaName, StringComparison.OrdinalIgnoreCase) + metaName.Length;
                        // Looks for a quote immediately followed by '>' anywhere after the match;
                        // only then is the value taken as complete within the window.
                        for (int i = index; i < l.Length - 1; i++)
                        {
                            if (l[i] == '\"' && l[i + 1] == '>')
                            {
                                isDescriptionStart = true;
                                break;
                            }
                        }

                        if (isDescriptionStart)
                        {
                            string nl = "";
                            // Copies characters from just after the match up to the next quote.
                            // The scan above found a quote at or after index, so this loop stops
                            // inside l.
                            for (; l[index] != '\"'; index++)
                            {
                                nl += l[index];
                            }
                            tempLine = WebUtility.HtmlDecode(nl);
                            Log.Info(LogMessage.Create(toOrigin("Je~E[W]`3'!0\u0006JKX\u0004¶ð", "Úï\u00104\u0002hôðRL`\u0094UÇ"), new object[] { tempLine }));
                            break;
                        }

                        else
                        {
                            // Without a closing quote yet, the next chunk is read and the window
                            // is checked again.
                            bytes = reader.Read(buffer, 0, bufferSize);
                        }
                    }

                    else
                    {
                        // When the window contains this marker, a case-insensitive regex is tried,
                        // and its first capture group, HTML-decoded, becomes the title.
                        if (l.ToLower().Contains(toOrigin("Ç,~xlsC\u0013", "")))
                        {
                            var match = System.Text.RegularExpressions.Regex.Match(l, toOrigin("M\u000C\u0016òáñ¥\u008Aòî\u008Bãîå", ""), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                line = WebUtility.HtmlDecode(match.Groups[1].Value);
                                Log.Info(LogMessage.Create(toOrigin("`?>>9!\u00e2\u00ca\u00ec\u00de\u00e3\u00f9>>c>7'0=c*!07$\"'# \u00e0$ *\"\u00de\u0093\u009b\u00b9\u00aa", "å] }npé`\u0084"), new object[] { line }));
                                break;
                            }
                        }
                        // Reached when the marker is absent or the regex fails, so the loop
                        // advances by one chunk.
                        bytes = reader.Read(buffer, 0, bufferSize);
                    }
                }

                // A value found through the first branch takes priority over a regex title.
                mt = isDescriptionStart ? tempLine : line;

                // Drains the rest of the body before the response and reader are closed.
                reader.ReadToEnd();
                response.Close();
                reader.Close();

                if (mt == null || mt.Trim().Length == 0)
                    return null;

                // Removes two single characters and trims. The loop then keeps replacing a
                // two-character sequence while the checked sequence is still present, collapsing
                // runs.
                mt = mt.Replace(toOrigin("Ú", "×B\u0007¶\u001A_²\rO"), "");
                mt = mt.Replace(toOrigin("\u009B", "ßÕ\u0092I*3\u0091"), "");
                mt = mt.Trim();
                while (mt.Contains(toOrigin("÷þ", "Å4Ö\u0007")))
                    mt = mt.Replace(toOrigin("SZ", "¹Ó\u001FÆ7"), toOrigin("Ô", "'øôßÆ"));
                return mt;
            }
            return null;
        }

        /// <summary>
        /// Reads the whole body as one string in 4096-character chunks, with the same charset
        /// handling as toReadDescription, and then closes the response; a null response gives null.
        /// </summary>
        public static string toGetHttpPage(HttpWebResponse response)
        {
            if (response != null)
            {
                Stream stream = response.GetResponseStream();
                string charSet = response.CharacterSet;
                // Same prefix test, replacement and ENCODING pair lookup as in toReadDescription,
                // with its own constants.
                if (charSet.StartsWith(toOrigin("\u009A\u0089®Å×ÎÈ<!", ""), StringComparison.OrdinalIgnoreCase))
                    charSet = toOrigin(">&?M_", "ó3ÞE¢");
                else
                {
                    for (int i = 0; i < ENCODING.Length; i += 2)
                    {
                        if (ENCODING[i].Equals(charSet, StringComparison.OrdinalIgnoreCase))
                        {
                            charSet = ENCODING[i + 1];
                            break;
                        }
                    }
                }

                System.Text.Encoding ecdg;
                #pragma warning disable CA1031
                try
                {
                    ecdg = System.Text.Encoding.GetEncoding(charSet);
                }
                catch
                {
                    Log.Warn(LogMessage.Create(toOrigin("/*6<5.<5,>{>3\u00fc\u00f8\u00e7\u0010\u0014\u0088\u008a\u0084\u0084\u0091\u0001dga~|fKI\u0007O\u0017\r\r!? 6774=< p2:=-,\"j*&9563  8-46'r*/<905) #!<\u00a7\u009f#.7`gg ** } s|plw~ k{~|Xn\u007fTirtjlcmgow9q#={", "") + charSet + toOrigin("Z]àîôøÕËÚÜÒ¤ê¥·ÿ³¹²Ã", ""), Array.Empty<object>()));
                    ecdg = System.Text.Encoding.UTF8;
                }
                #pragma warning restore CA1031

                var reader = new StreamReader(stream, ecdg);
                var bufferSize = 4096;
                var sb = new StringBuilder();
                char[] buffer = new char[bufferSize];
                int bytes = reader.Read(buffer, 0, bufferSize);
                while (bytes > 0)
                {
                    sb.Append(buffer, 0, bytes);
                    bytes = reader.Read(buffer, 0, bufferSize);
                }

                reader.ReadToEnd();
                response.Close();
                reader.Close();
                return sb.ToString();
            }
            return null;
        }

        /// <summary>
        /// The out parameter always receives the link's host. The return value comes from the
        /// parser chosen by exact, case-sensitive comparison of that host, or is null for any other
        /// host.
        /// </summary>
        public static string getSiteLinkTitleWithoutProtocol(string linkToPage, out string siteLinkTitle)
        {
            siteLinkTitle = Sys.StringUtils.GetHost(linkToPage);
            string title = null;

            if (siteLinkTitle == toOrigin("x~fbYVY\u00c7\u00c3\u008d\u008d\u00e3\u00cb", "\n¸ÈÌ\u008A\u0097"))
            {
                title = getVKTitle(linkToPage);
            }
            else if (siteLinkTitle == toOrigin("$|~zI[[", ""))
            {
                title = getForumTitle(linkToPage);
            }
            else if (siteLinkTitle == toOrigin("ûýöÇÆ\u009EÔÑ¨", "l+j\u008Bè\u001D\u0087-zñõ§±SÒ"))
            {
                title = getOKTitle(linkToPage);
            }
            return title;
        }

        /// <summary>
        /// Receives the link itself. The title starts at the host's position plus 9 and runs to the
        /// first separator or the end. Example: a host found at index 8 gives a start of 17; a host
        /// not found gives -1 + 9 = 8.
        /// </summary>
        private static string getVKTitle(string html)
        {
            string siteTitle = Sys.StringUtils.GetHost(html);
            string title = null;
            int titleIndex = html.IndexOf(siteTitle, StringComparison.InvariantCultureIgnoreCase) + 9;
            int commaIndex = html.IndexOf(toOrigin("0", ""), titleIndex, StringComparison.InvariantCultureIgnoreCase);
            if (commaIndex != -1)
            {
                title = html.Substring(titleIndex, commaIndex - titleIndex);
            }
            else
            {
                title = html.Substring(titleIndex);
            }
            return title;
        }

        /// <summary>
        /// Finds a 5-character marker and takes the text after it. The text ends at the first
        /// separator, or at a second separator tried only when the first is absent, or at the end.
        /// It is kept only if it is all digits; otherwise null.
        /// </summary>
        private static string getOKTitle(string html)
        {
            string title = null;
            int titleIndex = html.IndexOf(toOrigin("Ófc~5", "Õ9á\rN'\njÔ\u0011"), StringComparison.InvariantCultureIgnoreCase);
            if (titleIndex != -1)
            {
                titleIndex += 5;
                int commaIndex = html.IndexOf(toOrigin("\u0016", "l³\u008C||Âºt"), titleIndex, StringComparison.InvariantCultureIgnoreCase);
                if (commaIndex == -1)
                    commaIndex = html.IndexOf(toOrigin("\u009C", "ÍÚHÂÊäx7\u007FÜ¥í"), titleIndex, StringComparison.InvariantCultureIgnoreCase);
                if (commaIndex != -1)
                {
                    title = html.Substring(titleIndex, commaIndex - titleIndex);
                }
                else
                {
                    title = html.Substring(titleIndex);
                }
                if (!Sys.StringUtils.IsAllDigits(title))
                    title = null;
            }
            return title;
        }

        /// <summary>
        /// Tries three markers in order and uses the first one found. The title starts 3 characters
        /// after it and ends at a separator or at the end of the string; it is null when no marker
        /// occurs.
        /// </summary>
        private static string getForumTitle(string html)
        {
            string title = null;
            int titleIndex = html.IndexOf(toOrigin("\u0083µ÷", "àäå\u0011pÎâpº"), StringComparison.InvariantCultureIgnoreCase);
            if (titleIndex == -1)
            {
                titleIndex = html.IndexOf(toOrigin(".~ ", "\"³Ï[)ÜL\u008EÚ½"), StringComparison.InvariantCultureIgnoreCase);
            }
            if (titleIndex == -1)
            {
                titleIndex = html.IndexOf(toOrigin("l'e", ""), StringComparison.InvariantCultureIgnoreCase);
            }
            if (titleIndex != -1)
            {
                titleIndex += 3;
                int commaIndex = html.IndexOf(toOrigin("½", ""), titleIndex, StringComparison.InvariantCultureIgnoreCase);
                if (commaIndex != -1)
                {
                    title = html.Substring(titleIndex, commaIndex - titleIndex);
                }
                else
                {
                    title = html.Substring(titleIndex);
                }
            }
            return title;
        }

        /// <summary>
        /// Nine name/replacement pairs: each even index holds a name matched against the response
        /// charset, and the next index holds the name passed to Encoding.GetEncoding. Only the two
        /// charset lookups read it.
        /// </summary>
        static private readonly string[] ENCODING = new string[] 
        {
            toOrigin("¢¸þäèÔ", ""),
            toOrigin("Z]U&&'$sT^FJ", "w\u00938éUn7ª\u008CÓ"),
            toOrigin("\u0018ò¸¢¢¯", "&=OÈïú\u000CÌÏ"),
            toOrigin("re}~N_\\\u001B\u000Cv~c", ">\u009CÆc.Æ#p*"),
            toOrigin("ÇÛ\u0083\u008Bõõ", ""),
            "mnt%",
            "mnt&",
            toOrigin("ÁÔª¯½®\u0093ÊßÇÉ7", ""),
            toOrigin("ay!%+\u0011", "ë¸%8f\u009D´ø\u009D"),
            toOrigin("ÏÖ¨©»¬\u0091ÄÁÅË2", "dFõ\u0018\u0088B"),
            toOrigin("tlp~", "\u0084Mº\u0094ªoi)L«"),
            toOrigin("ZZĀ", "ð0\u00135u\u001AlßF%w"),
            toOrigin("ÔÎôþæì", "\u0003U¬²H9Gí"),
            toOrigin("_ޞ@i@`a*<&QAֹ", "G7I0$\t\u008A"),
            toOrigin("¬¦ìÖÞÅ", ""),
            toOrigin("MT-8", "XgPE\u0082·dºàü"),
            toOrigin("f|\"(\u0014\u0010", "µÔü}\u000FW¦59\u009A¼"),
            toOrigin("DS/, !.IZ@L¸", "ßÅ«áOýÞF¤\u0018}\u0019")
        };

    }
}
