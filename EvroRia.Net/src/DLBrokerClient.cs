/*
 * Runs one synchronization session with the broker service as a chain of asynchronous steps. Go
 * prepares the upload queue and request XML, DoNextStep picks the next call from
 * PendingRequestType, and each completion handler reports progress and calls DoNextStep again. The
 * usual order is: authenticate (only when no security token is held), get requests, upload events,
 * one upload per queued unit, get the unit package, and optionally download a patch; finishing
 * goes through AllDone, which resets state, handles licensing results and raises Complete. Two WCF
 * proxies, one for logon and one for data, are rebuilt on demand when faulted, aborted by Stop or
 * pointed at a changed address. Progress goes to a caller's IProgressBar or a self-created
 * UpdateDialog.
 */
using EvroRia.Common;
using EvroRia.Common.Status;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Help;
using EvroRia.Interfaces;
using EvroRia.Net.DLBroker;
using EvroRia.Net.Properties;
using EvroRia.Security.Cryptography;
using EvroRia.Settings;
using EvroRia.SOASecurity;

namespace EvroRia.Net
{
    /// <summary>
    ///   WCF Broker client.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Dispose is called")]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "CA1063 is incorrect about Dispose() being implemented correctly")]
    internal sealed class DLBrokerClient : IServerClient, IDisposable
    {
        /// <summary>
        /// Created by Go only when the caller passes no progress bar. It then also serves as
        /// progressBar, and AllDone appends the transaction ID to its final text.
        /// </summary>
        private UpdateDialog updateDialog;

        /// <summary>
        /// Receives all progress output for the current session and is either the caller's bar or
        /// updateDialog. ReportProgress and the byte-count handler do nothing while it is null.
        /// </summary>
        private IProgressBar progressBar;

        /// <summary>
        /// Files bundled into the current unit upload. The history-file builders in DoNextStep add
        /// to it, the two generated XML files are inserted at its front, and RemoveUploadFiles
        /// empties it before the next unit.
        /// </summary>
        private Collection<UploadFile> currentFileUploads;

        /// <summary>
        /// Queue of units still to upload, consumed from index 0 with one unit per upload step. Go
        /// fills it with settings uploads first, then generic uploads, and the GetRequests result
        /// appends server-requested units.
        /// </summary>
        private Collection<UnitInformation> unitsToUpload;

        /// <summary>
        /// Denominator for upload progress. It is set in Go and again after server requests are
        /// appended, so the later count includes those units.
        /// </summary>
        private int totalUnitUploadCount;

        /// <summary>
        /// Error of the current step. It is cleared at the start of each step and read by AllDone
        /// to build the failure text; when it is null at a failed finish, a generic cancelled or
        /// completed-with-errors text is shown instead.
        /// </summary>
        private Exception lastException;

        /// <summary>
        /// Set by Stop and checked at the top of DoNextStep, so a cancel takes effect at the next
        /// step boundary even when no request could be aborted.
        /// </summary>
        private bool operationCancelled;

        /// <summary>
        /// Set when Stop aborts the matching proxy. The next Initialize call sees it, discards the
        /// aborted proxy, builds a new one and clears the flag.
        /// </summary>
        private bool loginEndPointAborted;

        private bool dataEndPointAborted;

        /// <summary>
        /// Proxy for the authentication endpoint, kept separate from dataClient so that each uses
        /// its own named configuration and address.
        /// </summary>
        private BrokerService_30Client logonClient;

        private BrokerService_30Client dataClient;

        private const string LoginEndPoint = "DiagnosticLinkAuthN";

        private const string DataEndPoint = "DiagnosticLink";

        /// <summary>
        /// Created anew for each patch download; Stop cancels it and Dispose disposes the last one.
        /// </summary>
        private WebClient webClient;

        /// <summary>
        /// Name of the method that last initialized a proxy, read from the call stack. Error texts
        /// and fault log entries include it, and it is cleared before each step and at the finish.
        /// </summary>
        private string lastWCFRequest = string.Empty;

        /// <summary>
        /// Sent with every broker call together with toolVersion, which is the entry assembly's
        /// version.
        /// </summary>
        private readonly string toolId;

        private readonly string toolVersion;

        /// <summary>
        /// DateTime.MinValue means the value has not been loaded yet; the getter then reads the
        /// stored value.
        /// </summary>
        private DateTime lastUpdateCheck = DateTime.MinValue;

        private static DLBrokerClient globalInstance;

        private bool inUse;
        /// <summary>
        /// Raises InUseChanged only when the value actually changes. Go sets it true at the start
        /// and AllDone sets it false at the finish.
        /// </summary>
        public bool InUse {
            get {
                return this.inUse;
            }

            private set {
                if (this.inUse != value) {
                    this.inUse = value;
                    
                    var handler = this.InUseChanged;
                    if (handler != null) {
                        handler(this, new EventArgs());
                    }
                }
            }
        }

        public event EventHandler InUseChanged;

        /// <summary>
        /// Rebuilt on every read from the current network settings: https, the configured broker
        /// server and port, then the endpoint name as the path. Because it is recomputed, the
        /// Initialize methods can compare it with the proxy's address and detect a settings change.
        /// </summary>
        private static string LoginEndPointAddress {
            get {
                return string.Format(CultureInfo.InvariantCulture, "https://{0}:{1}/{2}", NetworkSettings.GlobalInstance.DLBrokerServer, NetworkSettings.GlobalInstance.DLBrokerPort.ToString(CultureInfo.InvariantCulture), LoginEndPoint);
            }
        }

        private static string DataEndPointAddress {
            get {
                return string.Format(CultureInfo.InvariantCulture, "https://{0}:{1}/{2}", NetworkSettings.GlobalInstance.DLBrokerServer, NetworkSettings.GlobalInstance.DLBrokerPort.ToString(CultureInfo.InvariantCulture), DataEndPoint);
            }
        }

        /// <summary>
        /// Loaded lazily from the Client settings section; if the stored value is also MinValue,
        /// the load repeats on each read. The setter, used by AllDone after a successful session,
        /// raises LastUpdateCheckChanged and writes the value back to settings.
        /// </summary>
        public DateTime LastUpdateCheck {
            get {
                if (this.lastUpdateCheck == DateTime.MinValue) {
                    this.lastUpdateCheck = SettingsManager.GlobalInstance.GetValue("LastUpdateCheck", "Client", DateTime.MinValue);
                }

                return this.lastUpdateCheck;
            }

            private set {
                if (this.lastUpdateCheck != value) {
                    this.lastUpdateCheck = value;
                    
                    var handler = this.LastUpdateCheckChanged;
                    if (handler != null) {
                        handler(this, new EventArgs());
                    }

                    SettingsManager.GlobalInstance.SetValue("LastUpdateCheck", "Client", this.lastUpdateCheck, true);
                }
            }
        }

        public event EventHandler LastUpdateCheckChanged;

        /// <summary>
        /// Created on first access and reused afterwards; the constructor is also public, so other
        /// instances can exist.
        /// </summary>
        public static DLBrokerClient GlobalInstance {
            get {
                return globalInstance ?? (globalInstance = new DLBrokerClient());
            }
        }
         
        /// <summary>
        /// Step whose request is in flight or was last finished. DoNextStep uses it to choose the
        /// next step, and Stop uses it to decide what to abort. None means no step has run yet, so
        /// DoNextStep starts with authentication or the request list.
        /// </summary>
        private RequestType PendingRequestType { get; set; }

        /// <summary>
        /// Occurs when complete.
        /// </summary>
        public event EventHandler<ClientConnectionCompleteEventArgs> Complete;

        /// <summary>
        /// Subscribes to the static Progress byte-count events for the object's lifetime, so
        /// transfer progress from the message layer reaches whichever progress bar is current.
        /// </summary>
        public DLBrokerClient()
        {
            this.PendingRequestType = RequestType.None;
            this.inUse = false;
            this.currentFileUploads = new Collection<UploadFile>();
            this.unitsToUpload = new Collection<UnitInformation>();
            this.lastException = null;
            this.toolId = SapiManager.GlobalInstance.ToolId;
            this.toolVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            Progress.ReadBytes += this.SOAMessageOnProgress;
            Progress.ContentSizeChanged += this.SOAMessageOnContentSizeChanged;
        }

        /// <summary>
        /// Makes logonClient usable for the next call. It creates the proxy when missing, replaces
        /// it after a fault or an abort by Stop, and closes and replaces it when the configured
        /// address no longer matches. A malformed address ends the session as failed through
        /// ReportCurrentRequestFailed; the callers' null and Closed checks then keep the request
        /// from being sent.
        /// </summary>
        private void InitializeLogonClientProxy()
        {
            // Frame 1 of the stack is the calling step method, such as Authenticate, so error
            // messages can name the request that failed.
            this.lastWCFRequest = new StackTrace().GetFrame(1).GetMethod().Name;

            try {
                if (this.logonClient == null) {
                    this.logonClient = new BrokerService_30Client("Logon", LoginEndPointAddress);
                }
                else if (this.logonClient.State == CommunicationState.Faulted || this.loginEndPointAborted == true) {
                    this.logonClient.Abort();
                    this.logonClient = new BrokerService_30Client("Logon", LoginEndPointAddress);
                }
                else if (this.logonClient.Endpoint.Address.Uri.AbsoluteUri.Equals(LoginEndPointAddress) == false) {
                    this.logonClient.Close();
                    this.logonClient = new BrokerService_30Client("Logon", LoginEndPointAddress);
                }
            }
            catch (UriFormatException uriFormatException) {
                this.lastException = uriFormatException;
                this.ReportCurrentRequestFailed();
            }

            // Cleared even when creation failed, so one abort forces only one rebuild.
            this.loginEndPointAborted = false;
        }

        /// <summary>
        /// Same rebuild rules as InitializeLogonClientProxy, applied to the data endpoint, which
        /// every step except authentication uses.
        /// </summary>
        private void InitializeDataClientProxy()
        {
            this.lastWCFRequest = new StackTrace().GetFrame(1).GetMethod().Name;
            
            try {
                if (this.dataClient == null) {
                    this.dataClient = new BrokerService_30Client("Data", DataEndPointAddress);
                }
                else if (this.dataClient.State == CommunicationState.Faulted || this.dataEndPointAborted == true) {
                    this.dataClient.Abort();
                    this.dataClient = new BrokerService_30Client("Data", DataEndPointAddress);
                }
                else if (this.dataClient.Endpoint.Address.Uri.AbsoluteUri.Equals(DataEndPointAddress) == false) {
                    this.dataClient.Close();
                    this.dataClient = new BrokerService_30Client("Data", DataEndPointAddress);
                }
            }
            catch (UriFormatException uriFormatException) {
                this.lastException = uriFormatException;
                this.ReportCurrentRequestFailed();
            }

            this.dataEndPointAborted = false;
        }

        /// <summary>
        /// Closes only proxies that are open; faulted or unopened proxies are left as they are. The
        /// static Progress subscriptions made by the constructor stay in place.
        /// </summary>
        public void Dispose()
        {
            if (this.updateDialog != null) {
                this.updateDialog.Dispose();
                this.updateDialog = null;
            }
            
            if (this.logonClient != null && this.logonClient.State == CommunicationState.Opened) {
                this.logonClient.Close();
            }
            
            if (this.dataClient != null && this.dataClient.State == CommunicationState.Opened) {
                this.dataClient.Close();
            }
            
            if (this.webClient != null) {
                this.webClient.Dispose();
            }
        }

        /// <summary>
        /// Stops an asynchronous connection.
        /// </summary>
        public void Stop()
        {
            // The pending step decides what is cancelled: authentication aborts the logon proxy, a
            // patch download cancels the web client, and any other pending step aborts the data
            // proxy. The aborted flags make the next Initialize call rebuild the proxy, and the
            // operationCancelled flag is seen at the next DoNextStep call.
            this.operationCancelled = true;
            if (this.PendingRequestType == RequestType.Authenticate && this.logonClient != null) {
                this.logonClient.Abort();
                this.loginEndPointAborted = true;
            }
            else if (this.PendingRequestType == RequestType.DownloadPatch && this.webClient != null) {
                this.webClient.CancelAsync();
            }
            else if (this.PendingRequestType != RequestType.None && this.dataClient != null) {
                this.dataClient.Abort();
                this.dataEndPointAborted = true;
            }
        }

        /// <summary>
        /// Overload that lets Go create its own UpdateDialog.
        /// </summary>
        public bool Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads)
        {
            return this.Go(requests, settingsFileUploads, null);
        }

        /// <summary>
        /// Adds the locally queued generic uploads, then the requested uploads, to the caller's
        /// requests and settings uploads before starting.
        /// </summary>
        public bool Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads, IProgressBar progressBar)
        {
            var genericFileUploads = new Collection<UnitInformation>();
            ServerDataManager.GlobalInstance.GetUploadUnits(genericFileUploads, ServerDataManager.UploadType.Generic);
            ServerDataManager.GlobalInstance.GetUploadUnits(genericFileUploads, ServerDataManager.UploadType.Requested);
            return this.Go(requests, settingsFileUploads, genericFileUploads, progressBar);
        }

        /// <summary>
        /// Returns false without doing anything while a session is running. Otherwise it prepares
        /// the session and returns true once the first asynchronous step has been started; the end
        /// of the session is reported through Complete. Any exception during setup clears InUse,
        /// closes the dialog and is rethrown.
        /// </summary>
        private bool Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads, Collection<UnitInformation> genericFileUploads, IProgressBar progressBar)
        {
            if (!this.inUse) {
                try {
                    // A dialog left open from an earlier session is closed before a new one is
                    // made.
                    if (this.updateDialog != null && !this.updateDialog.IsDisposed) {
                        this.updateDialog.Close();
                    }

                    InUse = true;
                    this.operationCancelled = false;
                    if (progressBar == null) {
                        this.updateDialog = new UpdateDialog();
                        this.updateDialog.Show();
                        this.progressBar = this.updateDialog;
                    }
                    else {
                        this.progressBar = progressBar;
                    }

                    // The static Progress class is given the current bar's control, and DoEvents
                    // lets a newly shown dialog paint before the request files are built.
                    Progress.MarshalControl = this.progressBar.MarshalControl;
                    Application.DoEvents();
                    this.progressBar.OverallStatusText = Resources.DLBroker_GatheringData;
                    this.progressBar.ComponentStatusText = Resources.DLBroker_InProgress;
                    // Both request XMLs are built once here from the caller's requests; DoNextStep
                    // later zips them together for GetUnitPackage, and AllDone releases them.
                    this.depotRequestXml = ServerDataManager.GlobalInstance.CreateDepotRequestFile(requests);
                    this.edexRequestXml = ServerDataManager.GlobalInstance.CreateEdexRequestFile(requests);
                    this.unitsToUpload.Clear();
                    this.currentFileUploads.Clear();
                    // Settings uploads go first, so they are uploaded before generic ones;
                    // CopyUnitCollection skips null collections.
                    CopyUnitCollection(settingsFileUploads, this.unitsToUpload);
                    CopyUnitCollection(genericFileUploads, this.unitsToUpload);
                    this.totalUnitUploadCount = this.unitsToUpload.Count;
                    // None makes the first DoNextStep call either authenticate or fetch the
                    // request list.
                    this.PendingRequestType = RequestType.None;
                    this.DoNextStep();
                    return true;
                }
                catch (Exception) {
                    InUse = false;
                    if (this.updateDialog != null) {
                        this.updateDialog.Close();
                        this.updateDialog = null;
                    }

                    throw;
                }
            }

            return false;
        }
         
        /// <summary>
        /// Shows the password dialog prefilled with the stored user name and stores the entered
        /// credentials in LoginCredentials. When editUserName is true, the trimmed user name is
        /// also saved to network settings. Any result other than OK clears both credentials and
        /// returns false.
        /// </summary>
        private static bool GetPassword(bool editUserName, bool newPassword, Link helpUrl)
        {
            var passwordDialog = new PasswordDialog(editUserName, newPassword, helpUrl) { UserName = NetworkSettings.GlobalInstance.UserName, Password = string.Empty, NewPassword = string.Empty };
            var dialogResult = passwordDialog.ShowDialog();
            if (dialogResult == DialogResult.OK) {
                if (editUserName) {
                    NetworkSettings.GlobalInstance.UserName = passwordDialog.UserName.Trim();
                }

                LoginCredentials.LogonUserName = NetworkSettings.GlobalInstance.UserName;
                LoginCredentials.LogonPassword = passwordDialog.Password;
            }
            else {
                // Since it is empty, proceed as if it is the first time in another method
                LoginCredentials.LogonUserName = string.Empty;
                LoginCredentials.LogonPassword = string.Empty;
            }

            return dialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Clears only the password; the user name and any security token stay, so a session that
        /// still holds a token skips the dialog.
        /// </summary>
        public void ClearPassword()
        {
            LoginCredentials.LogonPassword = string.Empty;
        }

        /// <summary>
        /// Appends in source order and adds nothing when source is null; duplicates are kept.
        /// </summary>
        private static void CopyUnitCollection(Collection<UnitInformation> source, ICollection<UnitInformation> destination)
        {
            if (source != null) {
                foreach (UnitInformation unit in source) {
                    destination.Add(unit);
                }
            }
        }

        /// <summary>
        /// Deletes only the files that sit directly in the upload data directory and still exist.
        /// Entries built in memory or located elsewhere are just dropped from the list when it is
        /// cleared.
        /// </summary>
        private void RemoveUploadFiles()
        {
            if (this.currentFileUploads.Count > 0) {
                foreach (UploadFile uploadFile in this.currentFileUploads) {
                    if (Equals(Path.GetDirectoryName(uploadFile.RealPath), Directories.DrumrollUploadData) && File.Exists(uploadFile.RealPath)) {
                        uploadFile.RemoveFile();
                    }
                }

                this.currentFileUploads.Clear();
            }
        }

        /// <summary>
        /// Hands the package bytes to ServerDataManager to unpack, logging each recorded activity
        /// string as a failed status message. Returns true when none of the caught file, XML,
        /// schema or Caesar exceptions occurred; those are stored in lastException for AllDone.
        /// Other exception types propagate and skip the deletion below.
        /// </summary>
        private bool UnzipContent(byte[] content)
        {
            this.lastException = null;

            try {
                var activityRecorded = new ArrayList();
                ServerDataManager.GlobalInstance.UnpackResponseZip(content, activityRecorded, this.progressBar);
                foreach (string str in activityRecorded) {
                    StatusLog.Add(new StatusMessage(str, StatusMessageType.Failed, this));
                }
            }
            catch (FileLoadException fileLoadException) {
                this.lastException = fileLoadException;
            }
            catch (FileNotFoundException fileNotFoundException) {
                this.lastException = fileNotFoundException;
            }
            catch (XmlException xmlException) {
                this.lastException = xmlException;
            }
            catch (System.Xml.Schema.XmlSchemaException xmlSchemaException) {
                this.lastException = xmlSchemaException;
            }
            catch (SapiLayer1.CaesarException exception) {
                lastException = exception;
            }

            // Deletes the encrypted events file after unpacking, whether or not unpacking failed,
            // using the encrypted name that FileEncryptionProvider derives.
            File.Delete(FileEncryptionProvider.EncryptFileName(Directories.DrumrollEventsFile));

            return this.lastException == null;
        }

        /// <summary>
        /// Maps a step to the heading shown as overall status. Both request-list types share one
        /// text, and None or an unknown value shows the completion text.
        /// </summary>
        private static string GetTranslatedStepNameText(RequestType requestType)
        {
            var translatedStepNameText = string.Empty;
            switch (requestType) {
                case RequestType.Authenticate:
                    translatedStepNameText = Resources.DLBroker_Authenticate;
                    break;
                case RequestType.DownloadPatch:
                    translatedStepNameText = Resources.DLBroker_DownloadPatch;
                    break;
                case RequestType.GetRequestsForEvents:
                case RequestType.GetRequests:
                    translatedStepNameText = Resources.DLBroker_Requests;
                    break;
                case RequestType.Events:
                    translatedStepNameText = Resources.DLBroker_Events;
                    break;
                case RequestType.GetUnitPackage:
                    translatedStepNameText = Resources.DLBroker_GetRequests;
                    break;
                case RequestType.Request:
                    translatedStepNameText = Resources.DLBroker_UploadFiles;
                    break;
                case RequestType.None:
                default:
                    translatedStepNameText = Resources.DLBroker_Complete;
                    break;
            }

            return translatedStepNameText;
        }

        /// <summary>
        /// Same mapping as GetTranslatedStepNameText, but for the per-step progress line.
        /// </summary>
        private static string GetTranslatedStepProgressText(RequestType requestType)
        {
            var translatedStepProgressText = string.Empty;
            switch (requestType) {
                case RequestType.Authenticate:
                    translatedStepProgressText = Resources.DLBroker_AuthenticateProgressText;
                    break;
                case RequestType.DownloadPatch:
                    translatedStepProgressText = Resources.DLBroker_DownloadPatchProgressText;
                    break;
                case RequestType.GetRequestsForEvents:
                case RequestType.GetRequests:
                    translatedStepProgressText = Resources.DLBroker_RequestsProgressText;
                    break;
                case RequestType.Events:
                    translatedStepProgressText = Resources.DLBroker_EventsProgressText;
                    break;
                case RequestType.GetUnitPackage:
                    translatedStepProgressText = Resources.DLBroker_GetRequestsProgressText;
                    break;
                case RequestType.Request:
                    translatedStepProgressText = Resources.DLBroker_UploadFilesProgressText;
                    break;
                case RequestType.None:
                default:
                    translatedStepProgressText = Resources.DLBroker_CompleteProgressText;
                    break;
            }

            return translatedStepProgressText;
        }

        /// <summary>
        /// Starts the request-list call on the data endpoint. If initialization left no usable
        /// proxy, nothing is sent; a malformed address has already ended the session there.
        /// </summary>
        private void GetRequests()
        {
            this.PendingRequestType = RequestType.GetRequests;
            this.ReportProgress(0, GetTranslatedStepProgressText(this.PendingRequestType));
            this.lastException = null;
            this.InitializeDataClientProxy();
            if (this.dataClient != null && this.dataClient.State != CommunicationState.Closed) {
                // Each handler is attached just before its call and detached first thing in its
                // completion, so a reused proxy never fires a handler twice.
                this.dataClient.GetRequestsCompleted += this.DataClientOnGetRequestsCompleted;
                this.dataClient.GetRequestsAsync(this.toolId, this.toolVersion);
            }
        }

        /// <summary>
        /// An access-denied error means the held token was rejected. The token is cleared and the
        /// step is reset to None, so DoNextStep asks for the password and authenticates again
        /// before retrying. Any other error ends the session as failed, and success passes the
        /// returned bytes to DoNextStep.
        /// </summary>
        private void DataClientOnGetRequestsCompleted(object sender, GetRequestsCompletedEventArgs getRequestsCompletedEventArgs)
        {
            this.dataClient.GetRequestsCompleted -= this.DataClientOnGetRequestsCompleted;
            if (getRequestsCompletedEventArgs.Cancelled) {
                this.AllDone(true, false);
            }
            else if (getRequestsCompletedEventArgs.Error != null) {
                if (getRequestsCompletedEventArgs.Error is SecurityAccessDeniedException) {
                    this.ReportProgress(100, Resources.DLBrokerClient_DataClientOnGetRequestsCompleted_Authentication_Required);
                    LoginCredentials.BinarySecurityTokenValue = string.Empty;
                    this.PendingRequestType = RequestType.None;
                    this.DoNextStep();
                }
                else {
                    this.lastException = getRequestsCompletedEventArgs.Error;
                    this.ReportCurrentRequestFailed();
                }
            }
            else {
                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep(getRequestsCompletedEventArgs.Result);
            }
        }

        /// <summary>
        /// Uploads one unit's zipped files; index and total only drive the progress text. Progress
        /// is index out of totalUnitUploadCount, so index 2 of 4 gives 50 percent, and index 0
        /// shows 100. Missing or empty content skips the call and moves on, and a checksum failure
        /// ends the session as failed.
        /// </summary>
        private void UploadFiles(UploadFile uploadFile, int index, int total)
        {
            this.PendingRequestType = RequestType.Request;
            var progressPercentage = index == 0 ? 100 : (int)((double)index / (double)this.totalUnitUploadCount * 100);
            this.ReportProgress(progressPercentage, string.Format(CultureInfo.CurrentCulture, "{0} - {1}/{2}", GetTranslatedStepProgressText(this.PendingRequestType), index, total));
            this.lastException = null;
            try {
                if (uploadFile != null) {
                    var content = uploadFile.GetContent();
                    if (content != null && content.Length > 0) {
                        this.InitializeDataClientProxy();
                        if (this.dataClient != null && this.dataClient.State != CommunicationState.Closed) {
                            this.dataClient.UploadFilesCompleted += this.DataClientOnUploadFilesCompleted;
                            this.dataClient.UploadFilesAsync(this.toolId, this.toolVersion, content);
                        }

                        // Returns after starting the call; the completion handler continues the
                        // sequence.
                        return;
                    }
                }

                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep();
            }
            catch (InvalidChecksumException invalidChecksumException) {
                // Logs the checksum message and finishes the session as failed, not as cancelled.
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture, invalidChecksumException.Message), StatusMessageType.Failed));
                this.lastException = invalidChecksumException;
                this.AllDone(false, false);
            }
        }

        /// <summary>
        /// Cancelled ends the session as cancelled, an error ends it as failed, and success
        /// continues with the next queued unit through DoNextStep.
        /// </summary>
        private void DataClientOnUploadFilesCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            this.dataClient.UploadFilesCompleted -= this.DataClientOnUploadFilesCompleted;
            if (asyncCompletedEventArgs.Cancelled) {
                this.AllDone(true, false);
            }
            else if (asyncCompletedEventArgs.Error != null) {
                this.lastException = asyncCompletedEventArgs.Error;
                this.ReportCurrentRequestFailed();
            }
            else {
                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep();
            }
        }

        /// <summary>
        /// Uploads the events file as the step after the request list. An absent or empty file
        /// skips straight to DoNextStep, which then treats the step as Events and starts the unit
        /// uploads.
        /// </summary>
        private void UploadEvents(UploadFile uploadFile)
        {
            this.PendingRequestType = RequestType.Events;
            this.ReportProgress(0, GetTranslatedStepProgressText(this.PendingRequestType));
            this.lastException = null;
            try {
                if (uploadFile != null) {
                    var content = uploadFile.GetContent();
                    if (content != null && content.Length > 0) {
                        this.InitializeDataClientProxy();
                        if (this.dataClient != null && this.dataClient.State != CommunicationState.Closed) {
                            this.dataClient.UploadEventsCompleted += this.DataClientOnUploadEventsCompleted;
                            this.dataClient.UploadEventsAsync(this.toolId, this.toolVersion, content);
                        }
                        return;
                    }
                }

                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep();
            }
            catch (InvalidChecksumException invalidChecksumException) {
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture, invalidChecksumException.Message), StatusMessageType.Failed));
                this.lastException = invalidChecksumException;
                this.AllDone(false, false);
            }
        }

        /// <summary>
        /// Same outcome handling as the file-upload completion; on success DoNextStep begins the
        /// unit uploads.
        /// </summary>
        private void DataClientOnUploadEventsCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            this.dataClient.UploadEventsCompleted -= this.DataClientOnUploadEventsCompleted;
            if (asyncCompletedEventArgs.Cancelled) {
                this.AllDone(true, false);
            }
            else if (asyncCompletedEventArgs.Error != null) {
                this.lastException = asyncCompletedEventArgs.Error;
                this.ReportCurrentRequestFailed();
            }
            else {
                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep();
            }
        }

        /// <summary>
        /// Downloads the external patch to the given local path with a new WebClient. Progress
        /// comes from the client's percentage events rather than from the SOA byte counts.
        /// </summary>
        private void DownloadPatch(Uri uri, string localFileName)
        {
            this.PendingRequestType = RequestType.DownloadPatch;
            this.ReportProgress(0, GetTranslatedStepProgressText(this.PendingRequestType));
            this.lastException = null;
            this.webClient = new WebClient();
            this.webClient.DownloadProgressChanged += this.WebClientOnDownloadProgressChanged;
            this.webClient.DownloadFileCompleted += this.WebClientOnDownloadFileCompleted;
            this.webClient.DownloadFileAsync(uri, localFileName);
        }

        /// <summary>
        /// Detaches both handlers before deciding the outcome. A cancel from Stop ends the session
        /// as cancelled, and success lets DoNextStep finish the session as successful.
        /// </summary>
        private void WebClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            this.webClient.DownloadProgressChanged -= this.WebClientOnDownloadProgressChanged;
            this.webClient.DownloadFileCompleted -= this.WebClientOnDownloadFileCompleted;
            if (asyncCompletedEventArgs.Cancelled) {
                this.AllDone(true, false);
            }
            else if (asyncCompletedEventArgs.Error != null) {
                this.lastException = asyncCompletedEventArgs.Error;
                this.ReportCurrentRequestFailed();
            }
            else {
                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep();
            }
        }

        private void WebClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs downloadProgressChangedEventArgs)
        {
            this.ReportProgress(downloadProgressChangedEventArgs.ProgressPercentage, Resources.DLBroker_TransferringProgressText);
        }

        /// <summary>
        /// Sends the zipped request XMLs and expects the unit package in return. Maximum is set to
        /// 0 after the initial report; the next ReportProgress call sets it back to 100.
        /// </summary>
        private void GetUnitPackage(UploadFile uploadFile)
        {
            this.PendingRequestType = RequestType.GetUnitPackage;
            this.ReportProgress(0, GetTranslatedStepProgressText(this.PendingRequestType));
            this.progressBar.Maximum = 0;
            this.lastException = null;
            try {
                if (uploadFile != null) {
                    var content = uploadFile.GetContent();
                    if (content != null && content.Length > 0) {
                        this.InitializeDataClientProxy();
                        if (this.dataClient != null && this.dataClient.State != CommunicationState.Closed) {
                            this.dataClient.GetUnitPackageCompleted += this.DataClientOnGetUnitPackageCompleted;
                            this.dataClient.GetUnitPackageAsync(this.toolId, this.toolVersion, content);
                        }

                        return;
                    }
                }

                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep();
            }
            catch (InvalidChecksumException invalidChecksumException) {
                StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture, invalidChecksumException.Message), StatusMessageType.Failed));
                this.lastException = invalidChecksumException;
                this.AllDone(false, false);
            }
        }

        /// <summary>
        /// On success the package bytes go to DoNextStep, which unpacks them and may start a patch
        /// download.
        /// </summary>
        private void DataClientOnGetUnitPackageCompleted(object sender, GetUnitPackageCompletedEventArgs getUnitPackageCompletedEventArgs)
        {
            this.dataClient.GetUnitPackageCompleted -= this.DataClientOnGetUnitPackageCompleted;
            if (getUnitPackageCompletedEventArgs.Cancelled) {
                this.AllDone(true, false);
            }
            else if (getUnitPackageCompletedEventArgs.Error != null) {
                this.lastException = getUnitPackageCompletedEventArgs.Error;
                this.ReportCurrentRequestFailed();
            }
            else {
                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.DoNextStep(getUnitPackageCompletedEventArgs.Result);
            }
        }

        /// <summary>
        /// Asks for credentials and, if they are given, starts authentication and returns true.
        /// Returns false when the logon proxy is unusable or the dialog is cancelled. On a first
        /// attempt, a cancelled dialog ends the session as cancelled. On a retry it only returns
        /// false, so the completion handler reports the original error instead.
        /// </summary>
        private bool Authenticate(bool isRetry)
        {
            this.PendingRequestType = RequestType.Authenticate;
            if (GetPassword(true, false, LinkSupport.DiagnosticLinkLogOnHelp)) {
                this.ReportProgress(0, GetTranslatedStepProgressText(this.PendingRequestType));
                this.lastException = null;
                this.InitializeLogonClientProxy();
                if (this.logonClient != null && this.logonClient.State != CommunicationState.Closed) {
                    this.logonClient.AuthenticateCompleted += this.LogonClientOnAuthenticateCompleted;
                    this.logonClient.AuthenticateAsync(this.toolId, this.toolVersion, NetworkSettings.GlobalInstance.UserName);
                }
                else {
                    return false;
                }
            }
            else {
                if (isRetry) {
                    return false;
                } 
                this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
                this.AllDone(true, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An access-denied error asks for the password again through Authenticate(true); if the
        /// retry starts, this handler is attached again and waits for it, otherwise the error ends
        /// the session as failed. Without an error, success depends on LoginCredentials holding a
        /// security token after the call, and an empty token ends the session as failed.
        /// </summary>
        private void LogonClientOnAuthenticateCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            this.logonClient.AuthenticateCompleted -= this.LogonClientOnAuthenticateCompleted;
            if (asyncCompletedEventArgs.Error != null) {
                if (asyncCompletedEventArgs.Error is SecurityAccessDeniedException) {
                    if (this.Authenticate(true)) {
                        return;
                    }
                }

                this.lastException = asyncCompletedEventArgs.Error;
                this.ReportCurrentRequestFailed();
            }
            else if (!string.IsNullOrEmpty(LoginCredentials.BinarySecurityTokenValue)) {
                // The progress text here is the enum name rather than a translated string.
                this.ReportProgress(100, this.PendingRequestType.ToString());
                this.DoNextStep();
            }
            else {
                this.lastException = new SecurityException("Cannot proceed without a valid security token");
                this.ReportCurrentRequestFailed();
            }
        }

        /// <summary>
        /// Shows the current step's text at 100 percent and ends the session as failed. Callers set
        /// lastException first so AllDone can explain the failure.
        /// </summary>
        private void ReportCurrentRequestFailed()
        {
            this.ReportProgress(100, GetTranslatedStepProgressText(this.PendingRequestType));
            this.AllDone(false, false);
        }

        /// <summary>
        /// Single exit for session outcomes. It clears InUse, builds the final text from
        /// lastException or the cancel flag, resets the step and request name, and tells the
        /// progress bar. On success it records the update time and checks downloaded components and
        /// licensing; it then raises Complete with the resulting status.
        /// </summary>
        private void AllDone(bool cancelled, bool success)
        {
            InUse = false;
            var doneText = new StringBuilder();
            if (success) {
                doneText.Append(Resources.DLBroker_Complete);
            }
            else {
                // A stored error takes precedence over the cancelled flag in the final text.
                if (this.lastException != null) {
                    var dlBrokerError = this.GetDLBrokerErrorText(this.lastException);
                    doneText.Append(dlBrokerError);
                    // Fault exceptions are also logged with the request name and transaction ID,
                    // plus the fault detail when its first node is plain text.
                    if (this.lastException is FaultException) {
                        StatusLog.Add(new StatusMessage(this.lastWCFRequest + ": " + dlBrokerError + " Transaction ID: " + LoginCredentials.TransactionIdentifier, StatusMessageType.Failed, this));
                        var faultException = this.lastException as FaultException;
                        var messageFault = faultException.CreateMessageFault();
                        if (messageFault != null && messageFault.HasDetail) {
                            using (var xmlDictionaryReader = messageFault.GetReaderAtDetailContents()) {
                                if (xmlDictionaryReader.NodeType == XmlNodeType.Text) {
                                    StatusLog.Add(new StatusMessage(xmlDictionaryReader.ReadString(), StatusMessageType.Failed, this));
                                }
                            }
                        }
                    }
                }
                else {
                    doneText.Append(cancelled ? Resources.DLBroker_Cancelled : Resources.DLBroker_CompleteWithErrors);
                }
                
                // Only the self-created dialog gets the transaction ID appended; a caller's bar
                // gets the bare text.
                if (this.progressBar is UpdateDialog) {
                    doneText.AppendLine();
                    doneText.AppendLine();
                    doneText.AppendFormat(CultureInfo.InvariantCulture, "Transaction ID: {0}", LoginCredentials.TransactionIdentifier);
                }
            }

            this.PendingRequestType = RequestType.None;
            this.lastWCFRequest = string.Empty;
            this.progressBar.AllDone(success, cancelled, doneText.ToString());
            // The status starts as Default. It becomes Success only when components were installed
            // or a license change needs a restart.
            var clientConnectionCompleteEventArgs = new ClientConnectionCompleteEventArgs(ClientConnectionCompleteStatus.Default, success);
            if (success) {
                LastUpdateCheck = DateTime.Now;
                // Installed components take precedence; the license checks below run only when
                // nothing was installed.
                if (Utility.CheckForAndInstallDownloadedComponents()) {
                    clientConnectionCompleteEventArgs.Status = ClientConnectionCompleteStatus.Success;
                }
                else if (ServerDataManager.GlobalInstance.ToolLicenseInformation != null) {
                    // Any error of Error or SystemError severity shows the message of the first
                    // listed error, whichever error matched.
                    if (ServerDataManager.GlobalInstance.ToolLicenseInformation.ToolLicenseErrors != null && ServerDataManager.GlobalInstance.ToolLicenseInformation.ToolLicenseErrors.Any(e => e.Severity == "Error" || e.Severity == "SystemError")) {
                        // Something bad happened with the registration.  Inform the user. 
                        ControlHelpers.ShowMessageBox(string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_ServerRegistrationFailed, ServerDataManager.GlobalInstance.ToolLicenseInformation.ToolLicenseErrors.First().Message), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                    else if (ServerDataManager.GlobalInstance.ToolLicenseInformation.IsValid) {
                        // Record registration key in settings
                        if (!string.IsNullOrEmpty(SapiManager.GlobalInstance.RegistrationKey)) {
                            SettingsManager.GlobalInstance.SetValue("RegistrationKey", "Client", new StringSetting(SapiManager.GlobalInstance.RegistrationKey), false);
                        }
                        
                        // A license that needs a restart shows a warning and calls
                        // Application.Exit. Execution then returns here, and Complete is still
                        // raised below.
                        if (ServerDataManager.GlobalInstance.ToolLicenseInformation.RequiresRestart) {
                            clientConnectionCompleteEventArgs.Status = ClientConnectionCompleteStatus.Success;
                            ControlHelpers.ShowMessageBox(Resources.ServerDataManager_NewLicenseToolNeedsRestart, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                            Application.Exit();
                        }
                    }
                    else {
                        // Invalid license
                        
                        // Not authorized
                        if (ServerDataManager.GlobalInstance.ToolLicenseInformation.ToolLicenseErrors != null && ServerDataManager.GlobalInstance.ToolLicenseInformation.ToolLicenseErrors.Any(error => error.Id.Equals("DLG0014"))) {
                            // An error with id DLG0014 clears the stored registration key before
                            // the user is told; other invalid licenses leave the key as it is.
                            SettingsManager.GlobalInstance.SetValue("RegistrationKey", "Client", new StringSetting(string.Empty), false);
                            ControlHelpers.ShowMessageBox(Resources.DLBrokerClient_LicenseDeauthorized, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                        else {
                            ControlHelpers.ShowMessageBox(Resources.DLBrokerClient_LicenseNotValidForApplication, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                    }
                }
            }

            // The request XMLs belong to the finished session and are released before Complete is
            // raised.
            this.depotRequestXml = null;
            this.edexRequestXml = null;
            if (this.Complete != null) {
                this.Complete(this, clientConnectionCompleteEventArgs);
            }
        }

        /// <summary>
        /// Turns an exception into user text. Endpoint-not-found uses the configured Server and
        /// Port, and anything that is neither a fault nor access-denied gets the generic format
        /// with its message. Fault and access-denied messages are matched exactly against known
        /// texts and codes. An empty message names the failed request, and any other message is
        /// shown together with the request name.
        /// </summary>
        public string GetDLBrokerErrorText(Exception exception)
        {
            if (exception is EndpointNotFoundException) {
                return string.Format(CultureInfo.CurrentCulture, Resources.DLBrokerClient_Format_EndPointNotFoundException, NetworkSettings.GlobalInstance.Server, NetworkSettings.GlobalInstance.Port);
            }

            if (!(exception is FaultException || exception is SecurityAccessDeniedException)) {
                return string.Format(CultureInfo.CurrentCulture, Resources.DLBrokerClient_Error, exception.Message);
            }

            // Each known code maps one-to-one to its own resource text.
            switch (exception.Message) {
                case "Authentication error: Authentication failed: the supplied credential is not right":
                    return Resources.DLBrokerClient_AuthenticationFailure;
                case "DL7001":
                    return Resources.DLBrokerClient_DL7001;
                case "DL7002":
                    return Resources.DLBrokerClient_DL7002;
                case "DL7003":
                    return Resources.DLBrokerClient_DL7003;
                case "DL7004":
                    return Resources.DLBrokerClient_DL7004;
                case "DL7005":
                    return Resources.DLBrokerClient_DL7005;
                case "DL7006":
                    return Resources.DLBrokerClient_DL7006;
                case "DL7007":
                    return Resources.DLBrokerClient_DL7007;
                case "DL7008":
                    return Resources.DLBrokerClient_DL7008;
                case "DL7009":
                    return Resources.DLBrokerClient_DL7009;
                case "DL7010":
                    return Resources.DLBrokerClient_DL7010;
                case "DL7011":
                    return Resources.DLBrokerClient_DL7011;
                case "DL7012":
                    return Resources.DLBrokerClient_DL7012;
                case "DL7776":
                    return Resources.DLBrokerClient_DL7776;
                case "DL7777":
                    return Resources.DLBrokerClient_DL7777;
                default: {
                        if (string.IsNullOrEmpty(exception.Message)) {
                            return string.Format(CultureInfo.InvariantCulture, Resources.DLBrokerClient_DLBrokerEmptyError, this.lastWCFRequest);
                        }
                    }
                    break;
            }

            return string.Format(CultureInfo.CurrentCulture, Resources.DLBrokerClient_DLBrokerUnknownError, exception.Message, this.lastWCFRequest);
        }

        /// <summary>
        /// Does nothing without a progress bar. An empty text updates only the value; otherwise the
        /// component line is set and, while a step is pending, the overall heading shows that
        /// step's name. Maximum is reset to 100 on every call.
        /// </summary>
        private void ReportProgress(int progressPercentage, string progressText)
        {
            if (this.progressBar != null) {
                if (!string.IsNullOrEmpty(progressText)) {
                    if (this.PendingRequestType != RequestType.None) {
                        this.progressBar.OverallStatusText = GetTranslatedStepNameText(this.PendingRequestType);
                    }
                    
                    this.progressBar.ComponentStatusText = progressText;
                }

                this.progressBar.Maximum = 100;
                this.progressBar.Value = progressPercentage;
            }
        }

        /// <summary>
        /// Expected size of the current message, set by the Progress size event. It is -1 until the
        /// first size arrives, and any value of 0 or less makes progress show 0.
        /// </summary>
        private double contentSize = -1;
        
        /// <summary>
        /// Bytes counted since the last size change.
        /// </summary>
        private double contentSizeDownloaded;

        /// <summary>
        /// A new message size restarts the byte count, so each percentage refers to one message.
        /// </summary>
        private void SOAMessageOnContentSizeChanged(object sender, SOASecurity.BytesEventArgs soaProgressEventArgs)
        {
            this.contentSize = soaProgressEventArgs.Count;
            this.contentSizeDownloaded = 0;
        }

        /// <summary>
        /// Holds the computed value only while SOAMessageOnProgress runs; it is -1 otherwise.
        /// </summary>
        private int progressBarUpdatePendingValue = -1;
        
        /// <summary>
        /// Accumulates byte counts into a percentage of contentSize. With a size of 2000, two
        /// reports of 500 bytes give 25 and then 50 percent.
        /// </summary>
        private void SOAMessageOnProgress(object sender, SOASecurity.BytesEventArgs soaProgressEventArgs)
        {
            if (this.progressBar != null) {
                if (this.contentSize > 0) {
                    this.contentSizeDownloaded += soaProgressEventArgs.Count;
                    this.progressBarUpdatePendingValue = (int)(this.contentSizeDownloaded / this.contentSize * 100);
                }
                else {
                    this.progressBarUpdatePendingValue = 0;
                }

                this.ReportProgress(this.progressBarUpdatePendingValue, Resources.DLBroker_TransferringProgressText);
                this.progressBarUpdatePendingValue = -1;
            }
        }

        /// <summary>
        /// Request XMLs built by Go and zipped for GetUnitPackage; they are null between sessions.
        /// </summary>
        private byte[] depotRequestXml;
        
        private byte[] edexRequestXml;

        /// <summary>
        /// Drives the session after each step completes. It first checks for a cancel, then uses
        /// PendingRequestType, the step just finished, to start the next one, taking content from
        /// steps that return data. Any exception closes the self-created dialog, clears the in-use
        /// field and is rethrown.
        /// </summary>
        private void DoNextStep(byte[] content = null)
        {
            try {
                // A pending cancel is consumed here and ends the session as cancelled before any
                // new request is made.
                if (this.operationCancelled) {
                    this.operationCancelled = false;
                    this.AllDone(true, false);
                    return;
                }

                this.lastWCFRequest = string.Empty;
                switch (this.PendingRequestType) {
                    case RequestType.None:
                        // No token means authenticating first; a token left from an earlier
                        // session skips straight to the request list.
                        if (string.IsNullOrEmpty(LoginCredentials.BinarySecurityTokenValue)) {
                            this.Authenticate(false);
                        }
                        else {
                            this.GetRequests();
                        }

                        break;
                    case RequestType.Authenticate:
                        this.GetRequests();
                        break;
                    case RequestType.GetRequests:
                        // A null request-list result ends the session as failed. Otherwise,
                        // server-requested units join the queue and the total is recounted before
                        // the events upload.
                        if (content != null) {
                            ServerDataManager.AddServerRequestsToUploadUnits(content, this.unitsToUpload);
                            this.totalUnitUploadCount = this.unitsToUpload.Count;
                        }
                        else {
                            this.ReportCurrentRequestFailed();
                            break;
                        }

                        // The events file is uploaded with both its content and its name marked as
                        // encrypted.
                        this.UploadEvents(new UploadFile(Directories.DrumrollEventsFile, UploadFile.EncryptedStatus.Content | UploadFile.EncryptedStatus.Name));
                        break;
                    case RequestType.Events:
                    case RequestType.Request:
                        // Events and Request share this branch. The first visit follows the events
                        // upload and later visits follow each unit upload, so the previous unit's
                        // files are removed first.
                        if (this.currentFileUploads.Count > 0) {
                            this.RemoveUploadFiles();
                        }

                        if (this.unitsToUpload.Count > 0) {
                            // Both builders receive currentFileUploads and may add the unit's
                            // files to it. The unit is dequeued whether or not anything results.
                            var depotHistoryFile = ServerDataManager.CreateDepotHistoryFile(this.unitsToUpload[0], this.currentFileUploads);
                            var edexHistoryFile = ServerDataManager.GlobalInstance.CreateEdexHistoryFile(this.unitsToUpload[0], this.currentFileUploads);
                            this.unitsToUpload.RemoveAt(0);
                            // A unit with no history files and no other files is skipped by
                            // recursing with the step unchanged, one recursion level for each such
                            // unit.
                            if (depotHistoryFile != null || edexHistoryFile != null || this.currentFileUploads.Count > 0) {
                                if (depotHistoryFile != null) {
                                    // Depot history is inserted first, and the EDEX file then goes
                                    // in front of it.
                                    this.currentFileUploads.Insert(0, new UploadFile("ParameterHistory.xml", depotHistoryFile));
                                }
                                
                                if (edexHistoryFile != null) {
                                    this.currentFileUploads.Insert(0, new UploadFile("edexupload.xml", edexHistoryFile));
                                }

                                var uploadFilesMap = new Dictionary<string, byte[]>();
                                // A file whose checksum fails is logged and left out of the zip
                                // while the rest upload; a repeated file name makes Dictionary.Add
                                // throw to the outer catch.
                                foreach (var fileUpload in this.currentFileUploads) {
                                    try {
                                        uploadFilesMap.Add(fileUpload.FileName, fileUpload.GetContent());
                                    }
                                    catch (InvalidChecksumException ex) {
                                        StatusLog.Add(new StatusMessage(string.Format(CultureInfo.InvariantCulture, ex.Message), StatusMessageType.Failed));
                                    }
                                }

                                // The index is the number of units taken so far: with 5 units and
                                // 3 left, this is upload 2 of 5.
                                this.UploadFiles(new UploadFile("Request.zip", Utility.Zip(uploadFilesMap)), this.totalUnitUploadCount - this.unitsToUpload.Count, this.totalUnitUploadCount);
                            }
                            else {
                                this.DoNextStep();
                            }
                        }
                        else {
                            // Once the queue is empty, both request XMLs built in Go are zipped
                            // together and sent to get the unit package.
                            var zipDictionary = new Dictionary<string, byte[]> { { "edexrequest.xml", this.edexRequestXml }, { "request.xml", this.depotRequestXml } };
                            this.GetUnitPackage(new UploadFile("Request.zip", Utility.Zip(zipDictionary)));
                        }

                        break;
                    case RequestType.GetUnitPackage:
                        // Missing content or a failed unpack ends the session as failed.
                        if (content != null && this.UnzipContent(content)) {
                            if (ServerDataManager.GlobalInstance.ExternalPatchReference != null) {
                                // The patch is saved in the download directory under the last
                                // segment of its URI, so a path ending in /files/patch.zip is
                                // saved as patch.zip.
                                var filename = Path.Combine(Directories.DrumrollDownloadData, ServerDataManager.GlobalInstance.ExternalPatchReference.Segments.Last());
                                this.DownloadPatch(ServerDataManager.GlobalInstance.ExternalPatchReference, filename);
                            }
                            else {
                                this.AllDone(false, true);
                            }
                        }
                        else {
                            this.ReportCurrentRequestFailed();
                        }
                        break;
                    case RequestType.DownloadPatch:
                        // A finished patch download ends the session successfully.
                        this.AllDone(false, true);
                        break;
                    // Any other step value, such as GetRequestsForEvents, ends the session as
                    // failed.
                    default:
                        this.AllDone(false, false);
                        break;
                }
            }
            catch (Exception) {
                // Only the self-created dialog is closed here. The field is set directly, so
                // InUseChanged is not raised on this path.
                if (this.updateDialog != null) {
                    this.updateDialog.Close();
                    this.updateDialog = null;
                }

                this.inUse = false;
                throw;
            }
        }
    }
}
