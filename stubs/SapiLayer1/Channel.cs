// Stand-in for the connection types of the outside diagnostics library SapiLayer1: Channel, ChannelBaseCollection,
// ChannelCollection, Session(Collection), CommunicationsState and CommunicationsStateValue(Collection).
// A live channel talks to an ECU of the simulated vehicle; an offline channel only holds an ECU's description;
// a log-file channel holds what a log file recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace SapiLayer1
{
    /// <summary>
    /// What a channel is doing. Connected, OnLine and Communications_Normal_Messaging_Complete are other names of Online
    /// (the idle state of a live channel).
    /// FaultCodesCleared and ClearActivity only mark clearings in the CommunicationsStateValues.
    /// </summary>
    public enum CommunicationsState
    {
        None,
        Offline,
        Connecting,
        OnlineButNotInitialized,
        Online,
        Disconnecting,
        ReadECUInformation,
        ReadFaults,
        ReadSnapshot,
        ReadInstrument,
        ReadParameters,
        WriteParameters,
        ProcessVCP,
        ExecuteService,
        ResetFaults,
        ResetSingleFault,
        ByteMessage,
        Flash,
        LogFilePlayback,
        LogFilePaused,
        CommunicationsError,
        VehicleIdentificationError,
        FaultCodesCleared,
        ClearActivity,
        Closed,
        Abort,
        SessionStart,
        Disabled,
        Disconnected,
        Idle,
        Initializing,
        Failure,
        UninitializedState,
        Communications,
        Communications_Init_Complete,
        Communications_Information_Message_Complete,
        Communications_Halted,
        Communications_Idle,
        Communications_Pending,
        Connected = Online,
        OnLine = Online,
        Communications_Normal_Messaging_Complete = Online,
    }

    /// <summary>One entry of a channel's state history.</summary>
    public class CommunicationsStateValue
    {
        internal CommunicationsStateValue(CommunicationsState value, string additional, Channel channel, DateTime time)
        {
            Value = value;
            Additional = additional;
            Channel = channel;
            Time = time;
        }

        public CommunicationsState Value { get; private set; }

        /// <summary>Extra text: an error message, or the code of a cleared fault.</summary>
        public string Additional { get; private set; }

        public Channel Channel { get; private set; }

        public DateTime Time { get; private set; }
    }

    public class CommunicationsStateValueCollection : IEnumerable<CommunicationsStateValue>
    {
        private readonly List<CommunicationsStateValue> items = new List<CommunicationsStateValue>();

        internal CommunicationsStateValueCollection()
        {
        }

        internal void Add(CommunicationsStateValue value)
        {
            lock (items) items.Add(value);
        }

        public IEnumerator<CommunicationsStateValue> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A time span during which a channel was connected.</summary>
    public class Session
    {
        internal Session(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }

        public DateTime StartTime { get; private set; }

        /// <summary>DateTime.MaxValue while the session lasts.</summary>
        public DateTime EndTime { get; internal set; }
    }

    public class SessionCollection : IEnumerable<Session>
    {
        private readonly List<Session> items = new List<Session>();

        internal SessionCollection()
        {
        }

        internal void Add(Session session)
        {
            lock (items) items.Add(session);
        }

        internal Session Last
        {
            get { lock (items) return items.LastOrDefault(); }
        }

        public IEnumerator<Session> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A set of channels; it reports channels connecting and disconnecting (sender: the channel).</summary>
    public class ChannelBaseCollection : IEnumerable<Channel>
    {
        private readonly List<Channel> items = new List<Channel>();

        internal ChannelBaseCollection(LogFile logFile)
        {
            LogFile = logFile;
        }

        public event ConnectCompleteEventHandler ConnectCompleteEvent;

        public event DisconnectCompleteEventHandler DisconnectCompleteEvent;

        /// <summary>The log file whose channels these are, or null for live channels.</summary>
        public LogFile LogFile { get; private set; }

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        internal bool Contains(Channel channel)
        {
            lock (items) return items.Contains(channel);
        }

        internal void Add(Channel channel)
        {
            lock (items) items.Add(channel);
        }

        internal void Remove(Channel channel)
        {
            lock (items) items.Remove(channel);
        }

        internal void RaiseConnectComplete(Channel channel, Exception exception)
        {
            ConnectCompleteEventHandler handler = ConnectCompleteEvent;
            if (handler != null)
            {
                handler(channel, new ResultEventArgs(exception));
            }
        }

        internal void RaiseDisconnectComplete(Channel channel)
        {
            DisconnectCompleteEventHandler handler = DisconnectCompleteEvent;
            if (handler != null)
            {
                handler(channel, EventArgs.Empty);
            }
        }

        public IEnumerator<Channel> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The live channels (Sapi.Channels); connections to the vehicle are opened here.</summary>
    public class ChannelCollection : ChannelBaseCollection
    {
        private readonly Sapi sapi;

        internal ChannelCollection(Sapi sapi)
            : base(null)
        {
            this.sapi = sapi;
        }

        /// <summary>
        /// Connects to the ECU in the vehicle: the channel joins this collection, ConnectCompleteEvent is raised,
        /// then the channel reads the ECU's information and fault codes (InitCompleteEvent) and starts sampling its
        /// marked instruments. Returns the live channel, the one already open for the ECU, or null when the ECU
        /// does not answer (ConnectCompleteEvent then carries the error).
        /// </summary>
        public Channel Connect(Ecu ecu)
        {
            Channel open = this.FirstOrDefault(c => c.Ecu == ecu);
            if (open != null)
            {
                return open;
            }

            EcuDevice device = sapi.GetDevice(ecu);
            Channel channel = new Channel(sapi, ecu, ecu.DiagnosisVariants[device.VariantName] ?? ecu.DiagnosisVariants.FirstOrDefault(), device, null);
            channel.SetState(CommunicationsState.Connecting, null);
            if (!device.Present)
            {
                CaesarException error = new CaesarException(CaesarException.NoResponse, "The ECU " + ecu.Name + " does not answer.");
                channel.SetState(CommunicationsState.CommunicationsError, error.Message);
                RaiseConnectComplete(channel, error);
                return null;
            }

            Add(channel);
            channel.Open();
            RaiseConnectComplete(channel, null);
            channel.Initialize();
            return channel;
        }

        /// <summary>A channel on the description of a diagnosis variant, without talking to the ECU; not listed here.</summary>
        public Channel OpenOffline(DiagnosisVariant variant)
        {
            Channel channel = new Channel(sapi, variant.Ecu, variant, null, null);
            channel.SetState(CommunicationsState.Offline, null);
            return channel;
        }
    }

    public class Channel : IDisposable
    {
        private readonly SynchronizationContext context;
        private readonly object communication = new object();
        private readonly object sampling = new object();
        private Timer sampleTimer;
        private bool online;
        private CommunicationsState state = CommunicationsState.None;

        internal Channel(Sapi sapi, Ecu ecu, DiagnosisVariant variant, EcuDevice device, LogFile logFile)
        {
            context = SynchronizationContext.Current;
            Sapi = sapi;
            Ecu = ecu;
            DiagnosisVariant = variant;
            Device = device;
            LogFile = logFile;
            CommunicationsStateValues = new CommunicationsStateValueCollection();
            Sessions = new SessionCollection();
            EcuInfos = new EcuInfoCollection();
            Instruments = new InstrumentCollection();
            if (logFile != null)
            {
                Parameters = new ParameterCollection(this, Enumerable.Empty<XElement>());
                Services = new ServiceCollection(this, Enumerable.Empty<XElement>());
                FaultCodes = new FaultCodeCollection(this, Enumerable.Empty<XElement>());
                CodingParameterGroups = new CodingParameterGroupCollection(this, Enumerable.Empty<XElement>());
                state = CommunicationsState.LogFilePlayback;
                return;
            }

            // Items of the ECU's description; an item with a variants list belongs only to the variants it names.
            Func<string, IEnumerable<XElement>> items = name => ecu.Definition.Elements(name).Where(e =>
                Definitions.Text(e, "variants") == null || (variant != null && Definitions.Text(e, "variants").Split(';').Contains(variant.Name)));
            foreach (XElement info in items("EcuInfo"))
            {
                EcuInfos.Add(new EcuInfo(this, info));
            }

            foreach (XElement instrument in items("Instrument"))
            {
                Instruments.Add(new Instrument(this, instrument));
            }

            Parameters = new ParameterCollection(this, items("Parameter"));
            Services = new ServiceCollection(this, items("Service"));
            FaultCodes = new FaultCodeCollection(this, items("FaultCode"));
            CodingParameterGroups = new CodingParameterGroupCollection(this, items("CodingGroup"));
        }

        public event CommunicationsStateUpdateEventHandler CommunicationsStateUpdateEvent;

        public event CommunicationsStateValueUpdateEventHandler CommunicationsStateValueUpdateEvent;

        public event InitCompleteEventHandler InitCompleteEvent;

        public Ecu Ecu { get; private set; }

        public DiagnosisVariant DiagnosisVariant { get; private set; }

        /// <summary>True while the channel is connected to its ECU.</summary>
        public bool Online
        {
            get { return online; }
        }

        public bool IsRollCall
        {
            get { return Ecu.IsRollCall; }
        }

        public CommunicationsState CommunicationsState
        {
            get { return state; }
        }

        public CommunicationsStateValueCollection CommunicationsStateValues { get; private set; }

        public EcuInfoCollection EcuInfos { get; private set; }

        public InstrumentCollection Instruments { get; private set; }

        public ParameterCollection Parameters { get; private set; }

        public ServiceCollection Services { get; private set; }

        public FaultCodeCollection FaultCodes { get; private set; }

        public CodingParameterGroupCollection CodingParameterGroups { get; private set; }

        /// <summary>The other channels (live, or of the same log file) on an ECU with the same identifier.</summary>
        public ChannelBaseCollection RelatedChannels
        {
            get
            {
                ChannelBaseCollection related = new ChannelBaseCollection(LogFile);
                IEnumerable<Channel> siblings = LogFile != null ? (IEnumerable<Channel>)LogFile.AllChannels : Sapi != null ? Sapi.Channels : Enumerable.Empty<Channel>();
                foreach (Channel channel in siblings.Where(c => c != this && Ecu.Identifier != null && Equals(c.Ecu.Identifier, Ecu.Identifier)))
                {
                    related.Add(channel);
                }

                return related;
            }
        }

        public SessionCollection Sessions { get; private set; }

        /// <summary>The log file this channel was read from; null for live and offline channels.</summary>
        public LogFile LogFile { get; private set; }

        /// <summary>The adapter port of a live channel, otherwise null.</summary>
        public ConnectionResource ConnectionResource { get; private set; }

        public DateTime StartTime
        {
            get
            {
                Session first = Sessions.FirstOrDefault();
                return first == null ? DateTime.MinValue : first.StartTime;
            }
        }

        /// <summary>End of the last session; the present time while connected.</summary>
        public DateTime EndTime
        {
            get
            {
                Session last = Sessions.Last;
                return last == null ? DateTime.MinValue : last.EndTime == DateTime.MaxValue ? DateTime.Now : last.EndTime;
            }
        }

        internal Sapi Sapi { get; private set; }

        /// <summary>The simulated ECU of a live channel, otherwise null.</summary>
        internal EcuDevice Device { get; private set; }

        /// <summary>Disconnects a live channel (DisconnectCompleteEvent); nothing for other channels.</summary>
        public void Dispose()
        {
            if (!online)
            {
                return;
            }

            lock (communication)
            {
                SetState(CommunicationsState.Disconnecting, null);
                online = false;
                if (sampleTimer != null)
                {
                    sampleTimer.Dispose();
                    sampleTimer = null;
                }

                lock (sampling)
                {
                    Sessions.Last.EndTime = DateTime.Now;
                    foreach (Instrument instrument in Instruments)
                    {
                        instrument.BreakSegment();
                    }
                }

                ConnectionResource = null;
                SetState(CommunicationsState.Offline, null);
            }

            Sapi.Channels.Remove(this);
            Sapi.Channels.RaiseDisconnectComplete(this);
        }

        public override string ToString()
        {
            return Ecu.Name;
        }

        internal void Open()
        {
            online = true;
            ConnectionResource = Ecu.GetConnectionResources().FirstOrDefault();
            Sessions.Add(new Session(DateTime.Now, DateTime.MaxValue));
            SetState(CommunicationsState.OnlineButNotInitialized, null);
        }

        /// <summary>Reads the ECU's information and faults, raises InitCompleteEvent and starts sampling.</summary>
        internal void Initialize()
        {
            Operate(CommunicationsState.ReadECUInformation, () =>
            {
                foreach (EcuInfo info in EcuInfos)
                {
                    info.SetValue(Device.ReadEcuInfo(info));
                }
            });
            FaultCodes.Read();
            Raise(() =>
            {
                InitCompleteEventHandler handler = InitCompleteEvent;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
            sampleTimer = new Timer(Sample, null, 0, 25);
        }

        private void Sample(object unused)
        {
            if (!Monitor.TryEnter(sampling))
            {
                return;
            }

            try
            {
                if (online)
                {
                    DateTime now = DateTime.Now;
                    foreach (Instrument instrument in Instruments)
                    {
                        instrument.Sample(now);
                    }
                }
            }
            finally
            {
                Monitor.Exit(sampling);
            }
        }

        /// <summary>Runs an exchange with the ECU under state; a channel that is not online throws CaesarException.</summary>
        internal void Operate(CommunicationsState operation, Action work)
        {
            lock (communication)
            {
                if (!online)
                {
                    throw new CaesarException(CaesarException.NotOnline, "The channel " + Ecu.Name + " is not online.");
                }

                SetState(operation, null);
                try
                {
                    work();
                }
                finally
                {
                    SetState(CommunicationsState.Online, null);
                }
            }
        }

        /// <summary>Runs work now, or on a worker thread when not synchronous.</summary>
        internal static void Run(bool synchronous, Action work)
        {
            if (synchronous)
            {
                work();
            }
            else
            {
                ThreadPool.QueueUserWorkItem(unused => work());
            }
        }

        internal void SetState(CommunicationsState newState, string additional)
        {
            state = newState;
            AddStateValue(newState, additional);
            Raise(() =>
            {
                CommunicationsStateUpdateEventHandler handler = CommunicationsStateUpdateEvent;
                if (handler != null)
                {
                    handler(this, new CommunicationsStateEventArgs());
                }
            });
        }

        /// <summary>Records a state value (also marks such as FaultCodesCleared that leave the state as it is).</summary>
        internal void AddStateValue(CommunicationsState value, string additional)
        {
            CommunicationsStateValue entry = new CommunicationsStateValue(value, additional, this, DateTime.Now);
            CommunicationsStateValues.Add(entry);
            Raise(() =>
            {
                CommunicationsStateValueUpdateEventHandler handler = CommunicationsStateValueUpdateEvent;
                if (handler != null)
                {
                    handler(this, new CommunicationsStateValueEventArgs(entry));
                }
            });
        }

        internal void AddLoggedSession(Session session)
        {
            Sessions.Add(session);
        }

        /// <summary>Raises an event on the thread that created the channel when it has a synchronization context, else here.</summary>
        internal void Raise(Action raise)
        {
            if (context == null || context == SynchronizationContext.Current)
            {
                raise();
            }
            else
            {
                context.Post(unused => raise(), null);
            }
        }
    }
}
