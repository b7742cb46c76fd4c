/*
 * A static grab-bag of text, file and URL helpers that share one private decoder and a few lazily
 * built lookup tables. Nearly every literal string, pattern and format is stored encoded and
 * passed through Unscramble when the static fields initialise or at the point of use. The
 * natural-sort path runs CompareNatural, then RemoveNumberPrefix, ReplaceNumberSeparators,
 * InsertTokenBreaks and CompareTokens, and NaturalStringComparer exposes it as an IComparer.
 * FoldCase and ReplaceNumberSeparators each build their table on first use and then only read it.
 * The other members are independent checks and conversions for languages, file names, directories,
 * URLs, e-mail addresses, dates, hashes and emoji code points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using WelreLio.Sys;
using WelreLio.Sys.Logging;

#nullable enable

namespace WelreLio.Sys;

/// <summary>
/// Holds only static members, so every table and decoded string is shared by all callers in the
/// process.
/// </summary>
public static class StringUtils
{
   /// <summary>
   /// Logger used by GetHost to report URLs from which no host could be taken.
   /// </summary>
   private static readonly ILogger Log = LogManager.GetLogger(Unscramble("\u0084¿»§\u009E\u0092\u0093l'Cnm\u000ByGS-;", ""));
   /// <summary>
   /// DateTimeOffset.FromUnixTimeSeconds(0).UtcDateTime is 1970-01-01 00:00:00 with Kind set to
   /// Utc, so it satisfies the Utc check in FormatUtcDate.
   /// </summary>
   public static readonly DateTime UnixEpoch = DateTimeOffset.FromUnixTimeSeconds(0L).UtcDateTime;
   public static readonly string DefaultCode = Unscramble("", "\u0097+ik");
   /// <summary>
   /// Sentinel that GetBestLanguage treats like null: both make it fall back to the current
   /// culture's name.
   /// </summary>
   public static readonly string AutoLanguage = Unscramble("", "\u001EÉH\u0017;ÁQ¯");
   /// <summary>
   /// Names compared against the upper-cased result in ToSafeFileName; a match gets a suffix
   /// appended so the name no longer equals the reserved one.
   /// </summary>
   private static readonly string[] ReservedFileNames = {
    Unscramble("çäü", ""),
    Unscramble("\u0082\u008B®", ""),
    Unscramble("®£¥", ""),
    Unscramble("¸¨I", ""),
    Unscramble("±¶L9", "F±ö\u0004BþñnH"),
    Unscramble("\u0097\u0094¯Û", "Åü±`\u008BU¾"),
    Unscramble(".;6±", ""),
    Unscramble(")>5K", ""),
    Unscramble("áæý\u0082", "cô$&¶"),
    Unscramble("fc~\u000C", "Mýá÷aüz"),
    Unscramble("\u0010\u0015,_", ""),
    Unscramble("åâù\u0083", "\\üRúÙ©Ây"),
    Unscramble("Zoj\u0017", "ÃéH#¨í{\u008DP"),
    Unscramble("mx{\u0007", "B\r?\u0092zQ³"),
    Unscramble("\u001258A", ">\u000Bî&û\\ÕÑ\u000F\u007Fêþ"),
    Unscramble("äÿâ\u008E", "Ü\u0090Ìn\u0097ò¨gW"),
    Unscramble("", "*!{\u000B2kôc\u0098/\u0017\u00933ã"),
    Unscramble("5ÐÓ»", "hD%§\u0083ë"),
    Unscramble("îùä\u0081", "5\u0092nl\u0081^¶b"),
    Unscramble("\u009A\u008D°Ü", "T\u007FY©Õed\u0085"),
    Unscramble("lwz\r", "#¯VöÉØ¿\u00ADÓ"),
    Unscramble("", "æñ\u007Ftþ/Ài\u009D5"),
    Unscramble("", "|\r\u0001\u00AD_ÞýÎ¥")
   };
   /// <summary>
   /// Compiled once and shared by IsValidEmail and the mail-style branch of IsUrl.
   /// </summary>
   private static readonly Regex EmailRegex = new Regex(Unscramble(
    "UIFa\ntT\u00119z|ar:F(\\ß¢¸Ë°þóò\u0097\u009B©â¬íÉÒß¤*!%VFe\u0006hXm=~xeN7ZP#¨ÖÕ¶øÈ\u009DÍ\u008Eèõþ\u0087ÊÁÅÞ¡+WR7{I\u0002L`?y~$IC",
    "\u0018®\t;P\u00AD5\u007Fì7")
   );
   public static readonly char[] WordSeparators = {
    ' ', '\r', '\n', '`', '‘', '’', '“', '”', '.', '_', '/', '\\', '=', '+', '&', '#', '^', '*', '?', '(', ')', '~', '|', '[', ']', '{', '}', ';', ':', '<', '>', ',', '!', '@', '$', '%', '"', '\''
   };
   /// <summary>
   /// Fixed at false, so CompareTokens always takes its else branch, where tokens starting with a
   /// digit sort after pure numbers.
   /// </summary>
   private static readonly bool NumbersFirst = false;
   /// <summary>
   /// Lookup indexed by character code; it stays null until ReplaceNumberSeparators first calls
   /// InitNumberSeparatorFlags.
   /// </summary>
   private static bool[]? _numberSeparatorFlags;
   /// <summary>
   /// Per-character replacement table built by InitFoldMap on the first FoldCase call.
   /// </summary>
   private static char[]? _foldMap;
   /// <summary>
   /// Each character in this string becomes a true entry in _numberSeparatorFlags.
   /// </summary>
   private static string _numberSeparatorChars = Unscramble("", "úà7ãC\u0008¤E%KSß");
   private static readonly string SpecialChars = Unscramble("þBÑZ¤(ƭ6ơ\n", "ã´d)\u0086\tÎµ$Z©ö");
   /// <summary>
   /// Read by InitFoldMap as consecutive (from, to) character pairs, so the concatenated length
   /// must stay even or the i + 1 read runs past the end.
   /// </summary>
   private static readonly string FoldPairs = string.Concat(
    Unscramble("xþGÌVÚ!¨4¶9\u0086\u0004\u0096\u0013gãuü{ÉEÞS¯!\u00A0?", "½Zò\u008D\u0018±CR£ü¾À"),
    Unscramble("}ðjÌ[ßDÑ1£&µ\u0017\u0087\u0016\u0083\u0007p÷fæTÕVÈ_»2", ""),
    Unscramble("Ŵ\u001DƀëƔùƘÅƤ×ư¡Ǆ³ǘºǴ\u0088Ǡ\u009Fėlćrć@ķVħ&ŗ(ŷ:Ň\u000Cŗ\u0011Ƨï", "j9\u009E3¡>ÃQ;"),
    Unscramble("ń\u001DŐëƤùƸ÷ƔÅƀÓǴ¢Ǹ½ǥ\u008FǑ\u009EǅmĶcŖqŦGŶWĆ)Ć;ĕ\rġ\u001Fĵ\u0010", "w(Þî±³\u0098"),
    Unscramble("Ư\u0088ƿ\u009AƯkŞ`ŎRž\\ŮOĞ9Ď+ľ\u0015Ď\0ĞöǮäǾëǎÙǞÏư½Ƽ£ƨ\u0093Ɯ\u008BƁxŲu", "7\u00025rIèOä¤\u009D\nÄ"),
    Unscramble(
     "Ǥåǘ×ĦÝţ¦Š¢Đ\u0084ļ\u009AĨmǝeǁkǽYǩOƝ=ƴ7Ȅ\u0016χ\u0013ϔå̩æ̺õͯÅͼÁ̯¯", ""
    )
   );
   /// <summary>
   /// Shared comparer instance for sorting calls that need an IComparer rather than the
   /// CompareNatural method.
   /// </summary>
   public static readonly NaturalStringComparer NaturalComparer = new NaturalStringComparer();
   /// <summary>
   /// ToSafeFileName uses this set by default and StrictInvalidNameChars when strict is true.
   /// </summary>
   private static readonly string InvalidNameChars = Unscramble("", "Ä|ø\u0004Ï*zN\u0085");
   private static readonly string StrictInvalidNameChars = Unscramble("¡?&,&\u001FT\r", "\r\u0014Ó\tÂmðköW");
   /// <summary>
   /// Characters that EncodeUrl copies unencoded and that strict IsUrl accepts after the scheme.
   /// </summary>
   private static readonly string SafeUrlChars = string.Concat(Unscramble("", ""), Unscramble("¯", "\u0092f9XX\u001F¶"));
   /// <summary>
   /// Extra characters that only strict IsUrl accepts in addition to SafeUrlChars.
   /// </summary>
   private static readonly string ExtraUrlChars = Unscramble("\u0084¤\u009BÍ", "£hq[\u001F");
   /// <summary>
   /// A URL that starts with any of these prefixes makes IsUrl return true before any scheme or
   /// character checks.
   /// </summary>
   private static readonly string[] UrlPrefixes = {
    Unscramble("", "\u0096Î\u0006Z"),
    Unscramble("", "Lc\u00ADuá^\r-\u0099¦¬¯C@\u008B}"),
    Unscramble("ÜÔ¤¦\u00A0¢¸Þ", " lKÛ£nèænÏ")
   };

   /// <summary>
   /// Picks a language from supported: an exact match returns at once, otherwise the last scanned
   /// entry whose first two characters match wins, otherwise defaultLanguage. For example,
   /// requested "en-GB" against entries "en-US" and "fr-FR" gives "en-US". A null or AutoLanguage
   /// request uses CultureInfo.CurrentCulture.Name, and an empty culture name falls back to
   /// defaultLanguage before matching.
   /// </summary>
   public static string GetBestLanguage(string requested, List<string> supported, string defaultLanguage)
   {
      var language = requested == AutoLanguage || requested == null ? CultureInfo.CurrentCulture.Name : requested;
      if (language == "")
      {
         language = defaultLanguage;
      }

      string closeMatch = null;
      for (int i = 1; i < supported.Count; i++)
      {
         if (supported[i] == language)
         {
            return language;
         }

         if (supported[i]
               .Substring(0, 2) ==
             language.Substring(0, 2))
         {
            closeMatch = supported[i];
         }
      }

      if (closeMatch == null)
      {
         return defaultLanguage;
      }

      return closeMatch;
   }

   public static bool IsBlank(string text) { return string.IsNullOrWhiteSpace(text); }

   /// <summary>
   /// Decodes by XOR: the seed is the sum of the first four characters of key, and character i is
   /// XORed with (seed + 7 * i) % 255. XOR is its own inverse, so the same call both encodes and
   /// decodes, and the result always has the same length as text.
   /// </summary>
   private static string Unscramble(string text, string key)
   {
      var seed = (char)(key[0] +
                        key[1] +
                        key[2] +
                        key[3]);

      var chars = text.ToCharArray();
      for (int i = 0; i < chars.Length; i++)
      {
         chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
      }

      return new string(chars);
   }

   /// <summary>
   /// Blank input gives "". Only space, newline and carriage return split words, and '†' is first
   /// turned into a space. For example, "  hello world" gives "hello", while "a\tb" is returned
   /// whole because tab is not a separator here.
   /// </summary>
   public static string GetFirstWord(string text)
   {
      if (IsBlank(text))
      {
         return "";
      }

      text = text.Trim();
      text = text.Replace('†', ' ');
      // Fast path that returns the trimmed text without allocating a split array when no separator
      // is present.
      if (text.IndexOfAny(new[] { ' ', '\n', '\r' }) < 0)
      {
         return text;
      }

      string[] words = text.Split(
       new[] { ' ', '\n', '\r'
       }, StringSplitOptions.RemoveEmptyEntries
      );
      if (words.Length < 1)
      {
         return "";
      }

      return words[0];
   }

   /// <summary>
   /// Returns null rather than text for both null and zero, so callers can test for "nothing to
   /// show". Negative numbers go through the prefix-and-format branch like any count above one.
   /// </summary>
   public static string FormatCount(int? count)
   {
      if (count is null or 0)
      {
         return null;
      }

      if (count is 1)
      {
         return Unscramble("", "\u00826 +±ý");
      }

      var prefix = Unscramble("\u001B", "uwÖtÞÁî\u0010±");
      return
         prefix +
         count.Value.ToString(Unscramble("ñ¨", ""));
   }

   /// <summary>
   /// Input over 1000 characters always counts as rich, without scanning it. Shorter text is
   /// lower-cased once and then counts as rich if it has a tag, the special marker, or any visible
   /// character left after StripBoilerplate.
   /// </summary>
   public static bool NeedsRichFormatting(string text)
   {
      if (text == null)
      {
         return false;
      }

      if (text.Length > 1000)
      {
         return true;
      }

      text = text.ToLower();
      if (!ContainsFormattingTags(text) &&
          !ContainsSpecialMarker(text) &&
          !
          HasVisibleContent(StripBoilerplate(
           text))
         )
      {
         return false;
      }

      return true;
   }

   /// <summary>
   /// Six substring probes on text that the caller has already lower-cased; the first hit returns
   /// true. String.IndexOf(string) without a comparison argument compares culture-sensitively.
   /// </summary>
   private static bool ContainsFormattingTags(string text)
   {
      if (text.IndexOf(
           Unscramble("Ñ\u009D\u0096d", "\u001F×:¼á)¦Å\\")
          ) !=
          -1)
      {
         return true;
      }

      if (text.IndexOf(
           Unscramble("\u0019CQP$+;", "\u008Fñ¿ã\u0010N")
          ) !=
          -1)
      {
         return true;
      }

      if (text.IndexOf(
           Unscramble("\u009CÂÃ×Ù§", "âÊ×\u001BÃÑsÖ¿")
          ) !=
          -1)
      {
         return true;
      }

      if (text.IndexOf(
           Unscramble("", "æhî\u0012\u007F¦÷")
          ) !=
          -1)
      {
         return true;
      }

      if (text.IndexOf(
           Unscramble("", "\u0082@MSU^¡\u0015¦")
          ) !=
          -1)
      {
         return true;
      }

      if (text.IndexOf(
           Unscramble("ü®¨§½\u008E\u008F", "")
          ) !=
          -1)
      {
         return true;
      }

      return false;
   }

   /// <summary>
   /// Returns true as soon as one character is not space, newline, carriage return, tab or no-break
   /// space; null and whitespace-only text give false.
   /// </summary>
   private static bool HasVisibleContent(string text)
   {
      if (text == null)
      {
         return false;
      }

      text = text.Trim();
      int length = text.Length;
      var chars = text.ToCharArray();
      for (int i = 0; i < length; i++)
      {
         var c = chars[i];
         if (c != ' ' &&
             c != '\n' &&
             c != '\r' &&
             c != '\t' &&
             c != '\u00a0')
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Applies a fixed chain of literal and regex replacements, each working on the output of the
   /// one before, so reordering the steps changes what survives. Any exception anywhere in the
   /// chain discards the partial work and returns the input unchanged.
   /// </summary>
   private static string StripBoilerplate(string text)
   {
      try
      {
         string result = text.Replace(
          Unscramble("é", ""), Unscramble("#", "zÄIzA\u0096")
         );

         result = result.Replace(
          Unscramble("|", "ï\u001D&CSÖ[¯«"),
          Unscramble("\u007F", "f´,\u0018ó·\u00A0ÐT")
         );

         result = result.Replace(
          Unscramble("{", "_á\u0094\u009C1ñ£ä"), string.Empty
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u008B\u0092\u0099àçîõüÃÊÙØ),", "Ýgß\u0086·¾¶_õÖý)\u0099\u0017"
          ),
          Unscramble("\u008F", "\u0011\u0007é\u00ADo©MôQg×")
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "éð÷þÅÌÓÚ\"),?>\u000C\u0006[_ ,g\r\u0003Z6[S¾", "¹`ÅéF.ä\u001E¯"
          ),
          Unscramble(")tFKU\u0006", ""),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "#*18?\u0006\r\u0014\u001Bbal\u007F~LF[U¨\u00A0¯¿·ÌÎÓÝèççÿâÊ", ""
          ),
          Unscramble("OUéíîò£", "X8\u0014Î\u0097T½"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u0017z%1:\u0006WYYT\u00AD°¼òÄÉË\u0088\u0094", "»Þñ²G1}v³ð"
          ),
          string.Empty,
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result, Unscramble("", "Þ$\u0013IãdÎ"),
          Unscramble("", "ÔË¼\u009A\u0081ÑìF"), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "¸¿\u0086\u008D\u0094\u009Bâéð÷öÙÄÓÓ(!?>6\u0005\u0005\u0019I\":&&)LK[S¾®",
           "©PRL\u0080Ç\u009F"
          ),
          Unscramble("", "}§\u00039``÷"), RegexOptions.IgnoreCase
         );

         // The pattern and the replacement here are both decoded at run time, so the step's effect
         // depends entirely on those decoded values.
         result = Regex.Replace(
          result, Unscramble("", ""), string.Empty,
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "¿y*\nb\u009Aú"
          ),
          Unscramble("\u001EZDNR r", "½ÜµÑ\u008C\\"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "±¸¿\u0086\u008D\u0094\u009BâéðÿâÍÌÚÐ*&9?>\u000C\u0006@N8$*~}MALP",
           "Y¸ _E\\_"
          ),
          Unscramble("KQöøêöÄ\u0096", "g\"4¹\u0098Y"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u001C\u00071=);;[E]P©´\u00A0åéÝÇ×\u0087é", "³\u0011uù\u0087"
          ),
          string.Empty,
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble("", ""),
          Unscramble("\u000B", "ÌrÓî7êÒ\u008F."), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "lszAHOV]¤«®±\u0080\u008E\u0084×Îëêøòá", ""
          ),
          Unscramble("0", ""), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "#\u0005\u0097çv¯5F6Ëé¾+øô\u0097"
          ),
          Unscramble("\"", "¨¼ãå\u008B»ºÜ\u0086[î|"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "MT[¢©°·¾\u0085\u008C\u008F\u0092ááå²´\u0092Ã©§?U&<#", ""
          ),
          Unscramble("#8", "\u008A\u001B{\r\u008F~¤g@"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u0003\n\u0011\u0018\u001Ffmt{BUXWW¯øá²úö\u0091ë\u0094îõ",
           "ê\u001BÎNÑ9a\u008E"
          ),
          Unscramble("éæ", "Vx\u0090\u0085º"), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "Ð\u0087í\u0017Âl"
          ),
          Unscramble("ùö", ""),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u009FæíôûÂÉÐ×Þ:VJ%\u007F\u0003\u000E", ""
          ),
          string.Empty,
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "\u008B\u000Eß\u00A0Å2Þ"
          ),
          Unscramble("(", ""),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u009AáèïöýÄËÒÙ'jzzq\u001F", "¥Úz¿ªQ»"
          ),
          Unscramble("N_\\", ""),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "D\u0008ÛM«p\u0094ôåß"
          ),
          Unscramble("ß", "~Õ!n`"), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "\u009F*££´\u000Fãý"
          ),
          Unscramble("m", ""),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "Gjën\u009EÌ5u\u000Câ"
          ),
          Unscramble("¦áñ\u008A", "måÅu0có"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u009DäëòùÀÇÎÕÜ\"m`xSK\u0015", ""
          ),
          Unscramble(
           "Ñ", "°Ôl\rª#à5\u00AD¼\u0013HÓ\u0083\u009CX"
          ),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "åìóúÁÈÏÖÝ%*\u007Fn\u001A", ""
          ),
          Unscramble("\u0098", ""),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u009Bâéð÷þÅÌÓÚ$nd,", "BEÆm¹\u001Bnj\u009B"
          ),
          Unscramble("1", ""),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "úÁÈÏÖÝ%,3:\u0007K@FD\u007F", "g\u0010,7IM/¯\u0002\u000C"
          ),
          Unscramble("\u0011#n", "á°[Ké-"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "zAHOV]¤«²¹\u0086ÕËÒ\u0087", "÷¥@|\\m\u000BY\u008C"
          ),
          Unscramble("¾ï\u008D", "\u00140ýTÏ&\u0018"),
          RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "ùÀÇÎÕÜ$+29\u0006\u000F\0N\u000Eo|,qd", "ö¼PÕÅ{"
          ),
          string.Empty,
          RegexOptions.IgnoreCase
         );

         result = result.Replace(
          Unscramble("L", "óNu\u008E¹{"),
          Unscramble("a", "øå4Y\u0084")
         );

         result = Regex.Replace(
          result, Unscramble("ëÇøðÿÏÆÜö*", "Õ»Îc.îm'aÃ¥\nMÅ\u001C"),
          Unscramble("\";", ""), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u0013K`xwwNDzS", "ÑV³_\u0018t°\u0005"
          ),
          Unscramble("\u001C\u0015", ""), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble("ûÓÈÀÏßÖ-\u0001:", "§\u0014ê-\u009Bhk\u000Bh"),
          Unscramble(")*", ""), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "\u0018:\u0017mlzqIaF", ""
          ),
          Unscramble("&;", "îÎP\u001D$"), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "", "Û^t^\u0095z"
          ),
          Unscramble("Òë", ""), RegexOptions.IgnoreCase
         );

         result = Regex.Replace(
          result,
          Unscramble(
           "lF{qiNE", "N5¬\u0014Î¬"
          ),
          Unscramble("`}", "GÝ)\u001F¬êÀ"),
          RegexOptions.IgnoreCase
         );

         // This pair of tokens grows by one character per loop pass, so each pass replaces a
         // longer opening and closing sequence.
         string open = Unscramble("=:3", "Á°Ôè}");
         string close = Unscramble("'<5JC", "");

         // The bound re-reads result.Length on every pass, and the replacements change that
         // length, so the number of passes follows the text as it shrinks or grows.
         for (int i = 0; i < result.Length; i++)
         {
            result = result.Replace(open, Unscramble("ÁÞ", ""));
            result = result.Replace(
             close, Unscramble("HAF_", "\u0008õ6\r\u008C÷")
            );

            open +=
                Unscramble("ì", "£´&cÍ\u008F");
            close +=
                Unscramble("û", "(nÙ\u0082ô~i\u001Aã");
         }

         return result;
      }
      catch
      {
         return text;
      }
   }

   private static bool ContainsSpecialMarker(string text)
   {
      return
         text.IndexOf(
          Unscramble("\u001AYUY.,", "\u009C§\u009DDÇÅl§es")
         ) >=
         0;
   }

   /// <summary>
   /// char.IsDigit accepts any Unicode decimal digit, not only 0-9. An empty string returns true
   /// because the loop never runs, and null throws.
   /// </summary>
   public static bool IsAllDigits(string text)
   {
      string value = text;
      for (int
           i = 0;
           i < value.Length;
           i++)
      {
         if (!char.IsDigit(value[i]))
         {
            return false;
         }
      }

      return true;
   }

   /// <summary>
   /// The table is sized by char.MaxValue and indexed directly by character code, so lookups need
   /// no hashing.
   /// </summary>
   private static void InitNumberSeparatorFlags()
   {
      _numberSeparatorFlags = new bool[char.MaxValue];
      for (int i = 0; i < _numberSeparatorChars.Length; i++)
      {
         _numberSeparatorFlags[_numberSeparatorChars[i]] = true;
      }
   }

   /// <summary>
   /// Builds the table in layers, each overriding the one before: identity, then each code's
   /// lower-case form, then every FoldPairs source, then the upper-case form of every source. For
   /// example, a pair (X, y) makes both X and ToUpperChar(X) fold to y, whatever plain lower-casing
   /// would give.
   /// </summary>
   private static void InitFoldMap()
   {
      _foldMap = new char[char.MaxValue];
      for (int i = 0; i < _foldMap.Length; i++)
      {
         _foldMap[i] = (char)i;
      }

      for (int
           i = 0;
           i < _foldMap.Length;
           i++)
      {
         _foldMap[i] = ToLowerChar((char)i);
      }

      for (int
           i = 0;
           i < FoldPairs.Length;
           i += 2)
      {
         _foldMap[FoldPairs[i]] =
            FoldPairs[i + 1];
      }

      for (int
           i = 0;
           i < FoldPairs.Length;
           i += 2)
      {
         _foldMap[
             ToUpperChar(FoldPairs[i])] =
            FoldPairs[i + 1];
      }
   }

   /// <summary>
   /// Turns a flagged separator between digits into a space so that number groups split into
   /// tokens. It applies only when the separator follows a digit and is last in the string or
   /// followed by a digit or space. For a flagged s, "1s000" becomes "1 000". After a replacement
   /// the index skips one extra place, so the character after the new space is not examined.
   /// </summary>
   public static string ReplaceNumberSeparators(string text)
   {
      if (text == null)
      {
         return null;
      }

      if (_numberSeparatorFlags == null)
      {
         InitNumberSeparatorFlags();
      }

      char[] chars = text.ToCharArray();
      for (int length = chars.Length, i = 1; i < length; i++)
      {
         if (char.IsDigit(chars[i - 1]))
         {
            if (i == length - 1 ||
                char.IsDigit(chars[i + 1]) ||
                chars[i + 1] == ' ')
            {
               // The null-forgiving operator is justified by the lazy initialisation just above.
               if (_numberSeparatorFlags![chars[i]])
               {
                  chars[i] = ' ';
                  i++;
               }
            }
         }
      }

      return new string(chars);
   }

   /// <summary>
   /// Maps each UTF-16 unit through the fold table one at a time, so the output always has the same
   /// length as the input. Surrogate halves are mapped independently.
   /// </summary>
   public static string FoldCase(string text)
   {
      if (text == null)
      {
         return null;
      }

      if (_foldMap == null)
      {
         InitFoldMap();
      }

      char[] chars = text.ToCharArray();

      for (int
           i = 0;
           i < chars.Length;
           i++)
      {
         chars[i] = _foldMap![chars[i]];
      }

      return new string(chars);
   }

   /// <summary>
   /// Finds each space-delimited word that starts with digits and is followed by a non-digit, and
   /// inserts " _" before the first non-digit. For example, "12abc" becomes "12 _abc", so splitting
   /// on spaces gives the numeric token "12" and the token "_abc". Words that do not start with a
   /// digit are left alone.
   /// </summary>
   private static string InsertTokenBreaks(string text)
   {
      if (text == null)
      {
         return null;
      }

      bool inNumber = false;
      List<int> breaks = null;
      for (int
           i = 0;
           i < text.Length;
           i++)
      {
         bool wasNumber = inNumber;

         // A new word starts at index 0 or after a space; inNumber then stays true only while
         // every character since that start is a digit.
         if (i == 0 ||
             text[i - 1] == ' ')
         {
            inNumber = true;
         }

         inNumber &= char.IsDigit(text[i]);

         // Records a break only where a leading digit run ends on a non-space character; a run
         // ended by a space is already split.
         if (wasNumber && !inNumber)
         {
            if (text[i] != ' ')
            {
               if (breaks == null)
               {
                  breaks = new List<int>();
               }

               breaks.Add(i);
            }
         }
      }

      if (breaks == null)
      {
         return text;
      }

      // Each recorded break adds exactly two characters, so this size is filled exactly by the
      // copy loop below.
      char[] output = new char[
       text.Length + (breaks.Count * 2)
      ];

      int position = 0;
      for (int
           i = 0;
           i < text.Length;
           i++)
      {
         if (breaks!.Contains(i))
         {
            output[position] = ' ';
            output[position + 1] = '_';
            position += 2;
         }

         output[position] = text[i];
         position++;
      }

      return new string(output);
   }

   public static string TruncateAtInvalidChar(string text)
   {
      int index = IndexOfInvalidChar(text);
      if (index != -1)
      {
         return text.Substring(0, index);
      }

      return text;
   }

   /// <summary>
   /// Returns the index of the first lone surrogate or noncharacter, or -1 when there is none. The
   /// noncharacters checked are U+FDD0 to U+FDEF and code points whose low 16 bits are FFFE or
   /// FFFF. Anything below 0xD800 is skipped immediately.
   /// </summary>
   private static int IndexOfInvalidChar(string text)
   {
      for (int i = 0; i < text.Length; i++)
      {
         int code = text[i];
         if (code < 0xD800)
         {
            continue;
         }

         // A high surrogate advances i to its partner, so a valid pair is consumed in one pass and
         // the loop's own i++ moves past both halves.
         if (code <= 0xDBFF)
         {
            i++;
            if (i == text.Length)
            {
               return i - 1;
            }

            int low = text[i];
            if (low < 0xDC00 || low > 0xDFFF)
            {
               return i - 1;
            }

            // Standard UTF-16 decode: the pair D83D DE00 gives ((0x3D) << 10) + 0x200 + 0x10000 =
            // 0x1F600.
            code = ((code - 0xD800) << 10) + (low - 0xDC00) + 0x10000;
            if (code > 0x10FFFF || (code & 0xFFFE) == 0xFFFE)
            {
               return i;
            }
         }
         else if ((code >= 0xDC00 && code <= 0xDFFF) ||
                  (code >= 0xFDD0 && code <= 0xFDEF) ||
                  (code & 0xFFFE) == 0xFFFE)
         {
            return i;
         }
      }

      return -1;
   }

   /// <summary>
   /// Goes through a one-character string and keeps only its first character, so a mapping that
   /// expands to several characters is cut to its first one. Both helpers use the current culture.
   /// </summary>
   private static char ToLowerChar(char c)
   {
      return c.ToString().ToLower()[0];
   }

   private static char ToUpperChar(char c)
   {
      return c.ToString().ToUpper()[0];
   }

   /// <summary>
   /// Compares two non-empty tokens, where "numeric" means IsAllDigits. Two non-numeric tokens, or
   /// any non-numeric token not starting with a digit, use culture-sensitive CompareTo. Otherwise a
   /// digit-led mixed token sorts after a pure number. Two numbers compare by BigInteger value, so
   /// "9" comes before "10", and lengths beyond the range of long still compare correctly.
   /// </summary>
   private static int CompareTokens(string left, string right)
   {
      bool leftIsNumber = IsAllDigits(left);
      bool
         rightIsNumber = IsAllDigits(right);
      if (NumbersFirst)
      {
         if (!leftIsNumber && !rightIsNumber)
         {
            return left.CompareTo(right);
         }

         if (!leftIsNumber)
         {
            return 1;
         }

         if (!rightIsNumber)
         {
            return -1;
         }
      }
      else
      {
         if (!leftIsNumber && !rightIsNumber)
         {
            return left.CompareTo(right);
         }

         // left[0] and right[0] are safe here because the caller splits with RemoveEmptyEntries,
         // so tokens are never empty.
         if ((!leftIsNumber && !char.IsDigit(left[0])) ||
             (!rightIsNumber && !char.IsDigit(right[0])))
         {
            return left.CompareTo(right);
         }

         if (!leftIsNumber)
         {
            return 1;
         }

         if (!rightIsNumber)
         {
            return -1;
         }
      }

      BigInteger leftValue = 0;
      BigInteger.TryParse(left, out leftValue);

      BigInteger rightValue = 0;
      BigInteger.TryParse(right, out rightValue);

      return leftValue.CompareTo(rightValue);
   }

   /// <summary>
   /// Classic dynamic-programming edit distance with unit costs for insertion, deletion and
   /// substitution; for example, "kitten" to "sitting" gives 3. The table is (n + 1) by (m + 1), so
   /// memory grows with the product of the two lengths.
   /// </summary>
   public static int LevenshteinDistance(string source, string target)
   {
      int sourceLength = source.Length;
      int
         targetLength = target.Length;
      int[,] distances = new int[sourceLength + 1, targetLength + 1];
      if (sourceLength == 0)
      {
         return targetLength;
      }

      if (targetLength == 0)
      {
         return sourceLength;
      }

      int i = 0;
      while (i <= sourceLength)
      {
         distances[i, 0] = i++;
      }

      int j = 0;
      while (j <= targetLength)
      {
         distances[0, j] = j++;
      }

      for (int
           row = 1;
           row <= sourceLength;
           row++)
      {
         for (int
              col = 1;
              col <= targetLength;
              col++)
         {
            int cost = target[col - 1] ==
                       source[row - 1]
                ? 0
                : 1;

            // Each cell keeps the cheapest of a deletion (from above), an insertion (from the
            // left) or a match or substitution (diagonal plus cost).
            distances[row, col] = Math.Min(
             Math.Min(distances[row - 1, col] + 1, distances[row, col - 1] + 1),
             distances[row - 1, col - 1] + cost
            );
         }
      }

      return distances[sourceLength, targetLength];
   }

   /// <summary>
   /// For text of four or more characters starting with '(', removes that '(' and the first ')'
   /// unless the ')' ends the string; for example, "(3) Intro" becomes "3 Intro". Any other text
   /// goes to RemoveNumberPrefix with the number dropped.
   /// </summary>
   public static string StripOrderPrefix(string text)
   {
      if (text == null)
      {
         return null;
      }

      if (text.Length >= 4 &&
          text[0] == '(')
      {
         string rest = text.Substring(1);
         int closeIndex = rest.IndexOf(')');

         if (closeIndex > -1 && closeIndex < rest.Length - 1)
         {
            rest = rest.Substring(0, closeIndex) + rest.Substring(closeIndex + 1);
            return rest;
         }

         return text;
      }

      return RemoveNumberPrefix(
       text, true
      );
   }

   /// <summary>
   /// True for text of at least four characters that starts with '.' followed by a digit, such as
   /// ".12 Song". Null input throws.
   /// </summary>
   public static bool HasNumberPrefix(
      string text
   )
   {
      if (text.Length < 4)
      {
         return false;
      }

      if (text[0] != '.')
      {
         return false;
      }

      if (!char.IsDigit(text[1]))
      {
         return false;
      }

      return true;
   }

   /// <summary>
   /// Handles the same ".&lt;digits&gt;" prefix that HasNumberPrefix detects. It scans digits and
   /// dots from index 2 and acts only when a space ends the run before the last character. For ".12
   /// Song" the scan stops at index 3; dropNumber gives "Song", and without it only the dot goes,
   /// giving "12 Song".
   /// </summary>
   private static string RemoveNumberPrefix(
      string text,
      bool dropNumber = false)
   {
      if (text.Length < 4)
      {
         return text;
      }

      if (text[0] != '.')
      {
         return text;
      }

      if (!char.IsDigit(text[1]))
      {
         return text;
      }

      int
         index = 2;
      for (index = 2;
           index < text.Length - 1;
           index++)
      {
         char c = text[index];
         if (!char.IsDigit(c) && c != '.')
         {
            break;
         }
      }

      // A run that reaches the end means there is no text after the number, so the input is
      // returned unchanged.
      if (index >= text.Length - 1)
      {
         return
            text;
      }

      if (text[index] == ' ')
      {
         if (dropNumber)
         {
            return text.Substring(index +
             1).Trim();
         }

         return text.Substring(1);
      }

      return text;
   }

   /// <summary>
   /// Natural ordering: strings with a number prefix sort before those without, and a null on
   /// either side compares as equal. Both sides are then prefix-stripped, separator-spaced and
   /// token-broken, split on spaces, and compared token by token; for example, "file 9" sorts
   /// before "file 10". When all shared tokens tie, the culture-sensitive CompareTo of the
   /// prefix-stripped strings decides, so different strings only compare equal when CompareTo
   /// itself treats them as equal.
   /// </summary>
   public static int CompareNatural(
      string left,
      string right
   )
   {
      if (left == null ||
          right == null)
      {
         return 0;
      }

      int result = 0;
      if (HasNumberPrefix(left) &&
          !HasNumberPrefix(right))
      {
         return -1;
      }

      if (!HasNumberPrefix(left) &&
          HasNumberPrefix(right))
      {
         return 1;
      }

      left =
         RemoveNumberPrefix(left, false);

      right = RemoveNumberPrefix(
       right, false
      );

      string leftSpaced =
         ReplaceNumberSeparators(left);

      string rightText =
         ReplaceNumberSeparators(right);

      string leftText =
         InsertTokenBreaks(leftSpaced);

      rightText = InsertTokenBreaks(
       rightText
      );

      string[] leftTokens = leftText!.Split(
       new[] { ' '
       }, StringSplitOptions.RemoveEmptyEntries
      );
      string[] rightTokens = rightText!.Split(
       new[] { ' '
       }, StringSplitOptions.RemoveEmptyEntries
      );

      for (int
           i = 0;
           i < leftTokens.Length &&
           i < rightTokens.Length;
           i++)
      {
         result = CompareTokens(
          leftTokens[i], rightTokens[i]
         );

         if (result != 0)
         {
            return result;
         }
      }

      return left.CompareTo(
       right
      );
   }

   /// <summary>
   /// Returns true if any Guid equals Guid.Empty; an empty argument list returns false.
   /// </summary>
   public static bool AnyEmpty(
      params Guid[] ids
   )
   {
      foreach (Guid id
               in ids)
      {
         if (id == default)
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Copies the files of sourceDir into targetDir, creating the target if needed, and repeats for
   /// each subdirectory when recursive is true. With overwrite false, FileInfo.CopyTo throws on the
   /// first file that already exists, and files copied before that point stay in place.
   /// </summary>
   public static void CopyDirectory(
      string sourceDir,
      string targetDir,
      bool recursive,
      bool overwrite
   )
   {
      DirectoryInfo source = new(sourceDir);
      if (!source!.Exists)
      {
         throw new DirectoryNotFoundException(
          Unscramble(
           "×äçëÃÂ\u008EÑÕ±¯²¬°\u0094\u0094Ô\u009Flob8qIY\u0014^: ##~\n\u001ES\u0019îýãò½ÊÄÆ\u0099¢¢î³³\u0096\u0084\u0095Â ",
           "yr\u009Dú{P"
          ) +
          sourceDir
         );
      }

      // The subdirectory list is taken before the target is created, so a target placed directly
      // inside the source does not show up in this level's list.
      DirectoryInfo[] subDirs =
         source.GetDirectories();
      if (!Directory.Exists(targetDir))
      {
         Directory.CreateDirectory(targetDir);
      }

      FileInfo[] files = source.GetFiles();
      foreach (FileInfo file in files)
      {
         string targetFile = Path.Combine(
          targetDir, file.Name
         );
         file.CopyTo(
          targetFile, overwrite
         );
      }

      if (recursive)
      {
         foreach (DirectoryInfo subDir
                  in subDirs)
         {
            string targetSubDir = Path.Combine(
             targetDir, subDir.Name
            );
            CopyDirectory(
             subDir.FullName, targetSubDir,
             recursive,
             overwrite
            );
         }
      }
   }

   /// <summary>
   /// Sums FileInfo.Length for every file that matches the decoded search pattern. With recursive
   /// true the search covers all nested directories.
   /// </summary>
   public static long GetDirectorySize(
      string path, bool recursive
   )
   {
      string[] files =
         Directory.GetFiles(
          path,
          Unscramble(
           "P¯¢", "þ\u000E©Ã(C\u0011eS\u000B"
          ),
          recursive
             ? SearchOption.AllDirectories
             : SearchOption.TopDirectoryOnly
         );
      long total = 0L;
      foreach (string file in files)
      {
         FileInfo info = new(file);
         total += info.Length;
      }

      return total;
   }

   /// <summary>
   /// Reduces a path or address to a short name, with three input shapes. The first decoded prefix
   /// gives the URL-decoded segment after the last backslash, cut at a marker when the marker is
   /// present. The second prefix gives everything after its first seven characters. Any other input
   /// drops everything up to a three-character separator, cuts at a one-character marker, and
   /// splits the rest on '.'.
   /// </summary>
   public static string ExtractName(
      string source
   )
   {
      if (source.StartsWith(
           Unscramble("", "")
          ))
      {
         // The marker is searched for in a lower-cased copy, but the index is applied to the
         // original; this holds because ToLower keeps the same length for the characters it meets
         // here.
         int markerIndex = source.ToLower().IndexOf(
          Unscramble(
           "G\u001F\u0019\u001B", "ðòÍ·\u00969"
          )
         );

         if (markerIndex != -1)
         {
            int slashIndex =
               source.LastIndexOf('\\', markerIndex);
            return WebUtility.UrlDecode(
             source.Substring(slashIndex + 1, markerIndex - slashIndex - 1)
            );
         }

         int lastSlash = source.LastIndexOf('\\');
         return WebUtility.UrlDecode(
          source.Substring(lastSlash + 1)
         );
      }

      if (source.StartsWith(
           Unscramble("=67\t\u0018\u001C@", "¨¾\u009DK¢9¹7µK")
          ))
      {
         return source.Substring(7);
      }

      int
         index = source.IndexOf(
          Unscramble("\u0012\0\u0019", "\u001CðµeÎS")
         );
      if (index >= 0)
      {
         source = source.Substring(
          index + 3
         );
      }

      index = source.IndexOf(
       Unscramble("÷", "")
      );

      if (index > 0)
      {
         source =
            source.Substring(0, index);
      }

      char[] separators = {
         '.'
      };
      var parts = source.Split(separators
      );

      // String.Split always returns at least one element. Two or fewer parts give the first
      // ("name.ext" gives "name"), and three or more give the second ("a.b.c" gives "b").
      if (parts != null && parts.Length != 0)
      {
         if (parts.Length <= 2)
         {
            return parts[0];
         }

         return parts[1];
      }

      return source;
   }

   /// <summary>
   /// Replaces every character from the chosen invalid set, and every control character below a
   /// space, with '_'. A reserved-name match returns immediately with a suffix, skipping the
   /// trailing-character trim and the length limit. Otherwise one trailing decoded character is
   /// removed and the result is cut to 255 characters when limitLength is true.
   /// </summary>
   public static string ToSafeFileName(
      string name,
      bool strict = false,
      bool limitLength = true
   )
   {
      string invalidChars = strict
         ? StrictInvalidNameChars
         : InvalidNameChars;

      StringBuilder builder = new(name);
      for (int
           i = 0;
           i < builder.Length;
           i++)
      {
         char c = builder[i];

         if (invalidChars.IndexOf(c) != -1 ||
             c < ' '
            )
         {
            builder[i] = '_';
         }
      }

      string result = builder.ToString();
      foreach (string reserved in ReservedFileNames)
      {
         if (result.ToUpper().Equals(reserved))
         {
            return result + Unscramble(
             "V", ""
            );
         }
      }

      if (result.EndsWith(Unscramble("5", "")))
      {
         result = result.Substring(0, result.Length - 1);
      }

      if (limitLength && result.Length > 255)
      {
         result = result.Substring(0, 255);
      }

      return result;
   }

   /// <summary>
   /// Counts positions where the two strings differ, for example "abc" and "abd" give 1. It returns
   /// -1 when either string is null or the lengths differ, so callers must check for -1 before
   /// using the result as a distance.
   /// </summary>
   public static int HammingDistance(
      string left,
      string right
   )
   {
      if (left == null ||
          right == null ||
          left.Length !=
          right.Length)
      {
         return -1;
      }

      int distance = 0;
      for (int
           i = 0;
           i <
           left.Length;
           i++)
      {
         if (left[i] !=
             right[i])
         {
            distance++;
         }
      }

      return distance;
   }

   public static string GetSecondLevelDomain(
      string host
   )
   {
      string[] parts =
         host.Split(new[] { '.' });
      if (parts.Length >= 2)
      {
         return string.Format(
          Unscramble("¡Ñ\u0095Á\u008DÌx", "÷³\u000E!åC!^±\u0017"),
          parts[parts.Length - 2], parts[parts.Length - 1]
         );
      }

      return host;
   }

   /// <summary>
   /// Returns "" without parsing for null or for URLs that start, ignoring case, with any of the
   /// three decoded prefixes. Otherwise it parses the lower-cased text as an absolute URI and
   /// returns its Host. A failed parse or an empty host is logged as a warning with code 905 and
   /// gives "".
   /// </summary>
   public static string GetHost(
      string url)
   {
      if (url == null ||
          url.StartsWith(
           Unscramble("\u009Djft\"", "±X\u0088i#0"), StringComparison.OrdinalIgnoreCase
          ) ||
          url.StartsWith(
           Unscramble(
            "",
            ""
           ),
           StringComparison.OrdinalIgnoreCase
          ) ||
          url.StartsWith(
           Unscramble(
            "vNB@ZH&p",
            "ôî`ÔgëV\u009D\n\u0081ù:\th»"
           ),
           StringComparison.OrdinalIgnoreCase
          ))
      {
         return "";
      }

      string host = "";
      Uri.TryCreate(
       url.ToLower(), UriKind.Absolute,
       out Uri? uri
      );

      if (uri != null)
      {
         host = uri.Host;
      }

      if (host == "")
      {
         Log.Warn(
          LogMessage.Format(
           Unscramble(
            "", "¤Ì1£ÞÏ§Þ"
           ),
           new object[] { url }
          ),
          905
         );
      }

      return host;
   }

   /// <summary>
   /// Regex.IsMatch throws ArgumentNullException for null, so this check does not accept null.
   /// </summary>
   public static bool IsValidEmail(
      string address)
   {
      return EmailRegex.IsMatch(address);
   }

   /// <summary>
   /// Walks the text by Rune, so a surrogate pair is treated as one code point. Safe BMP characters
   /// are copied as they are. Everything else goes through WebUtility.UrlEncode, which writes
   /// percent-escaped UTF-8 bytes and turns a space into '+'.
   /// </summary>
   public static string EncodeUrl(
      string url
   )
   {
      StringBuilder
         builder = new();
      foreach (Rune c in url.EnumerateRunes())
      {
         if (c.IsBmp && SafeUrlChars.IndexOf((char)c.Value) != -1)
         {
            builder.Append((char)c.Value);
         }
         else
         {
            builder.Append(
             WebUtility.UrlEncode(c.ToString())
            );
         }
      }

      return builder.ToString();
   }

   /// <summary>
   /// Decides on the lower-cased text in stages. A seven-character mail-style prefix is judged only
   /// on whether the rest is a valid e-mail address. A known prefix returns true. In strict mode,
   /// two more prefixes are left to Uri.IsWellFormedUriString. Anything else needs a scheme of a-z,
   /// 0-9 and '-' before the three-character separator.
   /// </summary>
   public static bool IsUrl(
      string url,
      bool strict = false
   )
   {
      if (url == null)
      {
         return false;
      }

      url =
         url.ToLower();
      if (url.StartsWith(
           Unscramble("-&'9(\u000CP", "")
          ))
      {
         if (
            IsValidEmail(
             url.Substring(7)
            ))
         {
            return true;
         }

         return false;
      }

      int schemeEnd;
      foreach (string prefix
               in UrlPrefixes)
      {
         if (url.StartsWith(
              prefix
             ))
         {
            return true;
         }
      }

      if (strict)
      {
         if (url.StartsWith(
              Unscramble(
               "",
               "Ö\u000EVN¹ÞÉ\u0006 F\\"
              )
             ) ||
             url.StartsWith(
              Unscramble(
               "¡¤£®\u0096ÖÜÕ",
               ""
              )
             ))
         {
            return
               Uri.IsWellFormedUriString(
                url, UriKind.Absolute
               );
         }
      }

      schemeEnd = url.IndexOf(
       Unscramble(
        "éõÎ",
        "Áb\u0088'Æw÷õ~"
       )
      );

      if (schemeEnd == -1)
      {
         return false;
      }

      char[] scheme =
         url.Substring(0, schemeEnd).ToCharArray();
      foreach (char c in scheme)
      {
         if (!((c is >= 'a' and <= 'z') ||
               (c is >= '0' and <= '9') ||
               c is '-'))
         {
            return false;
         }
      }

      char[]
         rest =
            url.Substring(schemeEnd + 3).ToCharArray();

      // Strict mode allows only SafeUrlChars or ExtraUrlChars after the scheme; loose mode rejects
      // only whitespace.
      if (strict)
      {
         foreach (char c in rest)
         {
            if (SafeUrlChars.IndexOf(c) ==
                -1 &&
                ExtraUrlChars.IndexOf(c) == -1)
            {
               return false;
            }
         }
      }
      else
      {
         foreach (char c in rest)
         {
            if (char.IsWhiteSpace(c))
            {
               return false;
            }
         }
      }

      return true;
   }

   /// <summary>
   /// Lower-cases and tests two decoded prefixes; null input throws.
   /// </summary>
   public static bool IsHttpUrl(string url)
   {
      string lower = url.ToLower();
      return lower.StartsWith(Unscramble("", "íkò:<¾¯ÞÏ\u009C")) ||
             lower.StartsWith(Unscramble("$'.\u0011\u001BUYR", "^!\u0008Ä/u"));
   }

   /// <summary>
   /// Joins a relative reference to a base. One two-character prefix resolves against the base
   /// scheme only. A one-character prefix resolves against scheme plus host, adding ":port" only
   /// when Uri reports a non-default port. Anything else is appended after making sure the base
   /// ends with the decoded separator character.
   /// </summary>
   public static string CombineUrl(
      string baseUrl,
      string relative
   )
   {
      if (relative.StartsWith(
           Unscramble("åþ", "")
          ))
      {
         relative =
            relative.Substring(2);

         // The base is parsed with new Uri, so a base that is not a valid absolute URI throws
         // UriFormatException in both prefixed branches.
         Uri baseUri = new(baseUrl);
         baseUrl = baseUri.Scheme +
                   Unscramble(
                    "", "\u008BRxQ¡½Á3hxç\u0086"
                   );

         return
            baseUrl + relative;
      }

      if (relative.StartsWith(
           Unscramble("\u0018", "\u001B<`\u007F\u0094")
          ))
      {
         relative =
            relative.Substring(1);

         Uri uri =
            new(baseUrl);
         string authority = uri.Host;
         if (!uri.IsDefaultPort)
         {
            authority = authority +
                 Unscramble(
                  "ÿ", "þkdöèU\u0087q"
                 ) +
                 uri.Port.ToString();
         }

         baseUrl =
            uri.Scheme +
            Unscramble(
             "Dª£", "¸R´¾Ámèï\u001F"
            ) +
            authority +
            Unscramble(
             "e", "íå V\u0096,\\k"
            );

         return
            baseUrl + relative;
      }

      if (!baseUrl.EndsWith(
           Unscramble("Æ", "ËôQ×»ª")))
      {
         baseUrl = baseUrl +
          Unscramble(")", "");
      }

      return baseUrl + relative;
   }

   /// <summary>
   /// Returns null for both null and empty input, otherwise removes every occurrence of the decoded
   /// one-character marker.
   /// </summary>
   public static string StripMarker(
      string text
   )
   {
      if (string.IsNullOrEmpty(text))
      {
         return null;
      }

      return text.Replace(
       Unscramble(
        "ì",
        ""
       ),
       ""
      );
   }

   /// <summary>
   /// Accepts only DateTime values whose Kind is Utc, such as UnixEpoch; Local and Unspecified
   /// throw before any formatting. The custom format is applied with the current culture.
   /// </summary>
   public static string FormatUtcDate(DateTime date)
   {
      if (date.Kind != DateTimeKind.Utc)
      {
         throw new Exception(
          Unscramble(
           "",
           "/\u0083ËÚà"
          )
         );
      }

      return
         date.ToString(
          Unscramble(
           "ÒËÀ¹ê\u0083\u0098ñ\u0087\u008E¥°H=cx&PYz",
           "Tôñpý1=\u0005"
          )
         );
   }

   /// <summary>
   /// Hashes the UTF-8 bytes; the 16-byte MD5 digest always becomes a 24-character Base64 string
   /// ending in "==".
   /// </summary>
   public static string ComputeMd5Base64(string text)
   {
      using MD5 md5 = MD5.Create();
      byte[] bytes = Encoding.UTF8.GetBytes(text);
      return Convert.ToBase64String(
       md5.ComputeHash(bytes)
      );
   }

   /// <summary>
   /// Parses with HexNumber style under the invariant culture, which accepts no "0x" prefix, and
   /// returns -1 when parsing fails.
   /// </summary>
   public static int ParseHex(string text)
   {
      int value = -1;
      if (!int.TryParse(text, NumberStyles.HexNumber,
                   CultureInfo.InvariantCulture, out value
      ))
         return -1;

      return value;
   }

   /// <summary>
   /// 65039 is U+FE0F. A lone surrogate makes ConvertToUtf32 throw ArgumentException, which is
   /// turned into false.
   /// </summary>
   public static bool IsEmojiPresentationSelector(char c)
   {
      try
      {
         if (char.ConvertToUtf32(
              c.ToString() ?? "",
              0
             ) ==
             65039)
         {
            return true;
         }
      }
      catch (ArgumentException)
      {
         return false;
      }

      return false;
   }

   /// <summary>
   /// 65038 is U+FE0E; lone surrogates give false as in the method above.
   /// </summary>
   public static bool IsTextPresentationSelector(char c)
   {
      try
      {
         if (char.ConvertToUtf32(
              c.ToString() ?? "",
              0
             ) ==
             65038)
         {
            return true;
         }
      }
      catch (ArgumentException)
      {
         return false;
      }

      return false;
   }

   /// <summary>
   /// The range 65024 to 65039 is U+FE00 to U+FE0F, the sixteen code points of the Variation
   /// Selectors block.
   /// </summary>
   public static bool IsVariationSelector(char c)
   {
      try
      {
         int code = char.ConvertToUtf32(
          c.ToString() ?? "", 0
         );

         if (code >= 65024 && code <= 65039)
         {
            return true;
         }
      }
      catch (ArgumentException)
      {
         return false;
      }

      return false;
   }

   /// <summary>
   /// Maps a trimmed emoji string to one number, or -1 when the shape is not recognised. One unit
   /// gives its code point. A surrogate pair gives the supplementary code point. A BMP character
   /// followed by a variation selector gives the first character's code. Two surrogate pairs
   /// combine as (first &lt;&lt; 32) + second, so two code points A and B give A * 2^32 + B.
   /// </summary>
   public static long GetEmojiCode(string text)
   {
      text = text.Trim();
      if (text.Length == 1)
      {
         try
         {
            return char.ConvertToUtf32(
             text, 0
            );
         }
         catch (ArgumentException)
         {
            return -1L;
         }
      }

      if (text.Length == 2)
      {
         // ConvertToUtf32 throws if the two surrogates are not in high-then-low order, so a
         // reversed or doubled half yields -1.
         if (char.IsSurrogate(text[0]) &&
             char.IsSurrogate(text[1]))
         {
            try
            {
               return char.ConvertToUtf32(
                text, 0
               );
            }
            catch (ArgumentException)
            {
               return -1L;
            }
         }

         string first =
            text.Substring(0, 1);
         if (IsVariationSelector(text[1]))
         {
            return GetEmojiCode(
             first
            );
         }

         // Two BMP characters without a selector never describe a single emoji code, so this
         // returns -1.
         if (GetEmojiCode(first) >= 0L)
         {
            return -1L;
         }
      }

      if (text.Length == 4 &&
          char.IsSurrogate(text[0]) &&
          char.IsSurrogate(text[1]) &&
          char.IsSurrogate(text[2]) &&
          char.IsSurrogate(text[3]))
      {
         long high = GetEmojiCode(
          text.Substring(0, 2)
         );

         long low = GetEmojiCode(
          text.Substring(2, 2)
         );

         if (high >= 0 && low >= 0)
         {
            return (high << 32) + low;
         }
      }

      return -1L;
   }

   /// <summary>
   /// Tests a format by actually formatting the current UTC time with its converted form; only
   /// FormatException is treated as invalid.
   /// </summary>
   public static bool IsValidDateFormat(string format)
   {
      try
      {
         DateTime.UtcNow.ToString(
          ConvertDateFormat(
           format
          )
         );
      }
      catch (FormatException)
      {
         return false;
      }

      return true;
   }

   /// <summary>
   /// Two single-character replacements, each widening one character to two. The second runs on the
   /// output of the first, so their order matters.
   /// </summary>
   public static string ConvertDateFormat(
      string format
   )
   {
      format =
         format.Replace(
          Unscramble(
           "\u0083",
           ""
          ),
          Unscramble(
           "E\u000F",
           ";\u0011ðÛgÔÈeÆ\u0094"
          )
         );

      format =
         format.Replace(
          Unscramble(
           "é",
           "ü,ð¹PP("
          ),
          Unscramble(
           "ÿ\u0090",
           "ú×B\u008E¹å"
          )
         );

      return format;
   }

   /// <summary>
   /// Adapter so APIs that take an IComparer&lt;string&gt;, such as List.Sort, can use
   /// CompareNatural.
   /// </summary>
   public class NaturalStringComparer : IComparer<string>
   {
      public int Compare(string left, string right)
      {
         return CompareNatural(left, right);
      }
   }
}
