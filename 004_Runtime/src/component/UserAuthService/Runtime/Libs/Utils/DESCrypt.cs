/*
 * Implements ICrypt with DES as a singleton. Text is UTF-8 encoded, transformed in a single
 * TransformFinalBlock call and carried as Base64 both ways. Decrypt therefore only accepts Encrypt
 * output made with the same key and IV strings.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using BraroNia.Services.Core.Libs;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Utils
{
    [Preserve]
    public class DESCrypt : Singleton<DESCrypt>, ICrypt
	{
		[Preserve]
		private DESCrypt() { }

		public string Encrypt(string cleartext, string password, string password2 = "")
		{
			byte[] data = Encoding.UTF8.GetBytes(cleartext);
			byte[] key = Encoding.UTF8.GetBytes(password);
			// When password2 is empty, the key bytes also serve as the IV. DES needs each of them
			// to encode to exactly 8 bytes, e.g. "abcdefgh".
			byte[] iv = string.IsNullOrEmpty(password2) ? key : Encoding.UTF8.GetBytes(password2);
			string result;
			using (var symmetricAlgorithm = new DESCryptoServiceProvider())
			{
				ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor(key, iv);
				// With the provider's default padding, 5 plaintext bytes fill one 8-byte block,
				// which becomes a 12-character Base64 string.
				result = Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
			}
			return result;
		}

		public string Decrypt(string ciphertext, string password, string password2 = "")
		{
			byte[] data = Convert.FromBase64String(ciphertext);
			byte[] key = Encoding.UTF8.GetBytes(password);
			byte[] iv = string.IsNullOrEmpty(password2) ? key : Encoding.UTF8.GetBytes(password2);
			string cleartext;
			using (var symmetricAlgorithm = new DESCryptoServiceProvider())
			{
				ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor(key, iv);
				cleartext = Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
			}
			return cleartext;
		}
	}
}
