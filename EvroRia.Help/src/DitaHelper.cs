namespace EvroRia.Help {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using System.IO;
    using System.Xml.Schema;
    using EvroRia.Utilities.Xml;
    using EvroRia.Utilities;

    /// <summary>
    /// Handler functions for dealing with DITA XHTML structures.
    /// </summary>
    /// <remarks>
    /// Since DITA for some silly reason doesn't use an XHTML DTD, we use a cheat to load real XHTML
    /// documents - download the XHTML DTD, replace any absolute references to remote resources with
    /// relative references to local resources (the entity files and maybe even the whole subset), 
    /// and we're in business.
    /// </remarks>
    public static class DitaHelper {
        /// <summary>
        /// Matches a whole declaration of the form &lt;!ENTITY name CDATA "" &gt;. CDATA is not a
        /// valid keyword in an XML entity declaration, so the parser would reject it. Only the
        /// keyword is removed; the rest of the declaration is kept.
        /// </summary>
        private static readonly Regex EntityBadCData = new Regex(
            @"(?<firstPart><!ENTITY\s\w+\s)CDATA(?<secondPart>\s""""\s*>)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// A load function that assumes no DTD resources are needed...because they're a pain in the butt.
        /// </summary>
        public static XDocument Load(string file) {
            return Load(file, null, null);
        }

        /// <summary>
        /// A load function that assumes no DTD resources are needed...because they're a pain in the butt.
        /// </summary>
        public static XDocument Load(string file, ValidationEventHandler validationEventHandler) {
            return Load(file, null, validationEventHandler);
        }

        /// <summary>
        /// A little worker function since we repeat this same process to convert DITA XHTML to XML.
        /// </summary>
        public static XDocument Load(string file, Func<Uri, Uri> mappingFunction) {
            return Load(file, mappingFunction, null);
        }

        /// <summary>
        /// A little worker function since we repeat this same process to convert DITA XHTML to XML.
        /// </summary>
        public static XDocument Load(string file, Func<Uri, Uri> mappingFunction, ValidationEventHandler validationEventHandler) {
            // A missing file returns null rather than throwing.
            if (File.Exists(file)) {
                using (var reader = new FileStream(file, FileMode.Open, FileAccess.Read)) {
                    using (var textReader = new StreamReader(reader)) {
                        // The whole file is read into a string so the regex can strip bad
                        // declarations before the XML reader sees them.
                        var text = textReader.ReadToEnd();
                        text = EntityBadCData.Replace(text, "${firstPart}${secondPart}");

                        // The DTD must be parsed so that named entities resolve. Every DTD and
                        // entity URI goes through the mapping function, which defaults to
                        // NoDtdMapping.
                        var settings = new XmlReaderSettings {
                            IgnoreComments = true,
                            CheckCharacters = true,
                            DtdProcessing = DtdProcessing.Parse,
                            IgnoreProcessingInstructions = true,
                            NameTable = new NameTable(),
                            ValidationType = ValidationType.None,
                            ConformanceLevel = ConformanceLevel.Document,
                            XmlResolver = new XmlResourceMappedResolver(uri => {
                                return
                                    (mappingFunction == null) ?
                                        NoDtdMapping(uri) :
                                        mappingFunction(uri);
                            })
                        };

                        if (validationEventHandler != null) {
                            settings.ValidationEventHandler += validationEventHandler;
                        }

                        using (var stringReader = new StringReader(text)) {
                            using (var xmlReader = XmlReader.Create(stringReader, settings)) {
                                var document = XDocument.Load(xmlReader);

                                // The handler is detached once loading succeeds; the settings
                                // object is not reused afterwards.
                                if (validationEventHandler != null) {
                                    settings.ValidationEventHandler -= validationEventHandler;
                                }

                                return document;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// map.dtd is handed to NullMapping. Concept and task DTDs are redirected to the embedded
        /// XHTML entity file, so entity references resolve without their remote DTD. Any other URI
        /// passes through unchanged.
        /// </summary>
        public static Uri NoDtdMapping(Uri uri) {
            switch (uri.Segments.Last()) {
                case "map.dtd":
                    return XmlResourceMappedResolver.NullMapping(uri);

                case "concept.dtd":
                case "task.dtd":
                    return
                        new Uri(XmlResourceResolver.MakeEmbeddedResourceAddress(
                            typeof(DitaHelper),
                            "EvroRia.Help.Resources.xhtml-entities.ent"));
            }

            return uri;
        }

        public static Uri CautionsMapping(Uri uri, string cautionsFolder) {
            return CautionsMapping(uri, cautionsFolder, null);
        }

        /// <summary>
        /// Paths under the caution library drive are rebased onto cautionsFolder, keeping the
        /// relative tail. For example, L:\Cautionlib.DITA\sub\c1.xml with folder C:\cautions
        /// becomes C:\cautions\sub\c1.xml. The prefix test ignores case.
        /// </summary>
        public static Uri CautionsMapping(Uri uri, string cautionsFolder, IList<string> referencedCautionFiles) {
            if (uri.LocalPath.StartsWith(@"L:\Cautionlib.DITA\", StringComparison.OrdinalIgnoreCase)) {
                var file =
                    System.IO.Path.Combine(
                        cautionsFolder,
                        uri.LocalPath.Substring(@"L:\Cautionlib.DITA\".Length, uri.LocalPath.Length - @"L:\Cautionlib.DITA\".Length));

                if (referencedCautionFiles != null) {
                    // Each rebased file is recorded once. The Contains check uses exact string
                    // equality, so paths differing only in case are both kept.
                    if (!referencedCautionFiles.Contains(file)) {
                        referencedCautionFiles.Add(file);
                    }
                }

                return new Uri(file);
            }

            // URIs outside the caution library fall back to the DTD mapping.
            return NoDtdMapping(uri);
        }
    }
}
