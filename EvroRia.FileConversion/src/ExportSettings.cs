/*
 * Edits the export settings of the ExportFile objects passed to DisplayFileSettings. It shows
 * their values in the designer's controls, and most change handlers copy what the user changes
 * into every selected file. DisplayFileSettings loads the files, reads their values into the
 * controls, enables controls according to how many files there are, and applies the first file's
 * output format presets. The updatingUI flag is raised while code sets controls, so the handlers
 * skip those changes. adjustingTimeExtents does the same for the two time pickers. The time range
 * can be edited only when exactly one file is selected.
 */
using EvroRia.UnitConversion;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EvroRia.Common;

namespace EvroRia.FileConversion {
    /// <summary>User control that allows the user to edit the export settings for one or more log files</summary>
    public partial class ExportSettings : UserControl {
        /// <summary>The files that are being edited</summary>
        ReadOnlyCollection<ExportFile> selectedFiles;
        /// <summary>Used to keep track of whether or not the UI is being updated</summary>
        bool updatingUI = false;
        /// <summary>Used to keep track of whether or not the time range boundaries are being edited</summary>
        bool adjustingTimeExtents = false;

        /// <summary>
        /// Picks which of the two time pickers SetTimeExtents rewrites.
        /// </summary>
        private enum TimeExtent {
            Start,
            End,
            Both
        }

        #region Constructors
        /// <summary>Initialize a new instance of the ExportSettings class</summary>
        public ExportSettings() {
            InitializeComponent();

            // Replaces the designer's items with one ConversionFormatInfo per ConversionFormat
            // value, so outputFormatComboBox_SelectedIndexChanged can cast SelectedItem back to
            // ConversionFormatInfo.
            outputFormatComboBox.Items.Clear();
            foreach (ConversionFormat o in Enum.GetValues(typeof(ConversionFormat))) {
                outputFormatComboBox.Items.Add(new ConversionFormatInfo(o));
            }


            // With no files selected yet, this disables the editing controls and labels the box as
            // a destination file.
            SetupLayout();

            SetTitle();
            // The items are the enum names. UpdateControlStates and
            // unitSystem_SelectionChangeCommitted match the selection to UnitsSystemSelection by
            // comparing these strings.
            unitSystem.Items.Add(UnitsSystemSelection.Standard.ToString());
            unitSystem.Items.Add(UnitsSystemSelection.BSII.ToString());
            unitSystem.Items.Add(UnitsSystemSelection.SI.ToString());
        }
        #endregion //Constructors

        #region Properties
        private string DestinationFile {
            get { return destinationFile.Text; }
            set {
                    // For one file, the text box holds the full path and the file is updated
                    // unless the UI is being filled. For several files, only the directory part of
                    // the value is used.
                    if (QuantityOfFiles == Quantity.One) {
                         destinationFile.Text = value;
                            if (!updatingUI)
                                selectedFiles[0].DestinationFile = value;
                    } else {
                        SetDestinationDirectory(Path.GetDirectoryName(value));
                    }

            }
        }
        /// <summary>Set the destination directory of log files being edited, if more than one file is being edited the files have their file names kept</summary>
        /// <param name="directory">The directory to which to send the file or files</param>
        private void SetDestinationDirectory(string directory) {
            // The text box shows the new directory, as it shows the shared one for several files.
            destinationFile.Text = directory;
            // Each file keeps its own file name and gets the new directory, e.g. C:\old\a.csv with
            // directory D:\out becomes D:\out\a.csv. Writes are skipped while updatingUI is set.
            foreach (ExportFile file in selectedFiles) {
                if (!updatingUI)
                    file.DestinationFile =Path.Combine( directory, Path.GetFileName(file.DestinationFile));
            }
        }

        /// <summary>
        /// Count categories of selectedFiles that decide which controls and dialogs apply.
        /// </summary>
        private enum Quantity {
            None,
            One,
            Multiple
        }

        private Quantity QuantityOfFiles {
            get {
                // A null collection, as before DisplayFileSettings first runs, counts as no files.
                if (selectedFiles == null) { return Quantity.None; }

                switch (selectedFiles.Count) {
                    case 0:
                        return Quantity.None;
                    case 1:
                        return Quantity.One;
                    default:
                        return Quantity.Multiple;
                }
            }
        }
        #endregion //Properties
        #region Event Handlers
        /// <summary>Event handler for the user control resize event</summary>
        /// <param name="e">Event arguments</param>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
        }
        /// <summary>Event handler for the file browse button</summary>
        /// <param name="sender">The sender of the event (the button)</param>
        /// <param name="e">The event arguments</param>
        private void FileBrowseClick(object sender, EventArgs e) {
            // One file gets a save dialog seeded with its current file name. Several files get a
            // folder picker, since only the directory is shared. With no files, nothing happens.
            switch (QuantityOfFiles) {
                case Quantity.One:
                    saveFileDialog.FileName = Path.GetFileName(selectedFiles[0].DestinationFile);
                    if (saveFileDialog.ShowDialog() == DialogResult.OK) { DestinationFile = saveFileDialog.FileName; }
                    break;
                case Quantity.Multiple:
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK) { SetDestinationDirectory(folderBrowserDialog.SelectedPath); }
                    break;
            }
        }
        private void ExportInstrumentsCheckedChanged(object sender, EventArgs e) {
            if (!updatingUI) {
                // Layout is redone first because the changed-value, unit and sample rate controls
                // are enabled only while instruments are exported.
                SetupLayout();
                foreach (ExportFile file in selectedFiles) { file.ExportInstruments = exportInstruments.Checked; }
            }
        }
        private void CheckBoxCheckChange(object sender, EventArgs e) {
            if (!updatingUI) {
                CheckBox box = sender as CheckBox;
                // The Tag holds the ExportFile property name that SetCheckBox stored. This lets
                // one handler serve every check box bound that way, copying its checked state into
                // all selected files by reflection.
                PropertyInfo pInfo = typeof(ExportFile).GetProperty(box.Tag as string);
                foreach (ExportFile file in selectedFiles) { pInfo.SetValue(file, box.Checked, new object[0]); }
            }
        }
        private void SampleRateValueChanged(object sender, EventArgs e) {
            if (!updatingUI) { foreach (ExportFile file in selectedFiles) { file.SampleRate = sampleRate.Value; } }
        }
        private void unitSystem_SelectionChangeCommitted(object sender, EventArgs e) {
            if (!updatingUI) {
                bool found = false;
                UnitsSystemSelection selection = 0;
                // Maps the selected text back to the enum by name. The blank item shown for mixed
                // unit systems matches no name, so choosing it leaves the files unchanged.
                foreach (UnitsSystemSelection s in Enum.GetValues(typeof(UnitsSystemSelection))) {
                    if (String.Equals(unitSystem.SelectedItem.ToString(), s.ToString())) {
                        selection = s;
                        found = true;
                        break;
                    }
                }
                if (found) {
                    foreach (ExportFile file in selectedFiles) { file.UnitSystem = selection; }
                }
            }
        }
        private void StartTimeChange(object sender, EventArgs e) {
            // Only a single file's time range is editable. Programmatic changes made by
            // SetTimeExtents are ignored through adjustingTimeExtents.
            if (!updatingUI &&  QuantityOfFiles == Quantity.One && !adjustingTimeExtents) {
                if (startTime.Value <= endTime.Value) {
                    selectedFiles[0].StartTime = startTime.Value;
                } else {
                    MessageBox.Show("Start time cannot be greater than selected end time.", "Time validation error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ControlHelpers.IsRightToLeft(this) ? MessageBoxOptions.RtlReading : 0);
                    // An invalid start is not written to the file, and the picker is reloaded from
                    // the file's stored StartTime.
                    SetTimeExtents(TimeExtent.Start, true);
                }
            }
        }
        private void EndTimeChanged(object sender, EventArgs e) {
            if (!updatingUI && !adjustingTimeExtents && QuantityOfFiles == Quantity.One &&!adjustingTimeExtents) {
                if (startTime.Value <= endTime.Value) {
                    selectedFiles[0].EndTime = endTime.Value;
                } else {
                    MessageBox.Show("End time cannot be less than selected start time.", "Time validation error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ControlHelpers.IsRightToLeft(this) ? MessageBoxOptions.RtlReading : 0);
                    // Mirrors StartTimeChange: an invalid end is not written and the picker
                    // reverts to the file's stored EndTime.
                    SetTimeExtents(TimeExtent.End, true);
                }
            }
        }
        private void SpecifyTimeRangeCheckedChanged(object sender, EventArgs e) {
            if (!updatingUI && !adjustingTimeExtents && QuantityOfFiles == Quantity.One) {
                Cursor = Cursors.WaitCursor;
                // Unchecking calls ResetTimeExtents on the file before the pickers are reloaded
                // from its StartTime and EndTime and bounded by them.
                if (!specifyTimeRange.Checked) { selectedFiles[0].ResetTimeExtents(); }
                SetTimeExtents(TimeExtent.Both, true);

                selectedFiles[0].UserSelectedTimeExtents = specifyTimeRange.Checked;
                Cursor = Cursors.Default;
                startTime.Enabled = specifyTimeRange.Checked;
                endTime.Enabled = specifyTimeRange.Checked;
            }
        }
        #endregion //Event Handlers
        #region Methods
        /// <summary>Clear the settings from the current file(s) being edited</summary>
        public void ClearSettings() {
            // An empty list counts as no files, so the controls are disabled and the title asks
            // for a selection.
            List<ExportFile> empty = new List<ExportFile>();
            DisplayFileSettings(empty.AsReadOnly());
        }

        /// <summary>Display the settings for the selected files</summary>
        /// <param name="selectedFiles">The files that the user selected</param>
        public void DisplayFileSettings(IList<ExportFile> selectedFiles) {
            // ReadOnlyCollection wraps the caller's list rather than copying it, so later changes
            // to that list show through here.
            this.selectedFiles = new ReadOnlyCollection<ExportFile>(selectedFiles);
            SetTitle();
            // Control states come before SetupLayout because the layout enables the instrument
            // controls from exportInstruments.Checked, which this sets.
            UpdateControlStates();//Set the state of the various controls on the form
            //Make the form look correct
            SetupLayout();
            SetInitalDestinationFile();
            // The format's presets set the controls up but are not written to the files, which keep
            // their own settings: the control states are shown again after them. The first file's
            // format is the one shown, and all take it.
            updatingUI = true;
            foreach (ExportFile file in this.selectedFiles) { file.Format = this.selectedFiles[0].Format; }
            UpdateOutputFormat();
            UpdateControlStates();
            updatingUI = false;
        }
        #endregion

        private void SetTitle() {
            // The title reflects how many files are selected, e.g. three files give "Use this
            // panel to edit settings for the 3 selected log files."
            if (selectedFiles == null || selectedFiles.Count == 0) {
                title.Text = "To edit a log file's export settings, please select a log file.";
            } else if (selectedFiles.Count == 1) {
                title.Text = "Use this panel to edit settings for the selected log file.";
            } else {
                title.Text = "Use this panel to edit settings for the " + selectedFiles.Count + " selected log files.";
            }
        }


        /// <summary>Set the upper, lower, or both time extents to the minimum and maximum time step for the current log file</summary>
        /// <param name="extent">The time extent to modify</param>
        /// <param name="setToLogValues">Should we use the minimum and maximum time steps recorded in the log file?</param>
        private void SetTimeExtents(TimeExtent extent, bool setToLogValues) {
            // Set so that StartTimeChange and EndTimeChanged ignore the Value changes made below.
            adjustingTimeExtents = true;
            if (extent == TimeExtent.Start || extent == TimeExtent.Both) {
                // The bounds are first widened to the picker's full range, because DateTimePicker
                // rejects a Value outside MinDate and MaxDate. Only then are the new value and the
                // file's bounds applied.
                startTime.MinDate = DateTimePicker.MinimumDateTime;
                startTime.MaxDate = DateTimePicker.MaximumDateTime;
                // Without log values, the pickers show the widest possible range and stay
                // unbounded.
                startTime.Value = setToLogValues ? selectedFiles[0].StartTime : DateTimePicker.MinimumDateTime;
                if (setToLogValues) {
                    // The picker is then limited to the range from the file's StartTime to its
                    // EndTime.
                    startTime.MinDate = selectedFiles[0].StartTime;
                    startTime.MaxDate = selectedFiles[0].EndTime;

                }
            }
            if (extent == TimeExtent.End || extent == TimeExtent.Both) {
                endTime.MinDate = DateTimePicker.MinimumDateTime;
                endTime.MaxDate = DateTimePicker.MaximumDateTime;
                endTime.Value = setToLogValues ? selectedFiles[0].EndTime : DateTimePicker.MaximumDateTime;
                if (setToLogValues) {
                    endTime.MinDate = selectedFiles[0].StartTime;
                    endTime.MaxDate = selectedFiles[0].EndTime;
                }
            }
            adjustingTimeExtents = false;
        }
        /// <summary>
        /// Binds one check box to a boolean ExportFile property by name.
        /// </summary>
        private void SetCheckBox(CheckBox checkBox, string property) {
            if (QuantityOfFiles != Quantity.None) {
                PropertyInfo pInfo = typeof(ExportFile).GetProperty(property);
                // The first file decides the initial state. With several files, any file whose
                // value differs turns the box Indeterminate, e.g. values true, true, false give
                // Indeterminate.
                bool works = Convert.ToBoolean(pInfo.GetValue(selectedFiles[0], new object[0]), CultureInfo.InvariantCulture);
                checkBox.CheckState = works ? CheckState.Checked : CheckState.Unchecked;
                if (QuantityOfFiles == Quantity.Multiple) {
                    foreach (ExportFile file in selectedFiles) {
                        if (checkBox.Checked != Convert.ToBoolean(pInfo.GetValue(file, new object[0]), CultureInfo.InvariantCulture)) {
                            checkBox.CheckState = CheckState.Indeterminate;
                            break;
                        }
                    }
                }
                // Stored for CheckBoxCheckChange, which reads the property name back from the Tag.
                checkBox.Tag = property;
            }
        }
        /// <summary>Set the state of the various controls on the form so they all make sense with the currently selected file(s)</summary>
        private void UpdateControlStates() {
            // Raised so the CheckedChanged and ValueChanged events fired while the controls are
            // set do not write back to the files. With no files it stays raised, and
            // DisplayFileSettings lowers it afterwards.
            updatingUI = true;
            if (QuantityOfFiles != Quantity.None) {
                SetCheckBox(includeEcuInfo, "ExportEcuInfo");
                SetCheckBox(exportInstruments, "ExportInstruments");
                SetCheckBox(exportDtcs, "ExportFaults");
                SetCheckBox(splitEcus, "SplitEcusIntoMultipleFiles");
                SetCheckBox(onlyShowChangedValue, "OnlyShowChangedValue");
                SetCheckBox(exportLabels, "ExportLabels");

                // NumericUpDown accepts only the designer's range of 1 to 60000, so the first
                // file's SampleRate must fall within it.
                sampleRate.Value = selectedFiles[0].SampleRate;

                // The blank item stands for mixed unit systems among several files. It is removed
                // before each refresh and added back only when some file differs from the first.
                unitSystem.Items.Remove(String.Empty);
                unitSystem.SelectedItem = selectedFiles[0].UnitSystem.ToString();
                foreach (ExportFile file in selectedFiles) {
                    if (!String.Equals(unitSystem.SelectedItem.ToString(), file.UnitSystem.ToString())) {
                        unitSystem.Items.Add(String.Empty);
                        unitSystem.SelectedItem = String.Empty;
                        break;
                    }
                }


                // Time range settings are loaded only for a single file. The pickers show the
                // file's range when the user chose one, and the widest range otherwise.
                if (QuantityOfFiles == Quantity.One) {
                    specifyTimeRange.Checked = selectedFiles[0].UserSelectedTimeExtents;
                    SetTimeExtents( TimeExtent.Both, specifyTimeRange.Checked);
                }

                updatingUI = false;
            }
        }

        private void SetInitalDestinationFile() {
               updatingUI = true;
            destinationFile.Text = String.Empty;
            switch (QuantityOfFiles) {
                case Quantity.One:
                    destinationFile.Text = selectedFiles[0].DestinationFile;
                    break;
                case Quantity.Multiple:
                    // With several files, the box shows their shared directory, compared
                    // case-insensitively, or stays empty when the directories differ. For example,
                    // C:\Out\a.csv and c:\out\b.csv show C:\Out.
                    string firstDirectory = Path.GetDirectoryName(selectedFiles[0].DestinationFile);
                    bool sameDirectory = true;
                    foreach (ExportFile file in selectedFiles) {
                        if (!string.Equals(Path.GetDirectoryName(file.DestinationFile), firstDirectory, StringComparison.OrdinalIgnoreCase)) {
                            sameDirectory = false;
                            break;
                        }
                    }
                    if (sameDirectory) { destinationFile.Text = firstDirectory; }
                    break;
            }
            updatingUI = false;
        }

        /// <summary>Setup the layout of the controls (enable/disable, set the label text, etc.) based on the current settings</summary>
        private void SetupLayout() {
                // SuspendLayout and ResumeLayout batch the many enable changes into one layout
                // pass.
                SuspendLayout();
            updatingUI = true;
            bool noFiles = QuantityOfFiles == Quantity.None;
            destinationFile.Enabled = fileBrowse.Enabled = !noFiles;

            includeEcuInfo.Enabled = exportLabels.Enabled = exportInstruments.Enabled = !noFiles;
            exportDtcs.Enabled = splitEcus.Enabled = !noFiles;
            // The changed-value, unit and sample rate controls need instruments to be exported.
            // The time range controls below need exactly one file.
            onlyShowChangedValue.Enabled = !noFiles && exportInstruments.Checked;
            unitSystem.Enabled = !noFiles && exportInstruments.Checked;
            sampleRate.Enabled = !noFiles && exportInstruments.Checked;
            
            
            openFolder.Enabled = !noFiles;
            outputFormatComboBox.Enabled = !noFiles;

            bool oneFile = QuantityOfFiles == Quantity.One;
            specifyTimeRange.Enabled = oneFile;
            startTime.Enabled = oneFile && specifyTimeRange.Checked;
            endTime.Enabled = oneFile && specifyTimeRange.Checked;

            bool multipleFiles = QuantityOfFiles == Quantity.Multiple;
            // The label follows what the text box holds: a directory for several files, a full
            // path otherwise.
            destinationLabel.Text = multipleFiles ? "Destination Directory" : "Destination File";
            updatingUI = false;
            ResumeLayout();
        }
        #region Event Handlers
        private void OpenFolderClick(object sender, EventArgs e) {
            // Process.Start is called once per selected file with its destination directory,
            // including files that share a directory.
            foreach (ExportFile file in selectedFiles) { Process.Start(Path.GetDirectoryName(file.DestinationFile)); }
        }
        #endregion //Event Handlers

        private void outputFormatComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if (updatingUI) { return; }
            // The chosen format goes to every selected file, and then the controls take that
            // format's presets.
            ConversionFormatInfo dup = (ConversionFormatInfo)outputFormatComboBox.SelectedItem;
            foreach (ExportFile file in selectedFiles) {file.Format = dup.Format; }
            UpdateOutputFormat();
        }


        /// <summary>Update the dialog box for the selected output format</summary>
        private void UpdateOutputFormat() {
            // Nothing is shown when no files are selected, as after ClearSettings.
            if (selectedFiles.Count == 0) { return; }
            ConversionFormatInfo info = new ConversionFormatInfo(selectedFiles[0].Format);
            // Each box's enabled and checked state comes from the format's presets. When
            // updatingUI is not set, the CheckedChanged handlers also copy these checked states
            // into all selected files.
            splitEcus.Enabled = info.SplitEcusEnabled;
            splitEcus.Checked = info.SplitEcusChecked;
            exportDtcs.Enabled = info.ExportFaultsEnabled;
            exportDtcs.Checked = info.ExportFaultsChecked;
            exportLabels.Enabled = info.ExportLabelsEnabled;
            exportLabels.Checked = info.ExportLabelsChecked;
            includeEcuInfo.Enabled = info.EcuInfoEnabled;
            includeEcuInfo.Checked = info.EcuInfoChecked;

            // Like the boxes above, the format default raises SpecifyTimeRangeCheckedChanged, so
            // the file's time range and the pickers follow the box.
            specifyTimeRange.Enabled = info.SpecificTimeEnabled;
            specifyTimeRange.Checked = info.SpecificTimeChecked;

            exportInstruments.Enabled = info.ExportInstrumentsEnabled;
            exportInstruments.Checked = info.ExportInstrumentsChecked;

            onlyShowChangedValue.Enabled = info.OnlyInstrumentValueDifferencesEnabled;
            onlyShowChangedValue.Checked = info.OnlyInstrumentValueDifferencesChecked;

            outputFormatComboBox.SelectedItem = info;

            saveFileDialog.Filter = info.SaveFileFilter;
            // The format's default sample rate replaces the value shown. The ValueChanged handler
            // writes it to the files unless updatingUI is set.
            sampleRate.Value = (decimal) info.SampleRateValue;

            foreach (ExportFile file in selectedFiles) {
                // Every file's destination extension follows the format even while updatingUI is
                // set, e.g. a.csv with SaveFileExtension txt becomes a.txt. The text box is then
                // refreshed from the new paths.
                file.DestinationFile = Path.ChangeExtension(file.DestinationFile, info.SaveFileExtension);
            }
            SetInitalDestinationFile();
        }
    }
}
