using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Design;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Editor for setting ISharedProcedure properties in PropertyGrids.
    /// </summary>
    public class SharedProceduresSelectionEditor : ChecklistEditorControl
    {
        private IContainer components;

        /// <summary>
        /// Creates a new SharedProceduresSelectionEditor.
        /// </summary>
        public SharedProceduresSelectionEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Is called to populate the checkbox list when editing in the designer.
        /// </summary>
        protected override void PopulateList()
        {
            // Lists every registered qualifier with no device filter. The helper stops a qualifier
            // that is already listed from being added a second time.
            foreach (var procedureQualifier in SharedProcedureBase.AvailableProcedures.Qualifiers)
            {
                AddToCheckBoxListWithoutDuplicates(procedureQualifier);
            }
        }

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharedProceduresSelectionEditor));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SharedProceduresSelectionEditor";
            this.ResumeLayout(false);
        }
	}
}
