// Stand-in for the logging types of the outside diagnostics library SapiLayer1: LogFileCollection, LogFile,
// Label and LabelCollection. A recording (Sapi.LogFiles.StartLog .. StopLog) is written as the stand-in's own
// plain XML ("DrumrollLog"): the channels with their sessions, states, ECU infos, instrument values with their
// sample times, fault codes with their incidents and environment data, and the labels. LogFile reads it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    public class LogFileCollection : IEnumerable<LogFile>
    {
        private readonly Sapi sapi;
        private readonly List<LogFile> items = new List<LogFile>();
        private readonly object recordingLock = new object();
        private LabelCollection loggedLabels = new LabelCollection();
        private string recordingPath;
        private DateTime recordingStart;
        private List<Channel> recordedChannels;

        internal LogFileCollection(Sapi sapi)
        {
            this.sapi = sapi;
            sapi.Channels.ConnectCompleteEvent += (sender, e) =>
            {
                lock (recordingLock)
                {
                    Channel channel = sender as Channel;
                    if (recordedChannels != null && e.Succeeded && !recordedChannels.Contains(channel))
                    {
                        recordedChannels.Add(channel);
                    }
                }
            };
        }

        public event EventHandler LogFileLabelsChangedEvent;

        /// <summary>The open (loaded) log files.</summary>
        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public LogFile this[int index]
        {
            get { lock (items) return items[index]; }
        }

        /// <summary>True while a recording runs.</summary>
        public bool Logging
        {
            get { lock (recordingLock) return recordedChannels != null; }
        }

        /// <summary>The labels of the running (or last) recording.</summary>
        public LabelCollection LoggedLabels
        {
            get { return loggedLabels; }
        }

        /// <summary>Starts recording the live channels (and those that connect later) into a log file at path.</summary>
        public void StartLog(string path)
        {
            StopLog();
            lock (recordingLock)
            {
                recordingPath = path;
                recordingStart = DateTime.Now;
                recordedChannels = sapi.Channels.Where(c => c.Online).ToList();
                loggedLabels = new LabelCollection();
            }
        }

        /// <summary>Ends the recording and writes its log file; nothing when no recording runs.</summary>
        public void StopLog()
        {
            string path;
            DateTime start;
            List<Channel> channels;
            lock (recordingLock)
            {
                if (recordedChannels == null)
                {
                    return;
                }

                path = recordingPath;
                start = recordingStart;
                channels = recordedChannels;
                recordedChannels = null;
            }

            LogWriter.Write(path, start, DateTime.Now, channels, loggedLabels);
        }

        /// <summary>Adds a label at the present time to the recording; nothing when no recording runs.</summary>
        public void LabelLog(string text)
        {
            AddLabel(text, null);
        }

        /// <summary>Reads a log file and opens it (it joins this collection until LogFile.Close).</summary>
        public LogFile Load(string path)
        {
            LogFile log = LogReader.Read(sapi, path);
            lock (items) items.Add(log);
            return log;
        }

        internal void AddLabel(string text, Ecu ecu)
        {
            if (!Logging)
            {
                return;
            }

            loggedLabels.Add(new Label(text, DateTime.Now, ecu));
            EventHandler handler = LogFileLabelsChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void Remove(LogFile log)
        {
            lock (items) items.Remove(log);
        }

        public IEnumerator<LogFile> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A log file read back: its channels (as recorded), labels, time span and playback position.</summary>
    public class LogFile
    {
        private readonly Sapi sapi;
        private DateTime currentTime;

        internal LogFile(Sapi sapi, string path, DateTime start, DateTime end)
        {
            this.sapi = sapi;
            Path = path;
            StartTime = start;
            EndTime = end;
            currentTime = start;
            AllChannels = new ChannelBaseCollection(this);
            Channels = new ChannelBaseCollection(this);
            Labels = new LabelCollection();
        }

        public event EventHandler LogFilePlaybackUpdateEvent;

        /// <summary>Every channel the log recorded, in recorded order.</summary>
        public ChannelBaseCollection AllChannels { get; private set; }

        /// <summary>The channels connected at the playback position (they connect and disconnect as it moves).</summary>
        public ChannelBaseCollection Channels { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public LabelCollection Labels { get; private set; }

        /// <summary>The playback position; setting it seeks: channels, instrument values and fault incidents follow it.</summary>
        public DateTime CurrentTime
        {
            get
            {
                return currentTime;
            }

            set
            {
                currentTime = value;
                foreach (Channel channel in AllChannels)
                {
                    bool connected = channel.Sessions.Any(s => s.StartTime <= value && value <= s.EndTime);
                    if (connected && !Channels.Contains(channel))
                    {
                        Channels.Add(channel);
                        Channels.RaiseConnectComplete(channel, null);
                    }
                    else if (!connected && Channels.Contains(channel))
                    {
                        Channels.Remove(channel);
                        Channels.RaiseDisconnectComplete(channel);
                    }

                    foreach (Instrument instrument in channel.Instruments)
                    {
                        instrument.RaiseUpdate();
                    }
                }

                EventHandler handler = LogFilePlaybackUpdateEvent;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        internal string Path { get; private set; }

        /// <summary>Closes the log file (it leaves Sapi.LogFiles).</summary>
        public void Close()
        {
            if (sapi != null)
            {
                sapi.LogFiles.Remove(this);
            }
        }

        /// <summary>Writes the part of this log between start and end as a log file at path.</summary>
        public void Extract(string path, DateTime start, DateTime end)
        {
            LogWriter.Write(path, start, end, AllChannels, Labels.Where(l => start <= l.Time && l.Time <= end));
        }
    }

    /// <summary>A named moment of a recording, optionally of one ECU.</summary>
    public class Label
    {
        internal Label(string name, DateTime time, Ecu ecu)
        {
            Name = name;
            Time = time;
            Ecu = ecu;
        }

        public string Name { get; private set; }

        public DateTime Time { get; private set; }

        public Ecu Ecu { get; private set; }
    }

    public class LabelCollection : IEnumerable<Label>
    {
        private readonly List<Label> items = new List<Label>();

        internal LabelCollection()
        {
        }

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        internal void Add(Label label)
        {
            lock (items) items.Add(label);
        }

        public IEnumerator<Label> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Writes channels and labels between two times as a DrumrollLog document.</summary>
    internal static class LogWriter
    {
        private static readonly string[] EcuAttributes = { "name", "displayName", "shortDescription", "descriptionFile", "dataVersion", "protocol", "priority", "identifier", "snapshots" };
        private static readonly string[] InstrumentAttributes = { "qualifier", "name", "shortName", "description", "units", "min", "max", "precision", "visible", "accessLevel", "request", "bytePosition", "bitPosition", "proprietaryContent", "destinationAddress" };

        public static void Write(string path, DateTime start, DateTime end, IEnumerable<Channel> channels, IEnumerable<Label> labels)
        {
            XElement root = new XElement("DrumrollLog", new XAttribute("version", 1), Time("start", start), Time("end", end));
            foreach (Channel channel in channels)
            {
                root.Add(WriteChannel(channel, start, end));
            }

            foreach (Label label in labels)
            {
                XElement element = new XElement("Label", Time("time", label.Time), new XAttribute("name", label.Name));
                if (label.Ecu != null)
                {
                    element.SetAttributeValue("ecu", label.Ecu.Name);
                }

                root.Add(element);
            }

            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            new XDocument(root).Save(path);
        }

        private static XElement WriteChannel(Channel channel, DateTime start, DateTime end)
        {
            XElement ecu = Definitions.Describe("Ecu", channel.Ecu.Definition, EcuAttributes);
            ecu.SetAttributeValue("type", null);
            ecu.Add(channel.Ecu.Definition.Elements("Property").Select(p => new XElement(p)));
            XElement variant = channel.Ecu.Definition.Elements("Variant").FirstOrDefault(v => Definitions.Text(v, "name") == channel.DiagnosisVariant.Name);
            ecu.Add(variant != null ? new XElement(variant) : new XElement("Variant", new XAttribute("name", channel.DiagnosisVariant.Name)));

            XElement element = new XElement("Channel", new XAttribute("ecu", channel.Ecu.Name), new XAttribute("variant", channel.DiagnosisVariant.Name), ecu);
            foreach (Session session in channel.Sessions.Where(s => s.StartTime <= end && s.EndTime >= start))
            {
                element.Add(new XElement("Session", Time("start", Max(session.StartTime, start)), Time("end", Min(session.EndTime, end))));
            }

            foreach (CommunicationsStateValue state in channel.CommunicationsStateValues.Where(s => start <= s.Time && s.Time <= end))
            {
                XElement value = new XElement("State", Time("time", state.Time), new XAttribute("value", state.Value));
                if (state.Additional != null)
                {
                    value.SetAttributeValue("additional", state.Additional);
                }

                element.Add(value);
            }

            foreach (EcuInfo info in channel.EcuInfos.Where(i => i.Value != null))
            {
                XElement described = Definitions.Describe("EcuInfo", info.Definition, "qualifier", "name", "group", "visible");
                described.SetAttributeValue("type", null);
                described.SetAttributeValue("value", info.Value);
                element.Add(described);
            }

            foreach (Instrument instrument in channel.Instruments)
            {
                List<InstrumentValue> values = instrument.InstrumentValues.Where(v => v.LastSampleTime >= start && v.FirstSampleTime <= end).ToList();
                if (values.Count > 0)
                {
                    XElement described = Definitions.Describe("Instrument", instrument.Definition, InstrumentAttributes);
                    described.Add(values.Select(v => new XElement("Value", Time("first", v.FirstSampleTime), Time("last", v.LastSampleTime),
                        new XAttribute("count", v.ItemSampleCount), new XAttribute("segmentStart", v.ContiguousSegmentStart), Definitions.FormatValue(v.Value))));
                    element.Add(described);
                }
            }

            foreach (FaultCode code in channel.FaultCodes)
            {
                XElement described = new XElement("FaultCode");
                foreach (string name in new[] { "code", "number", "mode", "text", "name", "qualifier" })
                {
                    described.SetAttributeValue(name, Definitions.Text(code.Definition, name));
                }

                // The current incident of a live channel lasts until the end of the recording.
                FaultCodeIncident ongoing = channel.LogFile == null ? code.FaultCodeIncidents.Current : null;
                described.Add(code.FaultCodeIncidents.Select(i => new { Incident = i, End = i == ongoing ? Max(i.EndTime, end) : i.EndTime })
                    .Where(i => i.End >= start && i.Incident.StartTime <= end).Select(i => WriteIncident("Incident", i.Incident, i.End)));
                described.Add(code.Snapshots.Where(i => start <= i.StartTime && i.StartTime <= end).Select(i => WriteIncident("Snapshot", i, i.EndTime)));
                if (described.HasElements)
                {
                    element.Add(described);
                }
            }

            return element;
        }

        private static XElement WriteIncident(string name, FaultCodeIncident incident, DateTime end)
        {
            return new XElement(name, Time("start", incident.StartTime), Time("end", end),
                new XAttribute("active", incident.Active), new XAttribute("stored", incident.Stored), new XAttribute("pending", incident.Pending),
                new XAttribute("mil", incident.Mil), new XAttribute("testFailed", incident.TestFailedSinceLastClear), new XAttribute("functions", (int)incident.Functions),
                incident.EnvironmentDatas.Select(d =>
                {
                    XElement data = new XElement("EnvironmentData");
                    foreach (string attribute in new[] { "qualifier", "name", "units", "precision" })
                    {
                        data.SetAttributeValue(attribute, Definitions.Text(d.Definition, attribute));
                    }

                    data.SetAttributeValue("value", RawValues.Format(d.Value));
                    return data;
                }));
        }

        private static XAttribute Time(string name, DateTime time)
        {
            return new XAttribute(name, Sapi.TimeToString(time));
        }

        private static DateTime Max(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }

        private static DateTime Min(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }
    }

    /// <summary>Reads a DrumrollLog document. Malformed XML throws XmlException; a document that is not a log, DataException.</summary>
    internal static class LogReader
    {
        public static LogFile Read(Sapi sapi, string path)
        {
            XElement root = XDocument.Load(path).Root;
            if (root.Name != "DrumrollLog")
            {
                throw new DataException("The file " + path + " is not a DrumrollLog.");
            }

            LogFile log = new LogFile(sapi, path, Definitions.Time(root, "start"), Definitions.Time(root, "end"));
            Dictionary<string, Ecu> ecus = new Dictionary<string, Ecu>();
            foreach (XElement element in root.Elements("Channel"))
            {
                string ecuName = Definitions.Required(element, "ecu");
                XElement description = element.Element("Ecu") ?? new XElement("Ecu", new XAttribute("name", ecuName));
                Ecu ecu = Resolve(sapi, ecus, ecuName, description);
                string variantName = Definitions.Required(element, "variant");
                DiagnosisVariant variant = ecu.DiagnosisVariants[variantName];
                if (variant == null)
                {
                    variant = new DiagnosisVariant(ecu, description.Elements("Variant").FirstOrDefault(v => Definitions.Text(v, "name") == variantName) ?? new XElement("Variant", new XAttribute("name", variantName)));
                    ecu.DiagnosisVariants.Add(variant);
                }

                log.AllChannels.Add(ReadChannel(sapi, log, ecu, variant, element));
            }

            foreach (XElement label in root.Elements("Label"))
            {
                string ecuName = Definitions.Text(label, "ecu");
                log.Labels.Add(new Label(Definitions.Required(label, "name"), Definitions.Time(label, "time"), ecuName == null ? null : Resolve(sapi, ecus, ecuName, new XElement("Ecu", new XAttribute("name", ecuName)))));
            }

            log.CurrentTime = log.StartTime;
            return log;
        }

        private static Ecu Resolve(Sapi sapi, Dictionary<string, Ecu> ecus, string name, XElement description)
        {
            Ecu ecu;
            if (!ecus.TryGetValue(name, out ecu))
            {
                ecu = (sapi != null ? sapi.Ecus[name] : null) ?? new Ecu(description);
                ecus[name] = ecu;
            }

            return ecu;
        }

        private static Channel ReadChannel(Sapi sapi, LogFile log, Ecu ecu, DiagnosisVariant variant, XElement element)
        {
            Channel channel = new Channel(sapi, ecu, variant, null, log);
            foreach (XElement session in element.Elements("Session"))
            {
                channel.AddLoggedSession(new Session(Definitions.Time(session, "start"), Definitions.Time(session, "end")));
            }

            foreach (XElement state in element.Elements("State"))
            {
                channel.CommunicationsStateValues.Add(new CommunicationsStateValue(ParseEnum<CommunicationsState>(state, "value"), Definitions.Text(state, "additional"), channel, Definitions.Time(state, "time")));
            }

            foreach (XElement info in element.Elements("EcuInfo"))
            {
                EcuInfo ecuInfo = new EcuInfo(channel, info);
                ecuInfo.SetValue(Definitions.Text(info, "value"));
                channel.EcuInfos.Add(ecuInfo);
            }

            foreach (XElement definition in element.Elements("Instrument"))
            {
                Instrument instrument = new Instrument(channel, definition);
                foreach (XElement value in definition.Elements("Value"))
                {
                    instrument.InstrumentValues.AddLogged(instrument.ParseValue(value.Value), Definitions.Time(value, "first"), Definitions.Time(value, "last"),
                        Definitions.Int(value, "count") ?? 1, Definitions.Bool(value, "segmentStart", false));
                }

                channel.Instruments.Add(instrument);
            }

            foreach (XElement definition in element.Elements("FaultCode"))
            {
                FaultCode code = new FaultCode(channel.FaultCodes, definition);
                foreach (XElement incident in definition.Elements("Incident"))
                {
                    code.FaultCodeIncidents.Add(ReadIncident(code, incident));
                }

                foreach (XElement snapshot in definition.Elements("Snapshot"))
                {
                    code.Snapshots.Add(ReadIncident(code, snapshot));
                }

                channel.FaultCodes.Add(code);
            }

            return channel;
        }

        private static FaultCodeIncident ReadIncident(FaultCode code, XElement element)
        {
            FaultCodeIncident incident = new FaultCodeIncident(code, ParseEnum<ActiveStatus>(element, "active"), ParseEnum<StoredStatus>(element, "stored"),
                ParseEnum<PendingStatus>(element, "pending"), ParseEnum<MilStatus>(element, "mil"), ParseEnum<TestFailedSinceLastClearStatus>(element, "testFailed"),
                (ReadFunctions)(Definitions.Int(element, "functions") ?? 0), Definitions.Time(element, "start"), Definitions.Time(element, "end"));
            foreach (XElement data in element.Elements("EnvironmentData"))
            {
                incident.EnvironmentDatas.Add(new EnvironmentData(incident, data, RawValues.Parse(Definitions.Text(data, "value"))));
            }

            return incident;
        }

        private static T ParseEnum<T>(XElement element, string name) where T : struct
        {
            T value;
            if (!Enum.TryParse(Definitions.Required(element, name), out value))
            {
                throw new DataException(string.Format(CultureInfo.InvariantCulture, "Element {0} has an unknown {1} '{2}'.", element.Name, name, Definitions.Text(element, name)));
            }

            return value;
        }
    }
}
