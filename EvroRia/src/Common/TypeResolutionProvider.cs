/*
 * Resolves type names to types, falling back to a registry of assemblies keyed by full name. The
 * single shared instance fills the registry with the assemblies already loaded, then adds each
 * later one through the AssemblyLoad event. GetType first rewrites four specific
 * assembly-qualified names to replacements and tries the runtime's own lookup. Only then does it
 * scan the registered assemblies by bare type name.
 */
using System;
using System.Collections;
using System.Reflection;


namespace EvroRia.Common
{
	public class TypeResolutionProvider
	{
		/// <summary>
		/// Created when the class is first used, so registration of loaded assemblies starts at
		/// that point.
		/// </summary>
		static TypeResolutionProvider globalInstance = new TypeResolutionProvider();

		[ System.Security.Permissions.SecurityPermission( 
			System.Security.Permissions.SecurityAction.Demand, Flags =
			System.Security.Permissions.SecurityPermissionFlag.Infrastructure) ]
		private TypeResolutionProvider()
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				this.AddAssembly(asm);
			}

			AppDomain.CurrentDomain.AssemblyLoad += new AssemblyLoadEventHandler(OnAssemblyLoad);
		}

		public static TypeResolutionProvider GlobalInstance
		{
			get { return TypeResolutionProvider.globalInstance; }
		}

		public void AddAssembly(AssemblyName name)
		{
			if (this.assemblies == null)
			{
				this.assemblies = new Hashtable();
			}

			// Assembly.Load runs only when the name is not yet registered.
			if (!this.assemblies.Contains(name.FullName))
			{
				this.assemblies.Add(name.FullName, Assembly.Load(name));
			}
		}

		/// <devdoc>
		///    <para>Adds 'assembly' to the collection of known assemblies
		///       that the code loader checks for type resolution.
		///    </para>
		/// </devdoc>
		public void AddAssembly(Assembly assembly)
		{
			if (this.assemblies == null)
			{
				this.assemblies = new Hashtable();
			}

			// An assembly already registered under the same full name is kept, and the new one is
			// ignored.
			if (!this.assemblies.Contains(assembly.GetName().FullName))
			{
				this.assemblies.Add(assembly.GetName().FullName, assembly);
			}
		}

		public Assembly GetAssembly(AssemblyName name)
		{
			Assembly assembly = null;

			if (this.assemblies != null)
			{
				assembly = this.assemblies[name.FullName] as Assembly;
			}

			return assembly;
		}

		public Type GetType(string name, bool ignoreCase)
		{
			string resolveType = UpdateType(name);

			Type type = Type.GetType(resolveType, false, ignoreCase);

			if (type == null && assemblies != null)
			{
				// Everything after the first comma, such as the assembly part, is dropped. For
				// example, "A.B, Lib" becomes "A.B", which is then looked up in each registered
				// assembly.
				string[] splitted = resolveType.Split(',');
				if (splitted.Length > 0)
				{
					string typeName = splitted[0];
					typeName = typeName.TrimEnd(' ');
					// Scans a copy of the registry's values, so an assembly added meanwhile does
					// not disturb the loop. The order follows the Hashtable, and the first hit
					// wins.
					foreach (Assembly asm in new ArrayList(this.assemblies.Values))
					{
						type = asm.GetType(typeName, false, ignoreCase);
						if (type != null)
						{
							break;
						}
					}
				}
			}

			return type;
		}

		private static string UpdateType(string type)
		{
			// Only exact, case-sensitive matches are rewritten; any other string passes through
			// unchanged.
			switch (type)
			{
				case "EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.ThemeDefinition, Instruments": return "EvroRia.Windows.Forms.Themed.ThemeDefinition, CommonThemedControls";
				case "EvroRia.Settings.ThemeSettings, Settings": return "EvroRia.Settings.ThemeSettings, CommonCS";
				case "EvroRia.Settings.StringSetting, Settings": return "EvroRia.Settings.StringSetting, CommonCS";
				case "EvroRia.Settings.NetworkSettings, Settings": return "EvroRia.Settings.NetworkSettings, CommonCS";
			}

			return type;
		}

		public string GetPathOfAssembly(AssemblyName name)
		{
			Assembly asm = this.GetAssembly(name);
			if (asm != null)
			{
				return asm.Location;
			}

			// Null means no assembly was registered under that full name.
			return null;
		}
  
		private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			this.AddAssembly(args.LoadedAssembly);
		}

		private Hashtable assemblies;
	}
}
