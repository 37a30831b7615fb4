using System;
using EvroRia.Settings;

namespace EvroRia.Common
{
    /// <summary>
    /// The licence state. Only a licence server's answer (PopulateFromServerData, called by the
    /// network part) makes it valid, until its expiry date; Lockout clears it. It is kept through
    /// SettingsManager, encrypted.
    /// </summary>
    public sealed class ServerRegistration
    {
        private const string SettingName = "ServerRegistration";
        private const string SettingGroup = "Licensing";

        private static readonly ServerRegistration globalInstance = new ServerRegistration();

        private RegistrationData data;

        public event EventHandler ServerRegistrationChanged;

        private ServerRegistration()
        {
            data = SettingsManager.GlobalInstance.GetValue<RegistrationData>(SettingName, SettingGroup, null) ?? new RegistrationData();
        }

        public static ServerRegistration GlobalInstance
        {
            get { return globalInstance; }
        }

        /// <summary>True while licence data from the server is held and has not expired.</summary>
        public bool Valid
        {
            get { return data.Registered && DateTime.Now < data.ExpirationDate; }
        }

        public DateTime ExpirationDate
        {
            get { return data.ExpirationDate; }
        }

        public int ReadLevel
        {
            get { return Valid ? data.ReadLevel : 0; }
        }

        public int WriteLevel
        {
            get { return Valid ? data.WriteLevel : 0; }
        }

        /// <summary>The server's answer carries no special flag, so a registration is never special.</summary>
        public bool Special
        {
            get { return false; }
        }

        /// <summary>Stores the licence the server granted: access levels, days until expiry, a message for the user.</summary>
        public static void PopulateFromServerData(int readLevel, int writeLevel, int expiryDays, string message)
        {
            RegistrationData granted = new RegistrationData();
            granted.Registered = true;
            granted.ReadLevel = readLevel;
            granted.WriteLevel = writeLevel;
            granted.ExpirationDate = DateTime.Now.AddDays(expiryDays);
            granted.Message = message;
            globalInstance.Update(granted);
        }

        /// <summary>Withdraws the licence.</summary>
        public static void Lockout()
        {
            globalInstance.Update(new RegistrationData());
        }

        private void Update(RegistrationData newData)
        {
            data = newData;
            SettingsManager.GlobalInstance.SetValue(SettingName, SettingGroup, newData, true);
            if (ServerRegistrationChanged != null)
            {
                ServerRegistrationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The stored form of the registration.</summary>
        public class RegistrationData
        {
            public bool Registered { get; set; }

            public int ReadLevel { get; set; }

            public int WriteLevel { get; set; }

            public DateTime ExpirationDate { get; set; }

            public string Message { get; set; }
        }
    }
}
