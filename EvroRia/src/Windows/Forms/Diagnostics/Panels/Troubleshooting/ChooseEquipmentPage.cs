using System;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;
using EvroRia.Interfaces;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting.Properties;
using System.Linq;


namespace EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting
{
    /// <summary>
    /// Provides the user control allowing the user to make a choice of equipment to use for an automated troubleshooting session.
    /// </summary>
    internal class ChooseEquipmentPage : TroubleshootingWizardPageBase, ISupportEdit
    {
        #region Private Members

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelSelect;
        private System.Windows.Forms.Label labelNoEquipment;
        private ListViewEx listEquipment;
        private System.Windows.Forms.ColumnHeader columnEquipment;
        private System.Windows.Forms.ImageList imageList1;

        #endregion
    
        #region Disposal

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
         
        #region Component Initialization 
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label labelPleaseSelect;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseEquipmentPage));
            this.columnEquipment = new System.Windows.Forms.ColumnHeader();
            this.panelSelect = new System.Windows.Forms.Panel();
            this.listEquipment = new EvroRia.Windows.Forms.ListViewEx();
            this.labelNoEquipment = new System.Windows.Forms.Label();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            labelPleaseSelect = new System.Windows.Forms.Label();
            this.panelSelect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listEquipment)).BeginInit();
            this.SuspendLayout();
            //
            // labelPleaseSelect
            //
            resources.ApplyResources(labelPleaseSelect, "labelPleaseSelect");
            labelPleaseSelect.AutoEllipsis = true;
            labelPleaseSelect.Name = "labelPleaseSelect";
            //
            // columnEquipment
            //
            resources.ApplyResources(this.columnEquipment, "columnEquipment");
            //
            // panelSelect
            //
            this.panelSelect.Controls.Add(this.listEquipment);
            this.panelSelect.Controls.Add(labelPleaseSelect);
            resources.ApplyResources(this.panelSelect, "panelSelect");
            this.panelSelect.Name = "panelSelect";
            //
            // listEquipment
            //
            resources.ApplyResources(this.listEquipment, "listEquipment");
            this.listEquipment.CanDelete = false;
            this.listEquipment.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnEquipment});
            this.listEquipment.EditableColumn = -1;
            this.listEquipment.GridLines = true;
            this.listEquipment.Name = "listEquipment";
            this.listEquipment.ShowGlyphs = EvroRia.Windows.Forms.GlyphBehavior.Always;

            this.listEquipment.ShowItemImages = EvroRia.Windows.Forms.ImageBehavior.Always;

            this.listEquipment.SmallImageList = this.imageList1;
            this.listEquipment.UseCompatibleStateImageBehavior = false;
            this.listEquipment.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            //
            // labelNoEquipment
            //
            resources.ApplyResources(this.labelNoEquipment, "labelNoEquipment");
            this.labelNoEquipment.Name = "labelNoEquipment";
            //
            // imageList1
            //
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList1, "imageList1");
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            //
            // ChooseEquipmentPage
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelNoEquipment);
            this.Controls.Add(this.panelSelect);
            this.Name = "ChooseEquipmentPage";
            this.panelSelect.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listEquipment)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region Private Constructors

        private ChooseEquipmentPage()
        {
            InitializeComponent();
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChooseEquipmentPage"/> class.
        /// </summary>
        /// <param name="wizard">The <see cref="ITroubleshootingWizard"/> that owns this page.</param>
        public ChooseEquipmentPage(ITroubleshootingWizard wizard) : base (wizard)
        {
            InitializeComponent();
        }
        #endregion

        #region Private Event Handlers

        // Handles the next button click event.
        private void OnNext(object sender, System.EventArgs e)
        {
            bool isGroupSelection = false;
            EquipmentType equipmentType = this.SelectedEquipmentType;
            ListViewExGroupItem equipmentDetail = this.listEquipment.SelectedItems.Cast<ListViewExGroupItem>().FirstOrDefault();

            if (equipmentDetail != null)
            {
                // A selection counts as a group selection when it is the only item in its
                // category. That case skips the confirmation prompt.
                isGroupSelection = equipmentDetail.Parent.Children.Count == 1;
            }

            // The short-circuit shows the Yes/No warning only for items that are not alone in
            // their category. No is the default button, and any answer but Yes leaves the page
            // unchanged.
            if (isGroupSelection || ControlHelpers.ShowMessageBox(this,
                    string.Format(CultureInfo.CurrentCulture,
                        Resources.ChooseEquipmentPage_EquipmentChoiceCheckFormat, FormatEquipmentType(equipmentType)),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // Forward is only enabled once an equipment row is selected (see
                // UpdatePageContent), so an empty type here throws instead of navigating.
                if (equipmentType != EquipmentType.Empty)
                {
                    // TroubleshootPage.GoBack reads this flag to return to this page.
                    Wizard.UserSelectedEquipment = true;
                    Wizard.Equipment = equipmentType;
                    // A fault goes straight to the task, a symptom goes on to choose a symptom,
                    // and any other issue throws.
                    switch (Wizard.Issue)
                    {
                        case TroubleshootingIssue.Fault:
                            Wizard.SetActivePage(TroubleshootingStep.Troubleshoot);
                            break;
                        case TroubleshootingIssue.Symptom:
                            Wizard.SetActivePage(TroubleshootingStep.ChooseSymptom);
                            break;
                        default:
                            throw new InvalidOperationException("invalid enumeration value");
                    }
                }
                else
                {
                    throw new InvalidOperationException("cannot go Next until a part has been selected");
                }
            }
        }

        // Handles back button click event.
        private void OnBack(object sender, System.EventArgs e)
        {
            // OnSetActive wires Back only in manual mode, so reaching here in automated mode
            // throws.
            if (!Wizard.IsManual)
            {
                throw new InvalidOperationException("Back button should not be enabled for this page in automated wizard");
            }

            Wizard.SetActivePage(Wizard.Issue == TroubleshootingIssue.Symptom ? TroubleshootingStep.ChooseType : TroubleshootingStep.ChooseFault);
        }

        // Handles the selection change event.
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdatePageContent();
        }
        #endregion

        #region Private Helper Methods

        // Gets the selected equipment type.
        private EquipmentType SelectedEquipmentType
        {
            get
            {
                
                // Category header rows carry no EquipmentType tag, so selecting one, or nothing,
                // yields EquipmentType.Empty.
                ListViewExGroupItem item = this.listEquipment.SelectedItems.Cast<ListViewExGroupItem>().FirstOrDefault();

                if (item != null && item.Tag is EquipmentType)
                {
                    return (EquipmentType)item.Tag;
                }

                return EquipmentType.Empty;           
            }
        }
        
        // Resets the equipment list with available equipment types.
        private void ResetEquipmentList()
        {
            this.listEquipment.BeginUpdate();
            this.listEquipment.Items.Clear();

            // Equipment must be both supported and connected, and relevant to the current issue.
            // Results are grouped by family category. Wizard must be a TroubleshootingView, or the
            // cast throws InvalidCastException.
            var list = from e in TroubleshootingView.SupportedConnectedEquipmentTypes(Wizard)
                       where ((TroubleshootingView) Wizard).IsEquipmentTypeRelevantForCurrentIssue(e)
                       group e by e.Family.Category;

            foreach (var item in list)
            {
                ListViewExGroupItem equipmentCategory = new ListViewExGroupItem(GetCategoryText(item.Key));

                foreach (EquipmentType selectable in item)
                {
                    ListViewExGroupItem equipmentItem = new ListViewExGroupItem(FormatEquipmentType(selectable));
                    equipmentItem.Tag = selectable;
                    equipmentCategory.Add(equipmentItem);
                }
                // The header is added to the list after all of its children are attached.
                this.listEquipment.Items.Add(equipmentCategory);

                SetCategoryState(equipmentCategory);
            }

            // Preselection happens only when the list has rows and nothing is selected yet.
            if (this.listEquipment.Items.Count > 0 && this.listEquipment.SelectedItems.Count == 0)
            {
                // attempt to select the previously selected equipment
                EquipmentType equipment = Wizard.Equipment;
                if (equipment != EquipmentType.Empty)
                {
                    // The search uses display text, so it relies on FormatEquipmentType producing
                    // the same string. ListView.FindItemWithText returns the first item whose text
                    // begins with that string.
                    ListViewItem item = this.listEquipment.FindItemWithText(FormatEquipmentType(equipment));
                    if (item != null)
                    {
                        item.Selected = true;
                        item.Focused = true;
                    }
                }
                else
                {
                    // select the first selectable item
                    this.listEquipment.Items[1].Focused = true;
                }
            }
            this.listEquipment.EndUpdate();
        }

        /// <summary>
        /// Gets the Category text representing the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>
        /// A formatted string representing the category.
        /// </returns>
        public static string GetCategoryText(string category)
        {
            // Matching ignores case, so "engine" maps to the Engine resource. Unknown categories
            // are shown unchanged, and a null category throws NullReferenceException.
            switch (category.ToUpperInvariant())
            {
                case "VEHICLE":
                    return Resources.ChooseEquipmentPage_Vehicle;
                case "ENGINE":
                    return Resources.ChooseEquipmentPage_Engine;
                case "TRANSMISSION":
                    return Resources.ChooseEquipmentPage_Transmission;
                default:
                    return string.Format(CultureInfo.CurrentCulture, "{0}", category);
            }
        }
    
        // Sets the category state.
        private static void SetCategoryState(ListViewExGroupItem item)
        {
            // Category headers are bold, use the control colours and cannot be collapsed, which
            // sets them apart from equipment rows.
            item.Font = new Font(item.Font.FontFamily, item.Font.Size, FontStyle.Bold);
            item.BackColor = SystemColors.Control;
            item.ForeColor = SystemColors.ControlText;
            item.Collapsible = false;
        }
        
        // Formats the equipment type as a friendly name.
        private static string FormatEquipmentType(EquipmentType equipmentType)
        {
            // format code vs. Resources.EquipmentPartCategoryFormatString to avoid taking a dependency on the resource file for Unit Test
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", equipmentType.Family.Name, equipmentType.Name);           
        }
        #endregion

        #region TroubleshootingWizardPageBase Members

        // Template for notification callout when the associated page has been activated.
        protected override void OnSetActive()
        {
            if (Wizard.IsManual)
            {
                // Back and Next are hooked before the busy check, so they are attached even when
                // the wizard resets right away. OnSetInactive unhooks them under the same IsManual
                // test.
                Wizard.Controls.Back += new System.EventHandler(OnBack);
            }

            Wizard.Controls.Next += new System.EventHandler(OnNext);
            // The single column is sized to the list's client width.
            this.columnEquipment.Width = this.listEquipment.ClientSize.Width;

            // IsActive is still false during OnSetActive, so the busy check in UpdatePageContent
            // would not fire here. This check covers that case and skips building the list.
            if (HasBusyDevices)
            {
                Wizard.ResetWizard();
                return;
            }
            
            ResetEquipmentList();
            UpdatePageContent();
        }

        // Template for notification callout when the associated page has been deactivated.
        protected override void OnSetInactive()
        {
            if (Wizard.IsManual)
            {
                Wizard.Controls.Back -= new System.EventHandler(OnBack);
            }
           
            Wizard.Controls.Next -= new System.EventHandler(OnNext);
        }

        // Template for notification callout when device state changes.
        protected override void OnDeviceStateUpdate()
        {
            UpdatePageContent();
        }

        // Updates the troubleshooting page content.
        private void UpdatePageContent()
        {
            // Selection changes can arrive at any time, so the reset is only done while the page
            // is active.
            if (IsActive && HasBusyDevices)
            {
                Wizard.ResetWizard();
                return;
            }
            TroubleshootingButtons buttons = TroubleshootingButtons.None;
            if (Wizard.IsManual)
            {
                buttons |= TroubleshootingButtons.Back;
            }

            // With no connected, relevant equipment, the explanatory label replaces the list.
            if (this.listEquipment.Items.Count == 0)
            {
                // no list, no equipment, no items connected
                this.panelSelect.Visible = false;
                this.labelNoEquipment.Visible = true;
            }
            else
            {
                // equipment present
                this.panelSelect.Visible = true;
                this.labelNoEquipment.Visible = false;
            }

            // Forward needs an equipment row to be selected. A header row or no selection leaves
            // only Back, and Back appears only in manual mode.
            if (this.SelectedEquipmentType != EquipmentType.Empty)
            {
                // some equipment has been selected, can now param with that equipment
                buttons |= TroubleshootingButtons.Forward;
            }
            Wizard.Controls.SetControls(TroubleshootingControlMode.StandardPageControls, buttons);
        }
        #endregion

        #region ISupportEdit Members

        /// <summary>
        /// Gets a value indicating whether a provider can copy.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can copy; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanCopy
        {
            // All edit commands and search are forwarded to listEquipment.
            get { return this.listEquipment.CanCopy; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can cut.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can cut; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanCut
        {
            get { return this.listEquipment.CanCut; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can paste.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can paste; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanPaste
        {
            get { return this.listEquipment.CanPaste; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can delete.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can delete; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanDelete
        {
            get { return this.listEquipment.CanDelete; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can select all.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can select all; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanSelectAll
        {
            get { return this.listEquipment.CanSelectAll; }
        }

        /// <summary>
        /// Gets a value indicating whether a provider can undo.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this provider can undo; otherwise, <see langword="false"/>.
        /// </value>
        public bool CanUndo
        {
            get { return this.listEquipment.CanUndo; }
        }

        /// <summary>
        /// Copies the selected data to the clipboard.
        /// </summary>
        public void Copy()
        {
            this.listEquipment.Copy();
        }

        /// <summary>
        /// Cuts the selected data to the clipboard.
        /// </summary>
        public void Cut()
        {
            this.listEquipment.Cut();
        }

        /// <summary>
        /// Pastes the data in the clipboard to the control.
        /// </summary>
        public void Paste()
        {
            this.listEquipment.Paste();
        }

        /// <summary>
        /// Deletes the selected data.
        /// </summary>
        public void Delete()
        {
            this.listEquipment.Delete();
        }
        /// <summary>
        /// Selects all of the data.
        /// </summary>
        public void SelectAll()
        {
            this.listEquipment.SelectAll();
        }

        /// <summary>
        /// Undoes related operation last performed.
        /// </summary>
        public void Undo()
        {
            this.listEquipment.Undo();
        }
        #endregion

        #region ISearchable Members

        /// <summary>
        /// Gets a value indicating whether this control can search.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this control can search; otherwise, <c>false</c>.
        /// </value>
        public override bool CanSearch
        {
            get { return this.listEquipment.CanSearch; }
        }

        /// <summary>
        /// Searches in the direction specified for the text specified
        /// </summary>
        /// <param name="searchText">The text to search for.</param>
        /// <param name="caseSensitive">Case sensitive when <see langword="true"/>; otherwise, <see langword="false"/>.</param>
        /// <param name="direction">The direction to search.</param>
        /// <returns>
        /// <see langword="true"/> if text was found; otherwise, <see langword="false"/>
        /// </returns>
        public override bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            return this.listEquipment.Search(searchText, caseSensitive, direction);
        }
        #endregion
  
    }
}
