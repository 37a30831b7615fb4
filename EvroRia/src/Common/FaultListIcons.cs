using System.Drawing;
using EvroRia.Common.Properties;

namespace EvroRia.Common
{
	/// <summary>
	/// Fault list icon enumerator
	/// </summary>
	public static class FaultListIcons
	{
		/// <summary>
		/// Group icon
		/// </summary>
		public static Image Group
		{
			// Each icon forwards to the resource of the same name, so renaming a resource entry
			// means renaming it here too.
			get { return Resources.Group; }
		}

		/// <summary>
		/// Dynamic icon
		/// </summary>
		public static Image Dynamic
		{
			get { return Resources.Dynamic; }
		}

		/// <summary>Static icon</summary>
		public static Image Static
		{
			get { return Resources.Static; }
		}

		/// <summary>
		/// None icon
		/// </summary>
		public static Image None
		{
			get { return Resources.None; }
		}

		/// <summary>
		/// Unknown icon
		/// </summary>
		public static Image Unknown
		{
			get { return Resources.Unknown; }
		}

		/// <summary>
		/// Large none icon
		/// </summary>
		public static Image NoneLarge
		{
			// The large variants follow the small names with a Large suffix; Group has no large
			// counterpart here.
			get { return Resources.NoneLarge; }
		}

		/// <summary>
		/// Large static icon
		/// </summary>
		public static Image StaticLarge
		{
			get { return Resources.StaticLarge; }
		}

		/// <summary>
		/// Large dynamic icon
		/// </summary>
		public static Image DynamicLarge
		{
			get { return Resources.DynamicLarge; }
		}

		/// <summary>
		/// Large unknown icon
		/// </summary>
		public static Image UnknownLarge
		{
			get { return Resources.UnknownLarge; }
		}
	}
}
