/*
 * DecryptBytes accepts only Base64, so the raw bytes from EncryptBytes must be Base64-encoded
 * before they can be decrypted here. Decrypt reverses either encoding once the caller says which
 * one was used. Any Base64, length or padding failure while decrypting is logged and turns into
 * null rather than an exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// The encryption the client and the game's server share: AES-256-CBC with the game's key and a random IV sent
// before the cipher text. Encrypt/Decrypt(false) carry UTF-16 text, EncryptBytes/DecryptBytes UTF-8 bytes.
public static class SimpleEncryption
{
	/// <summary>
	/// SHA-256 gives 32 bytes, and that length is what makes the key an AES-256 key.
	/// </summary>
	private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("jbc-simple-encryption-key-65"));

	public static string Encrypt(string msg)
	{
		return Convert.ToBase64String(EncryptRaw(Encoding.Unicode.GetBytes(msg)));
	}

	public static byte[] EncryptBytes(string msg)
	{
		return EncryptRaw(Encoding.UTF8.GetBytes(msg));
	}

	public static string Decrypt(string msg, bool utf8)
	{
		byte[] plain = DecryptBytes(msg);
		if (plain == null)
		{
			return null;
		}
		return utf8 ? Encoding.UTF8.GetString(plain) : Encoding.Unicode.GetString(plain);
	}

	public static byte[] DecryptBytes(string msg)
	{
		try
		{
			byte[] data = Convert.FromBase64String(msg);
			using (Aes aes = Aes.Create())
			{
				aes.Key = _key;
				byte[] iv = new byte[16];
				// Input shorter than 16 bytes makes Array.Copy throw, which lands in the catch and
				// returns null.
				Array.Copy(data, iv, 16);
				return aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv);
			}
		}
		catch (Exception e)
		{
			FC.Debug.Log("SimpleEncryption.DecryptBytes failed: " + e.Message);
			return null;
		}
	}

	private static byte[] EncryptRaw(byte[] plain)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = _key;
			// A fresh IV on every call means the same text encrypts to different output each time.
			byte[] iv = RandomNumberGenerator.GetBytes(16);
			byte[] cipher = aes.EncryptCbc(plain, iv);
			byte[] result = new byte[16 + cipher.Length];
			Array.Copy(iv, result, 16);
			Array.Copy(cipher, 0, result, 16, cipher.Length);
			return result;
		}
	}
}
