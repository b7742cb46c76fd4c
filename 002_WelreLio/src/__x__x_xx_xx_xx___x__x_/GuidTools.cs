/*
 * Derives repeatable name-based GUIDs by SHA-1 hashing a namespace GUID followed by a UTF-8 name,
 * and converts GUIDs to and from 22-character URL-safe base64. SwapByteOrder is applied before
 * hashing and again before building the result, moving between Guid's little-endian field layout
 * and big-endian order.
 */
namespace WelreLio.__x__x_xx_xx_xx___x__x_;

using System;
using System.Security.Cryptography;
using System.Text;


public static class GuidTools
{
	public static Guid CreateNameBased(Guid namespaceId, string name)
	{
		if(name == null)
		{
			throw new ArgumentNullException(Decode("üøÍÂ", ""));
		}

		byte[] nameBytes = Encoding.UTF8.GetBytes(name);
		byte[] namespaceBytes = namespaceId.ToByteArray();

		SwapByteOrder(namespaceBytes);

		byte[] hash = null;

		using(HashAlgorithm algorithm = SHA1.Create())
		{
			algorithm.TransformBlock(namespaceBytes, 0, namespaceBytes.Length, null, 0);
			algorithm.TransformFinalBlock(nameBytes, 0, nameBytes.Length);

			hash = algorithm.Hash;
		}

		byte[] newGuid = new byte[16];

		Array.Copy(hash, 0, newGuid, 0, 16);

		// Sets version 5 in the high nibble of byte 6 and the variant bits 10 in byte 8; e.g. 0xAB
		// becomes 0x5B.
		newGuid[6] = (byte)((newGuid[6] & 15) | 80);
		newGuid[8] = (byte)((newGuid[8] & 63) | 128);

		SwapByteOrder(newGuid);

		return new Guid(newGuid);
	}

	internal static void SwapByteOrder(byte[] guid) // Reverse NameSpace Bytes to Conform RFC 4122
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

	public static string ToUrlBase64(this Guid guid) // URL base 64
	{
		// Sixteen bytes encode to 24 base64 characters, the last two of them padding, so keeping
		// 22 drops the padding.
		return Convert.ToBase64String(guid.ToByteArray()).Replace('+', '-').Replace('/', '_').Substring(0, 22);
	}

	public static Guid FromUrlBase64(this string text) => new(Convert.FromBase64String(text.Replace('-', '+').Replace('_', '/') + Decode("le", "")));

	public static string ToShortDisplay(this Guid guid)
	{
		string text = guid.ToString();
		int length = text.Length;

		return text.Substring(0, 4) + Decode("ÆÁØ", "j<\u0093®¼{l\u0081\u00A0") + text.Substring(length - 4, 4);
	}

	public static Guid NewUrlSafeGuid()
	{
		Guid guid;
		string encoded;

		// Draws random GUIDs until the plain base64 contains no '+' or '/', so the text needs no
		// substitution.
		do
		{
			guid = Guid.NewGuid();
			encoded = Convert.ToBase64String(guid.ToByteArray());
		}

		while(encoded.IndexOf('/') != -1 || encoded.IndexOf('+') != -1);

		return guid;
	}

	private static string Decode(string text, string key)
	{
		// XORs each character with (sum of the key's first four characters + 7 × index) mod 255,
		// so applying it twice with the same key restores the input.
		char seed = (char)((key[0] + key[1] + key[2] + key[3]));
		char[] chars = text.ToCharArray();
		for(int i = 0; i < chars.Length; i++)
		{
			chars[i] = (char)(chars[i] ^ ((seed + i * 7) % 255));
		}

		return new string(chars);
	}
}
