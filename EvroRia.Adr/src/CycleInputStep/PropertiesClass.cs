/*
 * Reads a cycle-input step: a pulse setting and one ECU/qualifier pair that becomes the
 * InstrumentData item. The ECU is registered as required, and the step runs in manual mode.
 * ItemData is a free slot that the constructor never sets; it is left for other code to fill.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using EvroRia.Common;

namespace EvroRia.Adr.CycleInputStep
{
    class PropertiesClass : StatementProperties
    {
        public enum Pulse { On, Off }

        #region Constructors
        
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            // Enum.Parse here is case-sensitive, so the attribute must name a Pulse member
            // exactly, such as "On" or "Off". A missing pulse attribute makes the Value access
            // throw.
            this.pulse = (Pulse)Enum.Parse(typeof(Pulse), node.Attributes["pulse"].Value);
            XmlNode firstChild = node.FirstChild;
            // The first child must carry exactly two attributes. In designer mode an incomplete
            // step is accepted and Item stays null; at run time it is rejected.
            if (firstChild == null || firstChild.Attributes.Count != 2)
            {
                if (!designerMode)
                    throw new InvalidAdfException("ECU or qualifier missing in CycleInput");
                return;
            }

            // Both values are trimmed, so " MCM " and "MCM" name the same ECU.
            string strEcu = firstChild.Attributes["ECU"].Value.Trim();
            string strItem = firstChild.Attributes["qualifier"].Value.Trim();

            this.item = new InstrumentData(strEcu, strItem);

            this.AddRequiredEcu(strEcu);
        }
        
        #endregion

        #region Properties

        public Pulse CurrentPulse
        {
            get
            {
                return this.pulse;
            }
        }

        public object ItemData
        {
            get
            {
                return this.itemData;
            }
            set
            {
                this.itemData = value;
            }
        }

        public InstrumentData Item
        {
            get
            {
                return item;
            }
        }

        public override StatementProperties.TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Manual;
            }
        }

        #endregion

        #region Members

        private Pulse pulse;
        /// <summary>
        /// Holds whatever value other code stores through ItemData; it is null until then.
        /// </summary>
        private object itemData;
        private InstrumentData item;
        #endregion
    }
}
