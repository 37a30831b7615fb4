/*
 * Loads troubleshooting documents from a directory chosen by the culture passed in, indexes them
 * by equipment name and by identifier, and serves them to a host through the provider, library,
 * search, edit and HTML interfaces this control implements. Fault-code and group lookups read
 * those indexes and wrap each document task or group in the nested StaticTroubleshootingTask and
 * StaticTroubleshootingGroup classes. A task runs between BeginInvoke and EndInvoke: it shows its
 * topic in the embedded topic viewer, copies the viewer's breadcrumb into its status, and ends on
 * the host's Finish or Cancel or on Abort. A static current-task field lets only one task run at a
 * time, across all instances. Links to fault-code topics inside the viewer are intercepted and,
 * when that fault is active on a channel, troubleshooting restarts on it through the host
 * application.
 */
using System;
using System.Collections.Generic;
using EvroRia.Common;
using EvroRia.Help;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard.Properties;
using System.Linq;
using System.Globalization;
using EvroRia.Security.Cryptography;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using SapiLayer1;
using System.Windows.Forms;
using EvroRia.Common.Status;
using System.Collections;

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    public sealed partial class StandardProvider : UserControl, ITroubleshootingProvider, ISupportEdit, IProvideHtml, ILibrary, ISearchable
    {
        /// <summary>
        /// Returned unchanged by ITroubleshootingProvider.Name.
        /// </summary>
        private const String name = "Standard Diagnostics";

        /// <summary>
        /// Keyed by each equipment name a document lists in SupportedEquipment, so one document can
        /// sit in several lists; documents in a list are in file load order, which decides which
        /// task GetFaultCode returns.
        /// </summary>
        private readonly Dictionary<String, IList<IDocument>> documentsByEquipment = new Dictionary<string, IList<IDocument>>();
        /// <summary>
        /// One entry per loaded document in load order, exposed read-only by GetCollections; each
        /// document is cast to IHelpLibrary when it is added, so a document lacking that interface
        /// makes the constructor throw.
        /// </summary>
        private readonly List<IHelpLibrary> documentsAsHelpLibraries = new List<IHelpLibrary>();
        /// <summary>
        /// Keyed by document Identifier, or by Identifier plus an underscore and the file name
        /// without extension for a repeated identifier; read by ILibrary.GetDocumentFromId.
        /// </summary>
        private readonly Dictionary<String, IDocument> documentsById = new Dictionary<String, IDocument>();
        /// <summary>
        /// Set once in the constructor, to an empty read-only list when the directory is missing;
        /// HasGroups uses it when called with no equipment types.
        /// </summary>
        private readonly IEnumerable<EquipmentType> supportedEquipment;

        public
        StandardProvider( CultureInfo language )
        {
            // Language is set before anything else because it selects the directory the documents
            // are read from.
            Language = language;

            InitializeComponent();

            // Load errors are gathered here instead of stopping the loop; the list is also handed
            // to Deserialize, and each entry is cast to Exception when logged below.
            var exceptions = new ArrayList();

            // A missing directory is not an error: it logs a warning and leaves the provider with
            // no documents.
            if( Directory.Exists( Directories.TroubleshootingStandard( Language ) ) )
            {
                var equipments = new List<String>();
                var supportedDevices = new List<String>();

                // Every file in the directory is tried, with no extension filter; load order
                // follows whatever order GetFiles returns.
                foreach( var file in Directory.GetFiles( Directories.TroubleshootingStandard( Language ) ) )
                {
                    try
                    {
                        var document = TroubleshootingDocument.Deserialize( this, file, exceptions );

                        // A null result adds nothing to any index and logs nothing here.
                        if( document != null )
                        {
                            foreach( var ecu in document.SupportedEquipment )
                            {
                                IList<IDocument> documents = null;

                                // The first document naming an equipment creates that equipment's
                                // list; later ones append to it.
                                if( !documentsByEquipment.TryGetValue( ecu, out documents ) )
                                {
                                    documents = new List<IDocument>();
                                    documentsByEquipment.Add( ecu, documents );
                                }

                                documents.Add( document );

                                // Names are gathered without repeats so the supported-equipment
                                // query below runs on each name once.
                                if( !equipments.Contains( ecu ) )
                                {
                                    equipments.Add( ecu );
                                }
                            }

                            foreach( var device in document.SupportedDevices )
                            {
                                if( !supportedDevices.Contains( device ) )
                                {
                                    supportedDevices.Add( device );
                                }
                            }

                            // A second document with the same identifier is stored under a
                            // suffixed key, e.g. identifier "A" read from file "b.xml" becomes
                            // "A_b"; Add still throws if that suffixed key also exists, and that
                            // exception is not one of the four caught below.
                            if( documentsById.ContainsKey( document.Identifier ) )
                            {
                                documentsById.Add( String.Format( CultureInfo.InvariantCulture, "{0}_{1}", document.Identifier, Path.GetFileNameWithoutExtension( file ) ), document );
                            }
                            else
                            {
                                documentsById.Add( document.Identifier, document );
                            }

                            documentsAsHelpLibraries.Add( ( IHelpLibrary )document );
                        }
                    }
                    catch( XmlException ex )
                    {
                        exceptions.Add( ex );
                    }
                    catch( XmlSchemaException ex )
                    {
                        exceptions.Add( ex );
                    }
                    catch( InvalidChecksumException ex )
                    {
                        exceptions.Add( ex );
                    }
                    catch( IndexOutOfRangeException ex )
                    {
                        exceptions.Add( ex );
                    }
                }

                // Equipment names are kept only when a loaded device backs them. Each name is
                // expanded to its electronics families, paired with every device, kept where the
                // device's families contain that family, then expanded to the family's equipment
                // types, keeping the type whose Name equals the name. Example: name "E" in family
                // F, device D listing F, F holding a type named "E" gives that type; with no
                // device listing F, "E" yields nothing. Distinct removes repeats reached through
                // several families or devices.
                supportedEquipment = equipments.SelectMany( equipment => ElectronicsFamily.FromEquipment( equipment ), ( equipment, family ) => new { equipment = equipment, family = family } )
                    .SelectMany( e => supportedDevices, ( e, device ) => new { e = e, device = device } )
                    .Where( e => ElectronicsFamily.FromDevice( e.device ).Contains( e.e.family ) )
                    .SelectMany( e => ElectronicsFamily.GetEquipment( e.e.family ), ( e, equipmentType ) => new { e = e, equipmentType = equipmentType } )
                    .Where( e => e.equipmentType.Name == e.e.e.equipment )
                    .Select( e => e.equipmentType ).Distinct().ToList().AsReadOnly();

                // Errors are logged only after all files are tried, one Failure message each.
                foreach( var ex in exceptions )
                {
                    StatusLog.Add( new StatusMessage( ( ( Exception )ex ).Message, StatusMessageType.Failure, this ) );
                }
            }
            else
            {
                StatusLog.Add( new StatusMessage( "Troubleshooting guide directory not found.", StatusMessageType.Warning, this ) );
                supportedEquipment = new List<EquipmentType>().AsReadOnly();
            }
        }

        private void
        OnTopicNavigating( object sender, TopicNavigatingEventArgs e )
        {
            // Only targets that are tasks of type FaultCode are handled; any other navigation
            // proceeds untouched.
            var task = e.Target as ITask;

            if( task != null && task.Task == TroubleshootingTask.FaultCode )
            {
                // Cancelled first, so the viewer never opens a fault-code topic itself, whether or
                // not the fault is found.
                e.Cancel = true;

                // The identifier is split on underscores, and the second and third parts are read
                // as fault number and mode: "x_123_4" gives number "123" and mode "4". Empty
                // pieces are dropped, so fewer than three non-empty parts throws
                // IndexOutOfRangeException below.
                var parts = task.Identifier.Split( new[] { '_' }, StringSplitOptions.RemoveEmptyEntries );
                FaultCodeIncident incident = null;

                foreach( Channel channel in SapiManager.GlobalInstance.ActiveChannels )
                {
                    foreach( FaultCode faultCode in channel.FaultCodes.Current )
                    {
                        // Faults with no current incident are skipped; a matched fault's incident
                        // is the one checked for activity.
                        var current = faultCode.FaultCodeIncidents.Current;

                        if( current != null )
                        {
                            // A null number or mode is compared as an empty string, so it can
                            // never equal a non-empty part.
                            var number = faultCode.Number ?? String.Empty;

                            if( String.Equals( number, parts[ 1 ] ) )
                            {
                                var mode = faultCode.Mode ?? String.Empty;

                                if( String.Equals( mode, parts[ 2 ] ) )
                                {
                                    incident = current;
                                    // This break leaves only the inner loop; the check below ends
                                    // the channel loop, so the first match across channels wins.
                                    break;
                                }
                            }
                        }
                    }

                    if( incident != null )
                    {
                        break;
                    }
                }

                // A matching incident that is not Active gets the same message as no match.
                if( incident != null && incident.Active == ActiveStatus.Active )
                {
                    // The running static task is aborted first because StartTroubleshooting
                    // refuses to start while CurrentTask is set; Abort's EndInvoke and Reset clear
                    // it. The top-level control is cast directly to IContainerApplication, so it
                    // must implement that interface.
                    StaticTroubleshootingTask.CurrentTask.Abort();
                    var troubleshooting = ( ( IContainerApplication )TopLevelControl ).Troubleshooting;
                    troubleshooting.StartTroubleshootingFault( incident.FaultCode );
                    return;
                }

                // Tells the user the fault given by those number and mode parts is not currently
                // active.
                ControlHelpers.ShowMessageBox( this, String.Format( CultureInfo.CurrentCulture, Resources.MessageFormat_FaultIsNotCurrentlyActive, parts[ 1 ], parts[ 2 ] ), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1 );
            }
        }

        #region ITroubleshootingProvider Members

        String ITroubleshootingProvider.Name
        {
            get { return name; }
        }

        IEnumerable<EquipmentType> ITroubleshootingProvider.SupportedEquipment
        {
            get { return supportedEquipment; }
        }

        /// <summary>
        /// Throws on a null fault or an Empty equipment type; returns null when no document
        /// registered for that equipment name has a task for the fault, otherwise a wrapper for the
        /// task from the earliest-loaded such document.
        /// </summary>
        ITroubleshootingTask ITroubleshootingProvider.GetFaultCode( SapiLayer1.FaultCode fault, EquipmentType equipmentType )
        {
            if( fault == null )
            {
                throw new ArgumentNullException( "fault", "Fault must be a valid instance" );
            }

            if( equipmentType == EquipmentType.Empty )
            {
                throw new ArgumentException( "Must provide a valid equipment type", "equipmentType" );
            }

            var tasks = new List<ITroubleshootingTask>();
            IList<IDocument> documents = null;

            if( documentsByEquipment.TryGetValue( equipmentType.Name, out documents ) )
            {
                AddFaultsFromDocuments( documents, fault, tasks );
            }

            return tasks.FirstOrDefault();
        }

        TroubleshootingType ITroubleshootingProvider.HasFaultCode( SapiLayer1.FaultCode fault, IEnumerable<EquipmentType> equipmentTypes )
        {
            // With no equipment types every document is searched, counting a document once per
            // equipment it lists; otherwise only lists whose key equals one of the types' names.
            // The query is lazy, and Any stops at the first document with a task.
            var documents = !equipmentTypes.Any() ? documentsByEquipment.Values.SelectMany( x => x ) : documentsByEquipment.Join( equipmentTypes, documentKeyPair => documentKeyPair.Key, equipmentType => equipmentType.Name, ( documentKeyPair, equipmentType ) => new { documentKeyPair = documentKeyPair, equipmentType = equipmentType } ).SelectMany( e => e.documentKeyPair.Value, ( e, document ) => document );

            return documents.Any( document => document.HasFaultCodeTask( fault ) ) ? TroubleshootingType.Static : TroubleshootingType.None;
        }

        /// <summary>
        /// Adds one new wrapper per document that returns a task for the fault; documents returning
        /// null add nothing.
        /// </summary>
        void AddFaultsFromDocuments( IList<IDocument> documents, FaultCode fault, IList<ITroubleshootingTask> tasks )
        {
            foreach( var document in documents )
            {
                var task = document.GetFaultCodeTask( fault );

                if( task != null )
                {
                    tasks.Add( new StaticTroubleshootingTask( task, this ) );
                }
            }
        }

        IList<IHelpLibrary> ITroubleshootingProvider.GetCollections()
        {
            return documentsAsHelpLibraries.AsReadOnly();
        }

        /// <summary>
        /// The checks run in this order, so with a task already running the conflict is reported
        /// before any argument problem. Provider equality is checked before the cast, so only tasks
        /// created by this provider reach BeginInvoke.
        /// </summary>
        void ITroubleshootingProvider.StartTroubleshooting( ITroubleshootingTask task, EquipmentType equipmentType, ITroubleshootingControls controls )
        {
            if( StaticTroubleshootingTask.CurrentTask != null )
            {
                throw new InvalidOperationException( "Troubleshooting is already in progress." );
            }

            if( task == null )
            {
                throw new ArgumentNullException( "task", "A task must be specified" );
            }

            if( controls == null )
            {
                throw new ArgumentNullException( "controls", "A valid instance of controls must be specified" );
            }

            if( task.Provider != this )
            {
                throw new ArgumentException( "The task being invoked is not managed by this provider", "task" );
            }

            if( task.InProgress )
            {
                throw new ArgumentException( "The task is already in progress", "task" );
            }

            var staticTask = ( StaticTroubleshootingTask )task;
            staticTask.BeginInvoke( controls );
        }

        bool ITroubleshootingProvider.HasGroups( TroubleshootingTask taskType, IEnumerable<EquipmentType> equipmentTypes )
        {
            // An empty sequence means all supported equipment. Every document is asked, whatever
            // equipment it is filed under, because filtering by equipment is left to the document;
            // documents listed under several names are asked more than once.
            equipmentTypes = equipmentTypes.Any() ? equipmentTypes : supportedEquipment;
            return documentsByEquipment.Values.SelectMany( x => x ).Where( document => document.HasGroups( taskType, equipmentTypes ) ).Any();
        }

        /// <summary>
        /// Throws on an Empty equipment type; returns an empty sequence for an unknown equipment
        /// name.
        /// </summary>
        IEnumerable<ITroubleshootingGroup> ITroubleshootingProvider.GetGroups( TroubleshootingTask taskType, EquipmentType equipmentType )
        {
            if( equipmentType == EquipmentType.Empty )
            {
                throw new ArgumentException( "Must provide a valid equipment type", "equipmentType" );
            }

            IList<IDocument> equipments = null;

            if( documentsByEquipment.TryGetValue( equipmentType.Name, out equipments ) )
            {
                // The result is lazy, so each enumeration builds new group wrappers and a group's
                // cached task list is not shared between enumerations.
                return equipments.SelectMany( x => x.GetGroups( taskType, equipmentType ) ).Select( x => new StaticTroubleshootingGroup( x, this ) );
            }

            return Enumerable.Empty<ITroubleshootingGroup>();
        }

        #endregion

        #region StaticTroubleshootingGroup Class

        /// <summary>
        /// Wraps a document group for the host, forwarding its properties to the descriptor and
        /// turning its tasks into runnable tasks bound to the same provider.
        /// </summary>
        private class StaticTroubleshootingGroup : ITroubleshootingGroup
        {
            private readonly IGroup groupDescriptor;
            private readonly StandardProvider provider;
            /// <summary>
            /// Filled on the first GetTasks call and returned unchanged afterwards.
            /// </summary>
            private System.Collections.ObjectModel.ReadOnlyCollection<ITroubleshootingTask> tasks;

            public
            StaticTroubleshootingGroup( IGroup groupDescriptor, StandardProvider provider )
            {
                if( groupDescriptor == null )
                {
                    throw new ArgumentNullException( "groupDescriptor", "Cannot construct with a null descriptor" );
                }

                if( provider == null )
                {
                    throw new ArgumentNullException( "provider", "Cannot construct with a null provider" );
                }

                this.groupDescriptor = groupDescriptor;
                this.provider = provider;
            }

            public String Identifier
            {
                get { return groupDescriptor.GroupIdentifier; }
            }

            public String Name
            {
                get { return groupDescriptor.Name; }
            }

            public TroubleshootingTask GroupType
            {
                get { return groupDescriptor.GroupType; }
            }

            public bool HasTasks
            {
                get { return groupDescriptor.HasTasks; }
            }

            /// <summary>
            /// Built once: a null task list from the descriptor gives an empty read-only list, and
            /// each task is wrapped, whose constructor throws if the provider does not hold the
            /// task's document.
            /// </summary>
            public IList<ITroubleshootingTask> GetTasks()
            {
                if( tasks == null )
                {
                    var list = new List<ITroubleshootingTask>();
                    var taskList = groupDescriptor.GetTasks();

                    if( taskList != null )
                    {
                        foreach( var task in taskList )
                        {
                            list.Add( new StaticTroubleshootingTask( task, provider ) );
                        }
                    }

                    tasks = list.AsReadOnly();
                }

                return tasks;
            }
        }

        #endregion

        #region StaticTroubleshootingTask Class

        /// <summary>
        /// Runs one document task in the provider's topic viewer, moving through Ready, Running and
        /// Finished and raising Start, StatusChanged and Finish on the way.
        /// </summary>
        private sealed class StaticTroubleshootingTask : ITroubleshootingTask
        {
            #region Events

            public event EventHandler Start;
            public event EventHandler StatusChanged;
            public event EventHandler<TroubleshootingTaskFinishEventArgs> Finish;

            #endregion

            #region Fields

            private enum State
            {
                Ready = 0,
                Running,
                Finished
            }

            private ITask taskDescriptor;
            private StandardProvider provider;
            /// <summary>
            /// Static, so it is shared by every task of every provider instance; set by BeginInvoke
            /// and cleared by Reset, it allows one running task at a time.
            /// </summary>
            private static ITroubleshootingTask currentTask;
            /// <summary>
            /// Set by EndInvoke before the move to Finished, because the state setter reads it to
            /// pick the finish text and event arguments.
            /// </summary>
            private TroubleshootingReturnCode returnCode;
            private String status = String.Empty;
            private State state;
            private ITroubleshootingControls controls;

            #endregion

            #region Properties

            public static ITroubleshootingTask CurrentTask
            {
                get { return currentTask; }
            }

            /// <summary>
            /// Only the cycle Ready to Running to Finished to Ready is allowed; any other change
            /// throws before the field changes, and setting the current value does nothing.
            /// </summary>
            private State CurrentState
            {
                get { return state; }

                set
                {
                    if( state != value )
                    {
                        var finishReturnStatus = String.Empty;
                        var finishReturnDescription = String.Empty;

                        switch( value )
                        {
                            case State.Running:

                                if( state != State.Ready )
                                {
                                    throw new InvalidOperationException( "Can only go to State.Running from State.Ready." );
                                }

                                // On entering Running the status becomes the task name.
                                finishReturnStatus = taskDescriptor.Name;
                                break;

                            case State.Finished:

                                if( state != State.Running )
                                {
                                    throw new InvalidOperationException( "Can only go to State.Finished from State.Running." );
                                }

                                // Completed and Cancelled leave the status text empty; Aborted
                                // sets it to "Aborting...". Failed throws, so the state stays
                                // Running.
                                switch( returnCode )
                                {
                                    case TroubleshootingReturnCode.Completed:
                                        finishReturnDescription = "Completed successfully.";
                                        break;

                                    case TroubleshootingReturnCode.Cancelled:
                                        finishReturnDescription = "Cancelled by user.";
                                        break;

                                    case TroubleshootingReturnCode.Aborted:
                                        finishReturnStatus = "Aborting...";
                                        finishReturnDescription = "Aborted by provider.";
                                        break;

                                    case TroubleshootingReturnCode.Failed:
                                        throw new InvalidOperationException( "Task does not support this return code." );
                                }
                                break;

                            case State.Ready:

                                if( state != State.Finished )
                                {
                                    throw new InvalidOperationException( "Can only go to State.Ready from State.Finished." );
                                }

                                break;
                        }

                        state = value;

                        // Events follow a fixed order: Start on entering Running, then the status
                        // change, then Finish on entering Finished. Finish runs before Reset
                        // clears the current task, so a Finish handler still sees this task as
                        // current.
                        if( state == State.Running && Start != null )
                        {
                            Start( this, new EventArgs() );
                        }

                        ChangeStatus( finishReturnStatus );

                        if( state == State.Finished && Finish != null )
                        {
                            Finish( this, new TroubleshootingTaskFinishEventArgs( returnCode, finishReturnDescription ) );
                        }
                    }
                }
            }
            #endregion

            #region Construction

            public
            StaticTroubleshootingTask( ITask taskDescriptor, StandardProvider provider )
            {
                if( taskDescriptor == null )
                {
                    throw new ArgumentNullException( "taskDescriptor", "Cannot construct with a null descriptor" );
                }

                if( provider == null )
                {
                    throw new ArgumentNullException( "provider", "Cannot construct with a null provider" );
                }

                IList<IDocument> documents = null;

                // The document must be filed under the first equipment it lists, so a document
                // with an empty equipment list makes this index throw. A document held by another
                // provider fails this check.
                if( !provider.documentsByEquipment.TryGetValue( taskDescriptor.Document.SupportedEquipment[ 0 ], out documents ) || !documents.Contains( taskDescriptor.Document ) )
                {
                    throw new ArgumentException( "Provider must contain the descriptor's source document", "provider" );
                }

                this.taskDescriptor = taskDescriptor;
                this.provider = provider;
            }

            #endregion

            #region ITroubleshooting Members

            TroubleshootingTask ITroubleshootingTask.Task
            {
                get { return taskDescriptor.Task; }
            }

            TroubleshootingType ITroubleshootingTask.Type
            {
                get { return TroubleshootingType.Static; }
            }

            String ITroubleshootingTask.Identifier
            {
                get { return taskDescriptor.TaskIdentifier; }
            }

            String ITroubleshootingTask.Name
            {
                get { return taskDescriptor.Name; }
            }

            String ITroubleshootingTask.Status
            {
                get { return status; }
            }

            ITroubleshootingProvider ITroubleshootingTask.Provider
            {
                get { return provider; }
            }

            /// <summary>
            /// Only Running counts; a Finished task reports false even before its Reset.
            /// </summary>
            bool ITroubleshootingTask.InProgress
            {
                get { return state == State.Running; }
            }

            event EventHandler ITroubleshootingTask.Start
            {
                add { Start += value; }
                remove { Start -= value; }
            }

            event EventHandler ITroubleshootingTask.StatusChanged
            {
                add { this.StatusChanged += value; }
                remove { this.StatusChanged -= value; }
            }

            event EventHandler<TroubleshootingTaskFinishEventArgs> ITroubleshootingTask.Finish
            {
                add { this.Finish += value; }
                remove { this.Finish -= value; }
            }

            void ITroubleshootingTask.Abort()
            {
                // Abort ends the task with Aborted and throws unless it is running.
                EndInvoke( TroubleshootingReturnCode.Aborted );
            }

            #endregion

            #region Methods

            private void ChangeStatus( String value )
            {
                // StatusChanged is raised only when the text actually changes.
                if( this.status != value )
                {
                    this.status = value;

                    if( StatusChanged != null )
                    {
                        StatusChanged( this, new EventArgs() );
                    }
                }
            }

            /// <summary>
            /// Throws when not Ready or when another task is current. The host is subscribed and
            /// given no buttons during setup; Cancel is shown only after the task is Running, the
            /// state in which OnCancel's EndInvoke succeeds.
            /// </summary>
            public void
            BeginInvoke( ITroubleshootingControls controls )
            {
                if( CurrentState == State.Ready )
                {
                    if( controls == null )
                    {
                        throw new ArgumentNullException( "controls", "A valid instance of controls must be specified" );
                    }

                    if( currentTask != null )
                    {
                        throw new InvalidOperationException( "A task is already in progress." );
                    }

                    currentTask = this;
                    this.controls = controls;
                    this.controls.SetControls( TroubleshootingControlMode.Engineering, TroubleshootingButtons.None );
                    this.controls.Cancel += new EventHandler( OnCancel );
                    this.controls.Finish += new EventHandler( OnFinish );

                    // The viewer shows the task's topic before the page-change handler is
                    // attached; that handler throws unless the state is Running.
                    provider.topicViewer.NavigateTo( taskDescriptor );
                    provider.topicViewer.PageChanged += new EventHandler( OnTopicChanged );

                    CurrentState = State.Running;

                    this.controls.SetControls( TroubleshootingControlMode.Engineering, TroubleshootingButtons.Cancel );
                }
                else
                {
                    throw new InvalidOperationException( "The task is already in progress" );
                }
            }

            /// <summary>
            /// Only a running task can end. The host and the viewer are unsubscribed and controls
            /// dropped before the state change, so the finish events run with the task already
            /// detached, and Reset then returns it to Ready so it can start again.
            /// </summary>
            public void
            EndInvoke( TroubleshootingReturnCode code )
            {
                if( CurrentState == State.Running )
                {
                    controls.SetControls( TroubleshootingControlMode.Engineering, TroubleshootingButtons.None );
                    // A newly created delegate over the same method and target is equal to the one
                    // added, so this removes the earlier subscription.
                    controls.Cancel -= new EventHandler( OnCancel );
                    controls.Finish -= new EventHandler( OnFinish );
                    provider.topicViewer.PageChanged -= new EventHandler( OnTopicChanged );
                    controls = null;
                    returnCode = code;
                    CurrentState = State.Finished;
                    Reset();
                }
                else
                {
                    throw new InvalidOperationException( "The task must be running before it can be stopped" );
                }

            }

            private void
            OnTopicChanged( object sender, EventArgs e )
            {
                if( state != State.Running )
                {
                    throw new InvalidOperationException( "Event is not supported in current task state." );
                }

                // While running, the status mirrors the viewer's breadcrumb summary after each
                // page change.
                ChangeStatus( provider.topicViewer.BreadCrumbSummary );
            }

            private void
            OnFinish( object sender, EventArgs e )
            {
                EndInvoke( TroubleshootingReturnCode.Completed );
            }

            private void
            OnCancel( object sender, EventArgs e )
            {
                EndInvoke( TroubleshootingReturnCode.Cancelled );
            }

            /// <summary>
            /// Clears the shared current task and blanks the viewer only from Finished; Ready is
            /// left as it is and Running throws.
            /// </summary>
            private void
            Reset()
            {
                switch( state )
                {
                    case State.Finished:
                        currentTask = null;
                        provider.topicViewer.NavigateToBlank();
                        CurrentState = State.Ready;
                        break;

                    default:
                        throw new InvalidOperationException( "The task must be completed or aborted to be reset" );

                    case State.Ready:
                        break;
                }
            }

            #endregion
        }

        #endregion

        #region ISupportEdit Members

        /// <summary>
        /// Set once by the constructor; it chooses the folder documents are read from.
        /// </summary>
        public System.Globalization.CultureInfo Language { get; private set; }

        public TroubleshootingType Type
        {
            get { return TroubleshootingType.Static; }
        }

        /// <summary>
        /// The edit, HTML and search members below forward to the topic viewer and report whatever
        /// it reports.
        /// </summary>
        public bool CanCopy
        {
            get { return topicViewer.CanCopy; }
        }

        public bool CanCut
        {
            get { return topicViewer.CanCut; }
        }

        public bool CanPaste
        {
            get { return topicViewer.CanPaste; }
        }

        public bool CanDelete
        {
            get { return topicViewer.CanDelete; }
        }

        public bool CanSelectAll
        {
            get { return topicViewer.CanSelectAll; }
        }

        public bool CanUndo
        {
            get { return topicViewer.CanUndo; }
        }

        public void Copy()
        {
            topicViewer.Copy();
        }

        public void Cut()
        {
            topicViewer.Cut();
        }

        public void Paste()
        {
            topicViewer.Paste();
        }

        public void Delete()
        {
            topicViewer.Delete();
        }

        public void SelectAll()
        {
            topicViewer.SelectAll();
        }

        public void Undo()
        {
            topicViewer.Undo();
        }

        #endregion

        #region IProvideHtml Members

        public bool CanProvideHtml
        {
            get { return topicViewer.CanProvideHtml; }
        }

        public string ToHtml()
        {
            return topicViewer.ToHtml();
        }

        public string StyleSheet
        {
            get { return topicViewer.StyleSheet; }
        }

        #endregion

        #region ILibrary Members

        /// <summary>
        /// Returns null for an unknown identifier; a repeated identifier has to be looked up by its
        /// suffixed key. A null identifier makes TryGetValue throw ArgumentNullException.
        /// </summary>
        IDocument ILibrary.GetDocumentFromId( string documentId )
        {
            IDocument document = null;

            documentsById.TryGetValue( documentId, out document );

            return document;
        }

        #endregion

        #region ISearchable Members

        public bool CanSearch
        {
            get { return topicViewer.CanSearch; }
        }

        /// <summary>
        /// Result and search behaviour come straight from the topic viewer.
        /// </summary>
        public bool Search( string searchText, bool caseSensitive, FindMode direction )
        {
            return topicViewer.Search( searchText, caseSensitive, direction );
        }

        #endregion

    }
}
