/*
 * Encrypts strings to base64 and back with AES under the Aes.Create defaults (CBC with PKCS7
 * padding). It uses one key and IV that the first constructor call derives from fixed text with
 * PBKDF2 and keeps statically for all instances. Because the IV is fixed, the same text always
 * yields the same base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZallaFen.Encryption
{
    /// <summary>
    /// Symmetric encryption of short texts (AES, key and IV derived from a fixed passphrase) as
    /// base64 text. Decrypt throws on text that was not made by Encrypt.
    /// </summary>
    public class SDEncryption
    {
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("ZallaFen.SDEncryption");
        private static byte[] _key;
        private static byte[] _iv;

        public SDEncryption()
        {
            if (_key == null)
            {
                using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes("SDEncryption/ZallaFen", _salt, 1000))
                {
                    // Key and IV are consecutive output of one derivation: 32 bytes (AES-256),
                    // then 16 bytes. Swapping these calls or changing a length changes both, and
                    // text encrypted earlier would no longer decrypt.
                    _key = derive.GetBytes(32);
                    _iv = derive.GetBytes(16);
                }
            }
        }

        public string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(_key, _iv))
            {
                // Null is treated as empty. Empty text still gives one padded 16-byte block, so
                // Encrypt("") returns 24 base64 characters, which Decrypt turns back into "".
                byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string Decrypt(string text)
        {
            // Null and "" both give no bytes and throw below. Text that is not valid base64 throws
            // FormatException here.
            byte[] data = Convert.FromBase64String(text ?? "");

            if (data.Length == 0)
            {
                throw new CryptographicException("Nothing to decrypt.");
            }

            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(_key, _iv))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
