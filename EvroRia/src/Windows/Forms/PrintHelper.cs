/*
 * Prints or previews HTML through one hidden WebBrowser owned by a single process-wide instance.
 * Initialize must run first, SetParent may follow once, and DisposeInstance releases the browser;
 * the static entry points throw InvalidOperationException when called out of that order. A request
 * wraps the provider's HTML and style sheet, or an embedded default style, into an XHTML page and
 * loads it as the browser's DocumentText after recording the pending task. When loading completes,
 * DocumentCompleted opens the matching dialog and clears the task; Busy and BusyChanged report
 * this pending state. Static helpers also forward to IProvideHtml on untyped objects and create
 * fragment XML writers.
 */
#region Using Directives

using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using EvroRia.Interfaces;
using SapiLayer1;
using EvroRia.Common;
using EvroRia.Collections;

#endregion

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// This is a singleton class.
    /// </summary>
    /// <remarks>
    /// Was originally not designed as a singleton, so the static singleton methods are all redirectors.
    /// This was a choice of minimizing churn in all the calling code to use the singleton. If there is ever
    /// a need to use a different instance directly, the code will have to be changed to be an instance instead
    /// of static class with singleton.
    /// </remarks>
    public sealed class PrintHelper : IDisposable
    {
        /// <summary>
        /// The pending job; None means idle, and OnDocumentCompleted uses the value to choose which
        /// dialog to open.
        /// </summary>
        private enum PrintTask
        {
            None,
            Print,
            PrintPreview
        }

        // private, because the caller uses the standard .NET Format method with IFormatProvider
        private const string PageFormatString =
            @"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd""><html xmlns=""http://www.w3.org/1999/xhtml"" ><head><title>{0}</title><style type=""text/css"">{1}</style></head><body>{2}</body></html>";

        /// <summary>
        /// Set by PerformTask before the document loads and reset by OnDocumentCompleted; Busy
        /// reads it.
        /// </summary>
        private PrintTask task = PrintTask.None;
        /// <summary>
        /// Default CSS, read from the assembly on first use and shared by all requests.
        /// </summary>
        private static string drumrollPrintingStyle;
        private WebBrowser webBrowserPrinting;
        /// <summary>
        /// Created by Initialize; every static entry point works through it.
        /// </summary>
        private static PrintHelper globalInstance;

        /// <summary>
        /// BusyChanged fires only when the task crosses between None and a non-None value: None to
        /// Print raises it once, while Print to PrintPreview changes the task silently.
        /// </summary>
        private void SetCurrentTask(PrintTask value)
        {
            if (task != value)
            {
                PrintTask oldTask = task;

                task = value;

                if (((oldTask != PrintTask.None) && (value == PrintTask.None))
                    || ((oldTask == PrintTask.None) && (value != PrintTask.None)))
                {
                    if (BusyChanged != null)
                    {
                        BusyChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// The browser is hidden, has drop, shortcuts, context menu and script error dialogs turned
        /// off, and belongs to no form until SetParent adds it.
        /// </summary>
        private PrintHelper()
        {
            this.webBrowserPrinting = new WebBrowser();

            this.webBrowserPrinting.AllowWebBrowserDrop = false;
            this.webBrowserPrinting.CausesValidation = false;
            this.webBrowserPrinting.IsWebBrowserContextMenuEnabled = false;
            this.webBrowserPrinting.Location = new System.Drawing.Point(154, 72);
            this.webBrowserPrinting.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserPrinting.Name = "webBrowserPrinting";
            this.webBrowserPrinting.ScriptErrorsSuppressed = true;
            this.webBrowserPrinting.ScrollBarsEnabled = false;
            this.webBrowserPrinting.Size = new System.Drawing.Size(50, 40);
            this.webBrowserPrinting.TabStop = false;
            this.webBrowserPrinting.Visible = false;
            this.webBrowserPrinting.WebBrowserShortcutsEnabled = false;
            this.webBrowserPrinting.DocumentCompleted +=
                new WebBrowserDocumentCompletedEventHandler(OnDocumentCompleted);

            Application.DoEvents();
        }

        /// <summary>
        /// Runs once the browser has loaded DocumentText. The task is cleared afterwards whatever
        /// its value, so a load that happens with no task pending leaves it None.
        /// </summary>
        private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            switch (this.task)
            {
                case PrintTask.Print:
                    this.webBrowserPrinting.ShowPrintDialog();
                    break;
                case PrintTask.PrintPreview:
                    this.webBrowserPrinting.ShowPrintPreviewDialog();
                    break;
            }

            SetCurrentTask(PrintTask.None);
        }

        /// <summary>
        /// The finalizer passes false, so the browser is released only through Dispose().
        /// </summary>
        ~PrintHelper()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // The browser is detached from its parent before disposal and then nulled, so a second
            // Dispose call does nothing.
            if (disposing && (webBrowserPrinting != null))
            {
                if (this.webBrowserPrinting.Parent != null)
                {
                    this.webBrowserPrinting.Parent.Controls.Remove(this.webBrowserPrinting);
                }

                this.webBrowserPrinting.Dispose();
                this.webBrowserPrinting = null;
            }
        }

        /// <summary>
        /// Only one document can be loading at a time, because a call made while Busy throws before
        /// anything changes. The wait cursor is restored when this method returns, which is before
        /// the document finishes loading.
        /// </summary>
        private void PerformTask(PrintTask task, string title, IProvideHtml contentProvider,
            IncludeInfo includeInfo)
        {
            if (PrintHelper.Busy == true)
            {
                throw new InvalidOperationException("Cannot perform a print task until the last one has completed.");
            }

            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            SetCurrentTask(task);

            // Appending an empty string turns a null title into "" before any suffix is added.
            title += string.Empty;
            if ((includeInfo & IncludeInfo.IncludeEsn) != 0 || (includeInfo & IncludeInfo.IncludeVin) != 0)
            {
                string engineSerialNumber = null;
                string vehicleIdentificationNumber = null;
                // Each active channel overwrites both values, and the loop stops at the first
                // channel that has both. If no channel has both, the values kept are those of the
                // last channel.
                foreach (Channel ch in SapiManager.GlobalInstance.ActiveChannels)
                {
                    engineSerialNumber = SapiManager.GetEngineSerialNumber(ch);
                    vehicleIdentificationNumber = SapiManager.GetVehicleIdentificationNumber(ch);
                    if (string.IsNullOrEmpty(engineSerialNumber) == false
                        && string.IsNullOrEmpty(vehicleIdentificationNumber) == false)
                    {
                        // we are done!
                        break;
                    }
                }
                // The combined suffix needs the flags to equal IncludeEsnAndVin exactly and both
                // values present; otherwise ESN is tried before VIN. For example, title "Report"
                // with IncludeEsn and ESN "123" gives "Report (ESN:123)".
                if (includeInfo == IncludeInfo.IncludeEsnAndVin
                    && (string.IsNullOrEmpty(engineSerialNumber) == false)
                    && (string.IsNullOrEmpty(vehicleIdentificationNumber) == false))
                {
                    title += " (VIN:" + vehicleIdentificationNumber + ", ESN:" + engineSerialNumber + ")";
                }
                else if (((includeInfo & IncludeInfo.IncludeEsn) != 0)
                         && (string.IsNullOrEmpty(engineSerialNumber) == false))
                {
                    title += " (ESN:" + engineSerialNumber + ")";
                }
                else if (((includeInfo & IncludeInfo.IncludeVin) != 0)
                         && (string.IsNullOrEmpty(vehicleIdentificationNumber) == false))
                {
                    title += " (VIN:" + vehicleIdentificationNumber + ")";
                }
            }

            // A null or empty provider style sheet falls back to the embedded default style.
            string styleSheet = contentProvider.StyleSheet;
            // Assigning DocumentText starts the load; the print or preview dialog opens later from
            // OnDocumentCompleted, so this method returns before any dialog appears.
            webBrowserPrinting.DocumentText = String.Format(CultureInfo.InvariantCulture,
                PrintHelper.PageFormatString, title,
                styleSheet != null && styleSheet != string.Empty
                    ? styleSheet
                    : PrintHelper.DrumrollPrintingStyle,
                contentProvider.ToHtml());
            Cursor.Current = oldCursor;
        }

        /// <summary>
        /// Loaded from the manifest resource once and cached in the static field.
        /// </summary>
        private static string DrumrollPrintingStyle
        {
            get
            {
                if (drumrollPrintingStyle == null)
                {
                    using (Stream printingStyleStream =
                        typeof (PrintHelper).Assembly.GetManifestResourceStream(
                            "EvroRia.Common.DrumrollPrintingStyle.css"))
                    {
                        StreamReader printingStyleReader = new StreamReader(printingStyleStream);
                        drumrollPrintingStyle = printingStyleReader.ReadToEnd();
                    }
                }

                return drumrollPrintingStyle;
            }
        }

        /// <summary>
        /// Static, though it is raised with the instance as sender.
        /// </summary>
        public static event EventHandler BusyChanged;

        /// <summary>
        /// True from the start of a request until its document has completed loading.
        /// </summary>
        public static bool Busy
        {
            get { return globalInstance.task != PrintTask.None; }
        }

        /// <summary>
        /// Hosts the hidden browser inside the given control; a second call throws because the
        /// browser already has a parent.
        /// </summary>
        public static void SetParent(Control parent)
        {
            if (globalInstance == null)
            {
                throw new InvalidOperationException("Initialize must be called before SetParent");
            }
            if (globalInstance.webBrowserPrinting.Parent != null)
            {
                throw new InvalidOperationException("Can only set parent once");
            }

            parent.Controls.Add(globalInstance.webBrowserPrinting);
        }

        /// <summary>
        /// Creates the instance and reports whether the browser version is at least 5.5: 6.0 and
        /// 5.5 give true, 5.1 gives false. A second call throws.
        /// </summary>
        public static bool Initialize()
        {
            if (globalInstance == null)
            {
                globalInstance = new PrintHelper();
            }
            else
            {
                throw new InvalidOperationException("Can only initialize once");
            }

            Version version = globalInstance.webBrowserPrinting.Version;
            return (version.Major > 5 || (version.Major == 5 && version.Minor >= 5));
        }

        /// <summary>
        /// Releases the browser but keeps the instance set, so a later Initialize call still
        /// throws.
        /// </summary>
        public static void DisposeInstance()
        {
            if (globalInstance == null)
            {
                throw new InvalidOperationException("Must initialize PrintHelper first");
            }

            globalInstance.Dispose();
        }

        public static void ShowPrintDialog(string title, IProvideHtml contentProvider, IncludeInfo includeInfo)
        {
            if (globalInstance == null)
            {
                throw new InvalidOperationException("Must initialize PrintHelper first");
            }

            globalInstance.PerformTask(PrintTask.Print, title, contentProvider, includeInfo);
        }

        public static void ShowPrintPreviewDialog(string title, IProvideHtml contentProvider, IncludeInfo includeInfo)
        {
            if (globalInstance == null)
            {
                throw new InvalidOperationException("Must initialize PrintHelper first");
            }

            globalInstance.PerformTask(PrintTask.PrintPreview, title, contentProvider, includeInfo);
        }

        /// <summary>
        /// The writer appends to the builder, accepts fragments without a single root, and writes
        /// no declaration, no indentation and no character checks, which suits HTML snippets
        /// returned from ToHtml.
        /// </summary>
        public static XmlWriter CreateWriter(StringBuilder builder)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.Indent = false;
            settings.OmitXmlDeclaration = true;
            settings.CheckCharacters = false;
            return XmlWriter.Create(builder, settings);
        }

        #region IDisposable Members

        /// <summary>
        /// Suppressing finalization is safe to do here because the managed browser has just been
        /// released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        // provide some overloads to alleviate cast requirements in calling code.
        public static bool CanProvideHtml(object forwardTo)
        {
            // These object overloads cast with as, so a non-provider object becomes null and gets
            // the null results of the typed overloads.
            return CanProvideHtml(forwardTo as IProvideHtml);
        }

        public static string ToHtml(object forwardTo)
        {
            return ToHtml(forwardTo as IProvideHtml);
        }

        public static string StyleSheet(object forwardTo)
        {
            return StyleSheet(forwardTo as IProvideHtml);
        }

        public static bool CanProvideHtml(IProvideHtml forwardTo)
        {
            // A null provider gives false, otherwise the provider's own flag.
            return (forwardTo != null && forwardTo.CanProvideHtml);
        }

        public static string ToHtml(IProvideHtml forwardTo)
        {
            // A null provider gives an empty string rather than throwing.
            return forwardTo != null ? forwardTo.ToHtml() : string.Empty;
        }

        public static string StyleSheet(IProvideHtml forwardTo)
        {
            // A null provider gives an empty string, which PerformTask would treat as a request
            // for the default style.
            return forwardTo != null ? forwardTo.StyleSheet : string.Empty;
        }
    }
}
