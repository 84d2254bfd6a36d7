/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, using the UTF-8 bytes of
 * the two constructor strings as key and IV, with the ciphertext carried as Base64. Each call
 * makes a fresh Aes object, and any failure is logged and comes back as null.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// 서버 통신 암호화 (AES-128-CBC, PKCS7, Base64)
public class AESEncoder
{
	byte[] m_key;
	byte[] m_iv;

	public AESEncoder(string key, string iv)
	{
		// Lengths are not checked here: a key whose UTF-8 bytes are not 16, 24 or 32 long, or an
		// IV that is not 16 bytes, makes every Encrypt and Decrypt call log an exception and
		// return null.
		m_key = Encoding.UTF8.GetBytes(key);
		m_iv = Encoding.UTF8.GetBytes(iv);
	}

	public string Encrypt(string plainText)
	{
		try
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = m_key;
				byte[] data = Encoding.UTF8.GetBytes(plainText);
				return Convert.ToBase64String(aes.EncryptCbc(data, m_iv, PaddingMode.PKCS7));
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
			return null;
		}
	}

	public string Decrypt(string cipherText)
	{
		try
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = m_key;
				byte[] data = Convert.FromBase64String(cipherText);
				return Encoding.UTF8.GetString(aes.DecryptCbc(data, m_iv, PaddingMode.PKCS7));
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
			return null;
		}
	}
}
