/*
 * Builds name-based GUIDs by SHA-1 hashing a prefix GUID's bytes and a UTF-8 string, then setting
 * the version 5 and variant bits. It also converts GUIDs to and from a 22-character URL-safe
 * Base64 form. Combine calls CorrectByteOrder before hashing and again before building the result.
 * NewGuid retries until the Base64 form contains no '+' or '/'. SS produces the literal strings
 * used in the exception, the Base64 suffix and the trimmed form.
 */
namespace WelreLio.Sys
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public static class GuidUtils
    {
        public static Guid Combine(Guid pref, string str)
        {
            if (str == null)
            {
                throw new ArgumentNullException(SS("àôñÆ", ""));
            }

            var data = Encoding.UTF8.GetBytes(str);

            var prefBytes = pref.ToByteArray();
            // ToByteArray stores the first 4-, 2- and 2-byte fields little-endian, so swapping
            // them hashes the prefix in the order its text form shows.
            CorrectByteOrder(prefBytes);
            byte[] hash;
            using (var hahser = SHA1.Create())
            {
                hahser.TransformBlock(prefBytes, 0, prefBytes.Length, null, 0);
                // Hash is only readable after TransformFinalBlock, so the string must go last.
                hahser.TransformFinalBlock(data, 0, data.Length);
                hash = hahser.Hash;
            }

            // Copy to a new Guid
            var newGuid = new byte[16];
            // SHA-1 gives 20 bytes, and only the first 16 are kept.
            Array.Copy(hash, 0, newGuid, 0, 16);

            // Set the version to 5 (Indicates Version 5 or SHA1)
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | (5 << 4));

            // Set the variant (Indicates DCE 1.1)
            newGuid[8] = (byte)((newGuid[8] & (0xFF >> 2)) | (0x02 << 6));

            // This swaps back into the layout the Guid constructor expects.
            CorrectByteOrder(newGuid);

            return new Guid(newGuid);
        }

        /// <summary>
        /// This reverses the first three fields in place, and applying it twice restores the input.
        /// </summary>
        internal static void CorrectByteOrder(byte[] bytes)
        {
            SwapBytes(bytes, 0, 3);
            SwapBytes(bytes, 1, 2);
            SwapBytes(bytes, 4, 5);
            SwapBytes(bytes, 6, 7);
        }

        private static void SwapBytes(byte[] bytes, int left, int right)
        {
            var temp = bytes[left];
            bytes[left] = bytes[right];
            bytes[right] = temp;
        }

        public static string ToIdString(this Guid guid)
        {
            // Sixteen bytes give 24 Base64 characters ending in two padding characters, which
            // Substring drops.
            return Convert.ToBase64String(guid.ToByteArray())
                          .Replace('+', '-')
                          .Replace('/', '_')
                          .Substring(0, 22);
        }

        public static Guid ParseIdString(this string id)
        {
            // This undoes the ToIdString character mapping and appends a fixed suffix before
            // decoding.
            return new Guid(Convert.FromBase64String(id.Replace('-', '+').Replace('_', '/') + SS("$\u001D", "+ØX¼â\u0091ªK\u0090")));
        }

        public static string GuidTrimToString(this Guid g)
        {
            string guid = g.ToString();

            var guidLenght = guid.Length;
            // It keeps the first and last four characters of the 36-character form.
            return guid.Substring(0, 4) + SS("\u000B\u0002\u001D", "Åû°²Ø\u0004{") + guid.Substring(guidLenght - 4, 4);
        }

        public static Guid NewGuid()
        {
            Guid guid;
            string encoded;
            do
            {
                guid = Guid.NewGuid();
                encoded = Convert.ToBase64String(guid.ToByteArray());

            } while (encoded.IndexOf('/') != -1 || encoded.IndexOf('+') != -1);

            return guid;
        }

        private static string SS(string s, string k)
        {
            // Each character is XORed with (sum of k's first four chars + 7i) mod 255, so the same
            // call restores the input.
            char x = (char)(k[0] + k[1] + k[2] + k[3]);
            char[] a = s.ToCharArray();
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = (char)(a[i] ^ ((x + i * 7) % 255));
            }

            return new string(a);
        }
    }
}
