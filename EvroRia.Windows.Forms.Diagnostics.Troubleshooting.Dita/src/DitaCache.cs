namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Xsl;
    using EvroRia.Common;
    using EvroRia.Common.Status;
    using EvroRia.Help;
    using Interfaces;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Troubleshooting;
    using EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Properties;

    /// <summary>
    /// Provides processing for DitaCache.xml files
    /// </summary>
    internal static class DitaCache
    {
        #region Constants and Fields

        /// <summary>
        /// Lock for schema
        /// </summary>
        private static readonly object schemaLock = new object();

        /// <summary>
        /// Lock for transform
        /// </summary>
        private static readonly object transformLock = new object();

        /// <summary>
        /// Dictionary of unique devices referenced in the DitaCache
        /// </summary>
        private static Dictionary<XDocument, IEnumerable<string>> supportedDevices =
            new Dictionary<XDocument, IEnumerable<string>>();

        /// <summary>
        /// Holds a cache of Unprocessed concept and task contents
        /// </summary>
        private static WeakReferenceCacheDictionary<string, XDocument> rawContentCache =
            new WeakReferenceCacheDictionary<string, XDocument>();

        /// <summary>
        /// Holds a cache of Processed concept and task contents
        /// </summary>
        private static WeakReferenceCacheDictionary<string, DitaHtmlPage> htmlPageCache =
            new WeakReferenceCacheDictionary<string, DitaHtmlPage>();

        /// <summary>
        /// Holds the DitaCache helper class instance
        /// </summary>
        private static readonly TransformHelpers Helpers = new TransformHelpers();

        /// <summary>
        /// Cached DitaCache XSD schema
        /// </summary>
        private static XmlSchema schema;

        /// <summary>
        /// Cache for the DitaCache.xml transform
        /// </summary>
        private static XslCompiledTransform transform;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the DitaCache schema the first time requested
        /// </summary>
        private static XmlSchema Schema
        {
            get
            {
                // The lock makes the embedded schema parse once even when several threads read
                // this property at the same moment. Later reads reuse that one instance.
                lock (schemaLock)
                {
                    if (schema == null)
                    {
                        using (TextReader rs = new StringReader(Resources.DitaCacheSchema))
                        {
                            // With no validation handler, a schema that does not compile throws
                            // here. The field then stays null, so the next read tries again.
                            schema = XmlSchema.Read(rs, null);
                        }
                    }
                }

                return schema;
            }
        }

        /// <summary>
        /// Gets the content transform the first time requested
        /// </summary>
        private static XslCompiledTransform ContentTransform
        {
            get
            {
                // The compiled transform is built once and shared by every page load.
                // XsltSettings(false, true) turns off the document() function and turns on
                // embedded script.
                lock (transformLock)
                {
                    if (transform == null)
                    {
                        transform = TransformUtilities.LoadTransformFromResource(
                            typeof(DitaCache),
                            "EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Resources.Dita2Html.xslt",
                            new XsltSettings(false, true));
                    }
                }

                return transform;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Loads a DitaCache.xml file
        /// </summary>
        /// <param name="path">File to DitaCache.xml</param>
        /// <returns>Document loaded</returns>
        public static XDocument LoadCache(string path)
        {
            // DTDs are rejected and comments and processing instructions are dropped. Every
            // element is checked against the embedded schema, so a file that does not match throws
            // during Load instead of returning a partial document.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                IgnoreProcessingInstructions = true,
                IgnoreComments = true,
                CheckCharacters = true,
                DtdProcessing = DtdProcessing.Prohibit,
                NameTable = new NameTable(),
                ValidationType = ValidationType.Schema,
                ConformanceLevel = ConformanceLevel.Document,
                Schemas = new XmlSchemaSet()
            };

            // Each load gets a new schema set built around the one shared schema object.
            settings.Schemas.Add(Schema);

            // FileMode.Open throws when the path does not exist. The stream closes once the whole
            // document has been read into memory.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    return XDocument.Load(reader);
                }
            }
        }

        /// <summary>
        /// Gets the equipment supported by the DITA cache
        /// </summary>
        /// <param name="cache">Xml document to process</param>
        /// <returns>Enumerable list of supported equipment</returns>
        public static IEnumerable<string> SupportedEquipment(this XDocument cache)
        {
            // Only Equipment elements with no namespace match. Order and duplicates follow the
            // document.
            return from x in cache.Descendants(XName.Get("Equipment")) select x.Value;
        }

        /// <summary>
        /// Gets the devices supported by the DITA cache
        /// </summary>
        /// <param name="cache">Xml document to process</param>
        /// <returns>Enumerable list of supported devices</returns>
        public static IEnumerable<string> SupportedDevices(this XDocument cache)
        {
            // Results are kept per document instance, matched by reference, and entries are never
            // removed. Changes made to a document after its first call here are not seen.
            if (!supportedDevices.ContainsKey(cache))
            {
                // Each equipment value maps to families and each family to device names, with
                // duplicates removed. For example, two equipment values in one family give that
                // family's devices once. ToList fixes the result so the cached value is not worked
                // out again on each read.
                supportedDevices[cache] =
                    (from equipment in SupportedEquipment(cache)
                        from family in ElectronicsFamily.FromEquipment(equipment)
                        select family)
                        .SelectMany(family => ElectronicsFamily.GetDeviceNames(family), (e, device) => device)
                        .Distinct()
                        .ToList();
            }

            return supportedDevices[cache];
        }

        /// <summary>
        /// Gets the devices supported by the DITA cache
        /// </summary>
        /// <param name="topicElement">Element of Topic Type</param>
        /// <returns>Enumerable list of supported devices for topic</returns>
        public static IEnumerable<string> SupportedDevices(this XElement topicElement)
        {
            if (topicElement.Name.LocalName != "Topic")
            {
                throw new InvalidOperationException("Cannot get supported devices for this element");
            }

            // Ecu elements under the topic take precedence. Only a topic with none falls back to
            // the device list of its whole document.
            if (topicElement.Descendants(XName.Get("Ecu")).Any())
            {
                // This result is lazy and is not cached, unlike the document-level list.
                return from ecuElement in topicElement.Descendants(XName.Get("Ecu")) select ecuElement.Value;
            }

            return topicElement.Document.SupportedDevices();
        }

        /// <summary>
        /// Determines whether group elements are present in the cache
        /// </summary>
        /// <param name="cache">XML document to test</param>
        /// <returns>True if group elements exist</returns>
        public static bool HasGroups(this XDocument cache)
        {
            // Returns true at the first Entry whose type is exactly "symptom", compared
            // case-sensitively. This filter must match the one in Groups.
            return cache.Descendants(XName.Get("Entry"))
                .Where(entry =>
                {
                    XAttribute attr = entry.Attribute(XName.Get("type"));
                    return attr != null && attr.Value == "symptom";
                }).Any();
        }

        /// <summary>
        /// Gets groups from the DitaCache
        /// </summary>
        /// <param name="cache">XML document to process</param>
        /// <param name="provider">Ditat Provider to access</param>
        /// <returns>Enumerable list of DitaGroups</returns>
        public static IEnumerable<DitaGroup> Groups(this XDocument cache, DitaProvider provider)
        {
            // The query is lazy, so each enumeration creates new DitaGroup objects.
            return from entry in cache.Descendants(XName.Get("Entry"))
                where
                entry.Attribute(XName.Get("type")) != null && entry.Attribute(XName.Get("type")).Value == "symptom"
                select new DitaGroup(entry, provider);
        }

        /// <summary>
        /// Loads and Transforms a concept or task into Xhmt
        /// </summary>
        /// <param name="filePath">File path to load</param>
        /// <param name="language">Language for captions and transform</param>
        /// <returns>Processed Xhtml document from html</returns>
        private static XDocument LoadConceptOrTask(string filePath, CultureInfo language)
        {
            XDocument concept;

            // The cache holds weak references. An entry that has been collected comes back as
            // missing or null, and the file is read again.
            if (!rawContentCache.TryGetValue(filePath, out concept) || concept == null)
            {
                // Malformed XML and file errors are swallowed. The method then returns null, and
                // callers treat null as no content.
                try
                {
                    // Caution references are resolved against the cautions directory for the
                    // requested language.
                    concept = DitaHelper.Load(filePath, uri => DitaHelper.CautionsMapping(uri, Directories.TroubleshootingDitaCautions(language)));

                    // Only loaded documents are stored, so a failed load is tried again on the
                    // next request.
                    if (concept != null)
                    {
                        rawContentCache[filePath] = concept;
                    }
                }
                catch (XmlException)
                {
                    // do nothing, just catch
                }
                catch (IOException)
                {
                    // do nothing, just catch
                }
            }

            return concept;
        }

        /// <summary>
        /// Gets a transformed and decorated Help html page for a concept or task
        /// </summary>
        /// <param name="fileName">Name of Concept or task file</param>
        /// <param name="language">Language for error captions</param>
        /// <returns>Processed html page</returns>
        public static IHtmlPage LoadConceptOrTaskPage(string fileName, CultureInfo language)
        {
            // The concepts folder is checked first, so a name found in both folders resolves to
            // the concept.
            string conceptFilePath = Path.Combine(Directories.TroubleshootingDitaConcepts(language), fileName);
            string taskFilePath = Path.Combine(Directories.TroubleshootingDitaTasks(language), fileName);

            string realFilePath = null;
            if (File.Exists(conceptFilePath))
            {
                realFilePath = conceptFilePath;
            }
            else if (File.Exists(taskFilePath))
            {
                realFilePath = taskFilePath;
            }

            // The page cache is keyed on the name without its extension. A page already cached
            // under that key is returned even when neither file exists now.
            return LoadConceptOrTaskPage(Path.GetFileNameWithoutExtension(fileName), realFilePath, language);
        }

        /// <summary>
        /// Gets a transformed and decorated Help html page from a DitaCache topic node
        /// </summary>
        /// <param name="topicElement">Topic content that describes the page</param>
        /// <param name="language">Language for error captions</param>
        /// <returns>Processed html page</returns>
        public static IHtmlPage ToHtmlPage(this XElement topicElement, CultureInfo language)
        {
            // The topic must carry an id attribute; a missing one throws NullReferenceException.
            return topicElement.ToHtmlPage(topicElement.Attribute("id").Value, language);
        }

        /// <summary>
        /// Gets a transformed and decorated Help html page from a DitaCache topic node
        /// </summary>
        /// <param name="topicElement">Topic content that describes the page</param>
        /// <param name="customIdentifier">Overrides default topic identifier</param>
        /// <param name="language">Language for error captions</param>
        /// <returns>Processed html page</returns>
        public static IHtmlPage ToHtmlPage(this XElement topicElement, string customIdentifier, CultureInfo language)
        {
            if (topicElement == null)
            {
                throw new ArgumentNullException("topicElement", "Must provide a valid element");
            }

            if (topicElement.Name.LocalName != "Topic")
            {
                throw new ArgumentException("This method only supports Topic elements", "topicElement");
            }

            // The file attribute is relative to the language's DITA root, not to the concepts or
            // tasks folder.
            string filePath = topicElement.Attribute("file").Value;

            string topicPath = Path.Combine(Directories.TroubleshootingDita(language), filePath);

            return LoadConceptOrTaskPage(customIdentifier, topicPath, language);
        }

        /// <summary>
        /// Gets a transformed and decorated Help html page from a Concept or Task file path
        /// </summary>
        /// <param name="identifier">Identifier to use for the help content</param>
        /// <param name="targetFile">Concept or Task File to transform</param>
        /// <param name="language">Error captions language</param>
        /// <returns>Processed html page</returns>
        private static IHtmlPage LoadConceptOrTaskPage(string identifier, string targetFile, CultureInfo language)
        {
            DitaHtmlPage page;

            // The key joins culture name and identifier, e.g. en-US\topic1, so one topic in two
            // languages gives two cached pages.
            string lookupKey = language.Name + "\\" + identifier;

            if (!htmlPageCache.TryGetValue(lookupKey, out page) || page == null)
            {
                XDocument concept = LoadConceptOrTask(targetFile, language);

                if (concept != null)
                {
                    // Only concept and task roots are transformed. A load that failed skips this
                    // block and returns a null page.
                    if (concept.Root.Name.LocalName != "concept"
                        && concept.Root.Name.LocalName != "task")
                    {
                        throw new InvalidOperationException("Content is unexpected format");
                    }

                    // The writer must be disposed before the document is used, because that
                    // flushes the transform output into it.
                    XDocument xhtml = new XDocument();

                    using (XmlWriter writer = xhtml.CreateWriter())
                    {
                        using (XmlReader reader = concept.CreateReader())
                        {
                            // Parameter names must match the stylesheet's xsl:param names. The
                            // stylesheet reaches the helper methods through the urn namespace
                            // registered below.
                            XsltArgumentList arguments = new XsltArgumentList();
                            arguments.AddParam("copyright", string.Empty, ApplicationInformation.Branding.Copyright);
                            arguments.AddParam("productname", string.Empty, ApplicationInformation.ProductName);
                            arguments.AddParam("productversion", string.Empty, ApplicationInformation.Version);
                            arguments.AddParam(
                                "psllink", string.Empty, Help.LinkSupport.PowerServiceLiterature.Identifier);
                            arguments.AddParam("csscontent", string.Empty, Resources.DitaContentCss);  // pass string in
                            arguments.AddParam("lang", string.Empty, language.Name);
                            arguments.AddExtensionObject(
                                "urn:drumroll.dita-transform-helpers",
                                Helpers);

                            // The shared compiled transform is used from any calling thread; only
                            // its creation is locked.
                            ContentTransform.Transform(reader, arguments, writer);
                        }
                    }

                    // The title is the first no-namespace title element in document order. A
                    // document with none throws InvalidOperationException.
                    page = new DitaHtmlPage(
                        identifier,
                        concept.Descendants(XName.Get("title")).First().Value,
                        xhtml);

                    if (page != null)
                    {
                        htmlPageCache[lookupKey] = page;
                    }
                }
            }

            return page;
        }

        #endregion

        #region TransformHelpers Class

        /// <summary>
        /// CLass to expose helper methods to the transform
        /// </summary>
        private sealed class TransformHelpers
        {
            #region Public Methods and Operators

            /// <summary>
            /// Gets the title section element inside concept/task
            /// </summary>
            /// <param name="fileName">File to open to get the section</param>
            /// <param name="languageName">Language in culture name format to use</param>
            /// <returns>Title text</returns>
            public string GetSectionTitle(string fileName, string languageName)
            {
                // languageName comes from the "lang" parameter, so it is a culture name. An
                // unknown name throws CultureNotFoundException.
                CultureInfo culture = CultureInfo.GetCultureInfo(languageName);

                // This uses the same concept-first lookup and raw content cache as page loading.
                string conceptFilePath = Path.Combine(Directories.TroubleshootingDitaConcepts(culture), fileName);
                string taskFilePath = Path.Combine(Directories.TroubleshootingDitaTasks(culture), fileName);

                XDocument conceptOrTask = null;
                if (File.Exists(conceptFilePath))
                {
                    conceptOrTask = LoadConceptOrTask(conceptFilePath, culture);
                }
                else if (File.Exists(taskFilePath))
                {
                    conceptOrTask = LoadConceptOrTask(taskFilePath, culture);
                }

                if (conceptOrTask != null)
                {
                    return conceptOrTask.Descendants(XName.Get("title")).First().Value;
                }

                // Returns empty text when neither file exists or the load fails, so the stylesheet
                // never gets null.
                return string.Empty;
            }

            /// <summary>
            /// Gets the adjusted anchor file path for a given file name
            /// </summary>
            /// <param name="fileName">File name to adjust</param>
            /// <returns>File path</returns>
            public string GetGraphicsFilePath(string fileName)
            {
                return GraphicsFinder.GetPath(fileName);
            }
            
            /// <summary>
            /// Records an element the stylesheet did not handle as an Error status message, while
            /// the transform keeps going.
            /// </summary>
            public void LogUnmatchedNode(string nodeName)
            {
                var msg = string.Format(CultureInfo.InvariantCulture, "DITA task or concept contains node that was not explicitly handled during transform to HTML ({0})", nodeName);
                var status = new StatusMessage(msg, StatusMessageType.Error, this);
                StatusLog.Add(status);       
            }

            #endregion
        }

        #endregion
    }
}
