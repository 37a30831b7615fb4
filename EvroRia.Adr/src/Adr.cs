using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace EvroRia.Adr
{
    /// <summary>
    /// The exception thrown by the Parser class if it determines the ADF
    /// file is invalid.
    /// </summary>
    [Serializable]
    public class InvalidAdfException : Exception, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAdfException"/> class.
        /// </summary>
        public InvalidAdfException() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAdfException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected InvalidAdfException(System.Runtime.Serialization.SerializationInfo info,
                                      System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAdfException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidAdfException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidAdfException"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public InvalidAdfException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// ADF processing engine
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Represents an affirmative response
        /// </summary>
        public const string ForYes = "Yes";

        /// <summary>
        /// Represents a negative response
        /// </summary>
        public const string ForNo = "No";

        /// <summary>
        /// Invariant: currentStatement is either currentStage itself, before the first
        /// GetNextStatement, or a node inside that stage. The document element counts as the stage
        /// until LoadStage runs.
        /// </summary>
        private XmlNode currentStage = null;
        private XmlNode currentStatement = null;
        private XmlDocument xmlDoc;
        private XmlNamespaceManager namespaceManager = null;
        private readonly string spn;
        private readonly string fmi;
        private readonly string symptom;
        private readonly string symptomGroupId;
        private readonly string symptomGroupTitle;
        private readonly string symptomDescription;
        private readonly IList<string> equipment;
        private readonly IList<string> devices;

        /// <summary>
        /// Filled lazily by Identifier and cached after that.
        /// </summary>
        private string identifier;

        /// <summary>
        /// Returns a string representation of the ADF's author
        /// </summary>
        public string AuthorName
        {
            get
            {
                // Throws InvalidAdfException if the file has no Author/Name element or has more
                // than one.
                return SelectNode(xmlDoc.DocumentElement, "adr:Author/adr:Name").InnerText;
            }
        }

        /// <summary>
        /// Like AuthorName, throws InvalidAdfException unless exactly one Description element
        /// exists.
        /// </summary>
        internal XmlNode Description
        {
            get
            {
                return SelectNode(xmlDoc.DocumentElement, "adr:Description");
            }
        }

        /// <summary>
        /// Returns the Spn that the ADF is associated with
        /// </summary>
        public string Spn
        {
            get
            {
                return spn;
            }
        }

        /// <summary>
        /// Returns the Fmi that the ADF is associated with
        /// </summary>
        public string Fmi
        {
            get
            {
                return fmi;
            }
        }

        /// <summary>
        /// Returns the ADF's symptom within the SymptomTree (may be null)
        /// </summary>
        public string Symptom
        {
            get
            {
                return symptom;
            }
        }

        /// <summary>
        /// Returns the ADF's symptom group ID within the SymptomTree (may be null)
        /// </summary>
        public string SymptomGroupId
        {
            get
            {
                return symptomGroupId;
            }
        }

        /// <summary>
        /// Returns the ADF's symptom group title within the SymptomTree (may be null)
        /// </summary>
        public string SymptomGroupTitle
        {
            get
            {
                return symptomGroupTitle;
            }
        }

        /// <summary>
        /// Returns the ADF's symptom description within the SymptomTree (may be null)
        /// </summary>
        public string SymptomDescription
        {
            get
            {
                return symptomDescription;
            }
        }

        /// <summary>
        /// Returns the engine families the ADF is intended for
        /// </summary>
        public IList<string> Equipment
        {
            get
            {
                return equipment;
            }
        }

        /// <summary>
        /// Returns a set of data specifying the devices with which this ADF is compatible
        /// </summary>
        public IList<string> Devices
        {
            get
            {
                return devices;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Parser class using a XmlDocument
        /// </summary>
        /// <param name="document"> The XmlDocument containg the document to parse and load. </param>
        public Parser(XmlDocument document)
        {
            // On this path spn, fmi, the symptom fields, equipment and devices are never assigned,
            // so their properties return null.
            xmlDoc = document;
            AddNamespaceManager();

            // Starting at the document element makes the first GetNextStatement step into the
            // root's first child.
            currentStage = xmlDoc.DocumentElement;
            currentStatement = currentStage;
        }

        void AddNamespaceManager()
        {
            namespaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
            // Every query in this class uses the "adr" prefix. If this URI does not match the
            // file's namespace, every SelectNode finds nothing and throws InvalidAdfException.
            namespaceManager.AddNamespace("adr", "http://www.diagnostics-vendor.example/2006/AdvancedDiagnosticsFile");
        }

        /// <summary>
        /// Initializes a new instance of the Parser class using an input stream
        /// </summary>
        /// <param name="source"> The source of the input. </param>
        public Parser(Stream source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Instantiate the document
            this.xmlDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(source);
            AddNamespaceManager();

            // A file with a J1939 code is a fault-code file. Without one it must have a Symptom
            // element or the constructor throws. Two J1939 codes also throw.
            XmlNode dtcCode = SelectOptionalNode(xmlDoc, "/adr:Tree/adr:Description/adr:DTC/adr:Code/adr:J1939");
            if (dtcCode != null)
            {
                XmlNode spnNode = SelectNode(dtcCode, "./adr:SPN");
                this.spn = spnNode.InnerText;

                XmlNode fmiNode = SelectNode(dtcCode, "./adr:FMI");
                this.fmi = fmiNode.InnerText;
            }
            else
            {
                XmlNode ruleNode = SelectNode(xmlDoc, "/adr:Tree/adr:Description/adr:Symptom");
                XmlElement ruleElement = (XmlElement)ruleNode;
                // GetAttribute returns an empty string for a missing attribute, so on this branch
                // Symptom is never null. That keeps Identifier from using the "fc_" form.
                this.symptom = ruleElement.GetAttribute("Identifier");
                this.symptomGroupId = ruleElement.GetAttribute("SymptomGroupID");
                this.symptomGroupTitle = ruleElement.GetAttribute("SymptomGroupTitle");
                // The description is the first child node's text, so the Symptom element must have
                // at least one child.
                this.symptomDescription = ruleElement.FirstChild.InnerText;
                // "-1" means the file has no fault code. It also feeds Identifier only if Symptom
                // were null, which this branch never allows.
                this.spn = "-1";
                this.fmi = "-1";
            }

            // "//" collects EngineFamily elements at any depth under Description. A file with none
            // gives an empty list.
            string equipmentXpath = "/adr:Tree/adr:Description//adr:EngineFamily";
            XPathNodeIterator equipmentNodes = Select(xmlDoc, equipmentXpath);
            List<string> equipmentStrings = new List<string>();
            foreach (IHasXmlNode member in equipmentNodes)
            {
                equipmentStrings.Add(member.GetNode().InnerText.Trim());
            }

            // Wrapped read-only so callers of Equipment cannot change the parsed list.
            this.equipment = equipmentStrings.AsReadOnly();
            {
                string devicesXPath = "/adr:Tree/adr:Description//adr:DeviceType";
                XPathNodeIterator devicesNodes = Select(xmlDoc, devicesXPath);
                List<string> deviceStrings = new List<string>();
                foreach (IHasXmlNode member in devicesNodes)
                {
                    deviceStrings.Add(member.GetNode().InnerText.Trim());
                }

                // If no device type was specified, we assume that 'CPC2' and 'MCM' were specified.
                if (deviceStrings.Count == 0)
                {
                    deviceStrings.Add("CPC2");
                    deviceStrings.Add("MCM");
                }

                devices = deviceStrings.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the instance Guid for this ADF.
        /// </summary>
        /// <value>The Guid.</value>
        public string Guid
        {
            // Returns an empty string, not null, when the root has no guid attribute.
            get { return xmlDoc.DocumentElement.GetAttribute("guid"); }
        }

        internal string AdfVersion
        {
            get { return xmlDoc.DocumentElement.GetAttribute("valid"); }
        }

        /// <summary>
        /// Gets the identifier for the ADF (SPN/FMI/Symptom)
        /// </summary>
        /// <value>The identifier.</value>
        public string Identifier
        {
            get
            {
                // Computed once. For a fault-code file with SPN 100 and FMI 1 it gives "fc_100_1";
                // a symptom file uses its Identifier attribute.
                if (identifier == null)
                {
                    if (this.Symptom == null)
                    {
                        identifier = "fc_" + this.Spn + '_' + this.Fmi;
                    }
                    else
                    {
                        identifier = this.Symptom;
                    }
                }
                return identifier;
            }
        }

        /// <summary>
        /// Resets the parser to the specified stage
        /// </summary>
        /// <param name="stageId"> The stage to step through </param>
        public void LoadStage(string stageId)
        {
            string xpath;
            // A null stageId selects the first Stage child of the root in document order.
            if (stageId == null)
            {
                xpath = "adr:Stage[1]";
            }
            else
            {
                // The ID must match exactly one Stage child of the root, or SelectNode throws
                // InvalidAdfException.
                xpath = string.Format(CultureInfo.InvariantCulture, "./adr:Stage[@ID='{0}']", stageId);
            }

            currentStage = SelectNode(xmlDoc.DocumentElement, xpath);
            // Both cursors are reset so the next GetNextStatement starts at the stage's first
            // statement.
            currentStatement = currentStage;
        }

        internal XmlNode CurrentStage
        {
            get { return currentStage; }
        }

        /// <summary>
        /// Gets the current statement of the Parser.
        /// </summary>
        /// <value>The current statement.</value>
        public XmlNode CurrentStatement
        {
            get
            {
                return currentStatement;
            }
        }

        /// <summary>
        /// Advances the parser to the next statement in the current stage
        /// </summary>
        public void GetNextStatement()
        {
            // The first move into a stage skips its header elements (ItemUnderTest, Multimedia,
            // Rationale, Cautions), which are not steps. Later moves take the next sibling, and
            // null means the stage is finished.
            if (currentStatement == currentStage)
            {
                currentStatement = currentStage.FirstChild;
                while (currentStatement != null)
                {
                    string localName = currentStatement.LocalName;
                    if (localName != "ItemUnderTest" && localName != "Multimedia" &&
                        localName != "Rationale" && localName != "Cautions")
                    {
                        break;
                    }

                    currentStatement = currentStatement.NextSibling;
                }
            }
            else
            {
                currentStatement = currentStatement.NextSibling;
            }

            // Special case: Step in to Test
            if (currentStatement != null && currentStatement.Name == "Test")
            {
                currentStatement = currentStatement.FirstChild;
                if (currentStatement == null)
                {
                    throw new InvalidAdfException("This stage contains empty test");
                }
            }
        }

        /// <summary>
        /// Evaluates the test result provided on the currently loaded stage and updates
        /// the data member <code>currentStatement</code> appropriately.
        /// </summary>
        /// <param name="testResult"> The test result to provide on the stage </param>
        public void EvaluateTest(string testResult)
        {
            // Jumps to the single element anywhere under the current stage whose for attribute
            // equals testResult, such as Parser.ForYes or Parser.ForNo. No match or more than one
            // match throws InvalidAdfException. The stage does not change.
            currentStatement = SelectNode(currentStage, string.Format(CultureInfo.InvariantCulture, ".//adr:*[@for='{0}']", testResult));
        }

        internal XPathNodeIterator Select(XmlNode node, string selectQuery)
        {
            // Check the parameters
            if (selectQuery == null)
            {
                throw new ArgumentNullException("selectQuery");
            }

            // The compiled expression needs the namespace manager as context. Without it, "adr:"
            // prefixes cannot be resolved.
            XPathNavigator navigator = node.CreateNavigator();
            XPathExpression expression = navigator.Compile(selectQuery);
            expression.SetContext(namespaceManager);
            return navigator.Select(expression);
        }

        /// <summary>
        /// Performs the supplied xpath query on the given node
        /// </summary>
        /// <param name="node"> Node to select on </param>
        /// <param name="selectQuery"> XPath expression to query </param>
        /// <returns> Nodes selected by the XPath expression </returns>
        internal XmlNode SelectOptionalNode(XmlNode node, string selectQuery)
        {
            // Do the query
            XPathNodeIterator query = Select(node, selectQuery);

            // Verify we got data
            if (query.MoveNext())
            {
                XmlNode result = ((IHasXmlNode)query.Current).GetNode();
                // A second match is an error rather than first-wins, so a query must identify its
                // node uniquely.
                if (query.MoveNext())
                {
                    throw new InvalidAdfException(selectQuery + " identifies more than one node");
                }

                return result;
            }
            else    // nothing found
            {
                return null;
            }
        }

        /// <summary>
        /// Performs the supplied xpath query on the given node
        /// </summary>
        /// <param name="node"> Node to select on </param>
        /// <param name="selectQuery"> XPath expression to query </param>
        /// <returns> Nodes selected by the XPath expression </returns>
        internal XmlNode SelectNode(XmlNode node, string selectQuery)
        {
            XmlNode result = SelectOptionalNode(node, selectQuery);
            // Turns "not found" into InvalidAdfException, for nodes the file must contain.
            if (result == null)
            {
                throw new InvalidAdfException(selectQuery + " did not find any node");
            }

            return result;
        }

        /// <summary>
        /// Unlike Select, no namespace manager is applied, so the expression cannot use the "adr:"
        /// prefix. Every match is cast to XmlElement, so it must select only elements.
        /// </summary>
        internal static ReadOnlyCollection<XmlElement> SelectNodes(XmlNode element, string xpathExpression)
        {
            if (xpathExpression == null)
            {
                throw new ArgumentNullException("xpathExpression");
            }

            List<XmlElement> results = new List<XmlElement>();

            XPathNavigator navigator = element.CreateNavigator();
            XPathNodeIterator it = navigator.Select(xpathExpression);
            while (it.MoveNext())
            {
                results.Add((XmlElement)((IHasXmlNode)it.Current).GetNode());
            }

            return results.AsReadOnly();
        }

        /// <summary>
        /// Changes the current statement of the Parser.
        /// </summary>
        /// <param name="newStatement">The new statementtogo to.</param>
        /// <remarks>The stage will automatically be changed to the stage the
        /// statement is found in.</remarks>
        internal void ResetCurrentStatement(XmlNode newStatement)
        {
            this.currentStatement = newStatement;
            // The new statement must lie inside exactly one Stage element (or be one), otherwise
            // InvalidAdfException.
            this.currentStage = SelectNode(newStatement, "ancestor-or-self::adr:Stage");
        }
    }
}
