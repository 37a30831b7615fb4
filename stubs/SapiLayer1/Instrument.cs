// Stand-in for the measured values of the outside diagnostics library SapiLayer1: Presentation, Instrument,
// InstrumentCollection, InstrumentValue, InstrumentValueCollection and Dump. A live channel samples its marked
// instruments from the simulated vehicle; a log-file channel holds the values the log recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    /// <summary>What an instrument and a service output have in common: units (empty when none), choices, value type and a manipulated value.</summary>
    public class Presentation
    {
        internal readonly XElement Definition;
        private ChoiceCollection choices;

        internal Presentation(XElement definition)
        {
            Definition = definition;
        }

        public string Units
        {
            get { return Definitions.Text(Definition, "units") ?? string.Empty; }
        }

        /// <summary>The choices of an enumerated value (empty for other values).</summary>
        public ChoiceCollection Choices
        {
            get { return choices ?? (choices = Definitions.Choices(Definition)); }
        }

        /// <summary>typeof(double), typeof(string), typeof(Choice) or typeof(Dump).</summary>
        public Type Type
        {
            get { return Definitions.ValueType(Definition); }
        }

        /// <summary>When set, the value reported in place of what the vehicle answers (test tooling).</summary>
        public object ManipulatedValue { get; set; }

        internal object ParseValue(string text)
        {
            return Definitions.ParseValue(Definition, Choices, text);
        }
    }

    /// <summary>A byte message, e.g. the request that reads an instrument.</summary>
    public class Dump
    {
        internal Dump(IEnumerable<byte> data)
        {
            Data = data.ToList().AsReadOnly();
        }

        public IList<byte> Data { get; private set; }

        /// <summary>Reads hex bytes such as "22 F1 0C"; null for null or empty text.</summary>
        internal static Dump Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            return new Dump(text.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => byte.Parse(b, NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
        }

        public override string ToString()
        {
            return string.Join(" ", Data.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }

        public override bool Equals(object obj)
        {
            Dump other = obj as Dump;
            return other != null && Data.SequenceEqual(other.Data);
        }

        public override int GetHashCode()
        {
            return Data.Count;
        }
    }

    public class Instrument : Presentation, IDiogenesDataItem
    {
        private bool marked;
        private int cacheTimeout;
        private DateTime lastSample = DateTime.MinValue;
        private bool newSegment = true;

        internal Instrument(Channel channel, XElement definition)
            : base(definition)
        {
            Channel = channel;
            cacheTimeout = Definitions.Int(definition, "cacheTimeout") ?? 100;
            InstrumentValues = new InstrumentValueCollection(this);
            Parameters = new ParameterCollection(channel, Enumerable.Empty<XElement>());
        }

        public event InstrumentUpdateEventHandler InstrumentUpdateEvent;

        public string Name { get { return Definitions.Text(Definition, "name"); } }

        public string ShortName { get { return Definitions.Text(Definition, "shortName") ?? Name; } }

        public string Qualifier { get { return Definitions.Text(Definition, "qualifier"); } }

        public string Description { get { return Definitions.Text(Definition, "description"); } }

        public bool Visible { get { return Definitions.Bool(Definition, "visible", true); } }

        string IDiogenesDataItem.GroupName { get { return Definitions.Text(Definition, "groupName") ?? string.Empty; } }

        public Channel Channel { get; private set; }

        public InstrumentValueCollection InstrumentValues { get; private set; }

        /// <summary>A marked instrument of a live channel, or one whose updates are followed, is sampled every CacheTimeout milliseconds.</summary>
        public bool Marked
        {
            get { return marked; }
            set { marked = value; }
        }

        public int CacheTimeout
        {
            get { return cacheTimeout; }
            set { cacheTimeout = value; }
        }

        public object Min { get { return Definitions.Number(Definition, "min"); } }

        public object Max { get { return Definitions.Number(Definition, "max"); } }

        /// <summary>Number of decimals the value is given with.</summary>
        public object Precision { get { return Definitions.Int(Definition, "precision"); } }

        public int AccessLevel { get { return Definitions.Int(Definition, "accessLevel") ?? 0; } }

        public Dump RequestMessage { get { return Dump.Parse(Definitions.Text(Definition, "request")); } }

        public int BytePosition { get { return Definitions.Int(Definition, "bytePosition") ?? 0; } }

        public int BitPosition { get { return Definitions.Int(Definition, "bitPosition") ?? 0; } }

        public string ProprietaryContent { get { return Definitions.Text(Definition, "proprietaryContent"); } }

        public int? DestinationAddress { get { return Definitions.Int(Definition, "destinationAddress"); } }

        public ParameterCollection Parameters { get; private set; }

        /// <summary>Takes a sample when the instrument is marked or followed and its cache time has run out.</summary>
        internal void Sample(DateTime now)
        {
            if ((!marked && InstrumentUpdateEvent == null) || (now - lastSample).TotalMilliseconds < cacheTimeout)
            {
                return;
            }

            lastSample = now;
            object value = ManipulatedValue ?? Channel.Device.ReadInstrument(this, now);
            InstrumentValues.Add(value, now, newSegment);
            newSegment = false;
            RaiseUpdate();
        }

        /// <summary>The next sample starts a new contiguous segment (after a connection starts or ends).</summary>
        internal void BreakSegment()
        {
            newSegment = true;
        }

        internal void RaiseUpdate()
        {
            Channel.Raise(() =>
            {
                InstrumentUpdateEventHandler handler = InstrumentUpdateEvent;
                if (handler != null)
                {
                    handler(this, new ResultEventArgs(null));
                }
            });
        }
    }

    public class InstrumentCollection : ItemCollection<Instrument>
    {
        internal InstrumentCollection()
        {
        }

        /// <summary>The instrument with that qualifier, or null.</summary>
        public Instrument this[string qualifier]
        {
            get { return items.FirstOrDefault(i => i.Qualifier == qualifier); }
        }

        internal void Add(Instrument instrument)
        {
            items.Add(instrument);
        }
    }

    /// <summary>A value and the samples that gave it: consecutive equal samples make one value.</summary>
    public class InstrumentValue
    {
        private readonly InstrumentValueCollection owner;

        internal InstrumentValue(InstrumentValueCollection owner, object value, DateTime first, DateTime last, int index, int sampleCount, bool segmentStart)
        {
            this.owner = owner;
            Value = value;
            FirstSampleTime = first;
            LastSampleTime = last;
            ItemIndex = index;
            ItemSampleCount = sampleCount;
            ContiguousSegmentStart = segmentStart;
        }

        public object Value { get; private set; }

        public DateTime FirstSampleTime { get; private set; }

        public DateTime LastSampleTime { get; internal set; }

        public int ItemIndex { get; private set; }

        public int ItemSampleCount { get; internal set; }

        /// <summary>True for the first value after a gap in acquisition (a new connection).</summary>
        public bool ContiguousSegmentStart { get; private set; }

        /// <summary>True when this value is in force at time: from its first sample until the next value starts.</summary>
        public bool ActiveAtTime(DateTime time)
        {
            InstrumentValue next = owner.Next(this);
            return FirstSampleTime <= time && (next == null ? time <= LastSampleTime : time < next.FirstSampleTime);
        }

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.CurrentCulture);
        }
    }

    public class InstrumentValueCollection : IEnumerable<InstrumentValue>
    {
        private readonly Instrument instrument;
        private readonly List<InstrumentValue> items = new List<InstrumentValue>();
        private double? observedMin;
        private double? observedMax;

        internal InstrumentValueCollection(Instrument instrument)
        {
            this.instrument = instrument;
        }

        public event EventHandler<EventArgs> ObservedMinMaxUpdateEvent;

        public int Count
        {
            get { lock (items) return items.Count; }
        }

        public InstrumentValue this[int index]
        {
            get { lock (items) return items[index]; }
        }

        /// <summary>The latest value; for a log-file channel the value in force at the playback position.</summary>
        public InstrumentValue Current
        {
            get
            {
                LogFile log = instrument.Channel.LogFile;
                if (log != null)
                {
                    return GetCurrentAtTime(log.CurrentTime);
                }

                lock (items) return items.Count == 0 ? null : items[items.Count - 1];
            }
        }

        public object ObservedMin
        {
            get { lock (items) return observedMin; }
        }

        public object ObservedMax
        {
            get { lock (items) return observedMax; }
        }

        /// <summary>Mean time between samples in milliseconds; null with fewer than two samples.</summary>
        public double? AverageCycleTime
        {
            get
            {
                lock (items)
                {
                    int samples = items.Sum(v => v.ItemSampleCount);
                    if (samples < 2)
                    {
                        return null;
                    }

                    return (items[items.Count - 1].LastSampleTime - items[0].FirstSampleTime).TotalMilliseconds / (samples - 1);
                }
            }
        }

        /// <summary>The value in force at time (the last one whose first sample is not later), or null.</summary>
        public InstrumentValue GetCurrentAtTime(DateTime time)
        {
            lock (items)
            {
                int low = 0, high = items.Count - 1, found = -1;
                while (low <= high)
                {
                    int middle = (low + high) / 2;
                    if (items[middle].FirstSampleTime <= time)
                    {
                        found = middle;
                        low = middle + 1;
                    }
                    else
                    {
                        high = middle - 1;
                    }
                }

                return found < 0 ? null : items[found];
            }
        }

        public int IndexOf(InstrumentValue value)
        {
            lock (items) return items.IndexOf(value);
        }

        internal InstrumentValue Next(InstrumentValue value)
        {
            lock (items) return value.ItemIndex + 1 < items.Count ? items[value.ItemIndex + 1] : null;
        }

        /// <summary>Adds a sample: it extends the latest value when it equals it, otherwise it starts a new value.</summary>
        internal void Add(object value, DateTime time, bool segmentStart)
        {
            bool minMaxChanged = false;
            lock (items)
            {
                InstrumentValue last = items.Count == 0 ? null : items[items.Count - 1];
                if (last != null && !segmentStart && Equals(last.Value, value))
                {
                    last.LastSampleTime = time;
                    last.ItemSampleCount++;
                }
                else
                {
                    items.Add(new InstrumentValue(this, value, time, time, items.Count, 1, segmentStart));
                }

                double number;
                if (TryNumber(value, out number))
                {
                    if (observedMin == null || number < observedMin)
                    {
                        observedMin = number;
                        minMaxChanged = true;
                    }

                    if (observedMax == null || number > observedMax)
                    {
                        observedMax = number;
                        minMaxChanged = true;
                    }
                }
            }

            if (minMaxChanged)
            {
                instrument.Channel.Raise(() =>
                {
                    EventHandler<EventArgs> handler = ObservedMinMaxUpdateEvent;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                });
            }
        }

        /// <summary>Adds a value read back from a log file, with its sample span.</summary>
        internal void AddLogged(object value, DateTime first, DateTime last, int sampleCount, bool segmentStart)
        {
            lock (items)
            {
                items.Add(new InstrumentValue(this, value, first, last, items.Count, sampleCount, segmentStart));
                double number;
                if (TryNumber(value, out number))
                {
                    observedMin = observedMin == null ? number : Math.Min(observedMin.Value, number);
                    observedMax = observedMax == null ? number : Math.Max(observedMax.Value, number);
                }
            }
        }

        private static bool TryNumber(object value, out double number)
        {
            Choice choice = value as Choice;
            object raw = choice != null ? choice.RawValue : value;
            number = 0;
            if (RawValues.IsNumber(raw))
            {
                number = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                return true;
            }

            return false;
        }

        public IEnumerator<InstrumentValue> GetEnumerator()
        {
            lock (items) return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
