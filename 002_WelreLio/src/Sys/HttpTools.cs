/*
 * Fetches web pages through HttpWebRequest and works out a display title for a URL. The title
 * comes from a URL prefix, from site-specific rules for one host, from a meta tag or title element
 * in an HTML body, or from the URL's last path segment. The same charset-alias mapping is used to
 * read whole response bodies as text. Media ids are pulled out of URLs by string offsets chosen
 * per host. Most string constants are produced at run time by Unscramble, including those in the
 * static fields, which are filled when the type initializes.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelreLio.Sys {
	public static class HttpTools{
		#region HTTP REQUEST

		static readonly WelreLio.Sys.Logging.ILogger logger = WelreLio.Sys.Logging.LoggerFactory.GetLogger(Unscramble("@sGkBVW+b\0#\u0012F8\u0013\u001FÑÿûõÉÓÇÐÏ", ""));
		static string siteDomain = Unscramble("", "");
		/// <summary>
		/// Paths whose single segment is in this list get the capitalized section-style title in
		/// GetSiteTitle; others get the generic one-segment title.
		/// </summary>
		static string[] knownSections = new string[] {
			Unscramble("õËÆ×", "¿&)\u008Edp\u0088\u007F0Ønù(ÁVÃ"),
			Unscramble("cudwM[U", "f\u0014\u0097ó¬QÎä£\u0003¢q@5¬\u0019¢"),
			Unscramble("xJwn¹]Þ", "æX79Þn"),
			Unscramble("uzU^U\\':", "D$@o/-f\u00A0N]`")
		};
		/// <summary>
		/// Read as consecutive pairs: an even index holds a charset name a server may report, and
		/// the next index holds the name handed to Encoding.GetEncoding. The lookup loops step by
		/// two and read i + 1, so the array must keep an even length (currently nine pairs).
		/// </summary>
		static readonly string[] charsetAliases = new string[] {
			Unscramble("", " 3\u00A0«zcI\u008Ev"),
			Unscramble("ßÆØÙ«¼¡ôÑÕÛÅ", "ï(åª\u0097<H\u0084"),
			Unscramble("ÕÍõùçè", "¦>ûÕ\u0085ÌÃÏ\u000F"),
			Unscramble("", "Ã¢Ø2{\t²\u000F\u000B"),
			Unscramble("ÍÅ\u008Dñÿã", ""),
			Unscramble("", ""),
			Unscramble("\u0019ñ¹½£®", "[(\u0096`eV\u0096úõ"),
			Unscramble("", ""),
			Unscramble("", "dÝ¾\u0017¸ò%å\u0094"),
			Unscramble("", "\u008EZ²;o"),
			Unscramble("", "lì³\u008B76ß"),
			Unscramble("Ê\u00AD¥¶¶\u0097\u0094ÃÄÎ1>", "L¯'\u009A\u000F«XÜ¸"),
			Unscramble("ÖÌòøäî", ""),
			Unscramble("\\[W$(9&qRXDN", ""),
			Unscramble("±©ÑÕÛÂ", ""),
			Unscramble("À×«¨¼\u00AD\u0092ÅÞÄÈ2", "^\u001CmÏ"),
			Unscramble("(\"hRRV", ""),
			Unscramble("", "")
		};
		/// <summary>
		/// Returns null rather than throwing: when the URL does not yield an HttpWebRequest, or
		/// when creation or the request fails, for example on an error status, which HttpWebRequest
		/// raises as WebException. Both cases are logged. The caller owns a returned response and
		/// must close it.
		/// </summary>
		public static async Task<HttpWebResponse> GetResponseAsync(string url, int timeout){
			try
			{
				HttpWebRequest request = (WebRequest.Create(url) as HttpWebRequest);
				if(request == null){
					logger.Info(WelreLio.Sys.Logging.LogMessage.Create(Unscramble("", "«Òw×I["), url), 21);
					return null;
				}

				// Caps redirects at ten.
				request.MaximumAutomaticRedirections = 10;
				request.MaximumResponseHeadersLength = 4;
				request.Timeout = timeout;
				request.UserAgent = Unscramble("\u0013\n\u0016\u001A\u0016íé\u00A0£³\u0094\u008B\u009Aî©©ªº«\u0090Ê¿¬ 6>;,\u0018\nfQQpyo{\u001A_D^^ÄüãöÄÿÊÔö\u00AD¿ýìÓÐÀÆÊ$#YQtjb\u0019\u001C/#:=\u007F!\u0008\u0017\u0010í\u00A0°Ôö×ÃÞßîùüïóÔÅÂ×1(\\w{EY[\u0016uty{oU", "");
				// Only gzip bodies are decompressed transparently.
				request.AutomaticDecompression = DecompressionMethods.GZip;
				request.MaximumResponseHeadersLength = 16;
				return (HttpWebResponse)await request.GetResponseAsync();
			}
			catch (Exception ex)
			{
				logger.Info(WelreLio.Sys.Logging.LogMessage.Create(Unscramble("ãÕ×Þ²½¹¸°Å\u009E\u0092\u0093qlt7iMI]\u001A5:6?3\u0003K\u0006\u0016\u00A0ãáâòÏÅÐÜ\u009F³¿¸ÑÂÉ\u008BÇ\u0083\u000C-4`\u0013T", "myZe\u0085¤úíþ]E þÂ"), url, ex.Message), 37);
			}
			return null;
		}
		public static async Task<string> GetPageTitleAsync(string url, int timeout){
			if(url.StartsWith(Unscramble("|yvJY[\u0001", "w\u0093ÁD")))
				return url.Substring(7);
			if(GetSiteTitle(url) != null)
				return GetSiteTitle(url);
			HttpWebResponse response = await GetResponseAsync(url, timeout);
			// Only responses whose content type starts with the tested prefix are parsed; that
			// overload closes the response itself.
			if (response != null && response.ContentType.StartsWith(Unscramble("TBVA\u0013+><4", "j´Ó-rÊy®"))){
				return await GetPageTitleAsync(response);
			}
			// Non-HTML responses are closed here, since only the URL is used from now on.
			response?.Close();
			int slashIndex = url.LastIndexOf('/');
			if(slashIndex == url.Length - 1){
				url = url.Substring(0, slashIndex);
				slashIndex = url.LastIndexOf('/');
			}
			if(slashIndex == -1)
				return null;
			string lastSegment = url.Substring(slashIndex + 1);
			int dotIndex = lastSegment.LastIndexOf('.');
			if(dotIndex == -1)
				return lastSegment;
			return lastSegment.Substring(0, dotIndex);
		}
		/// <summary>
		/// Returns null unless the host equals siteDomain ignoring case. The path after the domain
		/// is split on '/', dropping empty parts. One segment yields either the section title with
		/// its first letter upper-cased, e.g. "news" becomes "News", or the generic one. More
		/// segments wrap only the first. Any exception while slicing is swallowed, leaving null.
		/// </summary>
		static string GetSiteTitle(string url){
			string title = null;
			if(StringUtils.GetHost(url).Equals(siteDomain, StringComparison.InvariantCultureIgnoreCase))
				try{
					string[] segments = url.Substring(
						url.ToLowerInvariant().IndexOf(siteDomain) + siteDomain.Length + 1)
					.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
					if(segments.Length == 1){
						if(knownSections.Contains(segments[0]))
							title = Unscramble("ÂêÍßÆÜ²ç", "{:ukZ£2üÈÁ") + segments[0][0].ToString().ToUpperInvariant() + segments[0].Substring(1);
						else
							title = Unscramble("ô", "¢´DíÞ\u0019Ñ") + segments[0];
					}
					else
						title = Unscramble("\u0012", "«¼«\u0098\u0097è~gwª") + segments[0] +
							Unscramble("\u0089äÀÛ\u00A0¸¶¾ÏÆÁ", "ÁH¿ß\u0096¾<\t");
				}catch{}
			return title;
		}
		/// <summary>
		/// Streams the body in 256-char reads and keeps the last three chunks as a sliding window
		/// of up to 768 chars. A marker split across a read boundary is therefore still found. It
		/// stops at the first meta or title match, preferring the meta value, then drains and
		/// closes the stream. The result is cleaned up, and empty or whitespace-only titles become
		/// null.
		/// </summary>
		public static async Task<string> GetPageTitleAsync(HttpWebResponse response){
			if(response != null){
				Stream stream = response.GetResponseStream();
				string charset = response.CharacterSet;
				// A charset starting with this prefix is replaced outright; otherwise it goes
				// through the alias pairs.
				if (charset.StartsWith(Unscramble("xzC%jñ", "­ÏðµçQU"), StringComparison.OrdinalIgnoreCase))
					charset = Unscramble("º¢»ÉÓ", "f5\u008D¦T\u0099ù");
				else
				{
					for (int i = 0; i < charsetAliases.Length; i += 2)
					{
						if (charsetAliases[i].Equals(charset, StringComparison.OrdinalIgnoreCase))
						{
							charset = charsetAliases[i + 1];
							break;
						}
					}
				}
				Encoding encoding;
				
				try
				{
					encoding = Encoding.GetEncoding(charset);
				}
				catch {
					logger.Warn(WelreLio.Sys.Logging.LogMessage.Create(Unscramble("\u0002*;5\u0005\u0003N\u0001\u0013£íôì¿ÃÃ×Ô¦\u00A0¾°þ", "±caÍ×\u0099\u008BÌ{nnqí9ó\u0091") + charset + Unscramble("ÊÍ\u0090\u009EekdtkOCS\u001B6&p\u0002\n#T", "ò\u008EÎ\u0096Æ")), 141);
					encoding = Encoding.UTF8;
				}
				StreamReader reader = new StreamReader(stream, encoding);
				char[] buffer = new char[256];
				string[] chunks = new string[3];
				chunks[0] = chunks[1] = chunks[2] = "";
				string htmlTitle = "";
				string metaTitle = "";
				bool metaTitleFound = false;
				int readCount = await reader.ReadAsync(buffer, 0, 256);
				while(readCount > 0){
					string chunk = new string(buffer, 0, readCount);
					chunks[0] = chunks[1];
					chunks[1] = chunks[2];
					chunks[2] = chunk;
					string window = chunks[0] + chunks[1] + chunks[2];
					string metaMarker = Unscramble("âñÛÖ¥¸³¶ãú\u0092¥{&éç\u008cËÁ´çÏêó®Ê", "\u001AÛÓësö");
					// The meta check runs first; while the window contains the meta marker, the
					// title-element regex is not tried on that pass.
					if(window.ToLower().Contains(metaMarker)){
						int position = window.IndexOf(metaMarker, StringComparison.OrdinalIgnoreCase) + metaMarker.Length;
						// Copying starts only once a quote followed by '>' is found after the
						// marker. That guarantees a quote inside the window, so the copy loop
						// below stops before running off the end.
						for (int i = position; i < window.Length - 1; i++)
							if(window[i] == '"' && window[i + 1] == '>'){
								metaTitleFound = true;
								break;
							}
						if(metaTitleFound){
							string value = "";
							while(window[position] != '"'){
								value += window[position];
								position++;
							}
							metaTitle = WebUtility.HtmlDecode(value);
							logger.Info(WelreLio.Sys.Logging.LogMessage.Create(Unscramble("6\tâéÿóù\u0084ßÛÍ¬¢îïü\u0098Ú\u008C", ""), metaTitle), 176);
							break;
						}
					}else if(window.ToLower().Contains(Unscramble("º¢àòÖÅÕ\u0089", "ÀÜy\t¹éðà"))){
						System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(
							window, Unscramble("\u001AY]O.,n\u007F\u0005;P.Q¨", "5\u007Fùw`r\u000Bv\u001FÜ"),
							RegexOptions.IgnoreCase);
						if (match.Success){
							// Group 1 of the regex is taken as the title text and HTML entities
							// are decoded.
							htmlTitle = WebUtility.HtmlDecode(match.Groups[1].Value);
							logger.Info(WelreLio.Sys.Logging.LogMessage.Create(Unscramble("ãÞ×Ú²¬´÷ª\u008C\u0098\u009F\u009F\"30l.X", "¾s\u0003q\u0017"), htmlTitle), 188);
							break;
						}
					}
					readCount = await reader.ReadAsync(buffer, 0, 256);
				}
				string title = metaTitleFound ? metaTitle : htmlTitle;
				// Draining the rest of the body before closing consumes the unread response.
				await reader.ReadToEndAsync();
				response.Close();
				reader.Close();
				
				if(title == null || title.Trim().Length == 0)
					return null;
				title = title.Replace(Unscramble("f", "InàÒaÞ.nÄ^"), "");
				title = title.Replace(Unscramble("y", "Ù³É<¸ÓZ¤Û¢\u0094#\u008féÌ¤ê$Ë´âÎ\u0094Ü<ïÕî\u008c£#"), "");
				title = title.Trim();
				// Keeps replacing while the tested string is still present, because one Replace
				// pass can leave new occurrences behind.
				while(title.Contains(Unscramble("X_", "Òù§\u0004®#¡4"))){
					title = title.Replace(Unscramble("¯¶", "a\u0019þ\u00165b\u000B¦eÄ;"), Unscramble("\u0006", ""));
				}
				return title;
			}
			return null;
		}
		/// <summary>
		/// Synchronous counterpart that reads the whole body in 4096-char blocks with the same
		/// charset handling and closes the response. It returns null only for a null response.
		/// </summary>
		public static string ReadResponseContent(HttpWebResponse response){
			if(response != null){
				Stream stream = response.GetResponseStream();
				string charset = response.CharacterSet;
				if (charset.StartsWith(Unscramble("XKP\u000B\u0015\u000C\u000E{d", "ÙÁÅaRVëã"), StringComparison.OrdinalIgnoreCase))
					charset = Unscramble("FN'ew", "¡é");
				else
				{
					for (int i = 0; i < charsetAliases.Length; i += 2)
					{
						if (charsetAliases[i].Equals(charset, StringComparison.OrdinalIgnoreCase))
						{
							charset = charsetAliases[i + 1];
							break;
						}
					}
				}
				Encoding encoding;
				try
				{
					encoding = Encoding.GetEncoding(charset);
				}
				catch
				{
					logger.Warn(WelreLio.Sys.Logging.LogMessage.Create(Unscramble("öÖ×©©·ú\u0095\u0087Ï\u0091\u0098q,vtBGK_S#k", "¯®ÛÞwª,]AhwçB") + charset + Unscramble("Ä»íûðç\u008aÅò»ùÔ,B", ".Á\u000FPß)\u001F")), 239);
					encoding = Encoding.UTF8;
				}
				StreamReader reader = new StreamReader(stream, encoding);
				// We have to Use A Text Reader
				int bufferSize = 4096;
				StringBuilder content = new System.Text.StringBuilder();
				char[] buffer = new char[bufferSize];
				int readCount = reader.Read(buffer, 0, bufferSize);
				while (readCount > 0)
				{
					content.Append(buffer, 0, readCount);
					readCount = reader.Read(buffer, 0, bufferSize);
				}
				reader.ReadToEnd();

				response.Close();
				reader.Close();
				return content.ToString();
			}
			return null;
		}
		/// <summary>
		/// Always sets domain to the URL's host. The id extractor is picked by exact,
		/// case-sensitive host comparison against four hosts; any other host returns null.
		/// </summary>
		public static string GetMediaId(string url, out string domain){
			domain = StringUtils.GetHost(url);
			string id = null;
			if(domain == Unscramble("\u0001\u0010óùáµÀÌ", "\u0085$áì?P\u008BØ1s"))
				id = ExtractShortLinkId(url);
			else if(domain == Unscramble("¹ö\u009d¡ÅÍË", "\u0080u\u0086ÙÚè©W"))
				id = ExtractPathId(url);
			else if(domain == Unscramble("\u0012\u001B\u0004TøçúâèÆÎ\u009CÚ¯ª", "X:åìõ¦\u0005¸4"))
				id = ExtractPathId(url);
			else if(domain == Unscramble("F^S #}9\u000E\u0005", "ü\u001E\u001Fõ"))
				id = ExtractParameterId(url);
			return id;
		}
		/// <summary>
		/// The id starts nine characters after where the host text begins in the URL; e.g. a host
		/// at index 8 gives start 17. It runs up to the delimiter, or to the end if there is none.
		/// </summary>
		static string ExtractShortLinkId(string url){
			string domain = StringUtils.GetHost(url);
			string id = null;
			int start = url.IndexOf(domain, StringComparison.InvariantCultureIgnoreCase) + 9;
			int end = url.IndexOf(Unscramble("T", "ð9|Ä\u0013ÖQ\u0015h"), start, StringComparison.InvariantCultureIgnoreCase);
			if(end != -1)
				id = url.Substring(start, end - start);
			else
				id = url.Substring(start);
			return id;
		}
		/// <summary>
		/// After the marker, five characters are skipped (marker at 30 means id starts at 35). The
		/// first delimiter is tried before the second, regardless of which comes earlier. Results
		/// that are not all digits become null.
		/// </summary>
		static string ExtractParameterId(string url){
			string id = null;
			int start = url.IndexOf(Unscramble("Ð²", "¿\u009D¿>ç\u00A0"), StringComparison.InvariantCultureIgnoreCase);
			if(start != -1)
			{
				start += 5;
				int end = url.IndexOf(Unscramble("à", "Ä\u008Ck#Ý\u008F"), start, StringComparison.InvariantCultureIgnoreCase);
				if(end == -1)
					end = url.IndexOf(Unscramble("\u007F", "ûó\u000CT·\u0004|û\u00A0{"), start, StringComparison.InvariantCultureIgnoreCase);
				if(end != -1)
					id = url.Substring(start, end - start);
				else
					id = url.Substring(start);
				if(!StringUtils.IsAllDigits(id))
					id = null;
			}
			return id;
		}
		/// <summary>
		/// The three markers are tried in order and the first one found wins; the id starts three
		/// characters after it and ends at the delimiter or the URL's end.
		/// </summary>
		static string ExtractPathId(string url){
			string id = null;
			int start = url.IndexOf(Unscramble("u'e", ""), StringComparison.InvariantCultureIgnoreCase);
			if(start == -1)
				start = url.IndexOf(Unscramble("D\u0004V", "J\u00AD@3"), StringComparison.InvariantCultureIgnoreCase);
			if(start == -1)
				start = url.IndexOf(Unscramble("\u0008C\u0001", "À²qIB"), StringComparison.InvariantCultureIgnoreCase);
			if(start != -1)
			{
				start += 3;
				int end = url.IndexOf(Unscramble("\u009F", "#|ÏJ¶\u0015\u0006Ñ"), start, StringComparison.InvariantCultureIgnoreCase);
				if(end != -1)
					id = url.Substring(start, end - start);
				else
					id = url.Substring(start);
			}
			return id;
		}
		/// <summary>
		/// Sums the first four key characters into a char seed, then XORs character i of text with
		/// (seed + 7i) mod 255. A seed of 400 gives masks 145, 152, 159 and so on. Applying it
		/// twice with the same key returns the input, since XOR with the same mask cancels.
		/// </summary>
		static string Unscramble(string text, string key)
		{
			char seed = (char)(key[0] + key[1] + key[2] + key[3]);
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
				chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
			return new string(chars);
		}
		#endregion
	}
}
