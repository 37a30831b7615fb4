/*
 * Reads a fault-code condition statement's settings from its XML node. These are whether all codes
 * must match, whether to search in all codes, and the fault codes found for the currently active
 * channels. Outside designer mode, every device known to the parser is also registered as a
 * required ECU. The statement always runs automatically.
 */
using System.Collections.Generic;
using System.Xml;

namespace EvroRia.Adr.FaultCodeCondition
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal class PropertiesClass : StatementProperties
    {
        /// <summary>
        /// The codes that are interesting to this statement
        /// </summary>
        public IEnumerable<Code> Codes
        {
            get { return faultCodes; }
        }

        internal bool MatchAll
        {
            get { return matchAll; }
        }

        internal bool SearchInAll
        {
            get { return searchInAll; }
        }

        private IEnumerable<Code> faultCodes = new List<Code>();
        private bool matchAll;
        private bool searchInAll;

        /// <summary>
        /// This constructor is used by PropertyEditorControl with the designerMode set to true.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1504:ReviewMisleadingFieldNames")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "2", Justification = "for-loop")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            // The Match attribute is read without a null check, so a node lacking it throws
            // NullReferenceException. Only the exact, case-sensitive value "all" sets matchAll;
            // any other value leaves it false.
            matchAll = (node.Attributes["Match"].Value == "all");
            if (node.Attributes["SearchIn"] != null)
            {
                // SearchIn is optional. When it is absent, or has any value other than "AllCodes",
                // searchInAll stays false.
                searchInAll = (node.Attributes["SearchIn"].Value == "AllCodes");
            }
            // The codes are resolved against the channels active at construction time, and
            // designerMode is passed through to the lookup.
            faultCodes = Code.GetFaultCodes(node, Common.SapiManager.GlobalInstance.AllActiveChannels, designerMode);

            // In designer mode no required ECUs are added, so only runtime instances declare
            // device dependencies.
            if (!designerMode)
            {
                foreach (string device in parser.Devices)
                {
                    AddRequiredEcu(device);
                }
            }
        }

        /// <summary>
        /// Get the execution mode for the statement.
        /// </summary>
        public override TimeMode ExecutionMode
        {
            get { return TimeMode.Automatic; }
        }
    }
}
