/*
 * Holds one licensed brand read from XML: a key and a name from attributes, and a list of VIN
 * prefixes from the child nodes. Write emits the same two attributes and one vin_wmi element per
 * prefix, which the constructor reads back as the same list.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;


namespace EvroRia.Net
{
    public class ToolLicenseBrandInformation
    {
        private readonly String key;
        private readonly String name;
        private readonly Collection<String> vinPrefix;

        public String Key
        {
            get { return key; }
        }

        public String Name
        {
            get { return name; }
        }

        public Collection<String> VinPrefix
        {
            get { return vinPrefix; }
        }

        internal ToolLicenseBrandInformation(XmlNode node)
        {
            key = Utility.GetAttribute(node, "key");
            name = Utility.GetAttribute(node, "name");

            this.vinPrefix = new Collection<String>();
            // Every child node is taken as a prefix whatever its name, and its inner text becomes
            // the prefix.
            foreach (XmlNode vinNode in node.ChildNodes)
            {
                vinPrefix.Add(vinNode.InnerText);
            }
        }

        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "key", key);
            Utility.CreateAttribute(node, "name", name);

            XmlNode vinNode;
            foreach (String prefix in this.vinPrefix)
            {
                vinNode = Utility.CreateNode(node, "vin_wmi");
                vinNode.InnerText = prefix;
            }
        }
    }
}
