/*
 * Callback for a finished transfer, given its request type, the statuses and the body bytes.
 */
using System.Net;

namespace EvroRia.Interfaces
{
    public interface IHttpClient
    {
        void TransferDone(RequestType requestType, WebExceptionStatus webExceptionStatus, HttpStatusCode httpStatus, string serverStatus, byte[] content);
    }
}
