/*
 * Implements ICrypt with RSA OAEP, taking the key as an XML key string. Encrypt splits the UTF-8
 * bytes into chunks small enough for one RSA operation each and joins the encrypted blocks into
 * one Base64 string. Decrypt cuts that data back into key-sized blocks, decrypts each one and
 * decodes the joined bytes. It needs the private key that matches the public key used to encrypt.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using BraroNia.Services.Core.Libs;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Utils
{
    [Preserve]
    public class RSACrypt : Singleton<RSACrypt>, ICrypt
	{
		[Preserve]
		public RSACrypt() { }

		public string Encrypt(string content, string xmlPublicKey, string password2 = "")
		{
			UTF8Encoding utf8Encoding = new UTF8Encoding();
			string result;
			using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider())
			{
				rsaCryptoServiceProvider.FromXmlString(xmlPublicKey);
				byte[] bytes = utf8Encoding.GetBytes(content);
				// OAEP with SHA-1 adds 42 bytes of overhead. A 2048-bit key therefore takes at
				// most 256 - 42 = 214 plaintext bytes per chunk, and each chunk encrypts to 256
				// bytes.
				int maxBlockLength = rsaCryptoServiceProvider.KeySize / 8 - 42;
				List<byte> list = new List<byte>();
				int srcOffset = 0;
				while (srcOffset < bytes.Length)
				{
					int blockLength = Math.Min(maxBlockLength, bytes.Length - srcOffset);
					byte[] block = new byte[blockLength];
					Buffer.BlockCopy(bytes, srcOffset, block, 0, blockLength);
					byte[] encryptedBlock = rsaCryptoServiceProvider.Encrypt(block, true);
					list.AddRange(encryptedBlock);
					srcOffset += blockLength;
				}
				result = Convert.ToBase64String(list.ToArray());
			}
			return result;
		}

		public string Decrypt(string content, string xmlPrivateKey, string password2 = "")
		{
			string plainText;
			using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider())
			{
				rsaCryptoServiceProvider.FromXmlString(xmlPrivateKey);
				byte[] cipherBytes = Convert.FromBase64String(content);
				int blockLength = rsaCryptoServiceProvider.KeySize / 8;
				int cipherLength = cipherBytes.Length;
				// Empty input decrypts to an empty string; this is also what Encrypt produces for
				// an empty string.
				if (cipherLength == 0)
				{
					plainText = "";
				}
				else
				{
					int blockCount = cipherLength / blockLength;
					List<byte> list = new List<byte>();
					for (int i = 0; i < blockCount; i++)
					{
						byte[] block = new byte[blockLength];
						Array.Copy(cipherBytes, blockLength * i, block, 0, blockLength);
						byte[] decryptedBlock = rsaCryptoServiceProvider.Decrypt(block, true);
						list.AddRange(decryptedBlock);
					}
					// The bytes are joined before UTF-8 decoding, so a character split across two
					// encrypted chunks is rebuilt correctly.
					plainText = Encoding.UTF8.GetString(list.ToArray());
				}
			}
			return plainText;
		}
	}
}
