using EvroRia.Interfaces;
using System;
using System.Collections.Generic;

namespace EvroRia.Common
{
    /// <summary>
    /// The files of the current session, as SapiManager.CurrentLogFileInformation shows them in the
    /// component information (the crash report's Dependent Files group): the log file of the
    /// recording, the trace log and the troubleshooting report. The owners set the paths.
    /// </summary>
    public sealed class LogFileInformation : IComponentInformation
    {
        private string logFilePath = string.Empty;
        private string traceLogFilePath = string.Empty;
        private string troubleshootingReportFilePath = string.Empty;

        #region Paths

        /// <summary>
        /// Gets or sets the log file being recorded (set by SapiManager when a recording starts).
        /// </summary>
        public string LogFilePath
        {
            get { return logFilePath; }
            set { logFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the trace log file (set by TraceLogManager; empty once tracing stops).
        /// </summary>
        public string TraceLogFilePath
        {
            get { return traceLogFilePath; }
            set { traceLogFilePath = value; }
        }

        /// <summary>
        /// Gets or sets the last troubleshooting report written.
        /// </summary>
        public string TroubleshootingReportFilePath
        {
            get { return troubleshootingReportFilePath; }
            set { troubleshootingReportFilePath = value; }
        }

        #endregion

        #region IComponentInformation

        /// <summary>
        /// The paths are set through the properties above; adding or updating entries is refused
        /// with NotImplementedException.
        /// </summary>
        void IComponentInformation.Add(string uniqueId, string name, string value, bool visible)
        {
            throw new NotImplementedException("Object is read only");
        }

        void IComponentInformation.UpdateValue(string uniqueId, string value, bool visible)
        {
            throw new NotImplementedException("Object is read only");
        }

        #endregion

        #region IInformation

        /// <summary>
        /// Gets the list of available identifiers.
        /// </summary>
        public IEnumerable<string> Identifiers
        {
            get
            {
                // GetName, GetValue and GetVisible throw InvalidOperationException for any other id.
                return new string[] { Components.InfoLogFile, Components.InfoTraceFile, Components.InfoTroubleshootingReportFile };
            }
        }

        /// <summary>
        /// Gets the name of the specified id.
        /// </summary>
        public string GetName(string uniqueId)
        {
            if (uniqueId == Components.InfoLogFile)
            {
                return Properties.Resources.ComponentInfo_LogFile;
            }
            else if (uniqueId == Components.InfoTraceFile)
            {
                return Properties.Resources.ComponentInfo_TraceFile;
            }
            else if (uniqueId == Components.InfoTroubleshootingReportFile)
            {
                return Properties.Resources.ComponentInfo_TroubleshootingReportFile;
            }
            else
            {
                throw new InvalidOperationException("Unknown id");
            }
        }

        /// <summary>
        /// Gets the path held for the specified id (empty when none is set).
        /// </summary>
        public string GetValue(string uniqueId)
        {
            if (uniqueId == Components.InfoLogFile)
            {
                return logFilePath;
            }
            else if (uniqueId == Components.InfoTraceFile)
            {
                return traceLogFilePath;
            }
            else if (uniqueId == Components.InfoTroubleshootingReportFile)
            {
                return troubleshootingReportFilePath;
            }
            else
            {
                throw new InvalidOperationException("Unknown id");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified id is visible to the UI; every known id is.
        /// </summary>
        public bool GetVisible(string uniqueId)
        {
            if (uniqueId == Components.InfoLogFile
                || uniqueId == Components.InfoTraceFile
                || uniqueId == Components.InfoTroubleshootingReportFile)
            {
                return true;
            }
            else
            {
                throw new InvalidOperationException("Unknown name");
            }
        }

        /// <summary>
        /// This group offers no commands.
        /// </summary>
        public IList<ICommand> Command
        {
            get { return null; }
        }

        #endregion
    }
}
