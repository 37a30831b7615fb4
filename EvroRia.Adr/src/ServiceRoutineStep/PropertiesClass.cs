/*
 * Parses a service-routine step. The first child's qualifier and ECU form the routine's Qualifier,
 * and that ECU is registered as required. Each adr:Input child adds a value with an optional raw
 * value. Each adr:Output child adds the name from its "as" attribute. Two optional prompt texts
 * and a HideOutputList flag complete the step. The step runs in manual mode. ServiceRoutineInput
 * is a read-only pair built once per input.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Xml;
using System.Xml.XPath;

using EvroRia.Common;

namespace EvroRia.Adr.ServiceRoutineStep
{
    class PropertiesClass : StatementProperties
    {
        private Collection<ServiceRoutineInput> serviceRoutineInputs = new Collection<ServiceRoutineInput>();
        private StringCollection outputRefs = new StringCollection();
        private string promptDuring;
        private string promptAfter;
        private bool hideOutputList;
        #region Constructors

        public PropertiesClass(Parser parser, XmlNode node, bool designerMode)
            : base(parser, node)
        {
            XmlNode firstChild = node.FirstChild;

            // With no child at all, every member keeps its default: Item null, empty input and
            // output lists, no prompts and ShowOutputList true.
            if (firstChild != null)
            {
                XmlElement firstElement = firstChild as XmlElement;

                // GetAttribute returns "" for a missing attribute. The check below rejects an
                // empty name or ECU with InvalidAdfException, in designer mode too.
                string name = firstElement.GetAttribute("qualifier");
                string ecu = firstElement.GetAttribute("ECU");
                XmlAttribute hideOutputAttribute = node.Attributes["HideOutputList"];
                // Only the exact, case-sensitive "Yes" hides the output list.
                if (hideOutputAttribute!= null && hideOutputAttribute.Value == "Yes")
                {
                    hideOutputList = true;
                }
                else
                {
                    hideOutputList = false;
                }

                //if we don't have the things we need...
                if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(ecu))
                    throw new InvalidAdfException("Invalid node:" + firstElement.Name);

                this.Item = new Qualifier(QualifierTypes.ServiceRoutine, ecu, name);

                AddRequiredEcu(ecu);

                // Inputs are kept in document order.
                XPathNodeIterator iterator = this.Select("adr:Input");
                while (iterator.MoveNext())
                {
                    XmlNode chosenNode = ((IHasXmlNode)iterator.Current).GetNode();
                    GetServiceRoutineInputs(chosenNode);
                }

                XPathNodeIterator outputIterator = this.Select("adr:Output");
                while (outputIterator.MoveNext())
                {
                    XmlNode chosenNode = ((IHasXmlNode)outputIterator.Current).GetNode();
                    XmlElement element = (XmlElement)chosenNode;
                    // An output without an "as" attribute adds an empty string.
                    outputRefs.Add(element.GetAttribute("as"));
                }

                this.promptDuring = this.SelectOptionalText("adr:PromptDuring");
                this.promptAfter = this.SelectOptionalText("adr:PromptAfter");
            }
        }

        /// <summary>
        /// Builds one input from an adr:Input node. InputValue is looked up with SelectNode and
        /// RawValue as an optional node. An absent or empty RawValue is stored as null, so
        /// consumers can tell "not given" apart from a value. Example: &lt;InputValue&gt; 5
        /// &lt;/InputValue&gt; with no RawValue gives Value "5" and RawValue null.
        /// </summary>
        private void GetServiceRoutineInputs(XmlNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            XmlNode valueNode = this.Parser.SelectNode(node, "adr:InputValue");
            XmlNode rawValueNode = this.Parser.SelectOptionalNode(node, "adr:RawValue");
            string value;
            string rawValue = null;
            //remove leading/trailing spaces
            value = valueNode.InnerText.Trim();

            // Whitespace-only raw text passes this test and is stored as "" after trimming, not as
            // null.
            if (rawValueNode != null && !String.IsNullOrEmpty(rawValueNode.InnerText))
            {
                rawValue = rawValueNode.InnerText.Trim();
            }
            serviceRoutineInputs.Add(new ServiceRoutineInput(rawValue, value));
        }

        #endregion

        #region Properties
        /// <summary>
        /// Returns the live collection, so changes made by callers affect these properties.
        /// </summary>
        public Collection<ServiceRoutineInput> ServiceRoutineInputs
        {
            get
            {
                return serviceRoutineInputs;
            }
        }

        public StringCollection OutputRefs
        {
            get
            {
                return outputRefs;
            }
        }

        public string PromptDuring
        {
            get
            {
                return this.promptDuring;
            }
        }

        public string PromptAfter
        {
            get
            {
                return this.promptAfter;
            }
        }

        /// <summary>
        /// Stored as a hide flag, exposed inverted as a show flag.
        /// </summary>
        public bool ShowOutputList
        {
            get
            {
                return !hideOutputList;
            }
        }

        /// <summary>
        /// Set only in the constructor, and only when the step has a first child.
        /// </summary>
        public Qualifier Item
        {
            get;
            private set;
        }

        /// <summary>
        /// Manual, as user requested writing is required in between these steps.
        /// </summary>
        public override StatementProperties.TimeMode ExecutionMode
        {
            get
            {
                return TimeMode.Manual;
            }
        }


        #endregion
    }

    /// <summary>
    /// Note that the constructor takes rawValue first and value second.
    /// </summary>
    public class ServiceRoutineInput
    {
        private string rawValue;
        private string value;

        public string RawValue
        {
            get
            {
                return rawValue;
            }
        }
        public string Value
        {
            get
            {
                return value;
            }
        }

        public ServiceRoutineInput(string rawValue, string value)
        {
            this.value = value;
            this.rawValue = rawValue;
        }
    }
}
