// Stand-in for SapiLayer1.Sapi and SapiLayer1.InitState of the outside diagnostics library SapiLayer1: the runtime's
// entry point. It reads the simulated vehicle from Vehicle.xml next to SapiLayer1.dll, or from the file the
// environment variable SAPILAYER1_VEHICLE names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SapiLayer1
{
    public enum InitState
    {
        Initialized,
    }

    public class Sapi
    {
        /// <summary>The environment variable that may name another vehicle description.</summary>
        internal const string VehicleVariable = "SAPILAYER1_VEHICLE";

        private const string TimeFormat = "yyyy-MM-dd'T'HH-mm-ss-fffffff";

        private static readonly object instanceLock = new object();
        private static Sapi instance;

        private readonly string path;
        private readonly DateTime epoch = DateTime.Now;
        private readonly Dictionary<Ecu, EcuDevice> devices = new Dictionary<Ecu, EcuDevice>();

        private Sapi(string path)
        {
            this.path = path;
            XElement root = XDocument.Load(path).Root;
            if (root.Name != "Vehicle")
            {
                throw new DataException("The file " + path + " is not a vehicle description.");
            }

            HardwareAccess = Definitions.Int(root, "hardwareAccess") ?? 0;
            Ecus = new EcuCollection(root.Elements("Ecu").Select(e => new Ecu(e)));
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            ConfigurationItems = new ConfigurationItemCollection(new[] { new ConfigurationItem("CBFFiles", folder), new ConfigurationItem("CCFFiles", folder) });
            CodingFiles = new CodingFileCollection(root.Elements("CodingFile").Select(f => new CodingFile(f, Ecus)));
            FlashFiles = new FlashFileCollection(root.Elements("FlashFile").Select(f => new FlashFile(f)));
            Channels = new ChannelCollection(this);
            LogFiles = new LogFileCollection(this);
        }

        /// <summary>
        /// The runtime, created on first use from the vehicle description (until Exit). A missing or malformed
        /// description throws (IOException, XmlException, DataException, FormatException).
        /// </summary>
        public static Sapi GetSapi()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    string file = Environment.GetEnvironmentVariable(VehicleVariable);
                    // CodeBase rather than Location: a shadow-copied assembly still finds the file beside the original.
                    string folder = Path.GetDirectoryName(new Uri(typeof(Sapi).Assembly.CodeBase).LocalPath);
                    instance = new Sapi(string.IsNullOrEmpty(file) ? Path.Combine(folder, "Vehicle.xml") : file);
                }

                return instance;
            }
        }

        /// <summary>A time as text without characters that file names refuse; TimeFromString reads it back exactly.</summary>
        public static string TimeToString(DateTime time)
        {
            return (time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time).ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a time TimeToString wrote (local time), or one of the 17 digits from year to milliseconds that the ADR
        /// report stamps its steps with; other text throws FormatException.
        /// </summary>
        public static DateTime TimeFromString(string text)
        {
            return DateTime.SpecifyKind(DateTime.ParseExact(text, new[] { TimeFormat, "yyyyMMddHHmmssfff" }, CultureInfo.InvariantCulture, DateTimeStyles.None), DateTimeKind.Local);
        }

        public EcuCollection Ecus { get; private set; }

        /// <summary>The live channels.</summary>
        public ChannelCollection Channels { get; private set; }

        public LogFileCollection LogFiles { get; private set; }

        public ConfigurationItemCollection ConfigurationItems { get; private set; }

        public CodingFileCollection CodingFiles { get; private set; }

        public FlashFileCollection FlashFiles { get; private set; }

        public InitState InitState
        {
            get { return InitState.Initialized; }
        }

        /// <summary>The access level the adapter grants.</summary>
        public int HardwareAccess { get; private set; }

        /// <summary>Ends the recording, disconnects every channel, closes the log files; the next GetSapi starts afresh.</summary>
        public void Exit()
        {
            LogFiles.StopLog();
            foreach (Channel channel in Channels)
            {
                channel.Dispose();
            }

            foreach (LogFile log in LogFiles)
            {
                log.Close();
            }

            lock (instanceLock)
            {
                if (instance == this)
                {
                    instance = null;
                }
            }
        }

        /// <summary>Reads the flash files from the vehicle description again.</summary>
        public void RefreshFlashFiles()
        {
            FlashFiles = new FlashFileCollection(XDocument.Load(path).Root.Elements("FlashFile").Select(f => new FlashFile(f)));
        }

        /// <summary>The simulated ECU; it keeps its memories across connections.</summary>
        internal EcuDevice GetDevice(Ecu ecu)
        {
            lock (devices)
            {
                EcuDevice device;
                if (!devices.TryGetValue(ecu, out device))
                {
                    device = new EcuDevice(ecu, epoch);
                    devices[ecu] = device;
                }

                return device;
            }
        }
    }
}
