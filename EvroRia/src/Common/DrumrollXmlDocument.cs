using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace EvroRia.Common
{
    /// <summary>
    /// Base of the program's XML documents. The root names the document class and schema version
    /// through its schema location, "class_version.xsd", and the document is validated against the
    /// schema that GetSchema returns for that name.
    /// </summary>
    public abstract class DrumrollXmlDocument
    {
        #region Member Variables

        private const string RootNodeName = "DrumrollXmlDocument";
        private const string SchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        private const string SchemaLocationAttribute = "noNamespaceSchemaLocation";

        /// <summary>
        /// With no resolver, loading does not fetch external resources such as DTDs.
        /// </summary>
        private XmlDocument document = new XmlDocument { XmlResolver = null };
        /// <summary>
        /// Load problems are collected here instead of being thrown.
        /// </summary>
        private ArrayList loadErrors = new ArrayList();
        private bool throwOnWarning;

        #endregion

        #region Constructors

        /// <summary>An empty document, to be loaded.</summary>
        protected DrumrollXmlDocument()
        {
        }

        /// <summary>A new document of the given class and schema version, with an empty root.</summary>
        protected DrumrollXmlDocument(string documentClass, int schemaVersion, bool throwOnWarning)
        {
            this.throwOnWarning = throwOnWarning;
            DocumentClass = documentClass;
            SchemaVersion = schemaVersion;

            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = document.CreateElement(RootNodeName);
            // For example, class "Settings" with version 3 gives "Settings_3.xsd".
            root.SetAttribute(SchemaLocationAttribute, SchemaInstanceNamespace, SchemaFileName);
            document.AppendChild(root);
        }

        #endregion

        #region Properties

        public string DocumentClass { get; private set; }

        public int SchemaVersion { get; private set; }

        public ArrayList LoadErrors
        {
            get { return loadErrors; }
        }

        protected string OuterXml
        {
            get { return document.OuterXml; }
        }

        protected XmlNameTable NameTable
        {
            get { return document.NameTable; }
        }

        private string SchemaFileName
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}_{1}.xsd", DocumentClass, SchemaVersion); }
        }

        private XmlNode RootNode
        {
            get { return document.DocumentElement; }
        }

        #endregion

        #region Member Functions

        public void ReportError(Exception exception)
        {
            loadErrors.Add(exception);
        }

        /// <summary>Returns the schema of the given name, or null when there is none.</summary>
        protected virtual XmlSchema GetSchema(string name)
        {
            return null;
        }

        public void Load(string path)
        {
            try
            {
                // Only missing files and malformed XML are reported. Other exceptions reach the
                // caller.
                document.Load(path);
                InternalLoad();
            }
            catch (FileNotFoundException ex)
            {
                ReportError(ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                ReportError(ex);
            }
            catch (XmlException ex)
            {
                ReportError(ex);
            }
        }

        public void Load(Stream stream)
        {
            try
            {
                document.Load(stream);
                InternalLoad();
            }
            catch (XmlException ex)
            {
                ReportError(ex);
            }
        }

        public void LoadXml(string xml)
        {
            try
            {
                document.LoadXml(xml);
                InternalLoad();
            }
            catch (XmlException ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// Reads the document class and schema version from the root's schema location and validates
        /// the document. Overrides call this first.
        /// </summary>
        protected virtual void InternalLoad()
        {
            XmlElement root = document.DocumentElement;
            string location = root == null ? string.Empty : root.GetAttribute(SchemaLocationAttribute, SchemaInstanceNamespace);
            // Taking the last underscore lets class names contain underscores: "My_Doc_12.xsd"
            // gives class "My_Doc" and version 12. Position 0 would give an empty class, so it is
            // rejected.
            int separator = location.LastIndexOf('_');
            int version;
            if (separator <= 0 || !location.EndsWith(".xsd", StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(location.Substring(separator + 1, location.Length - separator - 5), NumberStyles.None, CultureInfo.InvariantCulture, out version))
            {
                // DocumentClass and SchemaVersion keep their earlier values and no validation
                // happens. A document without a root ends here too.
                ReportError(new XmlException("XML data did not correctly specify a schema"));
                return;
            }

            DocumentClass = location.Substring(0, separator);
            SchemaVersion = version;

            // The name is rebuilt from the parsed parts, so "A_007.xsd" looks up "A_7.xsd".
            XmlSchema schema = GetSchema(SchemaFileName);
            // With no schema for the name, the document is accepted unvalidated.
            if (schema != null)
            {
                document.Schemas.Add(schema);
                document.Validate(ValidationEventHandler);
            }
        }

        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Errors are collected. Warnings are ignored unless throwOnWarning is set, and then
            // the exception escapes Load, since it is not an XmlException.
            if (e.Severity == XmlSeverityType.Error)
            {
                ReportError(e.Exception);
            }
            else if (throwOnWarning)
            {
                throw e.Exception;
            }
        }

        public void Save(string path)
        {
            document.Save(path);
        }

        public void Save(Stream stream)
        {
            document.Save(stream);
        }

        protected void WriteContentTo(XmlWriter writer)
        {
            document.WriteContentTo(writer);
        }

        protected XmlNode CreateElement(string elementName)
        {
            return document.CreateElement(elementName);
        }

        protected XmlAttribute CreateAttribute(string attributeName)
        {
            return document.CreateAttribute(attributeName);
        }

        public XmlNodeList SelectNodesFromRoot(string path)
        {
            // These need a root: a document with none throws.
            return RootNode.SelectNodes(path);
        }

        public XmlNodeList SelectNodesFromRoot(string path, XmlNamespaceManager namespaceManager)
        {
            return RootNode.SelectNodes(path, namespaceManager);
        }

        public XmlNode SelectSingleNodeFromRoot(string path)
        {
            return RootNode.SelectSingleNode(path);
        }

        public XmlNode SelectSingleNodeFromRoot(string path, XmlNamespaceManager namespaceManager)
        {
            return RootNode.SelectSingleNode(path, namespaceManager);
        }

        protected void AppendChildUnderRoot(XmlNode child)
        {
            RootNode.AppendChild(child);
        }

        #endregion
    }
}
