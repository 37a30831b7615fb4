using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SynchronizationContext = System.Threading.SynchronizationContext;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Help;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;
using EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita;
using EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// The troubleshooting view (010) in the example host, on the stand-in's vehicle, with the providers that
    /// TroubleshootingProviderCollection finds in EvroRia.dll beside the runner and the data of Data/Troubleshooting:
    /// a Standard guide for the DD15 engine (fault topics fc_110_3, the engine's active P0118-00, and fc_100_1, its
    /// stored P0524-00), a guide that fails the schema, and a DITA book for the DT12 transmission (symptom "Harsh
    /// shifting"). The wizard is driven by its buttons; the HTML the providers compute is what is checked (Mono's
    /// WebBrowser has no engine).
    /// </summary>
    public class TroubleshootingTests
    {
        private static Control Find(Control parent, string name)
        {
            return parent.Controls.Find(name, true).Single();
        }

        /// <summary>The wizard page shown.</summary>
        private static string Page(Control view)
        {
            Control page = Find(view, "panelContent").Controls.Cast<Control>().SingleOrDefault(c => c.Visible);
            return page == null ? null : page.Name;
        }

        private static void Press(Control view, string button)
        {
            Assert.True(Find(view, button).Enabled, button + " is disabled");
            ((Button)Find(view, button)).PerformClick();
            Application.DoEvents();
        }

        private static void Pick(Control view, string list, string text)
        {
            ListView listView = (ListView)Find(view, list);
            Assert.True(TestForms.Pump(() => listView.Items.Cast<ListViewItem>().Any(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text.Contains(text)))), text + " is not listed: " + string.Join(", ", listView.Items.Cast<ListViewItem>().Select(i => i.Text)));
            listView.Items.Cast<ListViewItem>().First(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => s.Text.Contains(text))).Selected = true;
            Application.DoEvents();
        }

        /// <summary>Opens the view in the host with the vehicle connected, runs the test, then ends the procedure as the user does.</summary>
        private static void Troubleshoot(Action<ContainerHost, Control> test)
        {
            using (ContainerHost host = new ContainerHost())
            {
                Control view = host.Open(PanelIdentifier.Troubleshooting);
                // The wizard's pages follow the channel collection SapiManager announces; a log file that another test
                // opened and closed itself (LogFile.Close) leaves them on the log's channels, since SapiManager announces
                // an opened log and a reset S-API but not a closed log. The reset announces the live channels again.
                SapiManager.GlobalInstance.ResetSapi();
                // The channels raise their events on the window's thread, as in the host: they are connected once the
                // thread has its Windows Forms context (for this test only: the runner would post its own work there).
                SynchronizationContext runner = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                SapiManager.GlobalInstance.RefreshAutoConnect();
                try
                {
                    Assert.True(TestForms.Pump(() => Page(view) == "ChooseTypePage" && Find(view, "buttonNext").Enabled));
                    test(host, view);
                }
                finally
                {
                    if (Page(view) == "TroubleshootPage")
                    {
                        TestForms.DismissingMessageBoxes(() => Press(view, "buttonCancel"), "Yes");
                        Assert.Equal("ChooseTypePage", Page(view));
                    }

                    TestForms.CloseConnections();
                    SynchronizationContext.SetSynchronizationContext(runner);
                }
            }
        }

        private static FaultCode EngineFault(string code)
        {
            Channel engine = SapiManager.GlobalInstance.ActiveChannels.Cast<Channel>().Single(c => c.Ecu.Name == "MCM21T");
            Assert.True(TestForms.Pump(() => engine.FaultCodes.Current.Cast<FaultCode>().Any(f => f.Code == code)));
            return engine.FaultCodes.Current.Cast<FaultCode>().Single(f => f.Code == code);
        }

        [Fact]
        public void AFaultOfTheVehicleIsTroubleshotThroughTheStandardGuide()
        {
            Troubleshoot((host, view) =>
            {
                ((RadioButton)Find(view, "radioFault")).Checked = true;
                Press(view, "buttonNext");
                Assert.Equal("ChooseFaultPage", Page(view));
                // With no fault chosen there is nothing to go on with.
                Assert.False(Find(view, "buttonNext").Enabled);
                Pick(view, "listFaults", "Engine Coolant Temperature Circuit High");
                // The fault list asks the container's troubleshooting what the fault has: a guide's static topic.
                Assert.Equal(TroubleshootingType.Static, ((FaultList)Find(view, "faultDisplay")).SelectedTroubleshootingType);
                Press(view, "buttonNext");

                // The engine is the one equipment that fits: its page is skipped.
                Assert.Equal("TroubleshootPage", Page(view));
                string html = TestForms.Find<StandardProvider>(view).ToHtml();
                Assert.Contains("Check the coolant temperature sensor connector.", html);
                Assert.Contains(Path.Combine(InstalledData.TroubleshootingFolder, "Graphics", "Sensor.png"), html);
                Assert.True(host.Form.Troubleshooting.InProgress);
            });
        }

        [Fact]
        public void ASymptomIsTroubleshotThroughTheDitaBook()
        {
            Troubleshoot((host, view) =>
            {
                Assert.Equal(TroubleshootingType.Unknown, host.Form.Troubleshooting.CanTroubleshootSymptoms());
                ((RadioButton)Find(view, "radioSymptom")).Checked = true;
                Press(view, "buttonNext");
                // Only the transmission's book has symptoms, so the transmission is chosen without asking.
                Assert.Equal("ChooseSymptomPage", Page(view));
                Pick(view, "listSymptoms", "Harsh shifting");
                Press(view, "buttonNext");
                Assert.Equal("ChooseProcedurePage", Page(view));
                Pick(view, "listProcedures", "Check the shift solenoid");
                Press(view, "buttonNext");

                Assert.Equal("TroubleshootPage", Page(view));
                string html = TestForms.Find<DitaProvider>(view).ToHtml();
                Assert.Contains("Measure the solenoid resistance.", html);
                // A cross-reference carries the title of the concept it names, a step link stays in the page, a picture
                // opens from the book's graphics.
                Assert.Contains("href=\"xlink:about-transmission.xml\">About the transmission</a>", html);
                Assert.Contains("href=\"internal:s1\"", html);
                Assert.Contains("href=\"graphic:Solenoid.png\"", html);
                Assert.Contains(Path.Combine(InstalledData.TroubleshootingFolder, "Graphics", "Solenoid.png"), html);

                // Following the cross-reference shows the concept.
                HtmlViewer topics = TestForms.Find<HtmlViewer>(TestForms.Find<DitaProvider>(view));
                topics.NavigateTo(topics.CurrentPage, "xlink:about-transmission.xml");
                Assert.Contains("The DT12 is an automated manual transmission.", topics.ToHtml());
            });
        }

        [Fact]
        public void TheContainersTroubleshootingStartsAFaultWithoutAskingForTheOneFittingEquipment()
        {
            Troubleshoot((host, view) =>
            {
                FaultCode fault = EngineFault("P0118-00");
                ITroubleshooting troubleshooting = host.Form.Troubleshooting;
                Assert.Equal(TroubleshootingType.Static, troubleshooting.CanTroubleshootFault(fault));
                troubleshooting.StartTroubleshootingFault(fault);
                Application.DoEvents();
                Assert.Equal("TroubleshootPage", Page(view));
                Assert.Contains("Check the coolant temperature sensor connector.", TestForms.Find<StandardProvider>(view).ToHtml());
                Assert.True(troubleshooting.InProgress);
            });
        }

        [Fact]
        public void ALinkToAFaultThatIsNotActiveIsRefused()
        {
            Troubleshoot((host, view) =>
            {
                host.Form.Troubleshooting.StartTroubleshootingFault(EngineFault("P0118-00"));
                HtmlViewer topics = TestForms.Find<HtmlViewer>(TestForms.Find<StandardProvider>(view));
                IHtmlPage page = topics.CurrentPage;
                Assert.Equal(new[] { "EvroRia® Container Application: 100 is not currently active." },
                    TestForms.DismissingMessageBoxes(() => topics.NavigateTo(page, "uri:fc_100_1")));
                Assert.Same(page, topics.CurrentPage);
            });
        }

        [Fact]
        public void TwoEngineChannelsThatReportTheEngineGiveOneEquipment()
        {
            // The sample log with the aftertreatment module, an engine ECU of the vehicle, reporting the engine too.
            XDocument sample = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(TroubleshootingTests).Assembly.Location), "Data", "Sample.DrumrollLog"));
            XElement engine = sample.Root.Element("Channel");
            engine.AddAfterSelf(new XElement("Channel", new XAttribute("ecu", "ACM21T"), new XAttribute("variant", "ACM21T_R04"), new XElement(engine.Element("Session")),
                new XElement("EcuInfo", new XAttribute("qualifier", "CO_EquipmentType"), new XAttribute("name", "Equipment Type"), new XAttribute("value", "DD15"))));
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".DrumrollLog");
            sample.Save(path);
            LogFile log = SapiManager.GlobalInstance.LoadLogFile(path);
            try
            {
                // (The transmission reports no equipment name.)
                Assert.Equal("DD15", EquipmentType.ConnectedEquipmentTypes().Single().Name);
            }
            finally
            {
                log.Close();
                File.Delete(path);
            }
        }

        [Fact]
        public void TheProvidersOfALanguageWithoutTroubleshootingDataSupportNoEquipment()
        {
            CultureInfo french = new CultureInfo("fr-FR");
            Assert.False(Directory.Exists(Directories.LocalizedTroubleshooting(french)));
            using (StandardProvider standard = new StandardProvider(french))
            using (DitaProvider dita = new DitaProvider(french))
            {
                // The view gathers the equipment of its providers.
                Assert.Empty(new ITroubleshootingProvider[] { standard, dita }.SelectMany(p => p.SupportedEquipment));
            }
        }

        /// <summary>Opens the collection form through the container and hands it to answer once it is shown.</summary>
        private static void ViewCollections(ContainerHost host, Action<SelectCollectionForm> answer)
        {
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    SelectCollectionForm form = Application.OpenForms.OfType<SelectCollectionForm>().FirstOrDefault(f => f.Visible);
                    if (form != null)
                    {
                        timer.Stop();
                        answer(form);
                    }
                };
                timer.Start();
                Assert.True(host.Form.Troubleshooting.CanViewCollections());
                host.Form.Troubleshooting.StartViewingCollections();
            }
        }

        [Fact]
        public void TheCollectionFormOpensTheChosenLibrary()
        {
            using (ContainerHost host = new ContainerHost())
            {
                ViewCollections(host, form =>
                {
                    Pick(form, "listGuides", "DT12 Transmission");
                    Press(form, "buttonView");
                });
                Form library = Application.OpenForms.Cast<Form>().Single(f => f.Text == "dt12-book - Help Table of Contents");
                try
                {
                    TreeNode book = TestForms.Find<TreeView>(library).Nodes.Cast<TreeNode>().Single();
                    Assert.Equal("dt12-book - DT12 Transmission", book.Text);
                    Assert.Equal(new[] { "Harsh shifting", "About the transmission" }, book.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    // The user picks a topic in the contents, which shows it, and closes the library.
                    HtmlViewer topic = TestForms.Find<HtmlViewer>(library);
                    library.GetType().GetMethod("OnTreeViewBeforeSelect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(library, new object[] { book.TreeView, new TreeViewCancelEventArgs(book.Nodes[1], false, TreeViewAction.ByMouse) });
                    Assert.True(TestForms.Pump(() => topic.CurrentPage != null));
                    Exception failure = null;
                    System.Threading.ThreadExceptionEventHandler crash = (sender, e) => failure = e.Exception;
                    Application.ThreadException += crash;
                    try
                    {
                        library.Close();
                        Application.DoEvents();
                    }
                    finally
                    {
                        Application.ThreadException -= crash;
                    }

                    Assert.Null(failure);
                    Assert.True(library.IsDisposed);
                }
                finally
                {
                    library.Dispose();
                }
            }
        }

        [Fact]
        public void TheGuideViewerBrowsesItsChaptersAndTopicsBackAndForth()
        {
            using (ContainerHost host = new ContainerHost())
            {
                ViewCollections(host, form =>
                {
                    Pick(form, "listGuides", "DD15 Engine Guide");
                    Press(form, "buttonView");
                });
                Form viewer = Application.OpenForms.Cast<Form>().Single(f => f.Text == "DD15 Engine Guide - Engine fault codes");
                try
                {
                    HtmlViewer topics = TestForms.Find<HtmlViewer>(viewer);
                    Assert.Contains("Troubleshooting the DD15 engine.", topics.ToHtml());
                    TreeNode chapter = TestForms.Find<TreeView>(viewer).Nodes.Cast<TreeNode>().Single().Nodes.Cast<TreeNode>().Single();
                    Assert.Equal("1 Fault Codes", chapter.Text);
                    chapter.Expand();
                    Assert.Equal(new[] { "Coolant Temperature Circuit High", "Oil Pressure Too Low" }, chapter.Nodes.Cast<TreeNode>().Select(n => n.Text));
                    // The guide's front page links to a topic (a link the user follows).
                    topics.NavigateTo(topics.CurrentPage, "uri:fc_100_1");
                    Assert.Contains("Check the oil level.", topics.ToHtml());
                    // Links to the top of the page and to the topic shown stay on it.
                    topics.NavigateTo(topics.CurrentPage, "uri:doctop");
                    topics.NavigateTo(topics.CurrentPage, "uri:fc_100_1");
                    Assert.Contains("Check the oil level.", topics.ToHtml());

                    ToolStrip navigation = TestForms.Find<ToolStrip>(viewer);
                    ((ToolStripSplitButton)navigation.Items["toolStripSplitButtonBack"]).PerformButtonClick();
                    Assert.Contains("Troubleshooting the DD15 engine.", topics.ToHtml());
                    ((ToolStripSplitButton)navigation.Items["toolStripSplitButtonForward"]).PerformButtonClick();
                    Assert.Contains("Check the oil level.", topics.ToHtml());
                }
                finally
                {
                    viewer.Dispose();
                }
            }
        }

        private sealed class Option : ITroubleshootingOption
        {
            public Option(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public object Tag { get; set; }
        }

        [Fact]
        public void TheControlsLayOutTheButtonsOfEachModeAndRefuseTheOthers()
        {
            using (Form form = new Form())
            {
                TroubleshootingControls controls = new TroubleshootingControls();
                form.Controls.Add(controls);
                form.Show();
                Func<string, Button> button = name => (Button)Find(controls, name);
                Assert.Equal(TroubleshootingControlMode.PassFail, controls.Mode);

                controls.SetControls(TroubleshootingControlMode.YesNo, TroubleshootingButtons.Yes | TroubleshootingButtons.No);
                Assert.True(button("buttonYes").Enabled && button("buttonNo").Enabled && button("buttonNo").Visible);
                Assert.False(button("buttonNext").Visible || button("buttonBack").Enabled);
                Assert.Throws<ArgumentException>(() => controls.SetControls(TroubleshootingControlMode.YesNo, TroubleshootingButtons.Next));

                // An option mode: one button per option (the buttons without a name), only the selected one enabled, its
                // click naming its option; Yes and No go. A second option list replaces the buttons of the first.
                ITroubleshootingOption chosen = null;
                controls.Option += (sender, e) => chosen = e.TroubleshootingOption;
                Func<Button[]> options = () => Find(controls, "flowLayoutPanel").Controls.OfType<Button>().Where(b => b.Name.Length == 0).OrderBy(b => b.Text).ToArray();
                controls.SetControls(TroubleshootingButtons.Back, new[] { new Option("Open circuit"), new Option("Short circuit") }, "Short circuit");
                Assert.Equal(new[] { false, true }, options().Select(b => b.Enabled));
                Assert.False(button("buttonYes").Visible || button("buttonNo").Visible);
                options().Single(b => b.Enabled).PerformClick();
                Assert.Equal("Short circuit", chosen.Name);
                controls.SetControls(TroubleshootingButtons.Back, new[] { new Option("Connector"), new Option("Harness") }, "Connector");
                Assert.Equal(new[] { "Connector", "Harness" }, options().Select(b => b.Text));
                options().Single(b => b.Enabled).PerformClick();
                Assert.Equal("Connector", chosen.Name);

                // Finishing leaves nothing to cancel.
                controls.SetControls(TroubleshootingControlMode.Finish, TroubleshootingButtons.Finish);
                Assert.True(button("buttonFinish").Enabled);
                Assert.False(button("buttonCancel").Enabled);
                Assert.Throws<ArgumentException>(() => controls.SetControls(TroubleshootingControlMode.NoButtons, TroubleshootingButtons.None));
            }
        }

        [Fact]
        public void AGuideThatFailsItsSchemaIsLeftOutWhileTheOthersLoad()
        {
            using (ContainerHost host = new ContainerHost())
            {
                Assert.True(File.Exists(Path.Combine(InstalledData.TroubleshootingFolder, "Guides", "BrokenGuide.xml")));
                string[] libraries = null;
                ViewCollections(host, form =>
                {
                    libraries = ((ListView)Find(form, "listGuides")).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    form.Close();
                });
                Assert.Equal(new[] { "DD15 Engine Guide", "dt12-book" }, libraries.OrderBy(l => l));
            }
        }
    }
}
