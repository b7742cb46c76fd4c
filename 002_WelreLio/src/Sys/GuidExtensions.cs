using System;
using System.Security.Cryptography;
using System.Text;

namespace WelreLio.Sys {
	/// <summary>GUID extensions</summary>
	public static class GuidExtensions {
		#region Static Methods

		/// <summary>
		/// Create the UUID v5 (RFC 4122) for a name within the namespace specified by 
		/// <paramref name="namespaceId" />.
		/// </summary>
		/// <param name="namespaceId">Namespace unique identifier</param>
		/// <param name="name">Name</param>
		/// <returns>UUID v5 (RFC 4122)</returns>
		/// <exception cref="ArgumentNullException">
		/// If the value of <paramref name="name"/> is a 
		/// <see langword="null"/> reference.
		/// </exception>
		public static Guid CreateV5(Guid namespaceId, string name) {
			if (name == null)
				throw new ArgumentNullException(DecodeString("sEFW", "\u000EÕ©\u008F\u001B"));

			// Convert the name to a sequence of octets (as defined by the standard).
			byte[] specified_name = Encoding.UTF8.GetBytes(name);

			// Convert the namespace UUID to network order (step 3).
			byte[] specified_ns = namespaceId.ToByteArray();
			SwapByteOrder(specified_ns);

			// computing the hash.
			byte[] hash;
			using (var namespaceHasher = SHA1.Create()) {
				namespaceHasher.TransformBlock(specified_ns, 0, specified_ns.Length, null, 0);  // step 4
				namespaceHasher.TransformFinalBlock(specified_name, 0, specified_name.Length);  // steps 4 and 5 (itself and Name (Namespace ID + Name)))

				// retrieve the hash value.
				hash = namespaceHasher.Hash;
			}

			//converting the hash to UUIDv5
			var newGuid = new byte[16];
			Array.Copy(hash, 0, newGuid, 0, 16);

			newGuid[6] = (byte)((newGuid[6] & 0x0F) | 0x50); // version 5
			newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80); // - RFC 4122 variant

			SwapByteOrder(newGuid);

			return new Guid(newGuid);
		}

		internal static void SwapByteOrder(byte[] guid) {
			Swap23(guid, 0, 3);
			Swap23(guid, 1, 2);
			Swap23(guid, 4, 5);
			Swap23(guid, 6, 7);
		}
		private static void Swap23(byte[] guid, int left, int right) {
			var temp = guid[left];
			guid[left] = guid[right];
			guid[right] = temp;
		}
		/// <summary>
		/// Convert Guid to Base64 string.
		/// </summary>
		/// <param name="uuid"></param>
		/// <returns></returns>
		public static string ToBase64String(this Guid uuid) {
			return Convert.ToBase64String(uuid.ToByteArray())
				.Replace('+', '-')
				.Replace('/', '_')
				.Substring(0, 22);
		}

		/// <summary>
		/// Convert Base64 string to Guid.
		/// </summary>
		/// <param name="s"></param>
		/// <returns>Return a new Guid equal to the encoded Guid.</returns>
		public static Guid Base64ToGuid(this string s) {
			return new Guid(Convert.FromBase64String(s.Replace('-', '+')
				.Replace('_', '/') + DecodeString("÷ì", "")));
		}

		/// <summary>
		/// Мини guid - укороченный для представления
		/// </summary>
		public static string ToMiniString(this Guid uuid) {
			var s = uuid.ToString();
			var len = s.Length;
			return s.Substring(0, 4) + DecodeString("T¯¦", "çÓËòG´¨õ¬\u0094\n\u0082¶") + s.Substring(len - 4, 4);
		}

		public static Guid NewBase64SafeGuid() {
			while (true) { //ни в коем случае не должен содержать слеш
				Guid uuid = Guid.NewGuid();
				string encoded = Convert.ToBase64String(uuid.ToByteArray());

				if (encoded.IndexOf('/') == -1 && encoded.IndexOf('+') == -1)
					return uuid;
			}
		}

		private static string DecodeString(string data, string key) {
			var seed = (char)(key[0] + key[1] + key[2] + key[3]);
			var chars = data.ToCharArray();
			for (int i = 0; i < chars.Length; i++) chars[i] = (char)(((uint)chars[i]) ^ (((seed + i * 7) % 255)));
			return new string(chars);
		}
		#endregion // Static Methods
	}
}
