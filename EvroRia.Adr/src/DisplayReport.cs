/*
 * Renders a reporter XML document as HTML through an embedded XSLT resource and shows it in a
 * WebBrowser control. The same HTML body and the CSS text are also exposed through IProvideHtml.
 * GetReport is static, so other code can transform a reporter document without creating the
 * control. The CSS is read from an embedded resource on first use, cached in a static field, and
 * passed to the transform as the StyleSheet parameter.
 */
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using EvroRia.Adr.Properties;
using System.IO;
using EvroRia.Interfaces;

namespace EvroRia.Adr
{
    internal partial class DisplayReport : StatementUIControl, IProvideHtml
    {
        /// <summary>
        /// Shared by all instances; null until the StyleSheet getter first loads the CSS resource.
        /// </summary>
        static string styleSheet;

        internal DisplayReport(StatementContainer container, IXPathNavigable reporterDocument)
            : base(container)
        {
            this.InitializeComponent();
            this.browserDisplayReport.DocumentText = DisplayReport.GetReport(reporterDocument, true);

            // Finish is signalled on the container's controls during construction, once the report
            // text has been assigned.
            container.TControls.SetFinish(true);
        }        

        /// <summary>
        /// The XSLT resource is loaded and compiled on every call. The output goes into a memory
        /// stream and is read back as a string. All three parameters use the empty namespace URI,
        /// and ShowCodes is always false.
        /// </summary>
        public static string GetReport(IXPathNavigable reporter, bool complete)
        {
            Stream xslFile = ManageResources.GetResourceStream("TroubleshootingReport.xslt");
            XslCompiledTransform xslDocument = new XslCompiledTransform();
            xslDocument.Load(new XmlTextReader(xslFile));

            Stream outputFile = new MemoryStream();

            XsltArgumentList argumentList = new XsltArgumentList();
            argumentList.AddParam("StyleSheet", "", StyleSheet);
            argumentList.AddParam("ShowCodes", "", false);
            argumentList.AddParam("ShowComplete", "", complete);

            xslDocument.Transform(reporter, argumentList, outputFile);
            // The transform leaves the stream positioned at its end, so without this rewind
            // ReadToEnd would return an empty string.
            outputFile.Position = 0;
            StreamReader outputReader = new StreamReader(outputFile);
            return outputReader.ReadToEnd();
        }


        public override bool IsTrivial
        {
            get { return true; }
        }

        #region IProvideHtml Members

        static string StyleSheet
        {
            get
            {
                // Only the first access reads the resource; every later call returns the cached
                // text.
                if (styleSheet == null)
                {
                    Stream stream = ManageResources.GetResourceStream("ReportStyleSheet.css");
                    StreamReader reader = new StreamReader(stream);

                    styleSheet = reader.ReadToEnd();
                }
                return styleSheet;
            }
        }

        bool IProvideHtml.CanProvideHtml
        {
            get { return true; }
        }

        string IProvideHtml.ToHtml()
        {
            // This returns only the inner HTML of the page body, so it relies on the browser
            // having loaded DocumentText. The CSS is available separately through StyleSheet.
            return this.browserDisplayReport.Document.Body.InnerHtml;
        }

        string IProvideHtml.StyleSheet
        {
            get { return DisplayReport.StyleSheet;  }
        }

        #endregion
    }
}
