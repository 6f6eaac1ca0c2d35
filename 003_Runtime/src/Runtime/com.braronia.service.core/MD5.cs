/*
 * Static MD5 helpers over bytes, a UTF-8 string or a file's contents, returning lowercase hex or
 * '*'-padded Base64. hashTime counts rounds: 2 gives MD5(MD5(input)), and 0 skips hashing so the
 * input itself is encoded.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BraroNia.Services.Core
{
    public static class MD5
    {
        public static string GetBase64HashFromBytes(byte[] bytes, int hashTime = 1, int padLeft = 2)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                for (int i = 0; i < hashTime; i++)
                {
                    bytes = md5.ComputeHash(bytes);
                }
            }
            string encoding = Convert.ToBase64String(bytes);
            // PadLeft only pads up to padLeft characters; one 16-byte digest is 24 Base64
            // characters, so the default of 2 changes nothing.
            return encoding.PadLeft(padLeft, '*');
        }

        public static string GetBase64HashFromString(string data, int hashTime = 1, int padLeft = 2)
        {
            // Passing 0 defers padding to the next line, so it happens once, at the caller's
            // width.
            string encoding = GetBase64HashFromBytes(Encoding.UTF8.GetBytes(data), hashTime, 0);
            return encoding.PadLeft(padLeft, '*');
        }

        public static string GetHashFromBytes(byte[] originBytes, int hashTime = 1)
        {
            var hashBytes = originBytes;
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                for (int i = 0; i < hashTime; i++)
                {
                    hashBytes = md5.ComputeHash(hashBytes);
                }
            }
            var builder = new StringBuilder();
            foreach (var b in hashBytes)
            {
                // Two lowercase hex digits per byte, so one round yields 32 characters.
                builder.Append(b.ToString("x2"));
            }
            string cl = builder.ToString();

            return cl;
        }

        public static string GetHashFromString(string data, int hashTime = 1)
        {
            var originBytes = Encoding.UTF8.GetBytes(data);
            string cl = GetHashFromBytes(originBytes, hashTime);

            return cl;
        }

        public static string GetHashFromFile(string filePath, int hashTime = 1)
        {
            // File.ReadAllBytes throws when the file is missing, and nothing here catches it.
            var originBytes = File.ReadAllBytes(filePath);
            string cl = GetHashFromBytes(originBytes, hashTime);

            return cl;
        }
    }
}
