/*
 * Catches unhandled exceptions from the app domain and from Windows Forms threads and turns each
 * into an incident report. The report is an XML document holding the component groups, the
 * exception serialized as SOAP, and the text captured by the shared console logger. It is saved as
 * a numbered plain file and also gzip-compressed and written encrypted into the upload data
 * folder. The user then sees a message box naming the plain file. Initialize installs the hooks,
 * and exceptions on UI threads also stop the log files and exit the application.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml;

using EvroRia.Interfaces;

namespace EvroRia.CrashHandling
{
    public static class CrashHandler
    {
        #region Constants

        private const string version = "1";

        #endregion Constants

        #region Variables

        /// <summary>
        /// Guards against nested reports: while it is set, ReportException does nothing, so an
        /// exception raised while a report is being built or shown does not start a second one.
        /// </summary>
        private static bool reporting;

        #endregion Variables

        #region Properties

        public static ConsoleLogger ConsoleLogger
        {
            get { return consoleLogger; }
        }

        #endregion Properties
	
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(OnUnhandledException);
            Application.ThreadException +=
                new System.Threading.ThreadExceptionEventHandler(OnThreadException);
        }

        /// <summary>
        /// Writes one Group element with a Name attribute per registered group, and under it one
        /// Component element with Name and Value per entry. The visible flag is not consulted, so
        /// entries added as not visible, such as the user name, are written too.
        /// </summary>
        private static void DumpComponentInformation(XmlDocument doc, XmlElement parentNode)
        {
            foreach (string groupId in ComponentInformationGroups.GlobalInstance.GroupIdentifiers)
            {
                XmlElement groupNode = doc.CreateElement("Group");

                XmlAttribute attrGroup = doc.CreateAttribute("Name");
                attrGroup.Value = groupId;
                groupNode.Attributes.Append(attrGroup);

                IComponentInformation group = ComponentInformationGroups.GlobalInstance.GetGroupInformation(groupId);

                foreach (string compId in group.Identifiers)
                {
                    XmlElement compNode = doc.CreateElement("Component");

                    XmlAttribute attrComp = doc.CreateAttribute("Name");
                    attrComp.Value = compId;
                    compNode.Attributes.Append(attrComp);

                    XmlAttribute attrValue = doc.CreateAttribute("Value");
                    attrValue.Value = group.GetValue(compId);
                    compNode.Attributes.Append(attrValue);

                    groupNode.AppendChild(compNode);
                }

                parentNode.AppendChild(groupNode);
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Unlike the UI-thread path, this one neither stops the log files nor calls
            // Application.Exit. The as cast yields null when ExceptionObject is not an Exception.
            ReportException(e.ExceptionObject as Exception);
        }

        private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            ReportExceptionAndTerminate(e.Exception);
        }
	
        /// <summary>
        /// Stops the log files only when every link of the manager chain is non-null and logging is
        /// active. A failure is written to the trace, and a failure of that write is swallowed as
        /// well, so FinalizeLog itself does not throw.
        /// </summary>
        private static void FinalizeLog()
        {
            try
            {
                // This is to finalize log files when terminating the program gracefully
                if (Common.SapiManager.GlobalInstance != null
                    && Common.SapiManager.GlobalInstance.Sapi != null
                    && Common.SapiManager.GlobalInstance.Sapi.LogFiles != null
                    && Common.SapiManager.GlobalInstance.Sapi.LogFiles.Logging)
                {
                    Common.SapiManager.GlobalInstance.Sapi.LogFiles.StopLog();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    Trace.WriteLine("Exception occurred when finalizing log file: " + ex.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Log files are stopped before the report is written. ReportException blocks on its
        /// message box, so the application exits only after the user dismisses it.
        /// </summary>
        public static void ReportExceptionAndTerminate(Exception exception)
        {
            FinalizeLog();
            ReportException(exception);
            Application.Exit();
        }

        private static void ReportException(Exception exception)
        {
            string fileName = string.Empty;

            try
            {
                if (!reporting)
                {
                    reporting = true;

                    // Compute filename
                    string baseName = System.IO.Path.Combine(Common.Directories.IncidentReports,
                        "Incident Report");

                    int count;
                    // Takes the first unused number: with Incident Report1 and Incident Report2
                    // present, the loop stops at 3.
                    for (count = 1; count < int.MaxValue; count++)
                    {
                        fileName = baseName + count.ToString(CultureInfo.InvariantCulture)
                        + ".IncidentReport";

                        if (!System.IO.File.Exists(fileName))
                            break;
                    }

                    // Dump the report
                    XmlDocument xmlFile = CreateExceptionReport(exception);
                    Common.FileManagement.EnsureWritePossible(fileName);
                    xmlFile.Save(fileName);
                    
                    // Compress and encrypt the xml file
                    string incidentReportPath = System.IO.Path.Combine(
                        Common.Directories.DrumrollUploadData,
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_System_System.IncidentReport",
                        DateTime.Now.ToString("yyyyMMddHHmmssfff", System.Globalization.CultureInfo.InvariantCulture)));

                    using (System.IO.MemoryStream xmlFileStream = new System.IO.MemoryStream())
                    {
                        xmlFile.Save(xmlFileStream);

                        using (System.IO.MemoryStream compressedStream = new System.IO.MemoryStream())
                        {
                            using (System.IO.Compression.GZipStream zipStream = new System.IO.Compression.GZipStream(compressedStream, System.IO.Compression.CompressionMode.Compress))
                            {
                                // GetBuffer returns the whole internal array, which can be longer
                                // than the data, so the count is bounded by Length.
                                zipStream.Write(xmlFileStream.GetBuffer(), 0, (int)(xmlFileStream.Length));
                            }

                            // The zip stream is already disposed here, which writes its final
                            // block, so ToArray sees the complete compressed data. ToArray still
                            // works on the closed MemoryStream.
                            string encrytedFilename = Security.Cryptography.FileEncryptionProvider.EncryptFileName(incidentReportPath);
                            Common.FileManagement.EnsureWritePossible(encrytedFilename);
                            Security.Cryptography.FileEncryptionProvider.WriteEncryptedFile(compressedStream.ToArray(), encrytedFilename, true);
                        }
                    }

                    // The message shows only the innermost exception's text, found by following
                    // InnerException to the end of the chain. The full chain is in the saved
                    // report.
                    Exception ex = exception;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
        
                    string msg = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        Properties.Resources.CrashHandlerMessageFormat_UnexpectedEvent, Common.ApplicationInformation.ProductName,
                        fileName, ex.Message);

                    MessageBox.Show(msg, Common.ApplicationInformation.ProductName, 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    reporting = false;
                }
            }
            catch (Exception ex)
            {
                // If building, saving or showing the report fails, the user gets the file name
                // reached so far and the full exception text. The file name is empty if naming had
                // not started.
                string msg = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    Properties.Resources.CrashHandlerMessageFormat_ErrorCreatingReport, fileName, ex.ToString());
                MessageBox.Show(msg, Common.ApplicationInformation.ProductName, 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds a Report root with a Version attribute and three children in fixed order:
        /// Components, Exception and ConsoleOutput. It reads the global component groups and the
        /// shared console logger.
        /// </summary>
        public static XmlDocument CreateExceptionReport(Exception ex)
        {
            XmlDocument doc = new XmlDocument();
            
            XmlElement root = doc.CreateElement("Report");
            XmlElement components = doc.CreateElement("Components");
            XmlElement trace = doc.CreateElement("Exception");
            XmlElement consoleOutput = doc.CreateElement("ConsoleOutput");

            XmlAttribute att = doc.CreateAttribute("Version");
            att.Value = version;
            root.Attributes.Append(att);

            DumpComponentInformation(doc, components);
            trace.AppendChild(SoapFormat(ex, doc));
            // Holds everything the logger still keeps, which is at most its last two buffers.
            consoleOutput.InnerText = consoleLogger.ToString();

            root.AppendChild(components);
            root.AppendChild(trace);
            root.AppendChild(consoleOutput);

            doc.AppendChild(root);

            return doc;
        }

        /// <summary>
        /// Serializes the object with the SOAP formatter into a separate document, then selects the
        /// envelope's Body through a namespace manager that maps the SOAP-ENV prefix. The Body has
        /// to be imported into doc, because a node from one XmlDocument cannot be appended to
        /// another. The true flag copies its whole subtree.
        /// </summary>
        private static XmlNode SoapFormat(object ex, XmlDocument doc)
        {
            SoapFormatter formatter = new SoapFormatter();
            XmlDocument xmlDoc = new XmlDocument();

            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, ex);
                stream.Seek(0, SeekOrigin.Begin);
                xmlDoc.Load(stream);
            }

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");

            return doc.ImportNode(xmlDoc.SelectSingleNode("/SOAP-ENV:Envelope/SOAP-ENV:Body", nsmgr), true);
        }

        #region Fields

        /// <summary>
        /// One logger for the whole process: status messages that pass the trace filter are written
        /// to it, and every report copies its text.
        /// </summary>
        private static ConsoleLogger consoleLogger = new ConsoleLogger();

        #endregion Fields
    }
}
