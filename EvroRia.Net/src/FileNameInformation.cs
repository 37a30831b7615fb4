using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Net
{
    /// <summary>
    /// Encapsulates the information that can be derived from local file names.
    /// </summary>
    public class FileNameInformation
    {
        #region Enumerations

        //This enumeration defines the format of the file.
        public enum SettingsFileFormat { Unknown = 0, ParFile, VerFile, EdexFile };

        /// <summary>
        /// Defines the file name types that can be processed with this class.
        /// </summary>
        /// <remarks>These are not the only file names used by Drumroll. These are just the ones handled by this class.
        /// Currently they are only used in the Drumroll Service subsystem.</remarks>
        public enum FileType { Generic = 0, Settings, LocalHistory };
        #endregion

        #region Factories
        
        /// <summary>
        /// Just wraps the constructor.
        /// </summary>
        /// <param name="file">The name of the file.</param>
        /// <param name="type">The type of file.</param>
        /// <returns>Returns a new FileNameInformation object. Sometimes it is invalid.</returns>
        public static FileNameInformation FromName(string file, FileType type)
        {
            // The result may have Valid set to false. In that case the parsed properties stay
            // null, so check Valid before using them.
            return new FileNameInformation(file, type);
        }

        /// <summary>
        /// Extracts local history information using a Channel instance and timestamp.
        /// </summary>
        /// <param name="channel">The SAPI channel from which to acquire ESN and VIN information.</param>
        /// <param name="reason">The reason the backup was made.</param>
        /// <param name="timestamp">The current time.</param>
        /// <param name="format">The format of the settings file.</param>
        /// <returns>Returns a new FileNameInformation object.</returns>
        public static FileNameInformation FromContent(Channel channel, string reason, DateTime timestamp, SettingsFileFormat format)
        {
            // Produces names of the form reason_timestamp_esn_vin_device with the extension chosen
            // from the format.
            return new FileNameInformation(channel, reason, format, FileType.LocalHistory)
            {
                Timestamp = Sapi.TimeToString(timestamp)
            };
        }
        
        /// <summary>
        /// Extracts settings information using a Channel instance.
        /// </summary>
        /// <param name="channel">The SAPI channel from which to acquire ESN and VIN information.</param>
        /// <param name="reason">The reason the backup was made.</param>
        /// <param name="format">The format of the settings file.</param>
        /// <returns>Returns a new FileNameInformation object.</returns>
        public static FileNameInformation FromContent(Channel channel, string reason, SettingsFileFormat format)
        {
            // There is no timestamp, so FileName gives reason_esn_vin_device with the extension
            // chosen from the format.
            return new FileNameInformation(channel, reason, format, FileType.Settings);
        }

        /// <summary>
        /// Extracts generic information using a Channel instance and timestamp.
        /// </summary>
        /// <param name="channel">The SAPI channel from which to acquire ESN and VIN information.</param>
        /// <param name="timestamp">The current time.</param>
        /// <returns>Returns a new FileNameInformation object.</returns>
        public static FileNameInformation FromContent(Channel channel, DateTime timestamp)
        {
            // There is no reason, so FileName gives timestamp_esn_vin_device with the log
            // extension.
            return new FileNameInformation(channel)
            {
                Timestamp = Sapi.TimeToString(timestamp),
                Extension = Directories.LogExtension
            };
        }

        /// <summary>
        /// Constructor for an unknown object that is not a complete name.
        /// </summary>
        /// <param name="channel">The SAPI channel from which to acquire ESN and VIN information.</param>
        private FileNameInformation(Channel channel)
        {
            // Null or empty ESN and VIN are replaced with "Unknown", so every name built from a
            // channel has non-empty parts. It also means EdexFileName never sees a null
            // VehicleIdentity on these objects.
            EngineSerialNumber = SapiManager.GetEngineSerialNumber(channel);
            VehicleIdentity = SapiManager.GetVehicleIdentificationNumber(channel);
            if (string.IsNullOrEmpty(EngineSerialNumber))
            {
                EngineSerialNumber = "Unknown";
            }
            if (string.IsNullOrEmpty(VehicleIdentity))
            {
                VehicleIdentity = "Unknown";
            }
            Device = channel.Ecu.Name;
            // Objects built from a channel are always treated as valid. No name parsing takes
            // place for them.
            Valid = true;
            FileNameType = FileType.Generic;
            SettingsFileFormatType = SettingsFileFormat.Unknown;
        }

        /// <summary>
        /// Constructor for an unknown object that is not a complete name.
        /// </summary>
        /// <param name="channel">The SAPI channel from which to acquire ESN and VIN information.</param>
        /// <param name="reason">The reason the backup was made.</param>
        /// <param name="settingsFormat">The format of the settings file.</param>
        /// <param name="fileType">Whether it is settings or local history.</param>
        private FileNameInformation(Channel channel, string reason, SettingsFileFormat settingsFormat, FileType fileType)
            : this(channel)
        {
            Reason = reason;
            FileNameType = fileType;

            SettingsFileFormatType = settingsFormat;
            // Unknown falls back to "ver" while SettingsFileFormatType keeps Unknown. Such a name
            // therefore parses back as VerFile.
            switch (settingsFormat)
            {
                case SettingsFileFormat.EdexFile:
                    {
                        Extension = "xml";
                    } break;
                case SettingsFileFormat.ParFile:
                    {
                        Extension = "par";
                    } break;
                case SettingsFileFormat.VerFile:
                    {
                        Extension = "ver";
                    } break;
                default:
                    {
                        //Save any defaults to VER
                        Extension = "ver";
                    } break;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Parses the name and extension to get out all of the useful bits.
        /// This works for generic, log, and user files.
        /// </summary>
        /// <param name="file">The name of the file.</param>
        /// <param name="type">The type of file.</param>
        private FileNameInformation(string file, FileType type)
        {
            // Interpret the name
            string[] fileParts = Path.GetFileNameWithoutExtension(file).Split("_".ToCharArray());
            // Path.GetExtension returns only the last extension, so "a.b.ver" gives "ver". A name
            // with no extension gives an empty string.
            Extension = Path.GetExtension(file).Replace(".", string.Empty);
            FileNameType = type;

            // A type with no case below leaves every parsed property null and Valid false.
            switch (FileNameType)
            {
                case FileType.Settings:
                    {
                        // Validate file name has the correct number of parts
                        if (fileParts.Length >= 4)
                        {
                            // Example: "Backup_123_VIN_DEV_A.par" gives Reason "Backup", ESN
                            // "123", VIN "VIN" and Device "DEV_A". An underscore inside the
                            // reason, ESN or VIN would shift every later field.
                            Reason = fileParts[(int)SettingsFileNamePosition.Reason];
                            EngineSerialNumber = fileParts[(int)SettingsFileNamePosition.Esn];
                            VehicleIdentity = fileParts[(int)SettingsFileNamePosition.Vin];

                            // The device part consists of everything left over including underscore characters
                            Device = string.Join("_", fileParts.Skip(3).ToArray());

                            if (String.Equals(Extension, "ver", StringComparison.OrdinalIgnoreCase))
                            {
                                SettingsFileFormatType = SettingsFileFormat.VerFile;
                            }
                            else if (String.Equals(Extension, "par", StringComparison.OrdinalIgnoreCase))
                            {
                                SettingsFileFormatType = SettingsFileFormat.ParFile;
                            }
                            else if (String.Equals(Extension, "xml", StringComparison.OrdinalIgnoreCase))
                            {
                                SettingsFileFormatType = SettingsFileFormat.EdexFile;
                            }
                            else
                            {
                                SettingsFileFormatType = SettingsFileFormat.Unknown;
                            }

                            // Valid is also false when there are fewer than four parts, since it
                            // is never set in that case.
                            if (SettingsFileFormatType != SettingsFileFormat.Unknown)
                            {
                                Valid = true;
                            }
                            else
                            {
                                Valid = false;
                            }
                        }
                    } break;
                case FileType.LocalHistory:
                    {
                        // Validate file name has the correct number of parts
                        if (fileParts.Length >= 5 && string.Equals(Extension, "ver", StringComparison.OrdinalIgnoreCase))
                        {
                            // Example: "Backup_T1_123_VIN_DEV.ver" gives Reason "Backup",
                            // Timestamp "T1", ESN "123", VIN "VIN" and Device "DEV". Only the
                            // "ver" extension is accepted for local history.
                            Reason = fileParts[(int)LocalHistoryFileNamePosition.Reason];
                            Timestamp = fileParts[(int)LocalHistoryFileNamePosition.Date];
                            EngineSerialNumber = fileParts[(int)LocalHistoryFileNamePosition.Esn];
                            VehicleIdentity = fileParts[(int)LocalHistoryFileNamePosition.Vin];

                            // The device part consists of everything left over including underscore characters
                            Device = string.Join("_", fileParts.Skip(4).ToArray());
                            Valid = true;
                        }
                    } break;
                case FileType.Generic:
                    {
                        // Validate file name has the correct number of parts. Note that we have to account for the user defined name here.
                        if (fileParts.Length == 3)
                        {
                            // Check for the extensions we care about
                            if (String.Equals(Extension, "troubleshootingreport", StringComparison.OrdinalIgnoreCase)
                                || String.Equals(Extension, "drumrolllog", StringComparison.OrdinalIgnoreCase)
                                || String.Equals(Extension, "incidentreport", StringComparison.OrdinalIgnoreCase)
                                || String.Equals(Extension, "feedbackreport", StringComparison.OrdinalIgnoreCase))
                            {
                                // Generic names must have exactly three parts, timestamp_esn_vin,
                                // so none of the three may contain an underscore.
                                Timestamp = fileParts[(int)GenericFileNamePosition.TimeStamp];
                                EngineSerialNumber = fileParts[(int)GenericFileNamePosition.Esn];
                                VehicleIdentity = fileParts[(int)GenericFileNamePosition.Vin];
                                Valid = true;
                            }
                        }
                    } break;
            }
        }
        #endregion

        #region Accessors

        /// <summary>
        /// Gets the type of the file name.
        /// </summary>
        public FileType FileNameType { get; private set; }

        /// <summary>
        /// Gets the format of the settings file (xml, par or ver).
        /// </summary>
        public SettingsFileFormat SettingsFileFormatType { get; private set; }

        /// <summary>
        /// Gets the reason the file was created ("Backup" or information about the operation).
        /// </summary>
        public string Reason { get; private set; }

        /// <summary>
        /// Gets the ESN of the engine associated with the file (or configuration).
        /// </summary>
        public string EngineSerialNumber { get; private set; }

        /// <summary>
        /// Gets the VIN of the vehicle associated with the configuration.
        /// </summary>
        public string VehicleIdentity { get; private set; }

        /// <summary>
        /// Gets the device name on which the operation occurred or from which the file was taken.
        /// </summary>
        public string Device { get; private set; }

        /// <summary>
        /// Gets the extension of the file name (e.g. ver, par, drumrolllog, etc.).
        /// </summary>
        public string Extension { get; private set; }

        /// <summary>
        /// Gets the timestamp of the file name.
        /// </summary>
        public string Timestamp { get; private set; }

        /// <summary>
        /// Gets whether this is a recognized file name or not.
        /// </summary>
        public bool Valid { get; private set; }

        /// <summary>
        /// In C# style, gets a file name compatible with downloaded EDEX settings on the local PC.
        /// </summary>
        public string EdexFileName
        {
            get
            {
                List<string> fileNameParts = new List<string>();

                // Always have a device
                fileNameParts.Add(Device);

                //shortened vin if it exists
                if (VehicleIdentity.Length > 6)
                {
                    // Only the last six characters of the VIN are kept. For example,
                    // "1ABCDEFGH123456" becomes "123456". This throws if VehicleIdentity is null,
                    // which can happen on objects parsed from an invalid name.
                    fileNameParts.Add(VehicleIdentity.Substring(VehicleIdentity.Length - 6));
                }
                else
                {
                    fileNameParts.Add(VehicleIdentity);
                }

                // Example: Device "DEV_A", VIN "123456" and Extension "xml" give
                // "DEV_A_123456.xml".
                string fileNameWithoutExtension = string.Join("_", fileNameParts.ToArray());

                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", fileNameWithoutExtension, Extension);
            }
        }

        /// <summary>
        /// In C# style, gets a file name from the current properties.
        /// </summary>
        public string FileName
        {
            get
            {
                List<string> fileNameParts = new List<string>();

                // Sometimes have a reason
                if (Reason != null)
                {
                    fileNameParts.Add(Reason);
                }

                // Sometimes have a timestamp
                if (Timestamp != null)
                {
                    fileNameParts.Add(Timestamp);
                }

                // Always have an engine serial number
                fileNameParts.Add(EngineSerialNumber);

                // Always have a vehicle identity
                fileNameParts.Add(VehicleIdentity);

                // Always have a device
                fileNameParts.Add(Device);

                // Example: Reason "Backup", no timestamp, ESN "123", VIN "VIN", Device "DEV" and
                // Extension "ver" give "Backup_123_VIN_DEV.ver".
                string fileNameWithoutExtension = string.Join("_", fileNameParts.ToArray());

                return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", fileNameWithoutExtension, Extension);
            }
        }
        #endregion

        #region Schema Definitions

        /// <summary>
        /// Determines the positional components of a settings file name.
        /// </summary>
        private enum SettingsFileNamePosition { Reason = 0, Esn, Vin, Device }
        
        /// <summary>
        /// Determines the positional components of a local history file name.
        /// </summary>
        private enum LocalHistoryFileNamePosition { Reason = 0, Date, Esn, Vin, Device }

        /// <summary>
        /// Determines the positional components of various generic file names.
        /// </summary>
        private enum GenericFileNamePosition { TimeStamp = 0, Esn, Vin }

        #endregion
    }
}
