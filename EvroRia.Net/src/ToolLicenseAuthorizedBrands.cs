using System.Collections.ObjectModel;
using System.Xml;
using EvroRia.Common;

namespace EvroRia.Net
{
    /// <summary>
    /// Encapsulates a list of brands that a particular brand is authorized to perform VDI activities on.
    /// </summary>
    public class ToolLicenseAuthorizedBrands
    {
        /// <summary>
        /// Gets a collection brand names that this brand is authorized to perform VDI activities on.
        /// </summary>
        /// <remarks>The properties and methods on this object are vastly simplified since this object is intended
        /// to be bound to a list control.</remarks>
        public Collection<ToolLicenseBrandInformation> Brands { get; private set; }

        /// <summary>
        /// Creates a new ToolLicenseAuthorizedBrands object from the provided node.
        /// </summary>
        /// <param name="node">The xml node from which to create the list of authorized brands.</param>
        internal ToolLicenseAuthorizedBrands(XmlNode node)
        {
            Brands = new Collection<ToolLicenseBrandInformation>();

            // Every child node becomes a brand, so the node given must hold only brand elements.
            foreach (XmlNode child in node.ChildNodes)
            {
                Brands.Add(new ToolLicenseBrandInformation(child));
            }
        }

        /// <summary>
        /// Serializes the authorization to the given node.
        /// </summary>
        /// <param name="node">The node into which to serialize the list of authorized brand names.</param>
        internal void Write(XmlNode node)
        {
            // Brands are nested under a new "brands" child. When reading back, the constructor
            // must be given that "brands" node, not the node passed here.
            XmlNode authBrands = Utility.CreateNode(node, "brands");

            foreach (ToolLicenseBrandInformation brand in Brands)
            {
                XmlNode value = Utility.CreateNode(authBrands, "brand");
                brand.Write(value);
            }
        }
    }
}
