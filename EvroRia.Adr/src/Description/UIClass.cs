/*
 * This control fills a formatted-text area on demand with background information for the current
 * fault. When the text asks for content, it looks up records for the current equipment type and
 * parser identifier in a per-language XML document. That document is read from an encrypted file
 * when possible, otherwise from the plain file, and is cached in a static dictionary after the
 * first successful load. Each matching record becomes a heading with HTML, followed by the step's
 * multimedia. Without a match, the step's own header information and multimedia are shown instead,
 * or a fixed message when both are empty.
 */
using EvroRia.Common;
using EvroRia.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace EvroRia.Adr.Description
{
    class UIClass : Base
    {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the layout and hooks text_TextRequired, so content is built only when the text
        /// control requests it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.text = new EvroRia.Adr.FormattedText();
            this.SuspendLayout();

            // text
            resources.ApplyResources(this.text, "text");
            this.text.Name = "text";
            this.text.Shrunk = false;
            this.text.TextRequired += new EventHandler(text_TextRequired);

            // UIClass
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.text);
            this.Name = "UIClass";
            this.ResumeLayout(false);
        }

        private FormattedText text;

        public UIClass(StatementContainer container, XmlNode node)
            : base(container, node)
        {
            InitializeComponent();
        }

        private void text_TextRequired(object sender, EventArgs e)
        {
            // The parser identifier serves as the fault ID in the XPath lookup.
            string key = ExecutiveProvider.Parser.Identifier;
            string equipment = ExecutiveProvider.Equipment;

            XPathNodeIterator nodeIterator = GetEmd(equipment, key, ExecutiveProvider.Language);

            if (nodeIterator == null)
            {
                // This is the fallback when GetEmd finds no record or cannot load the document.
                // Headings and text come from the step's HeaderInformation pairs in their
                // enumeration order.
                if ((Properties.HeaderInformation.Count != 0) || (Properties.Multimedia.Count != 0))
                {
                    foreach (KeyValuePair<string, XmlNode> entry in Properties.HeaderInformation)
                    {
                        text.AddHeading(entry.Key);
                        text.AddText(entry.Value);
                    }
                    text.AddMultimedia(Properties.Multimedia);
                }
                else
                {
                    text.AddHtml("There is no background information available for this fault");
                }
            }
            else
            {
                while (nodeIterator.MoveNext())
                {
                    XmlNode recordNode = ((IHasXmlNode)(nodeIterator.Current)).GetNode();
                    // Each Data record is expected to carry a Name attribute, and its value
                    // becomes the heading.
                    string titleString = recordNode.Attributes["Name"].Value;
                    text.AddHeading(titleString);
                    text.AddHtml(recordNode.InnerXml);
                }
                text.AddMultimedia(Properties.Multimedia);
            }
        }

        /// <summary>
        /// The cache is keyed by culture. Failed loads are never added, so a later call retries
        /// them.
        /// </summary>
        private static Dictionary<CultureInfo, XPathNavigator> emdDocuments = new Dictionary<CultureInfo,XPathNavigator>();

        public static XPathNodeIterator GetEmd(string equipment, string faultID, CultureInfo language)
        {
            XPathNavigator navigator;
            if (!emdDocuments.TryGetValue(language, out navigator))
            {
                // When the encrypted read yields null, the plain file at the same path is opened
                // instead.
                byte[] data = FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(Directories.TroubleshootingEngineManufacturerDiagnosticData(language)), true);
                try
                {
                    using (Stream reader = data != null ? new MemoryStream(data) : File.OpenRead(Directories.TroubleshootingEngineManufacturerDiagnosticData(language)))
                    {
                        XmlDocument document = new XmlDocument();
                        document.Load(reader);
                        navigator = document.CreateNavigator();
                        // Only a document that parsed successfully is cached.
                        emdDocuments.Add(language, navigator);
                    }
                }
                catch (IOException)
                {
                    // IO and XML errors return null, the same as "no match", so the caller falls
                    // back to the header information.
                    return null;
                }
                catch (XmlException)
                {
                    return null;
                }
            }

            // For example, equipment "A" and fault "7" give
            // /Equipments/Equipment[@Type='A']/Emd[@Fault='7']/Data.
            string xPath = string.Format(CultureInfo.InvariantCulture, 
                "/Equipments/Equipment[@Type='{0}']/Emd[@Fault='{1}']/Data", equipment, faultID);
            XPathNodeIterator emdNodeIterator = navigator.Select(xPath);

            // An empty selection returns null, so callers need only a null check.
            if (emdNodeIterator.Count != 0)
            {
                return emdNodeIterator;
            }
            return null;
        }  
    }
}
