/*
 * Reads a pause step's duration from its "for" attribute; the step runs automatically.
 */
using System;
using System.Xml;
using System.Xml.XPath;

using EvroRia.Common;

namespace EvroRia.Adr.PauseStep
{
    class PropertiesClass : StatementProperties
    {
        #region Constructors
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            :base(parser, node)
        {
            XmlElement element = (XmlElement)node;
            string strTime = element.GetAttribute("for");

            // An empty or missing attribute leaves the time at 0 in designer mode and throws at
            // run time. Invariant culture means "2.5" parses as 2.5 whatever the machine's locale.
            if (strTime.Length != 0)
            {
                this.time = Double.Parse(strTime, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                if (!designerMode)
                    throw new InvalidAdfException("Invalid node: " + node.Name);
            }
        }

        #endregion

        #region Properties

        public double Time
        {
            get
            {
                return this.time;
            }
        }

        public override StatementProperties.TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Automatic;
            }
        }
        #endregion

        #region Members

        private double time;

        #endregion
    }
}
