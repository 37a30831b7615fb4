using System.Collections.Generic;
using SapiLayer1;
using System.Xml;
using System.Xml.XPath;


namespace EvroRia.Adr
{
    /// <summary>
    /// Contains the properties of the Within steps.
    /// </summary>
    class WithinProperties : StatementProperties
    {
        Tolerance tolerance;
        // Reference Data Store.
        TroubleshootingData localTroubleshootingData = new TroubleshootingData();

        /// <summary>
        /// Initializes the properties from the XmlNodes parsed from the file
        /// </summary>
        /// <param name="parser">the parser containing the necessary data elements</param>
        /// <param name="node">the node containing the necessary data</param>
        /// <param name="designerMode">state of the designer to read the required nodes</param>
        public WithinProperties(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            // In designer mode an empty Tolerance is allowed and leaves tolerance null. Outside
            // designer mode a Tolerance is always parsed.
            XmlNode toleranceNode = SelectNode("adr:Tolerance");
            if (!(designerMode && string.IsNullOrEmpty(toleranceNode.InnerText)))
            {
                tolerance = new Tolerance(toleranceNode);
            }
            // ItemRef elements take priority. Item elements are read only when there are none, so
            // the two forms are never combined.
            XPathNodeIterator iterator = Select("adr:ItemRef");
            if (iterator.Count == 0)
            {
                iterator = Select("adr:Item");
            }
            AddItemToLocalData(iterator);
        }

        /// <summary>
        /// Fills the elements of an iterator to the Dictionary LocalTroubleshootinData.
        /// </summary>
        /// <param name="iterator">Iterator containing the elements to be added to local dictionary.</param>
        void AddItemToLocalData(XPathNodeIterator iterator)
        {
            while (iterator.MoveNext())
            {
                XmlNode current = ((IHasXmlNode)iterator.Current).GetNode();
                XmlElement element = (XmlElement)current;
                string reference = element.GetAttribute("ref");
                // A ref only reserves its key with a null entry. An inline item is built from its
                // ECU and qualifier, and that ECU is recorded as required. A repeated ref or
                // qualifier makes Add throw ArgumentException.
                if (!string.IsNullOrEmpty(reference))
                {
                    LocalTroubleshootingData.Add(reference, null);
                }
                else
                {
                    string ecu = element.GetAttribute("ECU");
                    string qualifier = element.GetAttribute("qualifier");
                    InstrumentData data = new InstrumentData(ecu, qualifier);
                    LocalTroubleshootingData.Add(qualifier, data);
                    AddRequiredEcu(ecu);
                }
            }
        }

        /// <summary>
        /// Getter for Tolerance
        /// </summary>
        public Tolerance Tolerance
        {
            get
            {
                return tolerance;
            }
        }

        /// <summary>
        /// Getter for local reference troubleshooting data.
        /// </summary>
        public TroubleshootingData LocalTroubleshootingData
        {
            get
            {
                return localTroubleshootingData;
            }
        }

        /// <summary>
        /// Does a time check for the execution and includes, an exit even whenever the time out is completed
        /// </summary>
        public override TimeMode ExecutionMode
        {
            get
            {
                // Always Automatic for every Within step.
                return TimeMode.Automatic;
            }
        }
    }
}
