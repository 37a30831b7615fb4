namespace EvroRia.FileConversion {
    partial class ExportSettings {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportSettings));
            this.panel5 = new System.Windows.Forms.Panel();
            this.title = new System.Windows.Forms.Label();
            this.destinationLabel = new System.Windows.Forms.Label();
            this.destinationFile = new System.Windows.Forms.TextBox();
            this.fileBrowse = new System.Windows.Forms.Button();
            this.panel6 = new System.Windows.Forms.Panel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.outputFormatComboBox = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.exportLabels = new System.Windows.Forms.CheckBox();
            this.openFolder = new System.Windows.Forms.Button();
            this.splitEcus = new System.Windows.Forms.CheckBox();
            this.includeEcuInfo = new System.Windows.Forms.CheckBox();
            this.exportDtcs = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.sampleRate = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.unitSystem = new System.Windows.Forms.ComboBox();
            this.exportInstruments = new System.Windows.Forms.CheckBox();
            this.onlyShowChangedValue = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.specifyTimeRange = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.endTime = new System.Windows.Forms.DateTimePicker();
            this.startTime = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.panel5.SuspendLayout();
            this.panel6.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sampleRate)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.title);
            resources.ApplyResources(this.panel5, "panel5");
            this.panel5.Name = "panel5";
            // 
            // title
            // 
            resources.ApplyResources(this.title, "title");
            this.title.Name = "title";
            // 
            // destinationLabel
            // 
            resources.ApplyResources(this.destinationLabel, "destinationLabel");
            this.destinationLabel.Name = "destinationLabel";
            // 
            // destinationFile
            // 
            resources.ApplyResources(this.destinationFile, "destinationFile");
            this.destinationFile.Name = "destinationFile";
            this.destinationFile.ReadOnly = true;
            // 
            // fileBrowse
            // 
            resources.ApplyResources(this.fileBrowse, "fileBrowse");
            this.fileBrowse.Name = "fileBrowse";
            this.fileBrowse.UseVisualStyleBackColor = true;
            this.fileBrowse.Click += new System.EventHandler(this.FileBrowseClick);
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.groupBox4);
            this.panel6.Controls.Add(this.groupBox3);
            this.panel6.Controls.Add(this.groupBox2);
            this.panel6.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.panel6, "panel6");
            this.panel6.Name = "panel6";
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.outputFormatComboBox);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // outputFormatComboBox
            // 
            this.outputFormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.outputFormatComboBox, "outputFormatComboBox");
            this.outputFormatComboBox.FormattingEnabled = true;
            this.outputFormatComboBox.Items.AddRange(new object[] {
            resources.GetString("outputFormatComboBox.Items"),
            resources.GetString("outputFormatComboBox.Items1")});
            this.outputFormatComboBox.Name = "outputFormatComboBox";
            this.outputFormatComboBox.SelectedIndexChanged += new System.EventHandler(this.outputFormatComboBox_SelectedIndexChanged);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.exportLabels);
            this.groupBox3.Controls.Add(this.openFolder);
            this.groupBox3.Controls.Add(this.destinationLabel);
            this.groupBox3.Controls.Add(this.destinationFile);
            this.groupBox3.Controls.Add(this.splitEcus);
            this.groupBox3.Controls.Add(this.includeEcuInfo);
            this.groupBox3.Controls.Add(this.exportDtcs);
            this.groupBox3.Controls.Add(this.fileBrowse);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // exportLabels
            // 
            resources.ApplyResources(this.exportLabels, "exportLabels");
            this.exportLabels.Name = "exportLabels";
            this.exportLabels.UseVisualStyleBackColor = true;
            this.exportLabels.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChange);
            // 
            // openFolder
            // 
            resources.ApplyResources(this.openFolder, "openFolder");
            this.openFolder.Name = "openFolder";
            this.openFolder.UseVisualStyleBackColor = true;
            this.openFolder.Click += new System.EventHandler(this.OpenFolderClick);
            // 
            // splitEcus
            // 
            resources.ApplyResources(this.splitEcus, "splitEcus");
            this.splitEcus.Name = "splitEcus";
            this.splitEcus.UseVisualStyleBackColor = true;
            this.splitEcus.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChange);
            // 
            // includeEcuInfo
            // 
            resources.ApplyResources(this.includeEcuInfo, "includeEcuInfo");
            this.includeEcuInfo.Name = "includeEcuInfo";
            this.includeEcuInfo.UseVisualStyleBackColor = true;
            this.includeEcuInfo.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChange);
            // 
            // exportDtcs
            // 
            resources.ApplyResources(this.exportDtcs, "exportDtcs");
            this.exportDtcs.Name = "exportDtcs";
            this.exportDtcs.UseVisualStyleBackColor = true;
            this.exportDtcs.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChange);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.sampleRate);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.unitSystem);
            this.groupBox2.Controls.Add(this.exportInstruments);
            this.groupBox2.Controls.Add(this.onlyShowChangedValue);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // sampleRate
            // 
            resources.ApplyResources(this.sampleRate, "sampleRate");
            this.sampleRate.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this.sampleRate.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.sampleRate.Name = "sampleRate";
            this.sampleRate.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.sampleRate.ValueChanged += new System.EventHandler(this.SampleRateValueChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // unitSystem
            // 
            this.unitSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.unitSystem, "unitSystem");
            this.unitSystem.FormattingEnabled = true;
            this.unitSystem.Name = "unitSystem";
            this.unitSystem.SelectionChangeCommitted += new System.EventHandler(this.unitSystem_SelectionChangeCommitted);
            // 
            // exportInstruments
            // 
            resources.ApplyResources(this.exportInstruments, "exportInstruments");
            this.exportInstruments.Name = "exportInstruments";
            this.exportInstruments.UseVisualStyleBackColor = true;
            this.exportInstruments.CheckedChanged += new System.EventHandler(this.ExportInstrumentsCheckedChanged);
            // 
            // onlyShowChangedValue
            // 
            resources.ApplyResources(this.onlyShowChangedValue, "onlyShowChangedValue");
            this.onlyShowChangedValue.Name = "onlyShowChangedValue";
            this.onlyShowChangedValue.UseVisualStyleBackColor = true;
            this.onlyShowChangedValue.CheckedChanged += new System.EventHandler(this.CheckBoxCheckChange);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.specifyTimeRange);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.endTime);
            this.groupBox1.Controls.Add(this.startTime);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // specifyTimeRange
            // 
            resources.ApplyResources(this.specifyTimeRange, "specifyTimeRange");
            this.specifyTimeRange.Name = "specifyTimeRange";
            this.specifyTimeRange.UseVisualStyleBackColor = true;
            this.specifyTimeRange.CheckedChanged += new System.EventHandler(this.SpecifyTimeRangeCheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // endTime
            // 
            resources.ApplyResources(this.endTime, "endTime");
            this.endTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.endTime.Name = "endTime";
            this.endTime.ShowUpDown = true;
            this.endTime.ValueChanged += new System.EventHandler(this.EndTimeChanged);
            // 
            // startTime
            // 
            resources.ApplyResources(this.startTime, "startTime");
            this.startTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.startTime.Name = "startTime";
            this.startTime.ShowUpDown = true;
            this.startTime.ValueChanged += new System.EventHandler(this.StartTimeChange);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "csv";
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.ShowHelp = true;
            // 
            // ExportSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.panel6);
            this.Controls.Add(this.panel5);
            this.Name = "ExportSettings";
            this.panel5.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sampleRate)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label title;
        private System.Windows.Forms.Label destinationLabel;
        private System.Windows.Forms.TextBox destinationFile;
        private System.Windows.Forms.Button fileBrowse;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.DateTimePicker endTime;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox unitSystem;
        private System.Windows.Forms.CheckBox splitEcus;
        private System.Windows.Forms.CheckBox exportInstruments;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox specifyTimeRange;
        private System.Windows.Forms.DateTimePicker startTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox includeEcuInfo;
        private System.Windows.Forms.CheckBox exportDtcs;
        private System.Windows.Forms.NumericUpDown sampleRate;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.CheckBox onlyShowChangedValue;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button openFolder;
        private System.Windows.Forms.CheckBox exportLabels;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.ComboBox outputFormatComboBox;
    }
}
