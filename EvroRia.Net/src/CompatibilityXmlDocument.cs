/*
 * Reads and writes an encrypted XML file that holds a compatibility table. Serialize builds a
 * document whose root holds one "compatibilitytable" element filled by the table, saves it to
 * memory, and writes the bytes encrypted under the encrypted form of the path. Deserialize reads
 * and decrypts that file, loads the XML, checks the document class and schema version, and then
 * deserializes the table node. Checksum and encryption-type exceptions are passed to ReportError
 * instead of being thrown, and the document's LoadErrors are copied into the caller's list.
 * GetSchema supplies validation schemas from embedded resources.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using EvroRia.Security.Cryptography;
using EvroRia.Common;
using System.Globalization;

namespace EvroRia.Net
{
    /// <summary>
    /// Class to provide functionality to read and write to the software requirements xml file.
    /// </summary>
    public class CompatibilityXmlDocument : DrumrollXmlDocument
    {
        /// <summary>
        /// Only this version is accepted: Deserialize rejects any other SchemaVersion, and new
        /// documents are written with it.
        /// </summary>
        private const int Drumroll1_0 = 1;
        private const int CurrentVersion = Drumroll1_0;
        private const string SupportedDocumentClass = "compatibility";
        
        /// <summary>
        /// Used only by Serialize, so a written document always carries the current class and
        /// version.
        /// </summary>
        private CompatibilityXmlDocument(CompatibilityTable table)
            : base(SupportedDocumentClass, CurrentVersion, throwOnWarning: false)
        {
            XmlNode compatibilityTableElement = this.CreateElement("compatibilitytable");
            table.Serialize(compatibilityTableElement);
            this.AppendChildUnderRoot(compatibilityTableElement);
        }

        /// <summary>
        /// Used by Deserialize to get an empty document that Load then fills.
        /// </summary>
        private CompatibilityXmlDocument()
        {   
        }

        /// <summary>
        /// Load and validate this document and test the type.
        /// </summary>
        protected override void InternalLoad()
        {
            base.InternalLoad();

            if (DocumentClass != SupportedDocumentClass)
            {
                ReportError(new System.NotSupportedException("XML data is of an incorrect class"));
            }
        }

        /// <summary>
        /// GetSchema callback function. Retrieve the XmLSchema with the specified name.
        /// </summary>
        /// <param name="name">The name of the schema file.</param>
        /// <returns>An XmlSchema class if the file was located and read, a null reference otherwise.</returns>
        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema s = null;
            try
            {
                // Schemas are embedded resources named "EvroRia.Net." plus the schema name. A
                // missing resource gives a null schema instead of an exception.
                Stream stream = GetType().Assembly.GetManifestResourceStream(
                    string.Format(CultureInfo.InvariantCulture, "EvroRia.Net.{0}", name));

                // A missing resource leaves the stream null, so the method returns null without
                // reading.
                if (stream != null)
                {
                    // Compile problems found while reading the schema go through ShowCompileError
                    // to ReportError.
                    s = XmlSchema.Read(stream, ShowCompileError);
                }
            }
            catch (XmlSchemaException schemaError)
            {
                ReportError(schemaError);
            }

            return s;
        }

        private void ShowCompileError(object sender, ValidationEventArgs e)
        {
            ReportError(e.Exception);
        }

        internal static CompatibilityTable Deserialize(string path, ArrayList loadErrors)
        {
            CompatibilityTable table = null;
            CompatibilityXmlDocument doc = new CompatibilityXmlDocument();

            byte[] bytes = null;
            try
            {
                // The path is passed through EncryptFileName first, the same transform Serialize
                // applies, so both sides use the same file name on disk.
                bytes = FileEncryptionProvider.ReadEncryptedFile(
                    FileEncryptionProvider.EncryptFileName(path),
                    EncryptionType.Unique);
            }
            catch (InvalidChecksumException ex)
            {
                doc.ReportError(ex);
            }
            catch (WrongEncryptionTypeException ex)
            {
                doc.ReportError(ex);
            }

            // If either caught exception occurred, bytes is still null, so loading is skipped and
            // the method returns a null table.
            if (bytes != null)
            {
                MemoryStream ms = new MemoryStream(bytes);
                doc.Load(ms);

                if (doc.DocumentClass != SupportedDocumentClass)
                {
                    doc.ReportError(new System.NotSupportedException("XML data is of an incorrect class"));
                }
                else
                {
                    XmlNode tableNode;
                    int ver = doc.SchemaVersion;
                    // For example, a file with SchemaVersion 2 gets an error here and no table.
                    if (ver == CurrentVersion)
                    {
                        tableNode = doc.SelectSingleNodeFromRoot(@"compatibilitytable");
                        table = CompatibilityTable.Deserialize(tableNode);
                    }
                    else
                    {
                        doc.ReportError(new System.NotSupportedException("Unsupported schema version encountered"));
                    }
                }
            }

            // The errors are appended on every path, including a successful load, so callers
            // should check both the list and the returned table.
            loadErrors.AddRange(doc.LoadErrors);

            return table;
        }

        internal static void Serialize(string path, CompatibilityTable table)
        {
            MemoryStream ms = new MemoryStream();
            CompatibilityXmlDocument doc = new CompatibilityXmlDocument(table);
            doc.Save(ms);

            string encryptedPath = FileEncryptionProvider.EncryptFileName(path);
            // This uses the encrypted file name, the same name that Deserialize reads.
            FileManagement.EnsureWritePossible(encryptedPath);
            FileEncryptionProvider.WriteEncryptedFile(
                ms.ToArray(),
                encryptedPath,
                EncryptionType.Unique);
        }
    }
}
