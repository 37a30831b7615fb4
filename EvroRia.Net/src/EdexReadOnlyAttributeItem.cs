/*
 * Immutable name/value pair read from, and written as, the "name" and "value" attributes of an XML
 * node.
 */
using System;
using System.Xml;

namespace EvroRia.Net {
    public class EdexReadOnlyAttributeItem {
        private String name;

        public String Name {
            get { return this.name; }
        } // End property Name

        private String value;
        
        public String Value {
            get { return this.value; }
        } // End property Value
        
        public EdexReadOnlyAttributeItem(String name, String value) {
            this.name = name;
            this.value = value;
        } // End constructor EdexReadOnlyAttributeItem

        /// <summary>
        /// Both attributes are required. If either is missing, the indexer returns null and .Value
        /// throws.
        /// </summary>
        internal EdexReadOnlyAttributeItem(XmlNode node) {
            name = node.Attributes["name"].Value;
            value = node.Attributes["value"].Value;
        } // End constructor EdexReadOnlyAttributeItem

        public void Write(XmlNode node) {
            Utility.CreateAttribute(node, "name", name);
            Utility.CreateAttribute(node, "value", value);
        } // End method Write
    }
}
