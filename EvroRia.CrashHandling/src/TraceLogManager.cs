/*
 * Routes status-log messages into a timestamped trace file and into the crash handler's console
 * logger, skipping message types on an exclusion list. Start deletes expired trace files, opens
 * the file as a trace listener and subscribes to new messages. Stop undoes this in reverse, and
 * each of the two throws if called out of turn. The exclusion list and expiry age can be saved to
 * and loaded from settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;

using EvroRia.Interfaces;
using EvroRia.Common.Status;
using EvroRia.Common;

namespace EvroRia.CrashHandling
{
    public static class TraceLogManager
    {
        #region Constants

        private const string FileExtension = "DrumrollTrace";

        #endregion Constants

        #region Variables

        private static bool started = false;
        private static TraceListener listener = null;
        private static string currentFile = null;
        /// <summary>
        /// Byte messages start out excluded. No type is listed twice, because FilterMessageType
        /// checks before adding.
        /// </summary>
        private static readonly List<StatusMessageType> excludedMessageTypes =
            new List<StatusMessageType>(new StatusMessageType[] { StatusMessageType.ByteMessage });
        private static ExpirationAge traceLogExpirationAge = ExpirationAge.OneMonth;

        #endregion Variables

        #region Methods

        public static void Start()
        {
            Common.StrongNameValidator.CheckClientStrongName();

            if (started)
            {
                throw new InvalidOperationException("already started");
            }

            started = true;

            DeleteExpiredTraceLogs();

            // The name is month-day-year, a space, two-digit hour and minute, a dot, two-digit
            // second, then the extension. Month, day and year are not padded.
            currentFile = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "{0}-{1}-{2} {3:00}{4:00}.{5:00}.{6}", DateTime.Now.Month,
                DateTime.Now.Day, DateTime.Now.Year, DateTime.Now.Hour,
                DateTime.Now.Minute, DateTime.Now.Second, FileExtension);

            currentFile = System.IO.Path.Combine(Common.Directories.TraceFiles, currentFile);

            // Sets the path on the object that incident reports list as the dependent-files group.
            Common.SapiManager.GlobalInstance.CurrentLogFileInformation.TraceLogFilePath = currentFile;

            // AutoFlush writes each trace line to the file at once, so lines written just before a
            // crash are not left in a buffer.
            Trace.AutoFlush = true;
            Common.FileManagement.EnsureWritePossible(currentFile);
            listener = new TextWriterTraceListener(currentFile, "TraceLog");
            Trace.Listeners.Add(listener);

            StatusLog.NewMessage += OnNewMessage;
        }

        public static void Stop()
        {
            if (!started)
            {
                throw new InvalidOperationException("trace not started");
            }

            // flush anything that's in the trace log right now to file
            Trace.Flush();

            // The handler is removed before the listener is disposed, so no message reaches a
            // disposed writer.
            StatusLog.NewMessage -= OnNewMessage;
            Trace.Listeners.Remove(listener);

            listener.Dispose();
            listener = null;

            Common.SapiManager.GlobalInstance.CurrentLogFileInformation.TraceLogFilePath = String.Empty;

            currentFile = null;
            started = false;
        }

        /// <summary>
        /// Adds or removes the type only when the list actually changes. For byte messages,
        /// MonitorByteMessages is set to the opposite of filter on every call, even when the list
        /// is unchanged.
        /// </summary>
        public static void FilterMessageType(StatusMessageType messageType, bool filter)
        {
            if (filter == true && !IsFiltered(messageType))
            {
                excludedMessageTypes.Add(messageType);
            }
            else if (filter == false && IsFiltered(messageType))
            {
                excludedMessageTypes.Remove(messageType);
            }

            if (messageType == StatusMessageType.ByteMessage)
            {
                Common.SapiManager.GlobalInstance.MonitorByteMessages = !filter;
            }
        }

        public static bool IsFiltered(StatusMessageType messageType)
        {
            return excludedMessageTypes.Contains(messageType);
        }

        public static ExpirationAge TraceLogExpirationAge
        {
            get { return traceLogExpirationAge; }
            // A new age takes effect at the next DeleteExpiredTraceLogs call, which Start makes.
            set
            {
                if (traceLogExpirationAge != value)
                {
                    traceLogExpirationAge = value;
                }
            }
        }

        public static int DeleteExpiredTraceLogs()
        {
            return FileManagement.DeleteExpiredFiles(Directories.TraceFiles,
                traceLogExpirationAge);
        }

        private static void OnNewMessage(object sender, MessageEventArgs messageArgs)
        {
            // Unfiltered messages go to all trace listeners and to the shared console logger, so
            // they also appear in incident reports.
            if (!IsFiltered(messageArgs.Message.MessageType))
            {
                Trace.WriteLine(messageArgs.Message.ToString());
                CrashHandler.ConsoleLogger.WriteLine(messageArgs.Message.ToString());
            }
        }

        public static void SaveSettings(ISettings settings)
        {
            settings.SetValue("ExcludeByteMessages", "TraceLog",
                IsFiltered(StatusMessageType.ByteMessage), false);
            settings.SetValue("ExcludeDebugInfo", "TraceLog",
                IsFiltered(StatusMessageType.DebugInfo), false);
            settings.SetValue("ExcludeExceptions", "TraceLog",
                IsFiltered(StatusMessageType.Exception), false);
            settings.SetValue("ExpirationAge", "TraceLog", TraceLogExpirationAge, false);
        }

        /// <summary>
        /// Defaults apply when a key is absent: byte messages excluded, debug info and exceptions
        /// kept, one-month expiry. Going through FilterMessageType also syncs the byte-message
        /// monitor.
        /// </summary>
        public static void LoadSettings(ISettings settings)
        {
            FilterMessageType(StatusMessageType.ByteMessage,
                settings.GetValue<bool>("ExcludeByteMessages", "TraceLog", true));
            FilterMessageType(StatusMessageType.DebugInfo,
                settings.GetValue<bool>("ExcludeDebugInfo", "TraceLog", false));
            FilterMessageType(StatusMessageType.Exception,
                settings.GetValue<bool>("ExcludeExceptions", "TraceLog", false));
            TraceLogExpirationAge = settings.GetValue("ExpirationAge", "TraceLog", ExpirationAge.OneMonth);
        }

        #endregion Methods
    }
}
