using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using EvroRia.Common;
using EvroRia.Security.Cryptography;
using SapiLayer1;

namespace EvroRia.Net
{
    /// <summary>
    /// What the server files share: attributes and nodes, times as the files write them, the zip
    /// archives exchanged with the server, and the names of the files uploaded.
    /// </summary>
    public static class Utility
    {
        private const string EdexTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        private static readonly string[] ComponentExtensions = { ".exe", ".msi" };

        public static void CreateAttribute(XmlNode node, string name, string value)
        {
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = value ?? string.Empty;
            node.Attributes.Append(attribute);
        }

        public static XmlNode CreateNode(XmlNode parent, string name)
        {
            XmlDocument document = parent as XmlDocument ?? parent.OwnerDocument;
            return parent.AppendChild(document.CreateElement(name));
        }

        /// <summary>The attribute's value; empty when the node or the attribute is missing.</summary>
        public static string GetAttribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node != null && node.Attributes != null ? node.Attributes[name] : null;
            return attribute != null ? attribute.Value : string.Empty;
        }

        /// <summary>An engine or vehicle identity counts when it has text other than the "Unknown" file names carry for a missing one.</summary>
        public static bool IsProvided(string identity)
        {
            return !string.IsNullOrEmpty(identity) && identity.Trim().Length > 0 && identity != "Unknown";
        }

        public static string TimeToString(DateTime time)
        {
            return Sapi.TimeToString(time);
        }

        public static DateTime TimeFromString(string time)
        {
            return Sapi.TimeFromString(time);
        }

        public static string TimeToEdexString(DateTime time)
        {
            return time.ToString(EdexTimeFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime TimeFromEdexString(string time)
        {
            return DateTime.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }

        public static byte[] Zip(IDictionary<string, byte[]> files)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, byte[]> file in files)
                    {
                        using (Stream entry = archive.CreateEntry(file.Key).Open())
                        {
                            entry.Write(file.Value, 0, file.Value.Length);
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        /// <summary>The content of one file of the archive, or null when the archive does not hold it.</summary>
        public static byte[] Unzip(byte[] zip, string fileName, ArrayList errors)
        {
            try
            {
                using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
                {
                    ZipArchiveEntry entry = archive.GetEntry(fileName);
                    if (entry == null)
                    {
                        return null;
                    }

                    using (Stream input = entry.Open())
                    using (MemoryStream output = new MemoryStream())
                    {
                        input.CopyTo(output);
                        return output.ToArray();
                    }
                }
            }
            catch (InvalidDataException e)
            {
                errors.Add(string.Format(CultureInfo.InvariantCulture, "{0}: {1}", fileName, e.Message));
                return null;
            }
        }

        public static bool Unzip(byte[] zip, string fileName, string folder, bool encrypt, ArrayList errors)
        {
            return Unzip(zip, fileName, folder, encrypt, false, errors);
        }

        /// <summary>
        /// Writes one file of the archive into folder: as it stands, or encrypted under its encrypted
        /// name (exchange files, which their documents read as EncryptionType.EXCHANGE, with that type).
        /// </summary>
        public static bool Unzip(byte[] zip, string fileName, string folder, bool encrypt, bool exchange, ArrayList errors)
        {
            byte[] content = Unzip(zip, fileName, errors);
            if (content == null)
            {
                errors.Add(string.Format(CultureInfo.InvariantCulture, "{0} is missing from the server's package.", fileName));
                return false;
            }

            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            if (!encrypt)
            {
                FileManagement.EnsureWritePossible(path);
                File.WriteAllBytes(path, content);
            }
            else if (exchange)
            {
                FileEncryptionProvider.WriteEncryptedFile(content, FileEncryptionProvider.EncryptFileName(path), EncryptionType.EXCHANGE);
            }
            else
            {
                FileEncryptionProvider.WriteEncryptedFile(content, FileEncryptionProvider.EncryptFileName(path), true);
            }

            return true;
        }

        /// <summary>True when the archive holds the file and it reads back whole.</summary>
        public static bool CheckUnzipConsistency(byte[] zip, string fileName, ArrayList errors)
        {
            int count = errors.Count;
            byte[] content = Unzip(zip, fileName, errors);
            if (content == null && errors.Count == count)
            {
                errors.Add(string.Format(CultureInfo.InvariantCulture, "{0} is missing from the server's package.", fileName));
            }

            return content != null;
        }

        /// <summary>
        /// Starts the installers the server delivered into the download folder. True when one was
        /// started: the application then closes so that it can be installed.
        /// </summary>
        public static bool CheckForAndInstallDownloadedComponents()
        {
            if (!Directory.Exists(Directories.DrumrollDownloadData))
            {
                return false;
            }

            string installer = Directory.GetFiles(Directories.DrumrollDownloadData)
                .FirstOrDefault(file => ComponentExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase));
            if (installer == null)
            {
                return false;
            }

            string target = Path.Combine(Path.GetTempPath(), Path.GetFileName(installer));
            File.Copy(installer, target, true);
            File.Delete(installer);
            Process.Start(target);
            return true;
        }

        /// <summary>A server status as one line of text, without the markup some servers wrap it in.</summary>
        public static string FilterStatus(string status)
        {
            if (string.IsNullOrEmpty(status))
            {
                return string.Empty;
            }

            string text = System.Text.RegularExpressions.Regex.Replace(status, "<[^>]*>", " ");
            return System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
        }

        public static string GetSettingsFileName(Channel channel, string reason, FileNameInformation.SettingsFileFormat format)
        {
            return FileNameInformation.FromContent(channel, reason, format).FileName;
        }

        public static string GetSettingsFileName(Channel channel, string reason, DateTime time, FileNameInformation.SettingsFileFormat format)
        {
            return FileNameInformation.FromContent(channel, reason, time, format).FileName;
        }

        /// <summary>
        /// A troubleshooting report's name as the generic uploads are named: time_esn_vin with the
        /// engine and vehicle of the first channel that knows them ("Unknown" otherwise).
        /// </summary>
        public static string GetReportName(string time, IEnumerable<Channel> channels)
        {
            string esn = null;
            string vin = null;
            foreach (Channel channel in channels ?? Enumerable.Empty<Channel>())
            {
                esn = IsProvided(esn) ? esn : SapiManager.GetEngineSerialNumber(channel);
                vin = IsProvided(vin) ? vin : SapiManager.GetVehicleIdentificationNumber(channel);
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}.TroubleshootingReport", time, IsProvided(esn) ? esn : "Unknown", IsProvided(vin) ? vin : "Unknown");
        }
    }
}
