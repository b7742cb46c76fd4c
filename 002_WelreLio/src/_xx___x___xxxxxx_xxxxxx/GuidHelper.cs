/*
 * Builds deterministic, name-based GUIDs by hashing a namespace GUID and a name with SHA-1 and
 * stamping version 5 into the result. It also converts GUIDs to and from a 22-character URL-safe
 * base64 text and a short display form. SwapByteOrder moves between the little-endian field layout
 * of Guid.ToByteArray and the big-endian order that is hashed; CreateNameBased applies it before
 * hashing and again before building the result. NewSlimGuid draws random GUIDs until their
 * standard base64 has no '+' or '/'.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelreLio._xx___x___xxxxxx_xxxxxx
{
    public static class GuidHelper
    {
        /// <summary>
        /// The same namespace and name always give the same GUID; the name is compared by its UTF-8
        /// bytes, so case and normalization matter.
        /// </summary>
        public static Guid CreateNameBased(Guid namespaceId, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(Decode("çñúû", ""));
            }
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            byte[] namespaceBytes = namespaceId.ToByteArray();

            // ToByteArray stores the first three fields little-endian; swapping puts them in
            // big-endian order so the hash covers the fields in network byte order.
            SwapByteOrder(namespaceBytes);
            byte[] hashBytes;
            using (HashAlgorithm algorithm = SHA1.Create())
            {
                // ReSharper disable once MustUseReturnValue
                algorithm.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
                algorithm.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hashBytes = algorithm.Hash;
            }
            // SHA-1 yields 20 bytes; only the first 16 become the GUID.
            var newGuid = new byte[16];
            Array.Copy(hashBytes, 0, newGuid, 0, 16);
            // Keeps the low nibble and sets version 5, e.g. 0xAB becomes 0x0B | 0x50 = 0x5B; the
            // next statement forces variant bits 10, e.g. 0xFF becomes 0x3F | 0x80 = 0xBF.
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | (5 << 4));
            // Set the four most significant bits (bits 12 through 15) of the time_hi_and_version field to the appropriate 4-bit version number from Section 4.1.3. https://tools.ietf.org/html/rfc4122
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);
            // Set the two most significant bits (bits 6 and 7) of the clock_seq_hi_and_reserved to zero and one, respectively. https://tools.ietf.org/html/rfc4122

            SwapByteOrder(newGuid);
            // The second swap restores the little-endian layout the Guid constructor expects, so
            // the GUID's text shows the hash bytes in order.
            return new Guid(newGuid);
        } // Function end

        /// <summary>
        /// Reverses bytes 0–3, then swaps 4–5 and 6–7, leaving bytes 8–15 alone; it is its own
        /// inverse, so applying it twice restores the input. The array needs at least eight bytes.
        /// </summary>
        internal static void SwapByteOrder(byte[] guid)
        {
            SwapBytes(guid, 0, 3);
            SwapBytes(guid, 1, 2);
            SwapBytes(guid, 4, 5);
            SwapBytes(guid, 6, 7);
        }

        private static void SwapBytes(byte[] guid, int left,
            int right)
        {
            byte temp = guid[left];
            guid[left] = guid[right];
            guid[right] = temp;
        }


        /// <summary>
        /// Each character is XORed with (seed + i * 7) % 255, where seed is the sum of the key's
        /// first four characters; with seed 100, character 0 is XORed with 100 and character 1 with
        /// 107.
        /// </summary>
        private static string Decode(string text, string key)
        {
            char seed = (char)(key[0] + key[1] +
                               key[2] + key[3]);

            char[] chars = text.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] =
                    (char) (chars[i] ^
                            (seed + i * 7) % 255);
            }

            return new string(chars);
        }

        // Create-SlimGuid
        public static string ToSlimString(this Guid guid)
        {
            // Sixteen bytes encode to 24 base64 characters whose last two are padding, so keeping
            // 22 drops only the padding; '+' and '/' become '-' and '_'.
            return Convert.ToBase64String(guid.ToByteArray()).Replace('+', '-').Replace('/', '_').Substring(0, 22);
        }

        // Convert-SlimGuid2Guid
        public static Guid FromSlimString(this string value)
        {
            // Undoes the character substitution of ToSlimString before base64 decoding; a null
            // value throws on the first Replace.
            return new Guid(Convert.FromBase64String(value.Replace('-', '+').Replace('_', '/') + Decode("ª£", "")));
        }

        // Convert-Guid2ShortGuid
        public static string ToShortString(this Guid guid)
        {
            string text = guid.ToString();
            int length = text.Length;

            // Keeps the first four and last four characters of the 36-character default GUID text,
            // joined by the decoded separator.
            return text.Substring(0, 4) + Decode("E\\W", "\u0017mùìZ»|j-l") +
                   text.Substring(length - 4, 4);
        }

        // New-SlimGUID
        public static Guid NewSlimGuid()
        {
            Guid guid;
            string encoded;

            // Each pass draws a fresh random GUID; the loop ends only when standard base64 of its
            // bytes has neither '+' nor '/', so its slim string is the same under either alphabet.
            do
            {
                guid = Guid.NewGuid();
                encoded = Convert.ToBase64String(guid.ToByteArray());
            } while (encoded.IndexOf('/') != -1 || encoded.IndexOf('+') != -1);

            return guid;
        } // Function end

    } // Class
} // Namespace
