using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.ContainerApplication;
using EvroRia.Common.Status;
using EvroRia.CrashHandling;
using EvroRia.Design;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using EvroRia.Windows.Forms;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;
using EvroRia.Windows.Forms.Diagnostics.Panels.Parameters;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// The sample panels in Data/Panels as their author imports them (.panel.txt) and installs them (.panel) into the
    /// views' tab folders; the views compile them when the host opens them.
    /// </summary>
    internal sealed class InstalledPanels : IDisposable
    {
        public static readonly string TestDirectory = Path.GetDirectoryName(typeof(InstalledPanels).Assembly.Location);

        private readonly List<string> folders = new List<string>();

        /// <summary>
        /// Installs the samples into the folders of the host's three views and has the host make those views anew, as the
        /// views read their panels when made (the host and its views stay for the run, as in the program); on Dispose
        /// the views are dropped again, so that no other test meets these panels.
        /// </summary>
        public static InstalledPanels InHost(ContainerHost host)
        {
            InstalledPanels panels = new InstalledPanels();
            panels.host = host;
            panels.Install(Directories.InstrumentTabs, "Engine");
            panels.Install(Directories.InstrumentTabs, "BatteryDialog");
            panels.Install(Directories.InstrumentTabs, "FanControl");
            panels.Install(Directories.ServiceRoutineTabs, "EngineRoutines");
            panels.Install(Directories.InputOutputControlTabs, "EngineOutputs");
            panels.DropViews();
            return panels;
        }

        private ContainerHost host;

        private void DropViews()
        {
            Dictionary<IPlace, Control> views = (Dictionary<IPlace, Control>)typeof(ContainerForm).GetField("views", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Form);
            foreach (IPlace place in views.Keys.Where(p => p.Identifier == PanelIdentifier.Instruments || p.Identifier == PanelIdentifier.ServiceRoutines || p.Identifier == PanelIdentifier.InputOutputControl).ToList())
            {
                Control view = views[place];
                views.Remove(place);
                view.Dispose();
            }
        }

        public static PanelFile Import(string sample)
        {
            return PanelFile.Import(Path.Combine(TestDirectory, "Data", "Panels", sample + ".panel.txt"));
        }

        /// <summary>Imports the sample, changed by change where given, and installs it as the view's panel file.</summary>
        public PanelFile Install(string folder, string sample, Func<string, string> change = null)
        {
            PanelFile panel;
            if (change == null)
            {
                panel = Import(sample);
            }
            else
            {
                string changed = Path.Combine(Path.GetTempPath(), sample + ".panel.txt");
                File.WriteAllText(changed, change(File.ReadAllText(Path.Combine(TestDirectory, "Data", "Panels", sample + ".panel.txt"))));
                panel = PanelFile.Import(changed);
                File.Delete(changed);
            }

            Directory.CreateDirectory(folder);
            folders.Add(folder);
            panel.Serialize(Path.Combine(folder, sample + ".panel"));
            return panel;
        }

        public void Dispose()
        {
            if (host != null)
            {
                DropViews();
            }

            foreach (string folder in folders.Distinct().Where(Directory.Exists))
            {
                Directory.Delete(folder, true);
            }

        }
    }

    public class PanelTests : IDisposable
    {
        public PanelTests()
        {
            // The component information is made at the program's start, with the program's branding; the views add
            // their groups to it, here behind the host's borrowed branding.
            Assert.NotNull(ComponentInformationGroups.GlobalInstance);
        }

        public void Dispose()
        {
            TestForms.CloseConnections();
        }

        private static CustomPanel ShownPanel(Control view, string displayName)
        {
            TabControl tabs = view.Controls.OfType<TabControl>().Single();
            TabPage page = tabs.TabPages.Cast<TabPage>().Single(p => p.Text == displayName);
            tabs.SelectedTab = page;
            Application.DoEvents();
            return page.Controls.OfType<CustomPanel>().Single();
        }

        /// <summary>
        /// Connects the stand-in's engine as the program does, from the window thread: the channels raise their events
        /// there (the tests pump it), not on their own threads.
        /// </summary>
        private static Channel Connect()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                SapiManager.GlobalInstance.RefreshAutoConnect();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            return SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T");
        }

        /// <summary>Closes the connections while the panels still listen, and lets them hear it.</summary>
        private static void Leave()
        {
            TestForms.CloseConnections();
            Drain();
        }

        /// <summary>Lets the window thread handle what the channels posted to it.</summary>
        private static void Drain()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Closes the last window that appears with the title, after looking at it; the answer is what look saw.</summary>
        private static System.Windows.Forms.Timer Close<T>(string title, Func<Form, T> look, T[] seen)
        {
            return TestForms.Answering(title, window =>
            {
                seen[0] = look(window);
                window.Close();
            });
        }

        /// <summary>Does the work of one of the panels' commands, as its progress form does once the destination is chosen.</summary>
        private static void RunCommand(string command, string destination)
        {
            Type type = typeof(PanelBase).GetNestedType(command, BindingFlags.NonPublic);
            MethodInfo work = type.GetMethod("DoWorkAction", BindingFlags.NonPublic | BindingFlags.Static);
            Exception error = null;
            using (BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true })
            {
                // On a thread of its own, as the progress form's worker runs it: only the program's code on the stack.
                Thread thread = new Thread(() =>
                {
                    try { work.Invoke(null, new object[] { worker, new DoWorkEventArgs(destination) }); }
                    catch (TargetInvocationException e) { error = e.InnerException; }
                });
                thread.Start();
                thread.Join();
            }

            Assert.Null(error);
        }

        private static T Control<T>(Control panel, string name) where T : Control
        {
            return (T)panel.Controls[name];
        }

        /// <summary>Clicks the button of a run-service, run-services or shared-procedure control.</summary>
        private static void Run(Control control)
        {
            Button button = TestForms.Find<Button>(control);
            Assert.True(TestForms.Pump(() => button.Enabled));
            button.PerformClick();
        }

        [Fact]
        public void EachViewIsListedAndShowsItsSamplePanelCompiled()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                Assert.Contains(PanelIdentifier.Instruments, host.Form.PlacesBar.Places.Select(p => p.Identifier));
                CustomPanel engine = ShownPanel(host.Open(PanelIdentifier.Instruments), "Engine");
                Assert.Equal(new[] { "BarInstrument", "DialInstrument", "DigitalReadoutInstrument", "LedInstrument", "ChartInstrument", "ReadinessControl", "Scratchpad" },
                    engine.Controls.Cast<Control>().Select(c => c.GetType().Name));
                CustomPanel routines = ShownPanel(host.Open(PanelIdentifier.ServiceRoutines), "Engine Routines");
                Assert.Equal(8, routines.Controls.Count);
                CustomPanel outputs = ShownPanel(host.Open(PanelIdentifier.InputOutputControl), "Engine Outputs");
                Assert.IsType<InputOutputControl>(outputs.Controls[0]);
            }
        }

        [Fact]
        public void AnInstrumentShowsTheStandInsValueWithItsUnit()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                CustomPanel engine = ShownPanel(host.Open(PanelIdentifier.Instruments), "Engine");
                DigitalReadoutInstrument readout = Control<DigitalReadoutInstrument>(engine, "readoutVehicleSpeed");
                Connect();
                ScalingLabel value = TestForms.Find<ScalingLabel>(readout);
                Assert.True(TestForms.Pump(() =>
                {
                    readout.Invalidate();
                    return !string.IsNullOrEmpty(value.Text);
                }));
                Assert.InRange(double.Parse(value.Text, System.Globalization.CultureInfo.CurrentCulture), 0, 90);
                Assert.Equal("km/h", readout.DataItem.RawUnits);
                Assert.Equal(readout.DataItem.Units, readout.Unit);
                Assert.NotEmpty(readout.Unit);
                Leave();
            }
        }

        [Fact]
        public void TheReadinessControlShowsTheEnginesMonitorThroughTheExtensionsReadinessInstrument()
        {
            InstalledExtensions.Loaded(() =>
            {
                using (ContainerHost host = new ContainerHost())
                using (InstalledPanels.InHost(host))
                {
                    CustomPanel engine = ShownPanel(host.Open(PanelIdentifier.Instruments), "Engine");
                    ReadinessControl readiness = Control<ReadinessControl>(engine, "readiness");
                    Connect();
                    Assert.True(TestForms.Pump(() => readiness.DisplayedReadinessDataItems.Any()));
                    // Supported, not incomplete, enabled and not incomplete this cycle: ready.
                    Assert.Equal("Ready", readiness.DisplayedReadinessDataItems.Single().Value);
                    ScalingLabel catalyst = (ScalingLabel)readiness.Controls.Find("labelReadiness_MCM21T_Catalyst", true).Single();
                    Assert.Equal("Catalyst", catalyst.Text);
                    // Painted in the theme's colours of a ready state.
                    Assert.Equal(ValueState.ReadyCompleted, catalyst.RepresentedState);
                    Assert.Equal(Windows.Forms.Themed.ThemeProvider.GlobalInstance.ActiveTheme.OkBackgroundColor, Windows.Forms.Themed.ThemeProvider.GlobalInstance.ActiveTheme.GetStateBackColor(catalyst.RepresentedState));

                    // One not placed yet takes up the channels of a log file opened meanwhile.
                    SapiManager.GlobalInstance.CloseAllConnections();
                    using (ReadinessControl unplaced = new ReadinessControl())
                    {
                        LogFile log = SapiManager.GlobalInstance.LoadLogFile(SapiManager.GlobalInstance.CurrentLogFileInformation.LogFilePath);
                        try
                        {
                            Assert.Equal("Ready", unplaced.DisplayedReadinessDataItems.Single().Value);
                        }
                        finally
                        {
                            log.Close();
                        }
                    }

                    Leave();
                }
            });
        }

        [Fact]
        public void ABarShowsItsTitleAScaleAlongTheBarAndItsReadout()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                BarInstrument bar = Control<BarInstrument>(ShownPanel(host.Open(PanelIdentifier.Instruments), "Engine"), "barCoolant");
                Connect();
                ScalingLabel readout = TestForms.Find<ScalingLabel>(bar);
                Assert.True(TestForms.Pump(() => !string.IsNullOrEmpty(readout.Text)));
                Application.DoEvents();
                Assert.True(readout.Width > 0);

                // The scale of a horizontal bar runs along it.
                BarControl control = TestForms.Find<BarControl>(bar);
                System.Drawing.Rectangle scale = ((BarAxisControl)typeof(BarControl).GetField("axis", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control)).TickMarkRect;
                Assert.True(scale.Width > scale.Height, scale.ToString());

                // The title strip draws its text: dark pixels on its light background.
                InstrumentTitle title = bar.InstrumentTitle;
                using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(title.Width, title.Height))
                {
                    using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(image))
                    {
                        typeof(Control).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(title, new object[] { new PaintEventArgs(graphics, title.ClientRectangle) });
                    }

                    Assert.Contains(Enumerable.Range(0, image.Width / 2), x => Enumerable.Range(0, image.Height).Any(y => image.GetPixel(x, y).GetBrightness() < 0.3));
                }

                Leave();
            }
        }

        [Fact]
        public void AServiceButtonRunsItsServiceOnTheStandIn()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                CustomPanel routines = ShownPanel(host.Open(PanelIdentifier.ServiceRoutines), "Engine Routines");
                Channel channel = Connect();
                Service cutout = channel.Services["RT_Cylinder_Cutout"];
                bool done = false;
                cutout.ServiceCompleteEvent += (sender, e) => done = true;
                RunServiceButton button = Control<RunServiceButton>(routines, "runCutout");
                Run(button);
                Assert.True(TestForms.Pump(() => done));
                Assert.Equal(3, Convert.ToInt32(cutout.OutputValues[0].Value));

                // A call naming an input the service doesn't have fails, and the button shows it.
                button.ServiceCall = new ServiceCall("MCM21T", "RT_Cylinder_Cutout", new[] { "Cylindre=2" });
                Exception failure = null;
                button.ServiceComplete += (sender, e) => failure = e.Exception;
                Run(button);
                Assert.True(TestForms.Pump(() => failure != null));
                Assert.Equal(EvroRia.Extensions.SharedProcedures.Result.Fail, button.Result);

                // Disposed while their call runs (the panel closing), the buttons let go of it.
                foreach (RunSharedProcedureButtonBase busy in new RunSharedProcedureButtonBase[] { button, Control<RunServicesButton>(routines, "runSpeedCheck") })
                {
                    Run(busy);
                    Assert.True(busy.IsBusy);
                    busy.Dispose();
                }

                Leave();
            }
        }

        [Fact]
        public void AnOutputIsControlledAndReleasedOnTheStandIn()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                InputOutputControl outputs = (InputOutputControl)ShownPanel(host.Open(PanelIdentifier.InputOutputControl), "Engine Outputs").Controls[0];
                Connect();
                ListViewEx list = TestForms.Find<ListViewEx>(outputs);
                Func<string, InputOutputItem> item = name => list.Items.OfType<InputOutputItem>().SingleOrDefault(i => i.Text == name);
                Assert.True(TestForms.Pump(() => list.Items.OfType<InputOutputItem>().Count() == 4 && item("(IOC) Turbo Vanes").SubItems[1].Text == "0"));
                Assert.Equal(new[] { "Actuators", "(IOC) EGR Valve", "(IOC) Turbo Vanes", "Relays", "(IOC) Fan Clutch", "(IOC) Starter Lockout" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

                // A relay is switched on for the duration, then released.
                item("(IOC) Fan Clutch").Selected = true;
                Control<Button>(ShownTab(outputs, "digitalTabPage"), "onButton").PerformClick();
                Assert.True(TestForms.Pump(() => item("(IOC) Fan Clutch").SubItems[1].Text == "On"));
                Assert.Equal("Off", item("(IOC) Starter Lockout").SubItems[1].Text);
                Find<Button>(outputs, "stopButton").PerformClick();
                Assert.True(TestForms.Pump(() => item("(IOC) Fan Clutch").SubItems[1].Text == "Off"));

                // An actuator, which takes no duration, is set to the slider's percentage with its unit.
                item("(IOC) EGR Valve").Selected = true;
                TabPage analog = ShownTab(outputs, "analogTabPage");
                Control<TrackBar>(analog, "percentTrackBar").Value = 40;
                Control<Button>(analog, "analogSetTo").PerformClick();
                Assert.True(TestForms.Pump(() => item("(IOC) EGR Valve").SubItems[1].Text == "40"));
                Assert.Equal("%", item("(IOC) EGR Valve").SubItems[3].Text);
                Leave();
            }
        }

        private static TabPage ShownTab(Control control, string name)
        {
            TabPage page = Find<TabPage>(control, name);
            Assert.Same(page.Parent, Find<TabControl>(control, "activationTabControl"));
            return page;
        }

        private static T Find<T>(Control control, string name) where T : Control
        {
            return (T)control.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ABroadcastButtonRepeatsItsServiceUntilStopped()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                CustomPanel routines = ShownPanel(host.Open(PanelIdentifier.ServiceRoutines), "Engine Routines");
                Channel channel = Connect();
                int runs = 0;
                channel.Services["RT_Set_Engine_Speed"].ServiceCompleteEvent += (sender, e) => runs++;
                BroadcastButton broadcast = Control<BroadcastButton>(routines, "runBroadcast");
                Run(broadcast);
                Assert.True(TestForms.Pump(() => runs >= 3));
                Assert.Equal(900.0, Convert.ToDouble(channel.Services["RT_Set_Engine_Speed"].OutputValues[0].Value));

                // Stopped, it sends no more (a pass under way ends).
                TestForms.Find<Button>(broadcast).PerformClick();
                Drain();
                int stopped = runs;
                Thread.Sleep(600);
                Drain();
                Assert.InRange(runs, stopped, stopped + 1);
                Leave();
            }
        }

        [Fact]
        public void AParameterChangedInTheEditorIsWrittenToTheStandIn()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                CustomPanel routines = ShownPanel(host.Open(PanelIdentifier.ServiceRoutines), "Engine Routines");
                Channel channel = Connect();
                channel.Parameters.Read(true);
                Parameter idle = channel.Parameters["PA_Idle_Speed"];
                Control editor = Control<Control>(routines, "editorIdleSpeed");
                TextBox text = TestForms.Find<TextBox>(editor);
                Assert.True(TestForms.Pump(() => !text.ReadOnly));
                // The status icon shows once the connection gives the editor its parameter.
                Assert.True(TestForms.Find<PictureBox>(editor).Visible);
                // The user types once the values read have been shown; text that is no number stays marked.
                Drain();
                text.Text = "fast";
                Assert.True(TestForms.Pump(() => text.BackColor != System.Drawing.SystemColors.Window));
                Drain();
                Assert.NotEqual(System.Drawing.SystemColors.Window, text.BackColor);
                text.Text = "650";
                Assert.True(TestForms.Pump(() => Convert.ToDouble(idle.Value) == 650));
                Control<Button>(routines, "buttonWrite").PerformClick();
                Assert.True(TestForms.Pump(() => Convert.ToDouble(idle.LastPersistedValue) == 650));

                // Its parameter gone with the connection, the editor no longer follows the channel.
                FieldInfo handlers = typeof(Channel).GetField("CommunicationsStateUpdateEvent", BindingFlags.NonPublic | BindingFlags.Instance);
                Leave();
                Assert.True(TestForms.Pump(() => handlers.GetValue(channel) == null || ((Delegate)handlers.GetValue(channel)).GetInvocationList().All(d => d.Target != editor)));
            }
        }

        [Fact]
        public void AParameterFileIsAppliedToTheStandIn()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                CustomPanel routines = ShownPanel(host.Open(PanelIdentifier.ServiceRoutines), "Engine Routines");
                Channel channel = Connect();
                channel.Parameters.Read(true);
                Parameter limit = channel.Parameters["PA_Road_Speed_Limit"];
                Assert.Equal(105, Convert.ToDouble(limit.Value));
                Control<Button>(routines, "buttonApplyFile").PerformClick();
                Assert.True(TestForms.Pump(() => Convert.ToDouble(limit.LastPersistedValue) == 90));
                Leave();
            }
        }

        [Fact]
        public void ThePanelCommandsExportInformationQualifiersValidationAndLogic()
        {
            string output = Path.Combine(Path.GetTempPath(), "PanelCommands");
            Directory.CreateDirectory(output);
            using (new InstalledExtensions())
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                // The buttons enabled in the host's Help > About, where the user finds the commands.
                Func<string[]> enabledInAbout = () =>
                {
                    string[] enabled = null;
                    using (TestForms.Answering("About " + ApplicationInformation.ProductName, about =>
                    {
                        enabled = TestForms.Controls(about).OfType<Button>().Where(b => b.Enabled).Select(b => b.Text).ToArray();
                        about.Close();
                    }))
                    {
                        host.Form.Menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Help").DropDownItems[0].PerformClick();
                    }

                    return enabled;
                };

                // A view without panels has none to export.
                Directory.CreateDirectory(Directories.FaultCodeTabs);
                using (PanelBase empty = new PanelBase(PanelIdentifier.Faults))
                {
                    string[] enabled = enabledInAbout();
                    Assert.Contains("Export Panel Qualifier Usage...", enabled);
                    Assert.DoesNotContain("Export Panel Information...", enabled);
                }

                ShownPanel(host.Open(PanelIdentifier.Instruments), "Engine");
                string[] commands = { "Export Panel Information...", "Export Panel Qualifier Usage...", "Validate Panel Qualifier Usage...", "Export Panel Decision Logic..." };
                Assert.Equal(commands, ComponentInformationGroups.GlobalInstance.GetGroupInformation("InstrumentPanels").Command.Select(c => c.DisplayName));
                // Once the view's panels are loaded, each is enabled.
                Assert.Subset(new HashSet<string>(enabledInAbout()), new HashSet<string>(commands));

                RunCommand("ExportPanelInformationCommand", Path.Combine(output, "PanelInfo.txt"));
                string information = File.ReadAllText(Path.Combine(output, "PanelInfo.txt"));
                Assert.Contains("File Name:\tEngine", information);
                Assert.Contains("Qualifier Name:\tDT_AS010_Engine_Speed", information);

                RunCommand("ExportPanelQualifiersCommand", Path.Combine(output, "PanelQualifiers.csv"));
                string[] qualifiers = File.ReadAllLines(Path.Combine(output, "PanelQualifiers.csv"));
                Assert.Equal("Ecu,Type,Qualifier", qualifiers[0]);
                Assert.Contains("MCM21T,Instrument,DT_AS014_Coolant_Temperature", qualifiers);

                // A copy of the engine panel naming an instrument the engine lacks, in the fault code panels' folder
                // (read by a view of its own here).
                using (InstalledPanels panels = new InstalledPanels())
                {
                    panels.Install(Directories.FaultCodeTabs, "Engine", text => text.Replace("DT_AS030_Battery_Voltage", "DT_Missing_Instrument"));
                    using (PanelBase faults = new PanelBase(PanelIdentifier.Faults))
                    {
                        RunCommand("ValidateQualifiersCommand", Path.Combine(output, "Missing.csv"));
                    }
                }

                string[] missing = File.ReadAllLines(Path.Combine(output, "Missing.MCM21T.csv"));
                Assert.Equal("Ecu,Variant,View,Panel,Qualifier,Type,Reason", missing[0]);
                Assert.Equal(new[] { "MCM21T,MCM21T_R07,Faults,Engine,DT_Missing_Instrument,Instrument,???", "MCM21T,MCM21T_R08,Faults,Engine,DT_Missing_Instrument,Instrument,???" },
                    missing.Skip(1).OrderBy(l => l));

                RunCommand("ExportPanelLogicCommand", output);
                string logic = File.ReadAllText(Path.Combine(output, "Instruments", "Engine.panel.txt"));
                Assert.Contains("// DisplayName       = Engine", logic);
                Assert.Contains("public partial class EnginePanel : CustomPanel", logic);
                Assert.True(File.Exists(Path.Combine(output, "Instruments", "BatteryDialog.panel.txt")));
            }

            Directory.Delete(output, true);
        }

        [Fact]
        public void APanelThatDoesNotCompileIsReportedWhileTheOthersShow()
        {
            List<string> reported = new List<string>();
            EventHandler<MessageEventArgs> report = (sender, e) => reported.Add(e.Message.Text);
            StatusLog.NewMessage += report;
            try
            {
                // The parameter panels' folder, which no place of the host reads: a view of its own here.
                using (InstalledPanels panels = new InstalledPanels())
                using (Form window = new Form { Text = "Parameter Panels" })
                {
                    panels.Install(Directories.ParameterTabs, "Engine", text => text.Replace("InitializeComponent();", "InitializeComponent()"));
                    panels.Install(Directories.ParameterTabs, "BatteryDialog");
                    PanelBase view = new PanelBase(PanelIdentifier.Parameters) { Dock = DockStyle.Fill };
                    window.Controls.Add(view);
                    window.Show();
                    string[] warning = new string[1];
                    using (Close(ApplicationInformation.ProductName, w => w.Text, warning))
                    {
                        view.Activate();
                        Assert.True(TestForms.Pump(() => warning[0] != null));
                    }

                    Assert.Contains(reported, r => r.Contains("error CS1002"));
                    Assert.Empty(view.Controls.OfType<TabControl>().Single().TabPages);
                    view.Dispose();
                }
            }
            finally
            {
                StatusLog.NewMessage -= report;
            }

            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                Assert.Equal(8, ShownPanel(host.Open(PanelIdentifier.ServiceRoutines), "Engine Routines").Controls.Count);
            }
        }

        [Fact]
        public void APanelThatCompilesWithAWarningShows()
        {
            List<string> reported = new List<string>();
            EventHandler<MessageEventArgs> report = (sender, e) => reported.Add(e.Message.Text);
            StatusLog.NewMessage += report;
            try
            {
                using (InstalledPanels panels = new InstalledPanels())
                using (Form window = new Form { Text = "Parameter Panels" })
                {
                    panels.Install(Directories.ParameterTabs, "Engine", text => text.Replace("InitializeComponent();", "InitializeComponent();\n#warning Not reviewed yet"));
                    PanelBase view = new PanelBase(PanelIdentifier.Parameters) { Dock = DockStyle.Fill };
                    window.Controls.Add(view);
                    window.Show();
                    string[] warning = new string[1];
                    using (Close(ApplicationInformation.ProductName, w => w.Text, warning))
                    {
                        view.Activate();
                        Drain();
                    }

                    Assert.Null(warning[0]);
                    Assert.DoesNotContain(reported, r => r.Contains("CS1030"));
                    Assert.Equal(7, ShownPanel(view, "Engine").Controls.Count);
                    view.Dispose();
                }
            }
            finally
            {
                StatusLog.NewMessage -= report;
            }
        }

        [Fact]
        public void ADialogPanelOpensFromTheActionsMenu()
        {
            using (ContainerHost host = new ContainerHost())
            using (InstalledPanels.InHost(host))
            {
                host.Open(PanelIdentifier.Instruments);
                ToolStripMenuItem actions = host.Form.Menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Actions");
                actions.ShowDropDown();
                ToolStripMenuItem category = actions.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Engine");
                ToolStripMenuItem dialog = category.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Battery Check");
                string[] shown = new string[1];
                using (Close("Battery Check", window => TestForms.Find<DigitalReadoutInstrument>(window).Instrument.Name, shown))
                {
                    dialog.PerformClick();
                }

                actions.HideDropDown();
                Assert.Equal("DT_AS030_Battery_Voltage", shown[0]);
            }
        }
    }
}
