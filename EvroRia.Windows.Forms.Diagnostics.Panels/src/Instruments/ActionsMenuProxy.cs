using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;
using EvroRia.Settings;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using EvroRia.Interfaces;
using EvroRia.Design;
using EvroRia.Common;


namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Proxies our menu into the Instruments Panel
    /// </summary>
    public sealed class ActionsMenuProxy : IMenuProxy, IDisposable
    {
        /// <summary>
        /// IContainerApplication
        /// </summary>
        IContainerApplication IMenuProxy.ContainerApplication
        {
            get { return containerApplication; }
            set { containerApplication = value; }
        }

        /// <summary>the menu.</summary>
        ToolStrip IMenuProxy.Menu
        {
            get { return toolStrip; }
        }

        ///<summary>gets / sets the place in the menu for us.
        /// such as Panel, Protocol etc.
        ///</summary>
        IPlace IMenuProxy.Place
        {
            get { return place; }
            set { place = value;  }
        }

        /// <summary>
        /// Our static instance
        /// </summary>
        public static ActionsMenuProxy GlobalInstance
        {
            // The instance is created once when the type initializes. The constructor is private,
            // so this is the only instance.
            get { return globalInstance; }
        }

        /// <summary>
        /// Adds a client to the list of, well...clients.
        /// </summary>
        /// <param name="client">The PanelBase object to add.</param>
        public void AddClient(PanelBase client)
        {
            // There is no duplicate check, so a panel added twice fills the menu twice and is
            // counted twice.
            clients.Add(client);
        }

        /// <summary>
        /// Removes a PanelBase that is disposed, so its dialogs leave the menu.
        /// </summary>
        public void RemoveClient(PanelBase client)
        {
            clients.Remove(client);
        }

        //-------------------------------------------------------//

        /// <summary>
        /// The toolstrip.
        /// </summary>
        private ToolStrip toolStrip;

        /// <summary>
        /// The container menu.
        /// </summary>
        private IContainerApplication containerApplication;

        /// <summary>
        /// The menu.
        /// </summary>
        private ToolStripMenuItem menu;

        /// <summary>
        /// The place in the menu for us.
        /// </summary>
        private IPlace place;

        /// <summary>
        /// The clients.
        /// </summary>
        private List<PanelBase> clients = new List<PanelBase>();

        /// <summary>
        /// Our static instance
        /// </summary>
        private static ActionsMenuProxy globalInstance = new ActionsMenuProxy();

        //-------------------------------------------------------//

        /// <summary>
        /// Private constructor.
        /// </summary>
        private ActionsMenuProxy()
        {
            menu = new ToolStripMenuItem();
            menu.Text = Resources.ActionsMenuProxy_ActionsMenuItem;
            // When menus are merged, this item is inserted at index 4 of the target strip.
            menu.MergeIndex = 4;
            menu.MergeAction = MergeAction.Insert;
            menu.Overflow = ToolStripItemOverflow.AsNeeded;
            // Items are rebuilt on every opening, so they follow the current clients and filter
            // settings.
            menu.DropDownOpening += new EventHandler(menu_DropDownOpening);

            toolStrip = new ToolStrip();
            toolStrip.Items.Add(menu);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ActionsMenuProxy()
        {
            // Call the Dispose method with false for code clarity
            Dispose(false);
        }

        /// <summary>
        /// Disposes us. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes us.
        /// </summary>
        /// <param name="disposing">Instance disposing?</param>
        private void Dispose(bool disposing)
        {
            // On the finalizer path nothing is released, because the ToolStrip objects are managed
            // and must not be touched there.
            if (disposing)
            {
                menu.Dispose();
                toolStrip.Dispose();
            }
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="name">The name of the dialog.</param>
        /// <param name="category">The category of the dialog.</param>
        /// <param name="argument">Optional extra argument.</param>
        /// <param name="forAdr">true if this is an ADR file.</param>
        /// <returns>The results from the dialog.</returns>
        public object ShowDialog(string name, string category, object argument, bool forAdr)
        {
            // Clients are asked in the order they were added, and the first non-null dialog wins;
            // later clients are not asked.
            foreach (PanelBase client in clients)
            {
                PanelFile dialog = client.GetDialog(name, category, forAdr);

                if (dialog != null)
                {
                    return client.ShowDialog(dialog, argument);
                }
            }

            // This is also reached when no client has been added.
            throw new ArgumentException("Dialog not found", "name");
        }

        /// <summary>
        /// the menu opening.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The events associated with the signaled event.</param>
        private void menu_DropDownOpening(object sender, EventArgs e)
        {
            int visibleMenuItemCount = 0, totalMenuItemCount = 0;
            
            // The items are cleared first; otherwise every opening would add another copy of each
            // client's items.
            menu.DropDownItems.Clear();

            foreach (PanelBase client in clients)
            {
                client.PopulateDialogMenu(menu);
                // Counts are summed over all clients, and the figure shown is the total minus this
                // sum. Example: totals of 12 and 9 pass 3 and 12.
                visibleMenuItemCount += client.NumberOfMenuItemsFiltered;
                totalMenuItemCount += client.TotalNumberOfMenuFilterableItems;
            }

            // A disabled placeholder stands in when no client added anything. The summary item
            // below may still be inserted above it.
            if (menu.DropDownItems.Count == 0)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(Resources.ActionsMenuProxy_ActionsMenuItem_NoActions);
                item.Enabled = false;

                menu.DropDownItems.Add(item);
            }

            if (visibleMenuItemCount > 0)
            {
                // The query is deferred, so ActiveFilterList and its settings reads run again for
                // each enumeration below.
                IEnumerable<string> activeFilterNames = ActiveFilterList().OrderBy(p => p.ToDisplayString()).Select(f => f.ToDisplayString());

                string tooltipString = string.Format(CultureInfo.CurrentCulture, Resources.Tooltip_Format_ActionsShowingSelectedContent,
                    string.Join(", ", activeFilterNames), string.Empty);

                // With no active filter the joined list would be empty, so a fixed message
                // replaces the whole first line. The count line is still appended.
                if (activeFilterNames.Count() == 0)
                {
                    tooltipString = Resources.Tooltip_FilterShowingOnlyEssentialContent;
                }

                tooltipString = tooltipString + Environment.NewLine +
                    string.Format(CultureInfo.CurrentCulture, Resources.Tooltip_Format_ActionsFilterCountDescription,
                        totalMenuItemCount - visibleMenuItemCount, totalMenuItemCount);

                ToolStripMenuItem verboseModeItem = new ToolStripMenuItem(
                    string.Format(CultureInfo.CurrentCulture, Resources.ActionsMenu_ShowingFilteredActionsCount,
                        totalMenuItemCount - visibleMenuItemCount, totalMenuItemCount));

                verboseModeItem.ToolTipText = tooltipString;
                // The item is disabled, so the summary is informational and cannot be clicked.
                verboseModeItem.Enabled = false;

                // Index 0 puts the summary above every client item.
                menu.DropDownItems.Insert(0, verboseModeItem);
            }
        }

        /// <summary>
        /// This lists every FilterTypes value except None whose flag in the "Filters" group reads
        /// true, in enum order; the caller does the sorting.
        /// </summary>
        private static List<FilterTypes> ActiveFilterList()
        {
            List<FilterTypes> filterList = new List<FilterTypes>();
            filterList.Clear();

            // The enum member name is the settings key, so renaming a member changes which setting
            // it reads.
            foreach (FilterTypes filterType in Enum.GetValues(typeof(FilterTypes)))
            {
                if (FilterTypes.AlwaysVisible != filterType)
                {
                    if (true == SettingsManager.GlobalInstance.GetValue<bool>(filterType.ToString(), "Filters", true))
                    {
                        filterList.Add(filterType);
                    }
                }
            }
            return filterList;
        }
    }
}
