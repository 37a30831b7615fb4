/*
 * Base user control for diagnostic panels that reach ECU channels, services and instruments
 * through the global SAPI manager, and that log missing items to the status log instead of
 * throwing. On load it finds an embedded shared procedure integration component, hooks parent form
 * closing and active channel list changes, and calls OnChannelsChanged once; Dispose undoes those
 * subscriptions. Channel lookup takes flags that choose between live channels and an open log
 * file. The panel also implements find, walking child controls in screen order and keeping the
 * current match in a BorderRectangle.
 */
using EvroRia.Design;
using EvroRia.Extensions.SharedProcedures;
using EvroRia.Help;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Windows.Forms;
using SapiLayer1;
using EvroRia.Common;
using EvroRia.Common.Status;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Attaches SurfaceDesigner as the root designer, so the panel can be opened as a design
    /// surface of its own.
    /// </summary>
    [Designer(typeof(SurfaceDesigner), typeof(IRootDesigner))]
    public class CustomPanel : ContextHelpControl, IProvideHtml, ISupportEdit, ISearchable
    {
        /// <summary>
        /// Name of shared procedure for committing the adapted values to nonvolatile memory
        /// </summary>
        protected const string CommitToPermanentMemoryServiceName = "CommitToPermanentMemoryService";

        /// <summary>
        /// OnLoad searches it for the shared procedure integrator and Dispose disposes it; it stays
        /// null unless a subclass assigns it.
        /// </summary>
        protected System.ComponentModel.IContainer components;

        /// <summary>
        /// Captured from the global SAPI manager once in the constructor and used for ECU lookups
        /// and log labelling.
        /// </summary>
        private Sapi sapi;

        /// <summary>
        /// Holds the highlight for the current search match; it is non-null exactly while
        /// CurrentFoundControl has a value.
        /// </summary>
        private BorderRectangle borderRectangle;

        #region internal properties

        /// <summary>
        /// Assigned in OnLoad and left null when the panel contains no such component.
        /// </summary>
        internal EvroRia.Extensions.SharedProcedures.SharedProcedureIntegrationComponent SharedProcedureIntegrator { get; private set; }
        internal PanelFile PanelFile { get; set; }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised from the parent form's FormClosing with the same sender and arguments, so a
        /// handler can set Cancel to keep the form open.
        /// </summary>
        [Description("Occurs when the parent form is closing. Use to prohibit the close if necessary, or to unsubscribe from any global events.")]
        public event EventHandler<FormClosingEventArgs> ParentFormClosing;

        #endregion

        #region Public Methods

        /// <summary>
        /// This method is called whenever the full list of active channels changes. It should recalculate
        /// any layout adjustments necessary to accommodate a different number of vertical tabs.
        /// </summary>
        public virtual void OnChannelsChanged()
        { }


        #endregion


        #region Protected Methods

        #region Item Access

        /// <summary>
        /// Releases resources and unsubscribes from global and parent form events.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Mirrors the subscriptions made in OnLoad; the global manager outlives the panel,
                // so a handler left attached would keep the disposed panel reachable and still
                // being called.
                SapiManager.GlobalInstance.ActiveChannelsListChanged -= ActiveChannelsListChanged;

                if ( ParentForm != null) 
                {
                    ParentForm.FormClosing -= ParentForm_FormClosing;
                }

                if ( components != null )
                {
                    components.Dispose();
                }

                if ( borderRectangle != null )
                {
                    borderRectangle.Dispose();
                    // With the field null, CurrentFoundControl reports no match afterwards.
                    borderRectangle = null;
                }
            }
            base.Dispose( disposing );
        }
        #endregion
        #region Constructor
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(CustomPanel));
            this.SuspendLayout();

            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "CustomPanel";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Subscriptions wait for Load because ParentForm is only known once the control sits on a
        /// form, and a subclass can only assign components after this base constructor has run.
        /// </summary>
        public CustomPanel()
        {
            InitializeComponent();
            sapi = SapiManager.GlobalInstance.Sapi;
            Load += OnLoad;
        }

        /// <summary>
        /// Find the embedded shared procedure integration component within the panel, and integrate
        /// it in the standard way.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            if (components != null)
            {
                // If several integration components exist, only the first is used.
                SharedProcedureIntegrator = components.Components.OfType<SharedProcedureIntegrationComponent>().FirstOrDefault();
            }

            if (SharedProcedureIntegrator != null && SharedProcedureIntegrator.ProcedureStatusMessageTarget != null)
            {
                // Right-clicks on the status message target open the manipulation menu for the
                // procedure selected in the integrator's drop-down.
                SharedProcedureIntegrator.ProcedureStatusMessageTarget.MouseUp += ProcedureStatusMessageTarget_MouseUp;
            }

            if (ParentForm != null)
            {
                ParentForm.FormClosing += ParentForm_FormClosing;
            }

            SapiManager.GlobalInstance.ActiveChannelsListChanged += ActiveChannelsListChanged;
            // Called once immediately so the layout fits the channels already active at load time,
            // not only after the first change.
            OnChannelsChanged();
        }

        private void ProcedureStatusMessageTarget_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var procedure = SharedProcedureIntegrator.ProceduresDropDown.SelectedProcedure;
                if (procedure != null && ManipulationForm.CanManipulate(procedure))
                {
                    // The menu appears at the click point, converted to screen coordinates of the
                    // control that raised the event.
                    ManipulationForm.ShowManipulationMenuStrip((sender as Control).PointToScreen(e.Location), procedure);
                }

            }
        }

        #endregion

        #region Channel support

        private void ActiveChannelsListChanged( 
            object sender, 
            EventArgs e )
        {
            OnChannelsChanged();
        }

        /// <summary>
        /// Returns the first channel whose ECU matches; with byIdentifier the name is first
        /// resolved to an ECU through SAPI and channels are compared by that ECU's identifier, so
        /// an unknown name gives null.
        /// </summary>
        private Channel GetChannel( ChannelBaseCollection channels, string ecuName, bool byIdentifier)
        {
            if (byIdentifier)
            {
                var ecu = sapi.Ecus[ecuName];   // SAPI looks up by identifier first, then name
                if(ecu != null)
                    return channels.Where(ch => ch.Ecu.Identifier == ecu.Identifier).FirstOrDefault();
            }
            else
                return channels.Where(ch => ch.Ecu.Name == ecuName).FirstOrDefault();

            return null;
        }

        protected Channel GetChannel(string ecuName, ChannelLookupOptions channelLookupOptions)
        {
            // For example, Online | ByIdentifier (5) gives 5 & 4 == 4, so byIdentifier is true.
            var byIdentifier = (channelLookupOptions & ChannelLookupOptions.ByIdentifier) == ChannelLookupOptions.ByIdentifier;

            // Only one mode applies: with no log file open only the Online flag counts, with a log
            // file open only the LogFile flag counts, and both search ActiveChannels. So Online
            // alone returns null while a log file is open, and None always returns null.
            if (!SapiManager.GlobalInstance.LogFileIsOpen)
            {
                if ((channelLookupOptions & ChannelLookupOptions.Online) == ChannelLookupOptions.Online)
                {
                    // Online
                    return GetChannel(SapiManager.GlobalInstance.ActiveChannels, ecuName, byIdentifier);
                }
            }
            else if ((channelLookupOptions & ChannelLookupOptions.LogFile) == ChannelLookupOptions.LogFile)
            {
                return GetChannel( SapiManager.GlobalInstance.ActiveChannels, ecuName, byIdentifier);
            }

            return null;
        }

        /// <summary>
        /// Lookup for live channels only; unlike the flagged overload, it logs a program error when
        /// nothing is found.
        /// </summary>
        protected Channel GetChannel( string ecuName )
        {
            var channel = GetChannel( ecuName, ChannelLookupOptions.Online );

            if( channel == null )
            {
                StatusLog.Add( new StatusMessage(
                    string.Format( System.Globalization.CultureInfo.InvariantCulture,
                        "Could not find channel for {0}", ecuName ),
                    StatusMessageType.ProgramError, this ) );
            }

            return channel;
        }
        #endregion
        #region Service Execution
        /// <summary>
        /// Returns false and logs, rather than throwing, for an offline channel or a
        /// CaesarException; other exceptions from Execute still propagate. The service and its
        /// Channel must be non-null.
        /// </summary>
        protected static bool ExecuteService( Service service )
        {
            bool success = true;

            if( service.Channel.Online )
            {
                try
                {
                    service.Execute( true );
                }
                catch( CaesarException ce )
                {
                    StatusLog.Add( new StatusMessage(
                        ce.Message, StatusMessageType.ProgramError, service ) );

                    success = false;
                }
            }
            else
            {
                StatusLog.Add( new StatusMessage(
                    string.Format( System.Globalization.CultureInfo.InvariantCulture,
                    "ExecuteService({0}) failed - channel is offline", service.Name ),
                    StatusMessageType.ProgramNotice, service ) );
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Defaults to a live-channel lookup.
        /// </summary>
        protected Service GetService(string ecuName, string serviceQualifierName)
        {
            return GetService(ecuName, serviceQualifierName, ChannelLookupOptions.Online);
        }

        /// <summary>
        /// Returns null when the channel or the service is missing; only a missing service is
        /// logged, because the flagged GetChannel logs nothing.
        /// </summary>
        protected Service GetService(string ecuName, string serviceQualifierName, ChannelLookupOptions channelLookupOptions)
        {
            Service service = null;

            var channel = GetChannel(ecuName, channelLookupOptions);

            if (channel != null)
            {
                service = channel.Services[serviceQualifierName];

                if (service == null)
                {
                    StatusLog.Add(new StatusMessage(
                        string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "Could not find service {0}.{1}", ecuName, serviceQualifierName ),
                        StatusMessageType.ProgramError, this));
                }


            }
            return service;
        }

        protected Instrument GetInstrument(string ecuName, string instrumentQualifierName)
        {
            return GetInstrument( ecuName, instrumentQualifierName, ChannelLookupOptions.Online );
        }

        /// <summary>
        /// Mirrors GetService: a missing channel gives null with no log entry, and a missing
        /// instrument gives null with a logged error.
        /// </summary>
        protected Instrument GetInstrument(string ecuName, string instrumentQualifierName, ChannelLookupOptions channelLookupOptions)
        {
            Instrument instrument = null;

            var channel = GetChannel(ecuName, channelLookupOptions);

            if (channel != null)
            {
                instrument = channel.Instruments[instrumentQualifierName];

                if (instrument == null)
                {
                    StatusLog.Add(new StatusMessage(
                        string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            "Could not find instrument {0}.{1}", ecuName, instrumentQualifierName ),
                        StatusMessageType.ProgramError, this));
                }


            }
            return instrument;

        }
        #endregion

        /// <summary>
        /// If the named ECU provides the service specified by CommitToPermanentMemory,
        /// then execute it.
        /// </summary>
        /// <param name="ecuName"></param>
        protected void CommitToPermanentMemory(string ecuName)
        {
            CommitToPermanentMemory(ecuName, ChannelLookupOptions.Online);
        }

        /// <summary>
        /// Does nothing unless the channel exists and its ECU properties contain
        /// CommitToPermanentMemoryServiceName; that property's value names the service to run, and
        /// exceptions from Execute are not caught here.
        /// </summary>
        protected void CommitToPermanentMemory(string ecuName, ChannelLookupOptions channelLookupOptions)
        {
            var channel = GetChannel(ecuName, channelLookupOptions);

            if (channel != null)
            {
                if (channel.Ecu.Properties.ContainsKey(CommitToPermanentMemoryServiceName))
                {
                    channel.Services.Execute(channel.Ecu.Properties[CommitToPermanentMemoryServiceName], true);
                }
            }
        }

        /// <summary>
        /// Execute the Parameters Read operation for the given ECU (channel)
        /// </summary>
        /// <param name="ecuName"></param>
        protected void ReadParameters(string ecuName)
        {
            ReadParameters(ecuName, ChannelLookupOptions.Online);
        }

        /// <summary>
        /// Runs ProcessVcp into two local memory streams first and then reads the parameters;
        /// nothing happens when the channel is not found.
        /// </summary>
        protected void ReadParameters(string ecuName, ChannelLookupOptions channelLookupOptions)
        {
            var channel = GetChannel(ecuName, channelLookupOptions);

            if (channel != null)
            {
                MemoryStream outMs = new MemoryStream();
                MemoryStream statusMs = new MemoryStream();

                channel.Parameters.ProcessVcp(outMs, statusMs, true);

                channel.Parameters.Read(false);
            }
        }

        protected void AddStatusMessage(string message)
        {
            StatusLog.Add(new StatusMessage(message, StatusMessageType.ProgramNotice, this));
        }

        /// <summary>
        /// Writes a label only when SAPI is available, file logging is active and the message is
        /// non-empty; otherwise the call is ignored.
        /// </summary>
        protected void LabelLog(string prefix, string resultMessage)
        {
            if(sapi != null)
            {
                if (sapi.LogFiles.Logging && !string.IsNullOrEmpty(resultMessage))
                {
                    sapi.LogFiles.LabelLogWithPrefix(prefix, resultMessage);
                }
            }
        }

        #endregion

        #region Private Methods

        private void ParentForm_FormClosing( object sender, FormClosingEventArgs e )
        {
            // The null check avoids a NullReferenceException when no handler is subscribed.
            if( ParentFormClosing != null )
            {
                ParentFormClosing( sender, e );
            }
        }
        #endregion

        #region Help Support

        /// <summary>
        /// Link for content help
        /// </summary>
        [Category( "Help" )]
        [Description("The link to display when context-sensitive help is requested for this panel.")]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible)]
        public Link ContextLink
        {
            get { return base.ContextLink; }
            // Writes through the base SetLink method; the property is redeclared here so the
            // designer serializes it.
            set { base.SetLink( value ); }
        }

        /// <summary>
        /// Link for alternate content help
        /// </summary>
        [Category( "Help" )]
        [Description("The link to display when alternate context-sensitive help is requested for this panel.")]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible)]
        public Link AlternateContextLink
        {
            get { return base.AlternateContextLink; }
            set { base.SetAlternateLink( value ); }
        }

        #endregion

        #region IProvideHtml Members

        /// <summary>
        /// Default for IProvideHtml: no HTML is offered until a subclass overrides these members.
        /// </summary>
        [Browsable( false )]
        public virtual bool CanProvideHtml
        {
            get { return false; }
        }

        public virtual string ToHtml()
        {
            return string.Empty;
        }

        [Browsable( false )]
        public virtual string StyleSheet
        {
            get { return string.Empty; }
        }

        #endregion

        #region ISupportEdit Members

        /// <summary>
        /// Defaults for ISupportEdit: every capability reports false and every action does nothing
        /// until a subclass overrides it.
        /// </summary>
        [Browsable( false )]
        public virtual bool CanUndo
        {
            get { return false; }
        }

        public virtual void Undo()
        {

        }

        [Browsable( false )]
        public virtual bool CanCopy
        {
            get { return false; }
        }

        public virtual void Copy()
        {

        }

        [Browsable( false )]
        public virtual bool CanDelete
        {
            get { return false; }
        }

        [Browsable( false )]
        public virtual bool CanPaste
        {
            get { return false; }
        }

        public virtual void Cut()
        {

        }

        [Browsable( false )]
        public virtual bool CanSelectAll
        {
            get { return false; }
        }

        public virtual void Delete()
        {

        }

        [Browsable( false )]
        public virtual bool CanCut
        {
            get { return false; }
        }

        public virtual void Paste()
        {

        }

        public virtual void SelectAll()
        {
        }

        #endregion

        /// <summary>
        /// True whenever the panel has at least one child control, since Search can fall back to
        /// matching control text.
        /// </summary>
        public bool CanSearch
        {
            get
            {
                return GetControlsAndChildren(this.Controls.OfType<Control>()).Any();
            }
        }

        /// <summary>
        /// Depth-first walk that yields each control before its children; ISearchable and
        /// SingleInstrumentBase controls are yielded but not entered, because Search handles them
        /// as whole units.
        /// </summary>
        private static IEnumerable<Control> GetControlsAndChildren(IEnumerable<Control> controls)
        {
            foreach (var control in controls)
            {
                yield return control;

                if ((control is ISearchable) == false &&
                    (control is SingleInstrumentBase) == false)
                {
                    foreach (var child in GetControlsAndChildren(control.Controls.OfType<Control>()))
                        yield return child;
                }
            }
        }

        #region TabControl Event Handlers
        /// <summary>
        /// This panel could be on a secondary tab of a parent TabControl, in which case hide the match border rectangle when
        /// the tab is changed.
        /// </summary>
        private void parentTabControl_Selected(object sender, TabControlEventArgs e)
        {
            // Clears the match only when the newly selected page is not the one hosting this
            // panel.
            if (e.TabPage != base.Parent)
            {
                CurrentFoundControl = null;
            }
        }

        private void parentTabControl_Leave(object sender, EventArgs e)
        {
            CurrentFoundControl = null;
        }

        #endregion

        /// <summary>
        /// The current search match is the control linked to borderRectangle; setting a different
        /// control replaces the rectangle, and setting null removes it.
        /// </summary>
        private Control CurrentFoundControl
        {
            get
            {
                if (borderRectangle == null)
                    return null;

                return borderRectangle.LinkedControl;
            }

            set
            {
                // Assigning the control already highlighted does nothing, so the rectangle is not
                // rebuilt.
                if (borderRectangle == null || borderRectangle.LinkedControl != value)
                {
                    if (borderRectangle != null)
                    {
                        borderRectangle.Dispose();
                        borderRectangle = null;
                    }

                    // Only a panel placed directly on a TabPage inside a TabControl gets the tab
                    // handlers.
                    var parentTabPage = Parent as System.Windows.Forms.TabPage;
                    TabControl parentTabControl = null;
                    if (parentTabPage != null)
                    {
                        parentTabControl = parentTabPage.Parent as TabControl;
                    }

                    if (value != null)
                    {
                        borderRectangle = new BorderRectangle(value, this);

                        if (parentTabControl != null)
                        {
                            parentTabControl.Selected += this.parentTabControl_Selected;
                            parentTabControl.Leave += this.parentTabControl_Leave;
                        }
                    }
                    else if (parentTabControl != null)
                    {
                        parentTabControl.Selected -= parentTabControl_Selected;
                        parentTabControl.Leave -= parentTabControl_Leave;
                    }
                }
            }
        }

        /// <summary>
        /// Flags can be combined; Online | LogFile (3) lets a lookup succeed whether or not a log
        /// file is open.
        /// </summary>
        [Flags]
        public enum ChannelLookupOptions
        {
            None = 0,
            Online = 1,
            LogFile = 2,
            ByIdentifier = 4
        }

        /// <summary>
        /// Finds the next match after the current one in screen order. It searches inside the
        /// current control first, so repeated calls can step through several matches within one
        /// searchable control. The search does not wrap: past the end of the list it returns false
        /// and the highlight is cleared.
        /// </summary>
        public bool Search(string searchText, bool caseSensitive, FindMode direction)
        {
            if (CurrentFoundControl != null)
            {
                var currentSearchable = CurrentFoundControl as ISearchable;

                if (currentSearchable != null)
                {
                    if (currentSearchable.CanSearch)
                    {
                        if (currentSearchable.Search(searchText, caseSensitive, direction))
                            return true;
                    }
                }
            }

            // Orders controls top to bottom, then left to right, in screen coordinates so that
            // controls in different containers compare correctly.
            List<Control> allControls = GetControlsAndChildren(this.Controls.OfType<Control>())
                .OrderBy(c => c.Parent.PointToScreen(c.Location).Y)
                .ThenBy(c => c.Parent.PointToScreen(c.Location).X)
                .ToList();

            if (direction == FindMode.Previous)
            {
                // Reversing the list lets the same forward loop below walk backwards for
                // FindMode.Previous.
                allControls.Reverse();
            }

            // Example: with the ordered list A, B, C and B highlighted, index is 2 and only C is
            // tried; if the highlighted control is not in the list, IndexOf gives -1 and the scan
            // starts at 0.
            int index = CurrentFoundControl != null ? allControls.IndexOf(CurrentFoundControl) + 1 : 0;
            // Cleared before the loop so that the loop condition stops at the first new match;
            // this also disposes the old highlight.
            CurrentFoundControl = null;

            for (int i = index; (i < allControls.Count) && (CurrentFoundControl == null); ++i)
            {
                var currentControl = allControls[i];
                var searchable = currentControl as ISearchable;

                if (searchable != null && searchable.CanSearch)
                {
                    if (searchable.Search(searchText, caseSensitive, direction))
                    {
                        CurrentFoundControl = currentControl;
                    }
                }
                else
                {
                    // Controls that cannot search themselves are matched on their text.
                    // A SingleInstrumentBase has a Title property, so we can search that.
                    var singleInstrumentBaseProperties = currentControl as SingleInstrumentBase;
                    string textToFind = singleInstrumentBaseProperties != null ? singleInstrumentBaseProperties.Title : currentControl.Text;

                    if (textToFind != null)
                    {
                        // Uses ordinal comparison, ignoring case when caseSensitive is false; an
                        // empty searchText matches any control whose text is non-null.
                        if (textToFind.IndexOf(searchText, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            CurrentFoundControl = currentControl;
                        }
                    }
                }
            }

            return CurrentFoundControl != null;
        }
    }
}
