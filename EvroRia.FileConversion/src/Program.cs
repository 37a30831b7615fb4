/*
 * Starts the file converter: installs the crash handler, sets up Windows Forms styling and trace
 * logging, and checks that the S-API instance exists and that the license has not expired. It then
 * runs the LogFileConverter window or shows a license message. After the window closes, it stops
 * tracing and disposes the two shared singletons.
 */
using System;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.CrashHandling;
using EvroRia.FileConversion.Properties;
using EvroRia.Settings;
using EvroRia.UnitConversion;

namespace EvroRia.FileConversion
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            CrashHandler.Initialize();

            RunApplication();
        }

        private static void RunApplication()
        {
            Application.EnableVisualStyles();
            Application.DoEvents();
            // Version major 6 or higher gets the Professional renderer; older systems keep the
            // System look.
            ToolStripManager.RenderMode = System.Environment.OSVersion.Version.Major >= 6 ? ToolStripManagerRenderMode.Professional : ToolStripManagerRenderMode.System;
            TraceLogManager.TraceLogExpirationAge = ExpirationAge.Immediate;
            TraceLogManager.Start();

            // Thrown before any window opens; the tracing stop and singleton cleanup below are
            // then not reached.
            if (SapiManager.GlobalInstance.Sapi == null)
            {
                throw new InvalidOperationException("Could not initialize S-API.");
            }

            if (LicenseManager.GlobalInstance.Expired == false)
            {
                Application.Run(new LogFileConverter());
            }
            else
            {
                ControlHelpers.ShowMessageBox(FileConversion.Properties.Resources.Message_LicenseInvalid,
                                              MessageBoxButtons.OK, 
                                              MessageBoxIcon.Hand,
                                              MessageBoxDefaultButton.Button1);

            }

            TraceLogManager.Stop();
            TidyUpSingletons();
        }


        private static void TidyUpSingletons()
        {
            SapiManager.GlobalInstance.Dispose();
            LicenseManager.GlobalInstance.Dispose();
        }
    }
}
