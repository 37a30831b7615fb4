using System;
using System.Collections;
using System.IO;
using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.Interfaces;

namespace EvroRia.Settings
{
    /// <summary>
    /// The program's settings: named values in groups, kept as SettingInformation items in
    /// Directories.DrumrollSettingsFile through SettingsXmlDocument.
    /// </summary>
    public sealed class SettingsManager : ISettings
    {
        /// <summary>
        /// Created on first use of the class, which is when the file is read.
        /// </summary>
        private static SettingsManager globalInstance = new SettingsManager(Directories.DrumrollSettingsFile);

        private readonly string path;
        private readonly ArrayList settings;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public static SettingsManager GlobalInstance
        {
            get { return globalInstance; }
        }

        private SettingsManager(string path)
        {
            this.path = path;
            ArrayList loadErrors = null;
            // A missing file gives an empty list with no error, and loadErrors stays null.
            settings = File.Exists(path) ? SettingsXmlDocument.Deserialize(path, out loadErrors) : new ArrayList();
            if (loadErrors != null)
            {
                foreach (Exception error in loadErrors)
                {
                    // Load problems are logged as warnings, not thrown.
                    StatusLog.Add(new StatusMessage("Settings: " + error.Message, StatusMessageType.Warning, this));
                }
            }
        }

        public T GetValue<T>(string name, string group, T defaultValue)
        {
            SettingInformation info = Find(name, group);
            // A stored null, or a value of another type, returns the default.
            return info != null && info.Obj is T ? (T)info.Obj : defaultValue;
        }

        public void SetValue<T>(string name, string group, T value, bool encrypt) where T : new()
        {
            // Find takes the same lock, which is re-entrant on this thread.
            lock (settings)
            {
                SettingInformation info = Find(name, group);
                if (info == null)
                {
                    settings.Add(new SettingInformation(name, group, value, encrypt));
                }
                else
                {
                    info.Obj = value;
                    info.Encrypt = encrypt;
                }

                // Every change rewrites the whole list, creating the folder if needed.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                SettingsXmlDocument.Serialize(path, settings);
            }

            // Raised after the file is written and outside the lock, even when the value is
            // unchanged.
            if (SettingChanged != null)
            {
                SettingChanged(this, new SettingChangedEventArgs(name, group));
            }
        }

        private SettingInformation Find(string name, string group)
        {
            lock (settings)
            {
                foreach (object item in settings)
                {
                    SettingInformation info = item as SettingInformation;
                    // Name and group must match exactly and case-sensitively. The first match
                    // wins.
                    if (info != null && info.Name == name && info.Group == group)
                    {
                        return info;
                    }
                }
            }
            return null;
        }
    }
}
