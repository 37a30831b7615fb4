/*
 * A single process-wide provider of theme definitions and the active theme. Construction adds a
 * built-in "Default" definition at index 0 and then loads every *.xml file found under the themes
 * directory, walking its subdirectories. It then restores the saved theme name and font scale.
 * Dispose writes both back to settings. The active theme's ThemeChanged and BlinkEvent are raised
 * again as the provider's own events, and those subscriptions move whenever ActiveTheme is
 * replaced.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using EvroRia.Common;
    using EvroRia.Common.Status;
    using EvroRia.Settings;

    public class ThemeProvider : IDisposable
    {
        #region Member Variables
        /// <summary>
        /// Index 0 is always the Default definition because the constructor adds it first, and the
        /// fallback in ActiveTheme relies on this.
        /// </summary>
        private readonly List<ThemeDefinition> themeDefinitionCollection = new List<ThemeDefinition>();

        /// <summary>
        /// This is created during type initialization, so the directory scan and settings read run
        /// the first time the class is used, and an exception there surfaces as a
        /// TypeInitializationException.
        /// </summary>
        private static ThemeProvider themeProvider = new ThemeProvider();

        private ThemeDefinition activeTheme;

        private bool disposed;
        #endregion

        #region Event handling
        public event EventHandler ThemeChanged;

        public event EventHandler<BlinkEventArgs> BlinkEvent;
        #endregion

        #region Constructor
        private ThemeProvider()
        {
            // Always create a default theme definition.
            ThemeDefinition definition = new ThemeDefinition();
            definition.BeginInit();
            definition.Name = "Default";
            definition.EndInit();
            this.themeDefinitionCollection.Add(definition);

            if (Directory.Exists(Directories.Themes))
            {
                this.ProcessDirectory(Directories.Themes);
            }

            // This must come after loading, because LoadSettings looks up the loaded definitions
            // by name.
            this.LoadSettings();
        }

        /// <summary>
        /// The finalizer path skips SaveSettings, so settings are saved only when Dispose is called
        /// explicitly.
        /// </summary>
        ~ThemeProvider()
        {
            this.Dispose(false);
        }
        #endregion

        #region Public properties
        public static ThemeProvider GlobalInstance
        {
            get 
            {
                return ThemeProvider.themeProvider; 
            }
        }

        public ThemeDefinition ActiveTheme
        {
            get
            {
                // The first read with nothing active picks Default and subscribes to it, without
                // raising ThemeChanged.
                if (this.activeTheme == null)
                {
                    this.activeTheme = this.themeDefinitionCollection[0];
                    this.activeTheme.ThemeChanged += this.OnThemeChanged;
                    this.activeTheme.BlinkEvent += this.OnBlink;
                }

                return this.activeTheme;
            }
            
            set
            {
                // Unsubscribing from the old theme stops its events from still reaching this
                // provider.
                if (this.activeTheme != null)
                {
                    this.activeTheme.ThemeChanged -= this.OnThemeChanged;
                    this.activeTheme.BlinkEvent -= this.OnBlink;
                }

                this.activeTheme = value;

                this.activeTheme.ThemeChanged += this.OnThemeChanged;
                this.activeTheme.BlinkEvent += this.OnBlink;

                // ThemeChanged is raised on every assignment, even when the same definition is
                // assigned again.
                this.InternalThemeChanged();
            }
        }

        private void InternalThemeChanged()
        {
            if (ThemeChanged != null)
            {
                ThemeChanged(this, new EventArgs());
            }
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            this.InternalThemeChanged();
        }

        private void OnBlink(object sender, BlinkEventArgs e)
        {
            if (this.BlinkEvent != null)
            {
                this.BlinkEvent(this, e);
            }
        }

        public IList<ThemeDefinition> ThemeDefinitions
        {
            // Returns a read-only view, so callers cannot add or remove definitions but do see the
            // live list.
            get { return this.themeDefinitionCollection.AsReadOnly(); }
        }
        #endregion

        #region Public methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        
        #region Private methods
        private void Dispose(bool disposing)
        {
            // The disposed flag makes SaveSettings run at most once; calling Dispose again does
            // nothing.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.SaveSettings();
                }
            }

            this.disposed = true;
        }
        #endregion
        
        #region Private methods
        private void ProcessDirectory(string path)
        {
            // Files in a folder load before its subfolders are searched. This order sets each
            // definition's place in ThemeDefinitions, and so decides which definition wins when
            // two share a name.
            string[] files = Directory.GetFiles(path, "*.xml");
            foreach (string fileName in files)
            {
                this.LoadTheme(fileName);
            }

            string[] directories = Directory.GetDirectories(path);
            foreach (string directory in directories)
            {
                this.ProcessDirectory(directory);
            }
        }
        
        private void LoadTheme(string path)
        {
            ArrayList messages = null;
            ThemeDefinition definition = ThemeXmlDocument.Deserialize(path, out messages);

            // Every reported exception is logged as a warning, even when a definition is still
            // returned, so a theme can load with warnings.
            foreach (Exception exception in messages)
            {
                this.ReportLoadFailure(path, exception.Message);
            }

            if (definition != null)
            {
                this.themeDefinitionCollection.Add(definition);
            }
        }

        private void ReportLoadFailure(string path, string message)
        {
            // The message uses the invariant culture, for example "Theme 'dark.xml' could not be
            // loaded (reason)."
            StatusLog.Add(new StatusMessage(String.Format(CultureInfo.InvariantCulture, "Theme '{0}' could not be loaded ({1}).", path, message), StatusMessageType.Warning, this));
        }
        
        private void LoadSettings()
        {
            // The null default means that when nothing is saved, the settings step is skipped and
            // the lazy fallback to Default applies.
            ThemeSettings settings = SettingsManager.GlobalInstance.GetValue<ThemeSettings>("Theme", "Instruments", null);

            if (settings != null)
            {
                foreach (ThemeDefinition definition in this.ThemeDefinitions)
                {
                    // The names are compared with ordinal, case-sensitive equality, and the first
                    // match in load order wins.
                    if (settings.Name == definition.Name)
                    {
                        this.ActiveTheme = definition;
                        break;
                    }
                }

                // The font scale is applied even when no name matched. In that case the getter
                // falls back to Default, and the saved scale lands on Default.
                this.ActiveTheme.FontScale = settings.TextSize;
            }
        }

        private void SaveSettings()
        {
            // Reading ActiveTheme here can itself trigger the fallback to Default if nothing was
            // ever chosen.
            ThemeDefinition definition = this.ActiveTheme;
            ThemeSettings settings = new ThemeSettings();
            settings.Name = definition.Name;
            settings.TextSize = definition.FontScale;

            SettingsManager.GlobalInstance.SetValue<ThemeSettings>("Theme", "Instruments", settings, false);
        }
        #endregion
    }
}
