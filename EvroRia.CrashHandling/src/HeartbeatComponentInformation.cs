/*
 * Keeps the named groups of diagnostic entries that incident reports list. A single shared
 * instance, built on first use, fills in application, system and assembly-version groups and adds
 * two groups held by the Sapi manager. After that, each assembly loaded into the domain is added
 * to the version group. Each group is a ComponentInformation, which maps an identifier to a name,
 * a value and a visibility flag and keeps the first entry when an identifier is added again.
 */
using System;
using System.Collections.Generic;

using EvroRia.Interfaces;

namespace EvroRia.CrashHandling
{
	public sealed class ComponentInformationGroups : IComponentInformationGroups
	{
		/// <summary>
		/// The instance comes from the nested holder's static field initializer, so it is built
		/// once per app domain.
		/// </summary>
		public static ComponentInformationGroups GlobalInstance
		{
			get { return Instantiator.Instance; }
		}

		private static class Instantiator
		{
			public static ComponentInformationGroups Instance
			{
				get { return instance; }
			}

			private static ComponentInformationGroups instance = new ComponentInformationGroups();
		}

		/// <summary>
		/// Groups are registered in order: application components, system information, assembly
		/// versions, access levels, dependent files. Any exception skips the rest and is shown in a
		/// message box. The groups added before the failure stay registered, and construction still
		/// completes.
		/// </summary>
		private ComponentInformationGroups()
		{
			try
			{
                SapiLayer1.Sapi manager = SapiLayer1.Sapi.GetSapi();

                ComponentInformation applicationComponents = new ComponentInformation();
                Add(Interfaces.Components.GroupApplicationComponents, Properties.Resources.ComponentGroup_ApplicationComponents, applicationComponents);

                applicationComponents.Add(Common.ApplicationInformation.ProductName, Common.ApplicationInformation.ProductName, Common.ApplicationInformation.Version, true);

                System.IO.DriveInfo drive = new System.IO.DriveInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                Microsoft.VisualBasic.Devices.ComputerInfo computerInformation = new Microsoft.VisualBasic.Devices.ComputerInfo();

                ComponentInformation systemInformation = new ComponentInformation();
                Add(Interfaces.Components.GroupSystemInformation, Properties.Resources.ComponentGroup_SystemInformation, systemInformation);
                systemInformation.Add(Interfaces.Components.InfoOperatingSystem, Properties.Resources.ComponentInfo_OperatingSystem, System.Environment.OSVersion.ToString(), true);
                systemInformation.Add(Interfaces.Components.InfoNetFramework, Properties.Resources.ComponentInfo_NETFramework, System.Environment.Version.ToString(), true);
                systemInformation.Add(Interfaces.Components.InfoComputerId, Properties.Resources.ComponentInfo_ComputerID, Common.ApplicationInformation.ComputerId, true);
                // From here on, entries are added as not visible.
                systemInformation.Add(Interfaces.Components.InfoMachineName, Properties.Resources.ComponentInfo_MachineName, System.Environment.MachineName, false);
                systemInformation.Add(Interfaces.Components.InfoUserDomainName, Properties.Resources.ComponentInfo_UserDomainName, System.Environment.UserDomainName, false);
                systemInformation.Add(Interfaces.Components.InfoUserName, Properties.Resources.ComponentInfo_UserName, System.Environment.UserName, false);
                // Free and total space refer to the drive holding the executing assembly's
                // location.
                systemInformation.Add(Interfaces.Components.InfoHardDriveFree, Properties.Resources.ComponentInfo_HardDriveFree, GetMemoryAsString(drive.TotalFreeSpace), false);
                systemInformation.Add(Interfaces.Components.InfoHardDriveTotal, Properties.Resources.ComponentInfo_HardDriveTotal, GetMemoryAsString(drive.TotalSize), false);
                systemInformation.Add(Interfaces.Components.InfoPhysicalMemory, Properties.Resources.ComponentInfo_PhysicalMemory, GetMemoryAsString(computerInformation.TotalPhysicalMemory), false);
                systemInformation.Add(Interfaces.Components.InfoWorkingSet, Properties.Resources.ComponentInfo_WorkingSet, System.Environment.WorkingSet.ToString(System.Globalization.CultureInfo.InvariantCulture), false);
                systemInformation.Add(Interfaces.Components.InfoCodebase, Properties.Resources.ComponentInfo_Codebase, System.Reflection.Assembly.GetEntryAssembly().GetName().CodeBase, false);
	
                ComponentInformation assemblyVersions = new ComponentInformation();
                Add(Interfaces.Components.GroupAssemblyVersions, Properties.Resources.ComponentGroup_AssemblyVersions, assemblyVersions);

                System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                // The simple name serves as both identifier and name, so a later assembly with the
                // same simple name is ignored by Add.
                foreach (System.Reflection.Assembly assembly in assemblies)
                {
                    assemblyVersions.Add(assembly.GetName().Name, assembly.GetName().Name,
                        assembly.GetName().Version.ToString(), false);
                }

                // Subscribed after the initial scan so that assemblies loaded later are still
                // listed. The handler runs on this instance.
                System.AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(OnAssemblyLoad);

                // These two groups are objects held by the Sapi manager and are stored by
                // reference, so later changes to them show in reports.
                Add(Interfaces.Components.GroupAccessLevels, Properties.Resources.ComponentGroup_AccessLevels,
                    Common.SapiManager.GlobalInstance.AccessLevelInformation);

                Add(Interfaces.Components.GroupDependentFiles, Properties.Resources.ComponentGroup_DependentFiles,
                    Common.SapiManager.GlobalInstance.CurrentLogFileInformation);
			}
			catch (Exception ex)
			{
                System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

        /// <summary>
        /// Divides by 1024 at least once, so the smallest unit is KB, and stops once the value is
        /// below 1024. Values under 10 keep up to two decimals, and larger ones are truncated. For
        /// example, 5,368,709,120 bytes gives 5,242,880 KB, then 5,120 MB, then 5 GB, printed as "5
        /// GB". Also, 1,536 bytes prints "1.5 KB", and 129,000,000 bytes gives 123.02 MB, printed
        /// as "123 MB".
        /// </summary>
        private static string GetMemoryAsString(double space)
        {
            string[] suffix = new string[] { "KB",
                "MB", "GB",
                "TB", "PB",
                "EB" };

            int idx;
            // The largest ulong is 16 EB, so for input from the ulong overload the loop breaks by
            // the sixth division and idx stays within the suffixes.
            for (idx = 0; idx < suffix.Length; ++idx)
            {
                space = space / 1024.0;
                if (space < 1024)
                    break;
            }

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}",
                (space < 10) ? Math.Round((decimal)space, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) : ((int)space).ToString(
                System.Globalization.CultureInfo.InvariantCulture), suffix[idx]);
        }

        private static string GetMemoryAsString(ulong space)
        {
            return GetMemoryAsString((double)space);
        }

        /// <summary>
        /// Negative sizes are rejected before the cast to ulong.
        /// </summary>
        private static string GetMemoryAsString(long space)
        {
            if (space < 0)
                throw new ArgumentOutOfRangeException("space", "Space cannot be negative");

            return GetMemoryAsString((ulong)space);
        }

        private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Add drops a name it already holds, so the first loaded version of a name is the one
            // reported.
            IComponentInformation assemblyVersions = GetGroupInformation(Interfaces.Components.GroupAssemblyVersions);

            assemblyVersions.Add(args.LoadedAssembly.GetName().Name, args.LoadedAssembly.GetName().Name,
                args.LoadedAssembly.GetName().Version.ToString(), false);
        }

		/// <summary>
		/// An existing identifier is replaced, unlike ComponentInformation.Add, which keeps the
		/// first entry.
		/// </summary>
		public void Add(string uniqueId, string name, IComponentInformation group)
		{
            if (list.ContainsKey(uniqueId))
            {
                list[uniqueId] = new ComponentGroup(name, group);
            }
            else
            {
                list.Add(uniqueId, new ComponentGroup(name, group));
            }
		}

		public IEnumerable<string> GroupIdentifiers
		{
			get { return list.Keys; }
		}

		/// <summary>
		/// Unknown identifiers throw KeyNotFoundException from the dictionary indexer. GetGroupName
		/// does the same and also looks up by group identifier.
		/// </summary>
		public IComponentInformation GetGroupInformation(string identifier)
		{
			return list[identifier].Information;
		}

        public string GetGroupName(string name)
        {
            return list[name].Name;
        }

		#region Nested Types

		/// <summary>
		/// GroupIdentifiers returns this dictionary's live key collection, so adding a group while
		/// that collection is being enumerated makes the enumeration throw.
		/// </summary>
		private static Dictionary<string, ComponentGroup> list =
			new Dictionary<string, ComponentGroup>();

        /// <summary>
        /// The : this() call is needed so the auto-properties can be assigned inside a struct
        /// constructor.
        /// </summary>
        private struct ComponentGroup
        {
            public string Name
            {
                get;
                private set;
            }

            public IComponentInformation Information
            {
                get;
                private set;
            }

            public ComponentGroup(string name, IComponentInformation information)
                : this()
            {
                this.Name = name;
                this.Information = information;
            }
        }

		#endregion Nested Types
	}

    /// <summary>
    /// Entry map for one group. Add ignores an identifier that already exists, so the first value
    /// stays until UpdateValue replaces it. UpdateValue and the getters throw KeyNotFoundException
    /// for unknown identifiers.
    /// </summary>
    public class ComponentInformation : IComponentInformation
    {
        #region Nested Types

        private Dictionary<string, ComponentInfo> list =
            new Dictionary<string, ComponentInfo>();

        #endregion Nested Types

        #region Structors

        public ComponentInformation()
        {
        }

        /// <summary>
        /// Command is set only here and stays null after the parameterless constructor.
        /// </summary>
        public ComponentInformation(IList<ICommand> command)
        {
            Command = command;
        }

        #endregion Structors

        #region IComponentInformation Members

        /// <summary>
        /// Keeps the stored name and replaces value and visibility. Entries are immutable structs,
        /// so the whole entry is rebuilt.
        /// </summary>
        public void UpdateValue(string uniqueId, string value, bool visible)
        {
            ComponentInfo info = this.list[uniqueId];
            this.list[uniqueId] = new ComponentInfo(info.Name, value, visible);
        }

        public void Add(string uniqueId, string name, string value, bool visible)
        {
            if (!list.ContainsKey(uniqueId))
            {
                this.list.Add(uniqueId, new ComponentInfo(name, value, visible));
            }
        }

        public void Clear()
        {
            this.list.Clear();
        }

        public IEnumerable<string> Identifiers
        {
            get { return this.list.Keys; }
        }

        public string GetName(string uniqueId)
        {
            return this.list[uniqueId].Name;
        }

        public string GetValue(string uniqueId)
        {
            return this.list[uniqueId].Value;
        }

        public bool GetVisible(string uniqueId)
        {
            return this.list[uniqueId].Visible;
        }

        public IList<ICommand> Command
        {
            get;
            private set;
        }

        #endregion IComponentInformation Members

        #region Nested Types

        private struct ComponentInfo
        {
            public string Name
            {
                get;
                private set;
            }

            public string Value
            {
                get;
                private set;
            }

            public bool Visible
            {
                get;
                private set;
            }

            public ComponentInfo(string name, string value, bool visible)
                : this()
            {
                this.Name = name;
                this.Value = value;
                this.Visible = visible;
            }
        }

        #endregion Nested Types
    }
}
