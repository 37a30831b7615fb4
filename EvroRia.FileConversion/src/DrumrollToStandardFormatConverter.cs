/*
 * Writes a loaded log as a sectioned text report, one report per ChannelWriter. WriteContent fixes
 * the order. First, each writer gets a log header, and each of its channels gets connection times,
 * visible ECU info and fault-code incidents. Next, every writer gets three instrument header rows,
 * then a time-stepped table of timestamps, labels and instrument values. Finally, each writer is
 * closed and progress is set to 100. The Export flags choose which sections appear, and numeric
 * values pass through the shared global Converter, whose unit system is copied from UnitSystem
 * before use. Leading and separator empty cells keep the header rows aligned with the table
 * columns.
 */
namespace EvroRia.FileConversion
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;

    using EvroRia.Common;
    using EvroRia.UnitConversion;
    using SapiLayer1;

    internal class DrumrollToStandardFormatConverter : ConvertDrumrollLog
    {
        #region Constructors (1)

        public DrumrollToStandardFormatConverter(FileInfo sourceFile)
            : base(sourceFile)
        {
        }

        ~DrumrollToStandardFormatConverter()
        {
            this.Dispose(false);
        }


        #endregion

        #region Methods (6)

        // Private Methods (5) 

        private static void AddLogHeader(LogFile log, ChannelWriter writer)
        {
            writer.FileWriter.WriteLine("Drumroll Log");
            writer.FileWriter.WriteLine(new string[] { ApplicationInformation.ProductName + ":", ApplicationInformation.Version });
            writer.FileWriter.WriteLine(new string[] { "S-API Version: ", ApplicationInformation.GetAssemblyVersion(typeof(SapiLayer1.Sapi).Assembly) });

            // Lists every ECU known to the global Sapi instance, not only those in this writer's
            // channels, each with its description data version.
            foreach (SapiLayer1.Ecu ecu in SapiLayer1.Sapi.GetSapi().Ecus)
            {
                writer.FileWriter.WriteLine(new string[] { ecu.Name + ":", ecu.DescriptionDataVersion });
            }

            // These times use current-culture ToString, while fault-code times use the invariant
            // culture.
            writer.FileWriter.WriteLine(new string[] { "Start Time:", log.StartTime.ToString() });
            writer.FileWriter.WriteLine(new string[] { "End Time:", log.EndTime.ToString() });
            writer.FileWriter.NewLine(2);
        }

        private static void WriteChannelHeader(SapiLayer1.Channel channel, IFileWriter fileWriter)
        {
            // Four blank lines separate channel blocks, and only the time of day of the connection
            // is written.
            fileWriter.NewLine(4);
            fileWriter.WriteLine(new string[] { "Connect: ", channel.Ecu.Name });
            fileWriter.WriteLine(new string[] { "Connection Start: ", channel.StartTime.TimeOfDay.ToString() });
            fileWriter.WriteLine(new string[] { "Connection Ended: ", channel.EndTime.TimeOfDay.ToString() });
            fileWriter.NewLine(2);
        }

        private void WriteEcuInfo(SapiLayer1.Channel channel, IFileWriter fileWriter)
        {
            // Written only when ExportEcuInfo is set, and only visible entries appear, as name and
            // value pairs.
            if (ExportEcuInfo)
            {
                fileWriter.WriteLine("Ecu Info");
                foreach (EcuInfo ecuInfo in channel.EcuInfos)
                {
                    if (ecuInfo.Visible)
                    {
                        fileWriter.WriteLine(new string[] { ecuInfo.Name, ecuInfo.Value });
                    }
                }
                fileWriter.NewLine(2);
            }
        }

        private void WriteFaultCodes(SapiLayer1.Channel channel, IFileWriter fileWriter)
        {
            if (ExportFaults)
            {
                fileWriter.WriteLine("Fault Codes");

                // Each incident gets its own block, so a code with three incidents repeats its
                // code row three times.
                foreach (SapiLayer1.FaultCode faultCode in channel.FaultCodes)
                {
                    foreach (SapiLayer1.FaultCodeIncident faultCodeIncident in faultCode.FaultCodeIncidents)
                    {
                        fileWriter.WriteLine(new string[] { "Fault Code:", faultCode.Code });
                        fileWriter.WriteLine(new string[] { string.Empty, "Start Time:", faultCodeIncident.StartTime.ToString(CultureInfo.InvariantCulture) });
                        fileWriter.WriteLine(new string[] { string.Empty, "End Time:", faultCodeIncident.EndTime.ToString(CultureInfo.InvariantCulture) });
                        fileWriter.WriteLine(new string[] { string.Empty, "MIL", faultCodeIncident.Mil.ToString() });
                        fileWriter.WriteLine(new string[] { string.Empty, "Active", faultCodeIncident.Active.ToString() });
                        fileWriter.WriteLine(new string[] { string.Empty, "Stored", faultCodeIncident.Stored.ToString() });
                        fileWriter.WriteLine(new string[] { string.Empty, "Pending", faultCodeIncident.Pending.ToString() });
                        fileWriter.WriteLine(new string[] { string.Empty, "Environment Data:" });

                        // Environment data rows sit under these headings, indented by two empty
                        // cells.
                        fileWriter.WriteLine(new string[] { string.Empty, string.Empty, "Name", "Qualifier", "Units", "Value" });

                        // The setting stays on the shared instance, so later lookups in this class
                        // use it as well.
                        Converter.GlobalInstance.SelectedUnitSystem = this.UnitSystem;
                        foreach (EnvironmentData data in faultCodeIncident.EnvironmentDatas)
                        {

                            // Write the environment data
                            // then look to see if we can proceed any conversions
                            Conversion conversion = Converter.GlobalInstance.GetConversion(data.Units);

                            double convertedValue;
                            // Conversion applies only when the units have a conversion and the
                            // value text parses as a double under the current culture. The
                            // converted value is then written in invariant culture with the target
                            // unit; otherwise the stored units and value are written unchanged.
                            if (conversion != null && double.TryParse(data.Value.ToString(), out convertedValue))
                            {
                                fileWriter.WriteLine(new string[] { string.Empty, string.Empty, data.Name, data.Qualifier, conversion.OutputUnit, conversion.Convert(convertedValue).ToString(CultureInfo.InvariantCulture) });
                            }
                            else
                            {
                                fileWriter.WriteLine(new string[] { string.Empty, string.Empty, data.Name, data.Qualifier, data.Units, data.Value.ToString() });
                            }
                        }
                    }
                }
            }
        }

        protected void WriteInstruments(ICollection<ChannelWriter> channelWriters)
        {
            // Three rows per writer: ECU names, instrument names and units.
            if (ExportInstruments)
            {
                foreach (ChannelWriter channelWriter in channelWriters)
                {
                    this.WriteInstrumentHeader(channelWriter);
                    // Integer division spreads each share over the channel count: with 2 channels
                    // these three steps add 2, 5 and 5.
                    this.PercentComplete += 5 / Log.AllChannels.Count;
                    this.WriteInstrumentColumnHeaders(channelWriter);
                    this.PercentComplete += 10 / Log.AllChannels.Count;
                    this.WriteInstrumentUnits(channelWriter);
                    this.PercentComplete += 10 / Log.AllChannels.Count;
                }
            }
        }

        private void WriteInstrumentHeader(ChannelWriter channelWriter)
        {
            channelWriter.FileWriter.WriteLine("Instruments:");
            // One empty cell for the timestamp column, or two when labels also get a column, so
            // these rows line up with the value table.
            if (this.ExportLabels)
            {
                channelWriter.FileWriter.Write(new string[] { string.Empty, string.Empty });
            }
            else
            {
                channelWriter.FileWriter.Write(string.Empty);
            }

            foreach (var channel in channelWriter.Channels)
            {
                // The ECU name sits above its first instrument column. One empty cell per visible
                // instrument fills the rest of the block, and the last of these lines up with the
                // separator cell that later rows write after each channel.
                channelWriter.FileWriter.Write(channel.Ecu.Name);
                foreach (Instrument instrument in channel.Instruments)
                {
                    if (instrument.Visible)
                    {
                        channelWriter.FileWriter.Write(string.Empty);
                    }
                }
            }

            channelWriter.FileWriter.NewLine();
        }

        private void WriteInstrumentColumnHeaders(ChannelWriter channelWriter)
        {
            if (this.ExportLabels)
            {
                channelWriter.FileWriter.Write(new string[] { string.Empty, string.Empty });
            }
            else
            {
                channelWriter.FileWriter.Write(string.Empty);
            }

            foreach (var channel in channelWriter.Channels)
            {
                foreach (Instrument instrument in channel.Instruments)
                {
                    if (instrument.Visible)
                    {
                        channelWriter.FileWriter.Write(instrument.Name);
                    }
                }

                // Empty separator cell after each channel's columns, matched in the units row and
                // in every table row.
                channelWriter.FileWriter.Write(string.Empty);
            }

            channelWriter.FileWriter.NewLine();
        }

        private void WriteInstrumentUnits(ChannelWriter channelWriter)
        {
            if (this.ExportLabels)
            {
                channelWriter.FileWriter.Write(new string[] { string.Empty, string.Empty });
            }
            else
            {
                channelWriter.FileWriter.Write(string.Empty);
            }

            // Sets the unit system that the value table later relies on, because
            // WriteLabelInstrumentValue does not set it itself.
            Converter.GlobalInstance.SelectedUnitSystem = this.UnitSystem;
            foreach (var channel in channelWriter.Channels)
            {
                foreach (Instrument instrument in channel.Instruments)
                {
                    if (instrument.Visible)
                    {
                        // Values in the table use the same lookup, so the unit shown matches the
                        // converted numbers; without a conversion, the instrument's own unit is
                        // shown.
                        Conversion conversion = Converter.GlobalInstance.GetConversion(((Presentation)instrument).Units);
                        if (null != conversion)
                        {
                            channelWriter.FileWriter.Write(conversion.OutputUnit);
                        }
                        else
                        {
                            channelWriter.FileWriter.Write(((Presentation)instrument).Units);
                        }
                    }
                }

                channelWriter.FileWriter.Write(string.Empty);
            }

            channelWriter.FileWriter.NewLine(2);
        }


        private void WriteLabelInstrumentValue(ChannelWriter channelWriter)
        {
            // The heading row is TimeStamp alone, or TimeStamp and Label when labels are exported.
            if (this.ExportInstruments && !this.ExportLabels)
            {
                channelWriter.FileWriter.WriteLine("TimeStamp:");
            }
            else if (this.ExportLabels)
            {
                channelWriter.FileWriter.WriteLine(new string[] { "TimeStamp:", "Label:" });
            }

            if (this.ExportInstruments || this.ExportLabels)
            {
                // Steps from StartTime to EndTime inclusive: 10:00:00 to 10:00:03 at one-second
                // resolution gives four rows.
                for (DateTime currentTime = this.StartTime; currentTime <= this.EndTime; currentTime += this.Resolution)
                {
                    // Only the time of day is written, so rows carry no date.
                    channelWriter.FileWriter.Write(currentTime.TimeOfDay.ToString());

                    ////This is to show all the labels in the a single csv cell.
                    ////Displaying the labels
                    if (this.ExportLabels)
                    {
                        const string Separator = "; ";
                        bool found = false;
                        System.Text.StringBuilder builder = new System.Text.StringBuilder();
                        // Collects every label in the half-open window from currentTime up to
                        // currentTime plus Resolution; with labels a and b this builds "a; b; ".
                        foreach (Label label in Log.Labels)
                        {
                            if (label.Time >= currentTime && label.Time < currentTime + this.Resolution)
                            {
                                builder.Append(label.Name);
                                builder.Append(Separator);
                                found = true;
                            }
                        }

                        string tagString = builder.ToString();
                        // Trims the text to "a; b", and any semicolons or spaces that end a
                        // label's own name are trimmed as well. WriteVectorFormat quotes text
                        // containing a semicolon, so the joined labels stay in one cell.
                        tagString = tagString.TrimEnd(';', ' ');

                        if (found)
                        {
                            channelWriter.FileWriter.Write(tagString);
                        }
                        else
                        {
                            channelWriter.FileWriter.Write(string.Empty);
                        }
                    }

                    if (this.ExportInstruments)
                    {
                        foreach (var channel in channelWriter.Channels)
                        {
                            foreach (Instrument instrument in channel.Instruments)
                            {
                                if (instrument.Visible)
                                {
                                    bool found = false;
                                    // Null means this instrument has no value for this step, and
                                    // an empty cell is written instead.
                                    InstrumentValue instrumentValue = this.GetInstrumentValueAtTime(currentTime, instrument);
                                    
                                    if (null != instrumentValue)
                                    {
                                        double parsedValue;
                                        // Numeric text goes through the unit conversion set in
                                        // WriteInstrumentUnits and is written in invariant
                                        // culture; non-numeric values are written as their text
                                        // unchanged.
                                        if (double.TryParse(instrumentValue.Value.ToString(), out parsedValue))
                                        {
                                            Conversion conversion = Converter.GlobalInstance.GetConversion(((Presentation)instrument).Units);
                                            if (null != conversion)
                                            {
                                                channelWriter.FileWriter.Write(conversion.Convert(parsedValue).ToString(CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                channelWriter.FileWriter.Write(parsedValue.ToString(CultureInfo.InvariantCulture));
                                            }
                                        }
                                        else
                                        {
                                            channelWriter.FileWriter.Write(instrumentValue.Value.ToString());
                                        }
                                        found = true;
                                    }

                                    if (!found)
                                    {
                                        channelWriter.FileWriter.Write(string.Empty);
                                    }
                                }
                            }

                            // Separator cell matching the one in the header rows.
                            channelWriter.FileWriter.Write(string.Empty);
                        }
                    }

                    channelWriter.FileWriter.NewLine();
                }

                channelWriter.FileWriter.NewLine(2);
            }
        }
        #endregion

        protected override void WriteContent(ICollection<ChannelWriter> channelWriters)
        {
            foreach (ChannelWriter channelWriter in channelWriters)
            {
                // Every writer gets its own full header, so each split file carries one.
                AddLogHeader(this.Log, channelWriter);
                foreach (var channel in channelWriter.Channels)
                {
                    WriteChannelHeader(channel, channelWriter.FileWriter);
                    // Progress shares are 10 from loading, 30 per channel here, and 25 plus 35 per
                    // writer later. With two channels in one file this gives 10, then 40, then 52
                    // after the instrument headers and 69 after the table, before the final 100.
                    this.PercentComplete += 10 / Log.AllChannels.Count;
                    WriteEcuInfo(channel, channelWriter.FileWriter);
                    this.PercentComplete += 10 / Log.AllChannels.Count;
                    WriteFaultCodes(channel, channelWriter.FileWriter);
                    this.PercentComplete += 10 / Log.AllChannels.Count;
                }
            }

            // Instrument headers for all writers are written only after every writer's channel
            // sections.
            WriteInstruments(channelWriters);

            foreach (ChannelWriter channelWriter in channelWriters)
            {
                // The table comes last in each file, after that file's instrument header rows.
                WriteLabelInstrumentValue(channelWriter);
                this.PercentComplete += 35 / Log.AllChannels.Count;
            }

            foreach (ChannelWriter channelWriter in channelWriters)
            {
                // Writers are closed here and not by Convert.
                channelWriter.FileWriter.Close();
            }

            // Forced to 100 because the integer shares above need not add up to it.
            this.PercentComplete = 100;
        }
    }
}
