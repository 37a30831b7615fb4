using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.Extensions;
using EvroRia.Extensions.FakeInstruments;
using EvroRia.Extensions.SharedProcedures;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// The samples in Data/Extensions (a fake instrument, a shared procedure) as their author writes them into
    /// ApplicationData/Extensions: as .extension files, compiled by the first start (the host's start-up step).
    /// </summary>
    public sealed class InstalledExtensions : IDisposable
    {
        public static readonly string TestDirectory = Path.GetDirectoryName(typeof(InstalledExtensions).Assembly.Location);

        public static readonly string Folder = Directories.DrumrollExtensions;

        public const string FakeInstruments = "EstimatedInstruments";

        public static readonly string SharedProcedures = Path.Combine("SharedProcedures", "EngineProcedures");

        public InstalledExtensions()
        {
            Install(FakeInstruments);
            Install(SharedProcedures);
            Start();
        }

        public void Dispose()
        {
            foreach (string name in new[] { FakeInstruments, SharedProcedures, "Broken", "Damaged" })
            {
                foreach (string extension in new[] { ".cs", ".extension", ".dll", ".dll.mdb", ".pdb" })
                {
                    File.Delete(Path.Combine(Folder, name + extension));
                }
            }

            // The sources the program compiled from.
            foreach (string source in Directory.GetFiles(Path.GetTempPath(), "EvroRia.Extensions.*.cs"))
            {
                File.Delete(source);
            }

            // The start listed the extensions among the program's components (the About dialog's groups).
            System.Collections.IDictionary groups = (System.Collections.IDictionary)typeof(CrashHandling.ComponentInformationGroups)
                .GetField("list", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            groups.Remove("Extensions");

            foreach (string folder in new[] { Path.Combine(Folder, "SharedProcedures"), Folder })
            {
                if (!Directory.EnumerateFileSystemEntries(folder).Any())
                {
                    Directory.Delete(folder);
                }
            }
        }

        /// <summary>The sample's source with the program's assemblies named where the tests have them.</summary>
        public static string Source(string sample)
        {
            // The program compiles references from its own folder; the tests' program folder is the runner's.
            return File.ReadAllText(Path.Combine(TestDirectory, "Data", "Extensions", sample + ".cs"))
                .Replace("<Reference>EvroRia.dll", "<Reference>" + Path.Combine(TestDirectory, "EvroRia.dll"))
                .Replace("<Reference>SapiLayer1.dll", "<Reference>" + Path.Combine(TestDirectory, "SapiLayer1.dll"));
        }

        /// <summary>Writes the source (the .cs form) as the .extension file the program reads, as its author does.</summary>
        public static string Install(string name, string source = null)
        {
            string path = Path.Combine(Folder, name + ".cs");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, source ?? Source(name));
            Signed(() => ExtensionLoader.Create(path).WriteExtension());
            File.Delete(path);
            return Path.ChangeExtension(path, ".extension");
        }

        /// <summary>
        /// The host's start-up step. AssemblyVersionCheck's domain takes the program's folder from the first domain,
        /// whose folder is here the runner's: for the start, the first domain's folder is the tests' (as the program's
        /// folder holds EvroRia.dll).
        /// </summary>
        public static void Start(Action step = null)
        {
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            string runner = setup.ApplicationBase;
            setup.ApplicationBase = TestDirectory;
            try
            {
                Signed(step ?? (() => ExtensionLibrary.UpdateExtensions(null)));
            }
            finally
            {
                setup.ApplicationBase = runner;
            }
        }

        /// <summary>
        /// Runs test with the samples installed and what 011 loads from them loaded anew, and loads it anew once they are
        /// gone again.
        /// </summary>
        public static void Loaded(Action test)
        {
            try
            {
                using (new InstalledExtensions())
                {
                    LoadAnew();
                    test();
                }
            }
            finally
            {
                LoadAnew();
            }
        }

        /// <summary>What 011 loads from the compiled extensions, loaded anew as at the program's start.</summary>
        public static void LoadAnew()
        {
            FakeInstrumentManager.GlobalInstance.Dispose();
            typeof(FakeInstrumentManager).GetField("globalInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(SharedProcedureBase).GetField("availableProcedures", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Runs the action on a thread of its own, where the strong-name check sees only signed callers, and back in
        /// the working folder it changes.
        /// </summary>
        private static void Signed(Action action)
        {
            Exception error = null;
            string current = Directory.GetCurrentDirectory();
            Thread thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            Directory.SetCurrentDirectory(current);
            Assert.Null(error);
        }
    }

    public class ExtensionTests : IClassFixture<InstalledExtensions>, IDisposable
    {
        private static string Library(string name)
        {
            return Path.Combine(InstalledExtensions.Folder, name + ".dll");
        }

        public void Dispose()
        {
            TestForms.CloseConnections();
        }

        [Fact]
        public void ExtensionsCompiledAtTheFirstStartAreLoadedAndNotCompiledAgainAtTheNext()
        {
            string fakeInstruments = Library(InstalledExtensions.FakeInstruments);
            DateTime compiled = File.GetLastWriteTimeUtc(fakeInstruments);
            Assert.Equal(typeof(ExtensionLibrary).Assembly.GetName().Version, AssemblyName.GetAssemblyName(fakeInstruments).Version);
            Assert.True(File.Exists(Library(InstalledExtensions.SharedProcedures)));

            InstalledExtensions.Start();
            Assert.Equal(compiled, File.GetLastWriteTimeUtc(fakeInstruments));

            InstalledExtensions.LoadAnew();
            Assert.Contains(new Qualifier(QualifierTypes.FakeInstrument, FakeInstrumentManager.FakeEcuName, "Oil_Coolant_Temperature_Difference"),
                FakeInstrumentManager.GlobalInstance.FakeInstrumentQualifiers);
            using (SharedProcedureBase fastIdle = SharedProcedureBase.AvailableProcedures["SP_FastIdle"])
            {
                Assert.IsType<StartStopServiceSharedProcedure>(fastIdle);
                Assert.Equal("Fast Idle", fastIdle.Name);
            }
        }

        [Fact]
        public void TheHostsStartUpStepCompilesTheExtensionsShowingItsProgress()
        {
            string library = Library(InstalledExtensions.FakeInstruments);
            File.Delete(library);

            InstalledExtensions.Start(ContainerApplication.StartupProgressForm.UpdateExtensions);

            Assert.True(File.Exists(library));
        }

        [Fact]
        public void AnExtensionWhoseSourceChangedIsCompiledAgain()
        {
            string library = Library(InstalledExtensions.FakeInstruments);
            DateTime compiled = File.GetLastWriteTimeUtc(library);
            InstalledExtensions.Install(InstalledExtensions.FakeInstruments,
                InstalledExtensions.Source(InstalledExtensions.FakeInstruments).Replace("Oil_Coolant_Temperature_Difference", "Oil_Coolant_Difference"));

            InstalledExtensions.Start();

            Assert.NotEqual(compiled, File.GetLastWriteTimeUtc(library));
            Assert.NotNull(Assembly.Load(File.ReadAllBytes(library)).GetType("EstimatedInstrumentFactory"));
            InstalledExtensions.Install(InstalledExtensions.FakeInstruments);
            InstalledExtensions.Start();
        }

        [Fact]
        public void AnExtensionWhoseSourceOnlyWarnsIsCompiledAndLoaded()
        {
            InstalledExtensions.Install(InstalledExtensions.FakeInstruments,
                InstalledExtensions.Source(InstalledExtensions.FakeInstruments) + Environment.NewLine + "#warning To be estimated better" + Environment.NewLine);
            List<StatusMessage> reported = new List<StatusMessage>();
            EventHandler<MessageEventArgs> report = (sender, e) => reported.Add(e.Message);
            StatusLog.NewMessage += report;
            try
            {
                InstalledExtensions.Start();
                InstalledExtensions.LoadAnew();
                Assert.Contains(new Qualifier(QualifierTypes.FakeInstrument, FakeInstrumentManager.FakeEcuName, "Oil_Coolant_Temperature_Difference"),
                    FakeInstrumentManager.GlobalInstance.FakeInstrumentQualifiers);
            }
            finally
            {
                StatusLog.NewMessage -= report;
                InstalledExtensions.Install(InstalledExtensions.FakeInstruments);
                InstalledExtensions.Start();
            }

            Assert.DoesNotContain(reported, m => m.MessageType == StatusMessageType.Error && m.Text.Contains(InstalledExtensions.FakeInstruments));
        }

        [Fact]
        public void ABrokenExtensionIsReportedAndTheOthersStillCompile()
        {
            // Written as a plain .extension (which the program reads too): its source does not compile.
            string broken = Path.Combine(InstalledExtensions.Folder, "Broken.extension");
            string source = "public class Broken : IUnknownFactory { }";
            File.WriteAllText(broken, "<ExtensionLibrary><FileInfo><Version>1</Version></FileInfo><References /><Source>"
                + BitConverter.ToString(Encoding.UTF8.GetBytes(source)).Replace("-", string.Empty) + "</Source></ExtensionLibrary>");
            // And one damaged: not the XML it should be.
            string damaged = Path.Combine(InstalledExtensions.Folder, "Damaged.extension");
            File.WriteAllText(damaged, "<ExtensionLibrary><FileInfo>");
            string sharedProcedures = Library(InstalledExtensions.SharedProcedures);
            File.Delete(sharedProcedures);
            List<StatusMessage> reported = new List<StatusMessage>();
            EventHandler<MessageEventArgs> report = (sender, e) => reported.Add(e.Message);
            StatusLog.NewMessage += report;
            try
            {
                InstalledExtensions.Start();
            }
            finally
            {
                StatusLog.NewMessage -= report;
            }

            Assert.False(File.Exists(Path.ChangeExtension(broken, ".dll")));
            Assert.Contains(reported, m => m.MessageType == StatusMessageType.Error && m.Text.Contains("IUnknownFactory"));
            Assert.Contains(reported, m => m.MessageType == StatusMessageType.Fatal);
            Assert.True(File.Exists(sharedProcedures));
        }

        [Fact]
        public void TheExtensionsFakeInstrumentComputesFromTheVehiclesInstruments()
        {
            InstalledExtensions.LoadAnew();
            SapiManager.GlobalInstance.RefreshAutoConnect();
            Instrument oil = Sample("TCM01T", "DT_Transmission_Oil_Temperature");
            Instrument coolant = Sample("MCM21T", "DT_AS014_Coolant_Temperature");

            DataItem difference = DataItem.Create(new Qualifier(QualifierTypes.FakeInstrument, FakeInstrumentManager.FakeEcuName, "Oil_Coolant_Temperature_Difference"),
                SapiManager.GlobalInstance.ActiveChannels);

            Assert.Equal((double)oil.InstrumentValues.Current.Value - (double)coolant.InstrumentValues.Current.Value, (double)difference.RawValue, 6);
            Assert.Equal("degC", difference.RawUnits);

            // The other kinds an extension builds from: a percentage of one instrument's value on another's.
            PercentageFakeInstrument share = PercentageFakeInstrument.Create("Oil on Coolant", "Oil_On_Coolant",
                new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS014_Coolant_Temperature"),
                new Qualifier(QualifierTypes.Instrument, "TCM01T", "DT_Transmission_Oil_Temperature"), SapiManager.GlobalInstance.ActiveChannels);
            Assert.Equal((double)oil.InstrumentValues.Current.Value * 100 / (double)coolant.InstrumentValues.Current.Value, (double)share.Value, 6);
            Assert.Null(PercentageFakeInstrument.Create("Oil on Speed", "Oil_On_Speed",
                new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS010_Engine_Speed"),
                new Qualifier(QualifierTypes.Instrument, "TCM01T", "DT_Transmission_Oil_Temperature"), SapiManager.GlobalInstance.ActiveChannels));
        }

        [Fact]
        public void TheExtensionsProcedureIsStartedAndStoppedFromItsDropDownAndButtons()
        {
            InstalledExtensions.LoadAnew();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
            try
            {
                SapiManager.GlobalInstance.RefreshAutoConnect();
                using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
                using (SharedProcedureIntegrationComponent integration = new SharedProcedureIntegrationComponent())
                {
                    SharedProcedureSelection selection = new SharedProcedureSelection();
                    System.Windows.Forms.Button startStop = new System.Windows.Forms.Button();
                    System.Windows.Forms.Label status = new System.Windows.Forms.Label();
                    Windows.Forms.Diagnostics.Panels.Instruments.Checkmark canStart = new Windows.Forms.Diagnostics.Panels.Instruments.Checkmark();
                    form.Controls.AddRange(new System.Windows.Forms.Control[] { selection, startStop, status, canStart });
                    form.Show();
                    selection.SharedProcedureQualifiers = new Utilities.SubjectCollection(new[] { "SP_FastIdle" });
                    integration.ProcedureStatusMessageTarget = status;
                    integration.ProcedureStatusStateTarget = canStart;
                    integration.StartStopButton = startStop;
                    integration.ProceduresDropDown = selection;

                    Assert.Equal("Fast Idle", selection.SelectedProcedure.Name);
                    Assert.True(startStop.Enabled);
                    Assert.Equal("Start", startStop.Text);
                    Assert.StartsWith("Fast Idle", status.Text);
                    Assert.True(canStart.Checked);

                    startStop.PerformClick();
                    Assert.True(TestForms.Pump(() => selection.SelectedProcedure.State == State.Started && startStop.Text == "Stop"));
                    Assert.Equal(1200.0, Convert.ToDouble(SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T").Services["RT_Set_Engine_Speed"].OutputValues[0].Value));

                    startStop.PerformClick();
                    Assert.True(TestForms.Pump(() => selection.SelectedProcedure.State == State.Stopped && startStop.Text == "Start"));
                }
            }
            finally
            {
                TestForms.CloseConnections();
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Samples the instrument once, then leaves its value as it is.</summary>
        private static Instrument Sample(string ecu, string qualifier)
        {
            Instrument instrument = SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == ecu).Instruments[qualifier];
            using (ManualResetEventSlim sampled = new ManualResetEventSlim())
            {
                InstrumentUpdateEventHandler handler = (sender, e) => sampled.Set();
                instrument.InstrumentUpdateEvent += handler;
                instrument.Marked = true;
                Assert.True(sampled.Wait(TimeSpan.FromSeconds(10)));
                instrument.Marked = false;
                instrument.InstrumentUpdateEvent -= handler;
            }

            Thread.Sleep(200);
            return instrument;
        }
    }
}

namespace EvroRia.Tests
{
    using System.Windows.Forms;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

    /// <summary>
    /// Each kind of shared procedure (006) run against the stand-in's services. As in the program, the channels are
    /// connected on a thread with a Windows Forms synchronization context, where their events and the procedures'
    /// timers arrive while the test pumps messages.
    /// </summary>
    public class SharedProcedureTests : IDisposable
    {
        private readonly SynchronizationContext previous = SynchronizationContext.Current;

        public SharedProcedureTests()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            SapiManager.GlobalInstance.RefreshAutoConnect();
        }

        public void Dispose()
        {
            TestForms.CloseConnections();
            SynchronizationContext.SetSynchronizationContext(previous);
        }

        private static Service Service(string qualifier)
        {
            return SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T").Services[qualifier];
        }

        private static ServiceCall Call(string qualifier, params string[] inputs)
        {
            return new ServiceCall("MCM21T", qualifier, inputs);
        }

        /// <summary>What a run of a procedure reported.</summary>
        private sealed class Run
        {
            public PassFailResultEventArgs Started;
            public PassFailResultEventArgs Stopped;
        }

        /// <summary>Starts the procedure and waits until it has left Starting.</summary>
        private static Run Start(SharedProcedureBase procedure)
        {
            Run run = new Run();
            procedure.StartComplete += (sender, e) => run.Started = e;
            procedure.StopComplete += (sender, e) => run.Stopped = e;
            procedure.Start();
            Assert.True(TestForms.Pump(() => procedure.State != State.Starting));
            return run;
        }

        /// <summary>Waits until the procedure has stopped (stopping it first if asked); gives its StopComplete.</summary>
        private static PassFailResultEventArgs Stopped(SharedProcedureBase procedure, Run run, bool stop)
        {
            if (stop)
            {
                procedure.Stop();
            }

            Assert.True(TestForms.Pump(() => run.Stopped != null && procedure.State == State.Stopped));
            return run.Stopped;
        }

        [Fact]
        public void ASingleServiceRunsItsServiceAndPasses()
        {
            using (SingleServiceSharedProcedure procedure = new SingleServiceSharedProcedure("Cutout", "SP_Cutout", Call("RT_Cylinder_Cutout", "Cylinder=2"), false))
            {
                SingleServiceResultEventArgs service = null;
                procedure.ServiceComplete += (sender, e) => service = e;

                Assert.Equal(Result.Pass, Start(procedure).Started.Result);
                Assert.Equal(State.Stopped, procedure.State);
                Assert.Equal(2.0, Convert.ToDouble(service.Service.OutputValues[0].Value));
            }
        }

        [Fact]
        public void ASingleServiceWhoseServiceIsRefusedFails()
        {
            using (SingleServiceSharedProcedure procedure = new SingleServiceSharedProcedure("Speed", "SP_Speed", Call("RT_Set_Engine_Speed", "Speed=3000"), true))
            {
                PassFailResultEventArgs result = Start(procedure).Started;

                Assert.Equal(Result.Fail, result.Result);
                Assert.Equal(0x31, ((CaesarException)result.Exception).NegativeResponseCode);
                Assert.Equal(State.Stopped, procedure.State);
                Assert.True(procedure.CanStart);
            }
        }

        [Fact]
        public void AStartStopServiceStartsThenStopsOnRequest()
        {
            using (StartStopServiceSharedProcedure procedure = new StartStopServiceSharedProcedure("Fast Idle", "SP_FastIdle",
                Call("RT_Set_Engine_Speed", "Speed=1200", "Hold=1"), Call("RT_Cancel_Engine_Speed")))
            {
                Run run = Start(procedure);
                Assert.Equal(Result.Pass, run.Started.Result);
                Assert.Equal(State.Started, procedure.State);
                Assert.Equal(1200.0, Convert.ToDouble(Service("RT_Set_Engine_Speed").OutputValues[0].Value));
                Assert.True(procedure.CanStop);

                Assert.Equal(Result.Pass, Stopped(procedure, run, true).Result);
            }
        }

        [Fact]
        public void AStartMonitorStopServiceMonitorsUntilItsGradientIsOkThenStops()
        {
            using (StartMonitorStopServiceSharedProcedure procedure = new StartMonitorStopServiceSharedProcedure("Oil Check", "SP_OilCheck",
                Call("RT_Set_Engine_Speed", "Speed=1200", "Hold=1"), Call("RT_Read_Oil_Pressure_kPa_to_psi"), Call("RT_Cancel_Engine_Speed"),
                50, Gradient.FromString("(Default),(30,Ok)"), false, null, true))
            {
                List<string> progress = new List<string>();
                procedure.ProgressReport += (sender, e) => progress.Add(e.Message);

                Run run = Start(procedure);
                Assert.Equal(Result.Pass, run.Started.Result);
                Assert.Equal(Result.Pass, Stopped(procedure, run, false).Result);
                Assert.Equal(Result.Pass, procedure.Result);
                Assert.Equal(ResultSource.FromStartCompleteThenStopComplete, procedure.ResultSource);
                Assert.Contains("Operation stopped.", progress);
            }
        }

        [Fact]
        public void AProcedureCreatorComponentOffersItsProcedureWhileItExists()
        {
            using (SharedProcedureCreatorComponent creator = new SharedProcedureCreatorComponent())
            {
                // As a form's generated code sets it up (SharedProcedureCreatorComponentCodeDomSerializer).
                creator.Suspend();
                creator.Name = "Oil Check";
                creator.Qualifier = "SP_PanelOilCheck";
                creator.StartCall = Call("RT_Set_Engine_Speed", "Speed=1200", "Hold=1");
                creator.MonitorCall = Call("RT_Read_Oil_Pressure_kPa_to_psi");
                creator.StopCall = Call("RT_Cancel_Engine_Speed");
                creator.MonitorInterval = 50;
                creator.MonitorGradient = Gradient.FromString("(Default),(30,Ok)");
                creator.Resume();
                MonitorServiceResultEventArgs monitored = null;
                creator.MonitorServiceComplete += (sender, e) => monitored = e;

                using (SharedProcedureBase procedure = SharedProcedureBase.AvailableProcedures["SP_PanelOilCheck"])
                {
                    Assert.Equal("Oil Check", procedure.Name);
                    Run run = Start(procedure);
                    Assert.Equal(Result.Pass, Stopped(procedure, run, false).Result);
                    Assert.Equal(MonitorAction.Stop, monitored.Action);
                }
            }

            Assert.DoesNotContain("SP_PanelOilCheck", SharedProcedureBase.AvailableProcedures.Qualifiers);
        }

        [Fact]
        public void TheSelectionsProceduresAreChosenInItsEditorFromTheAvailableOnes()
        {
            using (SharedProcedureCreatorComponent creator = new SharedProcedureCreatorComponent { Qualifier = "SP_PanelOilCheck" })
            using (SharedProcedureSelection selection = new SharedProcedureSelection())
            {
                string[] offered = null;
                EditorService editing = new EditorService(selection, "SharedProcedureQualifiers", null, dropDown =>
                {
                    CheckedListBox list = TestForms.Find<CheckedListBox>(dropDown);
                    offered = list.Items.Cast<string>().ToArray();
                    list.SetItemChecked(list.Items.IndexOf("SP_PanelOilCheck"), true);
                });

                System.Drawing.Design.UITypeEditor editor = (System.Drawing.Design.UITypeEditor)editing.PropertyDescriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor));
                object chosen = editor.EditValue(editing, editing, selection.SharedProcedureQualifiers);

                Assert.Contains("SP_PanelOilCheck", offered);
                Assert.Equal(new[] { "SP_PanelOilCheck" }, (IEnumerable<string>)chosen);
            }
        }

        [Fact]
        public void AStartServiceMonitorDataItemPassesWhenTheInstrumentReachesItsGradient()
        {
            // The procedure follows its instrument and doesn't mark it, as when no panel shows it.
            Qualifier engineSpeed = new Qualifier(QualifierTypes.Instrument, "MCM21T", "DT_AS010_Engine_Speed");
            Assert.False(SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T").Instruments[engineSpeed.Name].Marked);
            using (StartServiceMonitorDataItemSharedProcedure procedure = new StartServiceMonitorDataItemSharedProcedure("Speed Check", "SP_SpeedCheck",
                Call("RT_Set_Engine_Speed", "Speed=1200"), engineSpeed, 5000, Gradient.FromString("(Default),(500,Ok)"), null, false))
            {
                Run run = Start(procedure);
                Assert.Equal(Result.Pass, run.Started.Result);
                Assert.Equal(Result.Pass, Stopped(procedure, run, false).Result);
            }
        }

        [Fact]
        public void ASequencedProcedureStartsItsProceduresInTurn()
        {
            using (SequencedSharedProcedure procedure = new SequencedSharedProcedure("Cutouts", "SP_Cutouts", true, new SharedProcedureBase[]
                {
                    new SingleServiceSharedProcedure("Cutout 3", "SP_Cutout3", Call("RT_Cylinder_Cutout", "Cylinder=3"), false),
                    new SingleServiceSharedProcedure("Cutout 4", "SP_Cutout4", Call("RT_Cylinder_Cutout", "Cylinder=4"), false)
                }))
            {
                Assert.Equal(Result.Pass, Start(procedure).Started.Result);
                Assert.Equal(State.Started, procedure.State);
                Assert.Equal(4.0, Convert.ToDouble(Service("RT_Cylinder_Cutout").OutputValues[0].Value));
            }
        }

        [Fact]
        public void ASequencedProcedureWithAChildThatFailsToStartDoesNotPassAndStartsAgainFromItsFirstChild()
        {
            // Synchronously: the refused first child fails the sequence, though the second one passes.
            using (SequencedSharedProcedure procedure = new SequencedSharedProcedure("Speed", "SP_SpeedCutout", false, new SharedProcedureBase[]
                {
                    new SingleServiceSharedProcedure("Speed", "SP_Speed", Call("RT_Set_Engine_Speed", "Speed=3000"), true),
                    new SingleServiceSharedProcedure("Cutout 3", "SP_Cutout3", Call("RT_Cylinder_Cutout", "Cylinder=3"), true)
                }))
            {
                Assert.Null(Start(procedure).Started);
                Assert.Equal(State.Stopped, procedure.State);
            }

            // In turn: after the second child fails, a new run starts with the first one again.
            SharedProcedureBase first = new SingleServiceSharedProcedure("Cutout 3", "SP_Cutout3", Call("RT_Cylinder_Cutout", "Cylinder=3"), true);
            int firstStarts = 0;
            first.StartComplete += (sender, e) => firstStarts++;
            using (SequencedSharedProcedure procedure = new SequencedSharedProcedure("Cutout", "SP_CutoutSpeed", true, new SharedProcedureBase[]
                {
                    first,
                    new SingleServiceSharedProcedure("Speed", "SP_Speed", Call("RT_Set_Engine_Speed", "Speed=3000"), true)
                }))
            {
                Start(procedure);
                Start(procedure);
                Assert.Equal(2, firstStarts);
            }
        }

        /// <summary>A procedure whose start and stop complete within the call.</summary>
        private sealed class StopsAtOnce : SharedProcedureBase
        {
            public StopsAtOnce() : base("At once", "SP_AtOnce") { }

            public override bool CanStop
            {
                get { return State == State.Started; }
            }

            protected override void UpdateReferences() { }

            protected override void StartInternal()
            {
                State = State.Started;
                OnStartComplete(new PassFailResultEventArgs(Result.Pass, null));
            }

            protected override void StopInternal()
            {
                State = State.Stopped;
                OnStopComplete(new PassFailResultEventArgs(Result.Pass, null));
            }
        }

        [Fact]
        public void ASequencedProcedureStopsWhenItsLastChildrenCannotStop()
        {
            using (SequencedSharedProcedure procedure = new SequencedSharedProcedure("Cutout", "SP_AtOnceCutout", false, new SharedProcedureBase[]
                {
                    new StopsAtOnce(),
                    new SingleServiceSharedProcedure("Cutout 3", "SP_Cutout3", Call("RT_Cylinder_Cutout", "Cylinder=3"), true)
                }))
            {
                Run run = Start(procedure);
                Assert.Equal(Result.Pass, run.Started.Result);
                Assert.Equal(Result.Pass, Stopped(procedure, run, true).Result);
            }
        }

        [Fact]
        public void ALinearSequencedProcedureRunsEachProcedureToItsEndAndPasses()
        {
            List<string> ran = new List<string>();
            SharedProcedureBase[] steps =
            {
                new StartStopServiceSharedProcedure("Fast Idle", "SP_FastIdle", Call("RT_Set_Engine_Speed", "Speed=1200", "Hold=1"), Call("RT_Cancel_Engine_Speed"), true, null),
                new SingleServiceSharedProcedure("Cutout 5", "SP_Cutout5", Call("RT_Cylinder_Cutout", "Cylinder=5"), false)
            };
            foreach (SharedProcedureBase step in steps)
            {
                step.StartComplete += (sender, e) => ran.Add(((SharedProcedureBase)sender).Name);
            }

            using (LinearSequencedSharedProcedure procedure = new LinearSequencedSharedProcedure("Check", "SP_Check", steps, null, true))
            {
                Run run = Start(procedure);
                Assert.Null(run.Started.Exception);
                Assert.Equal(Result.Pass, Stopped(procedure, run, false).Result);
                Assert.Equal(new[] { "Fast Idle", "Cutout 5" }, ran);
            }
        }
    }
}
