/*
 * Decrypts a Base64 AES-CBC payload. The initialisation vector travels as text inside the string
 * itself, and the key is a constant held in the class.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CatCafe.Managers
{
    public class EncryptionManager
    {
        const string KEY = "KEY_PLACEHOLDER_";

        public string Decrypt(string encryptedString)
        {
            // Example: characters 1 to 16 become the IV and the Base64 starts at index 18, so
            // characters 0 and 17 are dropped.
            string salt = RemoveSalt(ref encryptedString, 16);

            var encoding = new UTF8Encoding();

            var encryptor = new AesManaged();
            encryptor.Key = encoding.GetBytes(KEY);
            // The IV is the UTF-8 bytes of those 16 characters, so they must be single-byte
            // characters to fill the 16-byte AES block exactly.
            encryptor.IV = encoding.GetBytes(salt);
            encryptor.Mode = CipherMode.CBC;
            encryptor.FeedbackSize = 128;

            var encryptTransform = encryptor.CreateDecryptor();

            var encryptedBytes = Convert.FromBase64String(encryptedString);

            // TransformFinalBlock throws if the padding does not check out, for example with a
            // wrong key or IV.
            var originalBytes = encryptTransform.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

            var originalString = encoding.GetString(originalBytes);

            return originalString;
        }

        private string RemoveSalt(ref string input, int saltLength)
        {
            var salt = input.Substring(1, saltLength);
            input = input.Substring(saltLength + 2);
            return salt;
        }
    }
}
