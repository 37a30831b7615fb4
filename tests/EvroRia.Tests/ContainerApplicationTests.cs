using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.ContainerApplication;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using EvroRia.Security.Cryptography;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// The example host's main form behind the licence gate, with the host's branding: ApplicationInformation takes the
    /// branding from the program's entry assembly, which in the runner is not the host, so a ContainerHost hands it the
    /// host's own for its time and the File Converter's back afterwards. The form is made once for the run and hidden
    /// between tests (its views stay, as in the program: a second troubleshooting view throws).
    /// </summary>
    internal sealed class ContainerHost : IDisposable
    {
        private static readonly FieldInfo Branding = typeof(ApplicationInformation).GetField("branding", BindingFlags.NonPublic | BindingFlags.Static);
        private static ContainerForm form;
        private readonly object previous;

        public ContainerHost()
        {
            Assert.NotNull(ApplicationInformation.ProductName);
            // The program's component list names the product it first meets (the ADR provider fills its commands when
            // the view makes it): made here, before the host's branding, it names the one the other tests see.
            Assert.NotNull(CrashHandling.ComponentInformationGroups.GlobalInstance);
            previous = Branding.GetValue(null);
            Branding.SetValue(null, Activator.CreateInstance(typeof(ContainerForm).Assembly.GetType("EvroRia.Product.Branding")));
            if (form == null)
            {
                // As the program starts: the form, then the extensions (which the views find registered).
                form = new ContainerForm();
                InstalledExtensions.Start(StartupProgressForm.UpdateExtensions);
                // Never disposed, the form and its views are kept from the finalizers that end the run: a view's
                // Dispose(false) there would still leave the channels, from the finalizer thread.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => KeepFromFinalizer(form);
            }

            form.Show();
            Application.DoEvents();
        }

        private static void KeepFromFinalizer(Control control)
        {
            GC.SuppressFinalize(control);
            foreach (Control child in control.Controls)
            {
                KeepFromFinalizer(child);
            }
        }

        public ContainerForm Form
        {
            get { return form; }
        }

        /// <summary>Selects the place of the panel through the container, as a view or the history does.</summary>
        public Control Open(PanelIdentifier identifier)
        {
            Form.SelectPlace(identifier, null);
            Application.DoEvents();
            return Form.CurrentView;
        }

        public void Dispose()
        {
            form.Hide();
            Branding.SetValue(null, previous);
        }
    }

    /// <summary>
    /// The program's data that the tests read where the program reads it, put there once before the first test (the
    /// program reads it once: the providers when the troubleshooting view first needs them, the link map on its first
    /// use) and removed when the run ends: Data/Troubleshooting as the troubleshooting data of the tests' language,
    /// 013's linkmap.xml (copied as Data/Online Help/linkmap.xml) as the help's link map (under its encrypted name; the
    /// file itself is plain).
    /// </summary>
    internal static class InstalledData
    {
        private static bool installed;

        public static string TroubleshootingFolder
        {
            get { return Directories.LocalizedTroubleshooting(System.Globalization.CultureInfo.GetCultureInfo("en-US")); }
        }

        public static void Install()
        {
            if (installed)
            {
                return;
            }

            installed = true;
            string data = Path.Combine(Path.GetDirectoryName(typeof(InstalledData).Assembly.Location), "Data");
            string source = Path.Combine(data, "Troubleshooting");
            var copies = Directory.GetFiles(source, "*", SearchOption.AllDirectories)
                .Select(f => new { From = f, To = Path.Combine(TroubleshootingFolder, f.Substring(source.Length + 1)) }).ToList();
            copies.Add(new { From = Path.Combine(data, "Online Help", "linkmap.xml"), To = FileEncryptionProvider.EncryptFileName(Directories.LinkMapFile) });
            foreach (var copy in copies)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copy.To));
                File.Copy(copy.From, copy.To, true);
            }

            // The folders the copies leave empty go too, up to the data folder.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                foreach (var copy in copies)
                {
                    File.Delete(copy.To);
                    for (string folder = Path.GetDirectoryName(copy.To);
                        folder.Length > Directories.ApplicationData.Length && !Directory.EnumerateFileSystemEntries(folder).Any();
                        folder = Path.GetDirectoryName(folder))
                    {
                        Directory.Delete(folder);
                    }
                }
            };
        }
    }

    public class ContainerApplicationTests
    {
        [Fact]
        public void TheHostListsEveryPanelOfTheLibraryAndShowsTheChosenView()
        {
            PanelAttribute[] panels = typeof(PanelAttribute).Assembly.GetCustomAttributes(typeof(PanelAttribute), false).Cast<PanelAttribute>().ToArray();
            Assert.Contains(panels, p => p.PositionIdentifier == PanelIdentifier.Troubleshooting);
            using (ContainerHost host = new ContainerHost())
            {
                Assert.Equal("EvroRia® Container Application", host.Form.Text);
                Assert.Equal(panels.Select(p => p.PositionIdentifier).OrderBy(i => i), host.Form.PlacesBar.Places.Select(p => p.Identifier));
                foreach (PanelAttribute panel in panels)
                {
                    Control view = host.Open(panel.PositionIdentifier);
                    Assert.IsType(panel.Type, view);
                    Assert.Equal(panel.PositionIdentifier, host.Form.PlacesBar.Places[host.Form.PlacesBar.SelectedIndex].Identifier);
                    if (panel.MenuProxy != null)
                    {
                        IMenuProxy proxy = (IMenuProxy)panel.MenuProxy.GetProperty("GlobalInstance").GetValue(null, null);
                        Assert.Same(host.Form, proxy.ContainerApplication);
                        Assert.Equal(panel.PositionIdentifier, proxy.Place.Identifier);
                    }
                }

                // The troubleshooting view is the container's ITroubleshooting, which the fault list and the providers ask for.
                Assert.Same(host.Open(PanelIdentifier.Troubleshooting), host.Form.Troubleshooting);
            }
        }
    }
}
