/*
 * Supplies this product's branding by overriding BrandingBase: a fixed display name, an icon taken
 * from the project's embedded resources, and a fixed access level. The getters keep no state of
 * their own, so every read returns the same name and level.
 */
using System.Diagnostics.CodeAnalysis;
using EvroRia.Common;
using EvroRia.FileConversion.Properties;

namespace EvroRia.Product
{
    /// <summary>
    /// Embodiment of the Product.Branding interface for PLATFORM
    /// </summary>
    [SuppressMessage("Microsoft.MaintainabilityRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Product independent.")]
    public sealed class Branding : BrandingBase
    {
        public override string ProductName
        {
            get
            {
                return "EvroRia® File Converter";
            }
        }

        public override System.Drawing.Icon ProductIcon
        {
            get
            {
                return FileConversion.Properties.Resources.ProductIcon;
            }
        }

        public override int ProductAccessLevel { get { return 3; } }
    }
}
