using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using EvroRia.Common;
using EvroRia.Security.Cryptography;

namespace EvroRia.Net
{
    /// <summary>
    /// Implements the file format for a SendRequested
    /// transaction.
    /// Version 1:
    ///  * Initial release
    /// </summary>
    public class RequestedFileXmlDocument : DrumrollXmlDocument
    {
        /// <summary>
        /// Compared with SchemaVersion when loading. It equals CurrentVersion, so documents saved
        /// by this class load through that case; raising CurrentVersion without a matching case
        /// makes its own files load as unsupported.
        /// </summary>
        private const int Drumroll1_0 = 1; // SendRequested file format: Drumroll 1.0
        private const int CurrentVersion = 1; // Version 1 of the content schema
        private const string SupportedDocumentClass = "requestedfile";

        /// <summary>
        /// Creates an instance of RequestedFileXmlDocument.
        /// </summary>
        private RequestedFileXmlDocument(IEnumerable<RequestedFileInformation> requestedFileInformation)
            : base(SupportedDocumentClass, RequestedFileXmlDocument.CurrentVersion, false)
        {
            // Each item becomes one "request" element under the root, which is the element name
            // Deserialize selects.
            foreach (RequestedFileInformation information in requestedFileInformation)
            {
                XmlNode node = CreateElement("request");
                information.Write(node);
                AppendChildUnderRoot(node);
            }
        }

        /// <summary>
        /// Used when loading, where the class and version come from the file.
        /// </summary>
        private RequestedFileXmlDocument()
        {
        }

        /// <summary>
        /// Loads the document and reports an error when the document class
        /// does not match the expected one.
        /// </summary>
        protected override void InternalLoad()
        {
            base.InternalLoad();
            if (this.DocumentClass != SupportedDocumentClass)
            {
                ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }

        /// <see cref="DrumrollXmlDocument.GetSchema" />
        protected override System.Xml.Schema.XmlSchema GetSchema(string name)
        {
            System.Xml.Schema.XmlSchema schema = null;

            //Returns the schema identified by name.
            #region GetSchema
            try
            {
                // The schema is an embedded resource named "EvroRia.Net." plus the name, in the
                // assembly of the runtime type. A missing resource returns null without reporting
                // an error.
                Stream schemaStream = this.GetType().Assembly.GetManifestResourceStream(
                    string.Format(CultureInfo.InvariantCulture, "EvroRia.Net.{0}", name));
                if (schemaStream != null)
                {
                    // Compile problems reach LoadErrors through ShowCompileError rather than being
                    // thrown.
                    schema = System.Xml.Schema.XmlSchema.Read(schemaStream, ShowCompileError);
                }
            }
            catch (XmlSchemaException exception)
            {
                ReportError(exception);
            }
            #endregion

            return schema;
        }

        /// <summary>
        /// Handles an exception created during loading - reports it to
        /// the LoadErrors collection.
        /// </summary>
        /// <param name="sender">The event's sender</param>
        /// <param name="e">Additional information on the exception</param>
        private void ShowCompileError(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            ReportError(e.Exception);
        }

        /// <summary>
        /// Opens and deserializes a requested file document.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <param name="loadErrors">A collection containing any load errors in the given path.</param>
        /// <returns>A collection of <see cref="RequestedFileInformation"/> if the document was parsed successfully.</returns>
        internal static IEnumerable<RequestedFileInformation> Deserialize(string path, ArrayList loadErrors)
        {
            List<RequestedFileInformation> fileInformations = new List<RequestedFileInformation>();
            RequestedFileXmlDocument document = new RequestedFileXmlDocument();
            byte[] buffer = null;

            // Only checksum and encryption-type failures are recorded here. Any other exception
            // from the read leaves this method, and loadErrors is not filled.
            try
            {
                // The path goes through EncryptFileName, as in Serialize, so both address the same
                // file.
                buffer = FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(path),
                    EncryptionType.Legacy);
            }
            catch (InvalidChecksumException e)
            {
                document.ReportError(e);
            }
            catch (WrongEncryptionTypeException e)
            {
                document.ReportError(e);
            }

            // A null buffer means the read failed. The result is then an empty list, with the
            // errors recorded.
            if (buffer != null)
            {
                MemoryStream stream = new MemoryStream(buffer);
                document.Load(stream);
                if (document.DocumentClass != SupportedDocumentClass)
                {
                    document.ReportError(new NotSupportedException("XML data is of an incorrect class"));
                }
                else
                {
                    switch (document.SchemaVersion)
                    {
                        case Drumroll1_0:
                            {
                                XmlNodeList nodes = document.SelectNodesFromRoot("request");
                                foreach (XmlNode node in nodes)
                                {
                                    fileInformations.Add(new RequestedFileInformation(node));
                                }
                            }
                            break;

                        default:
                            document.ReportError(new NotSupportedException("Unsupported schema version encountered"));
                            break;
                    }
                }
            }
            // Errors are appended to the caller's list. The caller gets an empty list, never null,
            // when nothing could be read.
            loadErrors.AddRange(document.LoadErrors);
            return fileInformations;
        }

        /// <summary>
        /// Creates and serializes a RequestedFileXmlDocument
        /// </summary>
        /// <param name="path">The storage location of the document</param>
        /// <param name="settings">The file data to serialize.</param>
        internal static void Serialize(string path, IEnumerable<RequestedFileInformation> settings)
        {
            string encryptedPath = FileEncryptionProvider.EncryptFileName(path);
            Common.FileManagement.EnsureWritePossible(encryptedPath);
            // An empty list deletes the file instead of writing an empty document. File.Delete
            // does not throw when the file is already absent.
            if (settings.Any())
            {
                MemoryStream stream = new MemoryStream();
                RequestedFileXmlDocument document = new RequestedFileXmlDocument(settings);
                document.Save(stream);

                FileEncryptionProvider.WriteEncryptedFile(stream.ToArray(), encryptedPath,
                    EncryptionType.Legacy);
            }
            else
            {
                //If there are no items to save, delete the file
                File.Delete(encryptedPath);
            }
        }

    }
}
