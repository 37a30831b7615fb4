// Stand-in for the fault types of the outside diagnostics library SapiLayer1: FaultCode(Collection),
// FaultCodeIncident(Collection), SnapshotCollection, EnvironmentData(Collection) and the status enums.
// A live channel reads the simulated ECU's fault memory: each read that finds a code in a new status starts an
// incident, a read that finds it unchanged extends it, and a code no longer reported has no current incident.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    // The status enums: the "not" member is 0 and the set member 1 (the program decodes status bits that way).
    public enum ActiveStatus
    {
        NotActive = 0,
        Active = 1,
        Undefined = 2,
    }

    public enum StoredStatus
    {
        NotStored = 0,
        Stored = 1,
    }

    public enum PendingStatus
    {
        NotPending = 0,
        Pending = 1,
        Undefined = 2,
    }

    public enum MilStatus
    {
        MilOff = 0,
        MilOn = 1,
    }

    public enum TestFailedSinceLastClearStatus
    {
        NotTestFailedSinceLastClear = 0,
        TestFailedSinceLastClear = 1,
    }

    /// <summary>
    /// Which reads found an incident. OBDFunctions are the reads of an OBD ECU. Activity (the incident carries
    /// fault activity), Display (it is drawn) and Event (it marks a moment) are how charts look at the same flags.
    /// </summary>
    [Flags]
    public enum ReadFunctions
    {
        None = 0,
        Current = 1,
        PermanentFaults = 2,
        Pending = 4,
        Snapshot = 8,
        OBDFunctions = Current | PermanentFaults | Pending,
        Activity = Current | Pending,
        Display = Current,
        Event = Snapshot,
    }

    public class FaultCodeCollection : ItemCollection<FaultCode>
    {
        internal FaultCodeCollection(Channel channel, IEnumerable<XElement> definitions)
        {
            Channel = channel;
            items = definitions.Select(d => new FaultCode(this, d)).ToList();
        }

        /// <summary>Raised after the fault memory was read (sender: this collection).</summary>
        public event FaultCodesUpdateEventHandler FaultCodesUpdateEvent;

        /// <summary>Raised after the snapshots were read (sender: this collection).</summary>
        public event SnapshotUpdateEventHandler SnapshotUpdateEvent;

        /// <summary>The fault code with that qualifier or code, or null.</summary>
        public FaultCode this[string name]
        {
            get { return items.FirstOrDefault(f => f.Qualifier == name) ?? items.FirstOrDefault(f => f.Code == name); }
        }

        /// <summary>The codes that have a current incident.</summary>
        public IEnumerable<FaultCode> Current
        {
            get { return items.Where(f => f.FaultCodeIncidents.Current != null).ToList(); }
        }

        public bool SupportsSnapshot
        {
            get { return Definitions.Bool(Channel.Ecu.Definition, "snapshots", false); }
        }

        public Channel Channel { get; private set; }

        /// <summary>Time of the last read of the fault memory.</summary>
        internal DateTime LastRead { get; private set; }

        /// <summary>The codes whose current incident was found by one of the functions.</summary>
        public IEnumerable<FaultCode> GetCurrentByFunction(ReadFunctions functions)
        {
            return items.Where(f => f.FaultCodeIncidents.GetCurrentByFunction(functions) != null).ToList();
        }

        /// <summary>Clears the ECU's fault memory, then reads it again.</summary>
        public void Reset(bool synchronous)
        {
            Clear(null, synchronous);
        }

        internal void Clear(FaultCode code, bool synchronous)
        {
            Channel.Run(synchronous, () =>
            {
                Exception error = null;
                try
                {
                    Channel.Operate(code == null ? CommunicationsState.ResetFaults : CommunicationsState.ResetSingleFault,
                        () => Channel.Device.ClearFaults(code == null ? null : code.Code));
                    Channel.AddStateValue(code == null ? CommunicationsState.ClearActivity : CommunicationsState.FaultCodesCleared, code == null ? Channel.Ecu.Name : code.Code);
                    Read();
                }
                catch (CaesarException e)
                {
                    error = e;
                    RaiseUpdate(e);
                }

                if (synchronous && error != null)
                {
                    throw error;
                }
            });
        }

        /// <summary>Reads the fault memory (and the snapshots where supported) and raises the update events.</summary>
        internal void Read()
        {
            Channel.Operate(CommunicationsState.ReadFaults, () =>
            {
                DateTime now = DateTime.Now;
                foreach (FaultCode code in items)
                {
                    code.FaultCodeIncidents.Observe(Channel.Device.ReadFault(code.Code), now, LastRead);
                }

                LastRead = now;
            });
            RaiseUpdate(null);
            if (SupportsSnapshot)
            {
                Channel.Operate(CommunicationsState.ReadSnapshot, () =>
                {
                    DateTime now = DateTime.Now;
                    foreach (FaultCode code in items.Where(f => f.FaultCodeIncidents.Current != null && f.Definition.Element("Snapshot") != null))
                    {
                        code.Snapshots.Add(new FaultCodeIncident(code, Channel.Device.ReadFault(code.Code), ReadFunctions.Snapshot, now, code.Definition.Element("Snapshot")));
                    }
                });
                Channel.Raise(() =>
                {
                    SnapshotUpdateEventHandler handler = SnapshotUpdateEvent;
                    if (handler != null)
                    {
                        handler(this, new ResultEventArgs(null));
                    }
                });
            }
        }

        internal void Add(FaultCode code)
        {
            items.Add(code);
        }

        internal void RaiseUpdate(Exception error)
        {
            Channel.Raise(() =>
            {
                FaultCodesUpdateEventHandler handler = FaultCodesUpdateEvent;
                if (handler != null)
                {
                    handler(this, new ResultEventArgs(error));
                }
            });
        }
    }

    public class FaultCode : IDiogenesDataItem
    {
        internal readonly XElement Definition;

        internal FaultCode(FaultCodeCollection owner, XElement definition)
        {
            Owner = owner;
            Definition = definition;
            FaultCodeIncidents = new FaultCodeIncidentCollection(this);
            Snapshots = new SnapshotCollection();
        }

        /// <summary>The code as the ECU reports it.</summary>
        public string Code { get { return Definitions.Text(Definition, "code"); } }

        /// <summary>The code's number (e.g. the SPN).</summary>
        public string Number { get { return Definitions.Text(Definition, "number"); } }

        /// <summary>The failure mode (e.g. the FMI).</summary>
        public string Mode { get { return Definitions.Text(Definition, "mode"); } }

        public string Text { get { return Definitions.Text(Definition, "text"); } }

        public string Name { get { return Definitions.Text(Definition, "name") ?? Text; } }

        public string Qualifier { get { return Definitions.Text(Definition, "qualifier") ?? Code; } }

        public Channel Channel
        {
            get { return Owner.Channel; }
        }

        bool IDiogenesDataItem.Visible { get { return Definitions.Bool(Definition, "visible", true); } }

        string IDiogenesDataItem.GroupName { get { return Definitions.Text(Definition, "groupName") ?? string.Empty; } }

        string IDiogenesDataItem.Units { get { return string.Empty; } }

        ChoiceCollection IDiogenesDataItem.Choices { get { return Definitions.Choices(null); } }

        public FaultCodeIncidentCollection FaultCodeIncidents { get; private set; }

        public SnapshotCollection Snapshots { get; private set; }

        /// <summary>The incident set by Manipulate, or null.</summary>
        public object ManipulatedValue
        {
            get { return FaultCodeIncidents.Manipulated; }
        }

        internal FaultCodeCollection Owner { get; private set; }

        /// <summary>True when other stands for the same fault: the same number and mode.</summary>
        public bool IsRelated(FaultCode other)
        {
            return other != null && Number != null && Number == other.Number && Mode == other.Mode;
        }

        /// <summary>Clears this code in the ECU's fault memory, then reads the fault memory again.</summary>
        public void Reset(bool synchronous)
        {
            Owner.Clear(this, synchronous);
        }

        /// <summary>Makes the code report the given status (test tooling) until ClearManipulation.</summary>
        public void Manipulate(ActiveStatus active, StoredStatus stored, PendingStatus pending, MilStatus mil, TestFailedSinceLastClearStatus testFailedSinceLastClear, ReadFunctions functions)
        {
            FaultCodeIncidents.Manipulated = new FaultCodeIncident(this, active, stored, pending, mil, testFailedSinceLastClear, functions, DateTime.Now, DateTime.Now);
            Owner.RaiseUpdate(null);
        }

        public void ClearManipulation()
        {
            FaultCodeIncidents.Manipulated = null;
            Owner.RaiseUpdate(null);
        }
    }

    public class FaultCodeIncidentCollection : IEnumerable<FaultCodeIncident>
    {
        private readonly FaultCode code;
        private readonly List<FaultCodeIncident> items = new List<FaultCodeIncident>();

        internal FaultCodeIncidentCollection(FaultCode code)
        {
            this.code = code;
        }

        public event FaultCodeIncidentUpdateEventHandler FaultCodeIncidentUpdateEvent;

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        /// <summary>
        /// The incident in force: a manipulated one; for a log-file channel the one spanning the playback position;
        /// otherwise the one the last read found (null when that read did not report the code).
        /// </summary>
        public FaultCodeIncident Current
        {
            get
            {
                if (Manipulated != null)
                {
                    return Manipulated;
                }

                lock (items)
                {
                    LogFile log = code.Channel.LogFile;
                    if (log != null)
                    {
                        return items.LastOrDefault(i => i.StartTime <= log.CurrentTime && log.CurrentTime <= i.EndTime);
                    }

                    FaultCodeIncident last = items.LastOrDefault();
                    return last != null && last.EndTime == code.Owner.LastRead ? last : null;
                }
            }
        }

        internal FaultCodeIncident Manipulated { get; set; }

        /// <summary>The current incident if one of the functions found it, else null.</summary>
        public FaultCodeIncident GetCurrentByFunction(ReadFunctions functions)
        {
            FaultCodeIncident current = Current;
            return current != null && (current.Functions & functions) != ReadFunctions.None ? current : null;
        }

        public void CopyTo(FaultCodeIncident[] array, int index)
        {
            lock (items) items.CopyTo(array, index);
        }

        internal void Add(FaultCodeIncident incident)
        {
            lock (items) items.Add(incident);
        }

        /// <summary>Takes a read's status of the code: it extends the current incident when unchanged, otherwise starts one.</summary>
        internal void Observe(FaultState state, DateTime now, DateTime previousRead)
        {
            if (state == null)
            {
                return;
            }

            FaultCodeIncident incident = new FaultCodeIncident(code, state, ReadFunctions.None, now, code.Definition);
            lock (items)
            {
                FaultCodeIncident last = items.LastOrDefault();
                if (last != null && last.EndTime == previousRead && last.SameStatus(incident))
                {
                    last.EndTime = now;
                    return;
                }

                items.Add(incident);
            }

            code.Channel.Raise(() =>
            {
                FaultCodeIncidentUpdateEventHandler handler = FaultCodeIncidentUpdateEvent;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }

        public IEnumerator<FaultCodeIncident> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The freeze-frame incidents of a code.</summary>
    public class SnapshotCollection : IEnumerable<FaultCodeIncident>
    {
        private readonly List<FaultCodeIncident> items = new List<FaultCodeIncident>();

        internal SnapshotCollection()
        {
        }

        /// <summary>The latest snapshot, or null.</summary>
        public FaultCodeIncident Current
        {
            get { lock (items) return items.LastOrDefault(); }
        }

        internal void Add(FaultCodeIncident incident)
        {
            lock (items) items.Add(incident);
        }

        public IEnumerator<FaultCodeIncident> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A span of time during which a code kept one status, with the environment data read with it.</summary>
    public class FaultCodeIncident
    {
        internal FaultCodeIncident(FaultCode code, ActiveStatus active, StoredStatus stored, PendingStatus pending, MilStatus mil, TestFailedSinceLastClearStatus testFailed, ReadFunctions functions, DateTime start, DateTime end)
        {
            FaultCode = code;
            Active = active;
            Stored = stored;
            Pending = pending;
            Mil = mil;
            TestFailedSinceLastClear = testFailed;
            Functions = functions;
            StartTime = start;
            EndTime = end;
            EnvironmentDatas = new EnvironmentDataCollection();
        }

        /// <summary>An incident read from the ECU at time; environment data as the definition's EnvironmentData children say.</summary>
        internal FaultCodeIncident(FaultCode code, FaultState state, ReadFunctions functions, DateTime time, XElement environment)
            : this(code, state.Active ? ActiveStatus.Active : ActiveStatus.NotActive, state.Stored ? StoredStatus.Stored : StoredStatus.NotStored,
                  state.Pending ? PendingStatus.Pending : PendingStatus.NotPending, state.Mil ? MilStatus.MilOn : MilStatus.MilOff,
                  state.TestFailed ? TestFailedSinceLastClearStatus.TestFailedSinceLastClear : TestFailedSinceLastClearStatus.NotTestFailedSinceLastClear,
                  functions != ReadFunctions.None ? functions : state.Functions, time, time)
        {
            foreach (XElement data in environment.Elements("EnvironmentData"))
            {
                EnvironmentDatas.Add(new EnvironmentData(this, data, code.Channel.Device.ReadEnvironmentData(code.Channel, data, time)));
            }
        }

        public FaultCode FaultCode { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; internal set; }

        public ActiveStatus Active { get; private set; }

        public StoredStatus Stored { get; private set; }

        public PendingStatus Pending { get; private set; }

        public MilStatus Mil { get; private set; }

        public TestFailedSinceLastClearStatus TestFailedSinceLastClear { get; private set; }

        public ReadFunctions Functions { get; private set; }

        public EnvironmentDataCollection EnvironmentDatas { get; private set; }

        internal bool SameStatus(FaultCodeIncident other)
        {
            return Active == other.Active && Stored == other.Stored && Pending == other.Pending && Mil == other.Mil
                && TestFailedSinceLastClear == other.TestFailedSinceLastClear && Functions == other.Functions;
        }
    }

    /// <summary>A value the ECU stored with a fault (e.g. a temperature at the time it occurred).</summary>
    public class EnvironmentData
    {
        private readonly XElement definition;

        internal EnvironmentData(FaultCodeIncident incident, XElement definition, object value)
        {
            FaultCodeIncident = incident;
            this.definition = definition;
            Value = value;
        }

        public string Name { get { return Definitions.Text(definition, "name"); } }

        public string Qualifier { get { return Definitions.Text(definition, "qualifier"); } }

        public string Units { get { return Definitions.Text(definition, "units") ?? string.Empty; } }

        public object Value { get; private set; }

        public object Precision { get { return Definitions.Int(definition, "precision"); } }

        public FaultCodeIncident FaultCodeIncident { get; private set; }

        internal XElement Definition
        {
            get { return definition; }
        }
    }

    public class EnvironmentDataCollection : ItemList<EnvironmentData>
    {
        internal EnvironmentDataCollection()
        {
        }

        internal void Add(EnvironmentData data)
        {
            items.Add(data);
        }
    }
}
