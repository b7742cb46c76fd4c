/*
 * Turns markup text into plain text in three steps. Tags are removed by counting nested angle
 * brackets, entities are decoded through DecodeEntity, and the result is split into lines that are
 * trimmed, with each run of blank lines cut down to one. DecodeEntity reads numeric codes itself
 * and passes any other name to WebUtility.HtmlDecode. A null input gives null.
 */
#region

using System.Net;
using System.Text;

#endregion

namespace WelreLio.drasaren;

public class _xxx__xxxxx_x_x___lorlerix_
{
    public static string _xxx_x_xx___x_x___xxxxx(string _xx___xx_xx_xx_x__xx_x__)
    {
        if (_xx___xx_xx_xx_x__xx_x__ != null)
        {
            var s = new StringBuilder("");
            for (var i = 0; i < _xx___xx_xx_xx_x__xx_x__.Length; i++)
            {
                var ch = _xx___xx_xx_xx_x__xx_x__[i];
                if (ch == '<')
                {
                    // The depth counter treats "a<b<c>>d" as one tag, giving "ad". A tag with no
                    // closing '>' drops the rest of the input, and the loop's i++ steps past the
                    // final '>'.
                    var deep = 1;
                    i++;
                    while (i < _xx___xx_xx_xx_x__xx_x__.Length)
                    {
                        ch = _xx___xx_xx_xx_x__xx_x__[i];
                        if (ch == '>') deep--;
                        else if (ch == '<') deep++;
                        if (deep == 0) break;
                        i++;
                    }
                }
                else if (ch == '&')
                {
                    var sb = new StringBuilder("");
                    i++;
                    // The name runs from after '&' up to the next ';' or the end of the input, and
                    // i is left on that ';'.
                    var entityStart = i;
                    while (i < _xx___xx_xx_xx_x__xx_x__.Length)
                    {
                        ch = _xx___xx_xx_xx_x__xx_x__[i];
                        if (ch == ';') break;
                        sb.Append(ch);
                        i++;
                    }

                    var _s =
                        DecodeEntity(
                            sb
                                .ToString());
                    // When the first entity decodes to this one value, the text after its ';' up
                    // to the next ';' is decoded as a second entity.
                    if (_s == DecryptString("ú", "bõÍ¶¡¯×\u0084\u001D³´ÞvO\u009E8tp"))
                    {
                        var sn = new StringBuilder("");
                        var index = i + 1;
                        while (index < _xx___xx_xx_xx_x__xx_x__.Length)
                        {
                            ch = _xx___xx_xx_xx_x__xx_x__[index];
                            if (ch == ';') break;
                            sn.Append(ch);
                            index++;
                        }

                        var _sn =
                            DecodeEntity(
                                sn
                                    .ToString());
                        // The second entity wins only if it decodes to something other than its
                        // own raw name wrapped in the delimiters; i then moves to its ';' so that
                        // text is not output again.
                        if (_sn.Length > 0 && _sn != DecryptString("¯", "s©84üø") + sn + DecryptString("\u009D", "J@i²¤"))
                        {
                            _s = _sn;
                            i = index;
                        }
                    }
                    else if (_s.Length == 0)
                    {
                        _s = DecryptString("\u000F", "Û\u008F¹\n5³UÆ¦ìëòí©«\u007F");
                    }
                    else if (_s == DecryptString("¯", "s©84üø") + sb + DecryptString("\u009D", "J@i²¤"))
                    {
                        // no entity: keep the '&' and read on after it
                        _s = "&";
                        i = entityStart - 1;
                    }

                    s.Append(_s);
                }
                else
                {
                    s.Append(ch);
                }
            }

            var sl = s.ToString().Split('\n');
            s = new StringBuilder("");
            // Tracks whether the previous line was blank, so in "a", "", " ", "b" the first blank
            // line is kept and the second is skipped.
            var newLine = false;
            for (var i = 0; i < sl.Length; i++)
            {
                if (sl[i].Trim().Length == 0)
                {
                    if (newLine)
                    {
                        continue;
                    }

                    newLine = true;
                }
                else
                {
                    newLine = false;
                }

                // Every kept line is trimmed and gets the same decoded suffix, and the final Trim
                // removes it from the end of the whole text.
                s.Append(sl[i].Trim() + DecryptString("\u0012", @""));
            }

            return s.ToString().Trim();
        }

        return null;
    }

    private static string DecodeEntity(string entity)
    {
        // Names with this leading character are read as numeric codes. When the second character
        // is x or X, the digits from index 2 are read as hex; otherwise everything after the first
        // character is read as decimal.
        if (entity.StartsWith(DecryptString("\u00AD", @"Ë²ñ¼«Ì²ÞÇÙÌ")))
        {
            var code = 0;
            if (!(entity.Length > 1 && char.ToLowerInvariant(entity[1]) == 'x' ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : int.TryParse(entity.Substring(1), out code)))
            {
                return "";
            }

            // Codes above 0xFFFF up to 0x10FFFF become two UTF-16 chars. For example, hex 1F600 is
            // 128512 and gives a pair, while decimal 65 gives the single char 'A'.
            return (code > 0xFFFF && code <= 0x10FFFF ? char.ConvertFromUtf32(code) : ((char)code).ToString());
        }

        // Other names are wrapped in two decoded delimiters and decoded by WebUtility.HtmlDecode.
        return WebUtility.HtmlDecode(DecryptString("¯", "s©84üø") + entity +
                                     DecryptString("\u009D", "J@i²¤"));
    }

    private static string DecryptString(string cipherText, string key)
    {
        var keyChar =
            (char)(key[0] + key[1] + key[2] +
                   key[3]);
        var chars = cipherText.ToCharArray();
        for (var charIndex = 0; charIndex < chars.Length; charIndex++)
            chars[charIndex] = (char)(chars[charIndex] ^ ((keyChar + (charIndex * 7)) % 255));
        return new string(chars);
    }
}
