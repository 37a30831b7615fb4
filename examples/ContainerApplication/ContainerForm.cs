using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.CrashHandling;
using EvroRia.Interfaces;
using EvroRia.Net;
using EvroRia.Reflection;
using EvroRia.Windows.Forms;

namespace EvroRia.ContainerApplication
{
    /// <summary>
    /// The host's main window: a places bar filled from the [assembly: Panel] attributes of EvroRia.dll, the chosen
    /// place's view beside it, and the menu strip into which the shown view's menu proxy merges its menu.
    /// </summary>
    public sealed class ContainerForm : Form, IContainerApplication
    {
        private readonly MenuStrip menu = new MenuStrip();
        private readonly PlacesBar placesBar = new PlacesBar();
        private readonly Panel content = new Panel();
        private readonly Dictionary<IPlace, PanelAttribute> panels = new Dictionary<IPlace, PanelAttribute>();
        private readonly Dictionary<IPlace, IMenuProxy> proxies = new Dictionary<IPlace, IMenuProxy>();
        private readonly Dictionary<IPlace, Control> views = new Dictionary<IPlace, Control>();
        private IMenuProxy mergedProxy;

        public ContainerForm()
        {
            // The program's message boxes take the open form of this name as their owner.
            Name = "MainForm";
            Text = ApplicationInformation.ProductName;
            Size = new System.Drawing.Size(1024, 700);
            content.Dock = DockStyle.Fill;
            placesBar.Dock = DockStyle.Left;
            Controls.Add(content);
            Controls.Add(placesBar);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // The views print through PrintHelper's hidden browser, which the main form hosts.
            PrintHelper.Initialize();
            PrintHelper.SetParent(this);
            AddServerMenu();
            AddHelpMenu();

            foreach (PanelAttribute panel in typeof(PanelAttribute).Assembly.GetCustomAttributes(typeof(PanelAttribute), false))
            {
                if (ApplicationInformation.IsViewVisible(panel.PositionIdentifier))
                {
                    IPlace place = placesBar.Add(panel);
                    panels.Add(place, panel);
                    if (panel.MenuProxy != null)
                    {
                        PropertyInfo global = panel.MenuProxy.GetProperty("GlobalInstance", BindingFlags.Public | BindingFlags.Static);
                        IMenuProxy proxy = (IMenuProxy)(global != null ? global.GetValue(null, null) : Activator.CreateInstance(panel.MenuProxy));
                        proxy.ContainerApplication = this;
                        proxy.Place = place;
                        proxies.Add(place, proxy);
                    }
                }
            }

            placesBar.Width = Math.Max(placesBar.IdealWidth, 120);
            placesBar.SelectionChange += (sender, e) => ShowPlace(e.Place);
            placesBar.SelectionClick += (sender, e) => ShowPlace(e.Place);
            if (placesBar.SelectedIndex >= 0)
            {
                ShowPlace(placesBar.Places[placesBar.SelectedIndex]);
            }
        }

        /// <summary>
        /// The host's Server menu: connect to the server (009: log on, upload what was recorded, get the unit package)
        /// and export the tool licence it delivered. The server data are loaded first; a connection that installed
        /// downloaded components closes the host so that they can be installed.
        /// </summary>
        private void AddServerMenu()
        {
            ServerDataManager.GlobalInstance.Load();
            ToolLicenseInformationExportToolLicenseCommand export = new ToolLicenseInformationExportToolLicenseCommand();
            ToolStripMenuItem exportItem = new ToolStripMenuItem(export.DisplayName, null, (sender, e) => export.Execute());
            ToolStripMenuItem connectItem = new ToolStripMenuItem("&Connect to Server", null, (sender, e) => ConnectToServer());
            ToolStripMenuItem server = new ToolStripMenuItem("&Server", null, connectItem, exportItem);
            server.DropDownOpening += (sender, e) =>
            {
                connectItem.Enabled = !ServerClient.GlobalInstance.InUse;
                export.RaiseCanExecuteChanged();
                exportItem.Enabled = export.CanExecute;
            };
            menu.Items.Add(server);
            EventHandler<ClientConnectionCompleteEventArgs> complete = (sender, e) =>
            {
                if (e.Status == ClientConnectionCompleteStatus.ApplicationShutdown)
                {
                    Close();
                }
            };
            ServerClient.GlobalInstance.Complete += complete;
            Disposed += (sender, e) => ServerClient.GlobalInstance.Complete -= complete;
        }

        /// <summary>
        /// The host's Help menu: About shows the component information groups, whose commands (the panels' exports and
        /// validation among them) are its buttons, as the File Converter's About does.
        /// </summary>
        private void AddHelpMenu()
        {
            ToolStripMenuItem about = new ToolStripMenuItem("&About...", null, (sender, e) =>
            {
                using (AboutDialog dialog = new AboutDialog(ComponentInformationGroups.GlobalInstance))
                {
                    dialog.ShowDialog(this);
                }
            });
            menu.Items.Add(new ToolStripMenuItem("&Help", null, about));
        }

        /// <summary>Asks the server about the units connected and uploads the settings saved for it.</summary>
        private static void ConnectToServer()
        {
            Collection<UnitInformation> requests = new Collection<UnitInformation>();
            foreach (SapiLayer1.Channel channel in SapiManager.GlobalInstance.ActiveChannels.Where(c => c.Online))
            {
                string engine = SapiManager.GetEngineSerialNumber(channel);
                string vehicle = SapiManager.GetVehicleIdentificationNumber(channel);
                if ((Utility.IsProvided(engine) || Utility.IsProvided(vehicle)) && !requests.Any(unit => unit.IsSameIdentification(engine, vehicle)))
                {
                    requests.Add(new UnitInformation(engine ?? string.Empty, vehicle ?? string.Empty, UnitInformation.UnitStatus.Pending));
                }
            }

            Collection<UnitInformation> uploads = new Collection<UnitInformation>();
            ServerDataManager.GlobalInstance.GetUploadUnits(uploads, ServerDataManager.UploadType.Settings);
            ServerClient.GlobalInstance.Go(requests, uploads);
        }

        public PlacesBar PlacesBar
        {
            get { return placesBar; }
        }

        /// <summary>The view shown in the content area; null before any.</summary>
        public Control CurrentView
        {
            get { return content.Controls.Cast<Control>().FirstOrDefault(c => c.Visible); }
        }

        public ITroubleshooting Troubleshooting
        {
            get
            {
                IPlace place = panels.Keys.FirstOrDefault(p => p.Identifier == PanelIdentifier.Troubleshooting);
                if (place == null)
                {
                    return null;
                }

                PreloadPlace(place);
                return views[place] as ITroubleshooting;
            }
        }

        public ToolStrip Menu
        {
            get { return menu; }
        }

        public void SelectPlace(IPlace place)
        {
            placesBar.SelectMatch(place);
        }

        public void SelectPlace(PanelIdentifier place, string location)
        {
            placesBar.SelectMatch(place);
        }

        /// <summary>Creates the place's view, hidden in the content area, unless it exists.</summary>
        public void PreloadPlace(IPlace place)
        {
            if (!views.ContainsKey(place) && panels.ContainsKey(place))
            {
                Control view = (Control)Activator.CreateInstance(panels[place].Type);
                views.Add(place, view);
                view.Visible = false;
                view.Dock = DockStyle.Fill;
                content.Controls.Add(view);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The menu proxies outlive the window: the merged one takes its menu back.
            if (disposing && mergedProxy != null && mergedProxy.Menu != null)
            {
                ToolStripManager.RevertMerge(menu, mergedProxy.Menu);
            }

            base.Dispose(disposing);
        }

        private void ShowPlace(IPlace place)
        {
            PreloadPlace(place);
            foreach (KeyValuePair<IPlace, Control> view in views)
            {
                view.Value.Visible = view.Key.Equals(place);
                // A view that does something on activation is told when it is shown and when it is left.
                ISupportActivation activation = view.Value as ISupportActivation;
                if (activation != null && view.Value.Visible)
                {
                    activation.Activate();
                }
                else if (activation != null)
                {
                    activation.Deactivate();
                }
            }

            IMenuProxy proxy;
            proxies.TryGetValue(place, out proxy);
            if (proxy != null)
            {
                // One proxy may serve several places (the panels' actions menu): it works for the one shown.
                proxy.Place = place;
            }

            if (mergedProxy != proxy)
            {
                if (mergedProxy != null && mergedProxy.Menu != null)
                {
                    ToolStripManager.RevertMerge(menu, mergedProxy.Menu);
                }

                if (proxy != null && proxy.Menu != null)
                {
                    ToolStripManager.Merge(proxy.Menu, menu);
                }

                mergedProxy = proxy;
            }
        }
    }
}
