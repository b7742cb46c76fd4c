/*
 * Builds deterministic name-based GUIDs by the RFC 4122 version 5 scheme, converts GUIDs to and
 * from a 22-character URL-safe Base64 form, produces short fingerprints, and generates random
 * GUIDs whose Base64 form needs no character substitution. SwapByteOrder converts between the
 * little-endian field layout of Guid.ToByteArray and the big-endian order the hash scheme works
 * on. It is applied before hashing and again on the result.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelreLio.Sys
{
    public static class GuidUtility
    {
        /// <summary>
        /// Hashes the namespace bytes followed by the UTF-8 name with SHA-1, so equal inputs always
        /// give the same GUID; only the first 16 of the 20 hash bytes are kept.
        /// </summary>
        public static Guid CreateNameBasedGuid(Guid namespaceId, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(DecodeString("9?\u0008\t", ""));
            }

            var data_ = Encoding.UTF8.GetBytes(name);
            var b_ = namespaceId.ToByteArray();
            SwapByteOrder(b_);
            byte[] hash_;
            using (var h_ = SHA1.Create())
            {
                h_.TransformBlock(b_, 0, b_.Length, null, 0);
                h_.TransformFinalBlock(data_, 0, data_.Length);
                hash_ = h_.Hash;
            }

            var newGuid_ = new byte[16];
            Array.Copy(hash_, 0, newGuid_, 0, 16);
            // Sets the high nibble of byte 6 to 5, marking version 5, and the top two bits of byte
            // 8 to binary 10, marking the RFC 4122 variant.
            newGuid_[6] = (byte)((newGuid_[6] & 0x0F) | 0x50);
            newGuid_[8] = (byte)((newGuid_[8] & 0x3F) | 0x80);
            // Converts back to the little-endian layout that the Guid(byte[]) constructor expects.
            SwapByteOrder(newGuid_);

            return new Guid(newGuid_);
        }

        /// <summary>
        /// Each character is XORed with (seed + i * 7) % 255, where seed is the sum of the first
        /// four key characters; applying it twice with the same key restores the input.
        /// </summary>
        private static string DecodeString(string encoded,
            string key)
        {
            var seed_ = (char)(key[0] + key[1] +
                                          key[2] + key[3]);
            var chars_ = encoded.ToCharArray();
            for (var i = 0; i < chars_.Length; i++)
                chars_[i] =
                    (char)(chars_[i] ^ ((seed_ + i * 7) % 255));
            return new string(chars_);
        }

        /// <summary>
        /// Reverses the first four bytes and each of the next two byte pairs; because the call is
        /// its own inverse, it converts in either direction.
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
            var temp_ = guid[left];
            guid[left] = guid[right];
            guid[right] = temp_;
        }

        public static string ToShortString(this Guid guid)
        {
            // Sixteen bytes encode to 24 Base64 characters whose last two are padding, so keeping
            // 22 characters drops only the padding.
            return Convert.ToBase64String(guid.ToByteArray())
                .Replace('+', '-')
                .Replace('/', '_')
                .Substring(0, 22);
        }

        public static Guid FromShortString(this string shortGuid)
        {
            // Restores the standard Base64 alphabet and appends a decoded two-character string
            // before decoding back to 16 bytes.
            return new Guid(Convert.FromBase64String(shortGuid.Replace('-', '+').Replace('_', '/') +
                                                     DecodeString("@¹", "")));
        }

        public static string GetFingerprint(this Guid guid)
        {
            var StaticIdFull_ = guid.ToString();
            var N_ = StaticIdFull_.Length;
            // Joins the first four and last four characters of the hyphenated string form with a
            // decoded string between them.
            var StaticIdFingerprint_ = StaticIdFull_.Substring(0, 4) + DecodeString("[R\u00AD", "") + StaticIdFull_.Substring(N_ - 4, 4);
            return StaticIdFingerprint_;
        }

        public static Guid NewUrlSafeGuid()
        {
            Guid guid_;
            string ConvertedGuid_;
            // Discards GUIDs whose Base64 form contains '/' or '+', so ToShortString later yields
            // plain Base64 characters with no substitutions.
            do
            {
                guid_ = Guid.NewGuid();
                ConvertedGuid_ = Convert.ToBase64String(guid_.ToByteArray());
            } while (ConvertedGuid_.IndexOf('/') != -1 || ConvertedGuid_.IndexOf('+') != -1);

            return guid_;
        }
    }
}
