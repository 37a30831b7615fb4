using System;
using System.Xml;

namespace EvroRia.Net
{
    /// <summary>
    /// One settings file of a unit: the device it is for, its type (what it is kept for: "server"
    /// for one saved for upload, "preset" for one the server prepared) and its file name.
    /// </summary>
    public class SettingsInformation
    {
        private const string PresetType = "preset";

        public SettingsInformation(string device, string settingsType, string fileName)
        {
            Device = device;
            SettingsType = settingsType;
            FileName = fileName;
        }

        internal SettingsInformation(XmlNode node)
            : this(Utility.GetAttribute(node, "device"), Utility.GetAttribute(node, "type"), Utility.GetAttribute(node, "filename"))
        {
        }

        public string Device { get; private set; }

        public string SettingsType { get; private set; }

        public string FileName { get; private set; }

        public bool Preset
        {
            get { return string.Equals(SettingsType, PresetType, StringComparison.OrdinalIgnoreCase); }
        }

        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "device", Device);
            Utility.CreateAttribute(node, "type", SettingsType);
            Utility.CreateAttribute(node, "filename", FileName);
        }
    }
}
