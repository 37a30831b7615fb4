/*
 * Wraps one XmlNode of the reporter's document. Elements and attributes are created through the
 * Reporter, and each Add method returns a new wrapper for the created child, so calls can be
 * chained. AddValue and AddResultElement set InnerText, which XmlNode escapes itself. AddTextChild
 * instead appends to InnerXml after escaping with GetXmlFormattedString, which uses the character
 * and entity constant pairs.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace EvroRia.Adr
{
    public class ReporterNode
    {
        /// <summary>
        /// Node is the element this wrapper writes to; reporter creates the new nodes for it.
        /// </summary>
        XmlNode node;
        Reporter reporter;

        /// <summary>
        /// Each raw character is paired with the XML entity that replaces it in
        /// GetXmlFormattedString.
        /// </summary>
        const string lessThanSymbol     = "<";
        const string lt                 = "&lt;";
        const string greaterThanSymbol  = ">";
        const string gt                 = "&gt;";

        const string Ampersand          = "&";
        const string amp                = "&amp;";
        
        const string Quotation          = "\"";
        const string quot               = "&quot;";

        const string Apostrophe         = "'";
        const string apos               = "&apos;";

        internal ReporterNode(Reporter reporter, XmlNode node)
        {
            this.reporter = reporter;
            this.node = node;
        }

        /// <summary>
        /// Always adds a new child, even when one of the same name already exists; this differs
        /// from AddResultElement.
        /// </summary>
        public ReporterNode AddElement(string elementName, string value)
        {
            ReporterNode newNode = this.AddElement(elementName);
            newNode.AddValue(value);
            return newNode;
        }

        /// <summary>
        /// Adds a Result element 
        /// </summary>
        public ReporterNode AddResultElement(StatementResult result)
        {
            // Cancel maps to "Cancelled" and Next to "Yes"; every other value is written as its
            // enum member name.
            string resultString;
            switch (result)
            {
                case StatementResult.Cancel:
                    resultString = "Cancelled";
                    break;
                case StatementResult.Next:
                    resultString = "Yes";
                    break;
                default:
                    resultString = result.ToString();
                    break;
            }
            return this.AddResultElement(resultString);
        }

        /// <summary>
        /// Add a Result Element.  If a Result element already exist its value is replaced.
        /// </summary>
        /// <param name="result">The coutents of the new Result Element.</param>
        /// <returns>A Reporter Node object that maps to the Result element.</returns>
        public ReporterNode AddResultElement(string result)
        {
            // The relative XPath matches only direct children named Result, and returns the first
            // if there are several. AddResultElement("Yes") followed by AddResultElement("No")
            // leaves one Result element containing "No".
            XmlNode resultNode = node.SelectSingleNode("Result");
            if (resultNode == null)
            {
                resultNode = reporter.CreateElement(node, "Result");
            }
            resultNode.InnerText = result;
            return new ReporterNode(reporter, resultNode);
        }

        public ReporterNode AddElement(string elementName)
        {
            XmlNode newNode =  reporter.CreateElement(node, elementName);
            return new ReporterNode(reporter, newNode);
        }

        /// <summary>
        /// Delete this element and any children
        /// </summary>
        public void DeleteElement()
        {
            // The wrapped node must have a parent; a root or detached node has a null ParentNode.
            // After removal the wrapper still refers to the removed node.
            this.node.ParentNode.RemoveChild(this.node);
        }

        public void AddValue(string value)
        {
            // Replaces every child of the node with a single text node.
            this.node.InnerText = value;
        }

        internal XmlAttribute AddAttribute(string attributeName)
        {
            XmlAttribute attribute = this.reporter.CreateAttribute(attributeName);
            // In XmlAttributeCollection, appending an attribute whose name already exists removes
            // the old attribute first, so repeated calls overwrite the value.
            this.node.Attributes.Append(attribute);
            return attribute;
        }

        internal XmlAttribute AddAttribute(string attributeName, string value)
        {
            XmlAttribute attribute = this.AddAttribute(attributeName);
            attribute.Value = value;
            return attribute;
        }

        internal XmlAttribute AddTimeAttribute(string attributeName)
        {
            // The value comes from Reporter.CurrentTime.
            return this.AddAttribute(attributeName, Reporter.CurrentTime);
        }

        public void AddTextChild(string text)
        {
            // The escaped text is parsed back as XML and appended after the existing children.
            // Because of the escaping, it becomes text rather than markup.
            this.node.InnerXml += GetXmlFormattedString(text);
        }

        public static string GetXmlFormattedString(string text)
        {
            // Tag-like spans are stripped first. The ampersand must be escaped before the other
            // characters, or "&lt;" would become "&amp;lt;". Example: "a<b>c & 5 < 6" gives "ac
            // &amp; 5 &lt; 6".
            text = Regex.Replace(text, @"<[^<>]+>", string.Empty);
            text = text.Replace(Ampersand, amp);
            text = text.Replace(lessThanSymbol, lt);
            text = text.Replace(greaterThanSymbol, gt);
            text = text.Replace(Quotation, quot);
            text = text.Replace(Apostrophe, apos);
            return text;
        }

        public void RemoveChildren()
        {
            // RemoveAll clears both attributes and child nodes.
            this.node.RemoveAll();
        }
    }
    
}
