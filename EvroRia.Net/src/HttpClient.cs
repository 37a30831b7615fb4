/*
 * Runs one server session through a single shared instance. Go marks the client in use, picks or
 * opens a progress display, builds the request file, queues the units whose history must be
 * uploaded, and starts authentication on an HttpTransfer. Each finished transfer calls
 * TransferDone, which starts the next step based on the step just completed: events upload, server
 * requests, one multipart update per unit, the final transfer with its zipped reply, and an
 * optional patch download. Any result other than Pending ends in AllDone, which clears in-use,
 * reports to the progress display, saves the check time on success and raises Complete. The queue,
 * the current files, the transfer and the request XML are fields shared across these callbacks.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Globalization;
using System.Linq;
using EvroRia.Interfaces;
using EvroRia.Settings;
using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.CrashHandling;
using EvroRia.Security.Cryptography;
using EvroRia.Net.Properties;

namespace EvroRia.Net
{
	internal sealed class HttpClient : IHttpClient, IDisposable, IServerClient
	{
		// Singleton class.
		private static HttpClient globalInstance = new HttpClient();
		
		/// <summary>
		/// Set from the start of Go until AllDone. While it is set, further Go calls return false
		/// and start nothing.
		/// </summary>
		private bool inUse;
		public static HttpClient GlobalInstance { get { return globalInstance; } }
		
		/// <summary>
		/// MinValue means the time is not loaded yet. The getter then reads the stored setting and
		/// caches it.
		/// </summary>
		private DateTime lastUpdateCheck = DateTime.MinValue;

		#region IHttpClient Members

		public Boolean InUse { get { return inUse; } }

		public DateTime LastUpdateCheck
		{
			get
			{
				// If the setting is also missing, MinValue comes back and the lookup repeats on
				// every later read.
				if (this.lastUpdateCheck == DateTime.MinValue)
				{
					this.lastUpdateCheck = SettingsManager.GlobalInstance.GetValue<DateTime>("LastUpdateCheck", "Client", DateTime.MinValue);
				}
				
				return this.lastUpdateCheck;
			}
		}

		public void ClearPassword()
		{
		}

		#endregion IHttpClient Members

		/// <summary>
		/// The constructor is private, so GlobalInstance stays the only instance. Its two
		/// collections are reused by every session and cleared in Go.
		/// </summary>
		private HttpClient()
		{
			currentFileUploads = new Collection<UploadFile>();
			unitsToUpload = new Collection<UnitInformation>();
		}
		
		public bool Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads)
		{
			return Go(requests, settingsFileUploads, null);
		}

		/// <summary>
		/// Collects every generic and requested upload unit from ServerDataManager into one list.
		/// The private overload queues this list after the settings file uploads.
		/// </summary>
		public bool Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads, IProgressBar progressBar)
		{
			// These are for files received from server

			// This is really an output parameter, so it's fine to have access to it.
			Collection<UnitInformation> allGenericFileUploads = new Collection<UnitInformation>();
			ServerDataManager.GlobalInstance.GetUploadUnits(allGenericFileUploads, ServerDataManager.UploadType.Generic);
			ServerDataManager.GlobalInstance.GetUploadUnits(allGenericFileUploads, ServerDataManager.UploadType.Requested);

			return Go(requests, settingsFileUploads, allGenericFileUploads, progressBar);
		}

		/// <summary>
		/// A null source adds nothing, and duplicates are kept.
		/// </summary>
		private static void CopyUnitCollection(Collection<UnitInformation> source, Collection<UnitInformation> destination)
		{
			if (source != null)
			{
				foreach (UnitInformation unit in source)
				{
					destination.Add(unit);
				}
			}
		}

		private Collection<UploadFile> currentFileUploads;

		private Collection<UnitInformation> unitsToUpload;
		private int totalUnitUploadCount;
		private bool Go(Collection<UnitInformation> requests, Collection<UnitInformation> settingsFileUploads, Collection<UnitInformation> genericFileUploads, IProgressBar progressBar)
		{
			if (!inUse)
			{
				// A dialog left over from an earlier session is closed before a new one may be
				// created.
				if ((this.updateDialog != null) && !this.updateDialog.IsDisposed)
				{
					this.updateDialog.Close();
				}
				inUse = true;
				if (this.inUseChanged != null)
				{
					this.inUseChanged(this, new System.EventArgs());
				}

				if (progressBar == null)
				{
					this.updateDialog = new UpdateDialog();
					this.updateDialog.Show();
					this.progressBar = this.updateDialog;
				}
				else
				{
					this.progressBar = progressBar;
				}

				Application.DoEvents();     // Give the dialog a chance to display before we tie up the main thread

				this.progressBar.OverallStatusText = Resources.HttpClient_GatheringData;
				this.progressBar.ComponentStatusText = Resources.HttpClient_InProgress;

				// The request file is built now but sent last, as the FinalTransfer upload in
				// UploadNextUnit.
				requestXml = ServerDataManager.GlobalInstance.CreateDepotRequestFile(requests);
				unitsToUpload.Clear();
				currentFileUploads.Clear();
				CopyUnitCollection(settingsFileUploads, unitsToUpload);
				CopyUnitCollection(genericFileUploads, unitsToUpload);
				// The total is kept so that each unit upload can report its position out of the
				// whole queue.
				totalUnitUploadCount = unitsToUpload.Count;

				transfer = new HttpTransfer(this, this.progressBar);
				transfer.Authenticate();
				// True only means a session was begun. Its outcome reaches listeners later through
				// Complete, raised from AllDone.
				return true;
			}
			// The session already running is left untouched.
			return false;
		}

		/// <summary>
		/// Only forwards to the current transfer. When there is none, nothing happens.
		/// </summary>
		public void Stop()
		{
			if (this.transfer != null)
			{
				this.transfer.Stop();
			}
		}

		/// <summary>
		/// Called after each transfer step. The state stays Pending when a further request has been
		/// issued; any other state ends the session through AllDone.
		/// </summary>
		public void TransferDone(RequestType requestType, WebExceptionStatus webExceptionStatus, HttpStatusCode httpStatus, string serverStatus, byte[] content)
		{
			try
			{
				var state = HttpClientState.Pending;

				switch (webExceptionStatus)
				{
					case WebExceptionStatus.Success:
						switch (requestType)
						{
							case RequestType.Request:
								// If Upload returns false, ServerRequests is requested at once; if
								// it returns true, the Response case requests it once the upload
								// finishes.
								if (!transfer.Upload(RequestType.Response, new UploadFile(Directories.DrumrollEventsFile, UploadFile.EncryptedStatus.Content | UploadFile.EncryptedStatus.Name)))
								{
									transfer.Request(RequestType.ServerRequests);
								}
								break;
							case RequestType.Response:
								transfer.Request(RequestType.ServerRequests);
								break;
							case RequestType.ServerRequests:
								// Server-requested units join the queue, so the total is recounted
								// before the first unit upload.
								ServerDataManager.AddServerRequestsToUploadUnits(content, unitsToUpload);
								this.totalUnitUploadCount = unitsToUpload.Count;
								UploadNextUnit();
								break;
							case RequestType.Update:
								// Each finished unit upload starts the next one, until the queue
								// is empty and UploadNextUnit sends the final request instead.
								UploadNextUnit();
								break;
							case RequestType.FinalTransfer:
								string zipError;
								// A failed unpack replaces the server status with the exception
								// message, so AllDone reports that message.
								if (!UnzipContent(content, out zipError))
								{
									serverStatus = zipError;
									state = HttpClientState.Failure;
								}
								else
								{
									// A patch reference means one more download before the session
									// can count as a success.
									if (ServerDataManager.GlobalInstance.ExternalPatchReference != null)
									{
										transfer.Request(RequestType.PatchFile, ServerDataManager.GlobalInstance.ExternalPatchReference);
									}
									else
									{
										state = HttpClientState.Success;
									}
								}
								break;
							case RequestType.PatchFile:
								// The patch is saved under the last segment of its URI; for
								// example, a reference ending in /files/p.zip is written as p.zip
								// in the download data directory.
								var patchFileName = ServerDataManager.GlobalInstance.ExternalPatchReference.Segments.Last();
								var patchLocation = Path.Combine(Directories.DrumrollDownloadData, patchFileName);
								FileManagement.EnsureWritePossible(patchLocation);
								File.WriteAllBytes(patchLocation, content);

								state = HttpClientState.Success;
								break;
							default:
								state = HttpClientState.Failure;
								break;
						}
						break;
					case WebExceptionStatus.ProtocolError:
						switch (httpStatus)
						{
							case HttpStatusCode.Unauthorized:
								// Only the DEPOT100 to DEPOT103 codes lock the registration and
								// offer a retry; any other 401 fails the session. Retry calls
								// Authenticate again, so the whole chain reruns while the client
								// stays in use.
								if (serverStatus.IndexOf("DEPOT100", StringComparison.Ordinal) != -1
									|| serverStatus.IndexOf("DEPOT101", StringComparison.Ordinal) != -1
									|| serverStatus.IndexOf("DEPOT102", StringComparison.Ordinal) != -1
									|| serverStatus.IndexOf("DEPOT103", StringComparison.Ordinal) != -1)
								{
									ServerRegistration.Lockout();
									if (ShowAuthenticationFailureMessage(serverStatus, MessageBoxButtons.RetryCancel) == DialogResult.Retry)
									{
										transfer.Authenticate();
									}
									else
									{
										state = HttpClientState.UserCancelled;
									}
								}
								else
								{
									state = HttpClientState.Failure;
								}
								break;
							case HttpStatusCode.InternalServerError:
								state = HttpClientState.Failure;
								break;
							default:
								state = HttpClientState.Failure;
								break;
						}
						break;
					case WebExceptionStatus.RequestCanceled:
						state = HttpClientState.UserCancelled;
						break;
					default:
						state = HttpClientState.Failure;
						break;
				}
				if (state != HttpClientState.Pending)
				{
					AllDone(state == HttpClientState.Success, state == HttpClientState.UserCancelled, serverStatus);
				}
			}
			catch (Exception ex)
			{
				// Any exception from a step goes to the crash handler. The rethrow passes it on if
				// that call returns.
				CrashHandler.ReportExceptionAndTerminate(ex);
				throw;
			}
		}

		private void UploadNextUnit()
		{
			// The loop repeats only through continue, skipping units that yield no history file.
			// The break after one upload or the final transfer leaves it.
			do
			{
				if (currentFileUploads.Count > 0)
				{
					RemoveUploadFiles();
				}

				if (unitsToUpload.Count > 0)
				{
					var paramFile = ServerDataManager.CreateDepotHistoryFile(unitsToUpload[0], currentFileUploads);
					var edexUploadFile = ServerDataManager.GlobalInstance.CreateEdexHistoryFile(unitsToUpload[0], currentFileUploads);
					// The unit leaves the queue before the null check, so a unit yielding neither
					// file is dropped rather than retried.
					unitsToUpload.RemoveAt(0);
					if ((paramFile == null) && (edexUploadFile == null))
					{
						continue;
					}
					if (paramFile != null)
					{
						// Because both files are inserted at index 0, edexupload.xml ends up first
						// when both exist, followed by ParameterHistory.xml and any files already
						// listed.
						this.currentFileUploads.Insert(0, new UploadFile("ParameterHistory.xml", paramFile));
					}
					if (edexUploadFile != null)
					{
						this.currentFileUploads.Insert(0, new UploadFile("edexupload.xml", edexUploadFile));
					}
					// The position counts units taken so far. For example, with 5 queued, the
					// first upload removes one, leaves 4 and reports 1 of 5.
					transfer.UploadMultipart(RequestType.Update, currentFileUploads, this.totalUnitUploadCount - unitsToUpload.Count, this.totalUnitUploadCount);
				}
				else
				{
					// With the queue empty, the request file built in Go goes up as FinalTransfer.
					// Its reply is the zip that TransferDone unpacks.
					ServerDataManager.GlobalInstance.UserRequestedUploadComplete();
					transfer.Upload(RequestType.FinalTransfer, new UploadFile("Request.xml", requestXml));
				}
				break;
			}
			while (true);
		}

		/// <summary>
		/// Only the five caught exception types become an unpack error. Any other exception
		/// propagates to the handler in TransferDone.
		/// </summary>
		private bool UnzipContent(byte[] content, out string unpackError)
		{
			unpackError = null;
			try
			{
				var results = new ArrayList();
				ServerDataManager.GlobalInstance.UnpackResponseZip(content, results, progressBar);
				
				// Prints messages of either flashware updated or patches download as mentioned response from server accordingly.
				foreach (string message in results)
				{
					// Each result line from unpacking becomes a general status message attributed
					// to this client.
					StatusLog.Add(new StatusMessage(message, StatusMessageType.General, this));
				}
			}
			catch (FileLoadException exception)
			{
				unpackError = exception.Message;
			}
			catch (FileNotFoundException exception)
			{
				unpackError = exception.Message;
			}
			catch (XmlException exception)
			{
				unpackError = exception.Message;
			}
			catch (XmlSchemaException exception)
			{
				unpackError = exception.Message;
			}
			catch (SapiLayer1.CaesarException exception)
			{
				unpackError = exception.Message;
			}
			// Runs after any of the caught errors as well as after success, so the encrypted
			// events file is removed either way.
			File.Delete(FileEncryptionProvider.EncryptFileName(Directories.DrumrollEventsFile)); 
			return (unpackError == null);
		}

		private void AllDone(bool success, bool canceled, string message)
		{
			// In-use is cleared before listeners are told, so handlers of InUseChanged and
			// Complete see the client free.
			this.inUse = false;
			if (this.inUseChanged != null)
			{
				this.inUseChanged(this, new System.EventArgs());
			}

			this.progressBar.AllDone(success, canceled, message);

			// The status starts as Failure even when success is true. It becomes Success only when
			// CheckForAndInstallDownloadedComponents returns true.
			var completeArgs = new ClientConnectionCompleteEventArgs(ClientConnectionCompleteStatus.Failure, success);
			if (success)
			{
				lastUpdateCheck = DateTime.Now;
				if (lastUpdateCheckChanged != null)
				{
					lastUpdateCheckChanged(this, new EventArgs());
				}
				// The time is written back to the same setting the LastUpdateCheck getter loads
				// from.
				SettingsManager.GlobalInstance.SetValue<DateTime>("LastUpdateCheck", "Client", lastUpdateCheck, true);

				if (Utility.CheckForAndInstallDownloadedComponents())
				{
					completeArgs.Status = ClientConnectionCompleteStatus.Success;
				}
			}

			// The transfer and request XML are dropped before Complete is raised.
			this.transfer = null;
			requestXml = null;

			if (this.complete != null)
			{
				this.complete(this, completeArgs);
			}
		}

		private void RemoveUploadFiles()
		{
			if (this.currentFileUploads.Count > 0)
			{
				// The first entry is removed from the list without touching its file. Of the rest,
				// only files whose directory is the upload data directory are deleted from disk.
				this.currentFileUploads.RemoveAt(0);
				foreach (UploadFile uploadFile in this.currentFileUploads)
				{
					if (object.Equals(Path.GetDirectoryName(uploadFile.RealPath), Directories.DrumrollUploadData))
					{
						uploadFile.RemoveFile();
					}
				}
				this.currentFileUploads.Clear();
			}
		}


		/// <summary>
		/// Tests the status against the known codes in order, and the first match wins. DEPOT codes
		/// use the registration-failed format, while ACF and LDAP codes use the
		/// authentication-failed one. When nothing matches, no box is shown and DialogResult.None
		/// is returned.
		/// </summary>
		private DialogResult ShowAuthenticationFailureMessage(string status, MessageBoxButtons buttons)
		{
			var result = DialogResult.None;
			var message = string.Empty;

			if (status.IndexOf("DEPOT100", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_ServerRegistrationFailed, Resources.HttpClient_Error_Depot100);
			}
			else if (status.IndexOf("DEPOT101", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_ServerRegistrationFailed, Resources.HttpClient_Error_Depot101);
			}
			else if (status.IndexOf("DEPOT102", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_ServerRegistrationFailed, Resources.HttpClient_Error_Depot102);
			}
			else if (status.IndexOf("DEPOT103", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_ServerRegistrationFailed, Resources.HttpClient_Error_Depot103);
			}
			else if (status.IndexOf("ACF01004", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_AuthenticationFailed, Resources.HttpClient_Error_ACF01004);
			}
			else if (status.IndexOf("ACF01012", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_AuthenticationFailed, Resources.HttpClient_Error_ACF01012);
			}
			else if (status.IndexOf("ACF01017", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_AuthenticationFailed, Resources.HttpClient_Error_ACF01017);
			}
			else if (status.IndexOf("ACF01020", StringComparison.Ordinal) != -1)
			{
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_AuthenticationFailed, Resources.HttpClient_Error_ACF01020);
			}
			else if (status.IndexOf("LDAP: error code 80", StringComparison.Ordinal) != -1)
			{
				// For the LDAP case, the filtered status itself is shown instead of a fixed
				// resource text.
				message = string.Format(CultureInfo.CurrentCulture, Resources.HttpClient_MessageFormat_AuthenticationFailed, Utility.FilterStatus(status));
			}

			if (!string.IsNullOrEmpty(message))
			{
				// The update dialog owns the message box when one exists; otherwise the box is
				// shown without that owner.
				if (updateDialog != null)
				{
					result = ControlHelpers.ShowMessageBox(updateDialog, message, buttons, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
				else
				{
					result = ControlHelpers.ShowMessageBox(message, buttons, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
			return result;
		}

		#region IDisposable members

		public void Dispose()
		{
			if (transfer != null)
			{
				transfer.Dispose();
			}
			if (updateDialog != null)
			{
				updateDialog.Dispose();
			}
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable members

		#region IServerClient events

		/// <summary>
		/// The explicit accessors keep the handlers in private fields, which the class invokes
		/// directly after a null check.
		/// </summary>
		private EventHandler inUseChanged;
		/// <summary>
		/// Fires when the InUse property changes.
		/// </summary>
		public event EventHandler InUseChanged
		{
			add { this.inUseChanged = (EventHandler)Delegate.Combine(this.inUseChanged, value); }
			remove { this.inUseChanged = (EventHandler)Delegate.Remove(this.inUseChanged, value); }
		}

		private EventHandler lastUpdateCheckChanged;
		/// <summary>
		/// Fires when the LastUpdateCheck property changes.
		/// </summary>
		public event EventHandler LastUpdateCheckChanged
		{
			add { this.lastUpdateCheckChanged = (EventHandler)Delegate.Combine(this.lastUpdateCheckChanged, value); }
			remove { this.lastUpdateCheckChanged = (EventHandler)Delegate.Remove(this.lastUpdateCheckChanged, value); }
		}

		private EventHandler<ClientConnectionCompleteEventArgs> complete;
		/// <summary>
		/// Occurs when the Go is complete. Result is false for failure and true for success.
		/// </summary>
		public event EventHandler<ClientConnectionCompleteEventArgs> Complete
		{
			add { this.complete = (EventHandler<ClientConnectionCompleteEventArgs>)Delegate.Combine(this.complete, value); }
			remove { this.complete = (EventHandler<ClientConnectionCompleteEventArgs>)Delegate.Remove(this.complete, value); }
		}
		#endregion IServerClient events

		/// <summary>
		/// Created only when Go receives no progress bar. In that case it also serves as the
		/// progress bar and as owner of error message boxes.
		/// </summary>
		private UpdateDialog updateDialog;

		/// <summary>
		/// Set in each Go and used by UnzipContent and AllDone for the rest of that session.
		/// </summary>
		private IProgressBar progressBar;

		// for Network
		private HttpTransfer transfer;

		// for NetworkTransfer
		private byte[] requestXml;


	}
}
