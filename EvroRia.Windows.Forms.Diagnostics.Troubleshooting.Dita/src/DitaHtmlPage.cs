namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using EvroRia.Interfaces;
    using EvroRia.Help;

    /// <summary>
    /// This class encapsulates an html page that is sourced by DITA concept or task.
    /// </summary>
    internal sealed class DitaHtmlPage : IHtmlPage, IProvideHtml
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DitaHtmlPage"/> class.
        /// </summary>
        /// <param name="identifier">
        /// The identifier to assign to this instance.
        /// </param>
        /// <param name="title">
        /// The title to assign to this instance.
        /// </param>
        /// <param name="htmlDocument">
        /// The html Document to assign to this instance.
        /// </param>
        public DitaHtmlPage(string identifier, string title, XDocument htmlDocument)
        {
            Identifier = identifier;
            Title = title;

            this.htmlDocument = htmlDocument;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Holds the Processed Html document
        /// </summary>
        private readonly XDocument htmlDocument;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the title of the topic.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; private set; }

        /// <summary>
        /// Gets the html content corresponding to this topic.
        /// </summary>
        /// <value>
        /// The HTML.
        /// </value>
        public string Html
        {
            get
            {
                // This serializes the whole document, including head and style. ToHtml returns
                // only the body's contents.
                return htmlDocument.ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can provide html.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can provide HTML; otherwise, <c>false</c>.
        /// </value>
        public bool CanProvideHtml 
        {
            get 
            {
                // True only when the document has exactly one body, which ToHtml requires.
                return this.htmlDocument.Descendants(XName.Get("body",
                    "http://www.w3.org/1999/xhtml")).Count() == 1;
            }
        }

        #endregion

        #region Interface Properties

        /// <summary>
        /// Gets the identifier uniquely identifying this instance.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Identifier { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Converts this instance to html.
        /// </summary>
        /// <returns>A string containing the html.</returns>
        public string ToHtml()
        {
            // Single needs exactly one XHTML-namespace body. The empty document that
            // DitaLibrary.Page builds has none, so ToHtml throws on it.
            using (XmlReader xml = this.htmlDocument.Descendants(XName.Get("body", 
                "http://www.w3.org/1999/xhtml")).Single().CreateReader())
            {
                // MoveToContent puts the reader on the body element, so ReadInnerXml returns its
                // children without the body tag.
                xml.MoveToContent();
                return xml.ReadInnerXml();
            }
        }
        
        /// <summary>
        /// Gets the style sheet for this topc.  If there is no style sheet <c>string.Empty</c>
        /// should be returned.
        /// </summary>
        /// <value>
        /// The style sheet for this topic.
        /// </value>
        public string StyleSheet 
        {
            get 
            {
                // Takes the first style element typed text/css. When no such element exists, an
                // empty string is returned.
                XElement style = this.htmlDocument.Descendants(XName.Get("style", 
                    "http://www.w3.org/1999/xhtml")).FirstOrDefault(x => (string)x.Attribute("type") == "text/css");
                if (style == null)
                {
                    return string.Empty;
                }

                using (XmlReader xml = style.CreateReader())
                {
                    xml.MoveToContent();
                    return xml.ReadInnerXml();
                }
            }
        }

        #endregion
    }
}
