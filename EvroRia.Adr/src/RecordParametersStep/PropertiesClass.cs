/*
 * Reads a record-parameters step's Item children into a TroubleshootingData set, keyed by position
 * in document order. Each entry names an ECU and a parameter qualifier, and each ECU read is
 * registered as required. The step always runs automatically.
 */
namespace EvroRia.Adr.RecordParametersStep
{
    using Common;
    using System.Globalization;
    using System.Xml;
    using System.Xml.XPath;

    class PropertiesClass : StatementProperties
    {
        TroubleshootingData parameterData = new TroubleshootingData();

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            XPathNodeIterator nodeIterator = Select("adr:Item");
            int i = 0;
            while (nodeIterator.MoveNext())
            {
                XmlNode xmlNode = ((IHasXmlNode)(nodeIterator.Current)).GetNode();
                // The counter advances once per Item, so keys follow document order.
                ReadInstrumentDetails(xmlNode as XmlElement, i++);
            }
        }

        void ReadInstrumentDetails(XmlElement element, int counter)
        {
            string ecu = element.GetAttribute("ECU");
            string QualifierID = element.GetAttribute("qualifier");
            InstrumentData instrumentData = new InstrumentData(ecu, QualifierID, QualifierTypes.Parameter);
            // Keys use the invariant culture, so the third Item always gets key "2".
            ParameterData.Add(counter.ToString(CultureInfo.InvariantCulture), instrumentData);
            this.AddRequiredEcu(ecu);

        }

        public TroubleshootingData ParameterData
        {
            get { return parameterData; }
        }

        public override TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Automatic;
            }
        }
    }
}
