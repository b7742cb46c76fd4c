/*
 * Builds deterministic name-based GUIDs in the RFC 4122 version 5 layout, with SHA-1 over the
 * namespace bytes and then the name, and the version and variant bits set. It also converts GUIDs
 * to and from a 22-character URL-safe Base64 form, builds short sheet-name strings, and creates
 * random GUIDs whose Base64 text has no '+' or '/'. SwapByteOrder converts between the
 * little-endian field layout of Guid.ToByteArray and network byte order. It is applied before
 * hashing and again to the result.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WelreLio.___x_xxx_x__x_x_____xxx
{
    public static class GuidUtility
    {
        /// <summary>
        /// http://stackoverflow.com/questions/7088607/create-a-new-guid-from-another-guid
        /// </summary>
        public static Guid CreateNameBased(Guid namespaceId, String name)
        {
            // An empty name is accepted; only null is rejected, and then the hash covers the
            // namespace bytes alone.
            if (name == null)
            {
                throw new ArgumentNullException(DecodeString("ÖÞ«¨", "`\u000EvÓ¯\u009DÑ"));
            }

            var nameBytes = Encoding.UTF8.GetBytes(name);
            var namespaceBytes = namespaceId.ToByteArray();

            // ToByteArray stores the first three fields little-endian, so swapping yields the
            // big-endian byte sequence the hash must see for the result to match other
            // implementations.
            SwapByteOrder(namespaceBytes);

            byte[] hash, newGuid;

            using (HashAlgorithm provider = SHA1.Create())
            {
                // The namespace block must go in before the name; reversing the order gives a
                // different hash.
                provider.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
                provider.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = provider.Hash;
            }

            newGuid = new byte[16];

            // SHA-1 yields 20 bytes; only the first 16 become the GUID.
            Array.Copy(hash, 0, newGuid, 0, 16);

            // Keeps the low nibble of byte 6 and sets the high nibble to 5 (version 5); for
            // example 0xA7 becomes 0x57.
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | (5 << 4));
            // Forces the top two bits of byte 8 to binary 10 (the RFC variant); for example 0xFF
            // becomes 0xBF and 0x12 becomes 0x92.
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);

            // Swapping back means the Guid constructor, which reads its first three fields
            // little-endian, prints the hash bytes in their big-endian order.
            SwapByteOrder(newGuid);

            return new Guid(newGuid);
        }

        /// <summary>
        /// GUIDのバイト順を規定に従い変換
        /// </summary>
        internal static void SwapByteOrder(byte[] guid)
        {
            // Reverses bytes 0-3 (the 32-bit field) and the pairs 4-5 and 6-7 (the two 16-bit
            // fields), leaving bytes 8-15 as they are; applying it twice restores the input.
            SwapBytes(guid, 0, 3);
            SwapBytes(guid, 1, 2);
            SwapBytes(guid, 4, 5);
            SwapBytes(guid, 6, 7);
        }

        /// <summary>
        /// GUID構成バイトの入れ替え
        /// </summary>
        private static void SwapBytes(byte[] guid, int left,
            int right)
        {
            byte temp = guid[left];
            guid[left] = guid[right];
            guid[right] = temp;
        }

        /// <summary>
        /// convert GUID to Base64
        /// </summary>
        public static string ToShortBase64(this Guid guid)
        {
            // Sixteen bytes encode to 24 Base64 characters whose last two are padding, so taking
            // 22 drops the padding; '+' and '/' become '-' and '_' so the text can go in a URL.
            return Convert.ToBase64String(guid.ToByteArray()).Replace('+', '-').Replace('/', '_')
                .Substring(0, 22);
        }


        /// <summary>
        /// convert Base64 to GUID
        /// </summary>
        public static Guid FromShortBase64(this string value)
        {
            // Reverses ToShortBase64 by restoring '+' and '/' and appending the decoded suffix
            // before decoding; input should be a 22-character string from ToShortBase64.
            return new Guid(
                Convert.FromBase64String(value.Replace('-', '+').Replace('_', '/') +
                                         DecodeString("ôí", "CfEÚ\u0003QðvPT")));
        }


        /// <summary>
        /// スプレッドシートのシート名に使用するGUID
        /// </summary>
        public static string ToSheetName(this Guid guid)
        {
            // Guid.ToString gives the 36-character hyphenated form; the result is its first four
            // and last four characters joined by a decoded separator.
            var text = guid.ToString();
            var length = text.Length;

            return text.Substring(0, 4) + DecodeString(",'>", "") + text.Substring(length - 4, 4);
        }


        /// <summary>
        /// URLで使用できない文字 = で終わらないGUIDを生成
        /// </summary>
        public static Guid NewUrlSafeGuid()
        {
            Guid guid;
            string base64;
            // Retries with a fresh random GUID until the Base64 text contains neither '/' nor '+';
            // the number of attempts is not bounded.
            do
            {
                guid = Guid.NewGuid();
                base64 = Convert.ToBase64String(guid.ToByteArray());
            } while ((base64.IndexOf('/') != -1) || (base64.IndexOf('+') != -1));

            return guid;
        }

        private static string DecodeString(string value, string key)
        {
            // Each character is XORed with (seed + i * 7) % 255, where seed is the sum of the
            // first four key characters, so running the same call on the output restores the
            // input.
            char seed = (char)(key[0] + key[1] +
                                         key[2] + key[3]);
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length;
                i++)
                chars[i] = (char)(chars[
                                              i] ^
                                            ((seed +
                                              i * 7) % 255));

            return new string(chars);
        }
    }
}
