/*
 * Holds the export settings for one log file shown as one list view row, and works out the log's
 * time span on demand. The time getters treat DateTime.MinValue and DateTime.MaxValue as not
 * loaded yet and call ResetTimeExtents, which opens the log through SapiManager to read its real
 * span. The StartTime and EndTime setters mark the range as picked by the user, while
 * ResetTimeExtents puts it back to the whole log and clears that mark.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.UnitConversion;
using SapiLayer1;

namespace EvroRia.FileConversion
{
    public class ExportFile
    {

        #region data members
        private FileInfo sourceFile;
        private String destinationFile;
        private ListViewItem listViewItem;
        private Boolean onlyShowChangedValue;
        /// <summary>
        /// Sentinel defaults: MinValue here and MaxValue below mean the range has not been filled
        /// in, and the StartTime and EndTime getters test for exactly these values.
        /// </summary>
        private DateTime startTime = DateTime.MinValue;
        private DateTime endTime = DateTime.MaxValue;
        private Boolean exportEcuInfo = true;
        private Boolean exportInstruments = true;
        private Boolean exportFaults = true;
        private Boolean splitEcusIntoMultipleFiles = true;
        private Boolean exportLabels = true;
        private Decimal sampleRate = 60;
        private UnitsSystemSelection unitSystem = UnitsSystemSelection.Standard;
        /// <summary>
        /// Span read from the log itself; the same MinValue and MaxValue sentinels mark it as not
        /// yet loaded.
        /// </summary>
        private DateTime logStartTime = DateTime.MinValue;
        private DateTime logEndTime = DateTime.MaxValue;
        /// <summary>
        /// Set to true only after a successful load in ResetTimeExtents, and never cleared.
        /// </summary>
        private Boolean timeExtentsKnown = false;
        private Boolean userSelectedTimeExtents = false;
        #endregion

        #region properties
        public Boolean UserSelectedTimeExtents
        {
            get { return userSelectedTimeExtents; }
            set { userSelectedTimeExtents = value; }
        }
        public ConversionFormat Format
        {
            get;
            set;
        }
        public FileInfo SourceFile
        {
            get { return sourceFile; }
        }
        public Boolean OnlyShowChangedValue
        {
            get { return onlyShowChangedValue; }
            set { onlyShowChangedValue = value; }
        }
        public UnitsSystemSelection UnitSystem
        {
            get { return unitSystem; }
            set { unitSystem = value; }
        }
        public Decimal SampleRate
        {
            get { return sampleRate; }
            set { sampleRate = value; }
        }
        public Boolean SplitEcusIntoMultipleFiles
        {
            get { return splitEcusIntoMultipleFiles; }
            set { splitEcusIntoMultipleFiles = value; }
        }
        public Boolean ExportFaults
        {
            get { return exportFaults; }
            set { exportFaults = value; }
        }
        public Boolean ExportInstruments
        {
            get { return exportInstruments; }
            set { exportInstruments = value; }
        }
        public Boolean ExportLabels
        {
            get { return exportLabels; }
            set { exportLabels = value; }
        }
        public Boolean ExportEcuInfo
        {
            get { return exportEcuInfo; }
            set { exportEcuInfo = value; }
        }
        public ListViewItem ListViewItem
        {
            get { return listViewItem; }
        }
        public String DestinationFile
        {
            get { return destinationFile; }
            set { destinationFile = value; }
        }
        /// <summary>
        /// Directory of the source file, so files from one folder share a group; for C:\logs\a.log
        /// it is C:\logs.
        /// </summary>
        public String GroupName
        {
            get
            {
                return Path.GetDirectoryName(sourceFile.FullName);
            }
        }
        public DateTime StartTime
        {
            get
            {
                // Reading can load the log: ResetTimeExtents overwrites both startTime and endTime
                // and clears userSelectedTimeExtents. If the load fails, the fields stay at their
                // sentinels, so each later read tries the load again.
                if (startTime == DateTime.MinValue)
                {
                    ResetTimeExtents();
                }
                return startTime;
            }
            set
            {
                startTime = value;
                userSelectedTimeExtents = true;
            }
        }
        public DateTime EndTime
        {
            get 
            {
                if (endTime == DateTime.MaxValue)
                {
                    ResetTimeExtents();
                }
                return endTime;
            }
            set
            {
                endTime = value;
                userSelectedTimeExtents = true;
            }
        }
        public DateTime LogStartTime
        {
            get
            {
                // The first read, like StartTime's, also replaces any start and end the user has
                // already set.
                if (logStartTime == DateTime.MinValue)
                {
                    ResetTimeExtents();
                }
                return logStartTime;
            }
        }
        public DateTime LogEndTime
        {
            get
            {
                if (logEndTime == DateTime.MaxValue)
                {
                    ResetTimeExtents();
                }
                return logEndTime;
            }
        }
        public Boolean TimeExtentsKnown
        {
            get { return timeExtentsKnown; }
        }
        #endregion

        #region constructors
        public ExportFile(String fileName, ListViewItem listViewItem)
        {
            sourceFile = new FileInfo(fileName);
            // Default output sits beside the source: C:\logs\run1.log gives C:\logs\run1.csv.
            destinationFile = Path.ChangeExtension(fileName, "csv");
            this.listViewItem = listViewItem;
        }
        #endregion
        #region methods
        public void ResetTimeExtents()
        {
            // only need to reset the time extents if we don't know them yet
            if ((logStartTime == DateTime.MinValue) || (logEndTime == DateTime.MaxValue))
            {
                try
                {
                    // Only the start and end are kept; only a DataException is caught below, so
                    // other exceptions reach the caller, including the property getters.
                    LogFile logFile = SapiManager.GlobalInstance.LoadLogFile(sourceFile.FullName);
                    logStartTime = logFile.StartTime;
                    logEndTime = logFile.EndTime;
                    logFile.Close();
                    timeExtentsKnown = true;
                }
                catch (System.Data.DataException e)
                {
                    // A log that cannot be loaded leaves both bounds at their sentinels and
                    // TimeExtentsKnown false.
                    System.Diagnostics.Trace.WriteLine("Error loading the Log File." + e);

                    //if you get here then the sourcefile is not a converible file
                }
            }
            // Always runs, so calling this method discards a user-chosen range in favour of the
            // whole log span; after a failed load it copies the sentinels back.
            startTime = logStartTime;
            endTime = logEndTime;
            userSelectedTimeExtents = false;
        }
        public override string ToString()
        {
            return Path.GetFileName(sourceFile.FullName);
        }
        #endregion
    }

}
