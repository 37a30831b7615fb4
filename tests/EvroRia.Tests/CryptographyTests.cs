using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EvroRia.Security.Cryptography;
using Xunit;

namespace EvroRia.Tests
{
    public class CryptographyTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets a folder of its own, and Dispose
        /// can delete it recursively.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "EvroRiaCrypto" + Guid.NewGuid().ToString("N"));
        private readonly byte[] content = Encoding.UTF8.GetBytes("<file><events/></file>");

        public CryptographyTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        [Fact]
        public void SettingValueEncryptsAndDecrypts()
        {
            string encrypted = EncryptionProvider.Encrypt("<Value>secret</Value>");
            // The plain text must not appear in the encrypted form.
            Assert.DoesNotContain("secret", encrypted);
            Assert.Equal("<Value>secret</Value>", EncryptionProvider.Decrypt(encrypted));
            // SettingsXmlDocument skips a node whose value does not decrypt.
            Assert.ThrowsAny<CryptographicException>(() => EncryptionProvider.Decrypt("plain value"));
            // One character changed in the first block decrypts to garbage, which the checksum refuses.
            Assert.ThrowsAny<CryptographicException>(() => EncryptionProvider.Decrypt((encrypted[0] == 'A' ? "B" : "A") + encrypted.Substring(1)));
        }

        [Fact]
        public void FileUnderEncryptedNameReadsBack()
        {
            string path = Path.Combine(directory, "DDDLLicense.xml");
            string encryptedPath = FileEncryptionProvider.EncryptFileName(path);
            // Only the file name is encrypted; the folder stays as it was.
            Assert.Equal(directory, Path.GetDirectoryName(encryptedPath));
            Assert.DoesNotContain("DDDLLicense", encryptedPath);

            FileEncryptionProvider.WriteEncryptedFile(content, encryptedPath, true);
            // The write leaves exactly one file, under the encrypted name, with no plain-named or
            // temporary file beside it.
            Assert.Equal(new[] { encryptedPath }, Directory.GetFiles(directory));
            Assert.DoesNotContain("events", Encoding.UTF8.GetString(File.ReadAllBytes(encryptedPath)));
            Assert.Equal(content, FileEncryptionProvider.ReadEncryptedFile(encryptedPath, true));
            Assert.Equal(path, FileEncryptionProvider.DecryptFileName(encryptedPath));
            // A file that does not exist reads as null rather than throwing.
            Assert.Null(FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(Path.Combine(directory, "absent.xml")), true));
        }

        [Fact]
        public void TypedFileReadsOnlyAsItsType()
        {
            string path = Path.Combine(directory, "events");
            FileEncryptionProvider.WriteEncryptedFile(content, path, EncryptionType.DataIntegrityCheck);
            // A file written as DataIntegrityCheck also reads back as Data and as XorOnly.
            // EXCHANGE is refused with its own exception, not a checksum error.
            Assert.Equal(content, FileEncryptionProvider.ReadEncryptedFile(path, EncryptionType.Data));
            Assert.Equal(content, FileEncryptionProvider.ReadEncryptedFile(path, EncryptionType.XorOnly));
            Assert.Throws<WrongEncryptionTypeException>(() => FileEncryptionProvider.ReadEncryptedFile(path, EncryptionType.EXCHANGE));
        }

        [Fact]
        public void PlainFileReadOnlyWhereAllowed()
        {
            string path = Path.Combine(directory, "guide.adf");
            File.WriteAllBytes(path, content);
            // A name that was never encrypted comes back unchanged.
            Assert.Equal(path, FileEncryptionProvider.DecryptFileName(path));
            // An unencrypted file is returned as it is with true and with XorOnly. With false or
            // Symantec it fails its checksum.
            Assert.Equal(content, FileEncryptionProvider.ReadEncryptedFile(path, true));
            Assert.Equal(content, FileEncryptionProvider.ReadEncryptedFile(path, EncryptionType.XorOnly));
            Assert.Throws<InvalidChecksumException>(() => FileEncryptionProvider.ReadEncryptedFile(path, false));
            Assert.Throws<InvalidChecksumException>(() => FileEncryptionProvider.ReadEncryptedFile(path, EncryptionType.Symantec));
        }

        [Fact]
        public void CorruptedFileFailsItsChecksum()
        {
            string path = Path.Combine(directory, "compatibility");
            FileEncryptionProvider.WriteEncryptedFile(content, path, EncryptionType.Unique);
            byte[] bytes = File.ReadAllBytes(path);
            // Only the lowest bit of the last byte is flipped.
            bytes[bytes.Length - 1] ^= 0x01;
            File.WriteAllBytes(path, bytes);
            Assert.Throws<InvalidChecksumException>(() => FileEncryptionProvider.ReadEncryptedFile(path, EncryptionType.Unique));
            // The bool form of the read detects the same damage.
            Assert.Throws<InvalidChecksumException>(() => FileEncryptionProvider.ReadEncryptedFile(path, true));
        }

        [Fact]
        public void DamagedEncryptedNameIsBad()
        {
            string name = Path.GetFileName(FileEncryptionProvider.EncryptFileName("Events.xml"));
            // An extra leading character and a name that was never encrypted are both refused as
            // bad names.
            Assert.Throws<BadFileNameException>(() => FileEncryptionProvider.DecryptFileName("a" + name));
            Assert.Throws<BadFileNameException>(() => FileEncryptionProvider.DecryptFileName("not-base32.enc"));
        }
    }
}
