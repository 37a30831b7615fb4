// Stand-in server: what it holds (its catalogue, its accounts, what the clients uploaded) and the unit package it
// builds from a client's request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace StandInServer
{
    internal sealed class Store
    {
        private readonly object sync = new object();
        private readonly XElement catalog;
        private readonly string catalogFolder;

        public Store(string catalogFolder)
        {
            this.catalogFolder = catalogFolder;
            this.catalog = XDocument.Load(Path.Combine(catalogFolder, "catalog.xml")).Root;
        }

        /// <summary>The broker's accounts: user name and password.</summary>
        public Dictionary<string, string> Users { get; } = new Dictionary<string, string>();

        /// <summary>The security tokens handed out at log-on, with their user.</summary>
        public ConcurrentDictionary<string, string> Tokens { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Where the uploads are kept.</summary>
        public string Folder { get; set; }

        private string UnitsFolder
        {
            get { return Path.Combine(Folder, "units"); }
        }

        private string RequestsFile
        {
            get { return Path.Combine(Folder, "requests.xml"); }
        }

        /// <summary>Keeps an events file; the devices its events name become known for their units.</summary>
        public void KeepEvents(string toolId, byte[] content)
        {
            lock (sync)
            {
                Save(toolId, "events.xml", content);
                foreach (XElement e in Parse(content).Descendants("event"))
                {
                    UnitFolder((string)e.Attribute("engine"), (string)e.Attribute("vehicle"), (string)e.Attribute("device"));
                }
            }
        }

        /// <summary>
        /// Keeps an upload: the settings files a ParameterHistory.xml lists go to their unit, the Edex files an
        /// edexupload.xml lists to their vehicle, and the requests answered by a requested file are dropped.
        /// </summary>
        public void KeepFiles(string toolId, IDictionary<string, byte[]> files)
        {
            lock (sync)
            {
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    Save(toolId, file.Key, file.Value);
                }

                byte[] history;
                if (files.TryGetValue("ParameterHistory.xml", out history))
                {
                    foreach (XElement upload in Parse(history).Descendants("upload"))
                    {
                        foreach (XElement settings in upload.Descendants("settingsfile"))
                        {
                            string folder = UnitFolder((string)upload.Attribute("engine"), (string)upload.Attribute("vehicle"), (string)settings.Attribute("device"));
                            CopyHeld(files, (string)settings.Attribute("filename"), Path.Combine(folder, (string)settings.Attribute("device") + ".settings"));
                        }

                        foreach (XElement requested in upload.Descendants("requestedfile"))
                        {
                            DropRequest((string)requested.Attribute("reftext"));
                        }
                    }
                }

                byte[] edex;
                if (files.TryGetValue("edexupload.xml", out edex))
                {
                    foreach (XElement upload in Parse(edex).Descendants("upload"))
                    {
                        foreach (XElement edexFile in upload.Descendants("edexfile"))
                        {
                            string folder = UnitFolder(null, (string)upload.Attribute("vehicle"), (string)edexFile.Attribute("device"));
                            CopyHeld(files, (string)edexFile.Attribute("filename"), Path.Combine(folder, (string)edexFile.Attribute("device") + ".edex"));
                        }
                    }
                }
            }
        }

        /// <summary>The files the server asks the clients for (requests.xml in the data folder), all with the size limit.</summary>
        public byte[] GetRequests()
        {
            lock (sync)
            {
                XElement requests = File.Exists(RequestsFile) ? XDocument.Load(RequestsFile).Root : new XElement("requests", new XAttribute("maxsize", 4096));
                return Encoding.UTF8.GetBytes(new XDocument(new XElement("file", new XAttribute("type", "serverrequests"), requests)).ToString());
            }
        }

        /// <summary>
        /// The unit package for a depot request (response.xml) and an Edex request (edexresponse.xml): the catalogue's
        /// firmware the client lacks, the tables newer than the client's, and for each unit asked for what is held of
        /// it. The licence answer always refuses: with the broker a licensee.xml whose licence has an error, with the
        /// depot a licence that ends at once.
        /// </summary>
        public byte[] Package(string toolId, string application, byte[] depotRequest, byte[] edexRequest, bool broker)
        {
            var files = new Dictionary<string, byte[]>();
            lock (sync)
            {
                if (depotRequest != null)
                {
                    files["response.xml"] = DepotResponse(Parse(depotRequest), files, broker);
                }

                if (edexRequest != null)
                {
                    files["edexresponse.xml"] = EdexResponse(Parse(edexRequest), files);
                }
            }

            if (broker)
            {
                files["licensee.xml"] = Licence(toolId, application);
            }

            return Zip(files);
        }

        private byte[] DepotResponse(XElement request, Dictionary<string, byte[]> files, bool broker)
        {
            XElement versionData = request.Element("versiondata") ?? new XElement("versiondata");
            var held = new HashSet<string>(versionData.Descendants("firmwarefile").Select(f => (string)f.Attribute("filename")), StringComparer.OrdinalIgnoreCase);
            var firmware = new XElement("firmwarefiles");
            foreach (XElement f in catalog.Elements("firmware").Where(f => !held.Contains((string)f.Attribute("filename"))))
            {
                firmware.Add(new XElement("firmwarefile", f.Attributes(), new XAttribute("status", "OK")));
                files[(string)f.Attribute("filename")] = File.ReadAllBytes(Path.Combine(catalogFolder, (string)f.Attribute("filename")));
            }

            var answer = new XElement("versiondata", firmware);
            XElement table = catalog.Element("compatibilitytable");
            int clientVersion;
            int.TryParse((string)versionData.Element("compatibilitytable")?.Attribute("version"), out clientVersion);
            if (table != null && (int)table.Attribute("version") > clientVersion)
            {
                answer.Add(table);
            }

            var responses = new XElement("responses");
            foreach (XElement unit in request.Descendants("request"))
            {
                string engine = (string)unit.Attribute("engine");
                string vehicle = (string)unit.Attribute("vehicle");
                var response = new XElement("response", unit.Attributes("engine"), unit.Attributes("vehicle"), unit.Attributes("appid"), unit.Attributes("time"), new XAttribute("status", "Ok"));
                var settings = new XElement("settingsfiles");
                var devices = new XElement("deviceinfos");
                foreach (string device in HeldDevices(engine, vehicle))
                {
                    string held_ = Path.Combine(UnitFolder(engine, vehicle, null), device + ".settings");
                    if (File.Exists(held_))
                    {
                        string name = string.Format(CultureInfo.InvariantCulture, "server_{0}_{1}_{2}.ver", engine, vehicle, device);
                        settings.Add(new XElement("settingsfile", new XAttribute("device", device), new XAttribute("type", "server"), new XAttribute("filename", name)));
                        files[name] = File.ReadAllBytes(held_);
                    }

                    devices.Add(new XElement("deviceinfo", new XAttribute("device", device),
                        new XElement("firmwareoptions", catalog.Elements("firmware").Where(f => (string)f.Attribute("device") == device)
                            .Select(f => new XElement("firmwareoption", f.Attributes("version"))))));
                }

                response.Add(settings, devices);
                responses.Add(response);
            }

            var file = new XElement("file", new XAttribute("type", "response"), answer, responses);
            if (!broker)
            {
                file.Add(new XElement("license", new XAttribute("readlevel", 0), new XAttribute("writelevel", 0), new XAttribute("expirydays", 0),
                    new XElement("usermessage", "This stand-in server grants no licence.")));
            }

            return Encoding.UTF8.GetBytes(new XDocument(file).ToString());
        }

        private byte[] EdexResponse(XElement request, Dictionary<string, byte[]> files)
        {
            XElement versionData = request.Element("versiondata") ?? new XElement("versiondata");
            var answer = new XElement("versiondata");
            XElement compatibility = catalog.Element("edexcompatibilitytables");
            if (compatibility != null && (string)compatibility.Attribute("versiontimestamp") != (string)versionData.Element("edexcompatibilitytable")?.Attribute("version"))
            {
                answer.Add(compatibility);
            }

            answer.Add(catalog.Elements("edexincompatibilitytables"));
            var responses = new XElement("responses");
            foreach (XElement unit in request.Descendants("request"))
            {
                string vehicle = (string)unit.Attribute("vehicle");
                var edexFiles = new XElement("edexfiles");
                foreach (string device in HeldDevices(null, vehicle))
                {
                    string held = Path.Combine(UnitFolder(null, vehicle, null), device + ".edex");
                    if (File.Exists(held))
                    {
                        string name = string.Format(CultureInfo.InvariantCulture, "{0}_{1}.xml", device, vehicle.Length > 6 ? vehicle.Substring(vehicle.Length - 6) : vehicle);
                        edexFiles.Add(new XElement("edexfile", new XAttribute("device", device), new XAttribute("filename", name), new XAttribute("responseCode", "0"), new XAttribute("type", "Latest")));
                        files[name] = WithExpiry(held);
                    }
                }

                responses.Add(new XElement("response", new XAttribute("responseCode", "0"), unit.Attributes("appid"), new XAttribute("vehicle", vehicle ?? string.Empty),
                    unit.Attributes("engine"), new XAttribute("timestamp", EvroRia.Net.Utility.TimeToEdexString(DateTime.Now)), edexFiles));
            }

            return Encoding.UTF8.GetBytes(new XDocument(new XElement("file", new XAttribute("type", "edexresponse"), answer, responses)).ToString());
        }

        /// <summary>A held Edex file as the server hands it back: its unit's settings expire thirty days after the answer.</summary>
        private static byte[] WithExpiry(string held)
        {
            XDocument edex = XDocument.Load(held);
            edex.Root.Element("ecu").SetAttributeValue("expirydate", EvroRia.Net.Utility.TimeToEdexString(DateTime.Now.AddDays(30)));
            return Encoding.UTF8.GetBytes(edex.ToString());
        }

        /// <summary>The licence for the tool, with the error that refuses it, coded as the program reads licensee.xml.</summary>
        private static byte[] Licence(string toolId, string application)
        {
            var licence = new XElement("DrumrollFile",
                new XElement("license", new XAttribute("id", "STANDIN-" + toolId),
                    new XElement("header",
                        new XElement("terms",
                            new XElement("diagnostic_appl_name", application),
                            new XElement("read_level", 0),
                            new XElement("write_level", 0),
                            new XElement("reconnect_period_days", 0),
                            new XElement("expiration_date", DateTime.Today.ToString(CultureInfo.InvariantCulture)),
                            new XElement("computerId", toolId)),
                        new XElement("errors",
                            new XElement("error", new XAttribute("id", "SIS0001"), new XAttribute("severity", "Error"),
                                new XAttribute("message", "This stand-in server grants no licence."))))));
            byte[] coded = EvroRia.Security.Cryptography.EncryptionProvider.CodeBytes(Encoding.UTF8.GetBytes(licence.ToString()), 0, true, 3);
            return Encoding.UTF8.GetBytes(Convert.ToBase64String(coded));
        }

        private IEnumerable<string> HeldDevices(string engine, string vehicle)
        {
            string folder = UnitFolder(engine, vehicle, null);
            return File.Exists(Path.Combine(folder, "devices.txt")) ? File.ReadAllLines(Path.Combine(folder, "devices.txt")) : new string[0];
        }

        /// <summary>A unit's folder (by vehicle, else by engine), with device added to the devices it holds.</summary>
        private string UnitFolder(string engine, string vehicle, string device)
        {
            string key = !string.IsNullOrEmpty(vehicle) && vehicle != "Unknown" ? vehicle : "ESN-" + engine;
            string folder = Path.Combine(UnitsFolder, string.Concat(key.Split(Path.GetInvalidFileNameChars())));
            Directory.CreateDirectory(folder);
            if (!string.IsNullOrEmpty(device))
            {
                string list = Path.Combine(folder, "devices.txt");
                var devices = File.Exists(list) ? File.ReadAllLines(list).ToList() : new List<string>();
                if (!devices.Contains(device))
                {
                    devices.Add(device);
                    File.WriteAllLines(list, devices);
                }
            }

            return folder;
        }

        private void CopyHeld(IDictionary<string, byte[]> files, string name, string target)
        {
            byte[] content;
            if (name != null && files.TryGetValue(name, out content))
            {
                File.WriteAllBytes(target, content);
            }
        }

        private void DropRequest(string refText)
        {
            if (File.Exists(RequestsFile))
            {
                XDocument requests = XDocument.Load(RequestsFile);
                requests.Root.Elements("request").Where(r => (string)r.Attribute("reftext") == refText).Remove();
                requests.Save(RequestsFile);
            }
        }

        private void Save(string toolId, string name, byte[] content)
        {
            string folder = Path.Combine(Folder, "uploads", string.Concat((toolId ?? "unknown").Split(Path.GetInvalidFileNameChars())));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "_" + Path.GetFileName(name)), content);
        }

        private static XElement Parse(byte[] content)
        {
            using (var stream = new MemoryStream(content))
            {
                return XDocument.Load(stream).Root;
            }
        }

        internal static Dictionary<string, byte[]> Unzip(byte[] zip)
        {
            var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            using (var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    using (Stream input = entry.Open())
                    using (var output = new MemoryStream())
                    {
                        input.CopyTo(output);
                        files[entry.FullName] = output.ToArray();
                    }
                }
            }

            return files;
        }

        private static byte[] Zip(Dictionary<string, byte[]> files)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, byte[]> file in files)
                    {
                        using (Stream entry = archive.CreateEntry(file.Key).Open())
                        {
                            entry.Write(file.Value, 0, file.Value.Length);
                        }
                    }
                }

                return stream.ToArray();
            }
        }
    }
}
