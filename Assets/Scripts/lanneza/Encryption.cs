/*
 * Encrypt turns a string into Base64 text of Rijndael ECB ciphertext with zero padding, and
 * Decrypt reverses that, so both depend on the one static key. SetKey replaces that key for every
 * later call, and text encrypted under one key only decrypts under the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Lanneza
{
    /// <summary>
    /// Encrypts and decrypts strings with a shared symmetric key.
    /// </summary>
    public static class Encryption
    {
        private static string key = "PLACEHOLDER_KEY_0000000000000000";

        /// <summary>
        /// Set the key to use, only the first 32 characters are used.
        /// </summary>
        public static void SetKey(string newKey)
        {
            // Substring throws if newKey has fewer than 32 characters; 32 ASCII characters give a
            // 32-byte, 256-bit key.
            key = newKey.Substring(0, 32);
        }

        public static string Encrypt(this string plainText)
        {
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            byte[] encrypted;

            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.ECB;
            // Zero padding fills the last 16-byte block with zero bytes, so a 20-byte text becomes
            // 32 bytes of ciphertext.
            rijndael.Padding = PaddingMode.Zeros;
            ICryptoTransform encryptor = rijndael.CreateEncryptor(keyBytes, null);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter writer = new StreamWriter(cryptoStream))
                    {
                        // Disposing the writer flushes it and closes the CryptoStream, which
                        // writes the final padded block before ToArray reads the buffer.
                        writer.Write(plainText);
                    }
                    encrypted = memoryStream.ToArray();
                }
            }

            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(this string text)
        {
            string result = string.Empty;

            try
            {
                byte[] cipherBytes = Convert.FromBase64String(text);
                byte[] keyBytes = Encoding.ASCII.GetBytes(key);

                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.Mode = CipherMode.ECB;
                rijndael.Padding = PaddingMode.Zeros;
                ICryptoTransform decryptor = rijndael.CreateDecryptor(keyBytes, null);

                MemoryStream memoryStream = new MemoryStream(cipherBytes);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                // Plaintext is never longer than its ciphertext, so a buffer of the ciphertext's
                // length is large enough.
                byte[] plainBytes = new byte[cipherBytes.Length];
                int readCount = cryptoStream.Read(plainBytes, 0, plainBytes.Length);

                memoryStream.Close();
                cryptoStream.Close();

                // TrimEnd strips the zero padding, but it also strips any NUL characters that
                // really ended the original text.
                result = Encoding.UTF8.GetString(plainBytes, 0, readCount).TrimEnd('\0');
            }
            catch (Exception ex)
            {
                Debug.Log("Error decrypting \n\n" + text);
                // Invalid Base64 or a wrong key is logged here and the exception still reaches the
                // caller.
                throw ex;
            }

            return result;
        }
    }
}
