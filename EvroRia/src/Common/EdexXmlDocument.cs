using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Xml;

namespace EvroRia.Common
{
    public abstract class EdexXmlDocument
    {
        #region Member Variables

        private const string RootNodeName = "file";
        private const string DocumentClassName = "type";
        /// <summary>
        /// With no resolver, external DTDs and entities are not fetched during loading.
        /// </summary>
        private XmlDocument document = new XmlDocument { XmlResolver = null };
        private ArrayList loadErrors = new ArrayList();

        #endregion

        #region Properties

		protected ArrayList LoadErrors
        {
            get { return loadErrors; }
        }

        protected string OuterXml
        {
            get { return document.OuterXml; }
        }

        public string DocumentClass { get; private set; }

        /// <summary>
        /// Get the root node
        /// </summary>
        private XmlNode RootNode
        {
            get { return document.DocumentElement; }
        }

        /// <summary>
        /// Gets the nametable associated with the underlying document
        /// </summary>
        protected XmlNameTable NameTable
        {
            get { return document.NameTable; }
        }

        #endregion

        #region Constructor

        protected EdexXmlDocument(string documentClass)
        {
            ResetContent(documentClass);
        }

		/// <summary>
		/// Leaves the document empty. The root-relative helpers need a root, so ResetContent or a
		/// load must come first.
		/// </summary>
		protected EdexXmlDocument()
		{
		}

        #endregion

        #region Member Functions

		protected void ReportError(Exception exception)
		{
			loadErrors.Add( exception );
		}

        /// <summary>
        /// Function to reset the XML document to default content.
        /// </summary>
        /// <param name="documentClass">The document class.</param>
        protected void ResetContent(string documentClass)
        {
            // An empty class is reported instead of thrown, and the existing content is left
            // unchanged.
            if (documentClass.Length == 0)
            {
                ReportError(new ArgumentException("a valid document class must be used", "documentClass"));
                return;
            }

            // Clears the old declaration and root first, because a document can hold only one of
            // each.
            document.RemoveAll();
            DocumentClass = documentClass;

            // Create document content
            XmlDeclaration decl = document.CreateXmlDeclaration("1.0", "utf-8", null);
            document.AppendChild(decl);
            // The root is created in the empty namespace.
            XmlNode root = document.CreateNode(XmlNodeType.Element, RootNodeName, "");
            XmlAttribute attr = document.CreateAttribute(DocumentClassName);
            attr.Value = DocumentClass;
            root.Attributes.Append(attr);
            document.AppendChild(root);
        }

        protected void Load(string path)
        {
            try
            {
                // Only a missing file and malformed XML are reported. Other I/O errors, such as a
                // missing directory or denied access, propagate to the caller.
                document.Load(path);
                InternalLoad();
            }
            catch (FileNotFoundException ex)
            {
                ReportError(ex);
            }
            catch (XmlException ex)
            {
                ReportError(ex);
            }
        }

        protected void Load(Stream stream)
        {
            try
            {
                // Only XmlException is reported here. Stream I/O errors propagate to the caller.
                document.Load(stream);
                InternalLoad();
            }
            catch (XmlException ex)
            {
                ReportError(ex);
            }
        }

        protected void LoadXml(string xml)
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
        /// Overrides should call this base method so that DocumentClass is read. The root must
        /// carry the type attribute.
        /// </summary>
        protected virtual void InternalLoad()
        {
            // Do we have a root node?
            XmlNode rootNode = RootNode;
            if (rootNode == null)
            {
                // This is not an acceptable XML file for our purposes.
                string message = String.Format(CultureInfo.InvariantCulture,
                    "XML data did not contain file root node.");
                ReportError(new XmlException(message));
            }
            else
            {
                // Get required resource type
                XmlNode classNode = rootNode.Attributes.GetNamedItem(DocumentClassName);
                if (classNode == null)
                {
                    ReportError(new XmlException("XML data did not contain the file type attribute."));
                }
                else
                {
                    DocumentClass = classNode.Value;
                }
            }
        }

        protected void Save(string path)
        {
			document.Save( path );
        }

        protected void Save(Stream stream)
        {
            document.Save(stream);
        }

        protected void WriteContentTo(XmlWriter writer)
        {
            document.WriteContentTo(writer);
        }

        protected XmlNode CreateElement(string elementName)
        {
            return document.CreateElement (elementName );
        }

        protected XmlAttribute CreateAttribute(string attributeName)
        {
            return document.CreateAttribute(attributeName);
        }

        /// <summary>
        /// Select a list of nodes matching the supplied XPath expression from the document's root node
        /// </summary>
        /// <param name="path">The XPath expression</param>
        /// <returns>The resulting XmlNodeList from the selection</returns>
        protected XmlNodeList SelectNodesFromRoot(string path)
        {
            // Needs a root element. See the parameterless constructor.
            return RootNode.SelectNodes(path);
        }

        /// <summary>
        /// Select a list of nodes matching the supplied XPath expression from the document's root node
        /// </summary>
        /// <param name="path">The XPath expression</param>
        /// <param name="namespaceManager">The namespace manager to execute the reference against</param>
        /// <returns>The resulting XmlNodeList from the selection</returns>
        protected XmlNodeList SelectNodesFromRoot(string path, XmlNamespaceManager namespaceManager)
        {
            return RootNode.SelectNodes(path, namespaceManager);
        }

        /// <summary>
        /// Select a single node matching the supplied XPath expression from the document's root node
        /// </summary>
        /// <param name="path">The XPath expression</param>
        /// <returns>The first matching XmlNode</returns>
        protected XmlNode SelectSingleNodeFromRoot(string path)
        {
            return RootNode.SelectSingleNode(path);
        }

        /// <summary>
        /// Select a single node matching the supplied XPath expression from the document's root node
        /// </summary>
        /// <param name="path">The XPath expression</param>
        /// <param name="namespaceManager">The namespace manager to execute the reference against</param>
        /// <returns>The first matching XmlNode</returns>
        protected XmlNode SelectSingleNodeFromRoot(string path, XmlNamespaceManager namespaceManager)
        {
            return RootNode.SelectSingleNode(path, namespaceManager);
        }

        /// <summary>
        /// Appends a new child node to the root node
        /// </summary>
        /// <param name="child">The child node to append</param>
        protected void AppendChildUnderRoot(XmlNode child)
        {
            RootNode.AppendChild(child);
        }

        #endregion
    }
}
