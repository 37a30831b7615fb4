using System;
using System.Drawing;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	/// <summary>
	/// class to store distance and other information when looking for what's the closest something to a point
	/// </summary>
	class DistancePointInfo
	{
		public readonly double Distance;
		public readonly bool Valid;
		public readonly Trace Trace;
		public readonly PointF PointOnLine;
		public readonly bool Transition;

		public DistancePointInfo(double distance, PointF pointOnLine, Trace trace, bool transition)
		{
			this.Distance = distance;
			this.PointOnLine = pointOnLine;
			this.Valid = true;
			this.Trace = trace;
			this.Transition = transition;
		}

		/// <summary>
		/// Default instance is the "nothing found" sentinel: Valid stays false and Distance is
		/// MaxValue, so any real hit compares closer.
		/// </summary>
		public DistancePointInfo()
		{
			this.Distance = Double.MaxValue;
		}
	}
}
