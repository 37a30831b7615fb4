using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// The ADR provider (005) in the example host's troubleshooting view, on the stand-in's vehicle, with the ADFs of
    /// Data/Troubleshooting/Trees, which the host's test helper puts where the program reads the troubleshooting data
    /// of the tests' language: a fault procedure for the engine's pending SPN 157 FMI 18 that walks every statement
    /// kind a run uses, a symptom procedure for the transmission, and an ADF that does not parse. The wizard and the run
    /// are driven by the view's buttons; what each run leaves is its report (and the report's encrypted copy for
    /// upload), which the tests read and remove.
    /// </summary>
    public class AdrTests
    {
        private static Control Find(Control parent, string name)
        {
            return parent.Controls.Find(name, true).First();
        }

        private static string Page(Control view)
        {
            return string.Join(",", Find(view, "panelContent").Controls.Cast<Control>().Where(c => c.Visible).Select(c => c.Name));
        }

        /// <summary>The view's own buttons, the option buttons of a question among them (a question's own controls are hidden).</summary>
        private static Button Button(Control view, string text)
        {
            return Find(view.Controls["troubleshootingControls"], "flowLayoutPanel").Controls.OfType<Button>()
                .FirstOrDefault(b => b.Visible && b.Enabled && (b.Name == text || b.Text == text));
        }

        /// <summary>Presses the button once it is enabled (a step waits on its logic), within 30 seconds.</summary>
        private static void Press(Control view, string button)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (Button(view, button) == null && DateTime.Now < end)
            {
                TestForms.Pump(() => Button(view, button) != null);
            }

            Assert.True(Button(view, button) != null, button + " is not available on " + Statement(view));
            Button(view, button).PerformClick();
            Application.DoEvents();
        }

        private static void Pick(Control view, string list, string text)
        {
            ListView listView = (ListView)Find(view, list);
            Func<ListViewItem, bool> shows = i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text.Contains(text));
            Assert.True(TestForms.Pump(() => listView.Items.Cast<ListViewItem>().Any(shows)), text + " is not listed: " + string.Join(" | ", listView.Items.Cast<ListViewItem>().Select(i => string.Join(";", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text)))));
            listView.Items.Cast<ListViewItem>().First(shows).Selected = true;
            Application.DoEvents();
        }

        /// <summary>The statement the run shows: the full name of its control.</summary>
        private static string Statement(Control view)
        {
            Control panel = view.Controls.Find("statementPanel", true).LastOrDefault(c => c.Visible);
            Control statement = panel == null ? null : panel.Controls.Cast<Control>().LastOrDefault(c => c.Visible);
            return statement == null ? Page(view) : statement.GetType().FullName;
        }

        /// <summary>Presses Next until the run shows the statement named, and gives it.</summary>
        private static Control NextUntil(Control view, string statement)
        {
            for (int step = 0; step < 30 && !Statement(view).EndsWith(statement); step++)
            {
                Press(view, "buttonNext");
            }

            Assert.EndsWith(statement, Statement(view));
            return view.Controls.Find("statementPanel", true).Last(c => c.Visible).Controls.Cast<Control>().Last(c => c.Visible);
        }

        /// <summary>
        /// Puts the test ADFs where the program reads them, opens the troubleshooting view in the host with the vehicle
        /// connected and runs the test; then removes what the run and the test left: the ADFs, the reports.
        /// </summary>
        private static void Adr(Action<ContainerHost, Control> test)
        {
            string[] uploads = Directory.Exists(Directories.DrumrollUploadData) ? Directory.GetFiles(Directories.DrumrollUploadData) : new string[0];
            // The vehicle's events come on the window thread, as in the program (the run's controls and the panels'
            // instruments are not made for other threads); the tests pump its messages while they wait.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using (ContainerHost host = new ContainerHost())
                {
                    Control view = host.Open(PanelIdentifier.Troubleshooting);
                    SapiManager.GlobalInstance.RefreshAutoConnect();
                    try
                    {
                        test(host, view);
                    }
                    finally
                    {
                        // A run still going is ended as the user ends it: Cancel (confirmed), no feedback, Cancel.
                        for (int i = 0; i < 3 && host.Form.Troubleshooting.InProgress && Button(view, "buttonCancel") != null; i++)
                        {
                            TestForms.DismissingMessageBoxes(() => Button(view, "buttonCancel").PerformClick(), "Yes");
                        }
                    }
                }
            }
            finally
            {
                TestForms.CloseConnections();
                SynchronizationContext.SetSynchronizationContext(context);
                foreach (string report in Reports())
                {
                    File.Delete(report);
                }

                if (Directory.Exists(Directories.DrumrollUploadData))
                {
                    foreach (string upload in Directory.GetFiles(Directories.DrumrollUploadData).Except(uploads))
                    {
                        File.Delete(upload);
                    }
                }
            }
        }

        private static FaultCode VehicleFault(string ecu, string code)
        {
            Channel engine = SapiManager.GlobalInstance.ActiveChannels.Cast<Channel>().Single(c => c.Ecu.Name == ecu);
            Assert.True(TestForms.Pump(() => engine.FaultCodes.Cast<FaultCode>().Any(f => f.Code == code)));
            return engine.FaultCodes.Cast<FaultCode>().Single(f => f.Code == code);
        }

        private static string[] Reports()
        {
            return Directory.Exists(Directories.TroubleshootingReports) ? Directory.GetFiles(Directories.TroubleshootingReports, "*.TroubleshootingReport") : new string[0];
        }

        /// <summary>The report of the run, checked against the schema the program validates it with.</summary>
        private static XmlDocument Report()
        {
            XmlDocument report = new XmlDocument();
            report.Load(Reports().Single());
            report.Schemas.Add(XmlSchema.Read(typeof(PanelAttribute).Assembly.GetManifestResourceStream("EvroRia.Adr.AdrReport.xsd"), null));
            List<string> errors = new List<string>();
            report.Validate((sender, e) => errors.Add(e.Message));
            Assert.Empty(errors);
            return report;
        }

        private static string Result(XmlDocument report, string statement)
        {
            return string.Join(",", report.SelectNodes("/DrumrollFile/" + statement + "/Result").Cast<XmlNode>().Select(n => n.InnerText));
        }

        [Fact]
        public void AFaultProcedureStartedInTheViewRunsToItsEndThroughAYesAndANoBranchAndWritesItsReport()
        {
            Adr((host, view) =>
            {
                // The container's troubleshooting takes the fault into the wizard (the fault list shows it only while the
                // stand-in still holds it: other tests clear the engine's codes), which skips the one fitting equipment.
                host.Form.Troubleshooting.StartTroubleshootingFault(VehicleFault("MCM21T", "P0087-00"));
                Application.DoEvents();
                Assert.Contains("TroubleshootPage", Page(view));
                Assert.Contains("SPN 157 FMI 18", Find(view, "labelStatus").Text);

                // Stage 1 measures and takes its Yes branch (the engine speed stays above 500 rpm); the question of
                // stage 2 is answered No, which leads through the idle speed parameter (600 rpm: Yes) to a code
                // being cleared.
                NextUntil(view, "TextCondition.UIClass");
                Press(view, "No");
                NextUntil(view, "FeedbackForm");
                // The readings pasted into the comment make the gzipped report longer than the compressor's 4 KB
                // output buffer.
                string comment = "Sensor connector cleaned, rail pressure read: " + string.Join(" ", Enumerable.Range(1000, 1500));
                ((TextBox)Find(view, "comments")).Text = comment;
                Press(view, "buttonNext");
                Assert.EndsWith("DisplayReport", Statement(view));
                Press(view, "buttonFinish");
                Assert.False(host.Form.Troubleshooting.InProgress);

                XmlDocument report = Report();
                Assert.Equal("fc_157_18", report.SelectSingleNode("/DrumrollFile/Identifier").InnerText);
                Assert.Equal(TroubleshootingReturnCode.Success.ToString(), report.SelectSingleNode("/DrumrollFile/Result").InnerText);
                Assert.Equal("1,2,3,5", string.Join(",", report.SelectNodes("/DrumrollFile/Stage/@ID").Cast<XmlNode>().Select(n => n.Value)));
                Assert.Equal("Yes,Yes", Result(report, "ExpressionCondition"));
                Assert.Equal("No", Result(report, "TextCondition"));
                Assert.Equal("Yes", Result(report, "ParameterCondition"));
                Assert.Equal("3058", report.SelectSingleNode("/DrumrollFile/ClearCodesStep/ClearedCodes/Code/@spn").Value);
                Assert.Equal(comment, report.SelectSingleNode("/DrumrollFile/Comment").InnerText);
                // The encrypted copy for upload (named with its own time: the report's name after its 17 digits of time,
                // the last written) reads back as the gzipped report, and ends with the gzip's footer (no unused bytes of
                // the compressor's buffer): its last 4 bytes are the report's length.
                string upload = Directory.GetFiles(Directories.DrumrollUploadData).Where(f => Security.Cryptography.FileEncryptionProvider.DecryptFileName(f).EndsWith(Path.GetFileName(Reports().Single()).Substring(17)))
                    .OrderBy(f => File.GetLastWriteTimeUtc(f)).Last();
                byte[] compressed = Security.Cryptography.FileEncryptionProvider.ReadEncryptedFile(upload, false);
                using (Stream gzip = new System.IO.Compression.GZipStream(new MemoryStream(compressed), System.IO.Compression.CompressionMode.Decompress))
                using (MemoryStream xml = new MemoryStream())
                {
                    gzip.CopyTo(xml);
                    Assert.Equal((uint)xml.Length, BitConverter.ToUInt32(compressed, compressed.Length - 4));
                    xml.Position = 0;
                    XmlDocument copy = new XmlDocument();
                    copy.Load(xml);
                    Assert.Equal(report.OuterXml, copy.OuterXml);
                }
            });
        }
        [Fact]
        public void AProcedureRunsASharedProcedureOfTheExtensionsAndAsksThroughAPanelDialog()
        {
            InstalledExtensions.Loaded(() =>
            {
                Adr((host, view) =>
                {
                    using (InstalledPanels.InHost(host))
                    {
                        // The dialog is one of the panels of a view the user has opened.
                        host.Open(PanelIdentifier.Instruments);
                        host.Open(PanelIdentifier.Troubleshooting);
                        host.Form.Troubleshooting.StartTroubleshootingFault(VehicleFault("MCM21T", "P0087-00"));
                        NextUntil(view, "TextCondition.UIClass");
                        Press(view, "Procedures");
                        NextUntil(view, "SharedProcedureCondition.UIClass");
                        Channel engine = SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T");
                        Assert.True(TestForms.Pump(() => Button(view, "buttonNext") != null));
                        Assert.Equal("On", engine.Services["IO_Relay_Control"].InputValues[1].Value.ToString());

                        // The dialog comes up as its statement shows; the user answers that the fan is on.
                        using (TestForms.Answering("FanControl", dialog => ((Button)Find(dialog, "buttonFanOn")).PerformClick()))
                        {
                            NextUntil(view, "FeedbackForm");
                        }

                        Press(view, "buttonNext");
                        Press(view, "buttonFinish");

                        XmlDocument report = Report();
                        Assert.Equal("1,2,7,8", string.Join(",", report.SelectNodes("/DrumrollFile/Stage/@ID").Cast<XmlNode>().Select(n => n.Value)));
                        Assert.Equal("Pass", Result(report, "SharedProcedureCondition"));
                        Assert.Contains("The fan came on.", Result(report, "PanelDialogCondition"));
                    }
                });
            });
        }

        [Fact]
        public void ASharedProcedureThatIsNotInstalledFailsItsStep()
        {
            // Without the extensions SP_FanTest is not available: the step says so and fails at once, which leads to
            // the sensor's replacement.
            Adr((host, view) =>
            {
                host.Form.Troubleshooting.StartTroubleshootingFault(VehicleFault("MCM21T", "P0087-00"));
                NextUntil(view, "TextCondition.UIClass");
                Press(view, "Procedures");
                NextUntil(view, "SharedProcedureCondition.UIClass");
                NextUntil(view, "FeedbackForm");
                Press(view, "buttonNext");
                Press(view, "buttonFinish");

                XmlDocument report = Report();
                Assert.Equal("1,2,7,4", string.Join(",", report.SelectNodes("/DrumrollFile/Stage/@ID").Cast<XmlNode>().Select(n => n.Value)));
                Assert.Equal("Fail", Result(report, "SharedProcedureCondition"));
            });
        }

        [Fact]
        public void AServiceOutputWithoutAPrecisionKeepsItsValue()
        {
            Adr((host, view) =>
            {
                // The stand-in's commit service gives the idle speed without a precision; a service routine step keeps its
                // outputs so.
                Service commit = SapiManager.GlobalInstance.ActiveChannels.Single(c => c.Ecu.Name == "MCM21T").Services["RT_Commit_To_Permanent_Memory"];
                commit.Execute(true);
                Assert.Equal(Convert.ToDouble(commit.OutputValues[0].Value, CultureInfo.InvariantCulture), new EvroRia.Adr.InstrumentData(commit.OutputValues[0]).ValueAsDouble);
            });
        }

        [Fact]
        public void AFaultCodeFoundAfterTheCautionsHandsTheRunOverToTheContainersTroubleshooting()
        {
            Adr((host, view) =>
            {
                host.Form.Troubleshooting.StartTroubleshootingFault(VehicleFault("MCM21T", "P0087-00"));
                NextUntil(view, "TextCondition.UIClass");
                // The stage's cautions come up first (their text is a web page, which Mono's browser doesn't hold); the user
                // reads them and closes them.
                string[] cautions = new string[1];
                using (TestForms.Answering("Cautions", dialog =>
                {
                    cautions[0] = dialog.Text;
                    ((Button)Find(dialog, "btnOK")).PerformClick();
                }))
                {
                    Press(view, "Check codes");
                }

                Assert.NotNull(cautions[0]);

                // The engine also holds the coolant temperature fault: chosen as the code to fix, it ends the run and the
                // container troubleshoots it (with the engine guide).
                NextUntil(view, "FixCode.UIClass");
                Pick(view, "faultList", "110");
                Press(view, "buttonNext");
                Assert.Equal("Yes", Result(Report(), "FaultCodeCondition"));
                Assert.Equal(TroubleshootingReturnCode.Aborted.ToString(), Report().SelectSingleNode("/DrumrollFile/Result").InnerText);
                Assert.True(host.Form.Troubleshooting.InProgress);
                Assert.Contains("TroubleshootPage", Page(view));
                Assert.Equal("Coolant Temperature Circuit High", Find(view, "labelStatus").Text);
            });
        }

        [Fact]
        public void ASymptomProcedureIsChosenByItsGroupAndRunToItsEnd()
        {
            Adr((host, view) =>
            {
                host.Form.Troubleshooting.StartTroubleshootingSymptom();
                Application.DoEvents();
                // The transmission is the one equipment with symptoms: its page is skipped.
                Assert.True(Find(view, "ChooseSymptomPage").Visible, Page(view));
                Pick(view, "listSymptoms", "Slow shifting");
                Press(view, "buttonNext");
                Pick(view, "listProcedures", "The transmission shifts slowly");
                Press(view, "buttonNext");
                Assert.Contains("TroubleshootPage", Page(view));

                NextUntil(view, "TextCondition.UIClass");
                Press(view, "No");
                NextUntil(view, "FeedbackForm");
                Press(view, "buttonNext");
                Press(view, "buttonFinish");

                XmlDocument report = Report();
                Assert.Equal("S_SlowShift", report.SelectSingleNode("/DrumrollFile/Identifier").InnerText);
                Assert.Equal("The transmission shifts slowly", report.SelectSingleNode("/DrumrollFile/Description").InnerText);
                Assert.Equal("No", Result(report, "TextCondition"));
                Assert.NotNull(report.SelectSingleNode("/DrumrollFile/Finished"));
            });
        }

        [Fact]
        public void AWaitStepGoesOnOnceTheInstrumentMeetsItsCondition()
        {
            Adr((host, view) =>
            {
                host.Form.Troubleshooting.StartTroubleshootingFault(VehicleFault("MCM21T", "P0087-00"));
                Control wait = NextUntil(view, "ExpressionConditionLive.UIClass");
                Assert.Contains("wait until all are true", Find(wait, "text").Text);
                Assert.Contains("the value of Engine Speed > 1000", Find(wait, "text").Text);
                ListView values = (ListView)Find(wait, "instrumentList");
                // Next comes with the reading that meets the condition (the stand-in's engine speed is a wave from 600 to
                // 1800 rpm).
                Assert.True(TestForms.Pump(() => Button(view, "buttonNext") != null) || TestForms.Pump(() => Button(view, "buttonNext") != null));
                Assert.True(double.Parse(values.Items["DT_AS010_Engine_Speed"].SubItems[1].Text, CultureInfo.CurrentCulture) > 1000);
            });
        }

        [Fact]
        public void AWaitWhileSeveralComparisonsHoldLastsOnceAllAreRead()
        {
            Adr((host, view) =>
            {
                host.Form.Troubleshooting.StartTroubleshootingFault(VehicleFault("MCM21T", "P0087-00"));
                NextUntil(view, "TextCondition.UIClass");
                Press(view, "Watch");
                Control wait = NextUntil(view, "ExpressionConditionLive.UIClass");
                ListView values = (ListView)Find(wait, "instrumentList");
                // Both readings meet the condition (the engine runs and is warm), so the wait goes on.
                Assert.True(TestForms.Pump(() => values.Items.Cast<ListViewItem>().Count(i => { double reading; return double.TryParse(i.SubItems[1].Text, NumberStyles.Float, CultureInfo.CurrentCulture, out reading); }) == 2));
                Application.DoEvents();
                Assert.Null(Button(view, "buttonNext"));
            });
        }

        [Fact]
        public void ACancelledRunAsksForFeedbackAndReportsIt()
        {
            Adr((host, view) =>
            {
                host.Form.Troubleshooting.StartTroubleshootingFault(VehicleFault("MCM21T", "P0087-00"));
                NextUntil(view, "IgnitionOnStep.UIClass");
                TestForms.DismissingMessageBoxes(() => Button(view, "buttonCancel").PerformClick(), "Yes");
                Application.DoEvents();
                Assert.EndsWith("FeedbackForm", Statement(view));
                ((TextBox)Find(view, "memberId")).Text = "M-1";
                ((TextBox)Find(view, "comments")).Text = "Stopped early";
                // Cancel on the feedback form ends the run as cancelled, with the feedback given.
                TestForms.DismissingMessageBoxes(() => Button(view, "buttonCancel").PerformClick(), "Yes");
                Application.DoEvents();
                Assert.False(host.Form.Troubleshooting.InProgress);

                XmlDocument report = Report();
                Assert.Equal(TroubleshootingReturnCode.UserCancellation.ToString(), report.SelectSingleNode("/DrumrollFile/Result").InnerText);
                Assert.Equal("M-1", report.SelectSingleNode("/DrumrollFile/MemberInformation/@id").Value);
                Assert.Equal("Stopped early", report.SelectSingleNode("/DrumrollFile/Comment").InnerText);
                Assert.Null(report.SelectSingleNode("/DrumrollFile/Finished"));
            });
        }

        [Fact]
        public void ExportAdfInfoListsEachInstalledAdfWithItsVersion()
        {
            Adr((host, view) =>
            {
                // The work of the command, as its progress form does it once the destination is chosen.
                string destination = Path.Combine(Path.GetTempPath(), "AdfInfo.txt");
                typeof(EvroRia.Adr.TroubleshootingProvider).GetNestedType("ExportAdfInformationCommand", BindingFlags.NonPublic)
                    .GetMethod("DoWorkAction", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new BackgroundWorker { WorkerReportsProgress = true }, new DoWorkEventArgs(destination) });
                string text = File.ReadAllText(destination).Replace("\r", string.Empty);
                File.Delete(destination);
                Assert.Contains("fc_157_18.adf\n, version 2.1\n", text);
                Assert.Contains("symptom_slow_shift.adf\n, version 1.0\n", text);
                Assert.Contains("broken.adf\n, version \n", text);
            });
        }

        [Fact]
        public void AnAdfThatDoesNotParseIsLeftOutWhileTheOthersLoadAndOneInstalledLaterIsTakenUp()
        {
            Adr((host, view) =>
            {
                // broken.adf would be the procedure of the engine's SPN 3058 FMI 7.
                Assert.Equal(TroubleshootingType.None, host.Form.Troubleshooting.CanTroubleshootFault(VehicleFault("MCM21T", "P0401-00")));
                Assert.Equal(TroubleshootingType.Dynamic, host.Form.Troubleshooting.CanTroubleshootFault(VehicleFault("MCM21T", "P0087-00")));
                Assert.Equal(TroubleshootingType.Unknown, host.Form.Troubleshooting.CanTroubleshootSymptoms());

                // A working tree for that fault installed encrypted (its stored name shows no .adf) is taken up at once.
                string trees = Path.Combine(InstalledData.TroubleshootingFolder, "Trees");
                string tree = Security.Cryptography.FileEncryptionProvider.EncryptFileName(Path.Combine(trees, "fc_3058_7.adf"));
                string text = File.ReadAllText(Path.Combine(trees, "fc_157_18.adf")).Replace("<SPN>157</SPN><FMI>18</FMI>", "<SPN>3058</SPN><FMI>7</FMI>");
                try
                {
                    Security.Cryptography.FileEncryptionProvider.WriteEncryptedFile(System.Text.Encoding.UTF8.GetBytes(text), tree, true);
                    Assert.True(TestForms.Pump(() => host.Form.Troubleshooting.CanTroubleshootFault(VehicleFault("MCM21T", "P0401-00")) == TroubleshootingType.Dynamic));
                }
                finally
                {
                    File.Delete(tree);
                }

                Assert.True(TestForms.Pump(() => host.Form.Troubleshooting.CanTroubleshootFault(VehicleFault("MCM21T", "P0401-00")) == TroubleshootingType.None));
            });
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int symlink(string target, string link);

        private static bool Fails(Action action)
        {
            try
            {
                action();
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        [Fact]
        public void ATreeThatCannotBeReadFailsEachLoadOnlyWhileItStays()
        {
            Adr((host, view) =>
            {
                string trees = Path.Combine(InstalledData.TroubleshootingFolder, "Trees");
                FaultCode fault = VehicleFault("MCM21T", "P0087-00");
                Func<TroubleshootingType> canTroubleshoot = () => host.Form.Troubleshooting.CanTroubleshootFault(fault);

                // A tree that can't be read (a link to nothing) fails each load while it stays, and the trees load
                // again once it is gone.
                string unreadable = Path.Combine(trees, "unreadable.adf");
                Assert.Equal(0, symlink(Path.Combine(trees, "nothing"), unreadable));
                try
                {
                    Assert.True(TestForms.Pump(() => Fails(() => canTroubleshoot())));
                    Assert.Throws<FileNotFoundException>(() => canTroubleshoot());
                }
                finally
                {
                    File.Delete(unreadable);
                }

                Assert.True(TestForms.Pump(() => !Fails(() => canTroubleshoot()) && canTroubleshoot() == TroubleshootingType.Dynamic));
            });
        }

        [Fact]
        public void AProviderWhoseListOfTreesFailsStillTakesUpTheirChanges()
        {
            // A language without trees: its provider loads none, and lists the installed trees as Export ADF Info does.
            CultureInfo language = CultureInfo.GetCultureInfo("de-DE");
            string trees = Directories.TroubleshootingTrees(language);
            // A provider gives the component groups its Export ADF Info command, which answers for the provider made
            // last; afterwards the container's provider and commands are left as they were.
            FieldInfo exportProvider = typeof(EvroRia.Adr.TroubleshootingProvider).GetNestedType("ExportAdfInformationCommand", BindingFlags.NonPublic).GetField("provider", BindingFlags.NonPublic | BindingFlags.Static);
            object containers = exportProvider.GetValue(null);
            IComponentInformationGroups groups = CrashHandling.ComponentInformationGroups.GlobalInstance;
            List<IList<ICommand>> commandLists = groups.GroupIdentifiers.Select(g => groups.GetGroupInformation(g).Command).Where(c => c != null).ToList();
            List<ICommand> commands = commandLists.SelectMany(c => c).ToList();
            ITroubleshootingProvider provider = new EvroRia.Adr.TroubleshootingProvider(language);
            try
            {
                Assert.Empty(provider.SupportedEquipment);

                // A name that does not decrypt fails the list, ...
                File.WriteAllText(Path.Combine(trees, "not-a-name.enc"), string.Empty);
                PropertyInfo installed = typeof(EvroRia.Adr.TroubleshootingProvider).GetProperty("InstalledAdfNames", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.IsType<Security.Cryptography.BadFileNameException>(Assert.Throws<TargetInvocationException>(() => installed.GetValue(provider)).InnerException);

                // ... while a tree installed later is still taken up.
                File.Delete(Path.Combine(trees, "not-a-name.enc"));
                File.Copy(Path.Combine(InstalledPanels.TestDirectory, "Data", "Troubleshooting", "Trees", "fc_157_18.adf"), Path.Combine(trees, "fc_157_18.adf"));
                Assert.True(TestForms.Pump(() => provider.SupportedEquipment.Any()));
            }
            finally
            {
                ((Control)provider).Dispose();
                exportProvider.SetValue(null, containers);
                foreach (IList<ICommand> list in commandLists)
                {
                    list.Where(c => !commands.Contains(c)).ToList().ForEach(c => list.Remove(c));
                }

                Directory.Delete(Directories.LocalizedTroubleshooting(language), true);
            }
        }
    }
}
