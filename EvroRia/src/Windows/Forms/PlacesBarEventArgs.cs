/*
 * Event data naming the IPlace involved, which is left out of serialization.
 */
using System;

using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms
{
	[Serializable]
	public class PlacesBarEventArgs : EventArgs
	{
		[NonSerialized]
		private IPlace place;
		public IPlace Place { get { return place; } }

		public PlacesBarEventArgs(IPlace place)
		{
			this.place = place;
		}
	}
}
