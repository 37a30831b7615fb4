using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Net.Properties;
using EvroRia.Settings;

namespace EvroRia.Net
{
    /// <summary>
    /// The depot connection: one HTTPS exchange at a time with https://{DepotServer}:{DepotPort}/depot/{type}
    /// (the request type in lower case), each carrying the tool's identity in its headers. The log-on
    /// (Authenticate) is the "request" exchange. Every exchange ends in IHttpClient.TransferDone with its
    /// type, its transport status, the server's HTTP status and status text (the reply's text when it
    /// refuses) and the reply's content.
    /// </summary>
    internal sealed class HttpTransfer : IDisposable
    {
        private readonly IHttpClient client;

        private readonly IProgressBar progressBar;

        private WebClient webClient;

        private RequestType pendingRequestType;

        public HttpTransfer(IHttpClient client, IProgressBar progressBar)
        {
            this.client = client;
            this.progressBar = progressBar;
        }

        public static NetworkSettings NetworkSettings
        {
            get { return NetworkSettings.GlobalInstance; }
        }

        private static Uri GetAddress(RequestType type)
        {
            // The request type's name, lower-cased, is the last path segment, so renaming an enum
            // member changes the address it is sent to.
            return new Uri(string.Format(CultureInfo.InvariantCulture, "https://{0}:{1}/depot/{2}", NetworkSettings.DepotServer, NetworkSettings.DepotPort, type.ToString().ToLowerInvariant()));
        }

        public void Authenticate()
        {
            this.Request(RequestType.Request);
        }

        public void Request(RequestType type)
        {
            this.Request(type, GetAddress(type));
        }

        public void Request(RequestType type, Uri address)
        {
            this.Send(type, address, null, null);
        }

        /// <summary>False, and nothing is sent, when the file has no content.</summary>
        public bool Upload(RequestType type, UploadFile file)
        {
            byte[] content = file.GetContent();
            // Nothing is sent for empty content, so the client gets no TransferDone for this call
            // and must act on the false return.
            if (content == null || content.Length == 0)
            {
                return false;
            }

            this.Send(type, GetAddress(type), content, file.ContentType);
            return true;
        }

        /// <summary>Sends the files as one multipart/form-data upload, each part named by its file name.</summary>
        public void UploadMultipart(RequestType type, Collection<UploadFile> files, int index, int total)
        {
            // A fresh boundary per upload keeps it from matching file bytes: "----" plus 32 hex
            // digits, 36 characters.
            string boundary = "----" + Guid.NewGuid().ToString("N");
            using (MemoryStream body = new MemoryStream())
            {
                foreach (UploadFile file in files)
                {
                    // A file without content still goes as a part, with an empty body.
                    byte[] content = file.GetContent() ?? new byte[0];
                    byte[] header = Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture,
                        "--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n", boundary, file.FileName, file.ContentType));
                    body.Write(header, 0, header.Length);
                    body.Write(content, 0, content.Length);
                    // Each part's bytes end in CRLF before the next delimiter line.
                    body.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
                }

                // The closing delimiter is the only one with a trailing "--".
                byte[] end = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
                body.Write(end, 0, end.Length);
                // This "index/total" text holds only until the first progress event replaces it
                // with the percentage.
                this.progressBar.ComponentStatusText = string.Format(CultureInfo.CurrentCulture, "{0}/{1}", index, total);
                this.Send(type, GetAddress(type), body.ToArray(), "multipart/form-data; boundary=" + boundary);
            }
        }

        public void Stop()
        {
            // Cancelling still ends in TransferDone, reported as RequestCanceled. Nothing happens
            // when no exchange was ever started.
            if (this.webClient != null)
            {
                this.webClient.CancelAsync();
            }
        }

        public void Dispose()
        {
            if (this.webClient != null)
            {
                // Setting the field to null makes any late completion from this client fail the
                // sender check in OnCompleted.
                this.webClient.Dispose();
                this.webClient = null;
            }
        }

        private void Send(RequestType type, Uri address, byte[] content, string contentType)
        {
            // Only one exchange is live at a time: the previous client is disposed, and its
            // completion, if it arrives later, is dropped.
            this.Dispose();
            // TransferDone always reports the type of the most recent Send, not of whichever
            // client completed.
            this.pendingRequestType = type;
            this.progressBar.OverallStatusText = Resources.HttpTransfer_Requesting.Replace("%s", address.Host);
            this.progressBar.Maximum = 100;
            this.progressBar.Value = 0;

            this.webClient = new WebClient();
            this.webClient.Headers["toolid"] = SapiManager.GlobalInstance.ToolId;
            // A missing registration key is sent as an empty header value rather than leaving the
            // header out.
            this.webClient.Headers["registrationKey"] = SapiManager.GlobalInstance.RegistrationKey ?? string.Empty;
            this.webClient.Headers["application"] = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
            this.webClient.Headers["version"] = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            this.webClient.DownloadProgressChanged += this.OnProgressChanged;
            this.webClient.UploadProgressChanged += this.OnProgressChanged;
            if (content == null)
            {
                // e.Result throws when the call failed or was cancelled, so it is read only on
                // success; otherwise the content passed on is null.
                this.webClient.DownloadDataCompleted += (sender, e) => this.OnCompleted(sender as WebClient, e, e.Error == null && !e.Cancelled ? e.Result : null);
                this.webClient.DownloadDataAsync(address);
            }
            else
            {
                this.webClient.Headers[HttpRequestHeader.ContentType] = contentType;
                this.webClient.UploadDataCompleted += (sender, e) => this.OnCompleted(sender as WebClient, e, e.Error == null && !e.Cancelled ? e.Result : null);
                this.webClient.UploadDataAsync(address, "POST", content);
            }
        }

        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Clamped to the 0..100 range set in Send, so a percentage outside it never reaches
            // the bar.
            this.progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            this.progressBar.ComponentStatusText = Resources.HttpTransfer_Format_PercentComplete.Replace("%d", this.progressBar.Value.ToString(CultureInfo.CurrentCulture));
        }

        private void OnCompleted(WebClient sender, AsyncCompletedEventArgs e, byte[] result)
        {
            // The completion belongs to a client already replaced or disposed.
            if (sender != this.webClient)
            {
                return;
            }

            WebExceptionStatus status = WebExceptionStatus.Success;
            HttpStatusCode httpStatus = HttpStatusCode.OK;
            string serverStatus = string.Empty;
            if (e.Cancelled)
            {
                // After Stop the HTTP status stays OK and the status text stays empty.
                status = WebExceptionStatus.RequestCanceled;
            }
            else if (e.Error != null)
            {
                WebException webException = e.Error as WebException;
                // Errors that are not WebExceptions carry no transport status and are reported as
                // UnknownError.
                status = webException != null ? webException.Status : WebExceptionStatus.UnknownError;
                serverStatus = e.Error.Message;
                HttpWebResponse response = webException != null ? webException.Response as HttpWebResponse : null;
                // Only when the server answered do its status code and reply body replace the
                // exception message; otherwise httpStatus stays OK.
                if (response != null)
                {
                    httpStatus = response.StatusCode;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        serverStatus = reader.ReadToEnd();
                    }
                }
            }

            // The bar is filled on every outcome, failures and cancellation included.
            this.progressBar.Value = 100;
            this.client.TransferDone(this.pendingRequestType, status, httpStatus, serverStatus, result);
        }
    }
}
