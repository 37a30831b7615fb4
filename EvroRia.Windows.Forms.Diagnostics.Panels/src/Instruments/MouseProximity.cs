using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
	/// <summary>
	/// Tracks mouse moves over a chart graph area and keeps the hot trace under the cursor and the
	/// selected-trace edge near it; each is null when nothing lies within tolerance.
	/// </summary>
	public class MouseProximity
	{
		private ChartGraphArea graph;
		private HotTraceInfo hotTrace;
		private SelectedTraceInfo selectedTrace;

		public HotTraceInfo HotTrace { get { return hotTrace; } }
		public SelectedTraceInfo SelectedTrace { get { return selectedTrace; } }

		public MouseProximity (ChartGraphArea graph)
		{
			this.graph = graph;
			this.graph.MouseMove += new MouseEventHandler (chart_MouseMove);
			return;
		}

		private void chart_MouseMove (object sender, MouseEventArgs e)
		{
			Point mouseLocation = e.Location;

			#region hot trace

			// initial no trace was found
			DistancePointInfo nowDistancePointInfo = new DistancePointInfo();

			// only search traces when the time extents are known
			if (graph.TimeExtentsKnown == true)
			{
				#region calculate the list of traces within the pixel guess

				// Both ends of the search window are clamped into the footprint so the time lookup
				// never gets an X outside the plot. Example: tolerance 5, mouse X 3, Left 10 gives
				// timeA -2 and timeB 8, both clamped to 10.
				int timeA = mouseLocation.X - graph.PixelTolerance;
				timeA = Math.Max (timeA, graph.Footprint.Left);
				timeA = Math.Min (timeA, graph.Footprint.Right);

				int timeB = mouseLocation.X + graph.PixelTolerance;
				timeB = Math.Max (timeB, graph.Footprint.Left);
				timeB = Math.Min (timeB, graph.Footprint.Right);

				DateTime dateTimeA = graph.Chart.GetTimeFromScreenX (timeA);
				DateTime dateTimeB = graph.Chart.GetTimeFromScreenX (timeB);

				// screen Y to 0 to 1 scale
				double nowValueNormalized = TimeValueChart.Interpolate ((float)mouseLocation.Y, graph.Footprint.Top, graph.Footprint.Bottom, 0.0f, 1.0f);
				#endregion

				foreach (Trace nowTrace in graph.Traces)
				{
					int datumCount = nowTrace.Instrument.History.Count;

					#region validate if we can even have chance of a hit

					if (datumCount < 1)
					{
						continue; // not even worth checking
					}

					// Positions are on the same 0 to 1 top-down scale as nowValueNormalized, so a
					// trace whose band does not contain the mouse Y is skipped.
					if (nowTrace.TopPosition > nowValueNormalized || nowValueNormalized > nowTrace.BottomPosition)
					{
						continue; // not even close
					}
					#endregion

					int indexLow = TimeValueChart.GetIndexAtOrBefore (dateTimeA, nowTrace.Instrument);
					int indexHigh = TimeValueChart.GetIndexAtOrAfter (dateTimeB, nowTrace.Instrument);

					// if the time searched is so teeny there's looks like one point
					if (indexHigh <= indexLow)		// edge case
					{
						// The clamping below pulls these back inside the history when the point is
						// the first or last datum.
						indexLow--;   // grab sections to left and right of the point
						indexHigh++;
					}

					// exceed min/max
					indexLow = Math.Max (indexLow, 0);
					// datumCount is at least 1 here, so Count - 1 is a valid last index.
					indexHigh = Math.Min (indexHigh, nowTrace.Instrument.History.Count - 1);

					// find the datapoint
					DistancePointInfo nowPointPoint = nowTrace.PickPointOnTrace (mouseLocation, indexLow, indexHigh);

					// Strict less-than: on equal distances the earlier trace in Traces is kept.
					if (nowPointPoint.Valid && nowPointPoint.Distance < nowDistancePointInfo.Distance)  // if we have something and its closer than what we have
					{
						nowDistancePointInfo = nowPointPoint;
					}
				}
			}

			// The hot trace is rebuilt or cleared on every move, so it never outlives the cursor
			// position.
			if (nowDistancePointInfo.Valid && nowDistancePointInfo.Distance < graph.PixelTolerance)
			{
				// found a nice hot trace
				hotTrace = new HotTraceInfo (nowDistancePointInfo.Trace, graph.Chart.GetTimeFromScreenX ((int)nowDistancePointInfo.PointOnLine.X), nowDistancePointInfo.Trace.GetValueFromScreenY (nowDistancePointInfo.PointOnLine.Y), nowDistancePointInfo.Transition);
			}
			else
			{
				hotTrace = null;
			}

			#endregion

			#region selected trace

			// changes the selected mouse cursor
			UpdateMouseTraceEdgeStatus (mouseLocation);

			#endregion
		}

		#region selected trace

		/// <summary>
		/// Find out if the mouse is hovering over any selected trace edges and update our selected cursor
		/// </summary>		
		private void UpdateMouseTraceEdgeStatus (Point nowMouseLocation)
		{
			// lots of initial constructions
			ResizableChartGraphic.TraceEdge edge = ResizableChartGraphic.TraceEdge.Top;
			// With no selected trace this stays MaxValue, which fails the tolerance test below and
			// clears selectedTrace.
			double traceEdgeDistance = Double.MaxValue;
			Trace trace = null;

			if (graph.SelectedTrace != null)  // if anything is selected
			{
				#region checks for the edges

				// top edge only
				double topY = graph.SelectedTrace.GetScreenYFromValue (graph.SelectedTrace.WorkingMin);
				// The top edge sits at WorkingMin's screen Y; the nearer of that line and any top
				// pad centre counts.
				double topDistance = Math.Abs (topY - nowMouseLocation.Y);
				topDistance = Math.Min (topDistance, ClosestDistanceToPad(graph.SelectedTrace, ResizableChartGraphic.TraceEdge.Top, nowMouseLocation));
				if (topDistance < traceEdgeDistance)
				{
					traceEdgeDistance = topDistance;
					edge = ResizableChartGraphic.TraceEdge.Top;
					trace = graph.SelectedTrace;
				}

				// bottom edge only
				double bottomY = graph.SelectedTrace.GetScreenYFromValue (graph.SelectedTrace.WorkingMax);
				double bottomDistance = Math.Abs (bottomY - nowMouseLocation.Y);
				bottomDistance = Math.Min (bottomDistance, ClosestDistanceToPad(graph.SelectedTrace, ResizableChartGraphic.TraceEdge.Bottom, nowMouseLocation));
				// Bottom is tested after top with strict less-than, so on a tie the top edge wins.
				if (bottomDistance < traceEdgeDistance)
				{
					traceEdgeDistance = bottomDistance;
					edge = ResizableChartGraphic.TraceEdge.Bottom;
					trace = graph.SelectedTrace;
				}
				#endregion
			}

			if (traceEdgeDistance < graph.PixelTolerance * 3)   // need to generate something
			{
				// Integer arithmetic. Tolerance 10: a candidate under 30 px, definite under 7;
				// tolerance 3: candidate under 9, definite under 2.
				bool definitelySelection = traceEdgeDistance < (7 * graph.PixelTolerance / 10);
				selectedTrace = new SelectedTraceInfo (trace, edge, traceEdgeDistance, definitelySelection);

				// updated the hot as well as selected. redraw
				graph.InvalidateContents(false);
			}
			else   // looks like we miss one or the other
			{
				selectedTrace = null;
			}
		}

		/// <summary>
		/// Calculate the distance from a mousepoint to either top or the bottom
		/// </summary>		
		private static double ClosestDistanceToPad (Trace trace, ResizableChartGraphic.TraceEdge edge, PointF mousePoint)
		{
			// initial to find the closest
			double nowBestDistance = Double.MaxValue;

			// Unboxing each enum value to int requires ResizePad's underlying type to be int.
			foreach (int padValue in Enum.GetValues(typeof(ResizableChartGraphic.ResizePad)))  // inspect each individual pad
			{
				nowBestDistance = Math.Min (nowBestDistance, TimeValueChart.Distance (mousePoint, CenterOfRectangle(trace.GetPadRectangle(edge, (ResizableChartGraphic.ResizePad)padValue))));
			}

			return nowBestDistance;
		}

		/// <summary>
		/// Utility to find the center
		/// </summary>		
		private static PointF CenterOfRectangle (RectangleF rectangle)
		{
			return new PointF ((rectangle.Left + rectangle.Right) / 2.0f, (rectangle.Top + rectangle.Bottom) / 2.0f);
		}
		#endregion
	}
}
