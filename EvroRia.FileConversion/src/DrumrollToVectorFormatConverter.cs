namespace EvroRia.FileConversion
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using EvroRia.Common;
    using EvroRia.UnitConversion;
    using SapiLayer1;

    /// <summary>
    /// Convert a *.DrumrollLog to a Vector ASCII file
    /// </summary>
    internal class DrumrollToVectorFormatConverter : ConvertDrumrollLog
    {
        #region Constructor/Destructor

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="sourceFile">Source file to convert</param>
        public DrumrollToVectorFormatConverter(FileInfo sourceFile) : base(sourceFile)
        {
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~DrumrollToVectorFormatConverter()
        {
            // Passing false limits cleanup to what is valid during finalization.
            this.Dispose(false);
        }

        #endregion Constructor/Destructor

        #region Headers

        /// <summary>
        /// Write the instrument name headers.
        /// </summary>
        /// <param name="channelWriter">The ChannelWriter object the headers will be written to.</param>
        /// <param name="instruments">The list of instruments converted from the log that the headers refer to.</param>
        private void WriteInstrumentHeader(ChannelWriter channelWriter, IEnumerable<Instrument> instruments)
        {
            // Write the first time column
            channelWriter.FileWriter.Write("time[s]");

            // Set the unit system for these conversions
            Converter.GlobalInstance.SelectedUnitSystem = this.UnitSystem;

            // Write all other headers
            const int MaxIdentifierLength = 60;
            // Header order must match row order. Both loops enumerate the same lazy query, so they
            // agree only while the channel contents stay unchanged.
            foreach (Instrument instrument in instruments)
            {
                // Create the name column and truncate it to the Max allowable length
                string name = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", instrument.Channel.ToString(), instrument.Qualifier);
                // Names longer than 60 characters keep their first 60.
                if (name.Length > MaxIdentifierLength)
                {
                    name = name.Substring(0, MaxIdentifierLength);
                }

                // Get the conversion and use it to change the unit names.
                Conversion conversion = Converter.GlobalInstance.GetConversion(instrument.Units);
                // Units without a conversion keep their original name.
                string units = conversion == null ? instrument.Units : conversion.OutputUnit;

                // Write the instrument name
                channelWriter.FileWriter.Write(string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", name, units));
            }

            // Add a new line after the header
            channelWriter.FileWriter.NewLine();
        }
        
        #endregion Headers
        
        #region Values

        /// <summary>
        /// Writes all of the instrument values to disk.
        /// </summary>
        /// <param name="channelWriter">Object to write to.</param>
        /// <param name="instruments">List of instruments to write.</param>
        /// <param name="writerIndex">Index of the channel writer.</param>
        /// <param name="writerCount">Total count of writers.</param>
        private void WriteInstrumentValues(ChannelWriter channelWriter, IEnumerable<Instrument> instruments, int writerIndex, int writerCount)
        {
            // Find the last first sample time
            DateTime lastFirstSampleTime = instruments.Select(instrument =>
                new
                {
                    instrument,
                    firstSampleTime = instrument.InstrumentValues[0].FirstSampleTime
                }).OrderBy(e => e.firstSampleTime).Select(e => e.firstSampleTime).Last();

            // Gets a list of all the unique first sample times from the collection of instruments
            List<DateTime> dataPoints = instruments.SelectMany(instrument =>
                instrument.InstrumentValues, (instrument, value) => new
                {
                    instrument,
                    value
                }).Select(e => new
                {
                    e,
                    firstSampleTime = e.value.FirstSampleTime
                }).Where(e =>
                    // Only include data points after the last first sample time
                    // this ensures all instruments have a value at the time written to the ASCII file
                    e.firstSampleTime >= lastFirstSampleTime).OrderBy(e => e.firstSampleTime).Select(e => e.firstSampleTime).Distinct().ToList();

            // Initialize the progress variables
            float currentFileProgress = 100 / writerCount;
            // 100 / writerCount is integer division: with 3 writers each file is worth 33, not
            // 33.3. Every instrument needs at least one value and there must be at least one
            // instrument, or [0] and Last() above throw.
            float datapointProgress = currentFileProgress / dataPoints.Count;
            int index = 0;

            // Loop through each data point to log
            foreach (DateTime firstSampleTime in dataPoints)
            {
                Queue<string> row = new Queue<string>();

                // Format and add the time to the row
                row.Enqueue((firstSampleTime - this.StartTime).TotalSeconds.ToString(CultureInfo.InvariantCulture));

                // Add each instrument to the row
                bool atLeastOneInstrument = false;
                foreach (Instrument instrument in instruments)
                {
                    // The first written time uses the current value at that instant. Later times
                    // go through GetInstrumentValueAtTime.
                    var instrumentValue = firstSampleTime == lastFirstSampleTime ? instrument.InstrumentValues.GetCurrentAtTime(firstSampleTime) : this.GetInstrumentValueAtTime(firstSampleTime, instrument);
                    // Missing values and string values both become empty cells.
                    if (instrumentValue == null || instrumentValue.Value == null || instrumentValue.Value is string)
                    {
                        //// Write an empty string if no value was available
                        row.Enqueue(string.Empty);
                        continue;
                    }
                    
                    atLeastOneInstrument = true;
                    if (instrumentValue.Value is Choice)
                    {
                        // If the instrument is a choice, log the raw value as its unitless
                        Choice choice = instrumentValue.Value as Choice;
                        // Choices have no unit, so the raw value is written unconverted.
                        row.Enqueue(choice.RawValue.ToString());
                    }
                    else
                    {
                        // Else convert the value and log it
                        Conversion conversion = Converter.GlobalInstance.GetConversion(instrument.Units);
                        // Converts into the unit system set in WriteInstrumentHeader, so the
                        // header must be written first.
                        row.Enqueue(Converter.ConvertToString(CultureInfo.InvariantCulture, instrumentValue.Value, conversion));
                    }
                }

                // Write the row if at least one instrument had a value.
                if (atLeastOneInstrument)
                {
                    // Rows where every cell is empty are skipped, but progress still advances for
                    // them.
                    channelWriter.FileWriter.WriteLine(row);
                }

                // Increment the progress
                this.PercentComplete = (currentFileProgress * writerIndex) + (datapointProgress * index++);
            }
        }

        /// <summary>
        /// Writes the log file contents to Vector ASCII files.
        /// </summary>
        /// <param name="channelWriters">Writers of the output files.</param>
        protected override void WriteContent(ICollection<ChannelWriter> channelWriters)
        {
            // Position of the writer, used to offset progress. With 2 writers and 100 points,
            // writer 1 at point 10 reports 50 * 1 + 0.5 * 10 = 55.
            int index = 0;
            foreach (ChannelWriter channelWriter in channelWriters)
            {
                // Populate the list of displayable instruments
                IEnumerable<Instrument> instruments = channelWriter.Channels.SelectMany(channel =>
                    channel.Instruments, (channel, instrument) => new
                    {
                        channel,
                        instrument
                    }).Where(e =>
                        // Only include visible instruments
                        e.instrument.Visible).Select(e => e.instrument);

                // Must precede the values, since it selects the unit system the values are
                // converted with.
                this.WriteInstrumentHeader(channelWriter, instruments);
                this.WriteInstrumentValues(channelWriter, instruments, index++, channelWriters.Count);

                // Close and destroy the writer
                channelWriter.FileWriter.Close();               
            }

            // Mark the process as complete.
            this.PercentComplete = 100;
        }
        #endregion Values
    }
}
