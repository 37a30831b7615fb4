using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using SapiLayer1;

namespace EvroRia.Common
{
    /// <summary>
    /// A family of vehicle electronics: a category ("Engine", "Transmission") and a name. The table
    /// of families, the devices (ECUs) each is made of and the equipment types each serves is the
    /// embedded EvroRia.Common.ElectronicsFamilies.xml.
    /// </summary>
    [TypeConverter(typeof(ElectronicsFamilyTypeConverter))]
    public struct ElectronicsFamily : IEquatable<ElectronicsFamily>, IComparable<ElectronicsFamily>
    {
        /// <summary>
        /// Read once, on first use of the type. A missing or malformed resource makes every use of
        /// the type fail.
        /// </summary>
        private static readonly XElement[] table = XDocument.Load(typeof(ElectronicsFamily).Assembly.GetManifestResourceStream("EvroRia.Common.ElectronicsFamilies.xml"))
            .Root.Elements("Family").ToArray();

        /// <summary>
        /// Category and name are null, so Address is null and ToString gives "".
        /// </summary>
        public static readonly ElectronicsFamily Empty = new ElectronicsFamily();

        private readonly string category;
        private readonly string name;

        public ElectronicsFamily(string category, string name)
        {
            this.category = category;
            this.name = name;
        }

        public string Category
        {
            get { return category; }
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>The family as text, "Category/Name"; null for the empty family.</summary>
        public string Address
        {
            // Only both parts null give null. A single null part gives, for example, "Engine/".
            get { return category == null && name == null ? null : category + "/" + name; }
        }

        private IEnumerable<XElement> Entry
        {
            get
            {
                // Lambdas in a struct cannot capture this, so it is copied into a local.
                ElectronicsFamily family = this;
                // A missing attribute casts to null and so matches a family whose part is null.
                return table.Where(entry => (string)entry.Attribute("category") == family.category && (string)entry.Attribute("name") == family.name);
            }
        }

        private static ElectronicsFamily FromEntry(XElement entry)
        {
            return new ElectronicsFamily((string)entry.Attribute("category"), (string)entry.Attribute("name"));
        }

        /// <summary>The families the device belongs to.</summary>
        public static IEnumerable<ElectronicsFamily> FromDevice(string device)
        {
            // Names are matched exactly and case-sensitively. Families come in table order.
            return table.Where(entry => entry.Elements("Device").Any(d => (string)d.Attribute("name") == device)).Select(FromEntry);
        }

        public static IEnumerable<ElectronicsFamily> FromDevice(Ecu ecu)
        {
            return FromDevice(ecu.Name);
        }

        /// <summary>The families any of the devices belong to, each once.</summary>
        public static IEnumerable<ElectronicsFamily> InDevices(IEnumerable<string> devices)
        {
            // Distinct uses this struct's Equals and GetHashCode.
            return devices.SelectMany(FromDevice).Distinct();
        }

        public static IEnumerable<ElectronicsFamily> InDevices(IEnumerable<Ecu> devices)
        {
            return InDevices(devices.Select(ecu => ecu.Name));
        }

        /// <summary>The families that serve the equipment type.</summary>
        public static IEnumerable<ElectronicsFamily> FromEquipment(string equipment)
        {
            return table.Where(entry => entry.Elements("Equipment").Any(e => (string)e.Attribute("name") == equipment)).Select(FromEntry);
        }

        public static IEnumerable<string> GetDeviceNames(ElectronicsFamily family)
        {
            return family.Entry.Elements("Device").Select(d => (string)d.Attribute("name"));
        }

        /// <summary>The family's devices among the ECUs the diagnostics library knows; only those whose data is retrieved, if asked.</summary>
        public static IEnumerable<Ecu> GetDevices(ElectronicsFamily family, bool forDataRetrieval)
        {
            IEnumerable<string> names = family.Entry.Elements("Device")
                .Where(d => !forDataRetrieval || (bool)d.Attribute("dataRetrieval"))
                .Select(d => (string)d.Attribute("name")).ToList();
            // Lazy, and in the library's ECU order. Names the library does not know are dropped.
            return Sapi.GetSapi().Ecus.Where(ecu => names.Contains(ecu.Name));
        }

        public static IEnumerable<string> GetEquipmentNames(ElectronicsFamily family)
        {
            return family.Entry.Elements("Equipment").Select(e => (string)e.Attribute("name"));
        }

        public static IEnumerable<EquipmentType> GetEquipment(ElectronicsFamily family)
        {
            return GetEquipmentNames(family).Select(equipment => new EquipmentType(family, equipment));
        }

        public bool Equals(ElectronicsFamily other)
        {
            return category == other.category && name == other.name;
        }

        public override bool Equals(object obj)
        {
            return obj is ElectronicsFamily && Equals((ElectronicsFamily)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, category first.
            return HashCode.HashWith(HashCode.HashWith(HashCode.InitialHash, category), name);
        }

        /// <summary>Orders by category, then name, ordinally.</summary>
        public int CompareTo(ElectronicsFamily other)
        {
            // CompareOrdinal puts null before any string.
            int result = string.CompareOrdinal(category, other.category);
            return result != 0 ? result : string.CompareOrdinal(name, other.name);
        }

        public static bool operator ==(ElectronicsFamily left, ElectronicsFamily right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ElectronicsFamily left, ElectronicsFamily right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return Address ?? string.Empty;
        }
    }
}
