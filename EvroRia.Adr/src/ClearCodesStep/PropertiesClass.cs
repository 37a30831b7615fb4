/*
 * Turns a clear-codes step node into the list of fault codes to clear. The codes come from
 * Code.GetFaultCodes for the node and the currently active channels. Outside designer mode, every
 * device the parser knows is also registered as a required ECU. The step runs automatically.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using EvroRia.Common;

namespace EvroRia.Adr.ClearCodesStep
{
    class PropertiesClass : StatementProperties
    {
		private IEnumerable<Code> faultCodes = new List<Code>();

		public IEnumerable <Code> Codes
		{
			get { return faultCodes; }
		}

		public bool ClearAll
		{
			// True when no codes were parsed. This includes a null node, because the list then
			// stays the empty one created at the field.
			get { return !faultCodes.Any(); }
		}

		#region Constructors
		public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            :base(parser, node)
        {
            if (node != null)
            {
				faultCodes = Code.GetFaultCodes(node, SapiManager.GlobalInstance.ActiveChannels, designerMode);

				if (!designerMode)
				foreach (string device in parser.Devices)
				{
					AddRequiredEcu(device);
				}
			}
			}
        #endregion

        #region Properties

        public override StatementProperties.TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Automatic;
            }
        }
        #endregion
    }
}
