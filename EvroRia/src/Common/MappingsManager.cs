using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SapiLayer1;

namespace EvroRia.Common
{
    /// <summary>
    /// The qualifier mappings of Directories.DrumrollMappingsFile (mappings.xml): each Mapping names a
    /// qualifier ("Type.ecu.name", Qualifier.Parse's form), the qualifiers it stands for, in order of
    /// preference, and properties for the data items made from it:
    /// &lt;Mappings&gt;&lt;Mapping qualifier="Instrument.virtual.engineSpeed"&gt;&lt;Target qualifier="Instrument.MCM21T.DT_EngineSpeed" /&gt;
    /// &lt;Property name="AxisRange" value="0, 3000, rpm" /&gt;&lt;/Mapping&gt;&lt;/Mappings&gt;.
    /// Mappings of the "virtual" device are the virtual qualifiers. Without the file there are none.
    /// </summary>
    public sealed class MappingsManager
    {
        private const string VirtualEcu = "virtual";

        private static readonly MappingsManager globalInstance = new MappingsManager(Directories.DrumrollMappingsFile);

        private readonly Dictionary<Qualifier, List<Qualifier>> targets = new Dictionary<Qualifier, List<Qualifier>>();
        private readonly Dictionary<Qualifier, Dictionary<string, string>> properties = new Dictionary<Qualifier, Dictionary<string, string>>();

        private MappingsManager(string path)
        {
            if (File.Exists(path))
            {
                foreach (XElement mapping in XDocument.Load(path).Root.Elements("Mapping"))
                {
                    Qualifier qualifier = Qualifier.Parse((string)mapping.Attribute("qualifier"));
                    targets[qualifier] = mapping.Elements("Target").Select(target => Qualifier.Parse((string)target.Attribute("qualifier"))).ToList();
                    if (mapping.Elements("Property").Any())
                    {
                        properties[qualifier] = mapping.Elements("Property").ToDictionary(property => (string)property.Attribute("name"), property => (string)property.Attribute("value"));
                    }
                }
            }
        }

        public static MappingsManager GlobalInstance
        {
            get { return globalInstance; }
        }

        public IEnumerable<Qualifier> VirtualQualifiers
        {
            get { return targets.Keys.Where(qualifier => qualifier.Ecu == VirtualEcu).ToList(); }
        }

        /// <summary>The qualifiers a mapped qualifier stands for, in order of preference; none for another qualifier.</summary>
        public IEnumerable<Qualifier> GetTargets(Qualifier qualifier)
        {
            List<Qualifier> list;
            return targets.TryGetValue(qualifier, out list) ? list : Enumerable.Empty<Qualifier>();
        }

        /// <summary>
        /// The first target of a mapped qualifier whose device has an active channel; the qualifier
        /// itself when it has no such target.
        /// </summary>
        public Qualifier MapQualifier(Qualifier qualifier)
        {
            ChannelBaseCollection channels = SapiManager.GlobalInstance.ActiveChannels;
            foreach (Qualifier target in GetTargets(qualifier))
            {
                if (channels != null && channels.Any(channel => channel.Ecu.Name == target.Ecu))
                {
                    return target;
                }
            }
            return qualifier;
        }

        public IEnumerable<Qualifier> MapQualifiers(IEnumerable<Qualifier> qualifiers)
        {
            return qualifiers.Select(MapQualifier).ToList();
        }

        /// <summary>The properties of a mapped qualifier, or of the mapping one of whose targets it is; null when there are none.</summary>
        public Dictionary<string, string> GetQualifierProperties(Qualifier qualifier)
        {
            Dictionary<string, string> result;
            if (properties.TryGetValue(qualifier, out result))
            {
                return result;
            }
            Qualifier mapped = targets.Where(entry => entry.Value.Contains(qualifier)).Select(entry => entry.Key).FirstOrDefault(key => properties.ContainsKey(key));
            return properties.TryGetValue(mapped, out result) ? result : null;
        }
    }
}
