using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Linq;
using System.Collections;

using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.Interfaces;
using EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita.Properties;

using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita
{
	#region Provider class
	/// <summary>
	/// A troubleshooting provider that serves procedures from DITA documents.
	/// </summary>
	public sealed class DitaProvider
		: UserControl, ITroubleshootingProvider, ISupportEdit, IProvideHtml, ISearchable
	{
		#region Private fields

		/// <summary>
		/// The friendly name of the provider
		/// </summary>
		private const string name = "Standard Diagnostics";

		/// <summary>
		/// The designer components.
		/// </summary>
		private IContainer components;

		/// <summary>
		/// The control for viewing DITA topics
		/// </summary>
		private DitaTopicViewer topicViewer;

		/// <summary>
		/// All of the caches this provider is dealing with
		/// </summary>
		private WeakReferenceCacheDictionary<string, XDocument> ditaCaches = new WeakReferenceCacheDictionary<string, XDocument>();

		private readonly IEnumerable<EquipmentType> supportedEquipment = Enumerable.Empty<EquipmentType>();

		#endregion

		#region Construction and disposal

		/// <summary>
		/// Clean-up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Instantiate the controls that are needed for this provider.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager
				resources
					= new System.ComponentModel.ComponentResourceManager(typeof(DitaProvider));

			this.topicViewer = new DitaTopicViewer();
			this.SuspendLayout();

			resources.ApplyResources(this.topicViewer, "topicViewer");
			this.topicViewer.Name = "topicViewer";
			this.topicViewer.PageChanging += new System.EventHandler<EvroRia.Help.PageChangingEventArgs>(this.OnViewerPageChanging);

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.topicViewer);
			this.Name = "DitaProvider";

			this.ResumeLayout(false);
		}

		/// <summary>
		/// Instantiate a new instance of DitaProvider.
		/// </summary>
		public DitaProvider(CultureInfo language)
		{
			InitializeComponent();

			topicViewer.Language = Language = language;

			if (Directory.Exists(Directories.TroubleshootingDita(language)))
			{
				var filesInDirectory = Directory.GetFiles(Directories.TroubleshootingDita(language));
				// Loading here also fills ditaCaches, which later queries enumerate. Files that
				// fail to load are skipped.
				var documents = filesInDirectory
					// Read the document
					.Select(path => GetCachedDitaMapOrLoad(path))
					// Get rid of anything which is null
					.Where(document => document != null)
					.Select(document => document)
					// It should be a list
					.ToList();

				// Create our list of supported equipment
				var supportedEquipment
					= documents
						.SelectMany(cache => DitaCache.SupportedEquipment(cache))
						.Distinct()
						.ToList()
						.AsReadOnly();

				var families
					= supportedEquipment
						.SelectMany(equipment => ElectronicsFamily.FromEquipment(equipment),
							(equipment, family) => family);

				// Widened to every equipment of every family any document names. A document for
				// one engine makes its whole family supported. When the directory is missing this
				// field keeps its empty initial value.
				this.supportedEquipment
					= families.Distinct()
						.SelectMany(family => ElectronicsFamily.GetEquipment(family))
						.ToList()
						.AsReadOnly();
			}
		}

		#endregion

		#region Private event handlers

		/// <summary>
		/// Runs only while a DitaTask is current and the link leads to a topic other than the
		/// current one. Links to fault topics in the same document are turned into a switch to
		/// troubleshooting that fault, and other links open normally.
		/// </summary>
		private void OnViewerPageChanging(object sender, Help.PageChangingEventArgs e)
		{
			// The target is not the current page right now
			if (e.Target != null
				&& DitaTask.CurrentTask != null
				&& e.Target.Identifier != DitaTask.CurrentTask.Identifier)
			{
				var currentTask = (DitaTask)DitaTask.CurrentTask;
				// Only the document holding the current task is searched. Every Topic in it needs
				// an id attribute, and at most one Topic may carry the target id, or
				// SingleOrDefault throws.
				var faultRef
					= currentTask.CacheTopicElement.Document.Descendants("Topic")
						.Where(x => x.Attribute("id").Value == e.Target.Identifier)
						.SingleOrDefault();

				if (faultRef == null)
				{
					if (e.Target.Title.Trim().StartsWith("SPN", StringComparison.OrdinalIgnoreCase))
					{
						StatusLog.Add
						(
							new StatusMessage
							(
								String.Format
								(
									CultureInfo.InvariantCulture
								,	"A troubleshooting procedure, '{0}', is linking to another procedure, '{1}', that is not contained within the same DITA book - This is not supported."
								,	currentTask.Name
								,	e.Target.Title
								)
							,	StatusMessageType.Warning
							,	this
							)
						);

						// e.Cancel stays false, so the viewer still opens the linked page after
						// the warning is logged.
						return;
					}
				}
				else
				{
					// A matched topic without a Fault element falls through, and the link opens as
					// a normal page. More than one Fault in the topic makes SingleOrDefault throw.
					var referencedFault = faultRef.Descendants("Fault").SingleOrDefault();
					if (referencedFault != null)
					{
						// Cancelled before the search, so the fault topic is never shown as a
						// plain page, whether or not the fault turns out to be active.
						e.Cancel = true;

						var targetNumber = referencedFault.Attribute("number").Value;
						var targetMode = referencedFault.Attribute("mode").Value;
						var supportedDevices = DitaCache.SupportedDevices(faultRef);
						// A null number or mode on a live fault code is compared as an empty
						// string. Only codes whose current incident is Active, on an ECU named by
						// the topic, are kept.
						var faultCodes
							= SapiManager.GlobalInstance.ActiveChannels
								.SelectMany
								(
									channel => channel.FaultCodes.Current,
									(channel, faultCode) => new { channel, faultCode }
								)
								// Find the fault
								.Where
								(
									fv => supportedDevices.Contains(fv.channel.Ecu.Name)
										&& fv.faultCode.FaultCodeIncidents.Current != null
										&& (fv.faultCode.Number ?? String.Empty) == targetNumber
										&& (fv.faultCode.Mode ?? String.Empty) == targetMode
										&& fv.faultCode.FaultCodeIncidents.Current.Active == ActiveStatus.Active
								)
								.Select(fv => fv.faultCode)
								.ToList();

						if (faultCodes.Any())
						{
							// StartTroubleshooting refuses to start while DitaTask.CurrentTask is
							// set, so the running task is aborted before the new fault is started.
							DitaTask.CurrentTask.Abort();

							// This assumes the control is hosted with an IContainerApplication as
							// its top-level control. An unhosted control has a null
							// TopLevelControl.
							var controllerApplication = (IContainerApplication)this.TopLevelControl;
							var troubleshooting = controllerApplication.Troubleshooting;
							// Start the best DITA task
							troubleshooting.StartTroubleshootingFault(faultCodes.First());
						}
						else
						{
							ControlHelpers.ShowMessageBox(this,
								String.Format(CultureInfo.CurrentCulture,
									Properties.Resources.MessageFormat_FaultIsNotCurrentlyActive,
									targetNumber,
									targetMode),
								MessageBoxButtons.OK,
								MessageBoxIcon.Information,
								MessageBoxDefaultButton.Button1
							);
						}
					}
				}
			}
		}

		#endregion

		#region Public/internal properties

		/// <summary>
		/// Gets the control for viewing DITA topics.
		/// </summary>
		internal DitaTopicViewer Viewer
		{
			get { return this.topicViewer; }
		}

		#endregion

		/// <summary>
		/// Attempts to get the cached map at the specified <paramref name="path"/>.  If there
		/// is no cache currently mapped with that path, it will attempt to load the
		/// cache from that location.
		/// </summary>
		/// <param name="path">The path to the location of the map.</param>
		/// <returns>An instantiated Cache, or null if there was a problem.</returns>
		private XDocument GetCachedDitaMapOrLoad(string path)
		{
			// Entries are weakly held and may have been collected, in which case TryGetValue gives
			// null and the document is reloaded from disk.
			XDocument document;

			// Check to see if the cache is not already loaded
			ditaCaches.TryGetValue(path, out document);

			// Check if the cache is null
			if (document == null)
			{
				// Make sure to remove the current cache
				ditaCaches.Remove(path);

				// Attempt to load the cache using the document cache
				try { document = DitaCache.LoadCache(path); }

					// Bury any exceptions related to XML errors
				catch (XmlSchemaException) { }
				catch (XmlException) { }
				catch (IOException) { }

				// Only XML, schema and IO failures are swallowed and return null. Any other
				// exception from LoadCache reaches the caller.
				if (document != null) { ditaCaches[path] = document; }
			}

			return document;
		}

		/// <summary>
		/// Keys are only ever added by the constructor's scan, so this covers the files found at
		/// construction. Each enumeration reloads collected documents and can yield null for a path
		/// that no longer loads.
		/// </summary>
		private IEnumerable<XDocument> DitaCaches
		{
			get
			{
				// Copy the keys of the caches
				return ditaCaches.Keys
					.ToList()					// so that iteration is thread-safe
					.Select(path => GetCachedDitaMapOrLoad(path));
			}
		}

		#region ITroubleshootingProvider Implementation

		/// <summary>
		/// Add a friendly name to describe this particular Dita system
		/// </summary>
		string ITroubleshootingProvider.Name { get { return name; } }

		/// <summary>
		/// Gets a reference to the underlying language of the DITA resource.
		/// </summary>
		public CultureInfo Language { get; private set; }

		/// <summary>
		/// Gets a <see cref="TroubleshootingType"/> that describes the type of implementation.
		/// </summary>
		public TroubleshootingType Type
		{
			get { return TroubleshootingType.Common; }
		}

		public IEnumerable<EquipmentType> SupportedEquipment
		{
			get { return supportedEquipment; }
		}

		/// <summary>
		/// Gets a value indicating whether or not the implementation has any root
		/// troubleshooting procedures.
		/// </summary>
		/// <param name="taskType">The desired type of troubleshooting task.</param>
		/// <param name="equipmentTypes">The equipment of interest.</param>
		/// <returns>True, if troubleshooting groups exist for the equipment, otherwise false.</returns>
		public bool HasGroups(TroubleshootingTask taskType, IEnumerable<EquipmentType> equipmentTypes)
		{
			if (taskType == TroubleshootingTask.Symptom)
			{
				var equipmentNames = equipmentTypes.Select(x => x.Name).Distinct().ToList().AsReadOnly();

				// With no equipment given, any document that has groups counts.
				if (!equipmentNames.Any())
				{
					return DitaCaches.Any(cache => DitaCache.HasGroups(cache));
				}

				return DitaCaches
					.Any(cache => DitaCache.SupportedEquipment(cache)
						.Intersect(equipmentNames)
						.Any());
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets an IEnumerable of the troubleshooting groups for the equipment.
		/// </summary>
		/// <param name="taskType">The desired type of troubleshooting task.</param>
		/// <param name="equipmentType">The type of equipment you wish to have.</param>
		/// <returns>A non-null IEnumerable.</returns>
		public IEnumerable<ITroubleshootingGroup> GetGroups(TroubleshootingTask taskType,
			EquipmentType equipmentType)
		{
			// Checked before the task type, so an Empty equipment throws even for task types that
			// would return no groups.
			if (equipmentType == EquipmentType.Empty)
			{
				throw new ArgumentException("Must provide a valid equipment type", "equipmentType");
			}

			IEnumerable<ITroubleshootingGroup> groups = Enumerable.Empty<ITroubleshootingGroup>();

			if (taskType == TroubleshootingTask.Symptom)
			{
				groups = DitaCaches
					.Where(cache => DitaCache.SupportedEquipment(cache).Contains(equipmentType.Name))
					.SelectMany(cache => DitaCache.Groups(cache, this),
						(cache, group) => group);
			}

			// Materialised so the deferred query over the caches runs once, here, and not on every
			// enumeration by the caller.
			return groups.ToList().AsReadOnly();
		}

		/// <summary>
		/// Gets a task instance for a specific fault code.
		/// </summary>
		/// <param name="fault">The fault code of interest.</param>
		/// <param name="equipmentType">The type of equipment you wish to have.</param>
		/// <returns>A task instance for the fault code, otherwise null if there 
		/// is no available troubleshooting for the fault code.</returns>
		/// <exception cref="ArgumentNullException">
		/// The value of fault is a null reference.
		/// </exception>
		public ITroubleshootingTask GetFaultCode(FaultCode fault, EquipmentType equipmentType)
		{
			if (fault == null)
			{
				throw new ArgumentNullException("fault", "Fault must be a valid instance");
			}
			else if (equipmentType == EquipmentType.Empty)
			{
				throw new ArgumentException("Must provide a valid equipment type", "equipmentType");
			}

			// Fault number and mode must match the Fault attributes exactly (ordinal,
			// case-sensitive). Every Fault needs both attributes, or Value throws.
			// fault.Channel.Ecu must be set.
			var tasks
				= DitaCaches
					// Select only the caches that match the equipment
					.Where(cache => DitaCache.SupportedEquipment(cache).Contains(equipmentType.Name))
					// Select the topic references
					.SelectMany(cache => cache.Descendants("Topic"),
						(cache, topicRef) => new { cache, topicRef })
					// Select the matching fault ref
					.Where(e => DitaCache.SupportedDevices(e.topicRef).Contains(fault.Channel.Ecu.Name))
					// Find all the fault codes in the targeted topic refs
					.SelectMany(e => e.topicRef.Descendants("Fault"),
						(e, faultRef) => new { e.cache, e.topicRef, faultRef })
					// Select the faults which match
					.Where(e =>
					{
						return e.faultRef.Attribute("number").Value == fault.Number
							&& e.faultRef.Attribute("mode").Value == fault.Mode;
					})
					// Create a task for the topic
					.Select(e => new DitaTask(e.topicRef, TroubleshootingTask.Generic, this));


			// With several matches, the first in cache key order wins. The task is always created
			// as Generic, whatever type the caller wants.
			return tasks
				.Cast<ITroubleshootingTask>()
					.FirstOrDefault();
		}

		/// <summary>
		/// Gets a value indicating whether troubleshooting is available for a fault code.
		/// </summary>
		/// <param name="fault">The fault code of interest, or null for any fault.</param>
		/// <param name="equipmentTypes">The equipment of interest; all supported equipment if empty.</param>
		/// <returns>The type of troubleshooting available for the fault code.</returns>
		public TroubleshootingType HasFaultCode(FaultCode fault, IEnumerable<EquipmentType> equipmentTypes)
		{
			// An empty list falls back to the family-widened supportedEquipment from the
			// constructor.
			equipmentTypes = equipmentTypes.Any() ? equipmentTypes : supportedEquipment;

			IEnumerable<string> equipment = equipmentTypes.Select(x => x.Name);

			var topicRefs = DitaCaches
					.Where(cache => DitaCache.SupportedEquipment(cache).Intersect(equipment).Any())
					.SelectMany(cache => cache.Descendants("Topic"),
						(cache, topicRef) => topicRef);

			IEnumerable<XElement> references;

			if (fault == null)
			{
				// With no fault given, any Fault under a topic whose devices belong to one of the
				// equipment families counts. The ECU name is not checked.
				var electronicsFamilies = equipmentTypes.Select(x => x.Family).Distinct();

				references = topicRefs
					.SelectMany(topicRef => electronicsFamilies,
						(topicRef, electronicsFamily) => new { topicRef, electronicsFamily })
					// Select the matching fault ref
					.Where(e => DitaCache
						.SupportedDevices(e.topicRef)
							.Intersect(ElectronicsFamily.GetDeviceNames(e.electronicsFamily)).Any())
					// Find all the fault codes in the targeted topic refs
					.SelectMany(e => e.topicRef.Descendants("Fault"),
						(e, faultRef) => faultRef);
			}
			else
			{
				references = topicRefs
					// Select the matching fault ref
					.Where(topicRef => DitaCache.SupportedDevices(topicRef).Contains(fault.Channel.Ecu.Name))
					// Find all the fault codes in the targeted topic refs
					.SelectMany(topicRef =>
						topicRef.Descendants("Fault"),
						(topicRef, faultRef) => new { topicRef, faultRef })
					// Select the faults which match
					.Where(e => e.faultRef.Attribute("number").Value == fault.Number
								&& e.faultRef.Attribute("mode").Value == fault.Mode)
					.Select(e => e.faultRef);
			}

			// Only existence matters, so Any stops at the first matching Fault.
			if (!references.Any())
			{
				return TroubleshootingType.NotAvailable;
			}

			return TroubleshootingType.Common;
		}

		/// <summary>
		/// Gets an IList of collections installed for the vehicles.
		/// </summary>
		/// <returns>A non null IList of IHelpLibrary instances.</returns>
		public IList<IHelpLibrary> GetCollections()
		{
			// A new DitaLibrary is built for each document on every call.
			return DitaCaches
				.Select(cache => new DitaLibrary(cache, Language))
				.Cast<IHelpLibrary>()
				.ToList()
				.AsReadOnly();
		}

		/// <summary>
		/// Starts troubleshooting using a task instance for the current engine.
		/// </summary>
		/// <param name="task">A valid troubleshooting task instance.</param>
		/// <param name="equipmentType">The type of equipment of interest.</param>
		/// <param name="controls">The troubleshooting controls used by the task.</param>
		public void StartTroubleshooting(ITroubleshootingTask task, EquipmentType equipmentType,
			ITroubleshootingControls controls)
		{
			// DitaTask.CurrentTask is shared by every provider, so only one task runs at a time.
			// This check comes first, so a second start fails with InvalidOperationException even
			// when the arguments are also bad.
			if (DitaTask.CurrentTask != null)
			{
				throw new InvalidOperationException("Troubleshooting is already in progress.");
			}
			else if (task == null)
			{
				throw new ArgumentNullException("task", "A task must be specified");
			}
			else if (controls == null)
			{
				throw new ArgumentNullException("controls",
					"A valid instance of controls must be specified");
			}
			else if (task.Provider != this)
			{
				throw new ArgumentException("The task being invoked is not managed by this provider",
					"task");
			}
			else if (task.InProgress)
			{
				throw new ArgumentException("The task is already in progress", "task");
			}

			var dataTask = (DitaTask)task;

			// Start the task
			dataTask.StartTask(controls);
		}

		#endregion // ITroubleshootingProvider Implementation

		#region ISupportEdit Implementation

		/// <summary>
		/// Specifies whether Copy is available
		/// </summary>
		public bool CanCopy
		{
			get { return topicViewer.CanCopy; }
		}

		/// <summary>
		/// Specifies whether Cut is available
		/// </summary>
		public bool CanCut
		{
			get { return topicViewer.CanCut; }
		}

		/// <summary>
		/// Specifies whether Paste is available.
		/// </summary>
		public bool CanPaste
		{
			get { return topicViewer.CanPaste; }
		}

		/// <summary>
		/// Specifies whether Delete is available 
		/// </summary>
		public bool CanDelete
		{
			get { return topicViewer.CanDelete; }
		}

		/// <summary>
		/// Specifies whether SelectAll is available.  
		/// </summary>
		public bool CanSelectAll
		{
			get { return topicViewer.CanSelectAll; }
		}

		/// <summary>
		/// Specifies whether Undo is available.
		/// </summary>
		public bool CanUndo
		{
			get { return topicViewer.CanUndo; }
		}

		/// <summary>
		/// Launches copy
		/// </summary>
		public void Copy()
		{
			topicViewer.Copy();
		}

		/// <summary>
		/// Launches cut
		/// </summary>
		public void Cut()
		{
			topicViewer.Cut();
		}

		/// <summary>
		/// Launches paste
		/// </summary>
		public void Paste()
		{
			topicViewer.Paste();
		}

		/// <summary>
		/// Launches delete 
		/// </summary>
		public void Delete()
		{
			topicViewer.Delete();
		}

		/// <summary>
		/// Launches select all
		/// </summary>
		public void SelectAll()
		{
			topicViewer.SelectAll();
		}

		/// <summary>
		/// Launches undo
		/// </summary>
		public void Undo()
		{
			topicViewer.Undo();
		}

		#endregion

		#region IProvideHtml Implementation

		/// <summary>
		/// Whether or not this provider is able to provide HTML.
		/// </summary>
		public bool CanProvideHtml
		{
			get { return topicViewer.CanProvideHtml; }
		}

		/// <summary>
		/// Returns the Html of the resource.
		/// </summary>
		public string ToHtml()
		{
			return topicViewer.ToHtml();
		}

		/// <summary>
		/// The styesheet to be applied to the html.
		/// </summary>
		public string StyleSheet
		{
			get { return topicViewer.StyleSheet; }
		}

		#endregion

		#region ISearchable Implementation

		/// <summary>
		/// Gets value indicating whether the provider supports ISearchable.
		/// </summary>
		public bool CanSearch
		{
			get { return topicViewer.CanSearch; }
		}

		/// <summary>
		/// Searches the topic viewer for the specified string.
		/// </summary>
		/// <param name="searchText">Text needed to search for in the topic viewer.</param>
		/// <param name="caseSensitive">If caseSensitive, check for case match.</param>
		/// <param name="direction">If FindReverse, search backwards.</param>
		/// <returns>If the search was found.</returns>
		public bool Search(string searchText, bool caseSensitive, FindMode direction)
		{
			return topicViewer.Search(searchText, caseSensitive, direction);
		}

		#endregion
	}
	#endregion
}
