using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using EvroRia.Collections;
using EvroRia.Common;
using EvroRia.Extensions;
using EvroRia.Interfaces;
using NRefactory = ICSharpCode.NRefactory;

namespace EvroRia.Design
{
    /// <summary>
    /// Represents the data of a panel/document file in Drumroll.
    /// </summary>
    [Serializable]
    public sealed class PanelFile : ISerializable, IDisposable, IPanelProperties
    {
        #region Fields
        private const string UserSourceMarker = "/* User Source = */";
        private const string DesignerSourceMarker = "/* Designer Source = */";
        private const string ResourceBeginMarker = "/* Resources =";
        private const string ResourceEndMarker = "*/";

        private MemoryStream resources;
        private int fileVersion;
        private Guid guid;
        private string userSource;
        private ReadOnlyCollection<string> references = DefaultReferences;
        private ReadOnlyCollection<string> supportedDevices = new ReadOnlyCollection<string>(new string[0]);
        private ReadOnlyCollection<string> supportedEquipment = new ReadOnlyCollection<string>(new string[0]);
        private bool allDevicesRequired;
        private bool isDialog;
        private string category = string.Empty;
        private FilterTypes filters = FilterTypes.General;
        private string displayName = "<Untitled>";
        private PanelUseCases useCases = PanelUseCases.WhenDoingAnything;
        private PanelTargets targetHosts = PanelTargets.Drumroll;
        private QualifierCollection requiredQualifiers = new QualifierCollection(AllQualifierTypes);
        private QualifierCollection prohibitedQualifiers = new QualifierCollection(AllQualifierTypes);
        private FaultCondition requiredFaultCondition = new FaultCondition();
        private Action loadRequiredQualifiers;
        private Action loadProhibitedQualifiers;
        #endregion

        /// <summary>
        /// Every qualifier type: what a panel's required and prohibited qualifiers and its source's references may be.
        /// </summary>
        internal const QualifierTypes AllQualifierTypes = QualifierTypes.Instrument | QualifierTypes.ServiceRoutine | QualifierTypes.Parameter
            | QualifierTypes.EcuInformation | QualifierTypes.FakeInstrument | QualifierTypes.FaultCode | QualifierTypes.ServiceRoutineOutput
            | QualifierTypes.ParameterGroup;

        internal static readonly ReadOnlyCollection<string> DefaultReferences =
            new ReadOnlyCollection<string>(new string[]
        {
            "mscorlib.dll",
            "System.Core.dll",
            "System.dll",
            "System.Data.dll",
            "System.Drawing.dll",
            "System.Xml.dll",
            "System.Windows.Forms.dll",
            // This build's own assemblies, from where the program loaded them.
            typeof(PanelFile).Assembly.Location,
            typeof(SapiLayer1.Channel).Assembly.Location
        });

        private static class Version
        {
            public const int V7_0 = 1;
            public const int V7_03 = 2;
            public const int EarliestSupported = 1;
            public const int Current = 2;
        }

        #region Construction and Destruction
        /// <summary>
        /// Initializes a new instance of the <see cref="PanelFile"/> class.
        /// </summary>
        public PanelFile()
        {
            // Create the resource writer, which saves its content to our stream.
            this.resources = new MemoryStream();
            var writer = new ResourceWriter(resources);
            writer.Close();
            guid = Guid.NewGuid();
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="PanelFile"/> is reclaimed by garbage collection.
        /// </summary>
        ~PanelFile()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resource used by this <see cref="PanelFile"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (resources != null)
                {
                    resources.Dispose();
                }
            }
        }

        private PanelFile(SerializationInfo info, StreamingContext context)
        {
            int version = info.GetInt32("Version");
            if (version > Version.Current)
            {
                throw new InvalidOperationException("The panel file being loaded was designed for a newer version of Drumroll.");
            }

            if (version < Version.EarliestSupported)
            {
                throw new InvalidOperationException("The panel file being loaded is no longer supported.");
            }

            if (version >= Version.V7_0)
            {
                fileVersion = info.GetInt32("FileVersion");
                DesignerSource = (CodeCompileUnit)info.GetValue("GeneratedCode", typeof(CodeCompileUnit));
                UserSource = info.GetString("UserSource");

                guid = (Guid)info.GetValue("Guid", typeof(Guid));

                displayName = info.GetString("DisplayName");
                resources = new MemoryStream((byte[])info.GetValue("ResourceData", typeof(byte[])));

                // Handle the fields without assuming any one version.
                foreach (SerializationEntry entry in info)
                {
                    switch (entry.Name)
                    {
                        case "SupportedDevices":
                            supportedDevices = (ReadOnlyCollection<string>)entry.Value;
                            break;
                        case "SupportedEquipment":
                            supportedEquipment = (ReadOnlyCollection<string>)entry.Value;
                            break;
                        case "AllDevicesRequired":
                            allDevicesRequired = (bool)entry.Value;
                            break;
                        case "IsDialog":
                            isDialog = (bool)entry.Value;
                            break;
                        case "Category":
                            category = (string)entry.Value;
                            break;
                        case "Filters":
                            filters = (FilterTypes)entry.Value;
                            break;
                        case "UseCases":
                            useCases = (PanelUseCases)entry.Value;
                            break;
                        case "AdrOnly":
                            bool adrOnly = (bool)entry.Value;
                            if (!adrOnly)
                            {
                                break; // Same as default.
                            }

                            targetHosts = PanelTargets.Adr;
                            break;
                        case "TargetHosts":
                            targetHosts = (PanelTargets)entry.Value;
                            break;
                        case "MinProductAccessLevel":
                            MinProductAccessLevel = (int)entry.Value;
                            break;
                        case "MinDynamicAccessLevel":
                            MinDynamicAccessLevel = (int)entry.Value;
                            break;
                        case "RequiredQualifiers":
                            IEnumerable loadedRequiredQualifiers = (IEnumerable)entry.Value;
                            loadRequiredQualifiers = () =>
                            {
                                requiredQualifiers.Clear();
                                requiredQualifiers.AddRange(loadedRequiredQualifiers.Cast<Qualifier>());
                            };

                            break;
                        case "ProhibitedQualifiers":
                            IEnumerable loadedProhibitedQualifiers = (IEnumerable)entry.Value;
                            loadProhibitedQualifiers = () =>
                            {
                                prohibitedQualifiers.Clear();
                                prohibitedQualifiers.AddRange(loadedProhibitedQualifiers.Cast<Qualifier>());
                            };

                            break;
                        case "RequiredFaultCondition":
                            requiredFaultCondition = (FaultCondition)entry.Value;
                            break;
                    }
                }

                // Version 1's panels were used as either, exclusive or inclusive;
                // supported devices indicates exclusive
                // supported equipment indicates inclusive
                // If neither supported equipment nor devices are specified, indicates either use
                if (version == Version.V7_0)
                {
                    if (supportedDevices.Count == 0)
                    {
                        if (AllDevicesRequired)
                        {
                            useCases = PanelUseCases.WithOnlineOrOfflineChannels;
                        }
                        else
                        {
                            useCases = PanelUseCases.WhenDoingAnything;
                        }
                    }
                }

                // These guys handle themselves
                ReadOnlyCollection<string> loadedReferences = (ReadOnlyCollection<string>)info.GetValue("References", typeof(ReadOnlyCollection<string>));
                var newReferences = new List<string>(loadedReferences);
                foreach (string dependency in DefaultReferences)
                {
                    if (!newReferences.Contains(dependency))
                    {
                        newReferences.Add(dependency);
                    }
                }

                references = newReferences.AsReadOnly();
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (loadRequiredQualifiers != null)
            {
                loadRequiredQualifiers();
                loadRequiredQualifiers = null;
            }

            if (loadProhibitedQualifiers != null)
            {
                loadProhibitedQualifiers();
                loadProhibitedQualifiers = null;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether Drumroll is in design mode when the Module
        /// is handling.
        /// </summary>
        /// <remarks>
        /// This flag is used to give the Module sources good line information when filling
        /// out the designer generated code.
        /// </remarks>
        public static bool DesignMode { get; set; }

        /// <summary>
        /// Gets the serialized binary data from the designer for constructing the
        /// resource dictionary in the generated code.
        /// </summary>
        public byte[] GetResourceData()
        {
            return resources.ToArray();
        }

        /// <summary>
        /// Gets the data stream as an IResourceReader.
        /// </summary>
        /// <value>The resource reader.</value>
        public IResourceReader ResourceReader
        {
            get
            {
                EnsureResourceStream();
                return new ResourceReader(resources);
            }
        }

        /// <summary>
        /// Gets the data stream as an IResourceWriter.
        /// </summary>
        /// <value>The resource writer.</value>
        public IResourceWriter ResourceWriter
        {
            get
            {
                EnsureResourceStream();

                // Does not close the underlying stream.
                return new ResourceWriter(resources);
            }
        }

        private void EnsureResourceStream()
        {
            // If the stream is closed, (can't read or write), re-open it.
            if (!resources.CanRead || !resources.CanWrite)
            {
                var temp = new MemoryStream();

                // This is needed to recreate a byte[] from the ResourceWriter.
                byte[] data = resources.ToArray();
                temp.Write(data, 0, data.Length);

                // Replace the old stream with the new one.
                resources = temp;
            }

            // Always seek back to the 1st byte.
            resources.Seek(0, SeekOrigin.Begin);
        }

        private void SetResourceContent(string resourceContent)
        {
            resources = new MemoryStream();

            // Add all the loaded resources to our designer data store
            ResXResourceReader loader = new ResXResourceReader(new StringReader(resourceContent));
            using (ResourceWriter writer = new ResourceWriter(resources))
            {
                foreach (DictionaryEntry entry in loader)
                {
                    writer.AddResource(entry.Key.ToString(), entry.Value);
                }

                writer.Close();
            }
        }

        /// <summary>
        /// Gets the persist format version.
        /// </summary>
        /// <value>The persist format version.</value>
        public int FileVersion
        {
            get
            {
                return fileVersion;
            }
        }

        /// <summary>
        /// Gets the GUID.
        /// </summary>
        /// <value>The GUID.</value>
        public Guid Guid
        {
            get
            {
                return guid;
            }
        }

        /// <summary>
        /// Gets or sets the designer code.
        /// </summary>
        /// <value>The designer code.</value>
        public CodeCompileUnit DesignerSource { get; set; }

        private void SetDesignerSource(string source)
        {
            using (NRefactory.IParser parser = NRefactory.ParserFactory.CreateParser(NRefactory.SupportedLanguage.CSharp, new StringReader(source)))
            {
                parser.Parse();
                NRefactory.Visitors.CodeDomVisitor visitor = new NRefactory.Visitors.CodeDomVisitor();
                visitor.EnvironmentInformationProvider = new OurEnvironmentInformationProvider();
                var codeNamespace = (CodeNamespace)visitor.VisitCompilationUnit(parser.CompilationUnit, null);
                visitor.codeCompileUnit.Namespaces.Remove(codeNamespace);

                DesignerSource = visitor.codeCompileUnit;
            }
        }

        /// <summary>
        /// Gets or sets the user code.
        /// </summary>
        /// <value>The user code.</value>
        public string UserSource
        {
            get
            {
                return userSource;
            }

            set
            {
                userSource = DesignMode ? NormalizeLineTermination(value) : value;
            }
        }

        private static readonly Regex LineTerminationFix = new Regex(
            @"\r\n|(?<!\r)\n|\r(?!\n)",
            RegexOptions.Multiline | RegexOptions.CultureInvariant | RegexOptions.Compiled);
        public static string NormalizeLineTermination(string value)
        {
            return LineTerminationFix.Replace(value, Environment.NewLine);
        }

        /// <summary>
        /// Gets the collection of referenced assemblies.
        /// </summary>
        /// <value>The collection of referenced assemblies.</value>
        public ReadOnlyCollection<string> References
        {
            get
            {
                return references;
            }
        }

        public void SetReferences(ReadOnlyCollection<string> references)
        {
            this.references = references;
        }

        /// <summary>
        /// Gets the supported devices.
        /// </summary>
        /// <value>The supported devices.</value>
        public ReadOnlyCollection<string> SupportedDevices
        {
            get
            {
                return supportedDevices;
            }
        }

        public void SetSupportedDevices(ReadOnlyCollection<string> supportedDevices)
        {
            this.supportedDevices = supportedDevices;
        }

        /// <summary>
        /// Gets the supported equipment.
        /// </summary>
        /// <value>The supported equipment.</value>
        public ReadOnlyCollection<string> SupportedEquipment
        {
            get
            {
                return supportedEquipment;
            }
        }

        public void SetSupportedEquipment(ReadOnlyCollection<string> supportedEquipment)
        {
            this.supportedEquipment = supportedEquipment;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panel VCI is required to support
        /// all required devices of the panel.
        /// </summary>
        public bool AllDevicesRequired
        {
            get
            {
                return allDevicesRequired;
            }

            set
            {
                allDevicesRequired = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a dialog.
        /// </summary>
        /// <value><c>true</c> if this instance is a dialog; otherwise, <c>false</c>.</value>
        public bool IsDialog
        {
            get
            {
                return isDialog;
            }

            set
            {
                isDialog = value;
            }
        }

        /// <summary>
        /// Gets or sets the category of the panel, used for filtering in the panel browser.
        /// </summary>
        public string Category
        {
            get
            {
                return category;
            }

            set
            {
                category = value;
            }
        }

        /// <summary>
        /// Gets or sets a bitwise combination of FilterTypes the panel qualifies for.
        /// </summary>
        /// <value>A bitwise combination of FilterTypes the panel qualifies for.</value>
        public FilterTypes Filters
        {
            get
            {
                return filters;
            }

            set
            {
                filters = value;
            }
        }

        /// <summary>
        /// Gets or sets the display name of the panel, as it appears in the Panel Listing.
        /// </summary>
        /// <value>The display name in the panel listing.</value>
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
            }
        }

        /// <summary>
        /// Gets the name of the panel as a class.
        /// </summary>
        /// <value>The name of the panel class.</value>
        /// <remarks>
        /// This is the file name minus ".panel".
        /// </remarks>
        public string PanelName { get; private set; }

        /// <summary>
        /// Gets the namespace, file name and panel name of the panel as a class, in
        /// Drumroll form.
        /// </summary>
        /// <value>The namespace and panel name concatenated in Drumroll form.</value>
        public string RealNamespaceName { get; private set; }

        /// <summary>
        /// Gets the full path of the file as seen by the OS.
        /// </summary>
        /// <value>The full path of the .panel file as seen by the OS.</value>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets or sets a bitwise combination of PanelUseCases the panel can target.
        /// </summary>
        /// <value>A bitwise combination of PanelUseCases the panel can target.</value>
        public PanelUseCases UseCases
        {
            get
            {
                return useCases;
            }

            set
            {
                useCases = value;
            }
        }

        /// <summary>
        /// Gets or sets a bitwise combination of PanelTargets on which the panel can execute.
        /// </summary>
        /// <value>A bitwise combination of PanelTargets the panel can target.</value>
        public PanelTargets TargetHosts
        {
            get
            {
                return targetHosts;
            }

            set
            {
                targetHosts = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum product access level required.
        /// </summary>
        /// <value>The min product access level.</value>
        public int MinProductAccessLevel { get; set; }

        /// <summary>
        /// Gets or sets the minimum dynamic access level required.
        /// </summary>
        /// <value>The min dynamic access level.</value>
        public int MinDynamicAccessLevel { get; set; }

        /// <summary>
        /// Gets the qualifiers required.
        /// </summary>
        /// <value>The qualifiers required.</value>
        public QualifierCollection RequiredQualifiers
        {
            get
            {
                return requiredQualifiers;
            }
        }

        /// <summary>
        /// Gets the qualifiers prohibited.
        /// </summary>
        /// <value>The qualifiers prohibited.</value>
        public QualifierCollection ProhibitedQualifiers
        {
            get
            {
                return prohibitedQualifiers;
            }
        }

        /// <summary>
        /// Gets or sets the fault condition.
        /// </summary>
        /// <value>The fault condition.</value>
        public FaultCondition RequiredFaultCondition
        {
            get
            {
                return requiredFaultCondition;
            }

            set
            {
                requiredFaultCondition = value;
            }
        }

        #region Absolute Serialization
        [SecurityPermissionAttribute(SecurityAction.LinkDemand,
        Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", Version.Current);
            info.AddValue("FileVersion", fileVersion + 1);
            info.AddValue("GeneratedCode", DesignerSource);
            info.AddValue("UserSource", userSource);

            info.AddValue("Guid", guid);
            info.AddValue("References", references);
            info.AddValue("DisplayName", displayName);
            info.AddValue("ResourceData", resources.ToArray());
            info.AddValue("SupportedDevices", supportedDevices);
            info.AddValue("SupportedEquipment", supportedEquipment);
            info.AddValue("AllDevicesRequired", allDevicesRequired);
            info.AddValue("IsDialog", isDialog);
            info.AddValue("Category", category);
            info.AddValue("Filters", filters);
            info.AddValue("UseCases", useCases);
            info.AddValue("TargetHosts", targetHosts);
            info.AddValue("MinProductAccessLevel", MinProductAccessLevel);
            info.AddValue("MinDynamicAccessLevel", MinDynamicAccessLevel);
            info.AddValue("RequiredQualifiers", new List<Qualifier>(requiredQualifiers));
            info.AddValue("ProhibitedQualifiers", new List<Qualifier>(prohibitedQualifiers));
            info.AddValue("RequiredFaultCondition", requiredFaultCondition);
        }
        #endregion

        #region Textual Serialization
        /// <summary>
        /// Creates the code provider for textual serialization.
        /// </summary>
        public static CodeDomProvider CreateCodeProvider()
        {
            return CodeProvider.Create(Language.CSharp, CompilerVersion.Version35);
        }

        private static string[] ProcessPropertyLine(string line)
        {
            if (!line.StartsWith("// ", StringComparison.Ordinal))
            {
                return null;
            }

            char[] assignment = "=".ToCharArray();
            return line.Substring(3).Split(assignment).Select((s) => s.Trim()).ToArray();
        }

        private static List<string> ReadCollection(StreamReader reader, ref string line)
        {
            var result = new List<string>();

            while (true)
            {
                line = reader.ReadLine();
                string[] tokens = ProcessPropertyLine(line);

                // If we're non-null, we have a property line or a collection line with blanks.
                if (tokens == null || tokens.Length != 1)
                {
                    break; // Not property value or a blank value (capture only).
                }

                result.Add(tokens[0]);
            }

            return result;
        }

        /// <summary>
        /// Imports the specified file name into a PanelFile.
        /// </summary>
        /// <param name="fileName">Name of the file to import.</param>
        /// <returns>The loaded PanelFile.</returns>
        public static PanelFile Import(string fileName)
        {
            var result = new PanelFile();

            FaultConditionType requiredFaultConditionType = FaultConditionType.None;
            IEnumerable<Qualifier> requiredFaultConditionQualifiers = new List<Qualifier>();

            using (StreamReader reader = new StreamReader(fileName))
            {
                string currentLine = reader.ReadLine();

                while (currentLine != null)
                {
                    string[] tmp = ProcessPropertyLine(currentLine);

                    if ((tmp != null) && (tmp.Length == 2))
                    {
                        if (tmp[1].Length == 0)
                        {
                            List<string> currentCollection = ReadCollection(reader, ref currentLine);
                            switch (tmp[0])
                            {
                                case "References":
                                    result.references = currentCollection.AsReadOnly();
                                    break;
                                case "SupportedDevices":
                                    result.supportedDevices = currentCollection.AsReadOnly();
                                    break;
                                case "SupportedEquipment":
                                    result.supportedEquipment = currentCollection.AsReadOnly();
                                    break;
                                case "RequiredQualifiers":
                                    result.requiredQualifiers.Clear();
                                    result.requiredQualifiers.AddRange(
                                        currentCollection.Select((q) => Qualifier.Parse(q)));
                                    break;
                                case "ProhibitedQualifiers":
                                    result.prohibitedQualifiers.Clear();
                                    result.prohibitedQualifiers.AddRange(
                                        currentCollection.Select((q) => Qualifier.Parse(q)));
                                    break;
                                case "RequiredFaults":
                                    requiredFaultConditionQualifiers =
                                        currentCollection.Select((q) => Qualifier.Parse(q));
                                    break;
                            }
                        }
                        else
                        {
                            var valueString = tmp[1];
                            switch (tmp[0])
                            {
                                case "File version":
                                    result.fileVersion = int.Parse(valueString, CultureInfo.InvariantCulture);
                                    break;
                                case "Guid":
                                    result.guid = new Guid(valueString);
                                    break;
                                case "DisplayName":
                                    result.displayName = valueString;
                                    break;
                                case "AllDevicesRequired":
                                    result.allDevicesRequired = bool.Parse(valueString);
                                    break;
                                case "IsDialog":
                                    result.isDialog = bool.Parse(valueString);
                                    break;
                                case "Category":
                                    result.category = valueString;
                                    break;
                                case "Filters":
                                    result.filters = (FilterTypes)Enum.Parse(typeof(FilterTypes), valueString);
                                    break;
                                case "UseCases":
                                    result.useCases = (PanelUseCases)Enum.Parse(typeof(PanelUseCases), valueString);
                                    break;
                                case "TargetHosts":
                                    result.targetHosts = (PanelTargets)Enum.Parse(typeof(PanelTargets), valueString);
                                    break;
                                case "MinProductAccessLevel":
                                    result.MinProductAccessLevel = int.Parse(valueString,
                                        CultureInfo.InvariantCulture);
                                    break;
                                case "MinDynamicAccessLevel":
                                    result.MinDynamicAccessLevel = int.Parse(valueString,
                                        CultureInfo.InvariantCulture);
                                    break;
                                case "RequiredFaultCondition":
                                    requiredFaultConditionType = (FaultConditionType)Enum.Parse(typeof(FaultConditionType), valueString);
                                    break;
                            }

                            currentLine = reader.ReadLine();
                        }
                    }
                    else
                    {
                        // No longer a header, must be done.
                        result.RequiredFaultCondition =
                            new FaultCondition(requiredFaultConditionType,
                                requiredFaultConditionQualifiers);

                        StringBuilder source = null;

                        while (currentLine != null)
                        {
                            if (currentLine == UserSourceMarker)
                            {
                                source = new StringBuilder();
                            }
                            else if (result.userSource == null && currentLine == DesignerSourceMarker)
                            {
                                result.userSource = source.ToString();
                                source = new StringBuilder();
                            }
                            else if (result.DesignerSource == null && currentLine == ResourceBeginMarker)
                            {
                                result.SetDesignerSource(source.ToString());
                                source = new StringBuilder();
                            }
                            else if (source != null)
                            {
                                source.AppendLine(currentLine);
                            }

                            currentLine = reader.ReadLine();
                        }

                        string resourceContent = source.ToString();
                        int resourceEndIndex = resourceContent.LastIndexOf(ResourceEndMarker, StringComparison.Ordinal);
                        resourceContent = resourceContent.Substring(0, resourceEndIndex);
                        result.SetResourceContent(resourceContent);

                        // Done.
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Exports the specified file name.
        /// </summary>
        /// <param name="fileName">Name of the file to export.</param>
        public void Export(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                writer.WriteLine("// File version      = {0}", FileVersion);
                writer.WriteLine("// Guid              = {0}", Guid);

                writer.WriteLine("// References        =");
                foreach (string currentString in References)
                {
                    writer.WriteLine("//        {0}", currentString);
                }

                writer.WriteLine("// DisplayName       = {0}", DisplayName);

                writer.WriteLine("// SupportedDevices  =");
                foreach (string currentString in SupportedDevices)
                {
                    writer.WriteLine("//        {0}", currentString);
                }

                writer.WriteLine("// SupportedEquipment=");
                foreach (string currentString in SupportedEquipment)
                {
                    writer.WriteLine("//        {0}", currentString);
                }

                writer.WriteLine("// AllDevicesRequired= {0}", AllDevicesRequired);
                writer.WriteLine("// IsDialog          = {0}", IsDialog);
                writer.WriteLine("// Category          = {0}", Category);
                writer.WriteLine("// Filters           = {0}", Filters);
                writer.WriteLine("// UseCases          = {0}", UseCases);
                writer.WriteLine("// TargetHosts          = {0}", TargetHosts);
                writer.WriteLine("// MinProductAccessLevel    = {0}", MinProductAccessLevel);
                writer.WriteLine("// MinDynamicAccessLevel    = {0}", MinDynamicAccessLevel);
                writer.WriteLine("// RequiredQualifiers=");
                foreach (Qualifier currentQualifier in RequiredQualifiers)
                {
                    writer.WriteLine("//        {0}.{1}.{2}", currentQualifier.Type, currentQualifier.Ecu, currentQualifier.Name);
                }

                writer.WriteLine("// ProhibitedQualifiers=");
                foreach (Qualifier currentQualifier in ProhibitedQualifiers)
                {
                    writer.WriteLine("//        {0}.{1}.{2}", currentQualifier.Type, currentQualifier.Ecu, currentQualifier.Name);
                }

                writer.WriteLine("// RequiredFaultCondition   = {0}", RequiredFaultCondition.Type);
                writer.WriteLine("// RequiredFaults=");
                foreach (Qualifier currentQualifier in requiredFaultCondition.Faults)
                {
                    writer.WriteLine("//        {0}", currentQualifier);
                }

                writer.WriteLine();

                writer.WriteLine(UserSourceMarker);
                writer.Write(DesignMode ? UserSource : NormalizeLineTermination(UserSource));
                writer.WriteLine();

                writer.WriteLine(DesignerSourceMarker);
                var generationOptions = new CodeGeneratorOptions();
                var provider = CreateCodeProvider();
                provider.GenerateCodeFromCompileUnit(DesignerSource, writer, generationOptions);

                // Now serialize the resource data
                writer.WriteLine();
                writer.WriteLine(ResourceBeginMarker);

                // Save all our resources out to the file.
                // Writing it out over the individual resource list allow us to keep the line
                // number information so the localizer (visual designer) work correctly.
                var resourceWriter = new ResXResourceWriter(writer);
                foreach (DictionaryEntry resource in ResourceReader)
                {
                    resourceWriter.AddResource(resource.Key.ToString(), resource.Value);
                }

                resourceWriter.Generate();

                writer.WriteLine();
                writer.WriteLine(ResourceEndMarker);

                writer.Close();
            }
        }

        /// <summary>
        /// Serializes the this instance to the specified file path.
        /// </summary>
        /// <param name="path">The file path to write to.</param>
        public void Serialize(string path)
        {
            // Save ourself to the specified file.
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(fs, this);
            }
        }

        /// <summary>
        /// Deserializes the PanelFile from the specified path.
        /// </summary>
        /// <param name="path">The path to read a panel from.</param>
        /// <returns>A loaded panel file.</returns>
        public static PanelFile Deserialize(string path)
        {
            PanelFile file = null;

            // Load ourselves from the specified file.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter deserializer = new BinaryFormatter();
                deserializer.Binder = new DrumrollSerializationBinder();
                file = (PanelFile)deserializer.Deserialize(fs);
            }

            string directoryName = Path.GetDirectoryName(path);
            int namespaceCharOffset = 0;
            if (directoryName.StartsWith(Directories.ApplicationData, StringComparison.OrdinalIgnoreCase))
            {
                namespaceCharOffset += Directories.ApplicationData.Length;
            }

            file.PanelName = Path.GetFileNameWithoutExtension(path);

            string tempNamespace = directoryName.Substring(namespaceCharOffset).Replace(
                Path.DirectorySeparatorChar, '.').Replace(Path.AltDirectorySeparatorChar, '.').Replace(" ", string.Empty);

            file.RealNamespaceName = string.Format(
                CultureInfo.InvariantCulture,
                "EvroRia{0}.{1}.panel",
                tempNamespace,
                new string(file.PanelName.Select((c) => char.IsLetterOrDigit(c) ? c : '_').ToArray()));

            file.FilePath = path;

            return file;
        }
        #endregion

        private bool UseCaseMatch(PanelUseCases targetUseCase)
        {
            return (targetUseCase & this.useCases) != 0;
        }

        private bool ContainsMatch(IDictionary<string, PanelUseCases> useCases, IList<string> supportedValues)
        {
            bool useAllFound = supportedValues.Count == 0;

            foreach (var pair in useCases)
            {
                if (useAllFound || supportedValues.Contains(pair.Key))
                {
                    if (UseCaseMatch(pair.Value))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a value indicating whether the specified VCI is supported.
        /// </summary>
        /// <param name="devices">The dictionary of available vci with UseCase info.</param>
        /// <param name="equipment">The collection of available equipment with UseCase info.</param>
        /// <returns>
        /// <c>true</c> if the VCI is supported; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAvailable(
            IDictionary<string, PanelUseCases> devices,
            IDictionary<string, PanelUseCases> equipment)
        {
            bool available = false;
            bool equipmentMatch = false;

            bool unrestrictedEquipment = SupportedEquipment.Count == 0;

            if (unrestrictedEquipment && equipment.Count == 0)
            {
                equipmentMatch = true;
            }
            else
            {
                equipmentMatch = ContainsMatch(equipment, SupportedEquipment);
            }

            // Do supplemental checks vs devices as only Equipment/Exclusive collections
            // are manufactured from the DB.
            if (equipmentMatch)
            {
                bool unrestrictedDevices = SupportedDevices.Count == 0;

                if (unrestrictedDevices && devices.Count == 0)
                {
                    available = UseCaseMatch(PanelUseCases.WhenNoConnections);
                }
                else if (!unrestrictedDevices && AllDevicesRequired)
                {
                    available = true;

                    foreach (string currentDevice in SupportedDevices)
                    {
                        PanelUseCases deviceUseCase = (PanelUseCases)0;
                        if (!devices.TryGetValue(currentDevice, out deviceUseCase) ||
                            !UseCaseMatch(deviceUseCase))
                        {
                            available = false;
                            break;
                        }
                    }
                }
                else
                {
                    available = ContainsMatch(devices, SupportedDevices);
                }
            }

            if (equipmentMatch)
            {
                return available;
            }

            return false;
        }

        /// <summary>
        /// Helper method to go through script and find out what qualifiers it uses
        /// </summary>
        internal IEnumerable<Qualifier> GetReferencedQualifiers(QualifierTypes allowedTypes)
        {
            return from q in QualifierReferences.GetQualifiers(DesignerSource)
                    where (q.Type & allowedTypes) != 0
                   select q;
        }
    }
}
