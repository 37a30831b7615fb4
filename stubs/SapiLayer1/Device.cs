// Part of the stand-in for the outside diagnostics library SapiLayer1 (no type of the original): the simulated ECU
// behind a live channel. It answers from its element of the vehicle description and keeps what an ECU keeps
// between connections: parameter memory, fault memory, held output controls and the count of refused backdoor keys.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    /// <summary>A code's entry in the fault memory.</summary>
    internal sealed class FaultState
    {
        public bool Active;
        public bool Stored;
        public bool Pending;
        public bool Mil;
        public bool TestFailed;
        public bool Permanent;

        /// <summary>The fault's cause is still there: after a clear the ECU detects it again.</summary>
        public bool Present;

        public bool Reported
        {
            get { return Active || Stored || Pending || Permanent; }
        }

        /// <summary>The reads that find the entry.</summary>
        public ReadFunctions Functions
        {
            get
            {
                return (Active || Stored ? ReadFunctions.Current : ReadFunctions.None)
                    | (Pending ? ReadFunctions.Pending : ReadFunctions.None)
                    | (Permanent ? ReadFunctions.PermanentFaults : ReadFunctions.None);
            }
        }
    }

    internal sealed class EcuDevice
    {
        private readonly Ecu ecu;
        private readonly DateTime epoch;
        private readonly Dictionary<string, object> memory = new Dictionary<string, object>();
        private readonly Dictionary<string, FaultState> faults = new Dictionary<string, FaultState>();
        private readonly Dictionary<string, KeyValuePair<object, DateTime>> controls = new Dictionary<string, KeyValuePair<object, DateTime>>();
        private int refusedKeys;

        public EcuDevice(Ecu ecu, DateTime epoch)
        {
            this.ecu = ecu;
            this.epoch = epoch;
            foreach (XElement fault in ecu.Definition.Elements("FaultCode"))
            {
                bool active = Definitions.Bool(fault, "active", false);
                faults[Definitions.Required(fault, "code")] = new FaultState
                {
                    Active = active,
                    Stored = Definitions.Bool(fault, "stored", false),
                    Pending = Definitions.Bool(fault, "pending", false),
                    Mil = Definitions.Bool(fault, "mil", false),
                    TestFailed = Definitions.Bool(fault, "testFailed", active),
                    Permanent = Definitions.Bool(fault, "permanent", false),
                    Present = Definitions.Bool(fault, "present", active),
                };
            }
        }

        /// <summary>Whether the ECU is on the vehicle's bus (present="false" makes it silent).</summary>
        public bool Present
        {
            get { return Definitions.Bool(ecu.Definition, "present", true); }
        }

        /// <summary>The diagnosis variant the ECU identifies itself as.</summary>
        public string VariantName
        {
            get { return Definitions.Text(ecu.Definition, "variant"); }
        }

        /// <summary>
        /// An instrument's value at time: its value attribute when it has one; for choices without one, the choices
        /// in turn, each for period/count seconds; for numbers, a wave between min and max over period seconds
        /// (default 60), offset by phase (a fraction of the period), rounded to precision decimals.
        /// </summary>
        public object ReadInstrument(Instrument instrument, DateTime time)
        {
            XElement definition = instrument.Definition;
            string fixedValue = Definitions.Text(definition, "value");
            if (fixedValue != null || instrument.Type == typeof(string) || instrument.Type == typeof(Dump))
            {
                return instrument.ParseValue(fixedValue ?? string.Empty);
            }

            double period = Definitions.Double(definition, "period") ?? 60;
            double cycle = (time - epoch).TotalSeconds / period + (Definitions.Double(definition, "phase") ?? 0);
            if (instrument.Type == typeof(Choice))
            {
                int count = instrument.Choices.Count;
                return count == 0 ? ChoiceCollection.InvalidChoice : instrument.Choices[(int)(Math.Floor(cycle * count) % count)];
            }

            double min = Definitions.Double(definition, "min") ?? 0;
            double max = Definitions.Double(definition, "max") ?? 100;
            double value = min + (max - min) * (1 - Math.Cos(2 * Math.PI * cycle)) / 2;
            return Math.Round(value, Definitions.Int(definition, "precision") ?? 2);
        }

        /// <summary>An info's value attribute; for enumerated infos the name of the choice with that raw value.</summary>
        public string ReadEcuInfo(EcuInfo info)
        {
            string value = Definitions.Text(info.Definition, "value");
            if (value != null && info.Choices.Count > 0)
            {
                return info.Choices.GetItemFromRawValue(RawValues.Parse(value)).Name;
            }

            return value;
        }

        public object ReadParameter(Parameter parameter)
        {
            lock (memory)
            {
                object value;
                if (!memory.TryGetValue(parameter.Qualifier, out value))
                {
                    value = Definitions.Text(parameter.Definition, "value");
                    memory[parameter.Qualifier] = value;
                }

                return parameter.Convert(value);
            }
        }

        public void WriteParameter(Parameter parameter, object value)
        {
            lock (memory)
            {
                memory[parameter.Qualifier] = Definitions.FormatValue(value);
            }
        }

        /// <summary>The code's fault memory entry as a read finds it, or null when the code is not reported.</summary>
        public FaultState ReadFault(string code)
        {
            lock (faults)
            {
                FaultState state;
                if (!faults.TryGetValue(code, out state) || !state.Reported)
                {
                    return null;
                }

                return new FaultState
                {
                    Active = state.Active,
                    Stored = state.Stored,
                    Pending = state.Pending,
                    Mil = state.Mil,
                    TestFailed = state.TestFailed,
                    Permanent = state.Permanent,
                    Present = state.Present,
                };
            }
        }

        /// <summary>
        /// Clears one code (or all): stored, MIL and history go; a permanent entry stays; a fault whose cause is
        /// still present is detected again at once (active, pending, failed since the clear).
        /// </summary>
        public void ClearFaults(string code)
        {
            lock (faults)
            {
                foreach (KeyValuePair<string, FaultState> entry in faults.Where(f => code == null || f.Key == code))
                {
                    FaultState state = entry.Value;
                    state.Stored = false;
                    state.Mil = false;
                    state.Active = state.Present;
                    state.Pending = state.Present;
                    state.TestFailed = state.Present;
                }
            }
        }

        /// <summary>
        /// A service with a key (hex digits) unlocks the ECU when its first input gives that key (spaces and case aside).
        /// A wrong key is refused (invalid key); once attempts keys (default 3) have been refused, every key is.
        /// </summary>
        public void CheckKey(XElement service, object given)
        {
            int attempts = Definitions.Int(service, "attempts") ?? 3;
            if (refusedKeys >= attempts)
            {
                throw new CaesarException(CaesarException.NegativeResponse, CaesarException.TooManyAttempts, "The number of attempts to unlock the ECU is exceeded.");
            }

            if (!string.Equals(Convert.ToString(given).Replace(" ", string.Empty), Definitions.Text(service, "key").Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase))
            {
                refusedKeys++;
                throw new CaesarException(CaesarException.NegativeResponse, refusedKeys >= attempts ? CaesarException.TooManyAttempts : CaesarException.InvalidKey, "The ECU refused the key.");
            }
        }

        /// <summary>
        /// An input/output control (service control="set|release"): set holds the second input's value on the output
        /// the first input names, for the third input's milliseconds where the service has one, else until released.
        /// </summary>
        public void Control(ServiceInputValueCollection inputs, bool set, DateTime time)
        {
            lock (controls)
            {
                string output = ControlKey(inputs[0]);
                controls.Remove(output);
                if (set)
                {
                    controls[output] = new KeyValuePair<object, DateTime>(inputs[1].Value, inputs.Count > 2 ? time.AddMilliseconds(RawValues.ToDouble(inputs[2].Value)) : DateTime.MaxValue);
                }
            }
        }

        /// <summary>The value held on the output the input names; 0 when none is held.</summary>
        public object ReadControl(ServiceInputValue input, DateTime time)
        {
            lock (controls)
            {
                KeyValuePair<object, DateTime> held;
                return controls.TryGetValue(ControlKey(input), out held) && held.Value > time ? held.Key : 0;
            }
        }

        private static string ControlKey(ServiceInputValue input)
        {
            return input.ParameterQualifier + ":" + Definitions.FormatValue(input.Value);
        }

        /// <summary>An environment value at time: the named instrument's value, or the value attribute.</summary>
        public object ReadEnvironmentData(Channel channel, XElement data, DateTime time)
        {
            string instrument = Definitions.Text(data, "instrument");
            if (instrument != null && channel.Instruments[instrument] != null)
            {
                return ReadInstrument(channel.Instruments[instrument], time);
            }

            return RawValues.Parse(Definitions.Text(data, "value"));
        }
    }
}
