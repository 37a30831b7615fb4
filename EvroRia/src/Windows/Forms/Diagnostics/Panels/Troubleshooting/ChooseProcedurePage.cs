#region Using Statements

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Interfaces;

#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// The page used for selecting a procedure.
    /// </summary>
    internal class ChooseProcedurePage : TroubleshootingWizardPageBase, ISupportEdit
    {
        /// <summary>
        /// Indices in the icon images.
        /// </summary>
        private enum IconTypesIndices
        {
            /// <summary>
            /// These values are used directly as ImageIndex, so they must match the order in which
            /// LoadImages adds the images.
            /// </summary>
            None = 0,
            Dynamic = 1,
            Static = 2,
        }
        
        /// <summary>
        /// Prevents a default instance of the <see cref="ChooseProcedurePage"/> class from being created.
        /// </summary>
        private ChooseProcedurePage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates iconTypes and listProcedures.
            LoadImages();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChooseProcedurePage"/> class.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        public ChooseProcedurePage(ITroubleshootingWizard wizard)
            : base(wizard)
        {
            InitializeComponent();
            LoadImages();
        }
        
        /// <summary>
        /// Loads the images.
        /// </summary>
        private void LoadImages()
        {
            iconTypes.Images.Add(IconTypesIndices.None.ToString(), FaultListIcons.None);
            iconTypes.Images.Add(IconTypesIndices.Dynamic.ToString(), FaultListIcons.Dynamic);
            iconTypes.Images.Add(IconTypesIndices.Static.ToString(), FaultListIcons.Static);
            listProcedures.SmallImageList = iconTypes;
        }
        
        /// <summary>
        /// Called when the page becomes active.
        /// </summary>
        protected override void OnSetActive()
        {
            // Attached on each activation and detached in OnSetInactive. An activation without a
            // matching deactivation would make each click run the handler twice.
            Wizard.Controls.Back += OnBack;
            Wizard.Controls.Next += OnNext;
            // Stretches the single column to the full client width of the list.
            nameColumn.Width = listProcedures.ClientSize.Width;
            UpdateProcedureList();
            // true applies the busy-device check even when IsActive is false.
            UpdatePageContents(true);
        }

        /// <summary>
        /// Update the procedure list.
        /// </summary>
        private void UpdateProcedureList()
        {
            // Save selected procedure
            ITroubleshootingTask selectedTask = GetCurrentTask();

            // Clear previous procedures
            listProcedures.Items.Clear();

            // Fill the list with tasks based upon the selected symptom (element from the list of groups)
            Dictionary<string, ITroubleshootingTask> tasks = new Dictionary<string, ITroubleshootingTask>();
            foreach (ITroubleshootingGroup group in Wizard.Groups)
            {
                IList<ITroubleshootingTask> groupTasks = group.GetTasks();
                foreach (ITroubleshootingTask task in groupTasks)
                {
                    ITroubleshootingTask alreadyAddedTask = null;
                    // Tasks are deduplicated by Identifier across groups; the first group that
                    // lists a task supplies the instance.
                    if (!tasks.TryGetValue(task.Identifier, out alreadyAddedTask))
                    {
                        tasks[task.Identifier] = task;
                    }
                }
            }
            // Need to display all procedures
            foreach (ITroubleshootingTask nextTask in tasks.Values)
            {
                ListViewExGroupItem item = new ListViewExGroupItem(nextTask.Name);
                item.Tag = nextTask;
                // Task types other than Dynamic and Static get the None icon.
                int imageIndex = (int)IconTypesIndices.None;
                if (null != nextTask)
                {
                    if (nextTask.Type == TroubleshootingType.Dynamic)
                    {
                        imageIndex = (int)IconTypesIndices.Dynamic;
                    }
                    else if (nextTask.Type == TroubleshootingType.Static)
                    {
                        imageIndex = (int)IconTypesIndices.Static;
                    }
                }
                item.ImageIndex = imageIndex;
                listProcedures.Items.Add(item);
            }
            // Clearing the list drops the selection, so Next stays disabled until a task is picked
            // again. Passing false makes a busy device reset the wizard only while this page is
            // active.
            UpdatePageContents(false);
        }

        /// <summary>
        /// Called when the channel mapping changes
        /// </summary>
        protected override void OnActiveChannelsChanged()
        {
            // The procedure list is rebuilt from Wizard.Groups whenever the channel mapping
            // changes.
            UpdateProcedureList();
        }

        /// <summary>
        /// Called when the page becomes inactive.
        /// </summary>
        protected override void OnSetInactive()
        {
            Wizard.Controls.Back -= OnBack;
            Wizard.Controls.Next -= OnNext;
        }
        
        /// <summary>
        /// Called when the Next button is clicked.
        /// </summary>
        private void OnNext(object sender, EventArgs e)
        {
            // get the task
            ITroubleshootingTask task = GetCurrentTask();
            // Next is enabled only while a task is selected, so a null here means the buttons and
            // the selection are out of step.
            if (null == task) // should never get here with this condition
            {
                throw new InvalidOperationException("Should never get here with an invalid selection");
            }

            // save the selected task
            Wizard.Task = task;

            // continue the wizard
            Wizard.SetActivePage(TroubleshootingStep.Troubleshoot);
        }

        /// <summary>
        /// Called when the Back button is clicked.
        /// </summary>
        private void OnBack(object sender, EventArgs e)
        {
            Wizard.SetActivePage(TroubleshootingStep.ChooseSymptom);
        }

        /// <summary>
        /// Called when the selected item in the list of symptoms changes.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePageContents(false);
        }

        /// <summary>
        /// Updates the page contents based upon the application state.
        /// </summary>
        private void UpdatePageContents(bool ignoreActiveState)
        {
            // check to make sure the page is in view and respond appropriately if not
            if ((ignoreActiveState || IsActive) && HasBusyDevices)
            {
                // Busy devices reset the wizard, and the buttons are left untouched.
                Wizard.ResetWizard();
                return;
            }

            // update the control states
            if (null != GetCurrentTask())
            {
                // Next is enabled only while a procedure is selected; Back is always available.
                Wizard.Controls.SetControls(TroubleshootingControlMode.PassFail, TroubleshootingButtons.Back | TroubleshootingButtons.Next);
            }
            else
            {
                Wizard.Controls.SetControls(TroubleshootingControlMode.PassFail, TroubleshootingButtons.Back);
            }
        }

        /// <summary>
        /// Gets the selected task from the list.
        /// </summary>
        /// <returns>The selected task; otherwise, a <c>null</c> reference.</returns>
        private ITroubleshootingTask GetCurrentTask()
        {
            ITroubleshootingTask selectedTask = null;
            if (listProcedures.SelectedItems.Count > 0)
            {
                // Only the first selected item counts. A Tag that is not an ITroubleshootingTask
                // yields null.
                selectedTask = listProcedures.SelectedItems[0].Tag as ITroubleshootingTask;
            }
            return selectedTask;
        }

        #region ISupportEdit Members

        /// <summary>
        /// All edit and search members pass straight through to listProcedures.
        /// </summary>
        public bool CanCopy
        {
            get { return listProcedures.CanCopy; }
        }

        public bool CanCut
        {
            get { return listProcedures.CanCut; }
        }

        public bool CanPaste
        {
            get { return listProcedures.CanPaste; }
        }

        public bool CanDelete
        {
            get { return listProcedures.CanDelete; }
        }

        public bool CanSelectAll
        {
            get { return listProcedures.CanSelectAll; }
        }

        public bool CanUndo
        {
            get { return listProcedures.CanUndo; }
        }

        public void Copy()
        {
            listProcedures.Copy();
        }

        public void Cut()
        {
            listProcedures.Cut();
        }

        public void Paste()
        {
            listProcedures.Paste();
        }

        public void Delete()
        {
            listProcedures.Delete();
        }

        public void SelectAll()
        {
            listProcedures.SelectAll();
        }

        public void Undo()
        {
            listProcedures.Undo();
        }

        /// <summary>
        /// Gets a value indicating whether this instance can search.
        /// </summary>
        /// <value><c>true</c> if this instance can search; otherwise, <c>false</c>.</value>
        public override bool CanSearch
        {
            get { return listProcedures.CanSearch; }
        }

        /// <summary>
        /// Searches the text.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="caseSensitive">if set to <c>true</c> the search is case sensitive.</param>
        /// <param name="direction">The direction.</param>
        /// <returns>
        /// 	<c>true</c> if the text was found; otherwise, <c>false</c>.
        /// </returns>
        public override bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            return listProcedures.Search(searchText, caseSensitive, direction);
        }

        #endregion

        #region Dispose methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (null != components))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion


        #region Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseProcedurePage));
			this.labelSelect = new System.Windows.Forms.Label();
			this.panelSelectProcedure = new System.Windows.Forms.Panel();
			this.listProcedures = new EvroRia.Windows.Forms.ListViewEx();
			this.nameColumn = new System.Windows.Forms.ColumnHeader();
			this.iconTypes = new System.Windows.Forms.ImageList(this.components);
			this.panelSelectProcedure.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelSelect
			// 
			resources.ApplyResources(this.labelSelect, "labelSelect");
			this.labelSelect.AutoEllipsis = true;
			this.labelSelect.Name = "labelSelect";
			// 
			// panelSelectProcedure
			// 
			this.panelSelectProcedure.Controls.Add(this.listProcedures);
			this.panelSelectProcedure.Controls.Add(this.labelSelect);
			resources.ApplyResources(this.panelSelectProcedure, "panelSelectProcedure");
			this.panelSelectProcedure.Name = "panelSelectProcedure";
			// 
			// listProcedures
			// 
			resources.ApplyResources(this.listProcedures, "listProcedures");
			this.listProcedures.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumn});
			this.listProcedures.EditableColumn = -1;
			this.listProcedures.GridLines = true;
			this.listProcedures.Name = "listProcedures";
			this.listProcedures.ShowGlyphs = EvroRia.Windows.Forms.GlyphBehavior.Default;
			this.listProcedures.ShowItemImages = EvroRia.Windows.Forms.ImageBehavior.Default;
			this.listProcedures.UseCompatibleStateImageBehavior = false;
			this.listProcedures.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
			// 
			// nameColumn
			// 
			resources.ApplyResources(this.nameColumn, "nameColumn");
			// 
			// iconTypes
			// 
			this.iconTypes.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.iconTypes, "iconTypes");
			this.iconTypes.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ChooseProcedurePage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelSelectProcedure);
			this.Name = "ChooseProcedurePage";
			this.panelSelectProcedure.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #endregion

        #region Private Fields

        private Label labelSelect;
        private Panel panelSelectProcedure;
        private ListViewEx listProcedures;
        private System.ComponentModel.IContainer components;
        private ColumnHeader nameColumn;
        private System.Windows.Forms.ImageList iconTypes;

        #endregion
    }
}
