/*
 * Windows form that shows caution texts as HTML in a WebBrowser control. The constructor builds
 * that HTML by running the caution library through an XSL stylesheet embedded as a resource. The
 * stylesheet receives the requested ids, a display language and paths to three images. Caution
 * libraries are loaded once per culture and cached in a static dictionary. Both the form and the
 * static GetCautionList helper share that cache. GetCautionList returns caption and paragraph
 * pairs without showing any UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Globalization;
using System.Threading;

using EvroRia.Common;
using EvroRia.Security.Cryptography;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;

namespace EvroRia.Adr
{
    class DisplayCautions : System.Windows.Forms.Form
    {
        #region Constructors

        public DisplayCautions(IList<string> cautions, CultureInfo language)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            displayCautionText.DocumentText = TransformCautions(cautions, language);
        }

        #endregion

        #region Methods

        /// <summary>
        /// For each id in order, collects every matching caution in the library for the given
        /// culture. It always reads the English caution-text, whatever culture is passed. Unknown
        /// ids add nothing, and a repeated id adds its entries again.
        /// </summary>
        public static List<Caution> GetCautionList(IList<string> cautionIds, CultureInfo language)
        {
            List<Caution> caution = new List<Caution>();
            XPathDocument doc = GetCautionLibrary(language);

            XPathNavigator navigator = doc.CreateNavigator();
            foreach (string id in cautionIds)
            {
                XPathNodeIterator iter = navigator.Select(string.Format(CultureInfo.InvariantCulture, "//caution[@id='{0}']/caution-text[@lang='en']", id));
                foreach (XPathNavigator cautionText in iter)
                {
                    XPathNavigator captionNav = cautionText.SelectSingleNode("caption");
                    XPathNavigator paraNav = cautionText.SelectSingleNode("para");

                    // A caution without a caption element gets a null caption. The para element
                    // has no such check, so a caution without one throws at InnerXml.
                    string caption = null;
                    if (captionNav != null)
                        caption = captionNav.InnerXml;
                    // InnerXml keeps any markup inside the element rather than just its text.
                    string para = paraNav.InnerXml;

                    caution.Add(new Caution(caption, para));
                }
            }
            return caution;
        }


        #endregion

        #region Displacy events

        /// <summary>
        /// With ControlBox turned off, this button is the form's only way to close.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        #endregion

        #region Transformation functions

        /// <summary>
        /// The language parameter only chooses which library file is transformed. The language
        /// passed to the stylesheet is taken from the current thread's UI culture.
        /// </summary>
        private static string TransformCautions(IList<string> cautions, CultureInfo language)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(ReadResource("caution-display.xsl"));

            string xslLanguage;
            // Example: a French UI culture gives "FRA", which maps to "fr-ca". Any language other
            // than French or Spanish falls back to "en".
            switch (Thread.CurrentThread.CurrentUICulture.ThreeLetterISOLanguageName.ToUpper(CultureInfo.InvariantCulture))
            {
                case "FRA":
                    xslLanguage = "fr-ca";
                    break;
                case "SPA":
                    xslLanguage = "es-mx";
                    break;
                case "ENG":
                default:
                    xslLanguage = "en";
                    break;
            }

            // Joins the ids with a space before and after each one. For example, ["C1", "C2"]
            // becomes " C1 C2 ", so every id is bounded by spaces on both sides.
            StringBuilder stringBuilder = new StringBuilder(" ");
            foreach (string caution in cautions)
            {
                stringBuilder.Append(caution);
                stringBuilder.Append(' ');
            }

            XsltArgumentList args = new XsltArgumentList();
            args.AddParam("language", "", xslLanguage);
            args.AddParam("cautionids", "", stringBuilder.ToString());
            args.AddParam("cautionimage", "", GraphicsFinder.GetPath("caution.png"));
            args.AddParam("dangerimage", "", GraphicsFinder.GetPath("danger.png"));
            args.AddParam("warningimage", "", GraphicsFinder.GetPath("warning.png"));
            // The transform writes into memory. The stream must be rewound before reading, or
            // ReadToEnd would return an empty string.
            MemoryStream outStream = new MemoryStream();

            xslt.Transform(GetCautionLibrary(language), args, outStream);

            outStream.Position = 0;

            // Disposing the reader also closes the memory stream.
            using (StreamReader reader = new StreamReader(outStream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Returns the cached library for the culture, or loads and caches it. The encrypted file
        /// is tried first; when ReadEncryptedFile returns null, the plain file at the same base
        /// path is opened. A document is only added to the cache after it parses, so a failed load
        /// is retried on the next call.
        /// </summary>
        private static XPathDocument GetCautionLibrary(CultureInfo language)
        {
            XPathDocument document;

            if (!cautionLibraries.TryGetValue(language, out document))
            {
                byte[] cautionbytes = FileEncryptionProvider.ReadEncryptedFile(FileEncryptionProvider.EncryptFileName(Directories.TroubleshootingCautionLibrary(language)), true);
                Stream readerSource;
                if (cautionbytes != null)
                    readerSource = new MemoryStream(cautionbytes);
                else
                    readerSource = File.OpenRead(Directories.TroubleshootingCautionLibrary(language));

                XmlReaderSettings settings = new XmlReaderSettings();

                // DTDs are ignored and no resolver is set, so parsing does not fetch any external
                // resources.
                settings.DtdProcessing = DtdProcessing.Ignore;

                settings.ValidationType = ValidationType.None;
                settings.XmlResolver = null;

                using (readerSource)
                {
                    using (XmlReader reader = XmlReader.Create(readerSource, settings))
                    {
                        document = new XPathDocument(reader);
                        // Add cannot meet a duplicate key here, because this branch runs only
                        // after TryGetValue missed.
                        cautionLibraries.Add(language, document);
                    }
                }

            }
            return document;
        }

        private static XmlReader ReadResource(string resourceName)
        {
            return new XmlTextReader(ManageResources.GetResourceStream(resourceName));
        }

        #endregion

        #region Members

        /// <summary>
        /// Shared by every form instance and by GetCautionList; entries are never removed.
        /// </summary>
        private static Dictionary<CultureInfo, XPathDocument> cautionLibraries = new Dictionary<CultureInfo, XPathDocument>();

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser displayCautionText;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisplayCautions));
            this.displayCautionText = new System.Windows.Forms.WebBrowser();
            this.btnOK = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // displayCautionText
            // 
            this.displayCautionText.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.displayCautionText, "displayCautionText");
            this.displayCautionText.IsWebBrowserContextMenuEnabled = false;
            this.displayCautionText.Name = "displayCautionText";
            this.displayCautionText.ScriptErrorsSuppressed = true;
            this.displayCautionText.WebBrowserShortcutsEnabled = false;
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnOK, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Orange;
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Controls.Add(this.displayCautionText);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // DisplayCautions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(251)))), ((int)(((byte)(230)))), ((int)(((byte)(147)))));
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DisplayCautions";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
