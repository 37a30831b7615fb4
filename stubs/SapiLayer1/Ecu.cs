// Stand-in for the ECU description types of the outside diagnostics library SapiLayer1: Ecu, EcuCollection,
// DiagnosisVariant(Collection), ConnectionResource(Collection), EcuInfo(Collection) and EcuInfoValue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    public class EcuCollection : ItemList<Ecu>
    {
        internal EcuCollection(IEnumerable<Ecu> ecus)
        {
            items = ecus.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        public Ecu this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>The ECU with that name, or null.</summary>
        public Ecu this[string name]
        {
            get { return items.FirstOrDefault(e => e.Name == name); }
        }
    }

    /// <summary>An ECU as its description file describes it. A roll-call ECU has no description file.</summary>
    public class Ecu
    {
        internal readonly XElement Definition;
        private readonly StringDictionary properties = new StringDictionary();

        internal Ecu(XElement definition)
        {
            Definition = definition;
            foreach (XElement property in definition.Elements("Property"))
            {
                properties[Definitions.Required(property, "name")] = Definitions.Text(property, "value");
            }

            DiagnosisVariants = new DiagnosisVariantCollection(definition.Elements("Variant").Select(v => new DiagnosisVariant(this, v)));
        }

        public string Name { get { return Definitions.Text(Definition, "name"); } }

        public string DisplayName { get { return Definitions.Text(Definition, "displayName") ?? Name; } }

        public string ShortDescription { get { return Definitions.Text(Definition, "shortDescription"); } }

        public string DescriptionFileName { get { return Definitions.Text(Definition, "descriptionFile"); } }

        /// <summary>The version of the ECU's description data (empty when it has none).</summary>
        public string DescriptionDataVersion { get { return Definitions.Text(Definition, "dataVersion") ?? string.Empty; } }

        public string ProtocolName { get { return Definitions.Text(Definition, "protocol"); } }

        /// <summary>Display order: lower first.</summary>
        public int Priority { get { return Definitions.Int(Definition, "priority") ?? 0; } }

        /// <summary>The bus address; ECUs with the same identifier are related (e.g. a roll-call view of an ECU).</summary>
        public object Identifier { get { return Definitions.Text(Definition, "identifier"); } }

        /// <summary>Named properties; a missing name gives null.</summary>
        public StringDictionary Properties
        {
            get { return properties; }
        }

        public bool IsRollCall
        {
            get { return string.IsNullOrEmpty(DescriptionFileName); }
        }

        public DiagnosisVariantCollection DiagnosisVariants { get; private set; }

        public ConnectionResourceCollection GetConnectionResources()
        {
            return new ConnectionResourceCollection(Definition.Elements("ConnectionResource").Select(r => new ConnectionResource(r)));
        }

        /// <summary>
        /// The instrument that records the fault code name (its definition carries dtc="name"), on an offline
        /// channel of the ECU's first variant, with the ECU's parameters named in qualifiers; null if there is none.
        /// </summary>
        public Instrument GetDtcInstrument(string name, IEnumerable<string> qualifiers)
        {
            XElement definition = Definition.Elements("Instrument").FirstOrDefault(i => Definitions.Text(i, "dtc") == name);
            if (definition == null || DiagnosisVariants.Count == 0)
            {
                return null;
            }

            Channel channel = new Channel(null, this, DiagnosisVariants.First(), null, null);
            Instrument instrument = channel.Instruments[Definitions.Text(definition, "qualifier")];
            HashSet<string> wanted = new HashSet<string>(qualifiers ?? Enumerable.Empty<string>());
            foreach (Parameter parameter in channel.Parameters.Where(p => wanted.Contains(p.Qualifier)))
            {
                instrument.Parameters.Add(parameter);
            }

            return instrument;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class DiagnosisVariant
    {
        private readonly XElement definition;

        internal DiagnosisVariant(Ecu ecu, XElement definition)
        {
            Ecu = ecu;
            this.definition = definition;
        }

        internal Ecu Ecu { get; private set; }

        public string Name { get { return Definitions.Text(definition, "name"); } }

        public bool IsBase { get { return Definitions.Bool(definition, "base", false); } }

        public string DiagnosticVersionLong { get { return Definitions.Text(definition, "version"); } }

        public string FixedEquipmentType { get { return Definitions.Text(definition, "equipmentType"); } }

        public override string ToString()
        {
            return Ecu.Name + "." + Name;
        }
    }

    public class DiagnosisVariantCollection : ItemList<DiagnosisVariant>
    {
        internal DiagnosisVariantCollection(IEnumerable<DiagnosisVariant> variants)
        {
            items = variants.ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>The variant with that name, or null.</summary>
        public DiagnosisVariant this[string name]
        {
            get { return items.FirstOrDefault(v => v.Name == name); }
        }

        internal void Add(DiagnosisVariant variant)
        {
            items.Add(variant);
        }
    }

    /// <summary>An adapter port through which an ECU is reached.</summary>
    public class ConnectionResource
    {
        private readonly XElement definition;

        internal ConnectionResource(XElement definition)
        {
            this.definition = definition;
        }

        public string HardwareName { get { return Definitions.Text(definition, "hardware"); } }

        /// <summary>Bits per second; 0 for an ethernet resource.</summary>
        public int BaudRate { get { return Definitions.Int(definition, "baudRate") ?? 0; } }

        public int PortIndex { get { return Definitions.Int(definition, "port") ?? 0; } }

        public string Type { get { return Definitions.Text(definition, "type"); } }
    }

    public class ConnectionResourceCollection : ItemList<ConnectionResource>
    {
        internal ConnectionResourceCollection(IEnumerable<ConnectionResource> resources)
        {
            items = resources.ToList();
        }
    }

    /// <summary>An identification value of an ECU (VIN, part numbers, ...), read when a channel connects.</summary>
    public class EcuInfo : IDiogenesDataItem
    {
        internal readonly XElement Definition;
        private ChoiceCollection choices;
        private ServiceCollection services;
        private string value;

        internal EcuInfo(Channel channel, XElement definition)
        {
            Channel = channel;
            Definition = definition;
        }

        public event EcuInfoUpdateEventHandler EcuInfoUpdateEvent;

        /// <summary>The value read from the ECU (a choice's name for enumerated infos); null until read.</summary>
        public string Value
        {
            get { return value; }
        }

        public string Name { get { return Definitions.Text(Definition, "name"); } }

        public string Qualifier { get { return Definitions.Text(Definition, "qualifier"); } }

        /// <summary>"Common" for infos every variant has, "DiagnosisVariant" for variant-specific ones.</summary>
        public string GroupQualifier { get { return Definitions.Text(Definition, "group") ?? "Common"; } }

        public bool Visible { get { return Definitions.Bool(Definition, "visible", true); } }

        string IDiogenesDataItem.GroupName { get { return Definitions.Text(Definition, "groupName") ?? string.Empty; } }

        string IDiogenesDataItem.Units { get { return string.Empty; } }

        public bool Common { get { return GroupQualifier == "Common"; } }

        public Channel Channel { get; private set; }

        public ChoiceCollection Choices
        {
            get { return choices ?? (choices = Definitions.Choices(Definition)); }
        }

        /// <summary>The service that reads this info; its one output carries the info's choices.</summary>
        public ServiceCollection Services
        {
            get
            {
                if (services == null)
                {
                    XElement output = Definitions.Describe("Output", Definition, "name", "units");
                    output.SetAttributeValue("type", Choices.Count > 0 ? "choice" : "string");
                    output.SetAttributeValue("from", "ecuinfo:" + Qualifier);
                    XElement read = new XElement("Service", new XAttribute("qualifier", "Read_" + Qualifier), new XAttribute("name", Name), output);
                    services = new ServiceCollection(Channel, new[] { read });
                }

                return services;
            }
        }

        internal void SetValue(string text)
        {
            value = text;
            Channel.Raise(() =>
            {
                EcuInfoUpdateEventHandler handler = EcuInfoUpdateEvent;
                if (handler != null)
                {
                    handler(this, new ResultEventArgs(null));
                }
            });
        }
    }

    public class EcuInfoCollection : ItemCollection<EcuInfo>
    {
        internal EcuInfoCollection()
        {
        }

        /// <summary>The info with that qualifier, or null.</summary>
        public EcuInfo this[string qualifier]
        {
            get { return items.FirstOrDefault(i => i.Qualifier == qualifier); }
        }

        /// <summary>The first info whose qualifier contains text (ignoring case), or null.</summary>
        public EcuInfo GetItemContaining(string text)
        {
            return items.FirstOrDefault(i => i.Qualifier != null && i.Qualifier.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal void Add(EcuInfo info)
        {
            items.Add(info);
        }
    }

    /// <summary>A value of an ECU info (only passed on by the program).</summary>
    public class EcuInfoValue
    {
        internal EcuInfoValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
