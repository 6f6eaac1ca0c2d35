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
				int num = rsaCryptoServiceProvider.KeySize / 8 - 42;
				List<byte> list = new List<byte>();
				int srcOffset = 0;
				while (srcOffset < bytes.Length)
				{
					int num2 = Math.Min(num, bytes.Length - srcOffset);
					byte[] block = new byte[num2];
					Buffer.BlockCopy(bytes, srcOffset, block, 0, num2);
					byte[] array = rsaCryptoServiceProvider.Encrypt(block, true);
					list.AddRange(array);
					srcOffset += num2;
				}
				result = Convert.ToBase64String(list.ToArray());
			}
			return result;
		}

		public string Decrypt(string content, string xmlPrivateKey, string password2 = "")
		{
			string @string;
			using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider())
			{
				rsaCryptoServiceProvider.FromXmlString(xmlPrivateKey);
				byte[] array = Convert.FromBase64String(content);
				int num = rsaCryptoServiceProvider.KeySize / 8;
				int num2 = array.Length;
				if (num2 == 0)
				{
					@string = "";
				}
				else
				{
					int num3 = num2 / num;
					List<byte> list = new List<byte>();
					for (int i = 0; i < num3; i++)
					{
						byte[] array2 = new byte[num];
						Array.Copy(array, num * i, array2, 0, num);
						byte[] array3 = rsaCryptoServiceProvider.Decrypt(array2, true);
						list.AddRange(array3);
					}
					@string = Encoding.UTF8.GetString(list.ToArray());
				}
			}
			return @string;
		}
	}
}
