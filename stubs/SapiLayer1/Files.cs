// Stand-in for the data-file types of the outside diagnostics library SapiLayer1: ConfigurationItem(Collection),
// CodingFile(Collection), FlashFile(Collection), FlashArea and FlashMeaning(Collection), as the vehicle
// description lists them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    /// <summary>A setting of the runtime, such as the folders of the description files (CBFFiles, CCFFiles).</summary>
    public class ConfigurationItem
    {
        internal ConfigurationItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        internal string Name { get; private set; }

        public string Value { get; private set; }
    }

    public class ConfigurationItemCollection : ItemList<ConfigurationItem>
    {
        internal ConfigurationItemCollection(IEnumerable<ConfigurationItem> items)
        {
            this.items = items.ToList();
        }

        /// <summary>The item with that name, or null.</summary>
        public ConfigurationItem this[string name]
        {
            get { return items.FirstOrDefault(i => i.Name == name); }
        }
    }

    /// <summary>A coding data file and the ECUs it codes.</summary>
    public class CodingFile
    {
        private readonly XElement definition;

        internal CodingFile(XElement definition, EcuCollection ecus)
        {
            this.definition = definition;
            string[] names = (Definitions.Text(definition, "ecus") ?? string.Empty).Split(';');
            Ecus = new EcuCollection(ecus.Where(e => names.Contains(e.Name)));
        }

        public string FileName { get { return Definitions.Text(definition, "fileName"); } }

        public string Version { get { return Definitions.Text(definition, "version"); } }

        public EcuCollection Ecus { get; private set; }
    }

    public class CodingFileCollection : ItemList<CodingFile>
    {
        internal CodingFileCollection(IEnumerable<CodingFile> files)
        {
            items = files.ToList();
        }
    }

    /// <summary>A flash data file and what its areas contain.</summary>
    public class FlashFile
    {
        private readonly XElement definition;

        internal FlashFile(XElement definition)
        {
            this.definition = definition;
            FlashAreas = new FlashAreaCollection(definition.Elements("FlashArea").Select(a => new FlashArea(a)));
        }

        public string FileName { get { return Definitions.Text(definition, "fileName"); } }

        public FlashAreaCollection FlashAreas { get; private set; }
    }

    public class FlashFileCollection : ItemList<FlashFile>
    {
        internal FlashFileCollection(IEnumerable<FlashFile> files)
        {
            items = files.ToList();
        }
    }

    public class FlashArea
    {
        internal FlashArea(XElement definition)
        {
            FlashMeanings = new FlashMeaningCollection(definition.Elements("FlashMeaning").Select(m => new FlashMeaning(m)));
        }

        public FlashMeaningCollection FlashMeanings { get; private set; }
    }

    public class FlashAreaCollection : ItemList<FlashArea>
    {
        internal FlashAreaCollection(IEnumerable<FlashArea> areas)
        {
            items = areas.ToList();
        }
    }

    public class FlashMeaning
    {
        private readonly XElement definition;

        internal FlashMeaning(XElement definition)
        {
            this.definition = definition;
        }

        public string Name { get { return Definitions.Text(definition, "name"); } }

        public string Description { get { return Definitions.Text(definition, "description"); } }

        public string FlashKey { get { return Definitions.Text(definition, "flashKey"); } }
    }

    public class FlashMeaningCollection : ItemList<FlashMeaning>
    {
        internal FlashMeaningCollection(IEnumerable<FlashMeaning> meanings)
        {
            items = meanings.ToList();
        }
    }
}
