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
        DownloadPatch,
        // EvroRia.Net's steps; Depot, Edex, Upload and Events go on the wire in lower case as a file's type.
        GetRequests = GetRequest,
        GetRequestsForEvents = DownloadPatch + 1,
        GetUnitPackage,
        Response,
        ServerRequests,
        Update,
        FinalTransfer,
        PatchFile,
        Depot,
        Edex,
        Upload
    }
}
