/*
 * Reads and writes an incompatibility table as an XML document stored in an encrypted, compressed
 * file. Serialize builds the document around one table element, saves it to memory and writes the
 * bytes under the encrypted form of the path. Deserialize reads that file back, checks the
 * document class and schema version, and rebuilds the table from the same element. Checksum,
 * encryption-type, class and version problems are passed to ReportError and copied into the
 * caller's list, and in those cases the returned table is null.
 */
namespace EvroRia.Net
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;
    using EvroRia.Common;
    using EvroRia.Security.Cryptography;

    /// <summary>
    /// Class for serializing incompatibility information for Help.
    /// </summary>
    public class EdexIncompatibilityXmlDocument : DrumrollXmlDocument
    {
        /// <summary>
        /// Deserialize switches on the stored schema version, so each new version constant needs
        /// its own case there.
        /// </summary>
        const int Drumroll1_0 = 1;
        const int CurrentVersion = Drumroll1_0;
        const string SupportedDocumentClass = "edexincompatibility";

        private EdexIncompatibilityXmlDocument(EdexIncompatibilityTable table)
            : base(SupportedDocumentClass, CurrentVersion, false)
        {
            XmlNode tableElement = this.CreateElement("edexincompatibilitytables");
            table.Write(tableElement);
            this.AppendChildUnderRoot(tableElement);
        }

        /// <summary>
        /// Used only by Deserialize, which fills the empty document by calling Load.
        /// </summary>
        private EdexIncompatibilityXmlDocument()
        {
        }

        /// <summary>
        /// Load the contents.
        /// </summary>
        protected override void InternalLoad()
        {
            base.InternalLoad();

            if (this.DocumentClass != SupportedDocumentClass)
            {
                this.ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }

        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema schema = null;
            try
            {
                // The resource name is the namespace prefix plus the schema name; for example,
                // "a.xsd" becomes "EvroRia.Net.a.xsd". A missing resource gives a null stream, so
                // null is returned.
                Stream stream = this.GetType().Assembly.GetManifestResourceStream(
                    string.Format(CultureInfo.InvariantCulture, "EvroRia.Net.{0}", name));
                if (stream != null)
                {
                    // Schema compile problems go through ShowCompileError into ReportError instead
                    // of being thrown.
                    schema = XmlSchema.Read(stream, ShowCompileError);
                }
            }
            catch (XmlSchemaException e)
            {
                this.ReportError(e);
            }

            return schema;
        }

        private void ShowCompileError(object sender, ValidationEventArgs e)
        {
            this.ReportError(e.Exception);
        }

        internal static EdexIncompatibilityTable Deserialize(string path, ArrayList loadErrors)
        {
            EdexIncompatibilityTable table = null;

            EdexIncompatibilityXmlDocument doc = new EdexIncompatibilityXmlDocument();

            byte[] file = null;
            try
            {
                // Reads from the encrypted file name, matching the name Serialize writes to.
                file = FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(path), EncryptionType.XorCompress);
            }
            catch (InvalidChecksumException sum)
            {
                doc.ReportError(sum);
            }
            catch (WrongEncryptionTypeException type)
            {
                doc.ReportError(type);
            }

            // File is still null after a caught read exception, so the table stays null.
            if (file != null)
            {
                MemoryStream stream = new MemoryStream(file);
                doc.Load(stream);

                if (doc.DocumentClass != SupportedDocumentClass)
                {
                    doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
                }
                else
                {
                    switch (doc.SchemaVersion)
                    {
                        case Drumroll1_0:
                            XmlNode tableNode = doc.SelectSingleNodeFromRoot("edexincompatibilitytables");
                            table = EdexIncompatibilityTable.Deserialize(tableNode);
                            break;
                        default:
                            doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
                            break;
                    }
                }
            }

            // Errors are appended whether or not loading succeeded, so loadErrors must not be
            // null.
            loadErrors.AddRange(doc.LoadErrors);
            return table;
        }

        internal static void Serialize(string path, EdexIncompatibilityTable table)
        {
            // The whole document is saved to memory first, so its complete bytes can be handed to
            // the encrypted write.
            MemoryStream stream = new MemoryStream();
            EdexIncompatibilityXmlDocument doc = new EdexIncompatibilityXmlDocument(table);
            doc.Save(stream);

            string encryptedPath = FileEncryptionProvider.EncryptFileName(path);
            FileManagement.EnsureWritePossible(encryptedPath);
            FileEncryptionProvider.WriteEncryptedFile(stream.ToArray(), encryptedPath, EncryptionType.XorCompress);
        }
    }
}
