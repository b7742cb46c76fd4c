/*
 * Turns HTML into plain text in two passes. A character scan drops everything inside angle
 * brackets and replaces each ampersand run up to a semicolon with the text DecodeEntity gives for
 * it. The result is then split on newlines, each line trimmed, and runs of blank lines cut to one.
 * Strings used for comparing and wrapping entities are built at run time by DecryptString, and
 * null input returns null.
 */
using System;
using System.Net;
using System.Text;

namespace WelreLio.Scraping
{
	/// <summary>
	/// Main class used for scraping websites
	/// </summary>
	public class WebScraper
	{
		/// <summary>
		/// Returns only the readable text of article websites
		/// </summary>
		/// <param name="html">String containing HTML</param>
		public static string ExtractReadableText(string html)
		{
			if (html != null)
			{
				//Remove HTML tags and decode html
				StringBuilder result = new StringBuilder("");

				for (int i = 0; i < html.Length; i++)
				{
					char current = html[i];

					if (current == '<')
					{
						// Nested '<' raise the depth, so for "<a<b>>" it goes 1, 2, 1, 0 and the
						// scan stops on the last '>', which the outer loop then steps past.
						int depth = 1;

						i++;

						for (; i < html.Length; i++)
						{
							current = html[i];

							if (current == '>')
							{
								depth--;
							}
							else if (current == '<')
							{
								depth++;
							}

							if (depth == 0)
							{
								break;
							}
						}
					}
					else if (current == '&')
					{
						StringBuilder entity = new StringBuilder("");

						i++;
						int entityStart = i;

						// Without a semicolon the rest of the input becomes the entity.
						for (; i < html.Length; i++)
						{
							current = html[i];

							if (current == ';')
							{
								break;
							}
							else
							{
								entity.Append(current);
							}
						}

						//Decode html and append
						string key = DecodeEntity(entity.ToString());

						// For one particular decoded value, the next semicolon-terminated run is
						// decoded too and, if recognised, replaces it, with i moved onto that
						// run's semicolon.
						if (key == DecryptString("e", "øæ°²1eí"))
						{
							StringBuilder nextEntity = new StringBuilder("");

							int position = (i + 1);

							for (; position < html.Length; position++)
							{
								current = html[position];

								if (current == ';')
								{
									break;
								}
								else
								{
									nextEntity.Append(current);
								}
							}

							var key2 = DecodeEntity(nextEntity.ToString());

							// DecodeEntity returns its wrapped input unchanged when HtmlDecode
							// does not know it, so this comparison detects an unknown entity.
							if (key2.Length > 0 && key2 != DecryptString("\u0086", "Pº/fYö") + nextEntity + DecryptString("u", "=X6\u0082Y(º©«"))
							{
								key = key2;
								i = position;
							}
						}
						else if (key.Length == 0)
						{
							key = DecryptString("\u0082", "");
						}
						else if (key == DecryptString("\u0086", "Pº/fYö") + entity + DecryptString("u", "=X6\u0082Y(º©«"))
						{
							// no entity: keep the '&' and read on after it
							key = "&";
							// Minus one because the outer loop's increment brings i to
							// entityStart.
							i = entityStart - 1;
						}

						result.Append(key);
					}
					else
					{
						result.Append(current);
					}
				}

				//If more than 1 subsequent line endings appear remove 1

				string[] lines = result.ToString().Split('\n');
				result = new StringBuilder("");
				// Only the first of consecutive blank lines is kept.
				bool previousEmpty = false;
				for (int i3 = 0; i3 < lines.Length; i3++)
				{
					if (lines[i3].Trim().Length == 0)
					{
						if (previousEmpty == true)
						{
							continue;
						}
						else
						{
							previousEmpty = true;
						}
					}
					else
					{
						previousEmpty = false;
					}

					result.Append(lines[i3].Trim() + DecryptString("¤", ""));
				}

				return result.ToString().Trim();
			}
			else
			{
				return null;
			}
		}

		private static string DecodeEntity(string entity)
		{
			if (entity.StartsWith(DecryptString("\r", "ÝÆ!hý{¶3")))
			{
				int c = 0;
				// A second character of x or X selects hex parsing from index 2, otherwise decimal
				// from index 1; a failed parse yields an empty string.
				if ((entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out c) : int.TryParse(entity.Substring(1), out c)) == false)
				{
					return "";
				}
				// Code points above 0xFFFF, such as 0x1F600, become a surrogate pair.
				return (c > 0xFFFF && c <= 0x10FFFF ? char.ConvertFromUtf32(c) : ((char)c).ToString());
			}
			else
			{
				return WebUtility.HtmlDecode(DecryptString("\u0086", "Pº/fYö") + entity + DecryptString("u", "=X6\u0082Y(º©«"));
			}
		}

		private static string DecryptString(string data, string key)
		{
			char seed = (char)(key[0] + key[1] + key[2] + key[3]);

			char[] chars = data.ToCharArray();

			for (int i = 0; i < chars.Length; i++)
			{
				// Each character is XORed with (seed + 7i) % 255, where seed sums the key's first
				// four characters; for seed 100 the third character uses 114, and a second run
				// with the same key restores the input.
				chars[i] = (char)(chars[i] ^ ((seed + (i * 7)) % 255));
			}

			return new string(chars);
		}
	}
}
