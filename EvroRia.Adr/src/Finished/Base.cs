/*
 * Supplies the user-interface side of a finished statement. Base ties the generic statement UI to
 * this namespace's PropertiesClass and LogicClass. UIClass is an empty designer control that asks
 * to be shown immediately and reports itself as trivial.
 */
using System.ComponentModel;
using System.Xml;

using EvroRia.Common;
using EvroRia.Windows.Forms;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

namespace EvroRia.Adr.Finished
{
    internal class Base : StatementUI<PropertiesClass, LogicClass>
    {
        public Base(StatementContainer container, XmlNode node)
            : base(container, node)
        {
        }
    }

	internal class UIClass : Base
	{
		private System.ComponentModel.IContainer components = null;

        public UIClass(StatementContainer container, XmlNode node)
            :base(container, node)
        {
            InitializeComponent();
        }
	

		/// <summary>
		/// Immediate display is requested unconditionally, and no state of the statement changes
		/// it.
		/// </summary>
		public override DisplayResult DisplayRequired
		{
			get { return DisplayResult.Immediate; }
		}
        public override bool IsTrivial
        {
            get
            {
                return true;
            }
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is released here; everything else is left to the base
			// control.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UIClass));
            this.SuspendLayout();
            // 
            // UIClass
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "UIClass";
            this.ResumeLayout(false);

		}

        #endregion
    }
}
