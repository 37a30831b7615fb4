using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml.Schema;
using EvroRia.Common;
using EvroRia.Security.Cryptography;

namespace EvroRia.Net
{
    /// <summary>
    /// This class serializes the compatibility table settings and documents.
    /// </summary>
    public class EdexCompatibilityXmlDocument : DrumrollXmlDocument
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
        private const string SupportedDocumentClass = "edexcompatibility";

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new compatibility document filled with the specified data.
        /// </summary>
        /// <param name="table">The compatibility table to be saved in the document.</param>
        private EdexCompatibilityXmlDocument(EdexCompatibilityTable table)
            : base(SupportedDocumentClass, CurrentVersion, false)
        {
            // The whole table lives in a single "edexcompatibilitytables" element under the root.
            // Deserialize looks up that same name.
            var firmwareData = CreateElement("edexcompatibilitytables");

            table.Write(firmwareData);

            AppendChildUnderRoot(firmwareData);
        }

        /// <summary>
        /// Constructs a new empty compatibility document for loading.
        /// </summary>
        private EdexCompatibilityXmlDocument()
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
        /// Deserializes the EdexCompatibilityTable from the persisted xml file at the given path.
        /// </summary>
        /// <param name="path">The path where the settings xml file is persisted.</param>
        /// <param name="loadErrors">
        /// An ArrayList which will be filled with errors which occured during
        /// loading of the serialized settings.
        /// </param>
        /// <returns>The deserialized EdexCompatibilityTable array or an empty array if there were errors.</returns>        
        internal static EdexCompatibilityTable Deserialize(string path, ArrayList loadErrors)
        {
            // Unlike the firmware document, failure here returns null rather than an empty object,
            // so callers must null-check the result.
            EdexCompatibilityTable table = null;

            var doc = new EdexCompatibilityXmlDocument();

            byte[] data = null;
            try
            {
                // Only checksum and encryption-type failures are caught and reported. Any other
                // exception from the read, such as a missing file, propagates to the caller.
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

            // data stays null when the read failed. The table is then left null, with the reason
            // already in the load errors.
            if (data != null)
            {
                var dataStream = new MemoryStream(data);

                doc.Load(dataStream);

                // See if this is a valid EdexCompatibilityXmlDocument
                if (doc.DocumentClass != SupportedDocumentClass)
                {
                    doc.ReportError(new NotSupportedException("XML data is of an incorrect class"));
                }
                else
                {
                    // Only schema version 1 is understood. A new CurrentVersion needs its own case
                    // here.
                    switch (doc.SchemaVersion)
                    {
                        case Drumroll1_0:
                            var edexCompatibilityTable = doc.SelectSingleNodeFromRoot("edexcompatibilitytables");
                            table = EdexCompatibilityTable.Deserialize(edexCompatibilityTable);
                            break;

                        default:
                            doc.ReportError(new NotSupportedException("Unsupported schema version encountered"));
                            break;
                    }
                }
            }

            //retrieve any errors that may have occurred while loading
            loadErrors.AddRange(doc.LoadErrors);

            // Errors have been appended to the caller's list. The list is not cleared first, so it
            // may already hold earlier entries.
            return table;
        }

        /// <summary>
        /// Serializes and saves the settings to the file at the given path.
        /// </summary>
        /// <param name="path">The path where the settings will be serialized and saved to disk.</param>
        /// <param name="table">The compatibility table setting to be saved.</param>        
        internal static void Serialize(string path, EdexCompatibilityTable table)
        {
            var dataStream = new MemoryStream();

            var doc = new EdexCompatibilityXmlDocument(table);

            doc.Save(dataStream);

            string encryptedFileName = FileEncryptionProvider.EncryptFileName(path);
            // The check uses the encrypted file name, because that is the file actually written
            // below.
            FileManagement.EnsureWritePossible(encryptedFileName);

            // The encryption type must match the one Deserialize expects.
            FileEncryptionProvider.WriteEncryptedFile(dataStream.ToArray(), encryptedFileName, EncryptionType.Symantec);
        }

        #endregion
    }
}
