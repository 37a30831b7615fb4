using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Common;
using EvroRia.CrashHandling;
using EvroRia.FileConversion;
using EvroRia.Security.Cryptography;
using EvroRia.Settings;
using EvroRia.UnitConversion;
using EvroRia.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using DoWorkEventArgs = System.ComponentModel.DoWorkEventArgs;

namespace EvroRia.Tests
{
    /// <summary>
    /// The File Converter (007) behind its licence gate, on Data/Sample.DrumrollLog: a session the SapiLayer1 stand-in
    /// recorded through SapiManager (MCM21T, TCM01T, J1939-0 and virtual, sampled every 0.5 s for 3.6 s from
    /// 13:29:10.449, the labels "Coolant check" and "Before disconnect", MCM21T's fault P0118-00 active).
    /// ApplicationInformation finds the program's branding in Branding.dll beside EvroRia.dll (see the project file).
    /// </summary>
    public class FileConversionTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public FileConversionTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        private static string SamplePath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(FileConversionTests).Assembly.Location), "Data", "Sample.DrumrollLog"); }
        }

        /// <summary>Converts the sample as the window's batch sets a FileConvert up (sample rate per minute).</summary>
        private string Convert(ConversionFormat format, decimal sampleRate, string destination, Action<FileConvert> settings)
        {
            string path = Path.Combine(directory, destination);
            using (FileConvert conversion = new FileConvert(new FileInfo(SamplePath), format))
            {
                Assert.True(conversion.DoFileConversion);
                FileConvert.SampleRate = sampleRate;
                settings(conversion);
                conversion.DoConversion(path);
            }

            return path;
        }

        private static List<string> Lines(string path)
        {
            return File.ReadAllLines(path).ToList();
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void CsvWritesOneFilePerChannelWithEcuInfoFaultsInstrumentsAndLabels()
        {
            string path = Convert(ConversionFormat.DrumrollToCsv, 60, "Sample.csv", c =>
            {
                c.ExportEcuInfo = c.ExportFaults = c.ExportLabels = c.ExportInstruments = c.SplitEcusIntoMultipleFiles = true;
                c.ValueDeltaOnly = false;
                c.UnitSystem = UnitsSystemSelection.Standard;
            });

            Assert.False(File.Exists(path));
            Assert.Equal(new[] { "Sample-J1939-0-J1939-0.csv", "Sample-MCM21T-MCM21T_R08.csv", "Sample-TCM01T-TCM01T_R02.csv", "Sample-virtual-virtual.csv" },
                Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            List<string> engine = Lines(Path.Combine(directory, "Sample-MCM21T-MCM21T_R08.csv"));
            Assert.Equal("\"Drumroll Log\",", engine[0]);
            Assert.Contains("\"MCM21T:\",\"021.004\",", engine);
            Assert.Contains("\"Connect: \",\"MCM21T\",", engine);
            Assert.DoesNotContain("\"Connect: \",\"TCM01T\",", engine);
            Assert.Contains("\"Vehicle Identification Number\",\"1FUJGLDR5CLBP8834\",", engine);
            // The fault's environment data in the Standard (English) units: 70 degC, 251234 km.
            int fault = engine.IndexOf("\"Fault Code:\",\"P0118-00\",");
            Assert.Equal("\"\",\"Active\",\"Active\",", engine[fault + 4]);
            Assert.Equal("\"\",\"\",\"Coolant Temperature\",\"ENV_Coolant_Temperature\",\"degF\",\"158\",", engine[fault + 9]);
            Assert.StartsWith("\"\",\"\",\"Odometer\",\"Odometer\",\"mi\",\"156109.57", engine[fault + 11]);

            int instruments = engine.IndexOf("\"Instruments:\",");
            Assert.Equal("\"\",\"\",\"Engine Speed\",\"Coolant Temperature\",\"Vehicle Speed\",\"Oil Pressure\",\"Battery Voltage\",\"Fan State\",\"Coolant Temperature Circuit High\",\"\",", engine[instruments + 2]);
            Assert.Equal("\"\",\"\",\"rpm\",\"degF\",\"mph\",\"psi\",\"V\",\"\",\"\",\"\",", engine[instruments + 3]);
            Assert.Equal("\"TimeStamp:\",\"Label:\",", engine[instruments + 5]);
            // One row a second from the start; nothing was sampled yet at the start itself.
            Assert.Equal("\"13:29:10.4491220\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",\"\",", engine[instruments + 6]);
            Assert.StartsWith("\"13:29:11.4491220\",\"Coolant check\",\"611\",\"158\",\"29.70", engine[instruments + 7]);
            Assert.EndsWith(",\"13.6\",\"Off\",\"Active\",\"\",", engine[instruments + 7]);
            Assert.StartsWith("\"13:29:13.4491220\",\"Before disconnect\",\"790\",\"158.18\",", engine[instruments + 9]);
            Assert.Equal(string.Empty, engine[instruments + 10]);
        }

        [Fact]
        public void VectorWritesSecondsSinceTheStartAndAColumnPerChannelQualifier()
        {
            // The window's Vector preset: 60000 samples a minute, all channels in one file, changed values only.
            string path = Convert(ConversionFormat.DrumrollToVectorAscii, 60000, "Sample.txt", c =>
            {
                c.SplitEcusIntoMultipleFiles = false;
                c.ValueDeltaOnly = true;
                c.UnitSystem = UnitsSystemSelection.SI;
            });

            List<string> lines = Lines(path);
            Assert.Equal("time[s];MCM21T.DT_AS010_Engine_Speed[rpm];MCM21T.DT_AS014_Coolant_Temperature[degC];MCM21T.DT_AS003_Vehicle_Speed[km/h];"
                + "MCM21T.DT_AS021_Oil_Pressure[bar];MCM21T.DT_AS030_Battery_Voltage[V];MCM21T.DT_AS040_Fan_State[];MCM21T.DT_DTC_110_3[];"
                + "TCM01T.DT_Current_Gear[];TCM01T.DT_Transmission_Oil_Temperature[degC];J1939-0.SPN_190[rpm];virtual.ignitionStatus[];", lines[0]);
            // The first row starts when every instrument has a value (choices raw); later rows hold only new samples.
            Assert.Equal("0.030858;600;70;", lines[1].Substring(0, 16));
            Assert.EndsWith(";0;1;0;60;600;1;", lines[1]);
            Assert.Equal("0.529461;611;;", lines[2].Substring(0, 14));
            List<double> seconds = lines.Skip(1).Where(l => l.Length > 0).Select(l => double.Parse(l.Split(';')[0], System.Globalization.CultureInfo.InvariantCulture)).ToList();
            Assert.Equal(seconds.OrderBy(s => s), seconds);
            Assert.InRange(seconds.Last(), 3.5, 3.61);
        }

        [Fact]
        public void ATimeRangeCutsTheRowsOutsideIt()
        {
            // The window takes the log's extents from the file (ExportFile) and lets the user narrow them.
            ExportFile file = new ExportFile(SamplePath, new ListViewItem());
            file.StartTime = file.LogStartTime.AddSeconds(1);
            file.EndTime = file.LogStartTime.AddSeconds(2);
            Assert.True(file.UserSelectedTimeExtents);

            string path = Convert(ConversionFormat.DrumrollToCsv, 60, "Range.csv", c =>
            {
                c.StartTime = file.StartTime;
                c.EndTime = file.EndTime;
                c.ExportLabels = c.ExportInstruments = true;
                c.SplitEcusIntoMultipleFiles = false;
                c.ValueDeltaOnly = false;
            });

            List<string> rows = Lines(path).Where(l => l.StartsWith("\"13:29:", StringComparison.Ordinal)).ToList();
            Assert.Equal(2, rows.Count);
            // All channels in one file: the engine's columns, then the gearbox's, J1939's and the vehicle's.
            Assert.StartsWith("\"13:29:11.4491220\",\"Coolant check\",\"611\",", rows[0]);
            Assert.EndsWith(",\"Neutral\",\"140\",\"\",\"611\",\"\",\"On\",\"\",", rows[0]);
            Assert.StartsWith("\"13:29:12.4491220\",\"\",\"675\",", rows[1]);

            // Another format, whose default is the whole log, clears the range as its box shows.
            using (ExportSettings settings = new ExportSettings())
            {
                settings.DisplayFileSettings(new List<ExportFile> { file });
                Assert.True(Find<CheckBox>(settings, "specifyTimeRange").Checked);
                ComboBox format = Find<ComboBox>(settings, "outputFormatComboBox");
                format.SelectedItem = format.Items.Cast<ConversionFormatInfo>().First(f => f.Format == ConversionFormat.DrumrollToVectorAscii);
                Assert.False(Find<CheckBox>(settings, "specifyTimeRange").Checked);
                Assert.False(file.UserSelectedTimeExtents);
                Assert.False(Find<DateTimePicker>(settings, "startTime").Enabled);
            }
        }

        [Fact]
        public void OnlyChangedValuesLeaveTheCellsOfAnUnchangedValueEmpty()
        {
            Convert(ConversionFormat.DrumrollToCsv, 60, "Changes.csv", c =>
            {
                c.ExportInstruments = c.SplitEcusIntoMultipleFiles = true;
                c.ExportLabels = false;
                c.ValueDeltaOnly = true;
            });

            // The ignition was sampled "On" throughout: written in the row where its one value starts only.
            List<string> vehicle = Lines(Path.Combine(directory, "Changes-virtual-virtual.csv"));
            int rows = vehicle.IndexOf("\"TimeStamp:\",");
            Assert.Equal(new[] { "\"13:29:10.4491220\",\"On\",\"\",", "\"13:29:11.4491220\",\"\",\"\",", "\"13:29:12.4491220\",\"\",\"\",", "\"13:29:13.4491220\",\"\",\"\"," },
                vehicle.Skip(rows + 1).Take(4));
            Assert.DoesNotContain(vehicle, l => l.Contains("Coolant check"));
        }

        [Fact]
        public void WithoutInstrumentsTheRowsHoldTheLabelsOnly()
        {
            string path = Convert(ConversionFormat.DrumrollToCsv, 60, "Labels.csv", c =>
            {
                c.ExportLabels = true;
                c.ExportInstruments = c.ExportEcuInfo = c.ExportFaults = c.SplitEcusIntoMultipleFiles = false;
            });

            List<string> lines = Lines(path);
            Assert.DoesNotContain("\"Instruments:\",", lines);
            Assert.DoesNotContain("\"Ecu Info\",", lines);
            Assert.DoesNotContain("\"Fault Codes\",", lines);
            Assert.Equal(4, lines.Count(l => l.StartsWith("\"Connect: \",", StringComparison.Ordinal)));
            int rows = lines.IndexOf("\"TimeStamp:\",\"Label:\",");
            Assert.Equal(new[] { "\"13:29:10.4491220\",\"\",", "\"13:29:11.4491220\",\"Coolant check\",", "\"13:29:12.4491220\",\"\",", "\"13:29:13.4491220\",\"Before disconnect\"," },
                lines.Skip(rows + 1).Take(4));
        }

        [Fact]
        public void ABatchRefusesABrokenLogWithItsMessageAndConvertsTheNextFile()
        {
            string broken = Path.Combine(directory, "Broken.DrumrollLog");
            File.WriteAllText(broken, "<DrumrollLog start=");
            string sample = Path.Combine(directory, "Sample.DrumrollLog");
            File.Copy(SamplePath, sample);

            using (LogFileConverter window = new LogFileConverter())
            {
                // What File > Add New File adds, and what the Convert button hands its BackgroundWorker.
                FileManager files = Find<FileManager>(window, "fileManager");
                typeof(FileManager).GetMethod("AddFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(files, new object[] { new[] { broken, sample, Path.Combine(directory, "notes.txt") } });
                Assert.Equal(new[] { "Broken.DrumrollLog", "Sample.DrumrollLog" }, files.Files.Select(f => f.ToString()));

                DoWorkEventArgs work = new DoWorkEventArgs(files.Files);
                List<string> messages = TestForms.DismissingMessageBoxes(() =>
                    typeof(LogFileConverter).GetMethod("BackgroundWorkerDoWork", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { window, work }));

                string message = Assert.Single(messages);
                Assert.StartsWith(ApplicationInformation.ProductName + ": ", message);
                Assert.EndsWith("\n" + broken, message);
            }

            Assert.False(File.Exists(Path.ChangeExtension(broken, "csv")));
            Assert.Equal(4, Directory.GetFiles(directory, "Sample-*.csv").Length);
            Assert.True(SapiManager.GlobalInstance.Online);
        }

        [Fact]
        public void SettingsOfTwoSelectedFilesAreEditedTogetherAndMixedValuesShowAsUndecided()
        {
            ExportFile first = new ExportFile(Path.Combine(directory, "First.DrumrollLog"), new ListViewItem());
            ExportFile second = new ExportFile(Path.Combine(directory, "Second.DrumrollLog"), new ListViewItem());
            first.ExportLabels = false;
            first.UnitSystem = UnitsSystemSelection.SI;

            using (ExportSettings settings = new ExportSettings())
            {
                settings.DisplayFileSettings(new List<ExportFile> { first, second });

                Assert.Equal("Use this panel to edit settings for the 2 selected log files.", Find<Label>(settings, "title").Text);
                Assert.Equal(directory, Find<TextBox>(settings, "destinationFile").Text);
                Assert.Equal(CheckState.Indeterminate, Find<CheckBox>(settings, "exportLabels").CheckState);
                ComboBox unitSystem = Find<ComboBox>(settings, "unitSystem");
                Assert.Equal(string.Empty, unitSystem.SelectedItem);

                Find<CheckBox>(settings, "includeEcuInfo").Checked = false;
                Assert.False(first.ExportEcuInfo);
                Assert.False(second.ExportEcuInfo);

                unitSystem.SelectedItem = UnitsSystemSelection.BSII.ToString();
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(unitSystem, new object[] { EventArgs.Empty });
                Assert.Equal(UnitsSystemSelection.BSII, first.UnitSystem);
                Assert.Equal(UnitsSystemSelection.BSII, second.UnitSystem);

                // A new folder for both keeps each file's name; the box shows the folder.
                string folder = Path.Combine(directory, "Converted");
                typeof(ExportSettings).GetMethod("SetDestinationDirectory", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(settings, new object[] { folder });
                Assert.Equal(folder, Find<TextBox>(settings, "destinationFile").Text);
                Assert.Equal(folder, Path.GetDirectoryName(second.DestinationFile));

                // Labels stay as each file had them until the user decides.
                Assert.False(first.ExportLabels);
                Assert.True(second.ExportLabels);
            }
        }

        [Fact]
        public void TheLicenceGateRefusesWithoutARegistration()
        {
            string token = FileEncryptionProvider.EncryptFileName(Path.Combine(Directories.DrumrollDownloadData, "DDDLLicense.xml"));
            const string LicenceKey = "CLSID\\{4C9FF953-8BE7-41ce-B46F-5B4097AC7CC2}";
            bool tokenExisted = File.Exists(token);
            bool settingsExisted = File.Exists(Directories.DrumrollSettingsFile);
            bool keyExisted;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(LicenceKey))
            {
                keyExisted = key != null;
            }

            try
            {
                ServerRegistration.Lockout();

                // What Program.Main asks before it opens the window, and the message it shows instead.
                Assert.True(LicenseManager.GlobalInstance.Expired);
                Assert.Equal(TimeSpan.Zero, LicenseManager.GlobalInstance.TimeSpanRemaining);
                Assert.Equal("The license you are using is not valid.",
                    new ResourceManager("EvroRia.FileConversion.Properties.Resources", typeof(LogFileConverter).Assembly).GetString("Message_LicenseInvalid"));
            }
            finally
            {
                // The settings file the lockout is kept in, the licence token and registry key the licence manager leaves.
                if (!settingsExisted)
                {
                    File.Delete(Directories.DrumrollSettingsFile);
                }

                if (!tokenExisted)
                {
                    File.Delete(token);
                }

                if (!keyExisted)
                {
                    Registry.ClassesRoot.DeleteSubKeyTree(LicenceKey, false);
                }
            }
        }

        [Fact]
        public void TheAboutDialogListsTheComponentGroupsAndTheirVisibleEntries()
        {
            AboutDialog about = null;
            List<string> messages = TestForms.DismissingMessageBoxes(() => about = new AboutDialog(ComponentInformationGroups.GlobalInstance));
            using (about)
            {
                Assert.Empty(messages);
                Assert.Equal("About EvroRia® File Converter", about.Text);
                ListView components = about.Controls.OfType<ListView>().Single();
                Assert.Equal(new[] { "Application Components", "System Information", "Assembly Versions", "Access Levels", "Dependent Files" },
                    components.Groups.Cast<ListViewGroup>().Select(g => g.Header).Take(5));
                ListViewItem product = components.Groups[0].Items.Cast<ListViewItem>().Single();
                Assert.Equal(new[] { ApplicationInformation.ProductName, ApplicationInformation.Version }, product.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                // The machine and user names are kept for incident reports but not shown.
                List<string> system = components.Groups[1].Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
                Assert.Contains("Computer ID", system);
                Assert.DoesNotContain(system, n => n.Contains("Machine"));
                Assert.Empty(components.Groups[2].Items);
            }
        }

        [Fact]
        public void AnUnhandledExceptionLeavesAnIncidentReport()
        {
            string[] reports = Directory.Exists(Directories.IncidentReports) ? Directory.GetFiles(Directories.IncidentReports) : new string[0];
            string[] uploads = Directory.Exists(Directories.DrumrollUploadData) ? Directory.GetFiles(Directories.DrumrollUploadData) : new string[0];
            Exception exception = new InvalidOperationException("Conversion stopped", new IOException("The disk went away"));
            List<string> messages = null;
            List<byte[]> uploaded = new List<byte[]>();
            // The status lines the session wrote before, as many as make the report's gzip more than one piece.
            for (int line = 0; line < 400; line++)
            {
                CrashHandler.ConsoleLogger.WriteLine("Converted " + Guid.NewGuid().ToString("N"));
            }

            try
            {
                // The handler CrashHandler.Initialize sets on the application domain.
                MethodInfo handler = typeof(CrashHandler).GetMethod("OnUnhandledException", BindingFlags.Static | BindingFlags.NonPublic);
                messages = TestForms.DismissingMessageBoxes(() => handler.Invoke(null, new object[] { AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(exception, false) }));
            }
            finally
            {
                foreach (string upload in Directory.GetFiles(Directories.DrumrollUploadData).Except(uploads))
                {
                    uploaded.Add(FileEncryptionProvider.ReadEncryptedFile(upload, true));
                    File.Delete(upload);
                }
            }

            string report = Assert.Single(Directory.GetFiles(Directories.IncidentReports).Except(reports));
            try
            {
                Assert.StartsWith("Incident Report", Path.GetFileName(report));
                Assert.EndsWith(".IncidentReport", report);
                string message = Assert.Single(messages);
                Assert.Contains(report, message);
                Assert.Contains("The disk went away", message);

                XmlDocument document = new XmlDocument();
                document.Load(report);
                Assert.Equal("1", document.DocumentElement.GetAttribute("Version"));
                Assert.Equal(new[] { "Components", "Exception", "ConsoleOutput" }, document.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.Name));
                Assert.NotNull(document.SelectSingleNode("/Report/Components/Group/Component[@Value='" + ApplicationInformation.Version + "']"));
                Assert.Contains("Conversion stopped", document.SelectSingleNode("/Report/Exception").InnerText);
                Assert.Contains("The disk went away", document.SelectSingleNode("/Report/Exception").InnerText);

                // The copy for the server is the report gzipped, and no more: the gzip ends with the report's length.
                byte[] gzip = Assert.Single(uploaded);
                Assert.Equal(File.ReadAllBytes(report).Length, BitConverter.ToInt32(gzip, gzip.Length - 4));
                using (StreamReader unzipped = new StreamReader(new System.IO.Compression.GZipStream(new MemoryStream(gzip), System.IO.Compression.CompressionMode.Decompress)))
                {
                    Assert.Equal(File.ReadAllText(report), unzipped.ReadToEnd());
                }
            }
            finally
            {
                File.Delete(report);
            }
        }
    }
}
