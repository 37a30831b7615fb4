using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace EvroRia.Reflection
{
    /// <summary>
    /// Assembly attribute used to handle registration and creation of panel controls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PanelAttribute : Attribute
    {
        /// <summary>
        /// Fields set by the constructor are fixed once the attribute is built. Shortcut, Preload
        /// and MenuProxy stay settable so they can be given as named arguments in the
        /// assembly-level declaration.
        /// </summary>
        private readonly PanelIdentifier positionIdentifier;
        private readonly int minAccessLevel;
        private readonly string title;
        private readonly string description;
        private readonly Image image;
        private readonly Type panelType;
        private Type menuProxy;
        private Keys shortcut;
        private bool preload;

        /// <summary>
        /// The minimum allowed access level for this panel.
        /// </summary>
        public int MinAccessLevel
        {
            get { return this.minAccessLevel; }
        }

        /// <summary>
        /// Optional accelerator key to be assigned to menu item.
        /// </summary>
        public Keys Shortcut
        {
            get { return this.shortcut; }
            set { this.shortcut = value; }
        }

        /// <summary>
        /// Determines whether to preload all user controls so that menu items
        /// appear correctly.  Only really needed if the user control is going
        /// to appear in a sequence list.  If this value is not specified, the
        /// default is FALSE.
        /// </summary>
        public bool Preload
        {
            // Nothing assigns this field, so an attribute that never names Preload reads false.
            get { return this.preload; }
            set { this.preload = value; }
        }

        /// <summary>
        /// Panel identifier to determine where the panel is placed
        /// within the main window.
        /// </summary>
        public PanelIdentifier PositionIdentifier
        {
            get { return this.positionIdentifier; }
        }

        /// <summary>
        /// Title to be displayed with the panel.
        /// </summary>
        public String Title
        {
            get { return this.title; }
        }

        /// <summary>
        /// Description of the panel.
        /// </summary>
        public String Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// Optional image used with the panel.
        /// </summary>
        public Image Image
        {
            get { return this.image; }
        }

        /// <summary>
        /// The user control object type.
        /// </summary>
        public Type Type
        {
            get { return this.panelType; }
        }

        /// <summary>
        /// Optional data to use for dynamic menu proxy type creation.
        /// </summary>
        public Type MenuProxy
        {
            get { return this.menuProxy; }
            set { this.menuProxy = value; }
        }

        /// <summary>
        /// Constructs panel attribute.
        /// </summary>
        /// <param name="positionIdentifier">Panel position identifier.</param>
        /// <param name="minAccessLevel">Minimum allowed access level.</param>
        /// <param name="panelType">Panel type object.</param>
        /// <param name="resourcesType">Class containing panel resources.</param>
        /// <param name="titleResource">Title resource key.</param>
        /// <param name="descriptionResource">Description resource key.</param>
        /// <param name="imageResource">Image resource key.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if undeclared resource information or the panel type is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown if declared resource information is empty or the panel type is not derived from a Windows.Forms.Control.</exception>
        public PanelAttribute(PanelIdentifier positionIdentifier, int minAccessLevel, System.Type panelType, System.Type resourcesType,
            string titleResource, string descriptionResource, string imageResource)
        {
            // Validate parameters.
            if (String.IsNullOrEmpty(titleResource))
                throw new ArgumentNullException("titleResource", "Cannot construct from an empty title.");
            if (panelType == null)
                throw new ArgumentNullException("panelType", "Cannot construct from a null type.");
            // IsSubclassOf is strict. Control itself fails this check; only types that derive from
            // it pass.
            if (!panelType.IsSubclassOf(typeof(System.Windows.Forms.Control)))
                throw new ArgumentException("Type must be a subclass of System.Windows.Forms.Control.", "panelType");

            // Copy parameters.
            this.positionIdentifier = positionIdentifier;
            this.panelType = panelType;
            // The access level is stored as given, with no range check.
            this.minAccessLevel = minAccessLevel;
            
            // Build resource manager from class.
            ResourceManager SR = new ResourceManager(resourcesType);

            // Initialize values from resources.
            this.title = SR.GetString(titleResource, CultureInfo.CurrentUICulture);
            // Resources are read in CurrentUICulture at the time the attribute object is built by
            // reflection. A key that is missing or maps to empty text is rejected the same way as
            // an empty key.
            if (String.IsNullOrEmpty(this.title))
                throw new ArgumentException("Cannot construct from an empty title.", "titleResource");

            // The description is optional. Without a key it becomes an empty string rather than
            // null, so readers of Description need no null check.
            if (!String.IsNullOrEmpty(descriptionResource))
                this.description = SR.GetString(descriptionResource, CultureInfo.CurrentUICulture);
            else
                this.description = String.Empty;

            // The image is optional and stays null without a key. The resource object is cast
            // directly, so a key naming a non-image resource throws InvalidCastException.
            if (!String.IsNullOrEmpty(imageResource))
                this.image = (Image) SR.GetObject(imageResource, CultureInfo.CurrentUICulture);
        }
    }
}
