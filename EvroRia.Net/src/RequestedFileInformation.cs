using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace EvroRia.Net
{
    /// <summary>
    /// Handles information required both for the client request to the remote dealer
    /// and to process that request on the client server providing the information.
    /// </summary>
    internal class RequestedFileInformation
    {
        /// <summary>
        /// Half-width of the search window around the timestamp in the reference name. A log time
        /// of 12:00:30 matches files from 12:00:20 to 12:00:40.
        /// </summary>
        const int LogTimeBoundaryExpansion = 10 /* seconds */;
        /// <summary>
        /// This directory listing is shared by all instances. It is reused while requests carry the
        /// same request time and rebuilt when that time changes.
        /// </summary>
        static DateTime logFilesUpdateTime = DateTime.MinValue;
        static string[] logFiles = null;
        /// <summary>
        /// Compared in bytes as MaxSize * 1024, so the default 4096 KB gives 4,194,304 bytes.
        /// </summary>
        static int maxSize = 4096; // KB

        /// <summary>
        /// Maximum size of request file
        /// </summary>
        /// <remarks>
        /// This is set by the server based on configuration data; 
        /// client's request is ignored
        /// </remarks>
        public static int MaxSize
        {
            get
            {
                return RequestedFileInformation.maxSize;
            }
            set
            {
                RequestedFileInformation.maxSize = value;
            }
        }
        private string pathName;

        /// <summary>
        /// Device type for request
        /// </summary>
        public string Engine { get; private set; }
        /// <summary>
        /// Vehicle ID for request
        /// </summary>
        public string Vehicle { get; private set; }
        /// <summary>
        /// Requested type of file
        /// </summary>
        public RequestedType Type { get; private set; }
        /// <summary>
        /// Reference text for request
        /// </summary>
        public string RefText { get; private set; }
        /// <summary>
        /// Processing status
        /// </summary>
        public RequestedFileStatus Status { get; private set; }

        /// <summary>
        /// Failure status code
        /// </summary>
        public string StatusCode
        {
            get
            {
                switch (Status)
                {
                    case RequestedFileStatus.Ok:
                        return "OK";
                    case RequestedFileStatus.ExceedsSize:
                        return "E601"; // Log datei größer als die maximalzulässige Größe
                    case RequestedFileStatus.NotFound:
                        return "E600"; // keine Log Datei vorhanden
                    case RequestedFileStatus.RefTextInvalid:
                        return "E603"; // die Referenz ist in diesem Fall nicht gültig 
                    case RequestedFileStatus.RequestedTypeUnknown:
                        return "E602"; // der enthaltene Datei Typ ist unbekannt
                    case RequestedFileStatus.InUse:
                        return "E604"; // die zu versendende Datei ist im Zugriff 
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// File path name; not serialized
        /// </summary>
        public string PathName
        {
            get
            {
                return this.pathName;
            }
            private set
            {
                this.pathName = value;
                // Assigning a path is the only way Status becomes Ok. FileInfo.Length throws if
                // the file does not exist. The size check is strict, so at the default limit a
                // file of exactly 4,194,304 bytes is ExceedsSize. Assigning null leaves Status as
                // it was.
                if (this.pathName != null)
                {
                    var fileInfo = new FileInfo(this.pathName);
                    if (fileInfo.Length < RequestedFileInformation.MaxSize * 1024)
                    {
                        this.Status = RequestedFileStatus.Ok;
                    }
                    else
                    {
                        this.Status = RequestedFileStatus.ExceedsSize;
                    }
                }
            }
        }

        /// <summary>
        /// Construct from a node
        /// </summary>
        /// <param name="node"></param>
        internal RequestedFileInformation(XmlNode node)
        {
            // Every attribute is required and a missing one throws. The type name is parsed
            // ignoring case, and an unknown name throws here rather than yielding
            // RequestedTypeUnknown.
            this.Engine = node.Attributes["engine"].Value;
            this.Vehicle = node.Attributes["vehicle"].Value;
            this.Type = (RequestedType)Enum.Parse(typeof(RequestedType), node.Attributes["type"].Value, true);
            this.RefText = node.Attributes["reftext"].Value;
        }

        internal RequestedFileInformation(string engine, string vehicle, RequestedType type, string reftext)
        {
            this.Engine = engine;
            this.Vehicle = vehicle;
            this.RefText = reftext;
            this.Type = type;
        }

        /// <summary>
        /// Serialize in node within contact request
        /// </summary>
        /// <param name="node"></param>
        internal void Write(XmlNode node)
        {
            Utility.CreateAttribute(node, "engine", this.Engine);
            Utility.CreateAttribute(node, "vehicle", this.Vehicle);
            Utility.CreateAttribute(node, "type", this.Type.ToString());
            Utility.CreateAttribute(node, "reftext", this.RefText);
        }

        /// <summary>
        /// The separator is appended so that a sibling folder sharing the prefix, such as Logs2
        /// beside Logs, does not match. GetFullPath resolves relative parts and ".." before the
        /// test. Without a configured log folder the current directory is the base.
        /// </summary>
        private static bool IsInLogFolder(string path)
        {
            string logFolder = Common.Directories.LogFiles;
            string baseFolder = string.IsNullOrEmpty(logFolder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(logFolder);
            baseFolder = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        internal void Process(DateTime requestTime)
        {
            if (this.Type == RequestedType.Logfile)
            {
                // RefText is either a generic log file name carrying a timestamp and vehicle
                // identity, or a path to a file.
                FileNameInformation fnInfo = FileNameInformation.FromName(this.RefText, FileNameInformation.FileType.Generic);
                if (fnInfo.Valid)
                {
                    DateTime logTime = SapiLayer1.Sapi.TimeFromString(fnInfo.Timestamp);
                    DateTime beginDiscover = logTime - TimeSpan.FromSeconds(LogTimeBoundaryExpansion);
                    DateTime endDiscover = logTime + TimeSpan.FromSeconds(LogTimeBoundaryExpansion);

                    if (RequestedFileInformation.logFiles == null || RequestedFileInformation.logFilesUpdateTime != requestTime)
                    {
                        // It is a linear search every time but would be unlikely to be returning
                        // a large number of files in any case
                        RequestedFileInformation.logFiles = System.IO.Directory.GetFiles(Common.Directories.LogFiles, "*" + Common.Directories.LogExtension, SearchOption.TopDirectoryOnly);
                        RequestedFileInformation.logFilesUpdateTime = requestTime;
                    }
                    var sessionLogFileName = Common.LogFileSessionInfo.GetSessionLogFileName(RequestedFileInformation.logFiles, fnInfo.VehicleIdentity, beginDiscover, endDiscover);
                    if (sessionLogFileName != null)
                    {
                        this.PathName = System.IO.Path.Combine(Common.Directories.LogFiles, sessionLogFileName);
                    }
                    else
                    {
                        this.Status = RequestedFileStatus.NotFound;
                    }
                }
                else if (Common.SapiManager.GlobalInstance.CurrentLogFileInformation.LogFilePath != this.RefText)
                {
                    // A path is accepted only if the file exists and resolves inside the log
                    // folder. A request for the currently open session log was already routed to
                    // InUse by the condition above.
                    if (File.Exists(this.RefText) && RequestedFileInformation.IsInLogFolder(this.RefText))
                    {
                        this.PathName = this.RefText;
                    }
                    else
                    {
                        this.Status = RequestedFileStatus.RefTextInvalid;
                    }
                }
                else
                {
                    this.Status = RequestedFileStatus.InUse;
                }
            }
            else
            {
                this.Status = RequestedFileStatus.RequestedTypeUnknown;
            }
            if (Settings.NetworkSettings.GlobalInstance.Debug)
            {
                Common.Status.StatusLog.Add(new Common.Status.StatusMessage(string.Format(CultureInfo.InvariantCulture,
                    "Server request: type={0} reftext={1} engine={2} vehicle={3}; result={4}", this.Type, this.RefText, this.Engine, this.Vehicle, this.Status),
                    Common.Status.StatusMessageType.Debug, this));
            }
        }
    }
}
