using System;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.CrashHandling;
using EvroRia.Settings;

namespace EvroRia.ContainerApplication
{
    /// <summary>Starts as the File Converter does: crash handler, trace log, S-API, then the licence gate.</summary>
    static class Program
    {
        private const string LicenseInvalid = "The license you are using is not valid.";

        [STAThread]
        static void Main()
        {
            CrashHandler.Initialize();

            Application.EnableVisualStyles();
            Application.DoEvents();
            // Windows versions from 6 on (Vista and later) get the Professional renderer. Earlier
            // versions use the System one.
            ToolStripManager.RenderMode = System.Environment.OSVersion.Version.Major >= 6 ? ToolStripManagerRenderMode.Professional : ToolStripManagerRenderMode.System;
            TraceLogManager.TraceLogExpirationAge = ExpirationAge.Immediate;
            TraceLogManager.Start();

            // Throws before the licence check. The trace log started above is not stopped on this
            // path.
            if (SapiManager.GlobalInstance.Sapi == null)
            {
                throw new InvalidOperationException("Could not initialize S-API.");
            }

            if (LicenseManager.GlobalInstance.Expired == false)
            {
                // The form gives this thread its Windows Forms context first: the channels raise their events there.
                ContainerForm form = new ContainerForm();
                // Runs before Application.Run. Its own progress window is shown and disposed
                // before the main form appears.
                StartupProgressForm.UpdateExtensions();
                SapiManager.GlobalInstance.RefreshAutoConnect();
                Application.Run(form);
            }
            else
            {
                ControlHelpers.ShowMessageBox(LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }

            // Reached on both licence branches. An exception escaping Application.Run skips this
            // cleanup.
            TraceLogManager.Stop();
            SapiManager.GlobalInstance.Dispose();
            LicenseManager.GlobalInstance.Dispose();
        }
    }
}
