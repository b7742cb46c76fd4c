/*
 * Builds and converts GUIDs: a name-based GUID hashed with SHA-1 from a namespace GUID and a
 * string, a 22-character URL-safe Base64 text form and its reverse, a short abbreviation, and
 * random GUIDs whose Base64 form has no '+' or '/'. CreateDeterministic uses SwapByteOrder on the
 * way in and again on the way out, moving between the layout of Guid.ToByteArray and big-endian
 * byte order around the hash and version-bit steps. The class keeps no state, so its methods can
 * be called in any order.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelreLio.Sys {
    public static class GuidRoutines {
        /// <summary>
        /// Lets you create a DETERMINISTIC GUID from a namespace <paramref name="namespaceId"/> and the <paramref name="name"/>.
        /// </summary>
        public static Guid CreateDeterministic(
            Guid namespaceId,
            string name)
        {
            // An empty name is accepted and hashes only the namespace bytes.
            if (name == null) {
                throw new ArgumentNullException(Decode("ÖÞ«¨", "¥u\u0002\u009BI"));
            }

            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            var namespaceBytes = namespaceId.ToByteArray();
            // ToByteArray stores the first three GUID fields little-endian, so they are reversed
            // here to hash the namespace in RFC 4122 big-endian order; without this the result
            // would differ from other version-5 name-based GUIDs built from the same inputs.
            SwapByteOrder(namespaceBytes);

            byte[] hash = null;

            using (HashAlgorithm algorithm = SHA1.Create()) {
                // The namespace goes in first and the name last, so the digest is SHA-1 over
                // namespace bytes followed by name bytes; no output buffer is given because only
                // the final Hash is read.
                algorithm.
                        TransformBlock(namespaceBytes,
                            0,
                            namespaceBytes.Length,
                            null,
                            0);
                algorithm.
                    TransformFinalBlock(nameBytes,
                        0, nameBytes.Length
                    );
                hash = algorithm.Hash;
            }
            var newGuid =
                    new byte[16];
            // SHA-1 yields 20 bytes; only the first 16 become the GUID.
            Array.Copy(hash, 0, newGuid, 0, 16);

            // Keeps the low nibble and sets the high nibble to 5, marking version 5, e.g. 0xA7
            // becomes 0x57.
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | 0x50);
            // Forces the top two bits to binary 10 for the RFC 4122 variant, e.g. 0xF3 becomes
            // 0xB3.
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);

            // Converts back to the little-endian field layout that the Guid constructor expects,
            // so the GUID's text shows the big-endian bytes computed above.
            SwapByteOrder(newGuid);

            return new Guid(newGuid);
        }

        /// <summary>
        /// Reverses bytes 0 to 3 and swaps 4 with 5 and 6 with 7; applying it twice restores the
        /// array, and the array needs at least 8 bytes.
        /// </summary>
        internal static void SwapByteOrder(
            byte[] guidBytes)
        {
            // Little-Endian to Big-Endian
            SwapBytes(
                    guidBytes,
                    0,
                    3);
            SwapBytes(
                    guidBytes,
                    1,
                    2);
            SwapBytes(
                    guidBytes,
                    4,
                    5);
            SwapBytes(
                    guidBytes,
                    6,
                    7);
        }

        private static void SwapBytes(
            byte[] bytes,
            int left,
            int right)
        {
            var tmp =
                    bytes
                        [left];
            bytes
                        [left] =
                    bytes[
                        right];
            bytes[
                    right] =
                tmp;
        }

        public static string
                ToShortString(
            this Guid guid)
        {
            // Sixteen bytes give 24 Base64 characters ending in two '=' padding characters; '+'
            // and '/' become '-' and '_', and cutting to 22 drops the padding.
            var base64 =
                    Convert.ToBase64String(
                        guid
                            .ToByteArray());
            return base64.
                        Replace(
                            '+',
                            '-')
                    .Replace(
                        '/',
                        '_')
                    .Substring(
                        0,
                        22);
        }

        public static Guid
                FromShortString(
            this string shortString)
        {
            // Reverses ToShortString by restoring '+' and '/' and appending the Decode result
            // before Base64 decoding; the Guid constructor needs exactly 16 decoded bytes.
            return new Guid(
                    Convert.FromBase64String(
                        shortString
                            .Replace(
                                '-',
                                '+')
                            .Replace(
                                '_',
                                '/')
                      + Decode(
                              "\u0090\u0089",
                              "=è»Ë¼~ÌfÕ\u0096eh")));
        }

        public static string
                ToAbbreviation(
            this Guid guid)
        {
            // The default Guid text is 36 characters; the result is its first four and last four
            // characters joined by the Decode result.
            var text = guid.ToString();
            var length = text.Length;
            return text.Substring(0, 4) +
                    Decode("\u009B\u0092í", "úÿÖP¬") +
                    text.Substring(length - 4, 4);
        }

        public static Guid NewUrlSafeGuid()
        {
            Guid guid;
            string base64;
            // Each attempt is random, so the number of iterations varies until a GUID's Base64
            // form has neither '+' nor '/'.
            do {
                guid = Guid.NewGuid();
                base64 = Convert.ToBase64String(
                    guid.ToByteArray());
            } while (base64.IndexOf('/') != -1 ||
                     base64.IndexOf('+') != -1);
            return guid;
        }

        /// <summary>
        /// The seed is the sum of the first four key characters, and each text character at index i
        /// is XORed with (seed + 7 * i) % 255; the key needs at least four characters and the rest
        /// are ignored.
        /// </summary>
        private static string Decode(
            string text,
            string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] characters = text.ToCharArray();
            for (int index = 0; index < characters.Length; index++) {
                characters[index] =
                        (char)(characters[index] ^ (seed + index * 7) % 255);
            }
            return new string(characters);
        }
    }
}
