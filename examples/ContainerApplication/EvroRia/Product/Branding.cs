using EvroRia.Common;
using EvroRia.Reflection;

namespace EvroRia.Product
{
    /// <summary>
    /// Branding of the example container host: it shows every view, at the File Converter's access level.
    /// </summary>
    public sealed class Branding : BrandingBase
    {
        public override string ProductName
        {
            get { return "EvroRia® Container Application"; }
        }

        public override int ProductAccessLevel { get { return 3; } }

        public override bool IsViewVisible(PanelIdentifier panelIdentifier)
        {
            return true;
        }
    }
}
