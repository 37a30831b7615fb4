using System;
using System.Windows.Forms;
using EvroRia.Interfaces;


namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// Holds the single troubleshooting view for the container application, together with the place
    /// used to load it.
    /// </summary>
    public class TroubleshootingMenuProxy : IMenuProxy
    {
        /// <summary>
        /// Created when the type initializes. The public constructor still allows other instances,
        /// and each one tracks its own view.
        /// </summary>
        private static TroubleshootingMenuProxy globalInstance = new TroubleshootingMenuProxy();

        /// <summary>
        /// Constructor (used as the singleton instance's constructor)
        /// </summary>
        public TroubleshootingMenuProxy() { }

        /// <summary>
        /// Gets the only instance of this class
        /// </summary>
        public static TroubleshootingMenuProxy GlobalInstance
        {
            get { return globalInstance; }
        }

        #region IMenuProxy Members

        private IContainerApplication containerApplication;
        private IPlace place;

        private ITroubleshooting view;

        /// <summary>
        /// Gets the ITroubleshooting view
        /// </summary>
        /// <remarks>
        /// When using a control designer, this view will be a control attached
        /// using the TroubleshootingToolsCreator component
        /// </remarks>
        public ITroubleshooting Troubleshooting
        {
            get
            {
                // With no view attached yet, this asks the container to preload the place and then
                // returns whatever is attached. It returns null if nothing attached, or if the
                // container or place is unset.
                if (view == null && containerApplication != null && place != null)
                    containerApplication.PreloadPlace(place);
                return view;
            }
        }

        internal void AttachView(TroubleshootingView view)
        {
            // Only one view per proxy. Once set, this class never replaces or clears it.
            if (this.view != null)
                throw new InvalidOperationException("cannot have two troubleshooting views");
            this.view = view;
        }

        public IPlace Place
        {
            get { return place; }
            set { place = value; }
        }

        public IContainerApplication ContainerApplication
        {
            get { return containerApplication; }
            set { containerApplication = value; }
        }

        /// <summary>
        /// Menus are provided and managed by the troubleshooting ActiveX control; they
        /// are not provided by the MenuProxy
        /// </summary>
        public ToolStrip Menu
        {
            get { return null; }
        }

        #endregion
    }
}
