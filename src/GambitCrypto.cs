/*
 * Provides SHA-256 hashing to an uppercase hex string and AES decryption with helpers for
 * zero-padding byte arrays to a block size. The static constructor configures one shared
 * RijndaelManaged instance as AES-128 in CBC mode with zero padding, and each DecryptBytesAES call
 * overwrites its Key and IV before decrypting.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;
using System.Security.Cryptography;

public static class GambitCrypto {

	public static RijndaelManaged aes;
	static GambitCrypto ()
	{
		RijndaelManaged aes = new RijndaelManaged();

		aes.Mode= CipherMode.CBC;
		aes.BlockSize = 128;
		aes.KeySize = 128;
		aes.FeedbackSize = 128;
		aes.Padding = PaddingMode.Zeros;
		GambitCrypto.aes = aes;
	}

	/// <summary>
	/// Two uppercase hex characters per byte, so a 32-byte SHA-256 hash becomes a 64-character
	/// string.
	/// </summary>
	static string GetStringFromHash(byte[] hash)
	{
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			result.Append(hash[i].ToString("X2"));
		}
		return result.ToString();
	}

	/// <summary>
	/// Hashes the UTF-8 bytes of the input.
	/// </summary>
	public static string GenerateSHA256String(string inputString)
	{
		SHA256 sha256 = SHA256.Create();
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(inputString);
		byte[] hash = sha256.ComputeHash(bytes);

		return GetStringFromHash(hash);
	}


	/// <summary>
	/// Fills every element with value and returns the same array, so it can be chained after new.
	/// </summary>
	public static byte[] Initialize(this byte[] array, byte value, int length)
	{
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = value;
		}
		return array;    // for convenient
	}
	
   /// <summary>
   /// Appends zero bytes up to the next multiple of blockSize and reports how many were added: a
   /// 20-byte input with blockSize 16 gives modulo 4, 12 zeros, a 32-byte result and numPadded 12.
   /// An input already aligned is returned as-is with numPadded 0.
   /// </summary>
   public static byte[] PadBytes(byte[] encryptedBytes, int blockSize, out int numPadded)
   {
       numPadded = 0;
       var modulo = encryptedBytes.Length % blockSize;
       if (modulo != 0)
       {
           var difference = blockSize - modulo;
           numPadded = difference;
           var paddBuff = new byte[difference].Initialize(0, difference);
           var paddedBuff = new byte[encryptedBytes.Length + paddBuff.Length];
           encryptedBytes.CopyTo(paddedBuff, 0);
           paddBuff.CopyTo(paddedBuff, encryptedBytes.Length);
           return paddedBuff;
       }
       return encryptedBytes;
   }
   
   /// <summary>
   /// Drops the last numPadded bytes, the count PadBytes reported.
   /// </summary>
   public static byte[] UnpadBytes(byte[] decryptedBytes, int numPadded)
   {
       if (numPadded != 0)
       {
           var unpaddedBytes = new byte[decryptedBytes.Length - numPadded];
           Array.Copy(decryptedBytes, unpaddedBytes, unpaddedBytes.Length);
           return unpaddedBytes;
       }
       return decryptedBytes;
   }


   /// <summary>
   /// Decrypts into a buffer of exactly size bytes using the shared aes instance; any exception,
   /// such as a bad key or IV length, returns null instead of throwing.
   /// </summary>
   public static byte[] DecryptBytesAES(byte[] cipherText, byte[] Key, byte[] IV, int size)
   {
		// Declare the buffer used to hold the decrypted bytes.
       byte[] decryptedBytes = new byte[size];

		try
		{
			aes.Key = Key;
			aes.IV = IV;

			// Create a decryptor to perform the stream transform.
			ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

			// Create the streams used for decryption.
			using (MemoryStream msDecrypt = new MemoryStream(cipherText))
			{
				using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
				{
				    csDecrypt.Read(decryptedBytes, 0, size);
				}
			}
		}
		catch (Exception)
		{
			return null;
		}
		return decryptedBytes;
   }

}
