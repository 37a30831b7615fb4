using System.Collections.ObjectModel;
using System.Xml;

namespace EvroRia.Net
{
    /// <summary>
    /// This is a container describing a group of targets that all have the
    /// same property class (Professional, Premium, Basic, etc.).
    /// </summary>
    public class ToolLicenseClassInformation
    {
        private readonly string propertyClass;
        private readonly Collection<ToolLicenseTargetInformation> propertyTargets;

        /// <summary>
        /// Gets the class of property these targets represent.
        /// </summary>
        public string PropertyClass
        {
            get
            {
                return propertyClass;
            }
        }

        /// <summary>
        /// Gets the targets for the current property class.
        /// </summary>
        public Collection<ToolLicenseTargetInformation> PropertyTargets
        {
            get
            {
                return propertyTargets;
            }
        }

        /// <summary>
        /// Without a "name" attribute both fields stay null, so PropertyClass and PropertyTargets
        /// return null.
        /// </summary>
        internal ToolLicenseClassInformation(XmlNode node)
        {
            if (node.Attributes != null && node.Attributes["name"] != null)
            {
                this.propertyClass = node.Attributes["name"].Value;
                this.propertyTargets = new Collection<ToolLicenseTargetInformation>();
                // Every child node becomes a target, whatever its name or node type.
                foreach (XmlNode targetNode in node.ChildNodes)
                {
                    this.propertyTargets.Add(new ToolLicenseTargetInformation(targetNode));
                }
            }
        }

        /// <summary>
        /// Writes one "class" element named by PropertyClass, with each target written beneath it
        /// in collection order.
        /// </summary>
        internal void Write(XmlNode node)
        {
            XmlNode classNode = Utility.CreateNode(node, "class");
            Utility.CreateAttribute(classNode, "name", this.PropertyClass);
            foreach (ToolLicenseTargetInformation target in propertyTargets)
            {
                target.Write(classNode);
            }
        }
    }
}
