/*
 * Hosts a WebBrowser that loads a base XHTML page from resources, and lets callers append text,
 * headings, titles, raw HTML, images and movies into it. Content can be added only after the page
 * has loaded. OnDocumentCompleted raises TextRequired, which sets readyForText so CreateElement
 * stops throwing, and subscribers fill the page from that handler. Every navigation except
 * about:blank is cancelled, and its prefix decides what happens: graphic: opens a window,
 * external: and http: go to DisplayShortenedUrl, and choice: raises ChoiceSelected. Non-option
 * images are remembered with their widths, and RecalcLayout moves them between the small and big
 * picture containers whenever the width changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using EvroRia.Windows.Forms;
using System.Diagnostics;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;

namespace EvroRia.Adr
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "EvroRia.Adr.FormattedText.webBrowser", Justification = "The 'webBrowser' field is disposed by the Dispose method.")]
    internal class FormattedText : UserControl
    {
        /// <summary>
        /// Shared by all instances. It is created on the first graphic that ExternalUrlForm can
        /// display and reused for later ones.
        /// </summary>
        private static ExternalUrlForm externalUrlForm;

        /// <summary>
        /// 1k - determine html size based on image width
        /// </summary>
        Dictionary<HtmlElement, int> images = new Dictionary<HtmlElement, int>();

        /// <summary>
        /// Set only in OnTextRequired and never reset. Until it is true, CreateElement throws,
        /// which blocks every Add method that builds new elements.
        /// </summary>
        bool readyForText = false;

        /// <summary>
        /// Raised from OnDocumentCompleted once the base page is loaded; handlers add their content
        /// during this call.
        /// </summary>
        public event EventHandler TextRequired;

        /// <summary>
        /// Raised when an anchor whose href starts with "choice:" is clicked, carrying the text
        /// after that prefix.
        /// </summary>
        public event EventHandler<ChoiceSelectedEventArgs> ChoiceSelected;

        public FormattedText()
        {
            InitializeComponent();
            // Setting DocumentText starts an asynchronous load, so the DOM is not usable here;
            // content waits for DocumentCompleted.
            webBrowser.DocumentText = ManageResources.GetResourceString("BaseForTextAndGraphics.xhtml");
        }

        protected virtual void OnTextRequired()
        {
            // With no subscriber, readyForText stays false, and any later call that creates an
            // element throws InvalidOperationException.
            if (TextRequired != null)
            {
                 // The flag is set before raising the event so that handlers can create elements
                 // inside the call.
                 readyForText = true;
                TextRequired(this, new EventArgs());
            }
        }

        private bool shrunk;
        public bool Shrunk
        {
            get { return shrunk; }
            set
            {
                shrunk = value;
                // Before the page loads, Document or Body is null. In that case only the field
                // changes and the scroll attribute is not applied.
                if (webBrowser.Document?.Body != null)
                {
                    webBrowser.Document.Body.SetAttribute("scroll", shrunk ? "NO" : "YES");
                }
                if (shrunk)
                {
                    // When shrunk, RecalcLayout also sets Height to fit the content, so the page
                    // needs no scrollbar.
                    BorderStyle = BorderStyle.FixedSingle;
                    // the following line is probably not needed, the 
                    // OnDocumentComleted handler probably only fires once
                    RecalcLayout();
                }
                else
                {
                    BorderStyle = BorderStyle.None;
                }
            }
        }

     
        /// <summary>
        /// A null className leaves the element without a class. The method throws until
        /// TextRequired has been raised.
        /// </summary>
        private HtmlElement CreateElement(string elementTag, string className)
        {
            if (!readyForText)
                throw new InvalidOperationException("not ready to create text or images yet");

            HtmlElement element = webBrowser.Document.CreateElement(elementTag);
            if (className != null)
            {
                element.SetAttribute("className", className); 
            }
            return element;
        }

        private void OnChoiceSelected(string choice)
        {
            if (ChoiceSelected != null)
            {
                ChoiceSelected(this, new ChoiceSelectedEventArgs(choice));
            }
        }

        private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // OriginalString keeps the href as written, so the prefix checks below see it
            // unchanged, e.g. "choice:Yes".
            string pathName = e.Url.OriginalString;
            // blank occurs first - always let it through
            if (string.CompareOrdinal(pathName, "about:blank") != 0)
            {
                // block access to all other urls
                e.Cancel = true;

                // The substring offsets equal the prefix lengths: "graphic:" is 8 characters,
                // "external:" is 9 and "choice:" is 7. For example, "choice:Yes" yields "Yes".
                if (pathName.StartsWith("graphic:", StringComparison.Ordinal)) // graphic
                {
                    // cut off the identifier prefix
                    string name = pathName.Substring(8);
                    // show the graphic in a separate window
                    ShowGraphics(Path.GetFileNameWithoutExtension(name), GraphicsFinder.GetPath(name));
                }
                else if (pathName.StartsWith("external:", StringComparison.Ordinal)) // external url
                {
                    // cut off the identifier prefix
                    string name = pathName.Substring(9);
                    // The target is handed to DisplayShortenedUrl instead of being navigated to in
                    // this browser.
                    DisplayShortenedUrl.Display(name);
                }
                else if (pathName.StartsWith("choice:", StringComparison.Ordinal)) // choice made
                {
                    // cut off the identifier prefix
                    string choice = pathName.Substring(7);
                    OnChoiceSelected(choice);
                }
                else if (pathName.StartsWith("http:", StringComparison.Ordinal)) // url
                {
                    // http URLs are passed whole, prefix included. URLs matching no prefix stay
                    // cancelled and nothing else happens.
                    DisplayShortenedUrl.DisplayUrl(pathName);
                }
            }
        }

        private void OnNewWindow(object sender, CancelEventArgs e)
        {
            // Every new-window request is cancelled, so content never opens in a separate browser
            // window.
            e.Cancel = true;
        }

        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Raised first so that handlers add text and multimedia before the containers are
            // looked up and laid out.
            OnTextRequired();

            HtmlDocument doc = webBrowser.Document;
            // These IDs come from the base XHTML. If bigPics is not found, RecalcLayout does
            // nothing.
            smallPics = doc.GetElementById("smallPics");
            bigPics = doc.GetElementById("bigPics");
            contentDiv = doc.GetElementById("content");
            // do the multimedia now that the rest of the html is there
            if (choiceMultimedia != null)
            {
                // choiceMultimedia is filled by AddMultimedia during TextRequired, so option
                // images can only be attached to the "choice" element now.
                RenderChoiceMultimedia();
            }

            RecalcLayout();
            // Recorded so that OnSizeChanged lays out again only on a real width change.
            currentWidth = Width;
        }

        int currentWidth;

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Only width is compared. RecalcLayout changes Height when shrunk, which raises
            // SizeChanged again, and this check stops that from recursing.
            if (Width != currentWidth)
            {
                currentWidth = Width;
                RecalcLayout();
            }
        }

        private void RecalcLayout()
        {
            // Returns early until OnDocumentCompleted has found the containers.
            if (bigPics == null)
            {
                return;
            }
            bool hasBigPics = false;
            // Images wider than the control width minus 400 go to bigPics and the rest go to
            // smallPics. For example, at Width 1000 a 650-pixel image is big and a 600-pixel image
            // is small.
            int maxwidth = Width - 400;
            foreach (HtmlElement image in images.Keys)
            {
                int width = images[image];
                HtmlElement picsContainer;
                if (width > maxwidth)
                {
                    picsContainer = bigPics;
                    hasBigPics = true;
                }
                else
                {
                    picsContainer = smallPics;
                }
                // AppendChild on a node already in the DOM moves it, so repeated layouts re-sort
                // the same images rather than duplicating them.
                picsContainer.AppendChild(image);
            }
            // The big-picture container is hidden whenever no image is assigned to it.
            bigPics.Style = hasBigPics ? string.Empty : "display:none";
            if (Shrunk)
            {
                // Sizes the control to the bottom of the content div plus a 5-pixel margin.
                Height = contentDiv.OffsetRectangle.Bottom + 5;
            }
        }

        private void RenderChoiceMultimedia()
        {
            // Requires an element with id "choice" in the base page; each option image gets its
            // own InlineDiv wrapper.
            HtmlElement choice = webBrowser.Document.GetElementById("choice");
            HtmlElement div;
            foreach (HtmlElement image in choiceMultimedia.Values)
            {
                div = CreateElement("DIV", "InlineDiv");
                div.AppendChild(image);
                choice.AppendChild(div);
            }
        }

        /// <summary>
        /// Leaves the anchor for selectedOption clickable. Every other choice anchor's paragraph is
        /// replaced by a plain div holding the same image and caption.
        /// </summary>
        public void DisableOptions(string selectedOption)
        {
            string encodedSelectedOption = "choice:" + selectedOption;
            var anchors = webBrowser.Document.GetElementsByTagName("A");
            foreach (HtmlElement e in anchors)
            {
                string encodedOption = e.GetAttribute("href");
                if (encodedOption.StartsWith("choice:", StringComparison.Ordinal)
                && (encodedOption != encodedSelectedOption))
                {
                    // Relies on the shape MultimediaHtml and AddMultimedia build: a P containing
                    // the A (whose first child is the IMG) followed by the title P, which is why
                    // Parent.Children[1] is the caption.
                    var image = e.Children[0];
                    image.SetAttribute("alt", ""); // stop the caption appearing
                    var div = CreateElement("DIV", "InlineDiv");
                    div.AppendChild(image);
                    div.AppendChild(e.Parent.Children[1]); // caption for the choice
                    e.Parent.OuterHtml = div.OuterHtml; // bin the clickable bits
                }
            }
        }

        private static void ShowGraphics(string title, string path)
        {
            // Files the form can display open in the shared window. Anything else goes to
            // Process.Start, which opens it with its associated program.
            if (ExternalUrlForm.CanDisplay(path))
            {
                if (externalUrlForm == null)
                {
                    externalUrlForm = new ExternalUrlForm();
                }
                externalUrlForm.Show(path, title);
            }
            else
            {
                Process.Start(path);
            }
        }

        /// <summary>
        /// Text paragraphs carry no class, while AddNotes uses the "Notes" class so the stylesheet
        /// can style them differently.
        /// </summary>
        public void AddText(XmlNode textNode)
        {
            AddTextOrNotes(textNode, null);
        }

        public void AddNotes(XmlNode node)
        {
            AddTextOrNotes(node, "Notes");
        }

        /// <summary>
        /// Adds any combination of text, links, line breaks, etc to the specified node.
        /// </summary>
        /// <param name="node">The &lt;Text&gt; xml node that contains the text to format</param>
        /// <param name="className">Optional class name for the html tag, C.S.S. will dictate the style</param>
        private void AddTextOrNotes(XmlNode node, string className)
        {
            if (node != null)
            {
                // textElement must exist in the base page; all added text ends up inside it.
                HtmlElement textElement = webBrowser.Document.All["textElement"];
                StringBuilder builder = new StringBuilder();
                foreach (XmlNode textChild in node.ChildNodes)
                {
                    // link children become anchors with the external: prefix, so OnNavigating
                    // routes clicks to DisplayShortenedUrl. For example, <link href="x">Go</link>
                    // becomes <a href="external:x">Go</a>.
                    if (textChild.LocalName.Equals("link", StringComparison.CurrentCultureIgnoreCase))
                    {
                        builder.Append("<a href=\"external:" + textChild.Attributes["href"].Value + "\">" + textChild.InnerText + "</a>");
                    }
                    else if (textChild.LocalName.Equals("br", StringComparison.CurrentCultureIgnoreCase))
                    {
                        builder.Append("<br/>");
                    }
                    else
                    {
                        // Any other child, including plain text nodes, contributes only its
                        // InnerText, so markup nested inside it is flattened.
                        builder.Append(textChild.InnerText);
                    }
                }

                // If the built text already contains an upper-case </P>, it is appended to
                // textElement's existing HTML without a wrapper or class. Otherwise it goes into a
                // new P carrying className.
                if (builder.ToString().Contains("</P>"))
                {
                    string html = textElement.InnerHtml + builder.ToString();
                    textElement.InnerHtml = html;
                }
                else
                {
                    HtmlElement paragraph = CreateElement("P", className);
                    paragraph.InnerHtml = builder.ToString();
                    textElement.AppendChild(paragraph);
                }
            }
        }

        /// <summary>
        /// The string is inserted as markup into a new classless div at the end of textElement.
        /// </summary>
        internal void AddHtml(string html)
        {
            // add a new div
            var textDiv = CreateElement("DIV", null);
            // put the html in
            textDiv.InnerHtml = html;

            // add it to the text element
            HtmlElement textElement = webBrowser.Document.All["textElement"];
            textElement.AppendChild(textDiv);
        }

        /// <summary>
        /// InnerText makes the heading display literally rather than being parsed as HTML.
        /// </summary>
        public void AddHeading(string headingText)
        {
            HtmlElement headingElement = CreateElement("H3", null);
            headingElement.InnerText = headingText;
            HtmlElement textElement = webBrowser.Document.All["textElement"];
            textElement.AppendChild(headingElement);
        }

        /// <summary>
        /// for specified titles
        /// </summary>
        /// <param name="headingText"></param>
        public void AddSpecialTitle(string headingText)
        {
            // A special title is two sibling divs: the "Title" text followed by an empty
            // "GradientLine" div.
            HtmlElement headingElement = CreateElement("DIV", "Title");
            headingElement.InnerText = headingText;
            HtmlElement textElement = webBrowser.Document.All["textElement"];
            textElement.AppendChild(headingElement);
            // add a gradient underling div for special titles
            headingElement = CreateElement("DIV", "GradientLine");
            textElement.AppendChild(headingElement);
        }

        /// <summary>
        /// Option images are held in choiceMultimedia until OnDocumentCompleted attaches them;
        /// other images go into images with their width for RecalcLayout. Each call replaces
        /// choiceMultimedia, but images keeps growing.
        /// </summary>
        public void AddMultimedia(IEnumerable<Multimedia> images)
        {
            choiceMultimedia = new Dictionary<string, HtmlElement>();
            foreach (Multimedia image in images)
            {
                HtmlElement imageHtml = MultimediaHtml(image);
                HtmlElement title = CreateElement("P", null);
                if (image.IsOption)
                {
                    var child = imageHtml.FirstChild;
                    // The caption falls back to the answer when the title is empty. Two options
                    // with the same Answer make Dictionary.Add throw ArgumentException.
                    title.InnerText = (!string.IsNullOrEmpty(image.Title)) ? image.Title : image.Answer;
                    choiceMultimedia.Add(image.Answer, imageHtml);
                }
                else
                {
                    // Width must be an integer in invariant-culture form, or int.Parse throws
                    // FormatException.
                    int width = int.Parse(image.Width, CultureInfo.InvariantCulture);
                    this.images.Add(imageHtml, width);
                    title.InnerText = image.Title;
                }
                // The title P is appended inside the image's P, which is where DisableOptions
                // expects to find the caption.
                imageHtml.AppendChild(title);
            }
        }

        /// <summary>
        /// Builds a P holding the media markup. For options, and for image files that exist, the
        /// markup is wrapped in an anchor whose href is "choice:answer" or "graphic:path", which
        /// OnNavigating then handles.
        /// </summary>
        private HtmlElement MultimediaHtml(Multimedia image)
        {
            string fileName = GraphicsFinder.GetPath(image.Name);

            bool isOption = image.IsOption;
            string itemType;
            string itemValue;
            string itemForm;
            if (image.IsOption)
            {
                itemType = "choice";
                itemValue = image.Answer;
                itemForm = "Click to select this choice";
            }
            else
            {
                itemType = "graphic";
                itemValue = fileName;
                itemForm = "Click to see this graphic in a separate window";
            }

            string format;

            //NOTE: embedded media annoyingly uses various units - we use pixels here
            if (IsMovie(Path.GetExtension(fileName)))
            {
                format = @"
                    <OBJECT
                        id='MediaPlayer1' 
                        CLASSID='CLSID:22d6f312-b0f6-11d0-94ab-0080c74c7e95' 
                        codebase='http://activex.microsoft.com/activex/controls/mplayer/en/nsmp2inf.cab#Version=5,1,52,701'
                        standby='Loading Microsoft Windows® Media Player components...' 
                        type='application/x-oleobject' 
                        width='{1}' height='{2}' 
                    >
                            <PARAM name='fileName'           value='{0}'   />
                            <PARAM name='animationatStart'   value='true'  />
                            <PARAM name='transparentatStart' value='true'  />
                            <PARAM name='autoStart'          value='false' />
                            <PARAM name='showControls'       value='true'  />
                            <PARAM name='Volume'             value='-450'  />
                    </OBJECT>";
            }
            else if (File.Exists(fileName))
            {
                format = @"<IMG 
                            src='{0}' width='{1}' height='{2}' 
                            alt='{3}'
                            class='hand'
                        />";
                // An image file that exists is made clickable even when it is not an option, so
                // that clicking it opens the graphic window.
                isOption = true;
            }
            else if (isOption) // file missing but it's an option
            {
                // A missing option file still gets the anchor and hint text, but without the
                // "hand" class.
                format = @"<IMG 
                            src='{0}' width='{1}' height='{2}' alt='{3}'
                       />";
            }
            else
            {
                format = @"<IMG 
                            src='{0}' width='{1}' height='{2}'
                       />";
            }

            HtmlElement element = CreateElement("P", null);

            // 'a href' masks filepath - shouldn't appear in the status bar - currently
            // a caption must be supplied for it work...
            if (isOption)
            {
                // Formatting happens in two steps. The first wraps the markup in an anchor,
                // passing the markup as an argument so its placeholders survive. The second fills
                // {0} to {3} with path, width, height and hint. For example, a 100x50 graphic
                // becomes <A href='graphic:path'><IMG src='path' width='100' height='50'
                // alt='Click to see...'/></A>.
                format = string.Format(CultureInfo.InvariantCulture, "<A href='{0}:{1}'>{2}</A>", itemType, itemValue, format);
                element.InnerHtml = string.Format(CultureInfo.InvariantCulture, format, fileName, image.Width, image.Height, itemForm);
            }
            else
            {
                // Non-clickable media fill only the first three placeholders.
                element.InnerHtml = string.Format(CultureInfo.InvariantCulture, format, fileName, image.Width, image.Height);
            }
            return element;
        }

        /// <summary>
        /// Compares case-insensitively against movies, so ".AVI" counts as a movie.
        /// </summary>
        static bool IsMovie(string extension)
        {
            foreach (string movie in movies)
            {
                if (string.Equals(extension, movie, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "webBrowser", Justification = "This field is disposed.")]
        protected override void Dispose(bool disposing)
        {
            // webBrowser is in Controls, so base.Dispose disposes it along with the other child
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", MessageId = "System.Windows.Forms.WebBrowser.#ctor()", Justification = "System.Windows.Forms.WebBrowser() returns an object that is disposed in the parent classes dispose method. disposed in this file too.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "webBrowser", Justification = "This field is disposed.")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormattedText));
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.webBrowser, "webBrowser");
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.MinimumSize = new System.Drawing.Size(15, 16);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnDocumentCompleted);
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.OnNavigating);
            this.webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(this.OnNewWindow);
            // 
            // FormattedText
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "FormattedText";
            this.ResumeLayout(false);
        }

        System.ComponentModel.IContainer components;
        WebBrowser webBrowser;
        /// <summary>
        /// The smallPics, bigPics and contentDiv fields are null until OnDocumentCompleted looks
        /// them up in the loaded page.
        /// </summary>
        HtmlElement smallPics;
        HtmlElement bigPics;
        HtmlElement contentDiv;

        #endregion

        /// <summary>
        ///  used for tracking multimedia for options till the document is up and running
        /// </summary>
        Dictionary<string, HtmlElement> choiceMultimedia;
        /// <summary>
        /// Extensions, with their leading dot, that IsMovie treats as movies.
        /// </summary>
        static readonly string[] movies = {
            ".mpg",
            ".mpeg",
            ".avi"
        };
    }

    /// <summary>
    /// Carries the text that followed the "choice:" prefix of the clicked link.
    /// </summary>
    public class ChoiceSelectedEventArgs : EventArgs
    {
        private string selectedChoice;
        public string SelectedChoice
        {
            get { return selectedChoice; }
        }

        public ChoiceSelectedEventArgs(string selectedChoice)
        {
            this.selectedChoice = selectedChoice;
        }
    }
}
