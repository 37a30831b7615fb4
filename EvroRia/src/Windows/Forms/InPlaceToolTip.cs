/*
 * A Windows Forms ToolTip whose window gets an extra extended style on newer Windows versions. All
 * other tooltip behaviour comes from the base class.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Provides a tooltip that does not steal focus when it is popped up.
    /// </summary>
    public class InPlaceToolTip : ToolTip
    {        
        public InPlaceToolTip()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passing the container to the base constructor adds the tooltip to that container, so it
        /// is disposed along with it.
        /// </summary>
        public InPlaceToolTip(System.ComponentModel.IContainer container)
            : base(container)
        {
            this.InitializeComponent();
        }

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            [System.Security.Permissions.SecurityPermission(
                System.Security.Permissions.SecurityAction.LinkDemand,
                Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
            get
            {
                CreateParams cp = base.CreateParams;
                // The && binds tighter than ||, so the style applies to version 5.1 and later.
                // Version 5.0 and earlier are excluded.
                if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor > 0 ||
                    Environment.OSVersion.Version.Major > 5)
                {
                    // OR-ing the flag into ExStyle keeps any extended styles the base ToolTip
                    // already set.
                    cp.ExStyle |= 0x00000020;  // WS_EX_TRANSPARENT
                }
                return cp;
            }
        }

        /// <summary>
        /// Both constructors call this method, which currently has an empty body.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
