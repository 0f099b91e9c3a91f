/*
 * Encrypts a string into AES bytes and decrypts such bytes back, using a fixed key and IV taken
 * from constants, so Decrypt only reverses output produced by Encrypt with the same constants.
 * Text goes through a StreamWriter into a CryptoStream over memory, and decryption reads the same
 * chain in reverse.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DorvaRel.Helper
{
    internal static class CryptoHelper
    {
        /// <summary>
        /// Converted with ASCII, so the character count is the byte count: 32 characters give a
        /// 256-bit key and 16 give the 128-bit IV that AES requires. Other lengths make the Key or
        /// IV setter throw.
        /// </summary>
        private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER_32_CH";
        private const string InitializationVector = "IV_PLACEHOLDER16";

        public static byte[] Encrypt(string text)
        {
            byte[] encrypted;
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = Encoding.ASCII.GetBytes(EncryptionKey);
                aes.IV = Encoding.ASCII.GetBytes(InitializationVector);

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter writer = new StreamWriter(cryptoStream))
                        {
                            writer.Write(text);
                        }

                        // Read only after the writer is disposed, which flushes the final padded
                        // block. MemoryStream.ToArray still works on the closed stream.
                        encrypted = ms.ToArray();
                    }
                }
            }

            return encrypted;
        }

        /// <summary>
        /// Input that was not produced by Encrypt, or that was cut short, fails padding removal and
        /// throws CryptographicException.
        /// </summary>
        public static string Decrypt(byte[] value)
        {
            string decrypted = string.Empty;
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = Encoding.ASCII.GetBytes(EncryptionKey);
                aes.IV = Encoding.ASCII.GetBytes(InitializationVector);

                //Create the streams used for decryption.
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream ms = new MemoryStream(value))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream))
                        {
                            decrypted = reader.ReadToEnd();
                        }
                    }
                }


            }

            return decrypted;
        }
    }
}
