using System;
using System.Xml;

namespace EvroRia.Adr.SharedProcedureCondition
{
    class PropertiesClass : StatementProperties
    {
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            // The cast assumes SelectNode returns an element.
            XmlElement proc = (XmlElement)parser.SelectNode(node, "adr:SharedProcedure");

            // GetAttribute returns an empty string when the attribute is absent, so the check
            // below rejects both missing and empty values.
            Qualifier = proc.GetAttribute("qualifier");
            if (String.IsNullOrEmpty(Qualifier))
            {
                throw new InvalidAdfException("'qualifier' attribute of SharedProcedureCondition must be present");
            }

            PromptDuring = SelectOptionalText("adr:PromptDuring");
            PromptAfter = SelectOptionalText("adr:PromptAfter");
        }

        public string Qualifier { get; private set; }

        /// <summary>
        /// Text to display during Procedure. Can be String.Empty, in which case a default pass/fail message will appear.
        /// </summary>
        public string PromptDuring { get; private set; }

        /// <summary>
        /// Text to display after procedure. Can be String.Empty, in which case a default pass/fail message will appear.
        /// </summary>
        public string PromptAfter { get; private set; }

        /// <summary>
        /// This step always runs automatically, without user timing.
        /// </summary>
        public override TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Automatic;
            }
        }
    }
}
