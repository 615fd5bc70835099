/*
 * Encrypts and decrypts strings with AES, deriving key and IV from a password through PBKDF2 with
 * a fixed salt. Encrypt turns UTF-16 text into Base64 ciphertext. Decrypt reverses this and needs
 * the same password. Decrypt logs an error and returns an empty string when the input is not
 * Base64 or will not decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptionHelper
{
	public static string Encrypt(string clearText, string EncryptionKey)
	{
		// Encoding.Unicode is UTF-16LE, so each character becomes two bytes; Decrypt must decode
		// with the same encoding.
		byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);

		using (Aes encryptor = Aes.Create())
		{
			Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
			// 32 bytes make an AES-256 key, and the IV is the next 16 bytes of the same derived
			// stream. Key must be read before IV, in the same order as in Decrypt.
			encryptor.Key = pdb.GetBytes(32);
			encryptor.IV = pdb.GetBytes(16);
			using (MemoryStream ms = new MemoryStream())
			{
				using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
				{
					cs.Write(clearBytes, 0, clearBytes.Length);
					// Closing flushes the final padded block into ms before ToArray reads it.
					cs.Close();
				}
				clearText = Convert.ToBase64String(ms.ToArray());
			}
			return clearText;
		}
	}


	public static string Decrypt(string cipherText, string EncryptionKey)
	{
		

		// Base64 text passed through URL form decoding turns '+' into spaces, so they are put back
		// before parsing.
		cipherText = cipherText.Replace(" ", "+");

		byte[] cipherBytes = null;

		try{
			cipherBytes = Convert.FromBase64String(cipherText);
		}catch( Exception e ) {

			Debug.LogError("cannot decrypt");
			return string.Empty;
		}

		using (Aes encryptor = Aes.Create())
		{
			Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, new byte[]{ 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d });
			encryptor.Key = pdb.GetBytes(32);
			encryptor.IV = pdb.GetBytes(16);
			using (MemoryStream ms = new MemoryStream())
			{
				using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
				{
					try{
						// A wrong password or damaged data usually fails here, during the final
						// block on Close, which ends in the empty-string return.
						cs.Write(cipherBytes, 0, cipherBytes.Length);
						cs.Close();
					}catch( Exception e ) {

						Debug.LogError("cannot decrypt");
						return string.Empty;
					}
				}
				cipherText = Encoding.Unicode.GetString(ms.ToArray());
			}
		}
		return cipherText;
	}
}
