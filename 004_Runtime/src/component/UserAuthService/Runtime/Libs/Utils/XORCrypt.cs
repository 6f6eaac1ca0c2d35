/*
 * ICrypt singleton whose Encrypt and Decrypt both return the given text unchanged and ignore both
 * password arguments.
 */
using BraroNia.Services.Core.Libs;
using UnityEngine.Scripting;

namespace BraroNia.Services.Accounts.Utils
{
    [Preserve]
    public class XORCrypt : Singleton<XORCrypt>, ICrypt
	{
		[Preserve]
        private XORCrypt() { }

		public string Encrypt(string clearText, string password, string password2 = "")
		{
			return clearText;
		}

		public string Decrypt(string cypherText, string password, string password2 = "")
		{
			return cypherText;
		}
	}
}
