/*
 * Decrypts stored passwords: each instance derives an AES key and IV once with PBKDF2, and
 * DecryptPassword turns Base64 text back into UTF-8 with them.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelriRix.Share
{
    // Passwords in the configuration and settings are stored encrypted (AES, Base64 text)
    public class PasswordHelpers
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SelriRix.Share.PasswordHelpers");
        private const string PassPhrase = "SelriRix";

        private readonly byte[] _key;
        private readonly byte[] _iv;

        public PasswordHelpers()
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(PassPhrase, Salt, 1000))
            {
                // The derived stream continues across calls, so the 32-byte key must be read
                // before the 16-byte IV, or both values change.
                _key = derive.GetBytes(32);
                _iv = derive.GetBytes(16);
            }
        }

        // Decrypt a stored password
        public string DecryptPassword(string cipherText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(_key, _iv))
            {
                // Invalid Base64 throws FormatException before any decryption.
                byte[] cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
