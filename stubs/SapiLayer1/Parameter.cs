// Stand-in for the parameter types of the outside diagnostics library SapiLayer1: Parameter, ParameterCollection,
// ParameterFileFormat, TargetEcuDetails and the coding types (CodingParameterGroup, CodingParameter, CodingChoice
// and their collections). Parameters of a live channel are read from and written to the simulated ECU's memory;
// parameter files are the stand-in's own line format ("ECU=name", "FORMAT=EDIP|VER", then "qualifier=value").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SapiLayer1
{
    public enum ParameterFileFormat
    {
        EDIP,
        VerFile,
    }

    /// <summary>What a parameter file says about the ECU it was made for.</summary>
    public class TargetEcuDetails
    {
        internal TargetEcuDetails(string ecu)
        {
            Ecu = ecu;
        }

        /// <summary>The ECU's name, or null when the file names none.</summary>
        public string Ecu { get; private set; }
    }

    public class Parameter : IDiogenesDataItem
    {
        internal readonly XElement Definition;
        private ChoiceCollection choices;
        private object value;
        private Service readService;

        internal Parameter(ParameterCollection owner, XElement definition)
        {
            Owner = owner;
            Definition = definition;
            Marked = true;
        }

        public event ParameterUpdateEventHandler ParameterUpdateEvent;

        public string Name { get { return Definitions.Text(Definition, "name"); } }

        public string ShortName { get { return Definitions.Text(Definition, "shortName") ?? Name; } }

        public string Qualifier { get { return Definitions.Text(Definition, "qualifier"); } }

        public string Description { get { return Definitions.Text(Definition, "description"); } }

        public string Units { get { return Definitions.Text(Definition, "units") ?? string.Empty; } }

        public Type Type { get { return Definitions.ValueType(Definition); } }

        public string GroupName { get { return Definitions.Text(Definition, "groupName") ?? GroupQualifier; } }

        public string GroupQualifier { get { return Definitions.Text(Definition, "group"); } }

        /// <summary>The values of the parameter's group as hex (each parameter its "bytes", default 1); setting it sets them.</summary>
        public string GroupCodingString
        {
            get { return Owner.GetCoding(GroupQualifier, p => p.Value); }
            set { Owner.SetCoding(GroupQualifier, value); }
        }

        public string OriginalGroupCodingString
        {
            get { return Owner.GetCoding(GroupQualifier, p => p.OriginalValue); }
        }

        /// <summary>
        /// The value to write: a Choice for enumerated parameters (text names the choice or gives its raw value),
        /// a double for numbers, else text. Written to the ECU by ParameterCollection.ProcessVcp.
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = Convert(value);
                RaiseUpdate(null);
            }
        }

        /// <summary>The value last read from the ECU.</summary>
        public object OriginalValue { get; private set; }

        /// <summary>The value last read from or written to the ECU.</summary>
        public object LastPersistedValue { get; private set; }

        public object Min { get { return Definitions.Number(Definition, "min"); } }

        public object Max { get { return Definitions.Number(Definition, "max"); } }

        public object Precision { get { return Definitions.Int(Definition, "precision"); } }

        public ChoiceCollection Choices
        {
            get { return choices ?? (choices = Definitions.Choices(Definition)); }
        }

        public Channel Channel
        {
            get { return Owner.Channel; }
        }

        /// <summary>The service that reads the parameter's group; its one output spans the group's bytes.</summary>
        public Service ReadService
        {
            get
            {
                if (readService == null)
                {
                    int bytes = Owner.Where(p => p.GroupQualifier == GroupQualifier).Sum(p => p.Bytes);
                    XElement read = new XElement("Service", new XAttribute("qualifier", "Read_" + GroupQualifier), new XAttribute("name", GroupName ?? Name),
                        new XElement("Output", new XAttribute("name", GroupName ?? Name), new XAttribute("type", "string"), new XAttribute("bytes", bytes), new XAttribute("from", "parameter:" + Qualifier)));
                    readService = new ServiceCollection(Channel, new[] { read })[0];
                }

                return readService;
            }
        }

        public bool Visible { get { return Definitions.Bool(Definition, "visible", true); } }

        public bool ReadOnly { get { return Definitions.Bool(Definition, "readOnly", false); } }

        /// <summary>Only marked parameters are saved (ParameterCollection.Save with all false). New parameters are marked.</summary>
        public bool Marked { get; set; }

        public bool HasBeenReadFromEcu { get; private set; }

        public int ReadAccess { get { return Definitions.Int(Definition, "readAccess") ?? 0; } }

        public int WriteAccess { get { return Definitions.Int(Definition, "writeAccess") ?? 0; } }

        internal ParameterCollection Owner { get; private set; }

        internal int Bytes
        {
            get { return Definitions.Int(Definition, "bytes") ?? 1; }
        }

        internal bool Changed
        {
            get { return value != null && !Equals(value, OriginalValue); }
        }

        internal object Convert(object newValue)
        {
            if (newValue == null)
            {
                return null;
            }

            if (Type == typeof(Choice))
            {
                string text = newValue as string;
                return newValue as Choice ?? (text != null && Choices[text.Trim()] != null ? Choices[text.Trim()] : Choices.GetItemFromRawValue(text != null ? RawValues.Parse(text.Trim()) : newValue));
            }

            if (Type == typeof(string))
            {
                return System.Convert.ToString(newValue, CultureInfo.InvariantCulture);
            }

            return RawValues.ToDouble(newValue);
        }

        internal void Read()
        {
            OriginalValue = LastPersistedValue = value = Channel.Device.ReadParameter(this);
            HasBeenReadFromEcu = true;
            RaiseUpdate(null);
        }

        /// <summary>Writes the value; the ECU refuses read-only parameters and values outside Min..Max or the choices.</summary>
        internal void Write()
        {
            Choice choice = value as Choice;
            if (ReadOnly)
            {
                throw new CaesarException(CaesarException.ReadOnly, CaesarException.ConditionsNotCorrect, "The parameter " + Qualifier + " is read-only.");
            }

            if (choice == ChoiceCollection.InvalidChoice || (value is double && ((Min != null && (double)value < (double)Min) || (Max != null && (double)value > (double)Max))))
            {
                throw new CaesarException(CaesarException.ValueOutOfRange, CaesarException.RequestOutOfRange,
                    string.Format(CultureInfo.InvariantCulture, "The value {0} of parameter {1} is out of range.", Definitions.FormatValue(value), Qualifier));
            }

            Channel.Device.WriteParameter(this, value);
            OriginalValue = LastPersistedValue = value;
            RaiseUpdate(null);
        }

        internal void RaiseUpdate(Exception error)
        {
            Channel.Raise(() =>
            {
                ParameterUpdateEventHandler handler = ParameterUpdateEvent;
                if (handler != null)
                {
                    handler(this, new ResultEventArgs(error));
                }
            });
        }
    }

    public class ParameterCollection : ItemCollection<Parameter>
    {
        internal ParameterCollection(Channel channel, IEnumerable<XElement> definitions)
        {
            Channel = channel;
            items = definitions.Select(d => new Parameter(this, d)).ToList();
        }

        /// <summary>Raised after a read (sender: this collection).</summary>
        public event ParametersReadCompleteEventHandler ParametersReadCompleteEvent;

        /// <summary>Raised after a write (sender: this collection).</summary>
        public event ParametersWriteCompleteEventHandler ParametersWriteCompleteEvent;

        /// <summary>The parameter with that qualifier, or null.</summary>
        public Parameter this[string qualifier]
        {
            get { return items.FirstOrDefault(p => p.Qualifier == qualifier); }
        }

        public bool HaveBeenReadFromEcu
        {
            get { return items.Count > 0 && items.All(p => p.HasBeenReadFromEcu); }
        }

        /// <summary>Each group's coding string (see Parameter.GroupCodingString), by group qualifier.</summary>
        public StringDictionary GroupCodingStrings
        {
            get
            {
                StringDictionary codings = new StringDictionary();
                foreach (string group in items.Select(p => p.GroupQualifier).Where(g => g != null).Distinct())
                {
                    codings[group] = GetCoding(group, p => p.Value);
                }

                return codings;
            }
        }

        internal Channel Channel { get; private set; }

        /// <summary>Reads every parameter from the ECU, then raises ParametersReadCompleteEvent.</summary>
        public void Read(bool synchronous)
        {
            ReadParameters(items, synchronous);
        }

        /// <summary>Reads the parameters of a group; when refresh is false and all of them were read, the ECU is not asked again.</summary>
        public void ReadGroup(string groupQualifier, bool synchronous, bool refresh)
        {
            List<Parameter> group = items.Where(p => p.GroupQualifier == groupQualifier).ToList();
            ReadParameters(refresh ? group : group.Where(p => !p.HasBeenReadFromEcu).ToList(), synchronous);
        }

        /// <summary>
        /// Applies a parameter file from input (when it holds one), and when write is true writes every changed
        /// value to the ECU; one status line per written parameter goes to status. Raises ParametersWriteCompleteEvent.
        /// </summary>
        public void ProcessVcp(MemoryStream input, MemoryStream status, bool write)
        {
            List<string> lines = new List<string>();
            if (input != null && input.Length > 0)
            {
                input.Position = 0;
                Load(new StreamReader(input), ParameterFileFormat.EDIP, lines, false);
            }

            Exception error = null;
            if (write)
            {
                try
                {
                    Channel.Operate(CommunicationsState.WriteParameters, () =>
                    {
                        foreach (Parameter parameter in items.Where(p => p.Changed))
                        {
                            try
                            {
                                parameter.Write();
                                lines.Add(parameter.Qualifier + ": written");
                            }
                            catch (CaesarException e)
                            {
                                error = error ?? e;
                                lines.Add(parameter.Qualifier + ": " + e.Message);
                                parameter.RaiseUpdate(e);
                            }
                        }
                    });
                }
                catch (CaesarException e)
                {
                    error = e;
                    lines.Add(e.Message);
                }
            }

            if (status != null)
            {
                byte[] text = Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, lines));
                status.Write(text, 0, text.Length);
            }

            if (write)
            {
                ResultEventArgs result = new ResultEventArgs(error);
                Channel.Raise(() =>
                {
                    ParametersWriteCompleteEventHandler handler = ParametersWriteCompleteEvent;
                    if (handler != null)
                    {
                        handler(this, result);
                    }
                });
            }
        }

        /// <summary>Writes the marked parameters that have a value (all of them when all is true).</summary>
        public void Save(StreamWriter writer, ParameterFileFormat format, bool all)
        {
            writer.WriteLine("ECU=" + Channel.Ecu.Name);
            writer.WriteLine("FORMAT=" + FormatName(format));
            foreach (Parameter parameter in items.Where(p => p.Value != null && (all || p.Marked)))
            {
                writer.WriteLine(parameter.Qualifier + "=" + Definitions.FormatValue(parameter.Value));
            }

            writer.Flush();
        }

        /// <summary>Sets values from a parameter file; qualifiers this ECU lacks go to unknown.</summary>
        public void Load(StreamReader reader, ParameterFileFormat format, StringDictionary unknown, bool onlyMarked)
        {
            foreach (KeyValuePair<string, string> entry in ReadFile(reader, format))
            {
                Parameter parameter = this[entry.Key];
                if (parameter == null)
                {
                    if (unknown != null)
                    {
                        unknown[entry.Key] = entry.Value;
                    }
                }
                else if (!onlyMarked || parameter.Marked)
                {
                    parameter.Value = entry.Value;
                }
            }
        }

        /// <summary>Sets values from a parameter file; one line per entry describes what happened.</summary>
        public void Load(StreamReader reader, ParameterFileFormat format, Collection<string> resultDescriptions, bool onlyMarked)
        {
            List<string> lines = new List<string>();
            Load(reader, format, lines, onlyMarked);
            foreach (string line in lines)
            {
                resultDescriptions.Add(line);
            }
        }

        /// <summary>The ECU a parameter file was made for (reads the reader up to its ECU line).</summary>
        public static TargetEcuDetails GetTargetEcuDetails(StreamReader reader, ParameterFileFormat format)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("ECU=", StringComparison.Ordinal))
                {
                    return new TargetEcuDetails(line.Substring(4).Trim());
                }
            }

            return new TargetEcuDetails(null);
        }

        internal void Add(Parameter parameter)
        {
            items.Add(parameter);
        }

        internal string GetCoding(string group, Func<Parameter, object> valueOf)
        {
            if (group == null)
            {
                return null;
            }

            StringBuilder coding = new StringBuilder();
            foreach (Parameter parameter in items.Where(p => p.GroupQualifier == group))
            {
                object value = valueOf(parameter);
                Choice choice = value as Choice;
                object raw = choice != null ? choice.RawValue : value;
                if (!RawValues.IsNumber(raw))
                {
                    return null;
                }

                long number = (long)Math.Round(System.Convert.ToDouble(raw, CultureInfo.InvariantCulture));
                coding.Append(number.ToString("X" + (parameter.Bytes * 2), CultureInfo.InvariantCulture));
            }

            return coding.ToString();
        }

        internal void SetCoding(string group, string coding)
        {
            List<Parameter> parameters = items.Where(p => p.GroupQualifier == group).ToList();
            if (coding == null || coding.Length != parameters.Sum(p => p.Bytes * 2))
            {
                throw new FormatException("The coding " + coding + " does not fit the group " + group + ".");
            }

            int position = 0;
            foreach (Parameter parameter in parameters)
            {
                parameter.Value = SliceValue(parameter, coding.Substring(position, parameter.Bytes * 2));
                position += parameter.Bytes * 2;
            }
        }

        /// <summary>A parameter's value from its hex coding.</summary>
        internal static object SliceValue(Parameter parameter, string hex)
        {
            long raw = long.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return parameter.Type == typeof(Choice) ? (object)parameter.Choices.GetItemFromRawValue(raw) : (double)raw;
        }

        private void Load(StreamReader reader, ParameterFileFormat format, List<string> lines, bool onlyMarked)
        {
            foreach (KeyValuePair<string, string> entry in ReadFile(reader, format))
            {
                Parameter parameter = this[entry.Key];
                if (parameter == null)
                {
                    lines.Add(entry.Key + ": not a parameter of " + Channel.Ecu.Name);
                }
                else if (!onlyMarked || parameter.Marked)
                {
                    parameter.Value = entry.Value;
                    lines.Add(parameter.Name + ": " + Definitions.FormatValue(parameter.Value));
                }
            }
        }

        private void ReadParameters(List<Parameter> parameters, bool synchronous)
        {
            Channel.Run(synchronous, () =>
            {
                Exception error = null;
                try
                {
                    Channel.Operate(CommunicationsState.ReadParameters, () => parameters.ForEach(p => p.Read()));
                }
                catch (CaesarException e)
                {
                    error = e;
                }

                ResultEventArgs result = new ResultEventArgs(error);
                Channel.Raise(() =>
                {
                    ParametersReadCompleteEventHandler handler = ParametersReadCompleteEvent;
                    if (handler != null)
                    {
                        handler(this, result);
                    }
                });
                if (synchronous && error != null)
                {
                    throw error;
                }
            });
        }

        private static string FormatName(ParameterFileFormat format)
        {
            return format == ParameterFileFormat.EDIP ? "EDIP" : "VER";
        }

        /// <summary>The entries of a parameter file; a file of the other format throws FormatException.</summary>
        private static IEnumerable<KeyValuePair<string, string>> ReadFile(StreamReader reader, ParameterFileFormat format)
        {
            List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int equals = line.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }

                string key = line.Substring(0, equals).Trim();
                string value = line.Substring(equals + 1).Trim();
                if (key == "FORMAT")
                {
                    if (value != FormatName(format))
                    {
                        throw new FormatException("The file is a " + value + " parameter file, not " + FormatName(format) + ".");
                    }
                }
                else if (key != "ECU")
                {
                    entries.Add(new KeyValuePair<string, string>(key, value));
                }
            }

            return entries;
        }
    }

    /// <summary>The part-numbered codings of a parameter group.</summary>
    public class CodingParameterGroup
    {
        private readonly XElement definition;

        internal CodingParameterGroup(Channel channel, XElement definition)
        {
            Channel = channel;
            this.definition = definition;
            Parameters = new CodingParameterCollection(definition.Elements("CodingParameter").Select(p => new CodingParameter(this, p)));
            Choices = new CodingChoiceCollection(definition.Elements("CodingChoice").Select(c => new CodingChoice(this, null, c))
                .Concat(Parameters.SelectMany(p => p.Choices)));
        }

        public string Qualifier { get { return Definitions.Text(definition, "qualifier"); } }

        public Channel Channel { get; private set; }

        /// <summary>All choices: those coding the whole group (Parameter null) and those of single parameters.</summary>
        public CodingChoiceCollection Choices { get; private set; }

        public CodingParameterCollection Parameters { get; private set; }

        /// <summary>
        /// The sets of choices that give coding: each whole-group choice with that coding, and the combinations of
        /// single-parameter choices matching each parameter's part of it.
        /// </summary>
        public IEnumerable<IEnumerable<CodingChoice>> GetChoicesForCoding(string coding)
        {
            List<IEnumerable<CodingChoice>> sets = Choices.Where(c => c.Parameter == null && string.Equals(c.RawValue, coding, StringComparison.OrdinalIgnoreCase))
                .Select(c => (IEnumerable<CodingChoice>)new[] { c }).ToList();
            if (Parameters.Any() && coding != null)
            {
                IEnumerable<IEnumerable<CodingChoice>> combinations = new[] { Enumerable.Empty<CodingChoice>() };
                foreach (CodingParameter parameter in Parameters)
                {
                    string part = parameter.CodingOf(coding);
                    List<CodingChoice> matches = parameter.Choices.Where(c => string.Equals(c.RawValue, part, StringComparison.OrdinalIgnoreCase)).ToList();
                    combinations = combinations.SelectMany(set => matches, (set, choice) => set.Concat(new[] { choice }).ToList()).ToList();
                }

                sets.AddRange(combinations.Where(set => set.Any()));
            }

            return sets;
        }
    }

    public class CodingParameterGroupCollection : ItemList<CodingParameterGroup>
    {
        internal CodingParameterGroupCollection(Channel channel, IEnumerable<XElement> definitions)
        {
            items = definitions.Select(d => new CodingParameterGroup(channel, d)).ToList();
        }

        /// <summary>The group with that qualifier, or null.</summary>
        public CodingParameterGroup this[string qualifier]
        {
            get { return items.FirstOrDefault(g => g.Qualifier == qualifier); }
        }

        /// <summary>The choice, in any group, that carries that part number; null if none.</summary>
        public CodingChoice GetCodingForPart(string part)
        {
            Part wanted = new Part(part);
            return items.SelectMany(g => g.Choices).FirstOrDefault(c => wanted.Equals(c.Part));
        }
    }

    /// <summary>A parameter of a coding group with the codings it may take.</summary>
    public class CodingParameter
    {
        private readonly XElement definition;

        internal CodingParameter(CodingParameterGroup group, XElement definition)
        {
            Group = group;
            this.definition = definition;
            Choices = new CodingChoiceCollection(definition.Elements("CodingChoice").Select(c => new CodingChoice(group, this, c)));
        }

        public string Name
        {
            get { return Target.Name; }
        }

        public CodingChoiceCollection Choices { get; private set; }

        internal CodingParameterGroup Group { get; private set; }

        internal Parameter Target
        {
            get { return Group.Channel.Parameters[Definitions.Required(definition, "parameter")]; }
        }

        /// <summary>This parameter's part of a group coding.</summary>
        internal string CodingOf(string coding)
        {
            int position = 0;
            foreach (Parameter parameter in Group.Channel.Parameters.Where(p => p.GroupQualifier == Target.GroupQualifier))
            {
                if (parameter == Target)
                {
                    return position + parameter.Bytes * 2 <= coding.Length ? coding.Substring(position, parameter.Bytes * 2) : null;
                }

                position += parameter.Bytes * 2;
            }

            return null;
        }
    }

    public class CodingParameterCollection : ItemList<CodingParameter>
    {
        internal CodingParameterCollection(IEnumerable<CodingParameter> parameters)
        {
            items = parameters.ToList();
        }

        /// <summary>The coding parameter with that name, or null.</summary>
        public CodingParameter this[string name]
        {
            get { return items.FirstOrDefault(p => p.Name == name); }
        }
    }

    /// <summary>A coding (hex raw value) identified by a part number, for a whole group or one parameter.</summary>
    public class CodingChoice
    {
        private readonly CodingParameterGroup group;
        private readonly XElement definition;

        internal CodingChoice(CodingParameterGroup group, CodingParameter parameter, XElement definition)
        {
            this.group = group;
            Parameter = parameter;
            this.definition = definition;
        }

        /// <summary>The parameter this choice codes, or null when it codes the whole group.</summary>
        public CodingParameter Parameter { get; private set; }

        public Part Part { get { return new Part(Definitions.Required(definition, "part")); } }

        public string RawValue { get { return Definitions.Required(definition, "raw"); } }

        public string Meaning { get { return Definitions.Text(definition, "meaning"); } }

        public int AccessLevel { get { return Definitions.Int(definition, "accessLevel") ?? 0; } }

        /// <summary>Sets the coded parameter (or the whole group) to this coding.</summary>
        public void SetAsValue()
        {
            if (Parameter == null)
            {
                Parameter first = group.Channel.Parameters.FirstOrDefault(p => p.GroupQualifier == group.Qualifier);
                group.Channel.Parameters.SetCoding(first != null ? first.GroupQualifier : group.Qualifier, RawValue);
            }
            else
            {
                Parameter.Target.Value = ParameterCollection.SliceValue(Parameter.Target, RawValue);
            }
        }
    }

    public class CodingChoiceCollection : ItemList<CodingChoice>
    {
        internal CodingChoiceCollection(IEnumerable<CodingChoice> choices)
        {
            items = choices.ToList();
        }
    }
}
