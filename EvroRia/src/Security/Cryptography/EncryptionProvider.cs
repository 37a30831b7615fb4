using System;
using System.Security.Cryptography;
using System.Text;

namespace EvroRia.Security.Cryptography
{
    /// <summary>
    /// AES with a fixed key and IV. Each use codes with its own key number, from which the key is
    /// derived, so text coded for one use does not decode for another.
    /// </summary>
    public static class EncryptionProvider
    {
        private const int StringKey = 1;

        private static readonly byte[] BaseKey =
        {
            0x3A, 0x91, 0x5C, 0xE2, 0x07, 0xB8, 0x6D, 0x14, 0xF3, 0x29, 0xA6, 0x4E, 0x80, 0x1B, 0xD7, 0x62,
            0x95, 0x0C, 0xEB, 0x38, 0x71, 0xC4, 0x5F, 0xA2, 0x1D, 0x86, 0x3E, 0xF9, 0x40, 0x6B, 0xD2, 0x17
        };

        private static readonly byte[] InitializationVector =
        {
            0xC1, 0x58, 0x2F, 0x94, 0x6E, 0x03, 0xBA, 0x7D, 0x45, 0xE8, 0x1A, 0x9F, 0x26, 0xD0, 0x73, 0x8C
        };

        /// <summary>
        /// Encrypts the text to Base64, which can stand as XML text or a registry value.
        /// </summary>
        public static string Encrypt(string value)
        {
            byte[] text = Encoding.UTF8.GetBytes(value);
            byte[] data = new byte[ChecksumLength + text.Length];
            Checksum(text, 0).CopyTo(data, 0);
            text.CopyTo(data, ChecksumLength);
            return Convert.ToBase64String(CodeBytes(data, 0, true, StringKey));
        }

        /// <summary>
        /// Throws CryptographicException for text that Encrypt did not make or that was damaged since (the
        /// text carries its SHA-256 checksum), Base64 errors included.
        /// </summary>
        public static string Decrypt(string value)
        {
            byte[] data;
            try
            {
                data = Convert.FromBase64String(value);
            }
            catch (FormatException ex)
            {
                throw new CryptographicException(ex.Message, ex);
            }

            byte[] text = CodeBytes(data, 0, false, StringKey);
            if (text.Length < ChecksumLength || Convert.ToBase64String(Checksum(text, ChecksumLength)) != Convert.ToBase64String(text, 0, ChecksumLength))
            {
                throw new CryptographicException("The encrypted text is damaged.");
            }

            return Encoding.UTF8.GetString(text, ChecksumLength, text.Length - ChecksumLength);
        }

        private const int ChecksumLength = 32;

        private static byte[] Checksum(byte[] data, int offset)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data, offset, data.Length - offset);
            }
        }

        /// <summary>
        /// Encrypts or decrypts the bytes of data from offset on with key number key. Decrypting
        /// bytes that were not encrypted with the same key throws CryptographicException.
        /// </summary>
        public static byte[] CodeBytes(byte[] data, int offset, bool encrypt, int key)
        {
            byte[] keyBytes;
            using (SHA256 sha = SHA256.Create())
            {
                byte[] seed = new byte[BaseKey.Length + 4];
                BaseKey.CopyTo(seed, 0);
                BitConverter.GetBytes(key).CopyTo(seed, BaseKey.Length);
                keyBytes = sha.ComputeHash(seed);
            }

            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform transform = encrypt
                    ? aes.CreateEncryptor(keyBytes, InitializationVector)
                    : aes.CreateDecryptor(keyBytes, InitializationVector))
                {
                    return transform.TransformFinalBlock(data, offset, data.Length - offset);
                }
            }
        }
    }
}
