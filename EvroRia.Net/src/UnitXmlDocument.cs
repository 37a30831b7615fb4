using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using EvroRia.Common;
using EvroRia.Security.Cryptography;

namespace EvroRia.Net
{
    /// <summary>
    /// The unit file (Unit.xml in the download folder): each unit the server answered for, with its
    /// settings files, devices and automatic operations, as one "unit" element under the root.
    /// </summary>
    public class UnitXmlDocument : DrumrollXmlDocument
    {
        private const int Drumroll1_0 = 1;

        private const int CurrentVersion = Drumroll1_0;

        private const string SupportedDocumentClass = "unit";

        private UnitXmlDocument(Collection<UnitInformation> units)
            : base(SupportedDocumentClass, CurrentVersion, false)
        {
            foreach (UnitInformation unit in units)
            {
                XmlNode node = CreateElement("unit");
                // Each unit is written into its own "unit" element under the root.
                unit.Write(node, true);
                AppendChildUnderRoot(node);
            }
        }

        private UnitXmlDocument()
        {
        }

        protected override void InternalLoad()
        {
            base.InternalLoad();

            // A document of another class is reported as an error and not rejected here.
            if (DocumentClass != SupportedDocumentClass)
            {
                ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }

        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema schema = null;
            try
            {
                // Schemas are embedded resources named "EvroRia.Net." plus the schema name; with
                // no such resource the schema is null and no error is reported.
                Stream stream = GetType().Assembly.GetManifestResourceStream(string.Format(CultureInfo.InvariantCulture, "EvroRia.Net.{0}", name));
                if (stream != null)
                {
                    schema = XmlSchema.Read(stream, ShowCompileError);
                }
            }
            catch (XmlSchemaException e)
            {
                ReportError(e);
            }

            return schema;
        }

        private void ShowCompileError(object sender, ValidationEventArgs e)
        {
            ReportError(e.Exception);
        }

        /// <summary>Never null: without a file, or with one that can't be read, the list is empty and loadErrors says why.</summary>
        public static Collection<UnitInformation> Deserialize(string path, ArrayList loadErrors)
        {
            Collection<UnitInformation> units = new Collection<UnitInformation>();
            UnitXmlDocument doc = new UnitXmlDocument();

            byte[] data = null;
            try
            {
                // The path is mapped to its encrypted file name. Only checksum and
                // wrong-encryption-type failures become load errors; any other exception reaches
                // the caller.
                data = FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(path), EncryptionType.Unique);
            }
            catch (InvalidChecksumException e)
            {
                doc.ReportError(e);
            }
            catch (WrongEncryptionTypeException e)
            {
                doc.ReportError(e);
            }

            if (data != null)
            {
                doc.Load(new MemoryStream(data));
                // On a wrong class or version, no unit is read and the list stays empty.
                if (doc.DocumentClass != SupportedDocumentClass)
                {
                    doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
                }
                else if (doc.SchemaVersion != Drumroll1_0)
                {
                    doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
                }
                else
                {
                    foreach (XmlNode node in doc.SelectNodesFromRoot("unit"))
                    {
                        units.Add(new UnitInformation(node));
                    }
                }
            }

            // Errors are appended to the caller's list, even when units were read.
            loadErrors.AddRange(doc.LoadErrors);
            return units;
        }

        public static void Serialize(string path, Collection<UnitInformation> units)
        {
            // The whole document is built in memory and encrypted in a single write.
            MemoryStream stream = new MemoryStream();
            new UnitXmlDocument(units).Save(stream);

            string encryptedPath = FileEncryptionProvider.EncryptFileName(path);
            // The check is made on the encrypted name, the file actually written.
            FileManagement.EnsureWritePossible(encryptedPath);
            FileEncryptionProvider.WriteEncryptedFile(stream.ToArray(), encryptedPath, EncryptionType.Unique);
        }
    }
}
