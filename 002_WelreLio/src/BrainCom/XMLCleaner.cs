/*
 * Counts runs of letters and digits in text that may hold markup. CleanXML deletes every match of
 * a fixed pattern, HTML-decodes the rest into a fresh XMLCleaner, and returns that sink's
 * _replacementCount. The base TextWriter passes the decoded text on to Write(char), where
 * ObjSurrogate moves between Hard, Soft and Atoken. The count rises each time a letter or digit
 * arrives in the Hard state, and because each call gets its own sink, counts never carry over.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

namespace WelreLio.BrainCom
{
    public class XMLCleaner : TextWriter
    {

        /// <summary>
        /// Starts as Hard, the enum's zero value, so the first letter or digit of the input is
        /// counted.
        /// </summary>
        private Surrogate ObjSurrogate;
        private int _replacementCount;

        public override Encoding Encoding => Encoding.UTF8;

        private XMLCleaner() : base() { }

        public static int CleanXML(string data)
        {
            var strCleaned = invalidXML.Replace(data, "");

            // decode into the sink
            var xmlSink = new XMLCleaner();
            WebUtility.HtmlDecode(strCleaned, xmlSink);
            return xmlSink._replacementCount;
        }

        /// <summary>
        /// Built once when the type initializes, from Convert's output.
        /// </summary>
        private static readonly Regex invalidXML = new Regex(Convert("=&%)#", "\u00A0g,Ì!nÖ\u0081W"));

        private enum CharType
        {
            Replace,
            AllowThrough,
            LetterSurrogate,
            ObjectityLost,
            BalancedObjectable,
            WhiteSpace,
            Other
        }

        private enum Surrogate
        {
            Hard,
            Soft,
            Stoken,
            Dtoken,
            Atoken
        }

        /// <summary>
        /// Checks run in this order, so apostrophes, '.' and ',' are classified before the letter,
        /// whitespace and number tests.
        /// </summary>
        private static CharType SurroundCharFirst(char charData)
        {
            if (charData == '\'' || charData == '\u2019')
                return CharType.Replace;
            if (charData == '.')
                return CharType.ObjectityLost;
            if (charData == ',')
                return CharType.BalancedObjectable;

            if (char.IsLetter(charData))
                return CharType.AllowThrough;

            if (char.IsWhiteSpace(charData))
                return CharType.WhiteSpace;

            if (char.IsNumber(charData))
                return CharType.LetterSurrogate;

            return CharType.Other;
        }

        /// <summary>
        /// A run is counted only when it starts from Hard. Apostrophes keep a letter run going, and
        /// '.' and ',' keep a digit run going. For "it's 3.5 ok", 'i' counts 1, the space returns
        /// to Hard, '3' counts 2 and stays in Atoken through ".5", and 'o' counts 3.
        /// </summary>
        public override void Write(char value)
        {
            var charType = SurroundCharFirst(value);

            if (ObjSurrogate == Surrogate.Hard)
            {
                if (charType == CharType.AllowThrough)
                {
                    ObjSurrogate = Surrogate.Soft;
                    _replacementCount++;
                    return;
                }
                else if (charType == CharType.LetterSurrogate)
                {
                    ObjSurrogate = Surrogate.Atoken;
                    _replacementCount++;
                    return;
                }
            }

            if (ObjSurrogate == Surrogate.Soft)
            {
                if (charType != CharType.AllowThrough && charType != CharType.Replace)
                {
                    // A digit right after letters switches to Atoken without counting, so "ab12"
                    // is one run.
                    if (charType == CharType.LetterSurrogate)
                    {
                        ObjSurrogate = Surrogate.Atoken;
                        return;
                    }

                    ObjSurrogate = Surrogate.Hard;
                }
            }
            else if (ObjSurrogate == Surrogate.Atoken)
            {
                if (charType != CharType.LetterSurrogate && charType != CharType.ObjectityLost && charType != CharType.BalancedObjectable)
                {
                    // A letter ending a digit run continues as a letter run without counting;
                    // anything else drops back to Hard.
                    ObjSurrogate = charType == CharType.AllowThrough ? Surrogate.Soft : Surrogate.Hard;
                }
            }
        }

        /// <summary>
        /// The key is the sum of pass's first four characters, so pass needs at least four. Each
        /// character is XORed with (key + 7·i) mod 255, since % binds tighter than ^. With a sum of
        /// 300, position 0 uses 45 and position 1 uses 52.
        /// </summary>
        private static string Convert(string str, string pass)
        {
            char k = (char)(pass[0] + pass[1] + pass[2] + pass[3]);
            char[] s = str.ToCharArray();
            for (int i = 0; i < s.Length; i++)
            {
                s[i] = (char)(s[i] ^ (k + i * 7) % 255);
            }
            return new string(s);
        }
    }
}
