/*
 * Builds an XML troubleshooting report in memory and writes it out. The constructor fixes two
 * output paths from a timestamp and the active channels, then creates the DrumrollFile root. It
 * fills the root with header statements, ECU description data versions, and per-channel ECU
 * information and fault codes. Callers then add or reuse top-level statements through AddStatement
 * and GetStatement and fill them through ReporterNode, which builds elements and attributes
 * through this class's document. Validate checks the document against an embedded schema and
 * reports problems as warnings. Save writes a plain XML copy and a compressed, encrypted copy for
 * later upload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

using EvroRia.Adr.Properties;
using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.Net;
using EvroRia.Security.Cryptography;
using EvroRia.UnitConversion;
using Microsoft.Win32;
using SapiLayer1;

namespace EvroRia.Adr
{
    public sealed class Reporter
    {
        private XmlDocument document;
        private string userReportName;
        private string uploadReportName;
        
        public IXPathNavigable XPathNavigable
        {
            get { return document.CreateNavigator(); }
        }

        private XmlNode RootNode
        {
            get { return document.DocumentElement; }
        }

        private static DateTimeFormatInfo isoFormat = null;
        /// <summary>
        /// Formats the local time as 17 digits, year down to milliseconds, with no separators. The
        /// format info is built on first use and then reused.
        /// </summary>
        public static string CurrentTime
        {
            get
            {
                if (isoFormat == null)
                {
                    isoFormat = new DateTimeFormatInfo();
                    isoFormat.FullDateTimePattern = "yyyyMMddHHmmssfff";
                }
                return DateTime.Now.ToString("F", isoFormat);
            }
        }

        internal Reporter(Mediator mediator)
        {
            // Each report name comes from the current time and the active channels. The user copy
            // goes under the troubleshooting reports directory and the upload copy under the
            // upload data directory.
            userReportName = System.IO.Path.Combine(Directories.TroubleshootingReports, EvroRia.Net.Utility.GetReportName(CurrentTime, ConnectionManager.GlobalInstance.ActiveChannels));
            uploadReportName = System.IO.Path.Combine(Directories.DrumrollUploadData, EvroRia.Net.Utility.GetReportName(CurrentTime, ConnectionManager.GlobalInstance.ActiveChannels));
            // Publishes the user report path on the current log file information.
            SapiManager.GlobalInstance.CurrentLogFileInformation.TroubleshootingReportFilePath = userReportName;

            document = new XmlDocument();
            // Every statement added later becomes a direct child of this root.
            XmlNode newDocument = document.CreateNode(XmlNodeType.Element, "DrumrollFile", string.Empty);
            document.AppendChild(newDocument);

            // Create one element for each required statement.

            ReporterNode name = AddStatement("AdfName");
            name.AddValue(mediator.Name);
            ReporterNode description = AddStatement("Description");
            description.AddValue(mediator.Description);
            ReporterNode identifier = AddStatement("Identifier");
            identifier.AddValue(mediator.Identifier);
            ReporterNode guid = AddStatement("Guid");
            guid.AddValue(mediator.Parser.Guid);
            ReporterNode adfVersion = AddStatement("AdfVersion");
            adfVersion.AddValue(mediator.AdfVersion);
            ReporterNode toolVersion = AddStatement("ToolVersion");
            toolVersion.AddValue(EvroRia.Common.ApplicationInformation.Version);
            ReporterNode author = AddStatement("Author");
            author.AddValue(mediator.Parser.AuthorName);
            ReporterNode date = AddStatement("Date");
            date.AddValue(DateTime.Now.Date.ToLongDateString());
            ReporterNode result = AddStatement("Result");
            // Result starts as InProgress. GetStatement returns this same node for later updates,
            // because it picks the first child with that name.
            result.AddValue("InProgress");

            // These calls read ECUs, channels and faults at construction time, so SAPI and the
            // connection manager must already be in place.
            AddCbfInformation();
            AddChannels();
        }

        /// <summary>
        /// Throws only when the schema resource is missing. Schema read errors and validation
        /// findings go to ValidationEventHandler as warnings and do not stop the call.
        /// </summary>
        public void Validate()
        {
            Stream schemaStream = ManageResources.GetResourceStream("AdrReport.xsd");
            if (schemaStream == null)
            {
                throw new InvalidDataException("Cannot get resource AdrReport.xsd"); ;
            }
            XmlSchema schema = XmlSchema.Read(schemaStream, ValidationEventHandler);

            if (schema != null)
            {
                document.Schemas.Add(schema);
                document.Validate(ValidationEventHandler);
            }
            else
            {
                // A schema that could not be read is reported as a warning, and the document is
                // left unvalidated.
                StatusMessageBox.Report(null, String.Format(CultureInfo.CurrentCulture, Resources.Reporter_FormatSchemaNotFound, "AdrReport.xsd"), StatusMessageType.Warning);
            }
        }

        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            StatusMessageBox.Report(null, e.Message, StatusMessageType.Warning);
        }

        /// <summary>
        /// Writes the readable report first, then builds the upload copy entirely in memory before
        /// encrypting it to disk.
        /// </summary>
        public void Save()
        {
            FileManagement.EnsureWritePossible(userReportName);
            document.Save(userReportName);

            // Create a compressed encrypted file for upload. The file will not be transmitted
            // at this time however.

            MemoryStream output = new MemoryStream();
            document.Save(output);

            MemoryStream encryptedReport = new MemoryStream();
            GZipStream gzipStream = new GZipStream(encryptedReport, CompressionMode.Compress);
            // GetBuffer can be longer than the data, so only Length bytes are compressed.
            gzipStream.Write(output.GetBuffer(), 0, (int)output.Length);           
            // Closing the gzip stream flushes the compressed data and its trailer into
            // encryptedReport. ToArray still works on the closed MemoryStream.
            gzipStream.Close();

            // The upload file name is itself encrypted, and that encrypted name is the path
            // written to.
            string encryptedUploadReportFileName = FileEncryptionProvider.EncryptFileName(uploadReportName);
            FileManagement.EnsureWritePossible(encryptedUploadReportFileName);
            FileEncryptionProvider.WriteEncryptedFile(encryptedReport.ToArray(), encryptedUploadReportFileName, true);
        }
        
        /// <summary>
        /// Always appends a new child to the root, so calling this twice with one name gives two
        /// sibling elements.
        /// </summary>
        public ReporterNode AddStatement(string statementName)
        {
            XmlNode node = document.CreateElement(statementName);
            RootNode.AppendChild(node);
            return new ReporterNode(this, node);
        }
        
        /// <summary>
        /// Finds the first root child with this name, for example ./Result[1], and creates it only
        /// when none exists, so repeated calls share one node.
        /// </summary>
        public ReporterNode GetStatement(string statementName)
        {
            string xpath = string.Format(CultureInfo.InvariantCulture, "./{0}[1]", statementName);
            XmlNode node = RootNode.SelectSingleNode(xpath);
            if (node == null)
            {
                return AddStatement(statementName);
            }
            return new ReporterNode(this, node);
        }

        /// <summary>
        /// Creates the element in this document, so it can be appended to parentNode without a
        /// cross-document error.
        /// </summary>
        internal XmlNode CreateElement(XmlNode parentNode, string elementName)
        {
            XmlNode element = document.CreateElement(elementName);
            parentNode.AppendChild(element);
            return element;
        }

        /// <summary>
        /// The attribute is only created, not attached; the caller adds it to a node.
        /// </summary>
        internal XmlAttribute CreateAttribute(string attributeName)
        {
            return document.CreateAttribute(attributeName);
        }

        public static ReporterNode CreateElementForInstrument(string elementName, ReporterNode node, EvroRia.Common.DataItem dataItem)
        {
            return CreateElementForQualifier(elementName, node, dataItem.Qualifier.Name, dataItem.Name, dataItem.Qualifier.Ecu);
        }

        /// <summary>
        /// Adds a child element to node with qualifier, name and ecu attributes, and returns that
        /// child for further content.
        /// </summary>
        public static ReporterNode CreateElementForQualifier(string elementName, ReporterNode node, string qualifier, string name, string ecu)
        {
            ReporterNode instrNode = node.AddElement(elementName);

            instrNode.AddAttribute("qualifier", qualifier);
            instrNode.AddAttribute("name", name);
            instrNode.AddAttribute("ecu", ecu);
            return instrNode;
        }

        /// <summary>
        /// Writes one Code element holding the spn and fmi values as attributes.
        /// </summary>
        internal static void ReporterAddCodes(ReporterNode node, Code code)
        {
            ReporterNode faultCode = node.AddElement("Code");

            faultCode.AddAttribute("spn", code.Spn);
            faultCode.AddAttribute("fmi", code.Fmi);
        }

        /// <summary>
        /// Adds the CBF file version to the troubleshooting report.
        /// </summary>

        private void AddCbfInformation()
        {
            ReporterNode cbfRoot = AddStatement("CBFVersions");
            Sapi sapi = SapiManager.GlobalInstance.Sapi;
            if (sapi != null)
            {
                // Writes one CBF element per ECU listed by SAPI. Without SAPI, the CBFVersions
                // element stays empty.
                foreach (Ecu ecu in sapi.Ecus)
                {
                    ReporterNode cbf = cbfRoot.AddElement("CBF");
                    cbf.AddAttribute("ecu", ecu.Name);
                    cbf.AddAttribute("version", ecu.DescriptionDataVersion);
                }
            }
        }

        /// <summary>
        /// Adds the ECU information for each channel connected.
        /// </summary>
        
        private void AddChannels()
        {
            ReporterNode channels = AddStatement("Channels");

            // Add connected channel information to the troubleshooting report.

            foreach (Channel channel in ConnectionManager.GlobalInstance.ActiveChannels)
            {
                ReporterNode channelNode = channels.AddElement("Channel");

                // Add ECU name and diagnostic variant.

                channelNode.AddElement("EcuName", channel.Ecu.Name);
                channelNode.AddElement("EcuVariant", channel.DiagnosisVariant.Name);

                // Add ECU info qualifiers.

                ReporterNode ecuInfosNode = channelNode.AddElement("EcuInfos");
                // Every EcuInfo qualifier gets an element, but a value is written into it only
                // when the value is non-empty.
                foreach (EcuInfo ecuInfo in channel.EcuInfos)
                {
                    ReporterNode ecuInfoNode = ecuInfosNode.AddElement("EcuInfo");
                    ecuInfoNode.AddAttribute("Qualifier", ecuInfo.Qualifier);

                    // If the value is null do not add the element.

                    if (!String.IsNullOrEmpty(ecuInfo.Value))
                    {
                        EcuInfoDataItem item = new EcuInfoDataItem(ecuInfo, new Qualifier(QualifierTypes.EcuInformation, channel.Ecu.Name, ecuInfo.Qualifier));
                        string value;
                        // Without units, the raw ECU info text is used. With units, the data
                        // item's formatted value is followed by a space and the unit, so 12.5 and
                        // V give 12.5 V.
                        if (String.IsNullOrEmpty(item.Units))
                        {
                            value = ecuInfo.Value;
                        }
                        else
                        {
                            value = ((DataItem)item).ValueAsString(item.Value) + " " + item.Units;
                        }
                        ecuInfoNode.AddValue(value);
                    }
                }

                // Add faults for this ECU.

                ReporterNode faultcodesNode = channelNode.AddElement("FaultCodes");
                AddFaultCodes(channel, faultcodesNode);
            }
        }

        /// <summary>
        /// Adds the detected faults on the vehicle to the troubleshooting report.
        /// </summary>
        /// <param name="channel">The connection.</param>
        /// <param name="faultnodes">The node to add the fault codes to.</param>

        private static void AddFaultCodes(Channel channel, ReporterNode faultnodes)
        {
            foreach (SapiLayer1.FaultCode fault in channel.FaultCodes)
            {
                    // The incidents are copied under a lock on the collection, so the loop below
                    // walks a snapshot that incidents added meanwhile do not affect.
                    FaultCodeIncident[] incidents = new FaultCodeIncident[fault.FaultCodeIncidents.Count];
                    lock (fault.FaultCodeIncidents)
                    {
                        fault.FaultCodeIncidents.CopyTo(incidents, 0);
                    }
                
                    foreach (FaultCodeIncident incident in incidents)
                    {
                        ReporterNode faultcodenode = faultnodes.AddElement("FaultCode");
                        // One FaultCode element is written per incident, so a code with several
                        // incidents appears several times.
                        faultcodenode.AddAttribute("Code", fault.Code);
                        faultcodenode.AddElement("MIL", incident.Mil.ToString());
                        faultcodenode.AddElement("Stored", incident.Stored.ToString());
                        faultcodenode.AddElement("Active", incident.Active.ToString());

                        // Add environment datas for this fault.

                        ReporterNode environmentdatas = faultcodenode.AddElement("EnvironmentDatas");
                        foreach (EnvironmentData environmentData in incident.EnvironmentDatas)
                        {
                            ReporterNode environmentdata = environmentdatas.AddElement("EnvironmentData");
                            environmentdata.AddAttribute("Qualifier", environmentData.Qualifier);
                            environmentdata.AddAttribute("Name", environmentData.Name);
                            environmentdata.AddAttribute("Units", environmentData.Units);
                            // Qualifier, name and units are always written; the value text is
                            // written only when a value exists.
                            if (environmentData.Value != null)
                            {
                                environmentdata.AddValue(environmentData.Value.ToString());
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// Can be called more than once. GetStatement reuses the existing MemberInformation and
        /// Address nodes, and Address is emptied before refilling so its children are not
        /// duplicated.
        /// </summary>
        public void AddMemberInformation(string memberId)
        {
            ReporterNode memberInformation = GetStatement("MemberInformation");
            memberInformation.AddAttribute("id", memberId);

            ReporterNode addressNode = GetStatement("Address");
            addressNode.RemoveChildren();

            // Each registry value that is present becomes a child of Address named after the
            // value; missing values are skipped.
            AddRegKeyValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EvroRia\Shared\Fleet Information", "Name", addressNode);
            AddRegKeyValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EvroRia\Shared\Fleet Information", "Phone", addressNode);
            AddRegKeyValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EvroRia\Shared\Fleet Information", "Street", addressNode);
            AddRegKeyValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EvroRia\Shared\Fleet Information", "City", addressNode);
            AddRegKeyValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EvroRia\Shared\Fleet Information", "State", addressNode);
            AddRegKeyValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\EvroRia\Shared\Fleet Information", "Zip", addressNode);
        }

        private static void AddRegKeyValue(string parentKey, string keyName, ReporterNode node)
        {
            // Registry.GetValue returns the given default, null, when the value is absent, and
            // also returns null when the key does not exist.
            string value = (string)Registry.GetValue(parentKey, keyName, null);
            if (value != null)
            {
                node.AddElement(keyName, value);
            }
        }
    }

}
