/*
 * Reads a run-engine step's "at" speed and "for" time attributes as invariant-culture doubles. The
 * step always runs automatically.
 */
using System;
using System.Globalization;
using System.Xml;

namespace EvroRia.Adr.RunEngineStep
{
    class PropertiesClass : StatementProperties
    {
        private double speed = 0.0;
        public double Speed
        {
            get { return speed; }
        }

        private double time = 0;
        public double Time
        {
            get { return time; }
        }

 
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            const string specialSpeed = "idle";

            XmlElement xmlElement = (node as XmlElement);
            string targetSpeed = xmlElement.GetAttribute("at");
            string time = xmlElement.GetAttribute("for");

            // Outside designer mode, every device the parser lists is registered as a required
            // ECU.
            if (!designerMode)
            {
                foreach (string equipment in parser.Devices)
                {
                    AddRequiredEcu(equipment);
                }
            }

            // In designer mode, missing attributes are tolerated and leave both values at 0.
            if (!designerMode && (targetSpeed.Length == 0 || time.Length == 0))
            {
                throw new InvalidAdfException("Invalid node: " + node.Name);
            }

            // The value "idle" leaves Speed at 0.0, so at="idle" for="30" gives Speed 0 and Time
            // 30. A non-numeric value makes double.Parse throw FormatException.
            if (targetSpeed.Length != 0 && !String.Equals(targetSpeed, specialSpeed))
            {
                speed = double.Parse(targetSpeed, CultureInfo.InvariantCulture);
            }
            if (time.Length != 0)
            {
                this.time = double.Parse(time, CultureInfo.InvariantCulture);
            }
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
