namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Forms;
    using EvroRia.Collections;
    using EvroRia.Common;
    using EvroRia.Common.Status;
    using EvroRia.Design;
    using EvroRia.Interfaces;
    using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

    /// <summary>
    /// Represents a user control for querying a collection of <see cref="Qualifier"/> objects.
    /// </summary>
    public class QualifierSelection : UserControl
    {
        #region Fields

        /// <summary>
        /// Passed to the deserializer when a selection file is opened.
        /// </summary>
        private bool throwOnUnsupportedQualifiers = true;

        /// <summary>
        /// True when the attached selection has changed since it was attached, loaded or saved; it
        /// drives the unsaved-changes prompt.
        /// </summary>
        private bool selectionDirty;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether offline connections are included when populating the tree.
        /// </summary>
        /// <remarks>
        /// The default value is <b>false</b>.
        /// </remarks>
        [Browsable( true )]
        [Category( "Behavior" )]
        [DefaultValue( false )]
        [Description( "When true, offline connections are also included when populating the tree; otherwise, only online connections are used." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Localizable( false )]
        public bool IncludeOfflineConnections
        {
            get
            {
                return qualifierList.IncludeOfflineConnections;
            }

            set
            {
                qualifierList.IncludeOfflineConnections = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether hidden items are shown.
        /// </summary>
        /// <remarks>
        /// The default value is <b>false</b>.
        /// </remarks>
        [Browsable( true )]
        [Category( "Behavior" )]
        [DefaultValue( false )]
        [Description( "When true, hidden items are shown in the list; otherwise, they are not." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Localizable( false )]
        public bool ShowHidden
        {
            get
            {
                return qualifierList.ShowHidden;
            }

            set
            {
                qualifierList.ShowHidden = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether discrete qualifiers are included.
        /// </summary>
        /// <value><b>True</b> if discrete qualifiers are included; otherwise, <b>false</b>.</value>
        /// <remarks>
        /// The default value is <b>false</b>.
        /// </remarks>
        [Browsable( true )]
        [Category( "Behavior" )]
        [DefaultValue( false )]
        [Description( "When true, items that use discrete enumerated values are shown in the list; otherwise, they are not." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Localizable( false )]
        public bool IncludeDiscreteQualifiers
        {
            get
            {
                return qualifierList.IncludeDiscreteQualifiers;
            }

            set
            {
                qualifierList.IncludeDiscreteQualifiers = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether dump qualifiers are included.
        /// </summary>
        /// <remarks>
        /// The default value is <b>false</b>.
        /// </remarks>
        [Browsable( true )]
        [Category( "Behavior" )]
        [DefaultValue( false )]
        [Description( "When true, items that use dump values are shown in the list; otherwise, they are not." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Localizable( false )]
        public bool IncludeDumpQualifiers
        {
            get
            {
                return qualifierList.IncludeDumpQualifiers;
            }

            set
            {
                qualifierList.IncludeDumpQualifiers = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether unsupported qualifiers throw an exception when deserialized.
        /// </summary>
        /// <remarks>
        /// The default value is <b>true</b>.
        /// </remarks>
        [Browsable( true )]
        [Category( "Behavior" )]
        [DefaultValue( true )]
        [Description( "When true, unsupported qualifiers result in exceptions." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Localizable( false )]
        public bool ThrowOnUnsupportedQualifiers
        {
            get
            {
                return this.throwOnUnsupportedQualifiers;
            }

            set
            {
                this.throwOnUnsupportedQualifiers = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tool strip is visible.
        /// </summary>
        /// <remarks>
        /// The default value is <b>true</b>.
        /// </remarks>
        [Browsable( true )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        [Description( "When true, the toolbar is visible." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Localizable( false )]
        public bool ShowToolBar
        {
            get
            {
                return this.toolStrip.Visible;
            }

            set
            {
                this.toolStrip.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether search text box is visible.
        /// </summary>
        /// <remarks>
        /// The default value is <b>true</b>.
        /// </remarks>
        [Browsable( true )]
        [Category( "Appearance" )]
        [DefaultValue( true )]
        [Description( "When true, the search box is visible." )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Localizable( false )]
        public bool ShowSearchBox
        {
            get
            {
                return this.searchBox.Visible;
            }

            set
            {
                // Guarded so that assigning the current value does not wipe the search text.
                if( this.searchBox.Visible != value )
                {
                    // reset the search timer
                    if( this.searchTimer.Enabled )
                    {
                        // Stopping drops any pending filter. If the box held text, emptying it
                        // below raises TextChanged, which starts the timer again, so the list
                        // filter is cleared 750 ms later rather than at once.
                        this.searchTimer.Stop();
                    }

                    // make sure list is not filtered
                    this.searchBox.Text = string.Empty;

                    // set visibility
                    this.searchBox.Visible = value;
                    this.searchLabel.Visible = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="QualifierSelection"/> class.
        /// </summary>
        public QualifierSelection()
            : this( QualifierTypes.Instrument )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QualifierSelection"/> class that uses a particular 
        /// type of qualifier.
        /// </summary>
        /// <param name="type">
        /// The type of qualifier to use, which cannot be <see cref="QualifierTypes.None"/>.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="type"/> is <see cref="QualifierTypes.None"/>.</exception>
        public QualifierSelection( QualifierTypes type )
        {
            // Checked before InitializeComponent, so no child controls are created for a rejected
            // type.
            if( type == QualifierTypes.None )
            {
                throw new ArgumentOutOfRangeException( "type", "Qualifier type can not be Unknown" );
            }

            InitializeComponent();
            // Must follow InitializeComponent, which sets the tree view to Pid, so that type
            // replaces that default.
            this.qualifierList.QualifierTypes = type;

            openFileDialog.InitialDirectory = Directories.ChartSelections;
            saveFileDialog.InitialDirectory = Directories.ChartSelections;

            // Application.Idle is static and keeps a reference to this control until Dispose
            // removes the handler.
            Application.Idle += OnIdle;
        }

        /// <summary>
        /// Attaches a list to this control, which any selections will save into.
        /// </summary>
        /// <param name="value">The <see cref="INotifyListCollection"/> to attach.</param>
        [SuppressMessage( "Microsoft.Design", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Param", Justification = "Trusting MS to have it right." )]
        public void Attach( INotifyListCollection value )
        {
            // Attaching the collection that is already attached does nothing, so handlers are
            // never subscribed twice.
            if( value != this.qualifierList.SelectedItems )
            {
                // Handlers come off the old collection before it is replaced, so its later changes
                // no longer touch selectionDirty here.
                if( this.qualifierList.SelectedItems != null )
                {
                    this.qualifierList.SelectedItems.CollectionCleared -= OnCollectionCleared;
                    this.qualifierList.SelectedItems.ItemAdded -= OnItemAdded;
                    this.qualifierList.SelectedItems.ItemChanged -= OnItemChanged;
                    this.qualifierList.SelectedItems.ItemRemoved -= OnItemRemoved;
                }

                this.qualifierList.Attach( value );

                // SelectedItems is read again after Attach, so handlers go on whichever collection
                // the tree view now holds; with null, none are subscribed.
                if( this.qualifierList.SelectedItems != null )
                {
                    this.qualifierList.SelectedItems.CollectionCleared += OnCollectionCleared;
                    this.qualifierList.SelectedItems.ItemAdded += OnItemAdded;
                    this.qualifierList.SelectedItems.ItemChanged += OnItemChanged;
                    this.qualifierList.SelectedItems.ItemRemoved += OnItemRemoved;
                }

                // A newly attached non-empty collection counts as unsaved because it has not been
                // saved from this control; a null or empty one counts as clean.
                if( this.qualifierList.SelectedItems == null )
                {
                    this.selectionDirty = false;
                }
                else
                {
                    this.selectionDirty = this.qualifierList.SelectedItems.Count > 0;
                }
            }
        }

        /// <summary>
        /// Updates the toolbar.
        /// </summary>
        private void UpdateToolbar()
        {
            // Runs on every Application.Idle, so the button states follow the selection without
            // each change having to update them.
            var saveEnabled = false;
            var openEnabled = false;
            var clearEnabled = false;

            // Open needs an attached collection and at least one node in the tree; save and clear
            // also need at least one selected item.
            if( ( this.qualifierList.SelectedItems != null ) &&
                ( this.qualifierList.Nodes.Count > 0 ) )
            {
                if( this.qualifierList.SelectedItems.Count > 0 )
                {
                    clearEnabled = true;
                    saveEnabled = true;
                }

                openEnabled = true;
            }

            this.toolStripButtonClear.Enabled = clearEnabled;

            // With nothing selected, a checked-only view would show an empty tree, so it is
            // switched off.
            if( !clearEnabled )
            {
                this.qualifierList.ShowCheckedOnly = false;
            }

            this.toolStripButtonShowChecked.Checked = qualifierList.ShowCheckedOnly;
            this.toolStripButtonShowChecked.Enabled = clearEnabled || qualifierList.ShowCheckedOnly;
            this.toolStripButtonSave.Enabled = saveEnabled;
            this.toolStripSplitButtonOpen.Enabled = openEnabled;
        }

        /// <summary>
        /// Check for unsaved changes.
        /// </summary>
        /// <returns><b>True</b> to continue; otherwise, <b>false</b>.</returns>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Tighten from the bottom up; something may already catch it." )]
        private bool CheckForUnsavedChanges()
        {
            // The user is prompted only when selectionDirty is set; otherwise the caller continues
            // at once.
            if( this.selectionDirty )
            {
                var result = ControlHelpers.ShowMessageBox( this,
                                                    Resources.QualifierSelection_ChangesLostWarningMessage,
                                                    MessageBoxButtons.YesNoCancel,
                                                    MessageBoxIcon.Question,
                                                    MessageBoxDefaultButton.Button1 );

                // Cancel stops the caller. No continues and discards the changes. Yes saves and
                // then continues, even if the save dialog is cancelled.
                switch( result )
                {
                    case DialogResult.Cancel:
                        return false;
                    case DialogResult.Yes:
                        this.SaveSelection();
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens a selection from a chart or group.
        /// </summary>
        private void OpenSelection()
        {
            // Throws before any dialog opens when no collection is attached.
            if( this.qualifierList.SelectedItems == null )
            {
                throw new InvalidOperationException( "Cannot load a selection into a null collection" );
            }

            if( this.openFileDialog.ShowDialog( this ) == DialogResult.OK )
            {
                var loader = new QualifierCollection( this.qualifierList.QualifierTypes );
                ArrayList exceptions = null;
                // throwOnUnsupportedQualifiers is passed through. Each exception handed back is
                // logged below as a warning, and loading goes on with whatever the loader holds.
                ChartSelectionDocument.Deserialize( this.openFileDialog.FileName, loader, this.throwOnUnsupportedQualifiers, out exceptions );
                foreach( Exception ex in exceptions )
                {
                    StatusLog.Add( new StatusMessage(
                                       string.Format( System.Globalization.CultureInfo.InvariantCulture,
                                                      "Instrument selection '{0}' could not be loaded ({1}).",
                                                      this.openFileDialog.FileName,
                                                      ex.Message ),
                                       StatusMessageType.Warning,
                                       this ) );
                }

                // LoadSelection applies the connected-device filter and reports an empty loader.
                this.LoadSelection( loader );
            }
        }

        /// <summary>
        /// Real work done by LoadSelection; refactored out for doing extra work outside of disk I/O.
        /// </summary>
        /// <param name="loader">The loader to load</param>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Request from customer to ignore all errors when loading a selection." )]
        private void LoadSelection( QualifierCollection loader )
        {
            // Only InvalidOperationException is caught and shown; any other exception type
            // propagates to the caller.
            try
            {
                // An empty loader shows an error and leaves the attached selection untouched.
                if( loader.Count == 0 )
                {
                    ControlHelpers.ShowMessageBox( this,
                                        Resources.QualifierSelection_SelectionFailedToLoad,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error,
                                        MessageBoxDefaultButton.Button1 );
                    return;
                }

                // get devices from selection
                var devicesInConnection = SapiManager.GlobalInstance.AllActiveChannels
                    .Select( channel => channel.Ecu.Name )
                    .Distinct()
                    .OrderBy( ecu => ecu )
                    .ToList();
                // Qualifiers with no Ecu are left out here, and they can never pass the Contains
                // filter below, so they are never loaded. If every qualifier lacks an Ecu, this
                // list is empty and the empty intersection matches it. No message is shown and
                // nothing is loaded.
                var devicesInSelection = loader
                    .Where( qualifier => qualifier.Ecu != null )
                    .Select( qualifier => qualifier.Ecu )
                    .Distinct()
                    .OrderBy( ecu => ecu )
                    .ToList();

                // determine devices in both selection and connection
                var devicesInBothConnectionAndSelection = devicesInConnection.Intersect( devicesInSelection ).ToList();
                // Intersect keeps the order of devicesInConnection, which is sorted, so the result
                // is sorted as well. It equals the sorted devicesInSelection exactly when every
                // device named in the selection is connected. For example, connected {A, B, C}
                // with selection {B, D} gives {B}; the match fails, the partial-load message is
                // shown, and only B's items are loaded.
                var devicesSelectedEqualsDevicesInConnection = devicesInBothConnectionAndSelection.SequenceEqual( devicesInSelection );

                // determine appropriate message to show the user
                string message = null;
                if( devicesSelectedEqualsDevicesInConnection )
                {
                    message = null;
                }
                else if( !devicesInBothConnectionAndSelection.Any() )
                {
                    // For example, connected {A} with selection {D} overlaps nowhere, so this
                    // message is shown. The load below is skipped and the current selection stays
                    // as it was.
                    message = Resources.QualifierSelection_SelectionNotLoaded_NoDevicesConnected;
                }
                else
                {
                    message = Resources.QualifierSelection_SelectionPartiallyLoaded_SomeDevicesNotConnected;
                }

                if( message != null )
                {
                    MessageBox.Show( this,
                                     message,
                                     ApplicationInformation.ProductName,
                                     MessageBoxButtons.OK,
                                     MessageBoxIcon.Error,
                                     MessageBoxDefaultButton.Button1,
                                     ControlHelpers.GetRightToLeftOptions( this ) );
                }

                // only load valid items
                if( devicesInBothConnectionAndSelection.Any() )
                {
                    // Clearing raises CollectionCleared and each added item raises ItemAdded, and
                    // both handlers write selectionDirty. The flag is reset only after both have
                    // run, so a freshly loaded selection does not count as unsaved.
                    this.qualifierList.SelectedItems.Clear();
                    // Only items whose Ecu is both connected and in the selection are kept. The
                    // previous selection is replaced even when this is a partial load.
                    this.qualifierList.SelectedItems.AddRangeConditional( loader,
                                                                          x => devicesInBothConnectionAndSelection.Contains( x.Ecu ) );
                    // Must stay after the add; set any earlier, the ItemAdded events would leave
                    // it true.
                    this.selectionDirty = false;
                }
            }
            catch( InvalidOperationException ex )
            {
                // only invalid operations are reported to the user
                ControlHelpers.ShowMessageBox( this,
                                               ex.Message,
                                               MessageBoxButtons.OK,
                                               MessageBoxIcon.Error,
                                               MessageBoxDefaultButton.Button1 );
            }
        }

        /// <summary>
        /// Saves the selection for the chart or group.
        /// </summary>
        private void SaveSelection()
        {
            if( this.qualifierList.SelectedItems == null )
            {
                throw new InvalidOperationException( "Cannot save a selection from a null collection" );
            }

            if( this.saveFileDialog.ShowDialog( this ) == DialogResult.OK )
            {
                ChartSelectionDocument.Serialize( this.saveFileDialog.FileName, (QualifierCollection)this.qualifierList.SelectedItems );
                // Cleared only after Serialize returns, so a cancelled dialog or a throwing
                // Serialize leaves the flag set.
                this.selectionDirty = false;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when the collection is cleared.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void OnCollectionCleared( object sender, EventArgs e )
        {
            // An empty collection has nothing to save.
            this.selectionDirty = false;
            // A checked-only view of an empty selection would be blank, so the mode is turned off
            // and the tree rebuilt to show all items.
            if( this.qualifierList.ShowCheckedOnly )
            {
                this.qualifierList.ShowCheckedOnly = false;
                this.qualifierList.RefreshTree();
            }
        }

        /// <summary>
        /// Called when an item is added.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="CollectionChangedEventArgs{T}"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        private void OnItemAdded( object sender, CollectionChangedEventArgs<Qualifier> e )
        {
            this.selectionDirty = true;
        }

        /// <summary>
        /// Called when an item is changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="ItemChangedEventArgs{T}"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        private void OnItemChanged( object sender, ItemChangedEventArgs<Qualifier> e )
        {
            this.selectionDirty = true;
        }

        /// <summary>
        /// Called when an item is removed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="CollectionChangedEventArgs{T}"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        private void OnItemRemoved( object sender, CollectionChangedEventArgs<Qualifier> e )
        {
            // Removing the last item leaves nothing to save, so the flag becomes false instead of
            // true.
            this.selectionDirty = this.qualifierList.SelectedItems.Count > 0;
            if( this.qualifierList.ShowCheckedOnly )
            {
                if( this.qualifierList.SelectedItems.Count == 0 )
                {
                    this.qualifierList.ShowCheckedOnly = false;
                }

                // In checked-only mode the tree is refreshed so the unticked item drops out of
                // view; when the count reaches zero, the mode is turned off first.
                this.qualifierList.RefreshTree();
            }
        }

        /// <summary>
        /// Occurs when the search text changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void OnSearchTextChanged( object sender, EventArgs e )
        {
            if( this.searchTimer.Enabled )
            {
                this.searchTimer.Stop();
            }

            // Every change restarts the 750 ms timer, so the filter runs once typing pauses for
            // that long.
            this.searchTimer.Start();
        }

        /// <summary>
        /// Called when the search textbox acquires focus.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void OnSearchGotFocus( object sender, EventArgs e )
        {
            this.searchBox.SelectAll();
        }

        /// <summary>
        /// Filters the list according to the search bar.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void OnSearchTick( object sender, EventArgs e )
        {
            // Stopped first so the filter is applied once per pause and not again every 750 ms.
            this.searchTimer.Stop();
            this.qualifierList.FilterText = this.searchBox.Text;
        }

        /// <summary>
        /// Called when open is clicked.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void toolStripSplitButtonOpen_ButtonClick( object sender, EventArgs e )
        {
            if( this.CheckForUnsavedChanges() )
            {
                this.OpenSelection();
            }
        }

        /// <summary>
        /// Called when save is clicked.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void toolStripButtonSave_Click( object sender, EventArgs e )
        {
            this.SaveSelection();
        }

        /// <summary>
        /// Called when clear is clicked.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void toolStripButtonClear_Click( object sender, EventArgs e )
        {
            // check to see if search box is filled and act accordingly
            if( !string.IsNullOrEmpty( qualifierList.FilterText ) )
            {
                // With a filter active, items are unticked through the tree with CheckAll(false)
                // instead of clearing the collection.
                qualifierList.CheckAll( false );
            }
            else
            {
                // With no filter, the whole collection is cleared, which raises CollectionCleared.
                qualifierList.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Called when the split button is opening
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void toolStripSplitButtonOpen_DropDownOpening( object sender, EventArgs e )
        {
            // rebuild the dropdown, keeping the default open menu item, since this will be called multiple times
            this.toolStripSplitButtonOpen.DropDownItems.Remove( this.openToolStripMenuItem );
            this.toolStripSplitButtonOpen.DropDownItems.Clear();

            // get information on panels that can load qualifiers
            var panels = PanelBase.GetPanelsWithQualifiers( this.qualifierList.QualifierTypes );

            // fill the dropdown menu
            foreach( var grouping in panels )
            {
                // create a new parent panel, only if needed
                ToolStripMenuItem parent = null;

                // parent is created only for the first panel of a grouping, so a grouping with no
                // panels adds no empty menu.
                foreach( var panel in grouping )
                {
                    // first add a child entry, which will attach to the parent later on (or not)
                    var child = new ToolStripMenuItem( panel.DisplayName );
                    // The Tag carries the panel to the click handler, which ignores items whose
                    // Tag is not a PanelFile.
                    child.Tag = panel;
                    child.Click += toolStripSplitButtonOpen_ItemClick;

                    // check parent - if it doesn't exist, create it
                    if( parent == null )
                    {
                        parent = new ToolStripMenuItem( grouping.Key.Name );
                        this.toolStripSplitButtonOpen.DropDownItems.Add( parent );
                    }

                    // categories will be placed in the root by default
                    if( !string.IsNullOrEmpty( panel.Category ) )
                    {
                        // look for category in parent
                        var category = parent.DropDownItems[ panel.Category ] as ToolStripMenuItem;
                        if( category == null )
                        {
                            // create a category
                            category = new ToolStripMenuItem( panel.Category );
                            // Name must equal the category text, because the lookup above finds
                            // categories by key.
                            category.Name = panel.Category;
                            // Categories go to index 0, above the uncategorized panels, and each
                            // new one goes above those created before it.
                            parent.DropDownItems.Insert( 0, category );
                        }

                        // add child to category
                        category.DropDownItems.Add( child );
                    }
                    else
                    {
                        // add directly to parent
                        parent.DropDownItems.Add( child );
                    }
                }
            }

            // place the default open menu item back in the root and separate it out
            this.toolStripSplitButtonOpen.DropDownItems.Insert( 0, this.openToolStripMenuItem );

            // The separator is added only when entries follow the open item. For example, the open
            // item plus two parents gives a count of 3 and a separator at index 1.
            if( this.toolStripSplitButtonOpen.DropDownItems.Count > 1 )
            {
                this.toolStripSplitButtonOpen.DropDownItems.Insert( 1, new ToolStripSeparator() );
            }
        }

        /// <summary>
        /// Called when an item is clicked in the split button.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void toolStripSplitButtonOpen_ItemClick( object sender, EventArgs e )
        {
            var menuItem = sender as ToolStripMenuItem;
            if( sender != null )
            {
                var panelDescriptor = menuItem.Tag as PanelFile;
                if( panelDescriptor != null )
                {
                    // get needed qualifiers
                    var qualifiers = panelDescriptor.GetReferencedQualifiers( this.qualifierList.QualifierTypes );

                    // load performs work as new qualifiers selected
                    if( this.CheckForUnsavedChanges() )
                    {
                        var loader = new QualifierCollection( this.qualifierList.QualifierTypes );
                        // Referenced qualifiers go through MappingsManager before loading;
                        // LoadSelection then keeps only those from connected devices.
                        loader.AddRange( MappingsManager.GlobalInstance.MapQualifiers( qualifiers ) );
                        this.LoadSelection( loader );
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the application goes idle.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void OnIdle( object sender, EventArgs e )
        {
            this.UpdateToolbar();
        }

        /// <summary>
        /// Called when show checked is clicked.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "sender", Justification = "Event handler." )]
        [SuppressMessage( "Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "e", Justification = "Event handler." )]
        private void toolStripButtonShowCheckedClick( object sender, EventArgs e )
        {
            // toggle show checked, show the toggle state and refresh the tree
            this.qualifierList.ShowCheckedOnly = !this.qualifierList.ShowCheckedOnly;
            this.toolStripButtonShowChecked.Checked = this.qualifierList.ShowCheckedOnly;

            // Refreshed so that the tree shows the newly toggled mode.
            this.qualifierList.RefreshTree();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><b>True</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Remove our event handlers from the application object
                // otherwise the user control leaks memory
                Application.Idle -= OnIdle;

                if( components != null )
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Designer-generated code." )]
        [SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Designer-generated code." )]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager( typeof( QualifierSelection ) );
            this.searchLabel = new System.Windows.Forms.Label();
            this.searchBox = new System.Windows.Forms.TextBox();
            this.searchTimer = new System.Windows.Forms.Timer( this.components );
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.qualifierList = new QualifiersTreeView( this.components );
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowChecked = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSplitButtonOpen = new System.Windows.Forms.ToolStripSplitButton();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.tableLayoutPanel1.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // searchLabel
            // 
            resources.ApplyResources( this.searchLabel, "searchLabel" );
            this.searchLabel.Name = "searchLabel";
            // 
            // searchBox
            // 
            resources.ApplyResources( this.searchBox, "searchBox" );
            this.searchBox.Name = "searchBox";
            this.searchBox.TextChanged += new System.EventHandler( this.OnSearchTextChanged );
            this.searchBox.GotFocus += new System.EventHandler( this.OnSearchGotFocus );
            // 
            // searchTimer
            // 
            this.searchTimer.Interval = 750;
            this.searchTimer.Tick += new System.EventHandler( this.OnSearchTick );
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources( this.tableLayoutPanel1, "tableLayoutPanel1" );
            this.tableLayoutPanel1.Controls.Add( this.searchBox, 1, 1 );
            this.tableLayoutPanel1.Controls.Add( this.searchLabel, 0, 1 );
            this.tableLayoutPanel1.Controls.Add( this.qualifierList, 0, 0 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // qualifierList
            // 
            this.tableLayoutPanel1.SetColumnSpan( this.qualifierList, 2 );
            resources.ApplyResources( this.qualifierList, "qualifierList" );
            this.qualifierList.FullRowSelect = true;
            this.qualifierList.Name = "qualifierList";
            this.qualifierList.QualifierTypes = EvroRia.Common.QualifierTypes.Instrument;
            this.qualifierList.ShowLines = false;
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "xml";
            resources.ApplyResources( this.openFileDialog, "openFileDialog" );
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "xml";
            resources.ApplyResources( this.saveFileDialog, "saveFileDialog" );
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonClear,
            this.toolStripButtonShowChecked,
            this.toolStripSeparator,
            this.toolStripSplitButtonOpen,
            this.toolStripButtonSave} );
            resources.ApplyResources( this.toolStrip, "toolStrip" );
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            // 
            // toolStripButtonClear
            // 
            this.toolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonClear.Image = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.uncheckall;
            resources.ApplyResources( this.toolStripButtonClear, "toolStripButtonClear" );
            this.toolStripButtonClear.Name = "toolStripButtonClear";
            this.toolStripButtonClear.Click += new System.EventHandler( this.toolStripButtonClear_Click );
            // 
            // toolStripButtonShowChecked
            // 
            this.toolStripButtonShowChecked.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources( this.toolStripButtonShowChecked, "toolStripButtonShowChecked" );
            this.toolStripButtonShowChecked.Name = "toolStripButtonShowChecked";
            this.toolStripButtonShowChecked.Click += new System.EventHandler( this.toolStripButtonShowCheckedClick );
            // 
            // toolStripSeparator
            // 
            this.toolStripSeparator.Name = "toolStripSeparator";
            resources.ApplyResources( this.toolStripSeparator, "toolStripSeparator" );
            // 
            // toolStripSplitButtonOpen
            // 
            this.toolStripSplitButtonOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButtonOpen.DropDownItems.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem} );
            this.toolStripSplitButtonOpen.Image = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.open;
            resources.ApplyResources( this.toolStripSplitButtonOpen, "toolStripSplitButtonOpen" );
            this.toolStripSplitButtonOpen.Name = "toolStripSplitButtonOpen";
            this.toolStripSplitButtonOpen.ButtonClick += new System.EventHandler( this.toolStripSplitButtonOpen_ButtonClick );
            this.toolStripSplitButtonOpen.DropDownOpening += new System.EventHandler( this.toolStripSplitButtonOpen_DropDownOpening );
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources( this.openToolStripMenuItem, "openToolStripMenuItem" );
            this.openToolStripMenuItem.Click += new System.EventHandler( this.toolStripSplitButtonOpen_ButtonClick );
            // 
            // toolStripButtonSave
            // 
            this.toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSave.Image = EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.save;
            resources.ApplyResources( this.toolStripButtonSave, "toolStripButtonSave" );
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Click += new System.EventHandler( this.toolStripButtonSave_Click );
            // 
            // QualifierSelection
            // 
            this.Controls.Add( this.tableLayoutPanel1 );
            this.Controls.Add( this.toolStrip );
            this.Name = "QualifierSelection";
            resources.ApplyResources( this, "$this" );
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            this.toolStrip.ResumeLayout( false );
            this.toolStrip.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        #endregion

        private TextBox searchBox;
        private QualifiersTreeView qualifierList;
        private Timer searchTimer;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label searchLabel;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private ToolStrip toolStrip;
        private ToolStripButton toolStripButtonClear;
        private ToolStripSeparator toolStripSeparator;
        private ToolStripButton toolStripButtonSave;
        private ToolStripSplitButton toolStripSplitButtonOpen;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripButton toolStripButtonShowChecked;
    }
}
