/*
 * Holds a troubleshooting option: a name that is fixed at construction and must not be null, plus
 * a Tag the caller may set freely.
 */
using System;
using EvroRia.Interfaces;

namespace EvroRia.Adr 
{
	internal class TroubleshootingOption : ITroubleshootingOption
	{
		public TroubleshootingOption (string name)
		{
			if (name == null)
				throw new ArgumentNullException ("name");

			this.name = name;
		}

		#region ITroubleshootingOption Members

		public string Name
		{
			get { return name; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		#endregion

		private string name;
		private object tag;
	}
}
