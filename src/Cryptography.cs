/*
 * Encrypts and decrypts bytes and UTF-8 strings with Triple DES in ECB mode, keyed by the MD5 hash
 * of a key string, with optional SevenZip compression. All calls share a single cipher instance
 * and a single hash instance, and a lock keeps each key change paired with the transform it
 * creates. Compression wraps the ciphertext, so the decompress flag must match the compress flag
 * used when encrypting. The object helpers chain JSON serialization, encryption and compression,
 * and undo them in reverse order.
 */
using System.Security.Cryptography;
using System.Text;
using SevenZip;

namespace AT.Helpers
{
    public static class Cryptography
    {
        /// <summary>
        /// Held while the shared key is set and a transform is created, so another thread cannot
        /// change the key in between.
        /// </summary>
        private static readonly object syncLock = new object();

        private static TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider
        {
            Mode = CipherMode.ECB
        };

        private static MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();

        /// <summary>
        /// Gives a 16-byte hash, which Triple DES accepts as a key; it is only called under the
        /// lock, since the MD5 instance is shared.
        /// </summary>
        private static byte[] MD5Hash(string key)
        {
            return MD5.ComputeHash(Encoding.ASCII.GetBytes(key));
        }

        private static ICryptoTransform GetEncryptor(string key)
        {
            lock (syncLock)
            {
                DES.Key = MD5Hash(key);
                return DES.CreateEncryptor();
            }
        }

        private static ICryptoTransform GetDecryptor(string key)
        {
            lock (syncLock)
            {
                DES.Key = MD5Hash(key);
                return DES.CreateDecryptor();
            }
        }

        public static byte[] Encrypt(byte[] bytesToEncrypt, string key)
        {
            return Encrypt(bytesToEncrypt, key, false);
        }

        public static byte[] Encrypt(byte[] bytesToEncrypt, string key, bool compress)
        {
            // The default PKCS7 padding rounds the output up to the next multiple of 8 bytes: 10
            // input bytes become 16, and 16 become 24.
            var encryptedBytes = GetEncryptor(key).TransformFinalBlock(bytesToEncrypt, 0, bytesToEncrypt.Length);

            if (compress)
            {
                encryptedBytes = SevenZipCompressor.CompressBytes(encryptedBytes);
            }

            return encryptedBytes;
        }

        public static byte[] Encrypt(string stringToEncrypt, string key)
        {
            return Encrypt(stringToEncrypt, key, false);
        }

        public static byte[] Encrypt(string stringToEncrypt, string key, bool compress)
        {
            return Encrypt(Encoding.UTF8.GetBytes(stringToEncrypt), key, compress);
        }

        public static byte[] Decrypt(byte[] encryptedBytes, string key)
        {
            return Decrypt(encryptedBytes, key, false);
        }

        public static byte[] Decrypt(byte[] encryptedBytes, string key, bool decompress)
        {
            if (decompress)
            {
                // Decompression must come first, because Encrypt compresses the ciphertext after
                // encrypting it.
                encryptedBytes = SevenZipExtractor.ExtractBytes(encryptedBytes);
            }

            return GetDecryptor(key).TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);
        }

        public static string DecryptToString(byte[] encryptedBytes, string key)
        {
            return DecryptToString(encryptedBytes, key, false);
        }

        public static string DecryptToString(byte[] encryptedBytes, string key, bool decompress)
        {
            return Encoding.UTF8.GetString(Decrypt(encryptedBytes, key, decompress));
        }

        public static byte[] ToEncryptedCompressedBytes(object data, string key)
        {
            return Encrypt(Serialization.Json.ToJson(data, Serialization.Json.JsonSerializationPurpose.Reinstantiation), key, true);
        }

        public static T FromEncryptedCompressedBytes<T>(byte[] bytes, string key)
        {
            return Serialization.Json.FromJson<T>(DecryptToString(bytes, key, true));
        }
    }
}
