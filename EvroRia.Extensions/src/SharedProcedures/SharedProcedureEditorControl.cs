/*
 * Drop-down property editor that lists the shared procedures registered in
 * SharedProcedureBase.AvailableProcedures by name and returns the chosen one's qualifier. Each
 * time editing starts, the list is rebuilt, filtered by DevicesToInclude, sorted by name and
 * preselected from the incoming value. A double click, or releasing the mouse inside the list with
 * an item selected, ends editing through Teardown. Hovering shows the qualifier of the item under
 * the pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Design;

namespace EvroRia.Extensions.SharedProcedures
{
	/// <summary>
	/// Editor for one of ISharedProcedures properties in PropertyGrids.
	/// </summary>
	public class SharedProcedureEditorControl : DropDownEditorControlBase
	{
        #region Private Fields
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox listBoxQualifiers;
        private System.Windows.Forms.ToolTip toolTip;
        /// <summary>
        /// Incoming value kept as a string, used only to preselect the list in PopulateList.
        /// </summary>
        private string valueAsString;
        #region Static Fields
        /// <summary>
        /// Shared empty default for DevicesToInclude, meaning no device filter.
        /// </summary>
        private static readonly IEnumerable<string> EmptyStringEnumerable = new List<string>().AsReadOnly();
        #endregion
        #endregion

        #region Protected Methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
        #endregion

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedProcedureEditorControl));
            this.listBoxQualifiers = new System.Windows.Forms.ListBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // listBoxQualifiers
            // 
            resources.ApplyResources(this.listBoxQualifiers, "listBoxQualifiers");
            this.listBoxQualifiers.FormattingEnabled = true;
            this.listBoxQualifiers.Name = "listBoxQualifiers";
            this.listBoxQualifiers.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.listBoxQualifiers.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.listBoxQualifiers.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            // 
            // SharedProcedureEditorControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.listBoxQualifiers);
            this.Name = "SharedProcedureEditorControl";
            this.ResumeLayout(false);
        }
        #endregion

        #region Construction
        /// <summary>
        /// Creates a new SharedProcedureEditorControl.
        /// </summary>
        public SharedProcedureEditorControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the currently selected qualifier.
        /// </summary>
        public override object Value
        {
            get
            {
                // ValueMember is Qualifier, so this yields the selected procedure's qualifier, or
                // null when nothing is selected.
                return listBoxQualifiers.SelectedValue;
            }
            protected set
            {
                // A value that is neither null nor a string throws InvalidCastException.
                this.valueAsString = (string)value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts the control and gets it ready to display after editing begins.
        /// </summary>
        protected override void InternalStart()
        {
            // Rebuilt on every start, so procedures registered since the last edit appear.
            this.PopulateList();
            base.InternalStart();
        }

        private void PopulateList()
        {
            // Clearing the data source first detaches the old binding before the members and new
            // list are set.
            this.listBoxQualifiers.DataSource = null;

            var procedures = new List<SharedProcedureBase>();

            foreach (var procedureQualifier in SharedProcedureBase.AvailableProcedures.Qualifiers)
            {
                var proc = SharedProcedureBase.AvailableProcedures[procedureQualifier];

                if (this.IncludeProcedure(proc))
                {
                    procedures.Add(proc);
                }
            }

            this.listBoxQualifiers.DisplayMember = "Name";
            this.listBoxQualifiers.ValueMember = "Qualifier";
            // Binds a new name-sorted list; OrderBy is stable, so procedures with equal names keep
            // registry order.
            this.listBoxQualifiers.DataSource = procedures.OrderBy(x => x.Name).ToList();
            this.listBoxQualifiers.SelectedValue = (this.valueAsString ?? String.Empty);
        }

        private bool IncludeProcedure(SharedProcedureBase proc)
        {
            // An empty device filter admits every non-null procedure; otherwise the procedure must
            // support the listed devices.
            return proc != null
                   && (proc.SupportsDevices(this.DevicesToInclude) || this.DevicesToInclude.Count() == 0);
        }

        /// <summary>
        /// Override this to tell the editor what devices should have procedures included.
        /// </summary>
        protected virtual IEnumerable<string> DevicesToInclude
        {
            get
            {
                return EmptyStringEnumerable;
            }
        }
        #endregion

        #region eventhandlers
        private void OnDoubleClick(object sender, EventArgs e)
        {
            this.Teardown();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns -1 off the items, so the range check clears the tooltip
            // instead of indexing.
            var index = this.listBoxQualifiers.IndexFromPoint(e.Location);
            if (index >= 0 && index < this.listBoxQualifiers.Items.Count)
            {
                this.toolTip.SetToolTip(this.listBoxQualifiers, ((SharedProcedureBase)this.listBoxQualifiers.Items[index]).Qualifier);
            }
            else
            {
                this.toolTip.SetToolTip(this.listBoxQualifiers, String.Empty);
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            // Editing ends only on a release inside the list while an item is selected.
            if (this.listBoxQualifiers.ClientRectangle.Contains(e.Location) && this.listBoxQualifiers.SelectedItem != null)
            {
                this.Teardown();
            }
        }
        #endregion
    }
}
