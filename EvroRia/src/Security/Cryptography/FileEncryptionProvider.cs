using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvroRia.Security.Cryptography
{
    /// <summary>
    /// An encrypted file is a header (marker, the EncryptionType it was written with, SHA-256 of
    /// type and content) followed by the content coded through EncryptionProvider.CodeBytes. An
    /// encrypted file name is the coded name in lower-case Base32 with the extension ".enc".
    /// </summary>
    public static class FileEncryptionProvider
    {
        private const int ContentKey = 4;
        private const int NameKey = 2;
        private const string NameExtension = ".enc";
        private const string Base32Digits = "abcdefghijklmnopqrstuvwxyz234567";

        // Text, XML and gzip never start with a NUL byte, so plain files are told apart.
        private static readonly byte[] Marker = { 0x00, 0x45, 0x52, 0x46 };
        private const int TypeOffset = 4;
        private const int ChecksumOffset = 5;
        private const int HeaderLength = ChecksumOffset + 32;

        /// <summary>
        /// Encrypts the file name part of path; the directory part is kept as it is.
        /// </summary>
        public static string EncryptFileName(string path)
        {
            string name = Path.GetFileName(path);
            byte[] coded = EncryptionProvider.CodeBytes(Encoding.UTF8.GetBytes(name), 0, true, NameKey);
            return path.Substring(0, path.Length - name.Length) + ToBase32(coded) + NameExtension;
        }

        /// <summary>
        /// A name that is not in the encrypted form (no ".enc") is returned unchanged, so plain files
        /// beside encrypted ones pass. An ".enc" name that does not decrypt throws
        /// BadFileNameException.
        /// </summary>
        public static string DecryptFileName(string path)
        {
            string name = Path.GetFileName(path);
            if (!name.EndsWith(NameExtension, StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }

            string decrypted;
            try
            {
                byte[] coded = FromBase32(name.Substring(0, name.Length - NameExtension.Length));
                byte[] plain = EncryptionProvider.CodeBytes(coded, 0, false, NameKey);
                decrypted = new UTF8Encoding(false, true).GetString(plain);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is ArgumentException)
            {
                throw new BadFileNameException(string.Format(CultureInfo.InvariantCulture, "{0} is not an encrypted file name.", name), ex);
            }

            if (decrypted.Length == 0 || decrypted.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new BadFileNameException(string.Format(CultureInfo.InvariantCulture, "{0} is not an encrypted file name.", name));
            }

            return path.Substring(0, path.Length - name.Length) + decrypted;
        }

        /// <summary>
        /// Returns null when the file does not exist. With allowPlain a file without the encrypted
        /// header is returned as it is; without it such a file throws InvalidChecksumException.
        /// Any EncryptionType is accepted.
        /// </summary>
        public static byte[] ReadEncryptedFile(string path, bool allowPlain)
        {
            return Read(path, null, allowPlain);
        }

        /// <summary>
        /// Returns null when the file does not exist. A file without the encrypted header, or whose
        /// checksum fails, throws InvalidChecksumException; one written with another type throws
        /// WrongEncryptionTypeException. Data also reads what DataIntegrityCheck wrote (the events
        /// file). XorOnly is the upload's reader of files of every kind (settings, events, reports,
        /// and the log files SapiLayer1 writes itself): it takes any type and plain files.
        /// </summary>
        public static byte[] ReadEncryptedFile(string path, EncryptionType type)
        {
            if (type == EncryptionType.XorOnly)
            {
                return Read(path, null, true);
            }

            return Read(path, type, false);
        }

        /// <summary>
        /// With encrypt false the bytes are written plain. An encrypted file is marked with Any.
        /// </summary>
        public static void WriteEncryptedFile(byte[] data, string path, bool encrypt)
        {
            if (encrypt)
            {
                WriteEncryptedFile(data, path, EncryptionType.Any);
            }
            else
            {
                File.WriteAllBytes(path, data);
            }
        }

        public static void WriteEncryptedFile(byte[] data, string path, EncryptionType type)
        {
            byte[] coded = EncryptionProvider.CodeBytes(data, 0, true, ContentKey);
            byte[] file = new byte[HeaderLength + coded.Length];
            Marker.CopyTo(file, 0);
            file[TypeOffset] = (byte)type;
            Buffer.BlockCopy(coded, 0, file, HeaderLength, coded.Length);
            Checksum(file).CopyTo(file, ChecksumOffset);
            File.WriteAllBytes(path, file);
        }

        private static byte[] Read(string path, EncryptionType? expected, bool allowPlain)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            byte[] file = File.ReadAllBytes(path);
            if (!HasMarker(file))
            {
                if (allowPlain)
                {
                    return file;
                }

                throw new InvalidChecksumException(string.Format(CultureInfo.InvariantCulture, "{0} is not an encrypted file.", path));
            }

            byte[] checksum = Checksum(file);
            for (int i = 0; i < checksum.Length; i++)
            {
                if (file[ChecksumOffset + i] != checksum[i])
                {
                    throw new InvalidChecksumException(string.Format(CultureInfo.InvariantCulture, "Checksum failure in {0}.", path));
                }
            }

            EncryptionType stored = (EncryptionType)file[TypeOffset];
            if (expected.HasValue && stored != expected.Value
                && !(expected.Value == EncryptionType.Data && stored == EncryptionType.DataIntegrityCheck))
            {
                throw new WrongEncryptionTypeException(string.Format(CultureInfo.InvariantCulture, "{0} is encrypted as {1}, not {2}.", path, stored, expected.Value));
            }

            try
            {
                return EncryptionProvider.CodeBytes(file, HeaderLength, false, ContentKey);
            }
            catch (CryptographicException ex)
            {
                throw new InvalidChecksumException(string.Format(CultureInfo.InvariantCulture, "Checksum failure in {0}.", path), ex);
            }
        }

        private static bool HasMarker(byte[] file)
        {
            if (file.Length < HeaderLength)
            {
                return false;
            }

            for (int i = 0; i < Marker.Length; i++)
            {
                if (file[i] != Marker[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// SHA-256 of the type byte and the coded content.
        /// </summary>
        private static byte[] Checksum(byte[] file)
        {
            using (SHA256 sha = SHA256.Create())
            {
                sha.TransformBlock(file, TypeOffset, 1, null, 0);
                sha.TransformFinalBlock(file, HeaderLength, file.Length - HeaderLength);
                return sha.Hash;
            }
        }

        private static string ToBase32(byte[] data)
        {
            StringBuilder text = new StringBuilder((data.Length * 8 + 4) / 5);
            int buffer = 0;
            int bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    text.Append(Base32Digits[(buffer >> bits) & 31]);
                }
            }

            if (bits > 0)
            {
                text.Append(Base32Digits[(buffer << (5 - bits)) & 31]);
            }

            return text.ToString();
        }

        private static byte[] FromBase32(string text)
        {
            byte[] data = new byte[text.Length * 5 / 8];
            int buffer = 0;
            int bits = 0;
            int count = 0;
            foreach (char c in text.ToLowerInvariant())
            {
                int digit = Base32Digits.IndexOf(c);
                if (digit < 0)
                {
                    throw new FormatException("Not a Base32 digit: " + c);
                }

                buffer = (buffer << 5) | digit;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    data[count++] = (byte)(buffer >> bits);
                }
            }

            return data;
        }
    }
}
