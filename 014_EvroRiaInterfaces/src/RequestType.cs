namespace EvroRia.Interfaces
{
    /// <summary>
    /// None is 0, so it is the default value of a RequestType field.
    /// </summary>
    public enum RequestType
    {
        None,
        Uploads,
        Events,
        Authenticate,
        Request,
        EdexRequest,
        GetRequest,
        DownloadPatch
    }
}
