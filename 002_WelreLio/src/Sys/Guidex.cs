using System;
using System.Text;

namespace WelreLio.Sys
{
    public static class Guidex
    {
        /// <summary>
        /// Creates a guid from a seed guid, a string tainting the guid, yet keeps it 
        /// deterministic
        /// </summary>
        /// <param name="seed">
        /// Base guid that acts as the seed
        /// </param>
        /// <param name="name">
        /// Tainting string to be applied to the seed guid
        /// </param>
        public static Guid CreateDeterministic(Guid seed, string name)
        {
            if (name == null)
            {
                throw (new ArgumentNullException(Decode("hly~", "9õ\u0085Q|`°èð\u008B)")));
            }

            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            byte[] guidBytes = seed.ToByteArray();
            SwapByteOrder(guidBytes);

            // Compute the hash of the namespace ID followed by the name
            byte[] hash;
            using (System.Security.Cryptography.HashAlgorithm algorithm = System.Security.Cryptography.SHA1.Create())
            {
                algorithm.TransformBlock(guidBytes, 0, guidBytes.Length, null, 0);
                algorithm.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = algorithm.Hash;
            }

            // Most bytes from the hash are copied straight to the bytes of the new GUID (steps 5-7, 9, 11-12)
            var newGuid = new byte[16];
            System.Array.Copy(hash, 0, newGuid, 0, 16);

            // Set the four most significant bits (bits 12 through 15) of the time_hi_and_version field to the appropriate 4-bit version number from Section 4.1.3 (step 8)
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | 0x50);

            // Set the two most significant bits (bits 6 and 7) of the clock_seq_hi_and_reserved to zero and one, respectively (step 10)
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);

            SwapByteOrder(newGuid);

            // Convert the resulting UUID to local byte order (step 13)
            return new Guid(newGuid);
        }

        internal static void SwapByteOrder(byte[] guid)
        {
            SwapBytes(guid, 0, 3);
            SwapBytes(guid, 1, 2);
            SwapBytes(guid, 4, 5);
            SwapBytes(guid, 6, 7);
        }

        private static void SwapBytes(byte[] guid, int left, int right)
        {
            byte temp = guid[left];
            guid[left] = guid[right];
            guid[right] = temp;
        }

        /// <summary>
        /// Gets a shorter version, encoded as Base 64 of the guid. Use
        /// this to generate anything shorter (moderately) than GUID always
        /// the way.
        /// </summary>
        /// <param name="guid">
        /// Guid/UUID to encode to a shorter version
        /// </param>
        public static string ToShortString(this Guid guid)
        {
            return (Convert.ToBase64String(guid.ToByteArray()).Replace('+', '-').Replace('/', '_').Substring(0, 22));
        }

        public static Guid FromShortString(this string value)
        {
            return (new Guid(Convert.FromBase64String(value.Replace('-', '+').Replace('_', '/') + Decode("ÚÓ", "ßÉ/\u000F\u009Aâ"))));
        }

        public static string ToAbbreviatedString(this Guid guid)
        {
            string original = guid.ToString();
            int length = original.Length;

            // Take the first four characters and the last four characters.
            return (original.Substring(0, 4) + Decode("R\u00AD¤", "") + original.Substring(length - 4, 4));
        }

        /// <summary>
        /// Creates new Guids that are unique and do not contain any invalid characters
        /// </summary>
        /// <returns>New unique GUID for usage</returns>
        public static Guid NewSafeGuid()
        {
            Guid x;
            string encoded;

            do
            {
                x = Guid.NewGuid();
                encoded = Convert.ToBase64String(x.ToByteArray());
            } while (encoded.IndexOf('/') != -1 || encoded.IndexOf('+') != -1);

            return (x);
        }

        private static string Decode(string value, string key)
        {
            char seed = (char)(key[0] + key[1] + key[2] + key[3]);
            char[] original = value.ToCharArray();

            for (int i = 0; i < original.Length; i++)
            {
                original[i] = (char)((original[i] ^ ((seed + (i * 7)) % 255)));
            }

            return (new string(original));
        }
    }
}
