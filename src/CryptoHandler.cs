using System;
using System.Security.Cryptography;
using System.Text;

namespace Habanero.Licensing
{
    /// <summary>
    /// Hashes license data and encrypts or decrypts the hash under a fixed key, giving the license code.
    /// </summary>
    internal class CryptoHandler
    {
        private static readonly byte[] key =
        {
            0xd1, 0x1a, 0x0a, 0x81, 0x97, 0xfd, 0x89, 0x4d, 0xcc, 0xab, 0xbf, 0xae, 0x3a, 0xa7, 0x97, 0x2b,
            0xe1, 0x04, 0xc7, 0x73, 0x8d, 0xb3, 0x39, 0xce, 0x3b, 0x9a, 0x4b, 0xbe, 0xa1, 0x2a, 0x30, 0xee
        };

        internal static byte[] GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value);
        }

        // SHA-256 of the data, then AES either way; the hash is two whole blocks, so no padding
        internal byte[] EncryptOrDecrypt(byte[] data, bool encrypt)
        {
            byte[] hash = SHA256.HashData(data);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return encrypt ? aes.EncryptEcb(hash, PaddingMode.None) : aes.DecryptEcb(hash, PaddingMode.None);
            }
        }

        internal string ConvertToString(byte[] value)
        {
            return Convert.ToBase64String(value);
        }
    }
}
