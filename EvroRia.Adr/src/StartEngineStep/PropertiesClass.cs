/*
 * Holds the settings of a start or stop engine statement. The element name "StartEngineStep"
 * selects Start, and any other name selects Stop. Outside designer mode it copies the parser's
 * device list as the supported ECUs. ExecutionMode is Manual.
 */
namespace EvroRia.Adr.StartEngineStep
{
    using System.Collections.Generic;
    using System.Xml;

    internal class PropertiesClass : StatementProperties
    {
        private EngineStatus statementType;
        private List<string> ecusSupported = new List<string>();

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode) : base(parser, node)
        {
            statementType = (node.Name == "StartEngineStep") ? EngineStatus.Start : EngineStatus.Stop;

            if (!designerMode)
            {
                ecusSupported.AddRange(parser.Devices);
            }
        }

        public IEnumerable<string> EcusSupported
        {
            get
            {
                // Callers get a read-only wrapper, so they cannot add or remove ECUs through this
                // property.
                return ecusSupported.AsReadOnly();
            }
        }

        public EngineStatus StatementType
        {
            get
            {
                return statementType;
            }
        }

        public override TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Manual;
            }
        }
    }
}
