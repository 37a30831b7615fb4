using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace EvroRia.Adr.MonitorStep
{
    /// <summary>
    /// Class defining the properties of a VI100D step that does not require operator input.
    /// </summary>
    class PropertiesClass : StatementProperties
    {
        /// <summary>
        /// waitFor and latchAfter stay 0 when their attribute is missing or empty.
        /// </summary>
        private double waitFor;
        private double latchAfter;
        private List<string> ecusSupported = new List<string>();
        private string displayText;
        private TroubleshootingData _monitorData = new TroubleshootingData();

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesClass"/> class.
        /// </summary>
        /// <param name="parser">The parser.</param>
        /// <param name="node">The node.</param>
        /// <param name="designerMode">if set to <c>true</c> [designer mode]</param>
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            if (node != null)
            {
                // The node must be an XmlElement; otherwise the cast yields null and GetAttribute
                // fails.
                XmlElement monitorStepElement = node as XmlElement;
                string waitForString = monitorStepElement.GetAttribute("WaitFor");
                string latchAfterString = monitorStepElement.GetAttribute("LatchAfter");
                string displayTextString = monitorStepElement.GetAttribute("DisplayText");

                // Convert string -- LatchAfter may be "Infinite"
                if (string.Equals(latchAfterString, "Infinite"))
                {
                    // -1 stands for "Infinite". Other values parse with the invariant culture, so
                    // "2.5" gives 2.5, and non-numeric text throws FormatException.
                    this.latchAfter = -1;
                }
                else if (!string.IsNullOrEmpty(latchAfterString))
                {
                    this.latchAfter = double.Parse(latchAfterString, CultureInfo.InvariantCulture);
                }

                // Convert string
                if (!string.IsNullOrEmpty(waitForString))
                {
                    this.waitFor = double.Parse(waitForString, CultureInfo.InvariantCulture);
                }

                this.displayText = displayTextString;

                // Read the meter details
                XPathNodeIterator instrument = Select("adr:Item");
                while (instrument.MoveNext())
                {
                    // Each Item is stored in MonitorData under its "as" alias, and its ECU is also
                    // passed to AddRequiredEcu.
                    XmlNode myNode = ((IHasXmlNode)instrument.Current).GetNode();
                    ReadInstrumentDetails((XmlElement)myNode);
                }
            }

            // In designer mode the ECU list stays empty. Otherwise it copies parser.Devices, which
            // defaults to CPC2 and MCM when the file names no device type.
            if (!designerMode)
            {
                this.ecusSupported.AddRange(parser.Devices);
            }
        }

        /// <summary>
        /// Gets the ECUs supported.
        /// </summary>
        /// <value>The ECUs supported.</value>
        public IEnumerable<string> EcusSupported
        {
            get { return this.ecusSupported.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the wait for time.
        /// </summary>
        /// <value>The wait for time.</value>
        public double WaitFor
        {
            get
            {
                return this.waitFor;
            }
        }

        /// <summary>
        /// Gets the latch after time. -1 means "infinite".
        /// </summary>
        /// <value>The latch after time.</value>
        public double LatchAfter
        {
            get
            {
                return this.latchAfter;
            }
        }

        /// <summary>
        /// Gets the display text.
        /// </summary>
        /// <value>The display text.</value>
        public string DisplayText
        {
            get { return this.displayText; }
        }

        /// <summary>
        /// Reads the instrument details for a specific &lt;Item&gt; found within a VI100 statement.
        /// </summary>
        /// <param name="element">The element.</param>
        private void ReadInstrumentDetails(XmlElement element)
        {
            string ecu = element.GetAttribute("ECU");
            string qualifier = element.GetAttribute("qualifier");
            var instrumentData = new InstrumentData(ecu, qualifier);
            string alias = element.GetAttribute("as");
            this.MonitorData.Add(alias, instrumentData);
            AddRequiredEcu(ecu);
        }

        /// <summary>
        /// Gets the monitor data.
        /// </summary>
        /// <value>The monitor data.</value>
        public TroubleshootingData MonitorData { get { return _monitorData; } }

        public override TimeMode ExecutionMode
        {
            // Automatic, because a monitor step runs without operator input.
            get { return TimeMode.Automatic; }
        }
    }

}
