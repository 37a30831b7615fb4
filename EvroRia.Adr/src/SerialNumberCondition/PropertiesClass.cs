/*
 * Reads a serial-number condition: a Hidden flag and a list of ranges, one per adr:Range child,
 * each with an optional adr:Low and adr:High node. Every device known to the parser is registered
 * as a required ECU. ExecutionMode is not overridden here, so the base class decides it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.XPath;

namespace EvroRia.Adr.SerialNumberCondition
{
    class PropertiesClass : StatementProperties
    {
        private bool isHidden;

        public IList<Range> RangeElements
        {
            get
            {
                return rangeElements.AsReadOnly();
            }
        }

        public bool IsHidden
        {
            get
            {
                return isHidden;
            }
        }



        private List<Range> rangeElements = new List<Range>();
        #region Constructors

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            XmlElement element = node as XmlElement;
            string trueOrFalse = element.GetAttribute("Hidden");

            // Unlike the live expression flag, this match ignores case, so "yes" and "YES" also
            // hide the check.
            isHidden = String.Equals(trueOrFalse, "Yes", System.StringComparison.OrdinalIgnoreCase);

            XPathNodeIterator iterator = this.Select("adr:Range");
            while (iterator.MoveNext())
            {
                XmlNode chosenNode = ((IHasXmlNode)iterator.Current).GetNode();
                // Either bound may be null. The UI describes each range by which bounds are
                // present.
                XmlNode lowNode = parser.SelectOptionalNode(chosenNode, "adr:Low");
                XmlNode highNode = parser.SelectOptionalNode(chosenNode, "adr:High");

                rangeElements.Add(new Range(lowNode, highNode));

            }

            // Every parser device is required, not only the one whose serial number is read.
            foreach (string device in parser.Devices)
            {
                AddRequiredEcu(device);
            }
        }

        #endregion

    }
}
