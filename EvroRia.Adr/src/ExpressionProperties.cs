/*
 * Base properties for expression-driven statements. The ExpressionType attribute picks And or Or.
 * Each adr:Comparison child becomes a Comparison, and every ECU that either side of a comparison
 * names is registered as required. Subclasses add their own attributes on top. Comparisons are
 * exposed read-only, and the statement runs automatically.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using EvroRia.Common;
using System.Windows.Forms;

namespace EvroRia.Adr
{
    class ExpressionProperties : StatementProperties
    {
        public ExpressionProperties(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            XmlElement element = (XmlElement)node;
            string strType = element.GetAttribute("ExpressionType");

            // The match is case-sensitive. "AND", "Or" or a missing attribute throws
            // InvalidAdfException, also in designer mode.
            if (strType == "and")
                type = OperationType.And;
            else if (strType == "or")
                type = OperationType.Or;
            else
                throw new InvalidAdfException();

            XPathNodeIterator iterator = this.Select("adr:Comparison");
            while (iterator.MoveNext())
            {
                XmlNode chosenNode = ((IHasXmlNode)iterator.Current).GetNode();
                Comparison comparison;
                // The outer node's name decides this, not the child's. Inside a
                // ParameterCondition, every comparison is built with the Parameter qualifier type.
                if (node.Name == "ParameterCondition")
                {
                    comparison = new Comparison(chosenNode, QualifierTypes.Parameter);
                }
                else
                {
                    comparison = new Comparison(chosenNode);
                }
                comparisons.Add(comparison);

                // Both sides are checked, so a comparison between instruments on two different
                // ECUs registers both. Sides without an ECU are skipped.
                if (comparison.InstrumentData1 != null)
                {
                    Qualifier qualifier = comparison.InstrumentData1.Instrument;
                    if (qualifier.Ecu != null)
                        AddRequiredEcu(comparison.InstrumentData1.Instrument.Ecu);
                }

                if (comparison.InstrumentData2 != null)
                {
                    Qualifier qualifier = comparison.InstrumentData2.Instrument;
                    if (qualifier.Ecu != null)
                        AddRequiredEcu(comparison.InstrumentData2.Instrument.Ecu);
                }
            }
        }


        #region Properties

        public OperationType Type
        {
            get
            {
                return type;
            }
        }

        public IList<Comparison> Comparisons
        {
            get
            {
                // A read-only wrapper over the live list; it reflects the list but cannot change
                // it.
                return comparisons.AsReadOnly();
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

        private OperationType type;
        private List<Comparison> comparisons = new List<Comparison>();
        
        #endregion
    }
}
