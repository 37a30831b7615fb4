using System;
using System.Collections.Generic;
using System.Linq;
using EvroRia.Interfaces;
using EvroRia.Reflection;

namespace EvroRia.Common
{
	public sealed class ViewHistory
	{
		/// <summary>
		/// Index of Current in items; -1 while the history is empty, where reading Current would
		/// throw.
		/// </summary>
		private int position = -1;
		private readonly List<ViewHistoryItem> items = new List<ViewHistoryItem>();
      /// <summary>
      /// Set while Navigate selects a place, so Add calls raised by that selection do not record
      /// the history's own moves as new entries.
      /// </summary>
      private bool ignoreAdd = false;

		static ViewHistory globalInstance = new ViewHistory();

		public static ViewHistory GlobalInstance
		{
			get { return ViewHistory.globalInstance; }
		}

		public event EventHandler HistoryChanged;

		public void Add(IPlace place)
		{
			this.Add(new ViewHistoryItem(place));
		}

		public void Add(PanelIdentifier identifier, string realNamespaceName, string displayName)
		{
			this.Add( new ViewHistoryItem( identifier, realNamespaceName, displayName ) );
		}

		private void Add(ViewHistoryItem item)
		{
		   if (!ignoreAdd) {
				// Remove the forward navigation history
				while (position < items.Count - 1)
					items.RemoveAt(position + 1);

				// When the new item would replace the current entry it takes that entry's place
				// instead of stacking on top of it.
				if (items.Count > 0 && item.WouldReplace(this.Current))
					items.Remove(this.Current);

				items.Add(item);
				position = items.Count - 1;

				if (this.HistoryChanged != null)
					this.HistoryChanged(this, null);
			}
		}

      public void ValidateLocations(PanelIdentifier identifier, IEnumerable<string> locations) {
         bool raiseChange = false;
         for (int i = 0; i < items.Count; i++) {
            var item = items[i];
            if (item.PanelIdentifier == identifier && !locations.Contains(item.RealNamespaceName)) {
               // Removing an entry at or before the current one shifts position back by one. For
               // example, position 3 with index 1 removed becomes 2, which is the same item.
               // Removing the current entry itself moves to the one before it, or to the one after
               // it when it is the first. The event is raised when an entry at or before the current one is removed.
               if (position >= i) {
                  if (position > 0 || items.Count == 1)
                     --position;
                  raiseChange = true;
               }
               items.RemoveAt(i);
               --i;
            }
         }
         if (raiseChange && this.HistoryChanged != null) {
            this.HistoryChanged(this, null);
         }
      }

		public IEnumerable<ViewHistoryItem> BackStack
		{
			// Take(position) leaves out the current entry, and the result is ordered most recent
			// first. It is empty when position is 0 or -1.
			get { return items.Take(position).Reverse(); }
		}

		public IEnumerable<ViewHistoryItem> ForwardStack
		{
			get { return items.Skip(position + 1); }
		}

      public ViewHistoryItem Current {
			get
			{
				return items[position];
			}
		}

		public void GoBack(IContainerApplication container)
		{
			if (this.BackStack.Any())
			{
				position--;

				if (this.HistoryChanged != null)
					this.HistoryChanged(this, null);

				this.Navigate(container);
			}
		}

		public void GoForward(IContainerApplication container)
		{
			if (this.ForwardStack.Any())
			{
				position++;

				if (this.HistoryChanged != null)
					this.HistoryChanged(this, null);

				this.Navigate(container);
			}
		}

		public void Navigate(IContainerApplication container, ViewHistoryItem item)
		{
			if( items.Contains( item ) )
			{
				position = items.IndexOf( item );

				if (this.HistoryChanged != null)
					this.HistoryChanged(this, null);

				this.Navigate(container);
			}
		}

		private void Navigate(IContainerApplication container)
		{
		   ignoreAdd = true;
         container.SelectPlace(Current.PanelIdentifier, Current.RealNamespaceName);
		   ignoreAdd = false;
      }
	}
}
