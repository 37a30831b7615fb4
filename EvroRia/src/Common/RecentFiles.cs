using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using EvroRia.Settings;
using System.IO;

namespace EvroRia.Common
{
    /// <summary>
    /// Class for controling up to <see cref="maximumRecentFiles"/> Recent Files.
    /// </summary>
    public sealed class RecentFiles
    {
        #region Private Member Fields

        private ToolStripMenuItem recentFilesToolStripMenuItem;
        /// <summary>
        /// The menu holds at most this many items, and the same number of settings slots are read
        /// and written.
        /// </summary>
        private int maximumRecentFiles;
        private string settingsManagerName;
        private string settingsManagerGroup;

        #endregion Private Member Fields

        #region Public Properties

        /// <summary>
        /// Event that will fire when a recent file has been selected
        /// </summary>
        public event EventHandler RecentFileClicked;

        #endregion Public Properties

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentFiles"/> class.
        /// </summary>
        /// <param name="recentFilesToolStripMenuItem">The recent files tool strip menu item.</param>
        /// <param name="settingsManagerName">Name of the settings manager.</param>
        /// <param name="settingsManagerGroup">The settings manager group.</param>
        public RecentFiles(ToolStripMenuItem recentFilesToolStripMenuItem, string settingsManagerName, string settingsManagerGroup, int maximumRecentFiles)
        {
            #region Error Checking
            if (recentFilesToolStripMenuItem == null)
            {
                throw new ArgumentNullException("recentFilesToolStripMenuItem");
            }

            // Settings keys are the group name followed by the slot index, e.g. "File0", "File1",
            // so the group must be non-empty.
            if (string.IsNullOrEmpty(settingsManagerGroup))
            {
                throw new ArgumentOutOfRangeException("settingsManagerGroup");
            }

            if (string.IsNullOrEmpty(settingsManagerName))
            {
                throw new ArgumentOutOfRangeException("settingsManagerName");
            }
            #endregion Error Checking

            this.settingsManagerName = settingsManagerName;
            this.settingsManagerGroup = settingsManagerGroup;
            this.recentFilesToolStripMenuItem = recentFilesToolStripMenuItem;
            this.maximumRecentFiles = maximumRecentFiles;
            // Replaces any drop-down items already on the menu with the entries stored in
            // settings.
            PopulateRecentFiles();
        }

        #endregion Construction

        #region Public Methods

        /// <summary>
        /// Method to add a recent file path to the tool strip menu item
        /// </summary>
        /// <param name="path">The path of the recently loaded file</param>
        public void AddRecentFile(string path)
        {
            // Paths that do not exist are ignored entirely: no menu change, no settings write, no
            // shell call.
            if (File.Exists(path))
            {
                recentFilesToolStripMenuItem.Enabled = true;
                // The item's Name is the path, so RemoveByKey drops an earlier entry for the same
                // file and re-adding moves it to the top.
                ToolStripMenuItem newMenuItem = new ToolStripMenuItem(path, null, new EventHandler(menuRecentFile_Click), path);

                recentFilesToolStripMenuItem.DropDownItems.RemoveByKey(newMenuItem.Name);
                recentFilesToolStripMenuItem.DropDownItems.Insert(0, newMenuItem);

                // One removal is enough because each add grows the list by at most one item.
                if (recentFilesToolStripMenuItem.DropDownItems.Count > maximumRecentFiles)
                {
                    recentFilesToolStripMenuItem.DropDownItems.RemoveAt(recentFilesToolStripMenuItem.DropDownItems.Count - 1);
                }

                // Slot 0 always holds the newest entry and the slots follow menu order.
                // Slots past the last menu item are overwritten with an empty path.
                for (int i = 0; i < maximumRecentFiles; i++)
                {
                    string slotValue = i < recentFilesToolStripMenuItem.DropDownItems.Count ? recentFilesToolStripMenuItem.DropDownItems[i].Text : string.Empty;
                    SettingsManager.GlobalInstance.SetValue(settingsManagerName, string.Format(CultureInfo.InvariantCulture, "{0}{1}", settingsManagerGroup, i), new StringSetting(slotValue), false);
                }

                // Also adds the file to the Windows shell recent documents list. SHARD_PATHW
                // matches the wide-string marshalling of the path. There is no such shell outside Windows.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) NativeMethods.SHAddToRecentDocs(NativeMethods.ShellAddToRecentDocsFlags.SHARD_PATHW, path);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Populates the recent files.
        /// </summary>
        private void PopulateRecentFiles()
        {
            recentFilesToolStripMenuItem.DropDownItems.Clear();
            StringSetting defaultStringSetting = new StringSetting(string.Empty);

            for (int i = 0; i < maximumRecentFiles; i++)
            {
                StringSetting path = SettingsManager.GlobalInstance.GetValue(settingsManagerName, string.Format(CultureInfo.InvariantCulture, "{0}{1}", settingsManagerGroup, i), defaultStringSetting);

                // GetValue hands back the default instance for a missing key, and reading stops at
                // the first gap because slots are written contiguously from 0.
                if (ReferenceEquals(path, defaultStringSetting))
                {
                    return;
                }

                // Files deleted since they were saved are skipped, but later slots are still read.
                if (File.Exists(path.Value))
                {
                    ToolStripMenuItem newMenuItem = new ToolStripMenuItem(path.Value, null, new EventHandler(menuRecentFile_Click), path.Value);
                    recentFilesToolStripMenuItem.DropDownItems.Add(newMenuItem);
                }

                // The menu is enabled once any slot exists, even if its file is gone. It is never
                // disabled here.
                recentFilesToolStripMenuItem.Enabled = true;
            }
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Occurs when recent file is clicked.
        /// </summary>
        private void menuRecentFile_Click(object sender, EventArgs e)
        {
            if (RecentFileClicked != null)
            {
                // sender is the clicked ToolStripMenuItem, whose Text and Name are the file path.
                RecentFileClicked(sender, e);
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Class for Native Methods for a Load Dialog Recent Files List
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// Method to add an item to the Load Dialog Recent Files List
            /// </summary>
            /// <param name="flag">Meta Flag typing the pszPath parameter</param>
            /// <param name="path">Path of the file to be added</param>
            [DllImport("shell32.dll")]
            public static extern void SHAddToRecentDocs(ShellAddToRecentDocsFlags flag, [MarshalAs(UnmanagedType.LPWStr)] string path);

            /// <summary>
            /// Types of path objects that can be added to the Load Dialog Recent Files List
            /// </summary>
            public enum ShellAddToRecentDocsFlags : int
            {
                /// <summary>
                /// Values are passed unchanged to shell32 and must equal the Windows SHARD
                /// constants.
                /// </summary>
                SHARD_PIDL = 0x00000001,
                SHARD_PATHA = 0x00000002,
                SHARD_PATHW = 0x00000003,
            }
        }
    }
}
