/*
 * Writes log messages to the console, one line each, with a level label padded to five characters,
 * the logger name, a line number and the message text. Each of the four public methods only
 * supplies its own label and hands off to Write. Write applies string.Format when the message
 * carries arguments; otherwise, or if formatting throws, it prints the raw format string.
 * Unscramble builds the labels and format strings the same way as in Ext.
 */
using System;
using System.Runtime.CompilerServices;

namespace WelreLio._x_lorlerix___xx_xx_xx_x_.__x_lorlerix___xxx__xx_xx__x
{
    public class ConsoleLogger : ILogger
    {
        #region Private fields

        private string _name = "";

        #endregion


        #region Construction

        public ConsoleLogger(string name)
        {
            _name = name;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// When callers leave out line, CallerLineNumber fills in the caller's source line; Ext
        /// passes explicit numbers instead.
        /// </summary>
        public void ___x_x_x___xx_x_xxx___x_(_x__x_lorlerix__xx_x__x_xx_ message,
            [CallerLineNumber] int line = 0)
        {
            Write(
                Unscramble("½DJZQ", "\u0013\u000Fx_ª¢³k+`q»"),
                line, message);
        }

        /// <summary>
        /// Same transform as Ext.Unscramble: the seed is the sum of the first four key characters,
        /// and character i is XORed with (seed + i * 7) % 255.
        /// </summary>
        private static string Unscramble(string text, string key)
        {
            char seed = (char) (key[0] + key[1] +
                                key[2] + key[3]);
            char[] result = text.ToCharArray();
            for (int index = 0; index < result.Length; index++)
            {
                result[index] = (char) (result[index] ^ (seed + index * 7) % 255);
            }

            return new string(result);
        }

        public void _x__xxx___xx_xxx_x__xx_x(_x__x_lorlerix__xx_x__x_xx_ message,
            [CallerLineNumber] int line = 0)
        {
            Write(
                Unscramble("", "øì\u0081]Ãå%?\n¿ÑuÂ"),
                line, message);
        }

        public void _xx_x_xx____xxxxxx_x_xx_(_x__x_lorlerix__xx_x__x_xx_ message,
            [CallerLineNumber] int line = 0)
        {
            Write(
                Unscramble("A\\ve", (12 * 3 * 55 + (1000 - 902) | 910 ^ 3992365 ^ 9790015 / 965).ToString()),
                line, message);
        }

        public void ___xx_____xx__xx_x_xx_x_(_x__x_lorlerix__xx_x__x_xx_ message,
            [CallerLineNumber] int line = 0)
        {
            Write(
                Unscramble("';\"8,", "Í\u0001æ¬°¹\rmx/"),
                line, message);
        }

        #endregion


        #region Private Methods

        private void Write(string level, int line,
            _x__x_lorlerix__xx_x__x_xx_ message)
        {
            // written stays false when there are no arguments or when formatting or writing
            // throws. The fallback below then still prints the message. After a failure the output
            // shows both the error line and the raw line.
            bool written = false;
            // Only a non-null, non-empty _x____x__x_xx___xx__xxx_ array is used as string.Format
            // arguments, so a template with placeholders but no arguments is printed unchanged
            // rather than raising FormatException.
            if (message._x____x__x_xx___xx__xxx_ != null &&
                message._x____x__x_xx___xx__xxx_.Length != 0)
            {
                try
                {
                    Console.WriteLine(
                        Unscramble("Áñµïªý\u009FÚ\u008FÙ}(Tm/Yv\u0012Bs:", "ÃË\u0017\u00143"),
                        level.PadRight(5), _name,
                        line,
                        string.Format(message.__x____xx__x_x_xx_xxxxxx,
                            message._x____x__x_xx___xx__xxx_));
                    written = true;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(Unscramble("ÑãÁÌÀÃ×ª¢ó¾\u0094\u009A\u0086\u0098\u009A%`|}FAAQ\u0007d", "_hØóå") + exception.Message);

                }
            }

            // The fallback prints __x____xx__x_x_xx_xxxxxx unformatted, so any braces in it appear
            // literally.
            if (!written)
            {
                Console.WriteLine(Unscramble("ºø²ö¡Ä\u0090Ã\u0084!t/Mf\u0016Vo\u0019;t3",
                        (((4343 & 1902) + 318 - 818 & 3 | 161 & 253) + (int) '|' - 626 *
                         (2198 + 1087 - 978 * 2 | 501 & 25)
                         - (-10613985 ^ 11193278 ^ -17921189 ^ 6795624 & 63 | (552 & 957) + 354 ^ 20) +
                         (-34038393 & 100 ^ 926191 % 995)).ToString()), level.PadRight(5),
                    _name, line,
                    message.__x____xx__x_x_xx_xxxxxx);
            }
        }

        #endregion
    }
}
