/*
 * Cancelable event data naming the IPlace involved.
 */
using System;
using System.ComponentModel;

using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms
{
	[Serializable]
	public class PlacesBarCancelEventArgs : CancelEventArgs
	{
		/// <summary>
		/// Marked NonSerialized, so after deserialization Place is null and only the cancel flag
		/// survives.
		/// </summary>
		[NonSerialized]
		private IPlace place;
		public IPlace Place { get { return place; } }

		public PlacesBarCancelEventArgs(IPlace place)
		{
			this.place = place;
		}

		public PlacesBarCancelEventArgs(IPlace place, bool cancel) : base(cancel)
		{
			this.place = place;
		}
	}
}
