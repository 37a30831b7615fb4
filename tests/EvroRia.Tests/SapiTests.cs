using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using EvroRia.Common;
using SapiLayer1;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>SapiManager on the SapiLayer1 stand-in's simulated vehicle (stubs/SapiLayer1/Vehicle.xml).</summary>
    public class SapiTests : IDisposable
    {
        private static SapiManager Manager
        {
            get { return SapiManager.GlobalInstance; }
        }

        public void Dispose()
        {
            Manager.CloseAllConnections();
            foreach (LogFile log in Manager.Sapi.LogFiles)
            {
                log.Close();
            }

            // The recording each connection started.
            if (Manager.CurrentLogFileInformation.LogFilePath.Length > 0)
            {
                File.Delete(Manager.CurrentLogFileInformation.LogFilePath);
            }
        }

        private static Channel Connect(string ecuName)
        {
            Manager.RefreshAutoConnect();
            return Manager.ActiveChannels.Single(c => c.Ecu.Name == ecuName);
        }

        /// <summary>Marks the instrument and waits until it has been sampled count times.</summary>
        private static void Sample(Instrument instrument, int count)
        {
            using (CountdownEvent samples = new CountdownEvent(count))
            {
                InstrumentUpdateEventHandler handler = (sender, e) =>
                {
                    if (!samples.IsSet)
                    {
                        samples.Signal();
                    }
                };
                instrument.InstrumentUpdateEvent += handler;
                instrument.Marked = true;
                Assert.True(samples.Wait(TimeSpan.FromSeconds(10)));
                instrument.Marked = false;
                instrument.InstrumentUpdateEvent -= handler;
            }
        }

        [Fact]
        public void AnOfflineConnectionHoldsTheDescriptionAndAConnectedChannelsInstrumentsUpdate()
        {
            Ecu engine = Manager.Sapi.Ecus["MCM21T"];
            Channel offline = Manager.OpenOfflineConnection(SapiManager.GetCurrentDiagnosisVariants(engine)["MCM21T_R07"]);
            Assert.False(offline.Online);
            Assert.Null(SapiManager.GetVehicleIdentificationNumber(offline));
            Assert.NotNull(offline.Instruments["DT_AS010_Engine_Speed"]);

            List<Channel> connected = new List<Channel>();
            ConnectCompleteEventHandler handler = (sender, e) => connected.Add((Channel)sender);
            Manager.ActiveChannels.ConnectCompleteEvent += handler;
            Channel channel = Connect("MCM21T");
            Manager.ActiveChannels.ConnectCompleteEvent -= handler;
            Assert.Contains(channel, connected);
            Assert.True(channel.Online);
            Assert.Equal(CommunicationsState.Online, channel.CommunicationsState);
            Assert.Equal("MCM21T_R08", channel.DiagnosisVariant.Name);
            Assert.Equal("1FUJGLDR5CLBP8834", SapiManager.GetVehicleIdentificationNumber(channel));
            Assert.DoesNotContain(Manager.ActiveChannels, c => c.Ecu.Name == "ACM21T");

            Instrument speed = channel.Instruments["DT_AS010_Engine_Speed"];
            Sample(speed, 3);
            InstrumentValueCollection values = speed.InstrumentValues;
            Assert.True(values.Sum(v => v.ItemSampleCount) >= 3);
            Assert.All(values, v => Assert.InRange((double)v.Value, 600.0, 1800.0));
            Assert.True(values.Current.LastSampleTime > values[0].FirstSampleTime);
            Assert.Same(values.Current, values.GetCurrentAtTime(DateTime.Now));

            Instrument ignition = Connect("virtual").Instruments["ignitionStatus"];
            Sample(ignition, 1);
            Assert.Equal("On", ((Choice)ignition.InstrumentValues.Current.Value).Name);
        }

        [Fact]
        public void ALoggedSessionLoadsBackWithItsChannelsValuesAndLabels()
        {
            Channel channel = Connect("MCM21T");
            Assert.True(Manager.Sapi.LogFiles.Logging);
            string path = Manager.CurrentLogFileInformation.LogFilePath;
            Assert.Equal("1FUJGLDR5CLBP8834", SapiManager.ParseVin.Match(Path.GetFileName(path)).Groups["vin"].Value);

            Instrument coolant = channel.Instruments["DT_AS014_Coolant_Temperature"];
            Sample(coolant, 3);
            Manager.Sapi.LogFiles.LabelLog("Before the service");
            channel.Services.Execute("RT_Cylinder_Cutout(2)", true);
            List<string> labels = Manager.Labels.Select(l => l.Name).ToList();
            List<string> liveChannels = Manager.ActiveChannels.Select(c => c.ToString()).ToList();
            Manager.CloseAllConnections();
            Assert.False(Manager.Sapi.LogFiles.Logging);

            LogFile log = Manager.LoadLogFile(path);
            Assert.True(Manager.LogFileIsOpen);
            Assert.False(Manager.Online);
            Assert.Equal(liveChannels, Manager.LogFileAllChannels.Select(c => c.ToString()));
            Assert.Equal("Before the service", labels[0]);
            Assert.StartsWith("RT_Cylinder_Cutout(2)={2,", labels[1]);
            Assert.Equal(labels, Manager.Labels.Select(l => l.Name));

            Channel logged = log.AllChannels.Single(c => c.Ecu.Name == "MCM21T");
            Assert.Equal("MCM21T_R08", logged.DiagnosisVariant.Name);
            Assert.Equal("1FUJGLDR5CLBP8834", logged.EcuInfos["CO_VIN"].Value);
            InstrumentValueCollection live = coolant.InstrumentValues;
            InstrumentValueCollection read = logged.Instruments["DT_AS014_Coolant_Temperature"].InstrumentValues;
            Assert.Equal(live.Select(v => Tuple.Create(v.FirstSampleTime, v.LastSampleTime, v.Value)), read.Select(v => Tuple.Create(v.FirstSampleTime, v.LastSampleTime, v.Value)));
            Assert.Contains(logged.FaultCodes["DTC_110_3"].FaultCodeIncidents, i => i.Active == ActiveStatus.Active && i.EnvironmentDatas.Any());

            // An event list that was closed no longer follows the playback.
            SeekTimeListView events = new SeekTimeListView();
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                form.Controls.Add(events);
                form.Show();
            }

            Delegate playback = (Delegate)typeof(LogFile).GetField("LogFilePlaybackUpdateEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(log);
            Assert.True(playback == null || playback.GetInvocationList().All(d => d.Target != events));

            log.CurrentTime = live[live.Count - 1].FirstSampleTime;
            Assert.Same(read[read.Count - 1], read.Current);
            Assert.Contains(logged, Manager.ActiveChannels);
            log.Close();
            Assert.True(Manager.Online);
        }

        [Theory]
        [InlineData("<DrumrollLog start=")]
        [InlineData("<Vehicle />")]
        [InlineData("<DrumrollLog start=\"yesterday\" end=\"today\" />")]
        public void AMalformedLogRaisesAnExceptionTheFileConverterCatches(string content)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".DrumrollLog");
            File.WriteAllText(path, content);
            try
            {
                Exception e = Record.Exception(() => Manager.LoadLogFile(path));
                Assert.True(e is XmlException || e is DataException || e is FormatException, e == null ? "no exception" : e.GetType().Name);
                Assert.True(Manager.Online);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AServiceExecutesWithItsAnswerAndRefusesAnInputOutOfRange()
        {
            Channel channel = Connect("MCM21T");
            Service service = channel.Services["RT_Set_Engine_Speed"];
            ResultEventArgs result = null;
            channel.Services.ServiceCompleteEvent += (sender, e) => result = e;

            channel.Services.Execute("RT_Set_Engine_Speed(1200,Hold)", true);
            Assert.True(result.Succeeded);
            Assert.Equal(1200.0, service.OutputValues[0].Value);
            Assert.Equal("Held", ((Choice)service.OutputValues[1].Value).Name);

            CaesarException refused = Assert.Throws<CaesarException>(() => channel.Services.Execute("RT_Set_Engine_Speed(Speed=3000)", true));
            Assert.Same(refused, result.Exception);
            Assert.Equal(0x31, refused.NegativeResponseCode);
            Assert.Equal(CommunicationsState.Online, channel.CommunicationsState);
        }

        [Fact]
        public void AFaultCodeIsReadAndResetAndComesBackWhileItsCauseRemains()
        {
            Channel channel = Connect("MCM21T");
            Assert.Equal(new[] { "DTC_110_3", "DTC_100_1", "DTC_157_18" }, channel.FaultCodes.Current.Select(f => f.Qualifier));
            Assert.Equal(new[] { "DTC_157_18" }, channel.FaultCodes.GetCurrentByFunction(ReadFunctions.Pending).Select(f => f.Qualifier));
            FaultCode coolant = channel.FaultCodes["DTC_110_3"];
            FaultCodeIncident before = coolant.FaultCodeIncidents.Current;
            Assert.Equal(TriState.Set, SapiManager.GetFaultCodeConfirmedStatus(before.Mil, before.Stored));
            Assert.True(SapiManager.IsFaultActionable(before));
            Assert.Contains(channel.RelatedChannels, c => c.IsRollCall && c.FaultCodes.Current.Any(f => f.IsRelated(coolant)));

            int updates = 0;
            channel.FaultCodes.FaultCodesUpdateEvent += (sender, e) => updates++;
            channel.FaultCodes.Reset(true);
            Assert.Equal(1, updates);
            Assert.Contains(channel.CommunicationsStateValues, v => v.Value == CommunicationsState.ClearActivity);
            Assert.Equal(new[] { "DTC_110_3" }, channel.FaultCodes.Current.Select(f => f.Qualifier));
            FaultCodeIncident after = coolant.FaultCodeIncidents.Current;
            Assert.NotSame(before, after);
            Assert.Equal(TriState.NotSet, SapiManager.GetFaultCodeConfirmedStatus(after.Mil, after.Stored));
            Assert.True(SapiManager.IsFaultActionable(after));
        }

        [Fact]
        public void TheConnectedEquipmentIsKnownThroughItsElectronicsFamily()
        {
            Connect("MCM21T");
            EquipmentType engine = EquipmentType.ConnectedEquipmentTypes().Single();
            Assert.Equal("DD15", engine.Name);
            Assert.Equal(new ElectronicsFamily("Engine", "DD15"), engine.Family);
            Assert.Equal("DD15", Manager.Sapi.Ecus["MCM21T"].EquipmentName());

            // The family's devices, and those of them whose data is retrieved, among the vehicle's ECUs.
            Assert.Equal(new[] { "MCM21T", "ACM21T", "J1939-0" }, ElectronicsFamily.GetDeviceNames(engine.Family));
            Assert.Equal(new[] { "MCM21T", "ACM21T" }, ElectronicsFamily.GetDevices(engine.Family, true).Select(ecu => ecu.Name).OrderByDescending(name => name));
            Assert.Equal(new[] { engine.Family }, ElectronicsFamily.InDevices(new[] { "ACM21T", "MCM21T", "virtual" }));
            Assert.Empty(ElectronicsFamily.FromEquipment("DD13"));
        }

        [Fact]
        public void TheEventListSelectsTheLatestEventAtATimeAgainAndAgainAndLeavesTheLogWhenClosed()
        {
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                SeekTimeListView events = new SeekTimeListView();
                form.Controls.Add(events);
                form.Show();
                Manager.RefreshAutoConnect();
                System.Windows.Forms.ListView list = TestForms.Find<System.Windows.Forms.ListView>(events);
                Assert.True(TestForms.Pump(() => list.Items.Count > 1));

                // The second time a row is already selected.
                events.SelectedTime = DateTime.MaxValue;
                events.SelectedTime = DateTime.MaxValue;
                Assert.Equal(list.Items[list.Items.Count - 1], list.SelectedItems.Cast<System.Windows.Forms.ListViewItem>().Single());
            }

            // Closed, it no longer hears the log's labels.
            Assert.True(Manager.Sapi.LogFiles.Logging);
            Manager.Sapi.LogFiles.LabelLog("After the list closed");
        }

        [Fact]
        public void TheFaultListShowsEachChannelsCurrentAndPendingFaults()
        {
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                FaultList list = new FaultList();
                // The host may ask before the list has loaded.
                Assert.False(list.CanClearFaultCodes);
                form.Controls.Add(list);
                form.Show();
                Manager.RefreshAutoConnect();
                // The channels read their faults as they connect.
                string html = string.Empty;
                for (int i = 0; i < 100 && !(html.Contains("P0118-00") && html.Contains("J1939-0")); i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(50);
                    html = list.ToHtml();
                }

                // The engine's active code; not the code without a status.
                Assert.Contains("MCM21T - Engine", html);
                Assert.Contains("P0118-00", html);
                Assert.DoesNotContain("EGR Flow Insufficient", html);
                // The roll-call channel hides what the engine reports too (110/3), and keeps the rest.
                Assert.Contains("J1939 Network #1 - Special Instructions", html);
                Assert.DoesNotContain("Voltage Above Normal", html);
                Assert.DoesNotContain("TCM01T", html);
            }
        }
    }
}
