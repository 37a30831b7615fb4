namespace EvroRia.Net
{
    using System.Collections.ObjectModel;
    using System.Xml;

    /// <summary>
    /// Provides information related to firmware options including
    /// the information about dataset options available for an
    /// individual ECU flashware.  This is a class related to diagnostics
    /// and data review and is managed by the SapiManager.  The actual content
    /// is based on CAL files (pod-file type is .LML) and the dataset options
    /// are a one-to-many relationship with firmware option.
    /// </summary>
    public class FirmwareOptionInformation
    {
        /// <summary>
        /// Private version information field
        /// </summary>
        private string version;
        /// <summary>
        /// Private field for related dataset key 
        /// </summary>
        private string relatedDataSetKey;
        /// <summary>
        /// Private collection of dataset information
        /// </summary>
        private Collection<DataSetOptionInformation> datasetOptions;

        /// <summary>
        /// Identifies a single dataset based on the given key
        /// </summary>
        /// <param name="key">provided key</param>
        /// <returns>dataset based on given key</returns>
        public DataSetOptionInformation GetDataSetOption(string key)
        {
            // Keys are matched exactly and case-sensitively. With duplicate keys the first in
            // collection order wins, and null means no option has the key.
            foreach (DataSetOptionInformation option in datasetOptions)
            {
                if (option.Key == key)
                {
                    return option;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the version of the firmware
        /// </summary>
        public string Version { get { return this.version; } }

        /// <summary>
        /// Gets the key associated with dataset options
        /// </summary>
        public string RelatedDataSetKey { get { return this.relatedDataSetKey; } }

        /// <summary>
        /// When a new dataset is selected or removed this method handles the housekeeping so that when
        /// a dataset is selected the update to the firmware option is recognized and when a dataset is
        /// removed it is indicated that no current dataset is selected.
        /// </summary>
        /// <param name="newDataSet"></param>
        internal void UpdateCurrentDataSet(DataSetOptionInformation newDataSet)
        {
            // This is a reference comparison. Only a dataset belonging to this firmware option
            // sets the key, and any other dataset clears it to empty, meaning no current dataset.
            // newDataSet must not be null.
            if (newDataSet.FirmwareOption == this)
            {
                this.relatedDataSetKey = newDataSet.Key;
            }
            else
            {
                this.relatedDataSetKey = string.Empty;
            }
        }

        /// <summary>
        /// Produces a collection of data dataset options associated with
        /// the given firmware option.
        /// </summary>
        public Collection<DataSetOptionInformation> DataSetOptions { get { return this.datasetOptions; } }

        /// <summary>
        /// Constructor for firmware option information intended for use with 
        /// acquisition of the information from a CAL file.
        /// </summary>
        /// <param name="node">node element to use</param>
        internal FirmwareOptionInformation(XmlNode node)
        {
            // Created before parsing because each dataset option is built with a reference back to
            // this instance.
            this.datasetOptions = new Collection<DataSetOptionInformation>();

            // version is required and throws if absent. relateddatasetkey is optional and stays
            // null when absent.
            this.version = node.Attributes["version"].Value;
            if (node.Attributes["relateddatasetkey"] != null)
                this.relatedDataSetKey = node.Attributes["relateddatasetkey"].Value;

            XmlNode node2 = node.SelectSingleNode("datasetoptions");
            if (node2 != null)
            {
                // Every child node is read, whatever its name.
                foreach (XmlNode node3 in node2.ChildNodes)
                {
                    this.DataSetOptions.Add(new DataSetOptionInformation(node3, this));
                }
            }
        }

        /// <summary>
        /// Write method that handles input from the CAL file
        /// </summary>
        /// <param name="node">provided node</param>
        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "version", this.version);
            // A null or empty key is omitted, so after a round trip it reads back as null.
            if (!string.IsNullOrEmpty(this.relatedDataSetKey))
                Utility.CreateAttribute(node, "relateddatasetkey", this.relatedDataSetKey);

            // Write only if there are options to store.
            if (this.datasetOptions.Count > 0)
            {
                // A missing node reads back as an empty collection, so omitting it for an empty
                // list loses nothing.
                XmlNode node2 = Utility.CreateNode(node, "datasetoptions");
                foreach (DataSetOptionInformation datasetInformation in this.datasetOptions)
                {
                    XmlNode node3 = Utility.CreateNode(node2, "datasetoption");
                    datasetInformation.Write(node3);
                }
            }
        }
    }
}
