/*
 * Loads a log file through SapiManager and serves as the shared base for converters that write the
 * log's channels out as text. The constructor loads the log. On any of the listed load errors it
 * shows a message box and leaves Log null, which clears DoFileConversion. A writer must be given
 * through SetWriter before Convert, which groups the channels into ChannelWriter buckets (all in
 * one file, or one file per channel) and hands them to the subclass's WriteContent. StartTime,
 * EndTime and Resolution define the time grid the subclass steps through, GetInstrumentValueAtTime
 * picks an instrument's value for each grid step, and setting PercentComplete raises the Progress
 * event.
 */
namespace EvroRia.FileConversion
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;

    using SapiLayer1;
    using EvroRia.UnitConversion;
    using EvroRia.Common;

    #endregion

    /// <summary>
    /// Subclasses supply WriteContent; Dispose closes the loaded log, so a converter is meant to be
    /// disposed once Convert has finished.
    /// </summary>
    internal abstract class ConvertDrumrollLog : IConverter, IDisposable
    {
        #region Fields (5)

        /// <summary>
        /// Invocation list behind the Progress event, replaced atomically by the event accessors.
        /// </summary>
        private EventHandler<ProgressEventArgs> progressHandler;
        private float percentComplete;
        /// <summary>
        /// Width of each time window used by GetInstrumentValueAtTime and by subclasses stepping
        /// from StartTime to EndTime; one second by default.
        /// </summary>
        private TimeSpan resolution = new TimeSpan(0, 0, 0, 1);
        private UnitsSystemSelection unitSystem = UnitsSystemSelection.Standard;
        /// <summary>
        /// When true, an instrument has a value at a step only if one of its values starts inside
        /// that step's window; when false, GetInstrumentValueAtTime uses GetCurrentAtTime instead.
        /// </summary>
        private bool valueDeltaOnly = true;

        #endregion

        #region Constructors (2)

        protected ConvertDrumrollLog(FileInfo sourceFile)
        {
            this.SourceFile = sourceFile;
            try
            {
                // Only the exception types caught below are handled; any other exception
                // propagates out of the constructor.
                this.Log = SapiManager.GlobalInstance.LoadLogFile(sourceFile.FullName);
                // Loading counts as the first 10 percent of progress, and the subclass adds the
                // rest during WriteContent.
                this.PercentComplete = 10;
                this.DoFileConversion = true;

            }
            catch (FormatException e)
            {
                // Each catch shows the error text and the file path in a modal box, and
                // construction then finishes with Log still null.
                System.Windows.Forms.MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", e.Message, sourceFile.FullName.ToString()),
                    ApplicationInformation.ProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    0);
            }
            catch (XmlSchemaException e)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", e.Message, sourceFile.FullName.ToString()),
                    ApplicationInformation.ProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    0);
            }
            catch (DataException e)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", e.Message, sourceFile.FullName.ToString()),
                    ApplicationInformation.ProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    0);
            }
            catch (InvalidOperationException e)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", e.Message, sourceFile.FullName.ToString()),
                    ApplicationInformation.ProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    0);
            }
            catch (XmlException e)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", e.Message, sourceFile.FullName.ToString()),
                    ApplicationInformation.ProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    0);
            }
            catch (IOException e)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", e.Message, sourceFile.FullName.ToString()),
                    ApplicationInformation.ProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    0);
            }
            catch (UnauthorizedAccessException e)
            {
                System.Windows.Forms.MessageBox.Show(
                    string.Format(CultureInfo.CurrentCulture, "{0}\n{1}", e.Message, sourceFile.FullName.ToString()),
                    ApplicationInformation.ProductName,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    0);
            }

            // Reached both after success and after any caught error, so callers can check
            // DoFileConversion before calling Convert.
            if (null == this.Log)
            {
                DoFileConversion = false;
            }
            
        }

        ~ConvertDrumrollLog()
        {
            // The finalizer passes false, so Log is not closed from here.
            this.Dispose(false);
        }

        #endregion

        #region Events (1)

        public event EventHandler<ProgressEventArgs> Progress
        {
            add
            {
                // Lock-free add: it combines the handler with a snapshot and publishes the result
                // only if the field still holds that snapshot. If another thread changed the field
                // in between, CompareExchange returns the newer list and the loop retries with it.
                EventHandler<ProgressEventArgs> eventHandler = this.progressHandler;
                EventHandler<ProgressEventArgs> original;
                do
                {
                    original = eventHandler;
                    EventHandler<ProgressEventArgs> combined = (EventHandler<ProgressEventArgs>)
                        Delegate.Combine(original, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(
                        ref this.progressHandler, combined, original);
                }
                while (eventHandler != original);
            }
            remove
            {
                // Same retry loop as add but with Delegate.Remove; removing a handler that is not
                // in the list leaves the list unchanged.
                EventHandler<ProgressEventArgs> eventHandler = this.progressHandler;
                EventHandler<ProgressEventArgs> original;
                do
                {
                    original = eventHandler;
                    EventHandler<ProgressEventArgs> remaining = (EventHandler<ProgressEventArgs>)
                        Delegate.Remove(original, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(
                        ref this.progressHandler, remaining, original);
                }
                while (eventHandler != original);
            }
        }

        #endregion

        #region Properties (16)

        #region EndTime

        /// <summary>
        /// DateTime.MaxValue marks an end time that has not been set, and the getter then reads the
        /// log's end time on first use.
        /// </summary>
        private DateTime endTime = DateTime.MaxValue;
        public DateTime EndTime
        {
            get
            {
                if (DateTime.MaxValue == endTime)
                {
                    endTime = this.Log.EndTime;
                }
                return endTime;
            }
            set
            {
                try
                {
                    // A value outside the log's range is matched by its time of day to the log's
                    // own dates. A time outside the log's range throws ArgumentOutOfRangeException. Only a
                    // DataException from reading the log is traced, and then the stored value
                    // stays as it was.
                    endTime = this.ToLogTime(value);
                }
                catch (DataException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "Error generating valid time." + e);
                }
            }
        }

        #endregion

        #region SourceFile

        public FileInfo SourceFile
        {
            get;
            set;
        }

        #endregion

        #region StartTime

        /// <summary>
        /// DateTime.MinValue marks a start time that has not been set, and it is filled from the
        /// log on first read.
        /// </summary>
        private DateTime startTime = DateTime.MinValue;
        public DateTime StartTime
        {
            get
            {
                if (DateTime.MinValue == startTime)
                {
                    startTime = this.Log.StartTime;
                }
                return startTime;
            }
            set
            {
                try
                {
                    // Uses the same ToLogTime mapping and the same error handling as the EndTime
                    // setter.
                    startTime = this.ToLogTime(value);
                }
                catch (DataException e)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "Error generating valid time. {0}", e.Message);
                }

            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Null when loading failed; Dispose closes it.
        /// </summary>
        protected LogFile Log { get; private set; }
        /// <summary>
        /// Given by SetWriter. Convert opens it in single-file mode and uses it as a factory for
        /// per-channel files in split mode.
        /// </summary>
        protected IFileWriter Writer { get; set; }

        #endregion

        #region File conversion properties

        public bool DoFileConversion { get; set; }
        public bool ExportInstruments { get; set; }
        public bool ExportEcuInfo { get; set; }
        public bool ExportFaults { get; set; }
        public bool ExportLabels { get; set; }
        public bool SplitEcusIntoMultipleFiles { get; set; }

        /// <summary>
        /// Used to set yes/no option in the conversion view.
        /// This enables us to set the property in the converter itself.
        /// </summary>
        public bool ValueDeltaOnly { get { return valueDeltaOnly; } set { valueDeltaOnly = value; } }
        /// <summary>
        /// Subclasses copy this onto the global unit converter before they convert values.
        /// </summary>
        public UnitsSystemSelection UnitSystem { get { return unitSystem; } set { unitSystem = value; } }

        /// <summary>
        /// This is a percentage of total conversion completed.
        /// </summary>
        protected float PercentComplete
        {
            get { return percentComplete; }
            // Each set raises Progress with the value truncated to an int, so 37.9 is reported as
            // 37.
            set
            {
                percentComplete = value;

                if (this.progressHandler != null)
                {
                    progressHandler(this, new ProgressEventArgs((int)percentComplete));
                }
            }
        }

        #endregion

        #region Resolution

        public TimeSpan Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                resolution = value;
            }
        }

        #endregion

        #endregion

        #region Methods (9)

        // Public Methods (3) 

        public void Convert(string destinationPath)
        {
            // Each ChannelWriter pairs one output file with the channels written to it.
            List<ChannelWriter> channelWriters = new List<ChannelWriter>();
            // In split mode this writer is never opened or added, because the first channel
            // replaces it.
            ChannelWriter channelWriter = new ChannelWriter(this.Writer);
            if (!SplitEcusIntoMultipleFiles)
            {
                // Single-file mode: every channel shares this one writer.
                this.Writer.Open(destinationPath);
                channelWriters.Add(channelWriter);
            }

            foreach (var channel in Log.AllChannels)
            {
                if (SplitEcusIntoMultipleFiles)
                {
                    // Split mode: each channel gets a fresh writer of the same kind, opened on its
                    // own file.
                    IFileWriter channelFileWriter = this.Writer.CreateNewInstance();
                    string fileExtension = Path.GetExtension(destinationPath);
                    // A destination of out.csv with ECU A and variant V gives out-A-V.csv in the
                    // same directory.
                    string fileName = Path.GetFileNameWithoutExtension(destinationPath)
                        + "-" + channel.Ecu.Name
                        + "-" + channel.DiagnosisVariant.Name;                    
                    string filePath = Path.Combine(Path.GetDirectoryName(destinationPath), fileName + fileExtension);
                    channelFileWriter.Open(filePath);
                    channelWriter = new ChannelWriter(channelFileWriter);
                    channelWriters.Add(channelWriter);
                }

                channelWriter.Channels.Add(channel);
            }

            // The subclass in this document also closes every writer at the end of WriteContent.
            WriteContent(channelWriters);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The log is already closed at this point, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        public void SetWriter(IFileWriter writer)
        {
            this.Writer = writer;
        }

        // Protected Methods (4) 

        protected virtual void Dispose(bool disposing)
        {
            // disposing is false when called from a finalizer, where Log may already be finalized,
            // so Log is closed only on an explicit Dispose.
            if (disposing && this.Log != null)
            {
                this.Log.Close();
            }
        }

        /// <summary>
        /// Returns null when no value qualifies, and callers then write an empty cell.
        /// </summary>
        protected InstrumentValue GetInstrumentValueAtTime(DateTime currentTime, Instrument instrument)
        {
            InstrumentValue instrumentValue = null;            
            if (valueDeltaOnly)
            {                
                foreach (InstrumentValue value in instrument.InstrumentValues)
                {
                    // Half-open window: with one-second resolution and a currentTime of 10:00:00,
                    // a value first sampled at 10:00:00.5 matches, while one at 10:00:01 belongs
                    // to the next step. The first match in collection order wins.
                    if (currentTime <= value.FirstSampleTime && value.FirstSampleTime < currentTime + resolution)
                    {
                        instrumentValue = value;
                        break;
                    }
                }

            }
            else
            {
                instrumentValue = instrument.InstrumentValues.GetCurrentAtTime(currentTime);
            }

            return instrumentValue;
        }

        /// <summary>
        /// Receives one bucket per output file in channel order, each with its writer already
        /// opened.
        /// </summary>
        protected abstract void WriteContent(ICollection<ChannelWriter> channelWriters);

        /// <summary>
        /// A time inside the log's span is kept; otherwise its time of day is placed on the log's
        /// start date, moved one day later if that falls before the start, and rejected if it is
        /// still outside the span.
        /// </summary>
        private DateTime ToLogTime(DateTime value)
        {
            DateTime time = value;
            if (time < this.Log.StartTime || time > this.Log.EndTime)
            {
                // Example: for a log running from 22:00 on day D to 02:00 on day D+1 and a value
                // of 01:00 on some other day, D at 01:00 is before the start, so a day is added,
                // giving D+1 at 01:00, which is inside.
                time = this.Log.StartTime.Date + value.TimeOfDay;
                if (time < this.Log.StartTime)
                {
                    time = time.AddDays(1);
                }
            }
            // A time of day the log never covers, such as 12:00 in that example, is rejected here.
            if (time < this.Log.StartTime || time > this.Log.EndTime)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            return time;
        }

        #endregion
    }
}
