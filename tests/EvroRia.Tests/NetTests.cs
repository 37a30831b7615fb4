using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Net;
using EvroRia.Settings;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// Server communication (009) against the stand-in server (stubs/StandInServer), which .ci/run starts on
    /// https://localhost:48481/ with the account technician:evroria (STANDIN_PORT names another port).
    /// </summary>
    public class NetTests : IDisposable
    {
        private const string User = "technician";
        private const string Password = "evroria";

        private static readonly ushort Port = ushort.Parse(Environment.GetEnvironmentVariable("STANDIN_PORT") ?? "48481");

        private readonly SynchronizationContext previousContext = SynchronizationContext.Current;
        private readonly List<string> filesMade = new List<string>();

        public NetTests()
        {
            // The connection runs as in the program: its replies come back on the window thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            NetworkSettings settings = NetworkSettings.GlobalInstance;
            settings.DLBrokerServer = "localhost";
            settings.DLBrokerPort = Port;
            settings.DepotServer = "localhost";
            settings.DepotPort = Port;
            settings.UserName = User;
            Directory.CreateDirectory(Directories.DrumrollUploadData);
            Directory.CreateDirectory(Directories.DrumrollDownloadData);
            ServerDataManager.GlobalInstance.Load();
        }

        public void Dispose()
        {
            TestForms.CloseConnections();
            foreach (string file in filesMade.Where(File.Exists))
            {
                File.Delete(file);
            }

            foreach (string name in new[] { "MCM21T_R08.cff", "MCM21T_R09.cff", "TCM01T_R03.cff" })
            {
                File.Delete(Path.Combine(Sapi.GetSapi().ConfigurationItems["CBFFiles"].Value, name));
                File.Delete(Path.Combine(Sapi.GetSapi().ConfigurationItems["CBFFiles"].Value, name + ".bak"));
            }

            foreach (string file in Directory.GetFiles(Directories.DrumrollDownloadData))
            {
                File.Delete(file);
            }

            SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        /// <summary>Records what the connection reports, as the progress window would show it.</summary>
        private sealed class Progress : IProgressBar
        {
            public int Maximum { get; set; }

            public int Value { get; set; }

            public string OverallStatusText { get; set; }

            private readonly Thread owner = Thread.CurrentThread;
            private string componentStatusText;

            /// <summary>Set where the connection reported from another thread than the window's.</summary>
            public bool OffThread { get; private set; }

            public string ComponentStatusText
            {
                get { return componentStatusText; }
                set { componentStatusText = value; OffThread |= Thread.CurrentThread != owner; }
            }

            public Control MarshalControl { get; } = CreateMarshalControl();

            private static Control CreateMarshalControl()
            {
                Control control = new Control();
                control.CreateControl();
                return control;
            }

            public string Message { get; private set; }

            public bool Cancelled { get; private set; }

            public void AllDone(bool success, bool canceled, string message)
            {
                Cancelled = canceled;
                Message = message;
            }
        }

        /// <summary>Answers each dialog of type T that opens while it runs with answer (true: done with it).</summary>
        private static System.Windows.Forms.Timer Answer<T>(Func<T, bool> answer) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            var answered = new HashSet<Form>();
            timer.Tick += (sender, e) =>
            {
                foreach (T form in Application.OpenForms.OfType<T>().Where(f => f.Visible && !answered.Contains(f)).ToList())
                {
                    answered.Add(form);
                    if (answer(form))
                    {
                        timer.Stop();
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>Presses the first button of each message box shown (Mono's MessageBox is a form of buttons).</summary>
        private static System.Windows.Forms.Timer AnswerMessageBoxes(List<string> shown)
        {
            return Answer<Form>(form =>
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    shown.Add(form.Text);
                    form.Controls.OfType<Button>().First().PerformClick();
                }

                return false;
            });
        }

        private static bool LogOn(PasswordDialog dialog, string password)
        {
            dialog.Password = password;
            ((Button)dialog.AcceptButton).PerformClick();
            return false;
        }

        /// <summary>Starts a connection with go and runs it through to the client's Complete event (a minute at most).</summary>
        private static ClientConnectionCompleteEventArgs Run(IServerClient client, Func<bool> go)
        {
            ClientConnectionCompleteEventArgs result = null;
            EventHandler<ClientConnectionCompleteEventArgs> complete = (sender, e) => result = e;
            client.Complete += complete;
            try
            {
                Assert.True(go());
                DateTime end = DateTime.Now.AddMinutes(1);
                while (result == null && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            finally
            {
                client.Complete -= complete;
            }

            Assert.NotNull(result);
            return result;
        }

        private static ClientConnectionCompleteEventArgs Run(IServerClient client, Collection<UnitInformation> requests, Collection<UnitInformation> uploads, IProgressBar progress)
        {
            return Run(client, () => progress == null ? client.Go(requests, uploads) : client.Go(requests, uploads, progress));
        }

        /// <summary>The host's Server menu item named text, as the user finds it.</summary>
        private static ToolStripMenuItem ServerMenu(ContainerHost host, string text)
        {
            ToolStripMenuItem server = host.Form.Menu.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == "&Server");
            server.ShowDropDown();
            server.HideDropDown();
            return server.DropDownItems.OfType<ToolStripMenuItem>().Single(item => item.Text == text);
        }

        private static IServerClient Broker
        {
            get { return (IServerClient)typeof(ServerClient).Assembly.GetType("EvroRia.Net.DLBrokerClient").GetProperty("GlobalInstance").GetValue(null); }
        }

        private static IServerClient Depot
        {
            get { return (IServerClient)typeof(ServerClient).Assembly.GetType("EvroRia.Net.HttpClient").GetProperty("GlobalInstance").GetValue(null); }
        }

        /// <summary>Connects the engine, records an event and saves its settings for upload; the units to upload.</summary>
        private Collection<UnitInformation> Record(out Channel engine)
        {
            SapiManager.GlobalInstance.RefreshAutoConnect();
            engine = SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T");
            engine.Parameters.Read(true);
            ServerDataManager.UpdateEventsFile(engine, "CONNECT", SapiManager.GetEngineSerialNumber(engine), SapiManager.GetVehicleIdentificationNumber(engine), "OK", string.Empty, string.Empty);
            string settingsFile = Utility.GetSettingsFileName(engine, "TEST", FileNameInformation.SettingsFileFormat.VerFile);
            ServerDataManager.SaveSettings(engine.Parameters, Directories.DrumrollUploadData, settingsFile, ParameterFileFormat.VerFile);
            filesMade.Add(Security.Cryptography.FileEncryptionProvider.EncryptFileName(Path.Combine(Directories.DrumrollUploadData, settingsFile)));
            filesMade.Add(Security.Cryptography.FileEncryptionProvider.EncryptFileName(Directories.DrumrollEventsFile));
            var uploads = new Collection<UnitInformation>();
            ServerDataManager.GlobalInstance.GetUploadUnits(uploads, ServerDataManager.UploadType.Settings);
            return uploads;
        }

        private static Collection<UnitInformation> Request(Channel engine)
        {
            return new Collection<UnitInformation> { new UnitInformation(SapiManager.GetEngineSerialNumber(engine), SapiManager.GetVehicleIdentificationNumber(engine), UnitInformation.UnitStatus.Pending) };
        }

        [Fact]
        public void TheHostsConnectCommandLogsOnUploadsAndUnpacksTheUnitPackageWhoseFirmwareAndUnitsTheDataManagerLists()
        {
            Channel engine;
            Record(out engine);
            // Saved for the server as the program does: the engine's Edex file too, which the server hands back.
            ServerDataManager.GlobalInstance.AutoSaveSettings(engine, ServerDataManager.AutoSaveDestination.ToServer, "TEST");
            filesMade.Add(Security.Cryptography.FileEncryptionProvider.EncryptFileName(Path.Combine(Directories.DrumrollUploadData, Utility.GetSettingsFileName(engine, "EDEXUPDATE", FileNameInformation.SettingsFileFormat.EdexFile))));
            SOASecurity.LoginCredentials.BinarySecurityTokenValue = string.Empty;
            var messages = new List<string>();
            ClientConnectionCompleteEventArgs result;
            using (ContainerHost host = new ContainerHost())
            using (Answer<PasswordDialog>(dialog => LogOn(dialog, Password)))
            using (AnswerMessageBoxes(messages))
            {
                result = Run(Broker, () => { ServerMenu(host, "&Connect to Server").PerformClick(); return true; });
            }

            Assert.True(result.Success);
            ServerDataManager data = ServerDataManager.GlobalInstance;
            Assert.Contains("MCM21T_R09.cff", data.FirmwareInformation.Cast<FirmwareInformation>().Select(f => f.FileName));
            Assert.Equal(3, data.CompatibilityTable.Version);
            Assert.Equal("2026-11-02T08:00:00", data.EdexCompatibilityTable.Version);
            Assert.Contains(data.EdexIncompatibilityTable.FlashwareItems, item => item.PartNumber.Number == "A0054481640");
            AssertUnit(engine, "R08.01");
            EdexFileInformation edex = data.GetUnitInformationByVehicleIdentity(SapiManager.GetVehicleIdentificationNumber(engine)).GetInformationForDevice("MCM21T").EdexFiles.Single();
            Assert.Equal(new Part(SapiManager.GetHardwarePartNumber(engine)).ToSolvefenStyleString(), edex.ConfigurationInformation.HardwarePartNumber.Number);

            // Kept in the download folder, the server data read back (and validate against their schemas) at the next start.
            var loadErrors = new List<string>();
            EventHandler<Common.Status.MessageEventArgs> logged = (sender, e) => loadErrors.Add(e.Message.Text);
            Common.Status.StatusLog.NewMessage += logged;
            data.Load();
            Common.Status.StatusLog.NewMessage -= logged;
            Assert.Empty(loadErrors);
            Assert.Contains("MCM21T_R09.cff", data.FirmwareInformation.Cast<FirmwareInformation>().Select(f => f.FileName));
            Assert.Equal(3, data.CompatibilityTable.Version);
            Assert.NotNull(data.EdexIncompatibilityTable);
            Assert.Contains("UPLOAD", StationLogManager.Read());

            // An Edex file kept without the expiry date (which the ecu may leave out) reads back too.
            string kept = Security.Cryptography.FileEncryptionProvider.EncryptFileName(Path.Combine(Directories.DrumrollDownloadData, edex.FileName));
            XDocument file = XDocument.Load(new MemoryStream(Security.Cryptography.FileEncryptionProvider.ReadEncryptedFile(kept, Security.Cryptography.EncryptionType.EXCHANGE)));
            file.Root.Element("ecu").Attribute("expirydate").Remove();
            Security.Cryptography.FileEncryptionProvider.WriteEncryptedFile(Encoding.UTF8.GetBytes(file.ToString()), kept, Security.Cryptography.EncryptionType.EXCHANGE);
            data.Load();
            AssertUnit(engine, "R08.01");
            Assert.NotNull(data.GetUnitInformationByVehicleIdentity(SapiManager.GetVehicleIdentificationNumber(engine)).GetInformationForDevice("MCM21T").EdexFiles.Single().ConfigurationInformation);

            // With the engine offline, the server's set for it is offered under its own id.
            TestForms.CloseConnections();
            Assert.Equal("1", data.EdexCompatibilityTable.Configurations.FilterForOfflineDevices().Single().Id);
        }

        [Fact]
        public void UnitsAndPartsMatchByWhatTheyCarry()
        {
            // A unit known by its vehicle alone matches a call that also names an engine.
            UnitInformation unit = new UnitInformation(null, "VIN-ONLY", UnitInformation.UnitStatus.Ok);
            Assert.True(unit.IsSameIdentification("ESN-1", "VIN-ONLY"));
            Assert.False(unit.IsSameIdentification("ESN-1", string.Empty));

            // Without the server's answers the unit is in error; a device it has no entry for shows its source's text.
            Assert.Equal(UnitInformation.UnitStatus.ServerErrorOrWarning, unit.Status);
            Assert.NotNull(unit.GetStatusDisplayTextForDevice("MCM21T"));

            // Equal versions match, though each part holds its own.
            Assert.True(ServerDataManager.IsSolvefenHardwarePartNumberEqual(new Part("A0034460940", "002"), new Part("A0034460940", "002")));
            Assert.False(ServerDataManager.IsSolvefenHardwarePartNumberEqual(new Part("A0034460940", "002"), new Part("A0034460940", "003")));
        }

        [Fact]
        public void AUnitWhoseServerAnswerIsAWarningAloneIsSavedAndReadBackOk()
        {
            string path = Path.Combine(Path.GetTempPath(), "Unit.xml");
            string stored = Security.Cryptography.FileEncryptionProvider.EncryptFileName(path);
            filesMade.Add(stored);
            UnitXmlDocument.Serialize(path, new Collection<UnitInformation> { new UnitInformation("ESN-W", "VIN-W", UnitInformation.UnitStatus.Ok) });
            string text = Encoding.UTF8.GetString(Security.Cryptography.FileEncryptionProvider.ReadEncryptedFile(stored, Security.Cryptography.EncryptionType.Unique));
            Security.Cryptography.FileEncryptionProvider.WriteEncryptedFile(Encoding.UTF8.GetBytes(text.Replace("status=\"Ok\"", "status=\"W1\"")), stored, Security.Cryptography.EncryptionType.Unique);

            // A depot warning leaves the unit Ok, and so it stays once saved again.
            System.Collections.ArrayList errors = new System.Collections.ArrayList();
            Assert.Equal(UnitInformation.UnitStatus.Ok, UnitXmlDocument.Deserialize(path, errors).Single().Status);
            UnitXmlDocument.Serialize(path, UnitXmlDocument.Deserialize(path, errors));
            Assert.Equal(UnitInformation.UnitStatus.Ok, UnitXmlDocument.Deserialize(path, errors).Single().Status);
            Assert.Empty(errors);
        }

        /// <summary>A broker connection that logs on with password, its messages and its result.</summary>
        private ClientConnectionCompleteEventArgs RunBroker(string password, Progress progress, List<string> messages)
        {
            Channel engine;
            Collection<UnitInformation> uploads = Record(out engine);
            SOASecurity.LoginCredentials.BinarySecurityTokenValue = string.Empty;
            using (Answer<PasswordDialog>(dialog => LogOn(dialog, password)))
            using (AnswerMessageBoxes(messages))
            {
                return Run(Broker, Request(engine), uploads, progress);
            }
        }

        [Fact]
        public void TheLicenceAnswerRefusesAndLeavesTheRegistrationInvalid()
        {
            var messages = new List<string>();
            var progress = new Progress();
            Assert.True(RunBroker(Password, progress, messages).Success);
            // The broker's replies come back on the window's thread.
            Assert.False(progress.OffThread);

            ToolLicenseInformation licence = ServerDataManager.GlobalInstance.ToolLicenseInformation;
            Assert.False(licence.IsValid);
            Assert.Contains(licence.ToolLicenseErrors, error => error.Severity == "Error" && error.Id == "SIS0001");
            Assert.False(ServerRegistration.GlobalInstance.Valid);
            Assert.Single(messages);
        }

        [Fact]
        public void AUnitWithNoSavedFilesToUploadStillCompletesTheConnection()
        {
            var uploads = new Collection<UnitInformation> { new UnitInformation("ENGINE-NOFILES", "VIN-NOFILES", UnitInformation.UnitStatus.Pending) };
            SOASecurity.LoginCredentials.BinarySecurityTokenValue = string.Empty;
            using (Answer<PasswordDialog>(dialog => LogOn(dialog, Password)))
            using (AnswerMessageBoxes(new List<string>()))
            {
                Assert.True(Run(Broker, new Collection<UnitInformation>(), uploads, new Progress()).Success);
            }

            Assert.False(Broker.InUse);
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithItsMessage()
        {
            var progress = new Progress();
            ClientConnectionCompleteEventArgs result = RunBroker("not the password", progress, new List<string>());
            Assert.False(result.Success);
            Assert.Equal("Server authentication failed.", progress.Message);
        }

        [Fact]
        public void AServerThatDoesNotAnswerIsReported()
        {
            NetworkSettings.GlobalInstance.DLBrokerPort = 9;
            var progress = new Progress();
            ClientConnectionCompleteEventArgs result = RunBroker(Password, progress, new List<string>());
            Assert.False(result.Success);
            Assert.StartsWith("Communications endpoint could not be found.", progress.Message);
        }

        /// <summary>
        /// The unit the engine belongs to, as the server answered for it: the settings uploaded and the firmware offered
        /// (by the Edex file where one came).
        /// </summary>
        private static void AssertUnit(Channel engine, string firmware)
        {
            ServerDataManager data = ServerDataManager.GlobalInstance;
            UnitInformation unit = data.GetUnitInformationByVehicleIdentity(SapiManager.GetVehicleIdentificationNumber(engine));
            Assert.NotNull(unit);
            Assert.Equal(SapiManager.GetEngineSerialNumber(engine), unit.EngineNumber);
            Assert.Contains(unit.SettingsInformation, settings => settings.Device == "MCM21T");
            Assert.True(unit.GetInformationForDevice("MCM21T").FirmwareOptionAvailable(data.GetFirmwareInformationForVersion(firmware)));
        }

        [Fact]
        public void ADepotConnectionUploadsAndUnpacksTheUnitPackage()
        {
            Channel engine;
            Record(out engine);
            var messages = new List<string>();
            ClientConnectionCompleteEventArgs result;
            using (ContainerHost host = new ContainerHost())
            using (AnswerMessageBoxes(messages))
            {
                // The setting picks the depot, as the host's branding allows; the server client reads it as it is made.
                NetworkSettings.GlobalInstance.UseDLBroker = false;
                ServerClient.ResetGlobalInstance();
                try
                {
                    result = Run(Depot, () => { ServerMenu(host, "&Connect to Server").PerformClick(); return true; });
                }
                finally
                {
                    NetworkSettings.GlobalInstance.UseDLBroker = true;
                    ServerClient.ResetGlobalInstance();
                }
            }

            Assert.True(result.Success, string.Join(", ", messages));
            Assert.Contains("TCM01T_R03.cff", ServerDataManager.GlobalInstance.FirmwareInformation.Cast<FirmwareInformation>().Select(f => f.FileName));
            Assert.Equal(3, ServerDataManager.GlobalInstance.CompatibilityTable.Version);
            AssertUnit(engine, "R09.00");
            // The depot's licence ends as it is granted.
            Assert.False(ServerRegistration.GlobalInstance.Valid);
        }

        [Fact]
        public void ATransferCancelledInTheProgressWindowStops()
        {
            Channel engine;
            Collection<UnitInformation> uploads = Record(out engine);
            SOASecurity.LoginCredentials.BinarySecurityTokenValue = string.Empty;
            Form progressWindow = null;
            ClientConnectionCompleteEventArgs result;
            using (Answer<PasswordDialog>(dialog =>
            {
                LogOn(dialog, Password);
                // The log-on is under way: the user cancels in the progress window.
                progressWindow = Application.OpenForms["UpdateDialog"];
                ((Button)progressWindow.CancelButton).PerformClick();
                return true;
            }))
            {
                result = Run(Broker, Request(engine), uploads, null);
            }

            Assert.False(result.Success);
            // Cancelled, the window closes (a failure would leave it open with its errors).
            Assert.True(TestForms.Pump(() => progressWindow.IsDisposed));
        }

        [Fact]
        public void TheToolLicenceTheServerDeliveredIsExported()
        {
            Assert.True(RunBroker(Password, new Progress(), new List<string>()).Success);
            string export = Path.Combine(Path.GetTempPath(), "LicenseInfo-" + Guid.NewGuid().ToString("N") + ".txt");
            filesMade.Add(export);
            using (ContainerHost host = new ContainerHost())
            using (Answer<Form>(form =>
            {
                // The save dialog (Mono draws its own): the file name typed, then Save.
                List<Control> controls = TestForms.Controls(form).ToList();
                Control name = controls.OfType<ComboBox>().SingleOrDefault(box => box.Text == "LicenseInfo.txt");
                if (name == null)
                {
                    return false;
                }

                name.Text = export;
                controls.OfType<Button>().Single(button => button.Text == "Save").PerformClick();
                return true;
            }))
            {
                ServerMenu(host, "Export License Information").PerformClick();
            }

            string text = File.ReadAllText(export);
            Assert.Contains("STANDIN-" + ApplicationInformation.ComputerId, text);
            Assert.Contains(ApplicationInformation.ComputerId, text);
            // The error the licence was refused with.
            Assert.Contains("-SIS0001", text);
        }

        [Fact]
        public void ACompatibilityCheckWarnsOfAMismatchedUnitWithTheSetsTheServerListed()
        {
            Channel engine;
            Collection<UnitInformation> uploads = Record(out engine);
            Assert.True(Run(Depot, Request(engine), uploads, new Progress()).Success);

            // Connected: the engine at R08.01 with the transmission at R02.00, a pair the server's table does not list.
            CompatibilityTable table = ServerDataManager.GlobalInstance.CompatibilityTable;
            Assert.False(table.IsCurrentSoftwareCompatible());
            Assert.True(table.IsCompatibleWithCurrentSoftware(new Software("MCM21T", "R09.00")));
            var target = new Software("TCM01T", "R03.00");
            Assert.False(table.IsCompatibleWithCurrentSoftware(target));
            using (var warning = new CompatibilityWarningDialog("The software is not compatible with the unit.", target, "Target"))
            {
                warning.AddCompatibilityInfo(table.CreateCompatibleList(target), "Compatible set {0}");
                ListView list = TestForms.Find<ListView>(warning);
                Assert.Equal(new[] { "Target", "Compatible set 1" }, list.Groups.Cast<ListViewGroup>().Select(g => g.Header));
                Assert.Equal(new[] { "MCM21T R09.00", "TCM01T R03.00" }, list.Groups[1].Items.Cast<ListViewItem>().Where(i => i.Text.Length > 0)
                    .Select(i => i.Text + " " + i.SubItems[3].Text));
            }
        }
    }
}
