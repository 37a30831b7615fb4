using System.Xml.XPath;
using System.IO;

namespace EvroRia.Adr
{
    internal class Multimedia
    {
        const string DefaultHeight = "200";
        const string DefaultWidth = "200";

        private string name;
        private string width;
        private string height;
        private string title;
        private string answer;

        public Multimedia(XPathNavigator node)
        {
            // GetAttribute returns an empty string for a missing attribute, so a missing or blank
            // height falls back to "200".
            height = node.GetAttribute("height", "");
            if (height.Length == 0) { height = DefaultHeight; }
            // A missing or blank width falls back to "200" in the same way.
            width = node.GetAttribute("width", "");
            if (width.Length == 0) { width = DefaultWidth; }
            this.title = node.GetAttribute("title", "");
            this.answer = node.GetAttribute("answer", "");

            // Note the .Value of an element in a detail is the text of the element so there is no fancy need to parse the DetailReference object that was removed.
            this.name = Path.GetFileName(node.Value);
        }

        public string Name { get { return this.name; } }
        public string Width { get { return this.width; } }
        public string Height { get { return this.height; } }
        public string Title { get { return this.title; } }
        public string Answer { get { return this.answer; } }
        /// <summary>
        /// The item is an option only when the answer attribute is present and not empty.
        /// </summary>
        public bool IsOption { get { return string.IsNullOrEmpty(this.answer) == false; } }
    }
}
