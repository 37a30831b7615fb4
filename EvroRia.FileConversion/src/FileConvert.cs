using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.UnitConversion;

namespace EvroRia.FileConversion
{
    /// <summary>
    /// handles a single conversion from start to end of a known type to an unknown type
    /// </summary>
    public class FileConvert : IDisposable
    {
        #region Fields
        /// <summary>
        /// Static, so all instances share it; starts at 1 second.
        /// </summary>
        private static TimeSpan resolution = new TimeSpan(0, 0, 0, 1, 0);
        private IConverter converter;
        /// <summary>
        /// Starts true; the caller sets it per file before converting.
        /// </summary>
        private Boolean valueDeltaOnly = true;
        #endregion

        #region Events
        public event EventHandler<ProgressEventArgs> Progress;

        #endregion

        #region Method: FileConvert(FileInfo, ConversionFormat)
        /// <summary>
        /// Initializes a new FileConvert object with supplied arguments
        /// </summary>
        /// <param name="sourceFile">The log file</param>
        /// <param name="format">The format to convert to</param>
        public FileConvert(FileInfo sourceFile, ConversionFormat format)
        {

            // Only these two formats exist here; any other format makes the constructor throw
            // NotSupportedException.
            switch (format)
            {
                case ConversionFormat.DrumrollToCsv:
                    converter = new DrumrollToStandardFormatConverter(sourceFile);
                    this.converter.SetWriter(new WriteCsv());
                    break;
                case ConversionFormat.DrumrollToVectorAscii:
                    converter = new DrumrollToVectorFormatConverter(sourceFile);
                    this.converter.SetWriter(new WriteVectorFormat());
                    break;
                default:
                    throw new NotSupportedException("Cannot perform conversions from that format");
            }

            // When the converter will not handle the source, its SourceFile is cleared and
            // DoConversion does nothing.
            if (converter.DoFileConversion == false)
            {
                converter.SourceFile = null;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter and the getter both use samples per minute: setting
        /// 60 gives 1000 ms and reads back 60; setting 120 gives 500 ms and reads back 120.
        /// </summary>
        public static Decimal SampleRate 
        {
            get
            {
                //resolution is measured in milliseconds and sample rate per minute
                // sampleRate = 60 * 1000/resolution
                // to compare samples per second to count, do this calculation:
                // count = 1 / (seconds per count)
                // count = 1/ (resolution * 0.001)
                return Convert.ToDecimal(60.0 / resolution.TotalSeconds);
            }
            set
            {
                // samples per second * 60 seconds per minute * 1000 milliseconds per second
                Int32 timeBetweenEachResolutionInMs = 60000;
                // A value of 0 throws DivideByZeroException.
                Decimal durationOfResolution = (Decimal)timeBetweenEachResolutionInMs / value;
                // Truncated to whole milliseconds: 7 gives 8571.43, which is stored as 8571 ms.
                resolution = new TimeSpan(0, 0, 0, 0, (int)durationOfResolution);
            }
        }
        public UnitsSystemSelection UnitSystem
        {
            get { return converter.UnitSystem; }
            set { converter.UnitSystem = value; }
        }
        public Boolean ValueDeltaOnly
        {
            get { return valueDeltaOnly; }
            set { valueDeltaOnly = value; }
        }

        public DateTime StartTime
        {
            get
            {
                return converter.StartTime;
            }
            set
            {
                converter.StartTime = value;
                
            }
        }
        public DateTime EndTime
        {
            get
            {

                return converter.EndTime;
            }
            set
            {
                converter.EndTime = value;
               
            }
        }

        public Boolean ExportInstruments
        {
            get { return converter.ExportInstruments; }
            set
            {
                converter.ExportInstruments = value;
                
            }
        }
        public Boolean DoFileConversion
        {
            get
            {
                return converter.DoFileConversion;
            }
            set
            {
                converter.DoFileConversion = value;
            }
        }
        public Boolean ExportEcuInfo 
        {
            get { return converter.ExportEcuInfo; }
            set
            {
                converter.ExportEcuInfo = value;
                
            }
        }
        public Boolean ExportFaults 
        {
            get { return converter.ExportFaults; }
            set
            {
                converter.ExportFaults = value;
                
            }
        }
        public Boolean ExportLabels 
        {
            get { return converter.ExportLabels; }
            set
            {
                converter.ExportLabels = value;
                
            }
        }
        public Boolean SplitEcusIntoMultipleFiles
        {
            get{return converter.SplitEcusIntoMultipleFiles;}
            set{converter.SplitEcusIntoMultipleFiles=value;}
        }
        #endregion
        #region Method: DoConversion(String)
        /// <summary>
        /// do the actual conversion from loading to storing to the new format with the settings as defined in the instance and the root file name
        /// </summary>
        /// <param name="destinationPath">The output file name</param>
        public void DoConversion(String destinationPath)
        {
            // Settings are copied into the converter at call time, so set every property before
            // calling. An IOException is shown and swallowed, so the caller still counts the file
            // as converted.
            if (DoFileConversion)
            {
                this.converter.ValueDeltaOnly = ValueDeltaOnly;
                this.converter.Resolution = resolution;
                // Adds the handlers Progress holds right now; handlers added to Progress
                // afterwards never reach the converter.
                converter.Progress += this.Progress;
                try
                {
                    this.converter.Convert(destinationPath);
                }
                catch (System.IO.IOException e)
                {
                    MessageBox.Show(e.Message,
                        ApplicationInformation.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1,
                        0);
                }
            }
        }
        #endregion


        #region IDisposable Members
        /// <summary>
        /// Releases the converter held by this instance.
        /// </summary>
        /// <param name="disposing">True to release both
        /// managed and unmanaged resources; false to release
        /// only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // The converter is released only through Dispose(); the finalizer path releases
            // nothing.
            if (disposing)
            {
                this.converter.Dispose();
            }
        }

        ~FileConvert()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Initiates a call to release all application resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
