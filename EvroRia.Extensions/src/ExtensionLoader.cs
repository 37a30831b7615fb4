using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using EvroRia.Common;
using EvroRia.Security.Cryptography;
using EvroRia.Text.HexEncoding;

namespace EvroRia.Extensions
{
    /// <summary>
    /// Loads the source of an extension (such as code broker or extension library).
    /// </summary>
    public abstract class ExtensionLoader
    {
        /// <summary>
        /// Interpret the meta data for the extension loader.
        /// </summary>
        /// <param name="fullPath">The absolute path for the extension.</param>
        protected abstract void Load(string fullPath);

        /// <summary>
        /// The version of the file.
        /// </summary>
        public int Version
        {
            get;
            private set;
        }

        public IEnumerable<string> References
        {
            get;
            private set;
        }

        public string Source
        {
            get;
            private set;
        }

        public string FullPath
        {
            get;
            private set;
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(FullPath); }
        }

        private XElement MetaDataElement
        {
            get
            {
                return new XElement("ExtensionLibrary",
                    new XElement("FileInfo", new XElement("Version", Version)),
                    new XElement("References", from r in References select new XElement("Reference", r)));
            }
        }

        /// <summary>
        /// Creates an extension loader that can load files differently depending on its file extension.
        /// </summary>
        /// <param name="pathToExtension">The absolute path to the extension to be loaded.</param>
        /// <returns>A new loader for the given extension type, or null if the extension cannot be loaded.</returns>
        public static ExtensionLoader Create(string pathToExtension)
        {
            // audit assembly
            StrongNameValidator.CheckClientStrongName();

            // build instance
            ExtensionLoader instance = null;
            // Upper-casing the path makes the match case-insensitive, e.g. "Tool.Cs" gives ".CS".
            // Any other extension returns null without loading.
            switch (Path.GetExtension(pathToExtension.ToUpperInvariant()))
            {
                case ".CS":
                    instance = new SourceExtensionLoader();
                    break;
                case ".EXTENSION":
                    instance = new EncryptedExtensionLoader();
                    break;
            }

            // load extension
            if (instance != null)
                instance.Load(pathToExtension);

            // return instance
            return instance;
        }

        /// <summary>
        /// Writes the proprietary .extension file format for faster iterations.
        /// </summary>
        public void WriteExtension()
        {
            // determine proprietary .extension output file name
            string outPath = Path.ChangeExtension(FullPath, ".extension");

            // compile code to make sure it compiles
            using (CodeDomProvider codeProvider = ExtensionLibrary.CreateCompiler())
            {
                // Compiled in memory only to prove the source compiles; the assembly is not kept.
                CompilerParameters parameters = new CompilerParameters();
                parameters.GenerateInMemory = true;
                parameters.GenerateExecutable = false;
                parameters.IncludeDebugInformation = false;
                parameters.ReferencedAssemblies.AddRange(References.ToArray());

                // set current directory same as executing assembly so that relative assembly paths work properly
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));

                // compile code
                CompilerResults results = codeProvider.CompileAssemblyFromFile(parameters, FullPath);

                // reset working directory again
                Directory.SetCurrentDirectory(Path.GetDirectoryName(FullPath));

                // check compiler results
                if (!results.Errors.HasErrors)
                {
                    // increment version
                    Version = Version + 1;

                    // create combined xml document
                    XElement metaDataElement = MetaDataElement;
                    // The source is stored as hex of its UTF-8 bytes, so any characters in it
                    // survive inside the XML.
                    metaDataElement.Add(new XElement("Source", HexEncoder.EncodeHex(Encoding.UTF8.GetBytes(Source))));

                    // write encrypted XML data
                    FileEncryptionProvider.WriteEncryptedFile(Encoding.UTF8.GetBytes(metaDataElement.ToString()), outPath, true);
                }
                else
                {
                    StringBuilder compilerErrorMessage = new StringBuilder();
                    foreach (CompilerError error in results.Errors)
                        compilerErrorMessage.Append(error.ToString() + Environment.NewLine);

                    throw new InvalidOperationException(compilerErrorMessage.ToString());
                }
            }
        }

        /// <summary>
        /// Writes the source code back to a source file.
        /// </summary>
        public string WriteSource()
        {
            // determine out path
            string outPath = Path.ChangeExtension(FullPath, ".cs");
            
            // write comments to source file
            using (TextWriter writer = new StreamWriter(outPath, false))
            {
                // Writes the metadata as a // comment header, then the code. Leading // lines of
                // Source are dropped, so only the regenerated header precedes the code.
                writer.WriteLine(ConvertXmlToCommentString(MetaDataElement));
                writer.WriteLine(SplitCommentedXmlFromSource(Source)[1]);
            }

            return outPath;
        }

        /// <summary>
        /// The prefix is "//" with no space, matching the Substring(2) used when reading the header
        /// back.
        /// </summary>
        private static string ConvertXmlToCommentString(XElement root)
        {
            StringBuilder commentBlob = new StringBuilder();
            using (StringReader reader = new StringReader(root.ToString()))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                    commentBlob.AppendLine("//" + line);
            }

            return commentBlob.ToString();
        }

        /// <summary>
        /// Split the commented XML from the rest of the source.
        /// </summary>
        /// <param name="source">The source code to be split.</param>
        /// <returns>
        /// Array of two strings, where index 0 is the XML and index 1 is the rest of the source after the comments
        /// have been removed.
        /// </returns>
        protected static string[] SplitCommentedXmlFromSource(string source)
        {
            // Leading // lines are joined without newlines into the XML, blank lines are skipped,
            // and the first other line ends the header. Example: "//<A>", "", "//</A>", "using X;"
            // gives "<A></A>" and "using X;" plus the rest. If every line is a comment, line is
            // null and index 1 is just a newline.
            StringBuilder xmlBlob = new StringBuilder();
            using (StringReader reader = new StringReader(source))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("//", StringComparison.Ordinal))
                        xmlBlob.Append(line.Substring(2));
                    else if (!String.IsNullOrEmpty(line))
                        break;
                }

                return new string[] { xmlBlob.ToString(), line + Environment.NewLine + reader.ReadToEnd() };
            }
        }

        /// <summary>
        /// Parses an XContainer object for the ExtensionLoader standard meta data element that provides the information
        /// about the packed extension.
        /// </summary>
        /// <param name="metadataElement">The meta data for the file.</param>
        protected void ParseMetadataElement(XContainer metadataElement)
        {
            // Defaults to 1 when FileInfo or Version is absent. A missing References element
            // throws, because Element returns null.
            Version = 1;
            XElement versionElement = metadataElement.Element("FileInfo");
            if (versionElement != null)
            {
                XElement innerVersionElement = versionElement.Element("Version");
                if (innerVersionElement != null)
                    Version = Int32.Parse(innerVersionElement.Value, CultureInfo.InvariantCulture);
            }
            // References is a deferred query over the parsed elements, evaluated again on each
            // enumeration.
            References = metadataElement.Element("References").Elements("Reference").Select(x => x.Value);
        }

        private sealed class SourceExtensionLoader : ExtensionLoader
        {
            protected override void Load(string fullPath)
            {
                FullPath = fullPath;

                // split source into xml part and non-xml part
                string[] xmlAndSource = SplitCommentedXmlFromSource(File.ReadAllText(FullPath));

                // get xml sub-tree
                using (StringReader xmlReader = new StringReader(xmlAndSource[0]))
                    ParseMetadataElement(XDocument.Load(xmlReader).Root);

                // get rest of source
                Source = xmlAndSource[1];
            }
        }

        private sealed class EncryptedExtensionLoader : ExtensionLoader
        {
            protected override void Load(string fullPath)
            {
                FullPath = fullPath;

                // read data
                using (MemoryStream bytes = new MemoryStream(FileEncryptionProvider.ReadEncryptedFile(FullPath, true)))
                {
                    using (XmlTextReader xmlReader = new XmlTextReader(bytes))
                    {
                        // A document containing a DTD makes loading throw.
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;

                        // read xml
                        XElement root = XDocument.Load(xmlReader).Root;
                        ParseMetadataElement(root);

                        // read source
                        using (MemoryStream sourceReader = new MemoryStream(HexEncoder.DecodeHex(root.Element("Source").Value)))
                        {
                            // Encoding is detected from a byte-order mark if present, otherwise
                            // UTF-8, which matches the UTF-8 bytes written by WriteExtension.
                            using (StreamReader sourceCodeReader = new StreamReader(sourceReader, true))
                                Source = sourceCodeReader.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
