/*
 * Common contract for the string ciphers; password2 is an optional second secret, used as the IV
 * by DESCrypt.
 */
namespace BraroNia.Services.Accounts.Utils
{
    public interface ICrypt
	{
		string Encrypt(string content, string password, string password2 = "");

		string Decrypt(string content, string password, string password2 = "");
	}
}
