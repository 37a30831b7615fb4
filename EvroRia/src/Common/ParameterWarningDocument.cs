using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;

namespace EvroRia.Common
{
    /// <summary>Reads an XML document containing a definition of parameter warnings.</summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Simplicity is more important.")]
    internal sealed class ParameterWarningDocument : DrumrollXmlDocument
    {
        /// <summary>Schema version number, the first supported version.</summary>
        private const int Drumroll7_05 = 1;
        /// <summary>Current version to use for the schema version.</summary>
        private const int CurrentVersion = 1;
        /// <summary>Document class supported by this document.</summary>
        private const string SupportedDocumentClass = "parameterWarnings";

        #region Constructors
        /// <summary>Initializes an instance of the <see cref="ParameterWarningDocument"/> class.</summary>
        private ParameterWarningDocument()
        {
            // nothing
        }
        #endregion

        #region DrumrollXmlDocument overrides

        /// <summary>Checks the version number and issues a warning if necessary.</summary>
        protected override void InternalLoad()
        {
            base.InternalLoad();
            if (this.DocumentClass != SupportedDocumentClass)
            {
                this.ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }

        #region Schemas

        /// <summary>Reports schema errors to the appropriate stream.</summary>
        /// <param name="name">Name of the schema to find.</param>
        /// <returns>A schema instance for use with a document.</returns>
        protected override XmlSchema GetSchema(string name)
        {
            XmlSchema schema = null;
            try
            {
                // load the schema assuming it exists within this assembly
                System.IO.Stream data = this.GetType().Assembly.GetManifestResourceStream(
                    string.Format(
                        CultureInfo.InvariantCulture, "EvroRia.Common.{0}", name));
                if (data != null)
                {
                    schema = System.Xml.Schema.XmlSchema.Read(data, this.ShowCompileError);
                }
            }
            catch (XmlSchemaException error)
            {
                this.ReportError(error);
            }
            return schema;
        }

        /// <summary>Shows an errors that occurred during schema compilation.</summary>
        /// <param name="sender">Error sender.</param>
        /// <param name="e">Schema error information.</param>
        private void ShowCompileError(object sender, ValidationEventArgs e)
        {
            ReportError(e.Exception);
        }
        #endregion

        /// <summary>Gets a value indicating whether a parameter warning file has been loaded.</summary>
        internal static bool FileLoaded { get; private set; }
        #endregion

        /// <summary>Load an XML file containing the parameter warnings.</summary>
        /// <param name="path">The parameter warning file to load.</param>
        public static void Deserialize(string path)
        {
            var doc = new ParameterWarningDocument();
            doc.Load(path);
            if (doc.LoadErrors.Count == 0)
            {
                XmlNodeList nodes = doc.SelectNodesFromRoot("Ecu");

                foreach (XmlNode ecu in nodes)
                {
                    XmlNode ecuNameAttribute = ecu.Attributes.GetNamedItem("Name");
                    XmlNodeList qualifierNodes = ecu.SelectNodes("Qualifier");

                    foreach (XmlNode qualifierNode in qualifierNodes)
                    {
                        XmlNode qualifierAttribute = qualifierNode.Attributes.GetNamedItem("Name");

                        XmlNodeList qualValueNodes = qualifierNode.SelectNodes("Value");

                        foreach (XmlNode valueNode in qualValueNodes)
                        {
                            XmlNode valueAttribute = valueNode.Attributes.GetNamedItem("Name");
                            string warning = valueNode.InnerText;

                            ParameterWarning.GlobalInstance.AddWarning(ecuNameAttribute.Value, qualifierAttribute.Value, valueAttribute.Value, warning);
                        }
                    }
                }
            }
            FileLoaded = true;
        }
    }
}
