/*
 * Holds string constants for the Client settings group. GroupName gives the group, and every other
 * constant is a key whose text equals the constant's own name. Callers pass a group name with a
 * key name to find a stored value. Only the names live here; the code that reads or writes each
 * key decides what type of value is stored under it.
 */
namespace EvroRia.Common.Settings
{
    public static class ClientSettings
    {
        public const string GroupName = "Client";

        public const string LastUpdateCheck = "LastUpdateCheck";
        public const string PresentationLanguage = "PresentationLanguage";
        public const string ReadLevel = "ReadLevel";
        public const string WriteLevel = "WriteLevel";
        public const string ExpiryDays = "ExpiryDays";
        public const string ExpirationDate = "ExpirationDate";
        public const string ComputerId = "ComputerId";
        public const string RegisteredApplicationName = "RegisteredApplicationName";

        public const string LastRun = "LastRun";
        public const string Locked = "Locked";
        public const string UserMessage = "UserMessage";

        public const string RegistrationKey = "RegistrationKey";
    }
}
