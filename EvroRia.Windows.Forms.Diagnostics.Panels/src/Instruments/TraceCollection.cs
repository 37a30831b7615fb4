namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	
	/// <summary>
	/// Collection of trace.
	/// </summary>
	public class TraceCollection : Collection<Trace>
	{
		private EventHandler<TraceEventArgs> insertComplete;
		private EventHandler<TraceEventArgs> removeComplete;
		private EventHandler contentsChanged;
		private ChartGraphArea graph;

		/// <summary>
		/// Create TraceCollection
		/// </summary>
		public TraceCollection(ChartGraphArea graph)
		{
			this.graph = graph;
		}

		/// <inheritdoc/>
		protected override void ClearItems()
		{
			// Copy first, because base.ClearItems empties the list and the traces could no longer
			// be reached to unlink them.
			List<Trace> copy = new List<Trace>(this);
			
			base.ClearItems();
			
			foreach (var item in copy)
			{
				item.Container = null;
			}
			
			copy.Clear();
			
			// Clearing raises only ContentsChanged, never RemoveComplete for each trace.
			OnContentsChanged(new EventArgs());
		}
		
		/// <inheritdoc/>
		protected override void InsertItem(int index, Trace item)
		{
			base.InsertItem(index, item);
			
			// The trace is linked before any handler runs, so InsertComplete and ContentsChanged
			// listeners see it attached to this chart.
			item.Container = graph;
			
			if (this.insertComplete != null)
			{
				this.insertComplete(this, new TraceEventArgs(index, item));
			}
			
			OnContentsChanged(new EventArgs());
		}
		
		/// <inheritdoc/>
		protected override void RemoveItem(int index)
		{
			// Take the trace before base.RemoveItem drops it from the list, so it can still be
			// unlinked and reported.
			Trace oldTrace = this[index];
			
			base.RemoveItem(index);
			
			oldTrace.Container = null;
			
			if (this.removeComplete != null)
			{
				this.removeComplete(this, new TraceEventArgs(index, oldTrace));
			}
			
			OnContentsChanged(new EventArgs());
		}
		
		/// <inheritdoc/>
		protected override void SetItem(int index, Trace item)
		{
			base.SetItem(index, item);
			
			item.Container = graph;
			
			OnContentsChanged(new EventArgs());
		}
		
		/// <summary>
		/// Occurs when an item has been inserted into the collection.
		/// </summary>
		public event EventHandler<TraceEventArgs> InsertComplete
		{
			add { this.insertComplete += value; }
			remove { this.insertComplete -= value; }
		}
		
		/// <summary>
		/// Occurs when an item has been removed from the collection.
		/// </summary>
		public event EventHandler<TraceEventArgs> RemoveComplete
		{
			add { this.removeComplete += value; }
			remove { this.removeComplete -= value; }
		}
		
		/// <summary>
		/// Contents have changed.
		/// </summary>
		public event EventHandler ContentsChanged
		{
			
			add { this.contentsChanged += value; }
			remove { this.contentsChanged -= value; }
		}
		
		/// <summary>
		/// Contents have changed.
		/// </summary>
		protected virtual void OnContentsChanged(EventArgs e)
		{
			if (this.contentsChanged != null)
			{
				this.contentsChanged(this, e);
			}
		}
		
		/// <summary>
		/// Gets the next free scale group.
		/// </summary>
		public int NextFreeScaleGroup()
		{
			// The result is one above the highest group in use and never below 1. Groups 1 and 3
			// give 4, and an empty list gives 1. Unused groups below the highest, such as 2 here,
			// are not reused.
			int maxScaleGroup = 1;
			foreach (Trace trace in this)
			{
				if (trace.ScaleGroup >= maxScaleGroup)
				{
					maxScaleGroup = trace.ScaleGroup + 1;
				}
			}
			
			return maxScaleGroup;
		}
		
		/// <summary>
		/// Gets the count of traces in the given scale group.
		/// </summary>
		/// <param name="scaleGroup">The requested scale group.</param>
		public int CountOfScaleGroup(int scaleGroup)
		{
			int count = 0;
			foreach (Trace trace in this)
			{
				if (trace.ScaleGroup == scaleGroup)
				{
					count++;
				}
			}
			
			return count;
		}
	}
}
