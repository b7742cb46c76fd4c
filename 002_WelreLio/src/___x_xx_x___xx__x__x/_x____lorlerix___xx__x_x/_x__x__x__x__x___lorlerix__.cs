/*
 * Writes log lines to the console, each tagged with a level label, the name given to the
 * constructor and a line number. The four public methods differ only in the label they pass to
 * Write. Write fills the message's format text with its argument collection and falls back to
 * printing the raw format text when there are no arguments or formatting throws. Every label and
 * console format is produced at runtime by Decode.
 */
using System;
using System.Runtime.CompilerServices;

namespace WelreLio.___x_xx_x___xx__x__x._x____lorlerix___xx__x_x {
    public class _x__x__x__x__x___lorlerix__ : ILogger {
        /// <summary>
        /// Printed in every line after the padded level label.
        /// </summary>
        private string _name = "";

        public _x__x__x__x__x___lorlerix__(string name) {
            _name = name;
        }

        /// <summary>
        /// When the caller omits lineNumber, CallerLineNumber supplies the calling source line;
        /// callers may also pass an explicit number.
        /// </summary>
        public void _xx_x_lorlerix_xx___x____xx(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0) {
            Write(Decode("©±¹VM", "*Ð\u000Cæ\u0012äÁ"), lineNumber, message);
        }

        public void __xxx_xxx_x_xxxxx_xx__xx(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0) {
            Write(Decode("-%46", "\u00ADV!?\"¶zk¿Ó3\u008D"), lineNumber, message);
        }

        public void _lorlerix_x_xxxxxxx__x_x_x_(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0) {
            Write(Decode("5(\"9", "\u0092¼GË}\u0097)õë"), lineNumber, message);
        }

        public void ________x_xxx___x__xxxxx(_____xx__x___x_x__x_x message, [CallerLineNumber] int lineNumber = 0) {
            Write(Decode("", ""), lineNumber, message);
        }

        /// <summary>
        /// PadRight(5) gives labels of up to five characters a fixed width so the name column lines
        /// up.
        /// </summary>
        private void Write(string level, int lineNumber, _____xx__x___x_x__x_x message) {
            bool written = false;
            // String.Format runs only when there is at least one argument; a null or empty
            // argument collection goes straight to the raw-text fallback below.
            if (message.___x____xxx_x__x_xx_xxx_ != null && message.___x____xxx_x__x_xx_xxx_.Length != 0) {
                try {
                    Console.WriteLine(Decode("", "kÝgÔ£\u0017¥%n"), level.PadRight(5), _name, lineNumber, string.Format(message._xxx_x_x__xx_xxxxxx_lorlerix, message.___x____xxx_x__x_xx_xxx_));

                    written = true;
                }
                catch (Exception ex) {
                    // On a formatting exception, written stays false, so the unformatted line
                    // below is printed as well as this error line.
                    Console.WriteLine(Decode("", "\t÷\u0012eq") + ex.Message);
                }
            }
            if (!written) {
                Console.WriteLine(Decode("Äö°ô§Â\u0092Á\u008AÞz-O`\u0010Tm\u0017Ev1", "Ù{¹°Ôã\u0081"), level.PadRight(5), _name, lineNumber, message._xxx_x_x__xx_xxxxxx_lorlerix);
            }
        }

        /// <summary>
        /// Sums key[0] through key[3] into a char seed, so key needs at least four characters, then
        /// XORs character i with (seed + 7*i) % 255; with a seed of 300, character 0 is XORed with
        /// 45 and character 1 with 52, and running the output through again with the same key
        /// restores the input.
        /// </summary>
        private static string Decode(string text, string key) {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] array = text.ToCharArray();
            for (int i = 0; i < array.Length; i++) {
                array[i] = (char)(array[i] ^ ((seed + i * 7) % 255));
            }
            return new string(array);
        }
    }
}
