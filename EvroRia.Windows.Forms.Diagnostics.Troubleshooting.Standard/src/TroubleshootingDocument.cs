namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml.Schema;

    using SapiLayer1;

    using Common;

    using EvroRia.Common;
    using EvroRia.Help;
    using EvroRia.Interfaces;
    using EvroRia.Security.Cryptography;

    using EvroRia.Windows.Forms.Diagnostics;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;

    /// <summary>
    /// Implements the IDocument interface for the Standard Troubleshooting document format.
    /// </summary>
    internal class TroubleshootingDocument : DrumrollXmlDocument, IDocument, ITopic, IHtmlPage, IProvideHtml, IHelpLibrary
    {
        #region Constants
        /// <summary>
        /// Drumroll 1.0b3 documents are supported by this version.
        /// </summary>
        private const Int32 Drumroll1_0b3 = 1;

        /// <summary>
        /// Current schema version that this code supports natively and without warnings.
        /// </summary>
        private const Int32 CurrentVersion = Drumroll1_0b3;

        /// <summary>
        /// Specifies the document class that we must use for detecting whether an opened Troubleshooting XML document is of the proper format.
        /// </summary>
        private const String SupportedDocumentClass = "troubleshooting";
        #endregion

        #region Static Fields
        /// <summary>
        /// Shared empty result for GetGroups, so callers get an empty list rather than null when
        /// the device is unsupported or no groups are built.
        /// </summary>
        private static readonly ReadOnlyCollection<IGroup> EmptyGroups = new List<IGroup>().AsReadOnly();

        /// <summary>
        /// Matches background-image style declarations so that their graphic paths can be resolved.
        /// </summary>
        private static readonly Regex backgroundImageStyle = new Regex(@"(background-image:\s*url\()(?<graphicfile>.+?)(\))",
                                                                       RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled |
                                                                       RegexOptions.CultureInvariant);
        #endregion

        #region Fields
        /// <summary>
        /// Namespace manager for resolving Xml namespaces within the document.
        /// </summary>
        private XmlNamespaceManager namespaceManager;

        /// <summary>
        /// Stores the library that this document is a member of.
        /// </summary>
        private readonly ILibrary containingLibrary;

        /// <summary>
        /// Documentation Chapter collection object.
        /// </summary>
        private ReadOnlyCollection<IChapter> chapters;

        /// <summary>
        /// Supported equipment collection object.
        /// </summary>
        private ReadOnlyCollection<String> equipment;

        /// <summary>
        /// Supported devices collection object.
        /// </summary>
        private ReadOnlyCollection<String> devices;

        /// <summary>
        /// The field used to store the Html when accessing the Html property.
        /// </summary>
        private String html;
        #endregion

        /// <summary>
        /// One list per task, shared by every equipment type that passes the device check. Only
        /// Symptoms lists are ever added, so Faults always comes back as EmptyGroups.
        /// </summary>
        private readonly Dictionary<TroubleshootingTask, ReadOnlyCollection<IGroup>> groups = new Dictionary<TroubleshootingTask, ReadOnlyCollection<IGroup>>();

        /// <summary>
        /// Positive cache of fault tasks keyed by FaultCode.Code, not by the number and mode used
        /// to build the topic id.
        /// </summary>
        private readonly Dictionary<String, ITask> faults = new Dictionary<String, ITask>();

        /// <summary>
        /// Negative cache: a code whose topic lookup returned null is not searched again. It is
        /// filled only when a current incident existed at lookup time.
        /// </summary>
        private readonly HashSet<string> faultsWeDontHave = new HashSet<string>();

        /// <summary>
        /// Keyed by the bare id without a document prefix. Only non-null results are stored, so
        /// unknown or ambiguous ids are queried again on every call.
        /// </summary>
        private readonly Dictionary<String, ITopic> topics = new Dictionary<String, ITopic>();
        #region Construction
        /// <summary>
        /// Initializes a new instance of the TroubleshootingDocument class.
        /// </summary>
        /// <param name="containingLibrary">the Library that will eventually contain this document.</param>
        private TroubleshootingDocument(ILibrary containingLibrary)
        {
            // Used only when a prefixed id names another document. A null library fails only once
            // such a prefix is looked up.
            this.containingLibrary = containingLibrary;
        }
        #endregion

        #region Properties
        #region Xml
        /// <summary>
        /// Gets the namespace manager used to resolve Xml namespaces in the document.
        /// </summary>
        private XmlNamespaceManager NamespaceManager
        {
            get
            {
                if (namespaceManager == null)
                {
                    // Built on the document's own NameTable so prefixed queries share its atomized
                    // names.
                    namespaceManager = new XmlNamespaceManager(NameTable);
                    // The img and html queries use the xhtml prefix; without this mapping they
                    // fail.
                    namespaceManager.AddNamespace("xhtml", "http://www.w3.org/1999/xhtml");
                }

                return namespaceManager;
            }
        }
        #endregion

        #endregion

        #region XmlSchema Implementation

        protected override XmlSchema GetSchema(String name)
        {
            XmlSchema schema = null;

            try
            {
                // Schemas are embedded resources; name is appended to the resource namespace
                // exactly as passed in.
                var stream = new StreamReader(typeof(TroubleshootingDocument).Assembly.GetManifestResourceStream("EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.Resources." + name));
                // Problems inside the schema itself go through OnValidationEvent instead of being
                // thrown.
                schema = XmlSchema.Read(stream, OnValidationEvent);
            }
            catch (InvalidOperationException e)
            {
                ReportError(e);
            }
            catch (XmlSchemaException e)
            {
                ReportError(e);
            }

            return schema;
        }

        private void OnValidationEvent(Object sender, ValidationEventArgs e)
        {
            // Severity is not inspected, so warnings are reported the same way as errors.
            ReportError(e.Exception);
        }

        protected override void InternalLoad()
        {
            base.InternalLoad();

            if (DocumentClass != SupportedDocumentClass)
            {
                // A wrong document class is reported rather than thrown, so loading continues and
                // the outcome is left to the LoadErrors check in Deserialize.
                ReportError(new NotSupportedException("XML data is of an incorrect class"));
            }
        }
        #endregion

        #region Operations
        #region IDocument Implementation
        /// <summary>
        /// Returns null whenever any load error is recorded, after appending those errors to
        /// loadErrors. The version is checked only when loading was clean, so a broken document
        /// gets no extra version error.
        /// </summary>
        internal static IDocument Deserialize(ILibrary library, String filepath, ArrayList loadErrors)
        {
            // Read the file contents
            var xml = FileEncryptionProvider.ReadEncryptedFile(filepath, true);

            // The decrypted bytes are parsed from memory; the plain XML is never written back to
            // disk.
            var mem = new MemoryStream(xml);
            var document = new TroubleshootingDocument(library);
            document.Load(mem);

            // Is the schema one we know about?
            //
            if (document.LoadErrors.Count == 0 && document.SchemaVersion != CurrentVersion)
            {
                // If not, then report an error
                //
                document.ReportError(new NotSupportedException("Unsupported schema version encountered"));
            }

            // Load issues?
            //
            if (document.LoadErrors.Count > 0)
            {
                // Errors are copied out before the document is dropped, because the caller
                // receives only null.
                loadErrors.AddRange(document.LoadErrors);

                // Wipe out the document since we're returning errors
                //
                document = null;
            }

            // Return the document or null on error
            //
            return document;
        }

        /// <summary>
        /// Copies the contents of an Html node from a Troubleshooting document into a string buffer performing any necessary cleanup steps needed.
        /// </summary>
        /// <param name="htmlNode">An XmlNode representing the Html node in the Troubleshooting XML document.</param>
        /// <param name="document">The IDocument instance for which we will set paths.</param>
        /// <returns>An processed string containing the Html from the Troubleshooting document.</returns>
        static String GetHtmlFromHtmlNode(XmlNode htmlNode, IDocument document)
        {
            // Get the image nodes that require processing and clean them up with an actual image path (if available)
            //
            var imageNodes = htmlNode.SelectNodes("//xhtml:img/@src", ((TroubleshootingDocument)document).NamespaceManager);

            // The src attributes are rewritten in the loaded document itself, so later reads of
            // these nodes see the resolved paths. Any directory is stripped first; for example,
            // "images/pump.png" is looked up as "pump.png".
            foreach (XmlNode imageNode in imageNodes)
            {
                imageNode.Value = GraphicsFinder.GetPath(Path.GetFileName(imageNode.Value));
            }

            // Background images are resolved in the serialized string only; the XML nodes keep
            // their original style text.
            var html = backgroundImageStyle.Replace(htmlNode.OuterXml, FindImagePathForMatch);
            return html;
        }

        private static String FindImagePathForMatch(Match match)
        {
            if (match.Length == 0) 
                return String.Empty;

            // Unnamed groups are numbered before named ones, so 1 is the "background-image: url("
            // text, 2 is the closing parenthesis, and graphicfile is group 3. "background-image:
            // url(bg.png)" becomes the prefix, then GetPath("bg.png"), then ")".
            return match.Groups[1] + GraphicsFinder.GetPath(match.Groups["graphicfile"].Value) + match.Groups[2];
        }
        #endregion
        #endregion

        #region ITroubleshootingDocument Implementation
        /// <summary>
        /// Gets a value indicating whether or not this Troubleshooting document has documentation chapters.  
        /// It is possible for a particular document to contain supported devices without documentation, which would be handled on a case by case basis.
        /// </summary>
        public Boolean HasChapters
        {
            // Answers without building the chapter list: true if a non-empty list is already
            // cached or any chapter node exists.
            get { return (chapters != null && chapters.Count > 0) || SelectSingleNodeFromRoot("documentation/chapter") != null; }
        }

        /// <summary>
        /// Gets a Reference to the collection of Chapter objects associated with this Troubleshooting document.
        /// </summary>
        public IList<IChapter> GetChapters()
        {
            // Built once. Each chapter becomes a fresh Chapter, so sx_ chapters here are plain
            // chapters, not the InternalGroup instances cached by GetTopicFromId.
            if (chapters == null)
            {
                var list = new List<IChapter>();

                // Get all chapters
                //
                var nodes = SelectNodesFromRoot("documentation/chapter");

                // For each chapter node, add the item to our collection
                //
                foreach (XmlNode node in nodes)
                {
                    list.Add(new Chapter(node, this));
                }

                // Cast off as read-only
                //
                chapters = list.AsReadOnly();
            }

            return chapters;
        }

        /// <summary>
        /// Gets a list of equipment types supported by this Troubleshooting document.
        /// </summary>
        public IList<String> SupportedEquipment
        {
            get
            {
                // Built once in document order. Duplicates are kept, and the list is empty rather
                // than null when no equipment nodes exist.
                if (equipment == null)
                {
                    var list = new List<String>();

                    // Get all equipment
                    //
                    var nodes = SelectNodesFromRoot("supported/equipment/equipment");

                    // For each equipment node, add the item to our collection
                    //
                    foreach (XmlNode node in nodes)
                    {
                        list.Add(node.InnerText);
                    }

                    // Cast off as read-only
                    //
                    equipment = list.AsReadOnly();
                }

                return equipment;
            }
        }

        /// <summary>
        /// Gets a list of devices supported by this Troubleshooting document.
        /// </summary>
        public IList<String> SupportedDevices
        {
            get
            {
                // Built once in document order; empty rather than null when no device nodes exist.
                // Fault lookups and group checks match against these names.
                if (devices == null)
                {
                    var list = new List<String>();

                    // Get all devices
                    //
                    var nodes = SelectNodesFromRoot("supported/devices/device");

                    // For each device node, add the item to our collection
                    //
                    foreach (XmlNode node in nodes)
                    {
                        list.Add(node.InnerText);
                    }

                    // Cast off as read-only
                    //
                    devices = list.AsReadOnly();
                }

                return devices;
            }
        }

        public Boolean HasGroups(TroubleshootingTask task, IEnumerable<EquipmentType> equipmentTypes)
        {
            var hasGroups = false;

            // Ensure that any of the equipment types passed contains at least one compatible device on this Troubleshooting document
            //
            var deviceSupported = equipmentTypes.Select(x => x.Family).SelectMany(x => ElectronicsFamily.GetDeviceNames(x)).Intersect(SupportedDevices).Any();

            // When no device matches, the answer is false for every task, including values the
            // switch below would reject.
            if (deviceSupported)
            {
                // Attempting to pull groups twice causes the duplicate group issue.
                // Sometimes group elements will be duplicate, even though the Group Id numbers will be unique.
                // Even fault code groups should not be duplicated, logical fault groups have been discussed, 
                // but for now, let's make sure that repeated calls to either GetGroups or HasGroups will not cause this behavior.
                ReadOnlyCollection<IGroup> cachedGroups;
                // A cached list counts only when it is non-empty; an empty cached list falls
                // through to a fresh node query.
                if (groups != null && groups.Count > 0 && groups.TryGetValue(task, out cachedGroups) && cachedGroups.Count > 0)
                {
                    hasGroups = true;
                }
                else
                {
                    XmlNodeList nodes = null;
                    switch (task)
                    {
                        // Faults never have groups, so this stays false for them.
                        case TroubleshootingTask.Faults:
                            // As of this version of the TSM there is no specification for fault groups :(
                            hasGroups = false;
                            break;
                        case TroubleshootingTask.Symptoms:
                            // Symptom groups are the chapters whose id starts with sx_. GetGroups
                            // uses the same query, and the two must stay in step.
                            nodes = SelectNodesFromRoot("documentation/chapter[starts-with(@id, 'sx_')]");
                            break;
                        default:
                            throw new ArgumentException("Unknown enumeration value.", "task");
                    }

                    // Counts chapter nodes directly, so this can be true while GetGroups drops
                    // chapters that do not resolve to a group, such as ones with duplicate ids.
                    hasGroups = nodes != null && nodes.Count > 0;
                }
            }

            return hasGroups;
        }

        public IList<IGroup> GetGroups(TroubleshootingTask task, EquipmentType equipmentType)
        {
            // Ensure that any of the equipment types passed contains at least one compatible device on this Troubleshooting document
            var deviceSupported = ElectronicsFamily.GetDeviceNames(equipmentType.Family).Intersect(SupportedDevices).Any();

            ReadOnlyCollection<IGroup> groupList = null;

            // An unsupported device returns EmptyGroups and caches nothing.
            if (deviceSupported)
            {
                // The cache is per task only; equipmentType just gates access to it.
                if (!groups.TryGetValue(task, out groupList))
                {
                    XmlNodeList nodes = null;

                    switch (task)
                    {
                        case TroubleshootingTask.Faults:
                            break;
                        case TroubleshootingTask.Symptoms:
                            nodes = SelectNodesFromRoot("documentation/chapter[starts-with(@id, 'sx_')]");
                            break;
                        default:
                            throw new ArgumentException("Unknown enumeration value.", "task");
                    }

                    if (nodes != null)
                    {
                        var list = new List<IGroup>();

                        // For each chapter node, add the item to our collection
                        foreach (XmlNode node in nodes)
                        {
                            // The id attribute is guaranteed by the starts-with(@id) predicate.
                            // Results go through GetTopicFromId so groups share the cached topic
                            // instances.
                            var group = GetTopicFromId(node.Attributes["id"].Value) as IGroup;
                            if (group != null)
                            {
                                list.Add(group);
                            }
                        }

                        // Cast off as read-only
                        groupList = list.AsReadOnly();

                        // Add cannot collide because TryGetValue just missed. Only Symptoms
                        // reaches this point.
                        groups.Add(task, groupList);
                    }
                }
            }

            return groupList ?? EmptyGroups;
        }
        #endregion

        #region IDtcDocument Implementation
        public ITask GetFaultCodeTask(FaultCode faultCode)
        {
            ITask task = null;
            // The order matters: the miss set is checked first, then the ECU name against
            // SupportedDevices, and last the positive cache, which also fills task on a hit.
            // faultCode must not be null here.
            if (!faultsWeDontHave.Contains(faultCode.Code) && SupportedDevices.Contains(faultCode.Channel.Ecu.Name) && !faults.TryGetValue(faultCode.Code, out task))
            {
                // Without a current incident, null is returned and nothing is recorded, so the
                // code is tried again on the next call.
                if (faultCode.FaultCodeIncidents.Current != null)
                {
                    // Number 10 and Mode 0 give "fc_10_0". GetTopicFromId also accepts ids that
                    // start with "fc_10_0_", such as "fc_10_0_dtc_9_10".
                    var taskId = String.Format(CultureInfo.InvariantCulture, "fc_{0}_{1}", faultCode.Number, faultCode.Mode);
                    task = GetTopicFromId(taskId) as ITask;
                    if (task != null)
                    {
                        faults.Add(faultCode.Code, task);
                    }
                    else
                    {
                        faultsWeDontHave.Add(faultCode.Code);
                    }
                }
            }

            return task;
        }

        public bool HasFaultCodeTask(FaultCode faultCode)
        {
            bool hasTask;
            // Null is the document-level query: does this document hold any fc_ elements at all.
            if (faultCode == null)
            {
                // This is the document-level querying method, so return whether or not we have fc_ documents.
                hasTask = SelectNodesFromRoot("//*[starts-with(@id, 'fc_')]").Count > 0;
            }
            else
            {
                hasTask = GetFaultCodeTask(faultCode) != null;
            }

            return hasTask;
        }

        /// <summary>
        /// Returns null when the id is unknown, matches more than one element, or names a document
        /// the library cannot find.
        /// </summary>
        public ITopic GetTopicFromId(String identifier)
        {
            ITopic targetTopic = null;

            // the identifier passed in could be prefixed with an document identifier, e.g. "Document:ecm-3-20", but this is not guaranteed
            //
            String[] list = identifier.Split(':');

            // the last item in the split is the identifier
            //
            String id = list[list.Length - 1];

            // if it is split into more than one part, then the first part must be the document identifier.
            //
            String documentId = String.Empty;
            // Only the first and last parts are used; for "A:B:c" the document is "A" and the
            // topic id is "c".
            if (list.Length > 1)
            {
                documentId = list[0];
            }

            // If the document identifier part is specified, try to fetch it
            if (!String.IsNullOrEmpty(documentId) && !Identifier.EndsWith(documentId, StringComparison.Ordinal))
            {
                // Reached only when the prefix is not a suffix of this document's Identifier. With
                // Identifier "ecm-3-20", the prefix "3-20" is treated as local. Topics found in
                // other documents are not cached here.
                var document = containingLibrary.GetDocumentFromId(documentId);
                if (document != null)
                {
                    // Get the topic from the document
                    targetTopic = document.GetTopicFromId(id);
                }
            }
            else
            {
                // See if we've already loaded this topic
                if (!topics.TryGetValue(id, out targetTopic))
                {
                    // Fault and symptom topics are recognized by the prefix of their identifiers.
                    var isDtcTopic = id.StartsWith("fc_", StringComparison.Ordinal);
                    var isSymptomTopic = id.StartsWith("sx_", StringComparison.Ordinal);

                    // For fault ids, elements whose id extends the given id with "_" also match.
                    // Together with the single-match rule below, a fault resolves only when
                    // exactly one such element exists.
                    string xPathQuery = isDtcTopic ? 
                        String.Format(CultureInfo.InvariantCulture, "//*[(@id='{0}') or (starts-with(@id, '{0}_'))]", id) : 
                        String.Format(CultureInfo.InvariantCulture, "//*[@id='{0}']", id);

                    // Get the requested topic.  If we get only one topic with that identifier, use it.
                    var nodes = SelectNodesFromRoot(xPathQuery);
                    // Zero or several matches leave targetTopic null, so nothing is cached.
                    if (nodes != null && nodes.Count == 1)
                    {
                        // Deterimine what type of ITopic the node really is and create the right instance
                        switch (nodes[0].LocalName)
                        {
                            // The id prefix decides the type: fc_ and sx_ topics become tasks, and
                            // anything else is a plain Topic.
                            case "topic":
                                if (isDtcTopic)
                                {
                                    targetTopic = new InternalTask(nodes[0], TroubleshootingTask.Faults, this);
                                }
                                else if (isSymptomTopic)
                                {
                                    targetTopic = new InternalTask(nodes[0], TroubleshootingTask.Symptoms, this);
                                }
                                else
                                {
                                    targetTopic = new Topic(nodes[0], this);
                                }
                                
                                break;

                            // Only sx_ chapters become groups; an fc_ chapter is a plain Chapter.
                            case "chapter":
                                targetTopic = isSymptomTopic ? 
                                    new InternalGroup(nodes[0], TroubleshootingTask.Symptoms, this) : 
                                    new Chapter(nodes[0], this);

                                break;

                            // The documentation element is this document itself, which is where
                            // Topic.Parent chains end.
                            case "documentation":
                                targetTopic = this;
                                break;

                            // Any other element, such as an anchor inside a topic's html, resolves
                            // to the element that owns the enclosing xhtml:html.
                            default:
                                // If the element that was found doesn't contain any content, we need to find out what topic does.
                                var parentHtmlNode = nodes[0].SelectSingleNode("ancestor-or-self::xhtml:html/../@id", NamespaceManager);

                                if (parentHtmlNode != null)
                                {
                                    // The early return leaves the result cached under the owner's
                                    // id only, not under this id.
                                    return GetTopicFromId(parentHtmlNode.Value);
                                }

                                break;
                        }
                    }

                    if (targetTopic != null)
                    {
                        // Add cannot collide because TryGetValue missed for this id above.
                        topics.Add(id, targetTopic);
                    }
                }
            }

            return targetTopic;
        }
        #endregion

        #region IHelpLibrary Implementation
        String IHelpLibrary.Name
        {
            get { return Name; }
        }

        public String Html
        {
            get
            {
                // An empty string is cached when there is no html node, so the query runs only
                // once.
                if (html == null)
                {
                    // Select the xhtml html element of the documentation node
                    //
                    var htmlNode = SelectSingleNodeFromRoot("documentation/xhtml:html", NamespaceManager);
                    html = htmlNode != null ? GetHtmlFromHtmlNode(htmlNode, this) : String.Empty;
                }

                return html;
            }
        }

        public String Identifier
        {
            // Select the id attribute value of the documentation node
            //
            get { return SelectSingleNodeFromRoot("documentation/@id").Value; }
        }

        public String Name
        {
            // Select the title attribute value of the documentation node
            //
            get { return SelectSingleNodeFromRoot("documentation/@title").Value; }
        }

        public String Section
        {
            get { return Name; }
        }

        public IDocument Document
        {
            get { return this; }
        }

        /// <summary>
        /// The root has no parent, which ends any walk up through Topic.Parent.
        /// </summary>
        public ITopic Parent
        {
            // The root document is the only level allowed in this hierarchy of topics
            //
            get { return null; }
        }

        /// <summary>
        /// Requires at least one description node; an empty list gives a null item here.
        /// </summary>
        String IHelpLibrary.Description
        {
            // Select the inner text of the description element
            //
            get { return SelectNodesFromRoot("description")[0].InnerText; }
        }

        Form IHelpLibrary.GetView()
        {
            return HelpViewerForm.GetView(this);
        }
        #endregion

        #region IVisibleHelp Implementation
        public String Title
        {
            // Select the title attribute value of the documentation node
            //
            get { return Name; }
        }

        public Boolean CanProvideHtml
        {
            get { return true; }
        }

        public String ToHtml()
        {
            return Html;
        }

        public String StyleSheet
        {
            get { return String.Empty; }
        }
        #endregion

        /// <summary>
        /// TroubleshootingDocument private nested topic class.
        /// </summary>
        private class Topic : ITopic, IHtmlPage, IProvideHtml
        {
            /// <summary>
            /// Container Document field object.
            /// </summary>
            private readonly IDocument document;

            /// <summary>
            /// Parent container field object.
            /// </summary>
            private ITopic parent;

            /// <summary>
            /// Topic node given when creating this topic instance.
            /// </summary>
            protected readonly XmlNode node;

            /// <summary>
            /// The field used to store the Html when accessing the Html propert.
            /// </summary>
            private String html;


            /// <summary>
            /// Initializes a new instance of the Topic class.
            /// </summary>
            public Topic(XmlNode node, IDocument document)
            {
                // Both arguments are required, because every member reads node or document without
                // further checks.
                if (node == null)
                {
                    throw new ArgumentNullException("node", "cannot construct from a null node");
                }
                if (document == null)
                {
                    throw new ArgumentNullException("document", "cannot construct from a null document");
                }

                this.node = node;
                this.document = document;
            }

            #region IDtcTopic Implementation

            /// <summary>
            /// Gets a value that represents the Html of this Topic.
            /// </summary>
            public String Html
            {
                get
                {
                    // An empty string counts as not built, so empty html is rebuilt on each call.
                    // With no html child, null is returned, unlike the document's empty string.
                    if (html == null || html.Length == 0)
                    {
                        // Select the html element within this topic's node
                        //
                        var htmlNode = node.SelectSingleNode("*[local-name()='html']");

                        if (htmlNode != null)
                        {
                            // GetHtmlFromHtmlNode casts Document to TroubleshootingDocument, so a
                            // Topic must belong to one.
                            html = TroubleshootingDocument.GetHtmlFromHtmlNode(htmlNode, Document);
                        }
                    }

                    return html;
                }
            }

            public String Identifier
            {
                // Select the id attribute value of this topic's node
                get
                {
                    // Requires an id attribute; a missing one throws NullReferenceException.
                    return node.Attributes["id"].Value;
                }
            }

            /// <summary>
            /// Gets a value specifying the name of this topic.
            /// </summary>
            public String Name
            {
                // Select the title attribute value of this topic's node
                get
                {
                    return node.Attributes["title"].Value;
                }
            }

            public String Section
            {
                get
                {
                    // Optional attribute; section "3.2" with title "Pump" gives "3.2 Pump".
                    var section = node.Attributes.GetNamedItem("section");

                    if (section != null)
                        return section.Value + " " + Name;

                    return Name;
                }
            }

            /// <summary>
            /// Gets a value specifying the Document that contains this Topic.
            /// </summary>
            public IDocument Document
            {
                get { return document; }
            }

            /// <summary>
            /// Gets a value that indicates the ITopic one level up from this topic.
            /// </summary>
            public ITopic Parent
            {
                get
                {
                    // Resolved once and then kept. A null result is not kept, so the lookup is
                    // retried.
                    if (parent == null)
                    {
                        var parentNode = node.ParentNode;
                        if (parentNode != null)
                        {
                            // Goes through the document so the parent is the cached instance;
                            // top-level chapters resolve to the document itself.
                            parent = document.GetTopicFromId(parentNode.Attributes["id"].Value);
                        }
                    }

                    return parent;
                }
            }
            #endregion  IDtcTopic Implementation

            #region IVisibleHelp Implementation
            public String Title
            {
                get { return Name; }
            }

            public Boolean CanProvideHtml
            {
                get { return true; }
            }

            public String ToHtml()
            {
                return Html;
            }

            public String StyleSheet
            {
                get { return String.Empty; }
            }
            #endregion
        }

        /// <summary>
        /// This private nested class implements access logic for troubleshooting chapters.
        /// </summary>
        private class Chapter : Topic, IChapter
        {
            private readonly Boolean hasTopics;
            private ReadOnlyCollection<ITopic> topics;

            /// <summary>
            /// Initializes a new instance of the Chapter class.
            /// </summary>
            /// <param name="chapterNode">an XmlNode with the "chapter" name.</param>
            /// <param name="document">the IDocument instance containing the chapter passed as <paramref name="chapterNode"/>.</param>
            public Chapter(XmlNode chapterNode, IDocument document)
                : base(chapterNode, document)
            {
                // Fixed at construction, and only direct child topic elements count.
                hasTopics = (node.SelectSingleNode("topic") != null);
            }

            /// <summary>
            /// Gets a value indicating whether or not this chapter contains topics.
            /// </summary>
            public bool HasTopics
            {
                get { return hasTopics; }
            }

            /// <summary>
            /// Gets a list of topics that are children of this Chapter.
            /// </summary>
            public IList<ITopic> GetTopics()
            {
                if (topics == null)
                {
                    // Query the element matching
                    var nodes = node.SelectNodes("topic");

                    var list = new List<ITopic>(nodes.Count);

                    foreach (XmlNode topicNode in nodes)
                    {
                        // Unlike GetTasks, null results are kept, so the list has one entry per
                        // topic node even when an id does not resolve.
                        list.Add(Document.GetTopicFromId(topicNode.Attributes["id"].Value));
                    }

                    topics = list.AsReadOnly();
                }

                return topics;
            }
        }

        /// <summary>
        /// TroubleshootingDocument private nested Task topic class.
        /// </summary>
        private class InternalTask : Topic, ITask
        {
            private readonly TroubleshootingTask task;

            // Faults are master identified with the 'fc_#_#' syntax where every other digit is seperated by an '_'
            // Followed by a '-' and anything.  It is also named like: fc_10_0_dtc_9_10
            // This code uses named grouped matching so change on the assumption that groups could have been either
            // rearranged or even removed in the future.
            private static readonly Regex FaultIdRegex = new Regex(@"(?<Identifier>(^fc(_[0-9]*){2}))_(-\w)*",
                                                                   RegexOptions.ExplicitCapture | RegexOptions.Compiled |
                                                                   RegexOptions.Singleline |
                                                                   RegexOptions.CultureInvariant);

            private string taskIdentifier;

            // Symptoms are named master identified with the 'sx_SRT_TITLE-CODE' syntex, where groups are formed under 
            // 'sx_SRT_TITLE', and topics take the form of 'sx_SRT_TITLE-CODE_Name-01'.
            private static readonly Regex SymptomIdRegex = new Regex(@"(?<Identifier>(^sx(_[-a-zA-Z0-9]*){2}))_(-\w)*",
                                                                     RegexOptions.ExplicitCapture |
                                                                     RegexOptions.Compiled | RegexOptions.Singleline |
                                                                     RegexOptions.CultureInvariant);

            /// <summary>
            /// Initializes a new instance of the Task class.
            /// </summary>
            public InternalTask(XmlNode node, TroubleshootingTask task, IDocument document)
                : base(node, document)
            {
                // Only Faults and Symptoms are accepted; TaskIdentifier relies on this.
                switch (task)
                {
                    case TroubleshootingTask.Faults:
                    case TroubleshootingTask.Symptoms:
                        this.task = task;
                        break;
                    default:
                        throw new ArgumentException("Unknown enumeration value.", "task");
                }
            }

            public TroubleshootingTask Task
            {
                get { return task; }
            }

            public string TaskIdentifier
            {
                get
                {
                    if (String.IsNullOrEmpty(taskIdentifier))
                    {
                        Match match = null;
                        switch (task)
                        {
                            case TroubleshootingTask.Faults:
                                {
                                    // "fc_10_0_dtc_9_10" gives "fc_10_0". An id with nothing after
                                    // the second number, such as "fc_10_0", does not match because
                                    // an underscore must follow.
                                    match = FaultIdRegex.Match(Identifier);
                                }
                                break;
                            case TroubleshootingTask.Symptoms:
                                {
                                    // "sx_SRT_TITLE-CODE_Name-01" gives "sx_SRT_TITLE-CODE".
                                    match = SymptomIdRegex.Match(Identifier);
                                }
                                break;
                            default:
                                throw new InvalidOperationException("Unknown enumeration value.");
                        }

                        // A failed match yields an empty string, which is not kept, so the regex
                        // runs again on the next call.
                        taskIdentifier = match.Groups["Identifier"].Value;
                    }

                    return taskIdentifier;
                }
            }
        }

        /// <summary>
        /// This simple internal class contains a smattering of the Topic class and to deal with
        /// the awkward behavior of the Troubleshooting file navigation.  As a named node grouping object
        /// the Topics groups get intermingled with chapters.
        /// </summary>
        private class InternalGroup : Chapter, IGroup
        {
            private readonly TroubleshootingTask task;
            private ReadOnlyCollection<ITask> tasks;

            private string groupIdentifier;

            // Symptoms are named master identified with the 'sx_SRT_TITLE-CODE' syntex, where groups are formed under 
            // 'sx_SRT_TITLE', and topics take the form of 'sx_SRT_TITLE-CODE_Name-01'.
            private static readonly Regex SymptomGroupIdRegex = new Regex(@"(?<Identifier>(^sx(_[-a-zA-Z0-9]*){1}))_(-\w)*",
                                                                     RegexOptions.ExplicitCapture |
                                                                     RegexOptions.Compiled | RegexOptions.Singleline |
                                                                     RegexOptions.CultureInvariant);


            /// <summary>
            /// Initializes a new instance of the InternalGroup class.
            /// </summary>
            public InternalGroup(XmlNode groupNode, TroubleshootingTask task, IDocument document)
                : base(groupNode, document)
            {
                // Faults is accepted here, although GetTopicFromId builds groups only for sx_
                // chapters.
                this.task = task;
                switch (task)
                {
                    case TroubleshootingTask.Symptoms:
                        // Fixed at construction, and only direct child topics with the matching
                        // prefix count.
                        hasTasks = (node.SelectSingleNode("topic[starts-with(@id, 'sx_')]") != null);
                        break;
                    case TroubleshootingTask.Faults:
                        hasTasks = (node.SelectSingleNode("topic[starts-with(@id, 'fc_')]") != null);
                        break;
                    default:
                        throw new ArgumentException("Unknown enumeration value.", "task");
                }
            }

            /// <summary>
            /// Gets a value specifying that this group contains "Diagnostic" (fault or symptom) 
            /// documentation items, no matter what action the operator is attempting to perform.
            /// </summary>
            public TroubleshootingTask GroupType
            {
                get { return task; }
            }

            private readonly Boolean hasTasks;
            /// <summary>
            /// Gets a value indicating whether or not this group actually contains faults or symptoms.
            /// </summary>
            public Boolean HasTasks
            {
                get
                {
                    return hasTasks;
                }
            }

            /// <summary>
            /// Gets a list of "tasks" that are children of this Chapter.
            /// </summary>
            public IList<ITask> GetTasks()
            {
                if (tasks == null)
                {
                    // Query the element matching
                    XmlNodeList nodes = null;
                    switch (task)
                    {
                        case TroubleshootingTask.Symptoms:
                            nodes = node.SelectNodes("topic[starts-with(@id, 'sx_')]");
                            break;
                        case TroubleshootingTask.Faults:
                            nodes = node.SelectNodes("topic[starts-with(@id, 'fc_')]");
                            break;
                        default:
                            throw new InvalidOperationException("Unknown enumeration value.");
                    }

                    var list = new List<ITask>(nodes.Count);

                    foreach (XmlNode topicNode in nodes)
                    {
                        // Null and non-task results are dropped, so the list can be shorter than
                        // the node list.
                        var topic = Document.GetTopicFromId(topicNode.Attributes["id"].Value) as ITask;
                        if (topic != null)
                        {
                            list.Add(topic);
                        }
                    }

                    tasks = list.AsReadOnly();
                }

                return tasks;
            }

            public string GroupIdentifier
            {
                get
                {
                    if (String.IsNullOrEmpty(groupIdentifier))
                    {
                        switch (task)
                        {
                            case TroubleshootingTask.Faults:
                                // Fault groups use their full identifier unchanged.
                                groupIdentifier = Identifier;
                                break;
                            case TroubleshootingTask.Symptoms:
                                {
                                    // "sx_SRT_TITLE" gives "sx_SRT". "sx_SRT" alone does not match
                                    // and yields an empty string, which is retried on each call.
                                    var match = SymptomGroupIdRegex.Match(Identifier);
                                    groupIdentifier = match.Groups["Identifier"].Value;
                                }
                                break;
                            default:
                                throw new InvalidOperationException("Unknown enumeration value.");
                        }
                    }

                    return groupIdentifier;
                }
            }
        }
    }
}
