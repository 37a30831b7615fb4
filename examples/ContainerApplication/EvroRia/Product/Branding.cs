using EvroRia.Common;
using EvroRia.Reflection;

namespace EvroRia.Product
{
    /// <summary>
    /// Branding of the example container host: it shows every view, at the File Converter's access level; the Connection/Network
    /// setting picks the broker or the depot, the server's unit packages may reprogram depot and Edex units, and the panels'
    /// decision logic may be exported.
    /// </summary>
    public sealed class Branding : BrandingBase
    {
        public override string ProductName
        {
            get { return "EvroRia® Container Application"; }
        }

        public override int ProductAccessLevel { get { return 3; } }

        public override ServerConnectionDesignationOption ServerConnectionDesignation
        {
            get { return ServerConnectionDesignationOption.DLBrokerAndDepot; }
        }

        public override bool CanReprogramDepotUnits { get { return true; } }

        public override bool CanReprogramEdexUnits { get { return true; } }

        public override bool CanExportPanelLogic { get { return true; } }

        public override bool IsViewVisible(PanelIdentifier panelIdentifier)
        {
            return true;
        }
    }
}
