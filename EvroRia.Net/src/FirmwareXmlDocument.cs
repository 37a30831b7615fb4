using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using EvroRia.Common;
using EvroRia.Security.Cryptography;

namespace EvroRia.Net
{
    /// <summary>
    /// This class serializes the firmware manager settings and documents.
    /// </summary>
    public class FirmwareXmlDocument : DrumrollXmlDocument
    {
        #region Constants

        /// <summary>
        /// This constant defines Drumroll1.0
        /// </summary>
        private const int Drumroll1_0 = 1;

        /// <summary>
        /// This constant defines the current document version.
        /// </summary>
        private const int CurrentVersion = Drumroll1_0;

        /// <summary>
        /// This constant defines the document class.
        /// </summary>
        private const string SupportedDocumentClass = "firmware";

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new firmware document filled with the specified data.
        /// </summary>
        /// <param name="firmwareInformation">An ArrayList containing the information to be saved in the firmware document.</param>
        private FirmwareXmlDocument(ArrayList firmwareInformation)
            : base(SupportedDocumentClass, CurrentVersion, false)
        {
            // Each item becomes one "firmwarefile" element directly under the root. The cast
            // throws InvalidCastException if the list holds anything other than
            // FirmwareInformation.
            foreach (FirmwareInformation values in firmwareInformation)
            {
                XmlNode firmware = CreateElement("firmwarefile");
                values.Write(firmware);
                AppendChildUnderRoot(firmware);
            }
        }

        /// <summary>
        /// Constructs a new empty firmware document for loading.
        /// </summary>
        private FirmwareXmlDocument()
        {
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// This method needs to be inherited by subclasses. The subclass should
        /// call the base class method to fail if necessary.
        /// </summary>
        protected override void InternalLoad()
        {            
            // See if this is a valid DrumrollXmlDocument
            base.InternalLoad();

            // Runs after the base validation, so a well-formed document of another class is still
            // rejected.
            if (DocumentClass != SupportedDocumentClass)
            {
                ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }

        /// <summary>
        /// Abstract method implemented by subclasses to determine which schema to load.
        /// </summary>
        /// <param name="name">The name that needs to be translated (typically this is the MajorVersion of the customerData file.</param>
        /// <returns>The schema for the major version specifed.</returns>
        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema validationSchema = null;
            try
            {
                // Schemas are embedded resources named "EvroRia.Net." plus the requested name. A
                // missing resource yields null with no error reported here.
                var schemaStream = GetType().Assembly.GetManifestResourceStream(string.Format(CultureInfo.InvariantCulture, "EvroRia.Net.{0}", name));

                if (schemaStream != null)
                    validationSchema = XmlSchema.Read(schemaStream, ShowCompileError);
            }
            catch (XmlSchemaException ex)
            {
                // Schema read errors are recorded rather than thrown, and null is returned.
                ReportError(ex);
            }
            return validationSchema;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Shows the schema compile error 
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The Validation event args</param>
        private void ShowCompileError(object sender, ValidationEventArgs e)
        {
            // Compile errors raised while XmlSchema.Read processes the schema go to the same error
            // list as load errors.
            ReportError(e.Exception);
        }

        #endregion Handlers

        #region Static Methods

        /// <summary>
        /// Deserializes the FirmwareInformation from the persisted xml file at the given path.
        /// </summary>
        /// <param name="path">The path where the settings xml file is persisted.</param>
        /// <param name="loadErrors">
        /// An ArrayList which will be filled with errors which occured during
        /// loading of the serialized settings.
        /// </param>
        /// <returns>The deserialized FirmwareInformation array or an empty array if there were errors.</returns>        
        public static ArrayList Deserialize(string path, ArrayList loadErrors)
        {
            ArrayList firmwareInformation = new ArrayList();

            var doc = new FirmwareXmlDocument();

            byte[] data = null;
            try
            {
                // The path is mapped through EncryptFileName before reading, the same mapping
                // Serialize uses when writing. Only checksum and encryption-type failures are
                // caught and reported. Any other exception, such as a missing file, propagates to
                // the caller.
                data = FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(path), EncryptionType.Symantec);
            }
            catch (InvalidChecksumException ice)
            {
                doc.ReportError(ice);
            }
            catch (WrongEncryptionTypeException wete)
            {
                doc.ReportError(wete);
            }

            // data stays null when the read failed. Parsing is then skipped and the list is
            // returned empty, with the reason already in the load errors.
            if (data != null)
            {
                var dataStream = new MemoryStream(data);

                doc.Load(dataStream);

                // See if this is a valid FirmwareXmlDocument
                if (doc.DocumentClass != SupportedDocumentClass)
                {
                    doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
                }
                else
                {
                    // Only schema version 1 is understood. A new CurrentVersion needs its own case
                    // here, or files written with it load as unsupported.
                    switch (doc.SchemaVersion)
                    {
                        case Drumroll1_0:
                            // The element name must match the one used by the constructor that
                            // builds the document for saving.
                            XmlNodeList firmwareInformationNodeList = doc.SelectNodesFromRoot("firmwarefile");
                            foreach (XmlNode node in firmwareInformationNodeList)
                            {
                                firmwareInformation.Add(new FirmwareInformation(node));
                            }
                            break;

                        default:
                            doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
                            break;
                    }
                }
            }

            //retrieve any errors that may have occurred while loading
            loadErrors.AddRange(doc.LoadErrors);

            // Never null. On any failure the caller gets an empty list and must check loadErrors
            // to tell that apart from a file with no firmware entries.
            return firmwareInformation;
        }

        /// <summary>
        /// Serializes and saves the settings to the file at the given path.
        /// </summary>
        /// <param name="path">The path where the settings will be serialized and saved to disk.</param>
        /// <param name="settings">An ArrayList containing the FirmwareInformation which needs to be saved.</param>        
        public static void Serialize(string path, ArrayList settings)
        {
            // The whole document is built in memory first so the encrypted file is written in a
            // single call.
            var dataStream = new MemoryStream();

            var doc = new FirmwareXmlDocument(settings);

            doc.Save(dataStream);

            string encryptedFileName = FileEncryptionProvider.EncryptFileName(path);
            // The check uses the encrypted file name, because that is the file actually written
            // below.
            FileManagement.EnsureWritePossible(encryptedFileName);

            // The encryption type must match the one Deserialize expects, or the file is reported
            // with a wrong-encryption-type error on load.
            FileEncryptionProvider.WriteEncryptedFile(dataStream.ToArray(), encryptedFileName, EncryptionType.Symantec);
        }

        #endregion
    }
}
