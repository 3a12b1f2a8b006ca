using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace UPlatform
{
    /// <summary>
    /// Writes and reads the client's cache files. File names are the Constants.CacheFileNames
    /// values, which start with a separator and are appended to persistentDataPath. An encrypting
    /// serialiser stores the text AES-encrypted with a key made from the device identifier, so the
    /// cache only reads back on the device that wrote it.
    /// </summary>
    public class ReturnedDataSerialiser
    {
        private readonly bool _encrypt;

        public ReturnedDataSerialiser() : this(false)
        {
        }

        public ReturnedDataSerialiser(bool encrypt)
        {
            _encrypt = encrypt;
        }

        public void Serialise(string content, string fileName)
        {
            File.WriteAllText(Application.persistentDataPath + fileName, _encrypt ? Encrypt(content) : content);
        }

        /// <summary>
        /// Throws when the file does not exist; callers check for it first.
        /// </summary>
        public string Deserialise(string fileName)
        {
            string stored = File.ReadAllText(Application.persistentDataPath + fileName);
            return _encrypt ? Decrypt(stored) : stored;
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
            return aes;
        }

        // The random IV goes in front of the cipher text, and both are stored as Base64.
        private static string Encrypt(string content)
        {
            using (var aes = CreateAes())
            {
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(content), aes.IV);
                byte[] stored = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(stored, 0);
                cipher.CopyTo(stored, aes.IV.Length);
                return Convert.ToBase64String(stored);
            }
        }

        private static string Decrypt(string stored)
        {
            byte[] bytes = Convert.FromBase64String(stored);
            using (var aes = CreateAes())
            {
                byte[] iv = new byte[16];
                Array.Copy(bytes, iv, iv.Length);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(bytes, iv.Length, bytes.Length - iv.Length), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
