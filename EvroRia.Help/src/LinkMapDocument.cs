/*
 * Reads a link-map XML document into a LinkCollection. Deserialize loads the stream through the
 * base document class. GetSchema supplies validation schemas from embedded resources, and
 * InternalLoad reports an error unless the document class is "linkmap". Any load error ends with a
 * LinkException that carries the errors. Otherwise, for schema version 1, each //links/link node
 * becomes a Link through LinkXmlEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using EvroRia.Common;

namespace EvroRia.Help
{
    public class LinkMapDocument : DrumrollXmlDocument
    {
        protected LinkMapDocument()
        {
        }

        protected override void InternalLoad()
        {
            base.InternalLoad();

            // Reported through ReportError rather than thrown here.
            if (DocumentClass != Version.SupportedDocumentClass)
            {
                ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }

        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema schema = null;

            try
            {
                // Schemas are embedded resources named "EvroRia.Help.Resources." plus the
                // requested name; an unknown name yields a null schema.
                Stream schemaStream = typeof(LinkMapDocument).Assembly.GetManifestResourceStream(
                    string.Format(CultureInfo.InvariantCulture, "EvroRia.Help.Resources.{0}", name));
                if (schemaStream != null)
                {
                    // Errors in the schema itself go to ReportError through ReportSchemaError. An
                    // XmlSchemaException that still escapes is reported in the catch below, and
                    // null is returned.
                    schema = XmlSchema.Read(schemaStream, ReportSchemaError);
                }
            }
            catch (XmlSchemaException ex)
            {
                ReportError(ex);
            }

            return schema;
        }

        private void ReportSchemaError(object sender, ValidationEventArgs e)
        {
            ReportError(e.Exception);
        }

        /// <summary>
        /// Process Link Data
        /// </summary>
        /// <param name="stream">Data Stream</param>
        /// <returns>An Enumerable of Link Type</returns>
        public static LinkCollection Deserialize(Stream stream)
        {
            LinkCollection linksIterator;

            LinkMapDocument loader = new LinkMapDocument();
            loader.Load(stream);
            // The LinkException built below holds every load error, converted to an array.
            if (loader.LoadErrors.Count == 0)
            {
                LinkXmlEnumerator links;
                // Only schema version 1 is understood. Any other version throws even though the
                // document loaded.
                switch (loader.SchemaVersion)
                {
                    case 1:
                        links = new LinkXmlEnumerator(loader.SelectNodesFromRoot("//links/link"));
                        linksIterator = new LinkCollection(links);
                        break;

                    default:
                        throw new LinkException("Unsupported schema version encountered");
                }
            }
            else
            {
                throw new LinkException("Could not load link map", (Exception[])loader.LoadErrors.ToArray(typeof(Exception)));
            }

            return linksIterator;
        }

        /// <summary>
        /// Lazy: Link objects are built only as the sequence is enumerated, which the
        /// LinkCollection constructor does once, inside Deserialize.
        /// </summary>
        private sealed class LinkXmlEnumerator : IEnumerable<Link>
        {
            public LinkXmlEnumerator(XmlNodeList linkNodesIterator)
            {
                this.linkNodesIterator = linkNodesIterator;
            }

            public IEnumerator<Link> GetEnumerator()
            {
                foreach (XmlNode linkNode in linkNodesIterator)
                {
                    yield return CreateLinkFromNode(linkNode);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Targets are chosen by priority: target/chm, then target/url, then target/pdf, so a
            /// node with both url and pdf becomes a URL link. A chm target also needs target/topic,
            /// and a pdf target needs target/destination. A missing id, name, description, topic or
            /// destination ends in a NullReferenceException, and a node with no target yields
            /// Link.Empty.
            /// </summary>
            private static Link CreateLinkFromNode(XmlNode node)
            {
                // minimum required elements
                string identifier = node.Attributes["id"].Value;
                string name = node.SelectSingleNode("name").InnerText;
                string description = node.SelectSingleNode("description").InnerText;

                // optional elements
                XmlNode chmNode = node.SelectSingleNode("target/chm");
                XmlNode topicId = node.SelectSingleNode("target/topic");
                XmlNode url = node.SelectSingleNode("target/url");
                XmlNode pdfNode = node.SelectSingleNode("target/pdf");
                XmlNode pdfDestination = node.SelectSingleNode("target/destination");

                if (chmNode != null)
                {
                    return new Link(identifier, name, description, chmNode.InnerText, topicId.InnerText, Link.LinkType.Chm);
                }
                else if (url != null)
                {
                    return new Link(identifier, name, description, new Uri(url.InnerText));
                }
                else if (pdfNode != null)
                {
                    return new Link(identifier, name, description, pdfNode.InnerText, pdfDestination.InnerText, Link.LinkType.Pdf);
                }

                // no optional elements were found, invalid XML sequence
                return Link.Empty;
            }

            private readonly XmlNodeList linkNodesIterator;
        }

        /// <summary>
        /// SupportedDocumentClass is the value InternalLoad requires.
        /// </summary>
        protected static class Version
        {
            public const int Drumroll703 = 1;
            public const int Current = 1;
            public const string SupportedDocumentClass = "linkmap";
        }
    }
}
