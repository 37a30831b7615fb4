namespace EvroRia.Net
{
    /// <summary>
    /// Values are explicit, so the integer form stays fixed if members are reordered.
    /// </summary>
    public enum AutomaticOperationType
    {
        Replace = 0,
        Update = 1,
        ChangeDataSet = 2
    }

    public enum ConfigurationItemMasterType
    {
        Aggregate = 0,
        Fragment = 1,
        None = 2
    }

    /// <summary>
    /// Factory marks the file that IsEdexFactoryConfigurationValidForProgramming compares all other
    /// error-free files against.
    /// </summary>
    public enum EdexSettingsType
    {
        None = 0,
        Factory = 1,
        Latest = 2,
        Newest = 3
    }

    internal enum RequestedFileStatus
    {
        //
        // Summary:
        //     Default
        Ok,
        //
        // Summary:
        //     File Not Found
        NotFound,
        //
        // Summary:
        //     Size of file exceeds allowable
        ExceedsSize,
        //
        // Summary:
        //     Unknown requested file type
        RequestedTypeUnknown,
        //
        // Summary:
        //     DrumrollLog Doesn't Contain Valid Ref Text
        RefTextInvalid,

        /// <summary>
        /// No summary, unlike the other members.
        /// </summary>
        InUse
    }

    internal enum HttpClientState
    {
        //
        // Summary:
        //     Default
        None = 0,
        //
        // Summary:
        //     Upload/Download complete, but user cancelled ota
        UserCancelled = 1,
        //
        // Summary:
        //     Upload/Request Succeeded
        Success = 2,
        //
        // Summary:
        //     Upload/Request Failed
        Failure = 3,
        //
        // Summary:
        //     Upload/Request Pending
        Pending = 4
    }

    //
    // Summary:
    //     File Processing / File Type.
    internal enum RequestedType
    {
        //
        // Summary:
        //     Drumroll Log ("Logfile" in the server's requests)
        Logfile,
        DrumrollLog = Logfile
    }
}
