using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace EvroRia.Net
{
    /// <summary>
    /// Simple class to hold a property name and value pair.
    /// </summary>
    public class ToolLicensePropertyNameValueInformation
    {
        private readonly string propertyName;
        private readonly string propertyValue;

        /// <summary>
        /// Get the property name for the ToolLicensePropertyNameValueInformation.
        /// </summary>
        public string PropertyName { get { return propertyName; } }

        /// <summary>
        /// Get the property value for the ToolLicensePropertyNameValueInformation.
        /// </summary>
        public string PropertyValue { get { return propertyValue; } }

        internal ToolLicensePropertyNameValueInformation(string name, string value)
        {
            propertyName = name;
            propertyValue = value;
        }
    }

    /// <summary>
    /// Holds a license target and its property name and value pairs.
    /// </summary>
    public class ToolLicenseTargetInformation
    {
        /// <summary>
        /// Filled only in the constructor and exposed as IEnumerable, so callers cannot add pairs
        /// through this type.
        /// </summary>
        private readonly string propertyTarget;
        private readonly Collection<ToolLicensePropertyNameValueInformation> propertyNameValues;

        /// <summary>
        /// Get the target name for the ToolLicenseTargetInformation.
        /// </summary>
        public string PropertyTarget { get { return propertyTarget; } }

        /// <summary>
        /// Get the property name and value pairs for the target.
        /// </summary>
        public IEnumerable<ToolLicensePropertyNameValueInformation> PropertyNameValues { get { return propertyNameValues; } }

        /// <summary>
        /// Every child node becomes one name/value pair, whatever its element name, in document
        /// order.
        /// </summary>
        internal ToolLicenseTargetInformation(XmlNode node)
        {
            propertyTarget = Utility.GetAttribute(node, "name");
            propertyNameValues = new Collection<ToolLicensePropertyNameValueInformation>();
            foreach (XmlNode propertyNode in node.ChildNodes)
            {
                propertyNameValues.Add(new ToolLicensePropertyNameValueInformation(
                    Utility.GetAttribute(propertyNode, "name"),
                    Utility.GetAttribute(propertyNode, "value")));
            }
        }

        /// <summary>
        /// Writes a "target" element with one "property" child per pair. This is the same shape the
        /// constructor reads, so a read followed by a write keeps the pairs and their order.
        /// </summary>
        internal void Write(XmlNode node)
        {
            XmlNode targetNode = Utility.CreateNode(node, "target");
            Utility.CreateAttribute(targetNode, "name", PropertyTarget);
            XmlNode propertyNode;
            foreach (ToolLicensePropertyNameValueInformation nameValue in propertyNameValues)
            {
                propertyNode = Utility.CreateNode(targetNode, "property");
                Utility.CreateAttribute(propertyNode, "name", nameValue.PropertyName);
                Utility.CreateAttribute(propertyNode, "value", nameValue.PropertyValue);
            }
        }
    }
}
