/*
 * Holds one data set choice that belongs to a firmware option: a key, a file name, a description
 * and an optional settings file name. The values are read from, and written back to, XML
 * attributes with matching names, so a node written by Write can be read by the XML constructor.
 * The one exception is an empty settings file name, which is not written. IsCurrent checks whether
 * the parent firmware option's related data set key equals this key.
 */
using System;
using System.Xml;

namespace EvroRia.Net {
    public class DataSetOptionInformation {
        private String key;
        
        public String Key {
            get { return this.key; }
            set { this.key = value; }
        } // End property Key

        private String fileName;

        public String FileName {
            get { return this.fileName; }
            set { this.fileName = value; }
        } // End property FileName

        private String description;

        public String Description {
            get { return this.description; }
            set { this.description = value; }
        } // End property Description

        private String settingsFileName;

        public String SettingsFileName {
            get { return this.settingsFileName; }
            set { this.settingsFileName = value; }
        } // End property SettingsFileName

        public FirmwareOptionInformation FirmwareOption {
            get;
            private set;
        } // End property FirmwareOption

        /// <summary>
        /// Uses case-sensitive String.Equals on the parent's key. A null FirmwareOption or null
        /// RelatedDataSetKey makes this getter throw.
        /// </summary>
        public Boolean IsCurrent {
            get {
                return this.FirmwareOption.RelatedDataSetKey.Equals(this.Key);
            }
        } // End property IsCurrent

        internal DataSetOptionInformation(FirmwareOptionInformation firmwareOption, String key, String fileName, String description) {
            FirmwareOption = firmwareOption;
            this.key = key;
            this.fileName = fileName;
            this.description = description;
        }

        /// <summary>
        /// The key, filename and description attributes must be present, because a missing one
        /// gives a null attribute and .Value throws. If settingsfilename is absent, the field stays
        /// null.
        /// </summary>
        internal DataSetOptionInformation(XmlNode node, FirmwareOptionInformation parent) {
            FirmwareOption = parent;
            key = node.Attributes["key"].Value;
            fileName = node.Attributes["filename"].Value;
            description = node.Attributes["description"].Value;

            if (node.Attributes["settingsfilename"] != null) {
                settingsFileName = node.Attributes["settingsfilename"].Value;
            } // End if
        } // End constructor DataSetOptionInformation

        internal void Write(XmlNode node) {
            Utility.CreateAttribute(node, "key", key);
            Utility.CreateAttribute(node, "filename", fileName);
            Utility.CreateAttribute(node, "description", description);
            // A null or empty settings file name produces no attribute, so reading the node back
            // gives null rather than an empty string.
            if (settingsFileName != null && settingsFileName.Length > 0) {
                Utility.CreateAttribute(node, "settingsfilename", settingsFileName);
            } // End if
        } // End method Write
    }
}
