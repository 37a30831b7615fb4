/*
 * Button that binds to a shared procedure chosen by its qualifier string. Setting Qualifier looks
 * the procedure up in the static AvailableProcedures list, and a handler on that list's
 * ListChanged event repeats the lookup whenever the list changes. The static subscription made in
 * the constructor is removed in Dispose.
 */
using EvroRia.Extensions.SharedProcedures;
using System;
using System.ComponentModel;
using EvroRia.Design;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class RunSharedProcedureButton : RunSharedProcedureButtonBase
    {
        #region Constructor

        public RunSharedProcedureButton()
        {
            InitializeComponent();

            // AvailableProcedures is static, so this subscription keeps the button reachable until
            // Dispose removes it.
            SharedProcedureBase.AvailableProcedures.ListChanged += AvailableProcedures_ListChanged;
        }

        #endregion
        #region Event Handlers

        private void AvailableProcedures_ListChanged(object sender, EventArgs e)
        {
            // Looks up the stored qualifier again against the changed list.
            SharedProcedure = SharedProcedureBase.AvailableProcedures[qualifier];
        }

        #endregion
        #region Public Methods and Properties

        #region SharedProcedure object creation

        [Description("The shared procedure qualifier (and inputs).")]
        [Editor(typeof(DropDownEditor<SharedProcedureEditorControl>), typeof(System.Drawing.Design.UITypeEditor))]
        [Browsable( true )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible)]
        [Category( "Behavior" )]
        [TypeConverter(typeof( SharedProcedureQualifierTypeConverter ) )]
        public new string Qualifier
        {
            get
            {
                return qualifier;
            }
            set
            {
                // Only a different value triggers a lookup; string.Equals compares ordinally and
                // treats two nulls as equal. Because this property hides the base member with new,
                // code holding a base-typed reference reaches the base Qualifier instead.
                if (string.Equals(Qualifier, value) == false)
                {
                    // Stored before the lookup so that later ListChanged events resolve the new
                    // qualifier.
                    qualifier = value;
                    base.SharedProcedure = SharedProcedureBase.AvailableProcedures[value];
                }
            }
        }

        #endregion

        #endregion
        #region Private Methods

        /// <summary>
        /// Dispose of resources.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detached here because otherwise the static list would keep calling a disposed
                // button.
                SharedProcedureBase.AvailableProcedures.ListChanged -= AvailableProcedures_ListChanged;

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(RunSharedProcedureButton));
            this.SuspendLayout();
            // 
            // RunSharedProcedureButton
            // 
            resources.ApplyResources(this, "$this");

            this.Name = "RunSharedProcedureButton";
            this.ResumeLayout(false);

        }
        #endregion
        #region Member variables

        /// <summary>
        /// Private member variable for the Qualifier property.
        /// </summary>
        private string qualifier;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
