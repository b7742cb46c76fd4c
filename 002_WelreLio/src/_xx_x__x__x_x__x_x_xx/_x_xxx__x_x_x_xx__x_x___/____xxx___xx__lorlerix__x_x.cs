/*
 * Writes levelled log lines to the console under a fixed name. Each public method passes its own
 * level label and the calling line number, filled in through CallerLineNumber, to Write. Write
 * formats the message template with its arguments, and writes the bare template when there are no
 * arguments or formatting fails.
 */
using System;
using System.Runtime.CompilerServices;
using WelreLio._xx_x__x__x_x__x_x_xx;

namespace WelreLio._xx_x__x__x_x__x_x_xx._x_xxx__x_x_x_xx__x_x___
{
    public class ____xxx___xx__lorlerix__x_x : ILogger
    {
        /// <summary>
        /// Name printed on every line, set once by the constructor.
        /// </summary>
        private string _name = "";


        public ____xxx___xx__lorlerix__x_x(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Callers leave lineNumber out so the compiler supplies the line of the call.
        /// </summary>
        public void _x_x__xxxxx_xxxxxxx(__xxxxxxxx_____x_x_x__xx message,
            [CallerLineNumber] int lineNumber = 0)
        {
            Write(Unscramble("NTZJa", "5\u0085ãkÆ\u009B\räèïä"), lineNumber, message);
        }


        public void _xxxxx_lorlerix___x__xxx__(__xxxxxxxx_____x_x_x__xx message,
            [CallerLineNumber] int lineNumber = 0)
        {
            Write(Unscramble("METV", "p¸\u0003×\nÔ\u0090ÜAÞ4½äw"), lineNumber, message);
        }


        public void ____xxxxx___xx__xx_x__x_(__xxxxxxxx_____x_x_x__xx message,
            [CallerLineNumber] int lineNumber = 0)
        {
            Write(Unscramble("Àß÷â", "µ!ýÂ\u0019¬ù³"), lineNumber, message);
        }


        public void __xx__x_xxxxx_x_xxx__x_(__xxxxxxxx_____x_x_x__xx message,
            [CallerLineNumber] int lineNumber = 0)
        {
            Write(Unscramble("n`k\u000F\u0015", ""), lineNumber, message);
        }


        private void Write(string level,
            int lineNumber, __xxxxxxxx_____x_x_x__xx message)
        {
            bool written = false;
            // Formatting is tried only when the message carries a non-empty argument array. A
            // format exception is reported with its message, and written stays false so the bare
            // template is still printed.
            if (message._x_lorlerix___x__x_x__xx_x_ != null && message._x_lorlerix___x__x_x__xx_x_.Length != 0)
            {
                try
                {
                    // The level is padded to five characters so the columns after it line up.
                    Console.WriteLine(Unscramble("m-Y\u000BN\u0019;v3u C1\nJ\u0002Û\u00ADï¨ß", "²ûønÒ©"), level.PadRight(5),
                        _name, lineNumber, String.Format(
                            message._______x_x__x_xxx__x,
                            message._x_lorlerix___x__x_x__xx_x_));
                    written = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(Unscramble("ÁóñüÐÓÇÚÒã®¤ª¶\u0088\u008AÔ\u0097lmvqqA\u0017\u0014", "\u0016ã¼ÍT¤¼Ø") + ex.Message);
                }
            }

            if (!written)
            {
                Console.WriteLine(Unscramble("ºø²ö¡Ä\u0090Ã\u0084!t/Mf\u0016Vo\u0019;t3", ""), level.PadRight(5),
                    _name, lineNumber, message._______x_x__x_xxx__x);
            }
        }

        /// <summary>
        /// Same transform as in the title helper: each character is XORed with (sum of the first
        /// four key characters + 7*i) % 255.
        /// </summary>
        private static string Unscramble(string text, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ (seed + i * 7) % 255);
            }
            return new string(chars);
        }

    }
}
