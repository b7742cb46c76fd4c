/*
 * Builds name-based GUIDs by hashing a namespace GUID and a UTF-8 name with SHA-1, then setting
 * the version and variant bits. It also converts GUIDs to and from a 22-character Base64 text that
 * uses '-' and '_' in place of '+' and '/'. SwapByteOrder runs once before hashing and once before
 * the result is built. As a result, the hash sees the namespace in big-endian field order, and new
 * Guid reads the bytes back in its own little-endian layout. Literal strings pass through
 * DecodeString.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelreLio.Sys
{
    public static class GuidUtility
    {
        public static Guid CreateNameBased(Guid guid, string name)
        {
            if (name == null)
                throw new ArgumentNullException(DecodeString("|xMB", "I\tïÏ«õ\u008E\u00830"));

            var nameArray = Encoding.UTF8.GetBytes(name);
            var namespaceBytes = guid.ToByteArray();

            // Guid.ToByteArray stores the first three fields little-endian, so reversing them
            // gives the network byte order that the hash is computed over.
            SwapByteOrder(namespaceBytes);

            byte[] hash; // SHA1 return a 160bit length value
            using (HashAlgorithm algorithm = SHA1.Create())
            {
                algorithm.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
                algorithm.TransformFinalBlock(nameArray, 0, nameArray.Length);
                hash = algorithm.Hash;
            }

            var result = new byte[16]; // Only use the left most 128bits of 160bit
            Array.Copy(hash, result, 16);

            //set the four most significant bits (bits 12 through 15) of the time_hi_and_version    field to the 4 bit version number
            result[6] = (byte)((result[6] & 15) | 80);

            // set the two most significant bits(bits 6 and 7) of the clock_seq_hi_and_reserved    to zero and one, respectively
            result[8] = (byte)((result[8] & 63) | 128);

            // Reverses the first three fields again so that new Guid reads back the field values
            // that were hashed.
            SwapByteOrder(result);

            return new Guid(result);
        }

        /// <summary>
        /// Reverses bytes 0-3, 4-5 and 6-7 in place. The array needs at least eight bytes, and a
        /// second call undoes the first.
        /// </summary>
        internal static void SwapByteOrder(byte[] guidArray)
        {
            SwapBytes(guidArray, 0, 3);
            SwapBytes(guidArray, 1, 2);
            SwapBytes(guidArray, 4, 5);
            SwapBytes(guidArray, 6, 7);
        }

        private static void SwapBytes(byte[] bytes, int left, int right)
        {
            var temp = bytes[left];
            bytes[left] = bytes[right];
            bytes[right] = temp;
        }

        /// <summary>
        /// Sixteen bytes encode to 24 Base64 chars, and the last two are always '=' padding, so
        /// Substring(0, 22) drops only the padding.
        /// </summary>
        public static string ToShortString(this Guid guid)
        {
            return Convert.ToBase64String(guid.ToByteArray()).Replace('+', '-').Replace('/', '_').Substring(0, 22);
        }

        /// <summary>
        /// XORs char i with (seed + 7i) % 255, where seed is the sum of key[0..3] truncated to a
        /// char, so key must have at least four chars. For example, seed 10 gives mask 10 at i = 0
        /// and 17 at i = 1.
        /// </summary>
        private static string DecodeString(string value, string key)
        {
            var seed = (char)(key[0] + key[1] + key[2] + key[3]);
            var chars = value.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ ((seed + (i * 7)) % 255));
            }

            return new string(chars);
        }

        public static Guid FromShortString(this string shortString)
        {
            // Restores the Base64 alphabet and appends a decoded suffix before parsing. Input that
            // is not valid Base64 makes FromBase64String throw.
            var grandpaIsAMan = shortString.Replace('-', '+').Replace('_', '/') + DecodeString("\u00ADª", "\rx0Ú1þ³\u009F\u0089ÑM");
            return new Guid(Convert.FromBase64String(grandpaIsAMan));
        }

        public static string ToAbbreviatedString(this Guid guid)
        {
            var text = guid.ToString();
            var length = text.Length;
            // Keeps the first four and the last four chars of the default 36-char hyphenated form,
            // joined by a decoded separator.
            return text.Substring(0, 4) + DecodeString("=4\u000F", "Þ\u000B\"\u0007") + text.Substring(length - 4, 4);
        }

        public static Guid NewUrlSafeGuid()
        {
            Guid guid;
            string base64;
            // Draws new GUIDs until their standard Base64 contains neither '/' nor '+', so
            // ToShortString of the result changes no characters.
            do
            {
                guid = Guid.NewGuid();
                base64 = Convert.ToBase64String(guid.ToByteArray());
            } while (base64.IndexOf('/') != -1 || base64.IndexOf('+') != -1);

            return guid;
        }
    }
}
