/*
 * Gathers the text, multimedia and answer options of a text question. Multimedia without an
 * "answer" attribute goes first, in document order. Multimedia tied to an answer is kept in a map
 * and appended only when an element under the statement's parent has a matching "for" attribute,
 * in that element's order. OptionList records every such "for" value, and all lists are exposed
 * read-only.
 */
namespace EvroRia.Adr.TextCondition
{
    using System.Collections.Generic;
    using System.Xml;

    internal class PropertiesClass : StatementProperties
    {
        private XmlNode textElement;

        private List<Multimedia> multimedia = new List<Multimedia>();
        private List<string> optionList = new List<string>();
        
        public XmlNode TextElement
        {
            get { return textElement; }
        }

        public IList<Multimedia> Multimedia
        {
            get
            {
                return this.multimedia.AsReadOnly();
            }
        }

        public IList<string> OptionList
        {
            get
            {
                return this.optionList.AsReadOnly();
            }
        }

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode) : base(parser, node)
        {
            this.textElement = SelectNode("adr:Text");
            
            Dictionary<string, Multimedia> map = new Dictionary<string, Multimedia>();

            // Multimedia without an answer goes first in the multimedia list,
            // multimedia for an answer is mapped by that answer.
            System.Xml.XPath.XPathNodeIterator multimedia = Select("adr:Multimedia");
            while (multimedia.MoveNext())
            {
                XmlElement xmlElement = (XmlElement)(((System.Xml.IHasXmlNode)multimedia.Current).GetNode());
                string answer = xmlElement.GetAttribute("answer");

                if (!string.IsNullOrEmpty(answer))
                {
                    // The map is filled with Add, so two multimedia elements with the same answer
                    // throw an ArgumentException.
                    map.Add(answer, new Multimedia(multimedia.Current));
                }
                else
                {
                    this.multimedia.Add(new Multimedia(multimedia.Current));
                }
            }

            // Get possible anwers to this text, and figure out what multimedia belongs to what answer
            System.Xml.XPath.XPathNodeIterator options = Parser.Select(node.ParentNode, "adr:*[@for]");
            // The search runs on the parent node, so the answers come from the statement's
            // siblings and from the statement itself.
            while (options.MoveNext())
            {
                XmlElement xmlElement = (XmlElement)(((System.Xml.IHasXmlNode)options.Current).GetNode());
                string answer = xmlElement.GetAttribute("for");

                optionList.Add(answer);

                // Answers without multimedia still appear in OptionList, while multimedia whose
                // answer matches no option is dropped. With answers "Yes" and "No" and multimedia
                // only for "No", the list holds the unanswered items and then the "No" item.
                if (map.ContainsKey(answer))
                {
                    this.multimedia.Add(map[answer]);
                }
            }
        }

        public override TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Manual;
            }
        }

    }
}
