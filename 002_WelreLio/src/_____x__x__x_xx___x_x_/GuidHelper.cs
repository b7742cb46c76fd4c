/*
 * Makes standard name-based GUIDs, converts GUIDs to and from a 22-character URL-safe Base64 form,
 * abbreviates them, and draws random GUIDs whose Base64 form avoids '/' and '+'. CreateNameBased
 * follows the well-known version 5 scheme. It hashes the namespace and the name with SHA-1, then
 * stamps the version and variant bits. SwapByteOrder is called on both sides of the hash. It moves
 * between .NET's little-endian field layout and the big-endian order the scheme defines. Decode is
 * a private XOR helper that supplies an argument name and fixed text fragments at run time.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelreLio._____x__x__x_xx___x_x_
{
    public static class GuidHelper
    {
        public static Guid CreateNameBased(Guid namespaceId, string name)
        {
            // A null name throws at once; an empty name is allowed and hashes only the namespace
            // bytes.
            if (name == null)
                throw new ArgumentNullException(Decode("¤°µº", "\u001Déë×æö\u0007»×"));

            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            // ToByteArray stores the first three GUID fields little-endian, so the swap puts them
            // into the network order the hash must see for results to match other implementations.
            byte[] guidBytes = namespaceId.ToByteArray();
            SwapByteOrder(guidBytes);

            byte[] hash;

            using (HashAlgorithm algorithm = SHA1.Create())
            {
                // The namespace bytes and then the name bytes are fed as one continuous stream;
                // TransformFinalBlock closes the hash so Hash can be read.
                algorithm.TransformBlock(guidBytes, 0, guidBytes.Length, null, 0);
                algorithm.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = algorithm.Hash;
            }

            var newGuid = new byte[16];
            // SHA-1 yields 20 bytes; only the first 16 become the GUID.
            Array.Copy(hash, 0, newGuid, 0, 16);

            // This keeps the low nibble and forces the high nibble to 5, the version number; for
            // example 0xA7 becomes 0x57.
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | (5 << 4));
            // This forces the top two bits to binary 10, the standard variant; for example 0xFF
            // becomes 0xBF.
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);

            // Swapping back restores .NET's layout so the Guid constructor reads the fields in the
            // intended order.
            SwapByteOrder(newGuid);

            return new Guid(newGuid);
        }

        /// <summary>
        /// Each character is XORed with (seed + 7 * index) % 255, where seed is the sum of the
        /// first four key characters. Applying the same key twice returns the input.
        /// </summary>
        private static string Decode(string text, string key)
        {
            char seed = ((char)(key[0]
                + key[1]
                + key[2]
                + key[3]));

            char[] characters = text.ToCharArray();
            for (int i = 0;
                i
                < characters.Length;
                i++)
            {
                characters[i] =
                    (char)(characters[i] ^
                        (seed + i * 7) % 255);
            }

            return new string(characters);
        }

        /// <summary>
        /// This reverses bytes 0–3 and swaps 4–5 and 6–7 in place. The array must hold at least 8
        /// bytes, and calling it twice restores the original order.
        /// </summary>
        internal static void SwapByteOrder(byte[] guidBytes)
        {
            SwapBytes(guidBytes, 0, 3);
            SwapBytes(guidBytes, 1, 2);

            SwapBytes(guidBytes, 4, 5);
            SwapBytes(guidBytes, 6, 7);
        }

        private static void SwapBytes(byte[] bytes,
           int left, int right)
        {
            byte temp = bytes[left];
            bytes[left] = bytes[right];
            bytes[right] = temp;
        }

        public static string ToShortString(this Guid guid)
        {
            // Sixteen bytes give 24 Base64 characters, the last two of which are always padding.
            // Taking 22 drops that padding, and '+' and '/' become '-' and '_'.
            return Convert.ToBase64String(guid.ToByteArray())
                .Replace('+', '-')
                .Replace('/', '_')
                .Substring(0, 22);
        }

        public static Guid FromShortString(this string shortString)
        {
            // This reverses ToShortString: it restores '+' and '/' and appends a fixed
            // two-character suffix so the text decodes back to the 16 bytes the Guid constructor
            // needs.
            return new Guid(
                   Convert.FromBase64String(
                     shortString.Replace('-', '+')
                       .Replace('_', '/') + Decode("õò", "/\u000Eñ\u0099Ã²")));
        }

        public static String ToAbbreviation(this Guid guid)
        {
            // The default format gives 36 characters, so the result is the first four and last
            // four characters joined by a separator from Decode.
            string text = guid.ToString();
            int length = text.Length;

            return text.Substring(0, 4) +
                     Decode("\n\u0005\u001C", "") +
                     text.Substring(
                       (length - 4), 4);
        }

        public static Guid NewUrlSafeGuid()
        {
            Guid gGuid;

            string encoded;

            // Each attempt draws a new random GUID and is kept only when its Base64 text contains
            // neither '/' nor '+'; the '=' padding is not checked.
            do
            {
                gGuid = Guid.NewGuid();

                encoded = Convert.ToBase64String(
                    gGuid.ToByteArray());

            } while (
                encoded
                .IndexOf('/') != -1
                || encoded
                .IndexOf('+') != -1);

            return gGuid;
        }
    }
}
