using System;
using System.Security.Cryptography;

// The message hash the client and the game's server share: HMAC-SHA256 with the game's key, in lowercase hex.
public static class SimpleHash
{
	private static readonly byte[] _key = System.Text.Encoding.UTF8.GetBytes("jbc-validating-message-key-65");

	public static string Hash(byte[] bytes)
	{
		using (HMACSHA256 hmac = new HMACSHA256(_key))
		{
			return Convert.ToHexString(hmac.ComputeHash(bytes)).ToLowerInvariant();
		}
	}

	public static uint GetHashCode(byte[] bytes)
	{
		byte[] digest = SHA256.HashData(bytes);
		return BitConverter.ToUInt32(digest, 0);
	}
}
