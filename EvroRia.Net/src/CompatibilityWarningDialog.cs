using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SapiLayer1;
using System.Drawing;
using EvroRia.Common;

namespace EvroRia.Net
{
    /// <summary>
    /// Dialog to show additional information - generally used to warn users
    /// about compatibility issues for flashing.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class CompatibilityWarningDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Button buttonOK;
        private System.Windows.Forms.Label labelMessage;
        private ListView listViewDevices;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private TableLayoutPanel tableLayoutPanel1;
        private ColumnHeader columnHeader4;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonOK = new Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.listViewDevices = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(805, 584);
            this.buttonOK.Margin = new Padding(4);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(100, 28);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // labelMessage
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.labelMessage, 2);
            this.labelMessage.Dock = DockStyle.Fill;
            this.labelMessage.Location = new Point(8, 7);
            this.labelMessage.Margin = new Padding(5, 5, 5, 4);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Padding = new Padding(3);
            this.labelMessage.Size = new Size(896, 46);
            this.labelMessage.TabIndex = 1;
            this.labelMessage.Text = "Check the details below are correct";
            // 
            // listViewDevices
            // 
            this.listViewDevices.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2,
                this.columnHeader4,
                this.columnHeader3});
            this.tableLayoutPanel1.SetColumnSpan(this.listViewDevices, 2);
            this.listViewDevices.Dock = DockStyle.Fill;
            this.listViewDevices.FullRowSelect = true;
            this.listViewDevices.GridLines = true;
            this.listViewDevices.Location = new Point(7, 61);
            this.listViewDevices.Margin = new Padding(4);
            this.listViewDevices.Name = "listViewDevices";
            this.listViewDevices.Size = new Size(898, 515);
            this.listViewDevices.TabIndex = 2;
            this.listViewDevices.UseCompatibleStateImageBehavior = false;
            this.listViewDevices.View = View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Device";
            this.columnHeader1.Width = 104;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Hardware";
            this.columnHeader2.Width = 120;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Hardware Change";
            this.columnHeader4.Width = 99;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Software Options";
            this.columnHeader3.Width = 450;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140F));
            this.tableLayoutPanel1.Controls.Add(this.buttonOK, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.listViewDevices, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelMessage, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(3, 2, 3, 2);
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 55F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 36F));
            this.tableLayoutPanel1.Size = new Size(912, 618);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // CompatibilityWarningDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(912, 618);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CompatibilityWarningDialog";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Compatibility Information";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Gets or sets the message shown to the user.
        /// </summary>
        public string Message
        {
            get { return labelMessage.Text; }
            set { labelMessage.Text = value; }
        }

        /// <summary>
        /// Create a new instance of the CompatibilityWarningDialog.
        /// </summary>
        /// <param name="message">Warning message to show to the user.</param>
        public CompatibilityWarningDialog(string message)
        {
            // The font is set before InitializeComponent. Font-based auto-scaling compares it with
            // the 8x16 design dimensions, so the layout is sized for the system message box font.
            this.Font = System.Drawing.SystemFonts.MessageBoxFont;
            InitializeComponent();

            Message = message;

            // Software rows have nothing to put in the hardware columns, so those columns start
            // hidden. The ECU overloads widen them again.
            ShowHardwarePartNumberColumns(false);
        }

        /// <summary>
        /// Create a new instance of the CompatibilityWarningDialog and displays the target ECU and Group.
        /// </summary>
        /// <param name="message">Compatibility message</param>
        /// <param name="targetEcuItem">ECU item to flash.</param>
        /// <param name="targetGroupName">Formatting specifier for the target name in textual form.</param>
        public CompatibilityWarningDialog(
            string message,
            EdexCompatibilityEcuItem targetEcuItem,
            string targetGroupName)
            : this(message)
        {
            ShowHardwarePartNumberColumns(true);
            AddTargetConfiguration(targetEcuItem, targetGroupName);
        }

        /// <summary>
        /// Create a new instance of the CompatibilityWarningDialog and displays the target ECU and Group.
        /// </summary>
        /// <param name="message">Compatibility message</param>
        /// <param name="targetSoftware">Software (ECU and version) to flash.</param>
        /// <param name="targetGroupName">Formatting specifier for the target name in textual form.</param>
        public CompatibilityWarningDialog(
            string message,
            Software targetSoftware,
            string targetGroupName)
            : this(message)
        {
            ShowHardwarePartNumberColumns(false);
            AddTargetConfiguration(targetSoftware, targetGroupName);
        }

        /// <summary>
        /// Add a compatibility entry to the list.
        /// </summary>
        /// <remarks>
        /// The software collection may have many groups of latches within it.
        /// The groupName should contain the {0} replacement token to number
        /// the supported option sets.
        /// </remarks>
        /// <param name="targetSoftware">Software to flash.</param>
        /// <param name="targetGroupName">Name for the group to flash.</param>
        /// <param name="softwareCollection">Supported software collections.</param>
        /// <param name="compatibleSoftwareGroupName">Formatting specifier for the compatible version names.</param>
        public void AddCompatibilityInfo(
            Software targetSoftware,
            string targetGroupName,
            CompatibleSoftwareCollection softwareCollection,
            string compatibleSoftwareGroupName)
        {
            AddTargetConfiguration(targetSoftware, targetGroupName);
            AddCompatibilityInfo(softwareCollection, compatibleSoftwareGroupName);
        }

        /// <summary>
        /// Add a compatibility entry to the list.
        /// </summary>
        /// <remarks>
        /// The software collection may have many groups of latches within it.
        /// The groupName should contain the {0} replacement token to number
        /// the supported option sets.
        /// </remarks>
        /// <param name="targetEcuItem">Ecu to flash.</param>
        /// <param name="targetGroupName">Name for the group to flash.</param>
        /// <param name="compatibilityConfigurationCollection">Supported compatible configurations.</param>
        /// <param name="compatibleConfigurationGroupName">Formatting specifier for the compatible ECU configuration names.</param>
        public void AddCompatibilityInfo(
            EdexCompatibilityEcuItem targetEcuItem,
            string targetGroupName,
            EdexCompatibilityConfigurationCollection compatibilityConfigurationCollection,
            string compatibleConfigurationGroupName)
        {
            AddTargetConfiguration(targetEcuItem, targetGroupName);
            AddCompatibilityInfo(compatibilityConfigurationCollection, compatibleConfigurationGroupName);
        }

        /// <summary>
        /// Add a compatibility entry to the list.
        /// </summary>
        /// <remarks>
        /// The software collection may have many groups of latches within it.
        /// The groupName should contain the {0} replacement token to number
        /// the supported option sets.
        /// </remarks>
        /// <param name="softwareCollection">Supported software.</param>
        /// <param name="groupName">Formatting specifier for the group names.</param>
        public void AddCompatibilityInfo(CompatibleSoftwareCollection softwareCollection, string groupName)
        {
            int compatTablecounter = 1;
            listViewDevices.BeginUpdate();

            ListViewGroup listViewGroup = null;
            ListViewItem listViewItem;
            // Groups are numbered from 1, in the order the collection yields them, through the {0}
            // token of groupName. Without the token every group gets the same header. Other braces
            // in groupName make String.Format throw.
            foreach (SoftwareCollection softwareGroup in softwareCollection)
            {
                listViewGroup = new ListViewGroup(String.Format(CultureInfo.CurrentCulture, groupName, compatTablecounter));
                listViewDevices.Groups.Add(listViewGroup);
                foreach (Software software in softwareGroup)
                {
                    listViewItem = CreateSoftwareListviewItem(software);
                    listViewItem.Group = listViewGroup;
                    listViewDevices.Items.Add(listViewItem);
                }

                compatTablecounter++;
            }

            // Only the last group gets the spacer row. When the collection is empty, listViewGroup
            // stays null and no row is added.
            AddBlankRow(listViewGroup);

            // Paired with BeginUpdate above, so the list repaints once after all rows are in.
            listViewDevices.EndUpdate();
            listViewDevices.Refresh();
        }

        /// <summary>
        /// Add a compatibility entry to the list.
        /// </summary>
        /// <remarks>
        /// The software collection may have many groups of latches within it.
        /// The groupName should contain the {0} replacement token to number
        /// the supported option sets.
        /// </remarks>
        /// <param name="compatibilityConfigurationCollection">Supported compatible configurations.</param>
        /// <param name="groupName">Formatting specifier for the compatible name.</param>
        public void AddCompatibilityInfo(EdexCompatibilityConfigurationCollection compatibilityConfigurationCollection, string groupName)
        {
            int compatTablecounter = 1;
            listViewDevices.BeginUpdate();

            // The columns are shown before rows are added, so ECU items show their hardware cells
            // whichever constructor built the dialog.
            ShowHardwarePartNumberColumns(true);

            ListViewGroup listViewGroup = null;
            ListViewItem listViewItem;
            foreach (EdexCompatibilityConfiguration compatibilityConfiguration in compatibilityConfigurationCollection)
            {
                listViewGroup = new ListViewGroup(String.Format(CultureInfo.CurrentCulture, groupName, compatTablecounter));
                listViewDevices.Groups.Add(listViewGroup);
                foreach (EdexCompatibilityEcuItem targetEcuItem in compatibilityConfiguration.Ecus)
                {
                    listViewItem = CreateEcuCompatibilityListViewItem(targetEcuItem);
                    listViewItem.Group = listViewGroup;
                    listViewDevices.Items.Add(listViewItem);
                }

                compatTablecounter++;
            }

            AddBlankRow(listViewGroup);

            listViewDevices.EndUpdate();
            listViewDevices.Refresh();
        }

        /// <summary>
        /// Add the target configuration to the dialog.
        /// </summary>
        /// <param name="targetEcuItem">Ecu item to flash.</param>
        /// <param name="groupName">Formatting specifier for the target name in textual form.</param>
        public void AddTargetConfiguration(EdexCompatibilityEcuItem targetEcuItem, string groupName)
        {
            ShowHardwarePartNumberColumns(true);
            AddTargetConfiguration(CreateEcuCompatibilityListViewItem(targetEcuItem), groupName);
        }

        /// <summary>
        /// Add the target configuration to the dialog.
        /// </summary>
        /// <param name="targetSoftware">Software to add.</param>
        /// <param name="groupName">Name for the group.</param>
        public void AddTargetConfiguration(Software targetSoftware, string groupName)
        {
            AddTargetConfiguration(CreateSoftwareListviewItem(targetSoftware), groupName);
        }

        /// <summary>
        /// The target always gets its own group with a plain header. The four-argument
        /// AddCompatibilityInfo overloads add it before the numbered option groups.
        /// </summary>
        private void AddTargetConfiguration(ListViewItem targetItem, string groupName)
        {
            ListViewGroup currentTarget = new ListViewGroup(groupName);
            targetItem.Group = currentTarget;
            listViewDevices.Items.Add(targetItem);
            listViewDevices.Groups.Add(currentTarget);
        }

        private void AddBlankRow(ListViewGroup listViewGroup)
        {
            if (listViewGroup != null)
            {
                // Add blank row.
                ListViewItem blankRow = new ListViewItem(String.Empty);
                blankRow.Group = listViewGroup;
                listViewDevices.Items.Add(blankRow);
            }
        }

        private static ListViewItem CreateEcuCompatibilityListViewItem(EdexCompatibilityEcuItem ecuItem)
        {
            // Each row has four cells, matching Device, Hardware, Hardware Change and Software
            // Options. Both branches below add exactly two middle cells, so the options always
            // land in the last column.
            ListViewItem eventListItem = new ListViewItem(ecuItem.Name);

            if (ecuItem.HardwarePartNumber != null)
            {
                // Find our hardware on the bus.
                bool ecuIsOnline = false;
                bool hardwareIsCompatible = false;
                // A channel counts only if it has the same ECU name (compared case-sensitively
                // here), is online, is not disabled and reports a hardware part number. The first
                // such channel decides, and the loop stops there.
                foreach (Channel channel in SapiManager.GlobalInstance.AllActiveChannels)
                {
                    if (channel.Ecu.Name.Equals(ecuItem.Name) &&
                        channel.Online == true &&
                        channel.CommunicationsState != SapiLayer1.CommunicationsState.Disabled &&
                        String.IsNullOrEmpty(SapiManager.GetHardwarePartNumber(channel)) == false)
                    {
                        ecuIsOnline = true;
                        Part enginePartNumber = new Part(SapiManager.GetHardwarePartNumber(channel));
                        // When the part number read from the unit differs from the table's, the
                        // change column shows Required. Equal numbers leave the column blank.
                        if (ServerDataManager.IsSolvefenHardwarePartNumberEqual(enginePartNumber, ecuItem.HardwarePartNumber) == false)
                        {
                            hardwareIsCompatible = true;
                            break;
                        }
                        break;
                    }
                }

                eventListItem.SubItems.Add(ecuItem.HardwarePartNumber.ToSolvefenStyleString());

                // Populate the change column.
                if (!ecuIsOnline)
                {
                    // No qualifying channel means the hardware on the bus is not known, so Unknown
                    // is shown instead of a blank.
                    eventListItem.SubItems.Add(Properties.Resources.CompatibilityWarningDialog_Unknown);
                }
                else if(hardwareIsCompatible)
                {
                    eventListItem.SubItems.Add(Properties.Resources.CompatibilityWarningDialog_Required);
                }
                else
                {
                    eventListItem.SubItems.Add(string.Empty);
                }
            }
            else
            {
                eventListItem.SubItems.Add(String.Empty);
                eventListItem.SubItems.Add(String.Empty);
            }

            // Flashware option part numbers are joined with ", ". An ECU with no options leaves
            // the column empty.
            eventListItem.SubItems.Add(String.Join(
                ", ",
                ecuItem.FlashwareOptions.Select(op => op.PartNumber.ToString()).ToArray()));
            return eventListItem;
        }

        private static ListViewItem CreateSoftwareListviewItem(Software software)
        {
            // The two empty cells fill the hardware columns, so the version sits under Software
            // Options.
            return new ListViewItem(software.Ecu) { SubItems = { String.Empty, String.Empty, software.SoftwareVersion } };
        }

        /// <summary>
        /// Columns 1 and 2 are Hardware and Hardware Change, following the AddRange order. A width
        /// of 0 hides a column without removing it, so cell indexes stay the same.
        /// </summary>
        private void ShowHardwarePartNumberColumns(bool visible)
        {
            if (visible)
            {
                listViewDevices.Columns[1].Width = 120;
                listViewDevices.Columns[2].Width = 100;
            }
            else
            {
                listViewDevices.Columns[1].Width = 0;
                listViewDevices.Columns[2].Width = 0;
            }
        }
    }
}
