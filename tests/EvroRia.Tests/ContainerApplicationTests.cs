using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.ContainerApplication;
using EvroRia.Interfaces;
using EvroRia.Reflection;
using Xunit;

namespace EvroRia.Tests
{
    /// <summary>
    /// The example host's main form behind the licence gate, with the host's branding: ApplicationInformation takes the
    /// branding from the program's entry assembly, which in the runner is not the host, so the tests hand it the host's
    /// own for their time and the File Converter's back afterwards.
    /// </summary>
    internal sealed class ContainerHost : IDisposable
    {
        private static readonly FieldInfo Branding = typeof(ApplicationInformation).GetField("branding", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly object previous;

        public ContainerHost()
        {
            Assert.NotNull(ApplicationInformation.ProductName);
            previous = Branding.GetValue(null);
            Branding.SetValue(null, Activator.CreateInstance(typeof(ContainerForm).Assembly.GetType("EvroRia.Product.Branding")));
            Form = new ContainerForm();
            Form.Show();
            Application.DoEvents();
        }

        public ContainerForm Form { get; private set; }

        /// <summary>Selects the place of the panel through the container, as a view or the history does.</summary>
        public Control Open(PanelIdentifier identifier)
        {
            Form.SelectPlace(identifier, null);
            Application.DoEvents();
            return Form.CurrentView;
        }

        public void Dispose()
        {
            Form.Dispose();
            Branding.SetValue(null, previous);
        }
    }

    public class ContainerApplicationTests
    {
        [Fact]
        public void TheHostListsEveryPanelOfTheLibraryAndShowsTheChosenView()
        {
            PanelAttribute[] panels = typeof(PanelAttribute).Assembly.GetCustomAttributes(typeof(PanelAttribute), false).Cast<PanelAttribute>().ToArray();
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
            }
        }
    }
}
