/*
 * Acts as the plotting region of a time-value chart. It listens to the chart's mouse events and
 * passes them on to its own subscribers when they fall inside its footprint. It paints, in order,
 * the background, the time-axis grid and labels, the log labels, the traces, the scale-group
 * markers and the hover label. It also keeps the vertical tiles of its traces laid out as traces
 * are added or removed. RecalculateLayout must set the footprint and margins before Draw paints
 * anything, because an empty footprint makes Draw do nothing.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments { 
	public sealed class ChartGraphArea : IChartArea, IDisposable {
		#region Private Data
		private readonly TimeValueChart chart;
		private readonly TraceCollection traces;
		/// <summary>
		/// The label nearest the mouse, picked only from drawnLabels. It is drawn highlighted and
		/// shown as a tooltip, and is cleared when the mouse leaves the footprint.
		/// </summary>
		private StyledChartLabel hoverLabel;
		private MouseProximity mouseProximity;
		/// <summary>
		/// Backing field for HotTrace. It can refer to a trace that has since been removed; the
		/// getter filters that out.
		/// </summary>
		private Trace hotTrace;
		private Trace selectedTrace;
		/// <summary>
		/// Pixel rectangle of the area in chart coordinates. It stays empty until RecalculateLayout
		/// runs, so Draw paints nothing and the mouse handlers ignore every point until then.
		/// </summary>
		private Rectangle footPrint = Rectangle.Empty;
		/// <summary>
		/// Labels chosen by the last DrawLabels pass. Hover lookup searches only this list, so a
		/// label can become hot only after it has been drawn once.
		/// </summary>
		private List<StyledChartLabel> drawnLabels = new List<StyledChartLabel>();
		private ToolTip tip = new ToolTip();
		/// <summary>
		/// Fraction of the footprint height where trace tiles begin; RecalculateLayout overwrites
		/// it from the label font height. The default 0.005 pairs with the 0.995 bottom margin
		/// below.
		/// </summary>
		private double chartTopTraceMargin = 0.005f; // start traces at this height (percentage of how tall the total chart area is)
		private double chartBottomTraceMargin = 0.995f; // end traces at this height (percentage of how tall the total chart area is)
		/// <summary>
		/// Vertical gap left between adjacent tiles by RetileTraces and TraceAdded, as a fraction
		/// of the total height.
		/// </summary>
		private double tileGap = 0.002f; // percentage (0.0 to 1.0) of how tall the total chart area is
		#endregion  Private Data

		#region Events
		/// <summary>
		/// MouseMove and MouseDown are raised only for points inside the footprint; MouseUp and
		/// MouseWheel are passed on wherever they occur.
		/// </summary>
		public event MouseEventHandler MouseMove;
		public event MouseEventHandler MouseUp;
		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseWheel;
		public event EventHandler TraceSelected;
		#endregion Events

		#region Public Properties
		public Rectangle Footprint {
			get { return footPrint; }
		}

		public MouseProximity MouseProximity {
			get { return mouseProximity; }
		}

		public TimeValueChart Chart {
			get { return chart; }
		}

		public TraceCollection Traces {
			get { return traces; }
		}

		public ChartUtensils Utensils {
			get { return chart.Utensils; }
		}

		public bool TimeExtentsKnown {
			get { return chart.TimeExtentsKnown; }
		}
		#endregion Public Properties

		#region Public Methods
		public void InvalidateContents(bool updateNow) {
			chart.InvalidateContents(updateNow);
		}
		#endregion Public Methods

		#region IChartArea Members
		public Cursor Cursor {
			get {
				return chart.Cursor;
			}
			set {
				chart.Cursor = value;
			}
		}

		public int PixelTolerance {
			get {
				return chart.PixelTolerance;
			}
		}

		/// <summary>
		/// The getter returns null once the referenced trace is no longer in Traces and forgets it.
		/// The setter stores any value without checking it.
		/// </summary>
		public Trace HotTrace {
			get {
				hotTrace = Traces.Contains(hotTrace) ? hotTrace : null;
				return hotTrace;
			}

			set {
				hotTrace = value;
			}
		}

		/// <summary>
		/// The setter clears the Selected flag on the previous trace and sets it on the new one.
		/// TraceSelected is raised for any non-null value, even the same trace again, but not when
		/// the selection is set to null.
		/// </summary>
		public Trace SelectedTrace {
			get {
				selectedTrace = Traces.Contains(selectedTrace) ? selectedTrace : null;
				return selectedTrace;
			}
			set {
				if (selectedTrace != null) {
					selectedTrace.Selected = false;
				}
				selectedTrace = value;
				if (selectedTrace != null) {
					selectedTrace.Selected = true;
					OnTraceSelected();
				}
			}
		}
		#endregion


		private void OnTraceSelected() {
			if (TraceSelected != null) {
				TraceSelected(this, new EventArgs());
			}

		}

		/// <summary>
		/// Constructs a graph area for use in a time value chart.
		/// </summary>
		/// <param name="chart">The chart that will contain this band.</param>
		public ChartGraphArea(TimeValueChart chart) {
			// Subscribes to the chart's mouse events and then creates the trace collection, wiring
			// insertion and removal to the tiling logic in TraceAdded and TraceRemoved.
			this.chart = chart;
			mouseProximity = new MouseProximity(this);
			this.chart.MouseLeave += new EventHandler(OnMouseLeave);
			this.chart.MouseMove += new MouseEventHandler(OnMouseMove);
			this.chart.MouseUp += new MouseEventHandler(OnMouseUp);
			this.chart.MouseDown += new MouseEventHandler(OnMouseDown);
			this.chart.MouseWheel += new MouseEventHandler(OnMouseWheel);
			traces = new TraceCollection(this);
			traces.ContentsChanged += new EventHandler(TracesChanged);
			traces.InsertComplete += new EventHandler<TraceEventArgs>(TraceAdded);
			traces.RemoveComplete += new EventHandler<TraceEventArgs>(TraceRemoved);
		}


		/// <summary>
		/// Draws the chart band into the specified graphics context.
		/// </summary>
		/// <param name="graphics">The graphics context in which to draw the chart band.</param>
		public void Draw(System.Drawing.Graphics graphics) {
			// Order matters here. The axis ticks put their text just below Footprint.Bottom, so
			// they are drawn before the clip is set. Labels go under the traces, and the hover
			// label is painted last so it sits on top.
			if ((Footprint.Width > 0) && (Footprint.Height > 0)) {
				// fill in the chart band
				graphics.FillRectangle(Utensils.BackgroundGradientBrush, Footprint);
				DrawTimeAxisTickMarks(graphics);
				// set the target for drawing graphics onto the chart band
				graphics.SetClip(Footprint);
				if (Chart.ShowLabels) {
					DrawLabels(graphics);
				}
				// draw in all of the channels
				if (TimeExtentsKnown) {
					foreach (ChartGraphic graphic in traces) {
						graphic.Draw(graphics);
					}
				}
				// draw visual indicators (in case of more traces than tile spaces) in the left corner of the graph area
				DrawMergedIndicators(graphics);

				if (Chart.ShowLabels) {
					DrawHoverLabel(graphics);
				}
			}
		}


		// The ticks on the time axis fall at nice round numbers: an exact integer number of
		// spacings, which keeps everything looking regular as you navigate around.
		private void DrawTimeAxisTickMarks(System.Drawing.Graphics graphics) {
			if (chart.TimeExtentsKnown) {
				// When no spacing fits the view, Success stays false and the spacings stay zero,
				// so nothing is drawn; the modulo below would otherwise divide by zero.
				TickMarkInfo tickMarkInfo = GetTimeAxisTickMarks(graphics);
				if ((tickMarkInfo.MinorLabelSpacing.Ticks > 0) && (tickMarkInfo.MajorLabelSpacing.Ticks > 0) && tickMarkInfo.Success) {
					// round down then up
					DateTime startOfViewRoundedDown = chart.StartOfView;
					// Rounds up to the first multiple of the spacing strictly after StartOfView.
					// Example: with a 5 s major spacing, a start at 12:00:03 gives 12:00:05, and a
					// start exactly at 12:00:05 gives 12:00:10.
					DateTime startOfMajorUp = new DateTime(startOfViewRoundedDown.Ticks - startOfViewRoundedDown.Ticks % tickMarkInfo.MajorLabelSpacing.Ticks
																			   + tickMarkInfo.MajorLabelSpacing.Ticks);
					TimeSpan majorSpan = tickMarkInfo.MajorLabelSpacing;
					DateTime startOfMinorUp = new DateTime(startOfViewRoundedDown.Ticks - startOfViewRoundedDown.Ticks % tickMarkInfo.MinorLabelSpacing.Ticks
																			   + tickMarkInfo.MinorLabelSpacing.Ticks);
					TimeSpan minorSpan = tickMarkInfo.MinorLabelSpacing;
					string format = tickMarkInfo.Format;

					// all the minor ticks
					for (DateTime time = startOfMinorUp; time <= chart.StartOfView + chart.SpanOfView; time += minorSpan) {
						int x = chart.GetScreenXFromTime(time);
						graphics.DrawLine(Utensils.TimeAxisMinorPen, x, Footprint.Bottom, x, Footprint.Top);
					}
					// major ticks
					List<DateTime> ticks = new List<DateTime>();
					for (DateTime time = startOfMajorUp; time <= chart.StartOfView + chart.SpanOfView; time += majorSpan) {
						ticks.Add(time);
					}

					// After the loop, maxRight holds the left edge of the leftmost inner label and
					// minLeft the right edge of the rightmost one. The first and last labels are
					// tested against these edges. With no inner labels the edges stay at the
					// footprint bounds.
					int maxRight = this.Footprint.Right;
					int minLeft = this.Footprint.Left;
					int prevRight = 0;
					int prevLeft = 0;

					int i;
					for (i = 0; i < ticks.Count; i++) {
						DateTime t = ticks[i];
						int x = chart.GetScreenXFromTime(t);

						// don't draw the first and last major tick times
						if ((i != 0) && (i != ticks.Count - 1)) {
							// writing the time
							string text = t.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
							SizeF measure = graphics.MeasureString(text, Utensils.ThemeFont);
							graphics.DrawString(text, Utensils.ThemeFont, Utensils.AxisTextBrush, new PointF(x - measure.Width / 2, Footprint.Bottom));
						
							prevLeft = (int)(x - measure.Width / 2);
							prevRight = prevLeft + (int)(Math.Ceiling(measure.Width));
					
							maxRight = (maxRight < prevLeft) ? maxRight : prevLeft;
							minLeft = (minLeft>prevRight) ? minLeft : prevRight;
						}

						// Every major grid line is drawn, including the first and last, even when
						// their text is skipped.
						graphics.DrawLine(Utensils.TimeAxisMajorPen, x, Footprint.Bottom, x, Footprint.Top);
					}

					// first tick
					if (ticks.Count > 0) {
						DateTime firstTick = ticks[0];
						int x = chart.GetScreenXFromTime(firstTick);

						// writing the time
						string text = firstTick.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
						SizeF measure = graphics.MeasureString(text, Utensils.ThemeFont);

						prevLeft = (int)(x - measure.Width / 2);

						// The first label is pushed right to start at the footprint's left edge.
						// It is drawn only if its right edge stays left of the first inner label.
						if (prevLeft < Footprint.Left) {
							prevLeft = this.Footprint.Left;
						}

						prevRight = prevLeft + (int)(Math.Ceiling(measure.Width));
					
						if (prevRight < maxRight) {
							graphics.DrawString(text, Utensils.ThemeFont, Utensils.AxisTextBrush, new PointF(prevLeft, Footprint.Bottom));
						}
					}

					// last tick
					if (ticks.Count > 1) {
						DateTime lastTick = ticks[ticks.Count - 1];
						int x = chart.GetScreenXFromTime(lastTick);

						// writing the time
						string text = lastTick.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
						SizeF measure = graphics.MeasureString(text, Utensils.ThemeFont);

						prevRight = (int)(x + measure.Width / 2);

						// The last label is pulled left to end at the footprint's right edge. It
						// is drawn only if its left edge stays right of the last inner label.
						if (prevRight > Footprint.Right) {
							prevRight = this.Footprint.Right;
						}

						prevLeft = prevRight - (int)(Math.Ceiling(measure.Width));
					
						if (prevLeft> minLeft) {
							graphics.DrawString(text, Utensils.ThemeFont, Utensils.AxisTextBrush, new PointF(prevLeft, Footprint.Bottom));
						}
					}
				}
			}
		}


		/// <summary>
		/// Labels come from the open log file when one is open, otherwise from the logged labels of
		/// the Sapi instance. The result is null when there is no global manager or neither source
		/// is available.
		/// </summary>
		static private SapiLayer1.LabelCollection Labels {
			get {
				SapiLayer1.LabelCollection labels = null;
				if (Common.SapiManager.GlobalInstance != null) {
					if (Common.SapiManager.GlobalInstance.LogFileIsOpen) {
						labels = Common.SapiManager.GlobalInstance.LogFileChannels.LogFile.Labels;
					} else if (Common.SapiManager.GlobalInstance.Sapi != null && Common.SapiManager.GlobalInstance.Sapi.LogFiles != null) {
						labels = Common.SapiManager.GlobalInstance.Sapi.LogFiles.LoggedLabels;
					}
				}
				return labels;
			}
		}


		private void DrawLabels(Graphics graphics) {
			if (this.chart.ActiveChannels != null) {
				if (TimeExtentsKnown) {
					// create list of possible labels
					List<SapiLayer1.Label> labelsTemp = new List<SapiLayer1.Label>();
					if (Labels != null) {
						foreach (SapiLayer1.Label label in Labels) {
							// Navigation labels are skipped. Labels are kept only when their x
							// lies strictly inside the footprint, so one exactly on an edge is
							// dropped.
							if (!Common.SapiExtensions.IsNavigation(label)) {
								int x = chart.GetScreenXFromTime(label.Time);
								if (x > Footprint.Left) {
									if (x < Footprint.Right) {
										labelsTemp.Add(label);
									}
								}
							}
						}
					}

					// cull labels to optimal list to draw
					drawnLabels = StyledChartLabel.CreateDrawList(labelsTemp, chart.SpanOfView.Ticks / 60);
					
					// draw each label
					for (int i = 0; i < drawnLabels.Count; i++) {
						StyledChartLabel label = drawnLabels[i];
						// false draws the label in its normal, not hover, style.
						TimeValueChart.DrawLabel(graphics, chart.GetScreenXFromTime(label.Time), label.Name, false, this, label.Style);
					}
				}
			}
		}


		private void DrawHoverLabel(Graphics graphics) {
			if (this.hoverLabel != null) {
				if (TimeExtentsKnown) {
					int x = chart.GetScreenXFromTime(hoverLabel.Time);
					if (x > Footprint.Left) {
						if (x < Footprint.Right) {
							// true draws the hover form of the label over everything painted
							// earlier.
							TimeValueChart.DrawLabel(graphics, x, hoverLabel.Name, true, this, hoverLabel.Style);
						}
					}
				}
			}
		}


		/// <summary>
		/// Paints a small square in each trace's colour at the height of its WorkingMax, one row
		/// per scale group. This marks traces that share a scale group.
		/// </summary>
		private void DrawMergedIndicators(Graphics graphics) {
			int footprintHeight = Footprint.Height;
			// Square size and margin scale with the area height: a 400 px footprint gives 5 px
			// squares and a 4 px margin.
			int w = footprintHeight / 80;
			int tileMargin = footprintHeight / 90;
			int topGroup = Traces.NextFreeScaleGroup();
			// count is indexed directly by ScaleGroup, so every trace's group must be below
			// NextFreeScaleGroup.
			int[] count = new int[topGroup];
			int i;
			for(i = 0; i < topGroup; i++) {
				count[i] = 0;
			}
			
			foreach (Trace trace in Traces) {
				// Group 0 means the trace is in no group; RetileTraces and SetAllTracesFullHeight
				// reset traces to it.
				if(trace.ScaleGroup > 0) {
					// Each later trace in the same group is placed one square further right, so
					// grouped traces sit side by side.
					int index = count[trace.ScaleGroup];
					count[trace.ScaleGroup]++;
					int highY = (int)trace.GetScreenYFromValue(trace.WorkingMax);
					highY = Math.Max(highY, Footprint.Top);
					Rectangle rect = new Rectangle(Footprint.Left+ tileMargin + index*w , highY+tileMargin  , w, w);
					// Recolours the shared brush from Utensils for each trace rather than creating
					// a new one.
					Utensils.TraceInfoBrush.Color = trace.Color;
					graphics.FillRectangle(Utensils.TraceInfoBrush, rect);
				}
			}
		}

		/// <summary>
		/// Any change to the trace set invalidates the chart's time extents so they are recomputed.
		/// </summary>
		private void TracesChanged(object sender, EventArgs e) {
			chart.InvalidateTimeExtents();
		}


		private void TraceAdded(object sender, TraceEventArgs e) {
			// Runs after insertion, so this count already includes the new trace (n).
			float origCount = Traces.Count;
			// the width of the spacing that was needed before the new trace was added
			float origTraceEveryWayFromTop = (origCount - 1) / origCount;

			// ex:
			//  original times by this: marginTop +(bottom-top)
			// the net effect seems to be adding a margin to the top and bottom and then multiplying by 
			//   a scale factor that preserves the tile gaps
			//
			//      -------------|          .. /(4-1) ==> 3/4ths the width/height
			//      -----------------|
			//      ---------------------|
			//      -------------------------|
			//  ====> now add another
			//      ------------|            .. /(5-1) ==> 4/5ths the width/height
			//      ---------------|
			//      ------------------|
			//      ---------------------|
			//      ------------------------|
			//                              |      
			
			double marginTop = chartTopTraceMargin;
			double marginBottom = 1.0 - chartBottomTraceMargin;
			// Height of one tile when n tiles and n-1 gaps share the space between the margins.
			double tileHeight = (1.0 - marginTop - marginBottom - (origCount - 1.0) * tileGap) / origCount;

			// adjust previous ones, whether or not this is the first one
			foreach (MovableChartGraphic graphic in Traces) {
				if (e.Trace != graphic) {
					// Existing tiles are scaled toward the top margin by (n-1)/n, freeing the
					// bottom 1/n for the new trace. Example with defaults and n=2: a full
					// 0.005–0.995 tile becomes 0.005–0.5.
					graphic.TopPosition = (graphic.TopPosition-chartTopTraceMargin) * origTraceEveryWayFromTop + chartTopTraceMargin;
					graphic.BottomPosition = (graphic.BottomPosition-chartTopTraceMargin) * origTraceEveryWayFromTop + chartTopTraceMargin;
					continue;
				}
				if (Traces.Count == 1) {
					graphic.TopPosition = chartTopTraceMargin;
				}
				else {
					// Continuing that example, tileHeight is (0.99 - 0.002)/2 = 0.494, so the new
					// trace spans 0.501–0.995. A single trace simply gets the full span between
					// the margins.
					graphic.TopPosition = chartBottomTraceMargin - tileHeight;
				}
				graphic.BottomPosition = chartBottomTraceMargin;
			}
		}


		private void TraceRemoved(object sender, TraceEventArgs e) {
			// When the remaining traces are stacked without overlap, they are evenly retiled. This
			// also resets their working ranges and scale groups.
			if(AreAllTracesDisjointVertically()) {
				RetileTraces();
				return;
			}
			// Otherwise the removed tile's space is shared out only if it overlapped nothing. If
			// it overlapped another tile, the layout is left as it was.
			if(IsDisjointVertically(e.Trace)){
				double origHeight = e.Trace.BottomPosition - e.Trace.TopPosition;
				// Picks a split point inside the removed tile in proportion to its position.
				// Example: a removed tile 0.4–0.6 gives 0.4/0.8 = 0.5, then 0.5 within 0.4–0.6 =
				// 0.5.
				double origPosition = e.Trace.TopPosition/(1.0-origHeight);
				double origInterpedPosition = TimeValueChart.Interpolate(origPosition, 0, 1, e.Trace.TopPosition, e.Trace.BottomPosition);
				foreach (MovableChartGraphic graphic in Traces) {
					if(graphic == e.Trace) {
						continue;
					}
					if(graphic.TopPosition < e.Trace.TopPosition) {
						// Tiles above are stretched so the removed top maps to the split point,
						// with the top margin fixed. Tiles below are stretched so the removed
						// bottom maps to it, with the bottom margin fixed. A tile whose top equals
						// the removed top takes the lower branch.
						graphic.TopPosition = TimeValueChart.Interpolate(graphic.TopPosition, chartTopTraceMargin, e.Trace.TopPosition, chartTopTraceMargin, origInterpedPosition);
						graphic.BottomPosition = TimeValueChart.Interpolate(graphic.BottomPosition, chartTopTraceMargin, e.Trace.TopPosition, chartTopTraceMargin, origInterpedPosition);
					} else {
						graphic.TopPosition = TimeValueChart.Interpolate(graphic.TopPosition, chartBottomTraceMargin, e.Trace.BottomPosition, chartBottomTraceMargin, origInterpedPosition);
						graphic.BottomPosition = TimeValueChart.Interpolate(graphic.BottomPosition, chartBottomTraceMargin, e.Trace.BottomPosition, chartBottomTraceMargin, origInterpedPosition);
					}
				}
			}
		}

		/// <summary>
		/// A trace counts as overlapping only when another tile's top or bottom falls strictly
		/// inside its own span. Tiles that merely touch at an edge count as disjoint.
		/// </summary>
		public bool IsDisjointVertically(MovableChartGraphic trace) {
			foreach (MovableChartGraphic tile in Traces) {
				if(trace==tile) {
					continue;
				}
				if(trace.TopPosition < tile.TopPosition && tile.TopPosition < trace.BottomPosition
						|| trace.TopPosition < tile.BottomPosition && tile.BottomPosition < trace.BottomPosition) { 
					return false; 
				}
			}
			return true;
		}

		/// <summary>
		/// Also true for an empty collection.
		/// </summary>
		public bool AreAllTracesDisjointVertically() {
			foreach (MovableChartGraphic trace in Traces) {
				if(!IsDisjointVertically(trace)) {
					return false;
				}
			}
			return true;
		}

		/******* Associations table ************************************
		 * These associations up the amount of zoom with the resulting 
		 *   label time spacing.
		 * Whatever span of view we're at right now select a pair of
		 *   this time spacings.
		 *****************************************************************/
		static RangeDescription[] rangeDescriptions = new RangeDescription[] 
			{ new RangeDescription(new TimeSpan(0,     0, 0, 0,   4), new TimeSpan(0, 0, 0, 0,   1)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0,   5), new TimeSpan(0, 0, 0, 0,   1)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0,  10), new TimeSpan(0, 0, 0, 0,   2)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0,  20), new TimeSpan(0, 0, 0, 0,   5)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0,  25), new TimeSpan(0, 0, 0, 0,   5)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0,  50), new TimeSpan(0, 0, 0, 0,  10)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0, 100), new TimeSpan(0, 0, 0, 0,  20)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0, 200), new TimeSpan(0, 0, 0, 0,  50)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0, 250), new TimeSpan(0, 0, 0, 0,  50)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 0, 500), new TimeSpan(0, 0, 0, 0, 100)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 1,   0), new TimeSpan(0, 0, 0, 0, 200)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 2,   0), new TimeSpan(0, 0, 0, 0, 500)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 5,   0), new TimeSpan(0, 0, 0, 1,   0)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 10,  0), new TimeSpan(0, 0, 0, 2,   0)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 15,  0), new TimeSpan(0, 0, 0, 5,   0)), 
			  new RangeDescription(new TimeSpan(0,     0, 0, 30,  0), new TimeSpan(0, 0, 0, 10,  0)), 
			  new RangeDescription(new TimeSpan(0,     0, 1, 0,   0), new TimeSpan(0, 0, 0, 15,  0)), 
			  new RangeDescription(new TimeSpan(0,     0, 2, 0,   0), new TimeSpan(0, 0, 0, 30,  0)), 
			  new RangeDescription(new TimeSpan(0,     0, 5, 0,   0), new TimeSpan(0, 0, 1, 0,   0)), 
			  new RangeDescription(new TimeSpan(0,     0, 10, 0,  0), new TimeSpan(0, 0, 2, 0,   0)), 
			  new RangeDescription(new TimeSpan(0,     0, 15, 0,  0), new TimeSpan(0, 0, 5, 0,   0)), 
			  new RangeDescription(new TimeSpan(0,     0, 30, 0,  0), new TimeSpan(0, 0, 10, 0,  0)), 
			  new RangeDescription(new TimeSpan(0,     1, 0,  0,  0), new TimeSpan(0, 0, 15, 0,  0)), 
			  new RangeDescription(new TimeSpan(0,     2, 0,  0,  0), new TimeSpan(0, 0, 30, 0,  0)), 
			  new RangeDescription(new TimeSpan(0,     4, 0,  0,  0), new TimeSpan(0, 1, 0,  0,  0)), 
			  new RangeDescription(new TimeSpan(0,     5, 0,  0,  0), new TimeSpan(0, 1, 0,  0,  0)) };

		/// <summary>
		/// Result of GetTimeAxisTickMarks. Success stays false and the spacings stay zero unless a
		/// table entry matched.
		/// </summary>
		class TickMarkInfo {
			TimeSpan minorLabelSpacing;
			TimeSpan majorLabelSpacing;
			string format;
			bool success;

			public TimeSpan MinorLabelSpacing {
				get { return minorLabelSpacing;  }
				set { minorLabelSpacing = value; }
			}
			
			public TimeSpan MajorLabelSpacing {
				get   { return majorLabelSpacing;  }
				set   { majorLabelSpacing = value; }
			}

			public string Format {
				get { return format;  }
				set { format = value; }
			}

			public bool Success {
				get   { return success;  }
				set   { success = value; }
			}
		}

		class RangeDescription
		{
			public TimeSpan majorLabelSpacing;
			public TimeSpan minorLabelSpacing;

		
			public RangeDescription(TimeSpan majorLabelSpacing, TimeSpan minorLabelSpacing) {
				this.majorLabelSpacing = majorLabelSpacing;
				this.minorLabelSpacing = minorLabelSpacing;
			}

			public TimeSpan MajorLabelSpacing {
				get {
				 return majorLabelSpacing;
				}
			}

			public TimeSpan MinorLabelSpacing {				
				get {
				 return minorLabelSpacing;
				}
			}
		}


		// Picks the tick spacing and time format so that the major tick labels fit the
		// width of the graph area.
		ChartGraphArea.TickMarkInfo GetTimeAxisTickMarks(System.Drawing.Graphics graphics)
		{
			TimeSpan spanOfView = chart.SpanOfView;
			TickMarkInfo tickMarkInfo = new TickMarkInfo();
			tickMarkInfo.Format = "HH:mm:ss:fff";
			// The format is chosen by span: over an hour shows minutes, over a minute adds
			// seconds, shorter views add milliseconds.
			if (spanOfView > new TimeSpan(1, 0, 0))
				tickMarkInfo.Format = "HH:mm";
			else if (spanOfView > new TimeSpan(0, 1, 0))
				tickMarkInfo.Format = "HH:mm:ss";
			System.Drawing.SizeF measureSizeF = graphics.MeasureString(tickMarkInfo.Format, Utensils.ThemeFont);
			// Despite its name this is how many labels fit across the area. Example: 600 px wide
			// with a 50 px measure gives 600 / 75 = 8.
			int maxMajorTickTextWidth = (int)((Footprint.Right - Footprint.Left) / (measureSizeF.Width * 1.5));
			if (maxMajorTickTextWidth > 0) {
				// Continuing the example, a 2 min view over 8 labels wants 15 s per label, which
				// selects the 15 s major / 5 s minor entry. Views needing more than 5 h per label
				// match nothing and leave Success false.
				TimeSpan reasonableSpan = new TimeSpan(spanOfView.Ticks / maxMajorTickTextWidth);
				foreach (ChartGraphArea.RangeDescription rangeDescription in rangeDescriptions)
					if (reasonableSpan <= rangeDescription.MajorLabelSpacing) {
						tickMarkInfo.MajorLabelSpacing = rangeDescription.MajorLabelSpacing;
						tickMarkInfo.MinorLabelSpacing = rangeDescription.MinorLabelSpacing;
						tickMarkInfo.Success = true;
						break;
					}
			}

			return tickMarkInfo;
		}


		/// <summary>
		/// Repaints and touches the tooltip only when the hover label actually changes. A point
		/// outside the footprint, or unknown time extents, clears it.
		/// </summary>
		public void UpdateHoverLabel(Point mousePoint) {
			StyledChartLabel potentialLabel = null;
			if (TimeExtentsKnown) {
				if (Footprint.Contains(mousePoint)) {
					potentialLabel = StyledChartLabel.GetClosestLabel(drawnLabels, chart.GetTimeFromScreenX(mousePoint.X), chart.SpanOfView.Ticks / 60);
				}
			}
			if (this.hoverLabel != potentialLabel) {
				hoverLabel = potentialLabel;
				if (hoverLabel != null) {
					tip.SetToolTip(chart, hoverLabel.Name);
				} else {
					tip.RemoveAll();
				}
				InvalidateContents(false);
			}
		}


		/// <summary>
		/// Clears hover state without requesting a repaint; the next paint simply omits the hover
		/// label.
		/// </summary>
		void MouseExitCleanup() {
			hoverLabel = null;
			hotTrace = null;
			tip.RemoveAll();
		}


		void OnMouseLeave(object sender, EventArgs e) {
			MouseExitCleanup();
		}

		void OnMouseMove(object sender, MouseEventArgs e) {
			if (footPrint.Contains(e.Location)) {
				if(MouseMove != null) {
					MouseMove(this, e);
				}
				Point mousePoint = new Point(e.X, e.Y);
				// Hover tracking pauses while a time selection is being made or the selected trace
				// is being dragged or resized.
				if (!chart.TimeSelection.SelectionInProgress) {
					if (SelectedTrace == null || (SelectedTrace.IsBeingDragging == false && ResizableChartGraphic.ResizingInProgress == false)) {
						if (Chart.ShowLabels) {
							UpdateHoverLabel(mousePoint);
						}
					}
				}
			} else {
				MouseExitCleanup();
			}
		}


		void OnMouseWheel(object sender, MouseEventArgs e) {
			if(MouseWheel != null) {
				MouseWheel(this, e);
			}
		}

		void OnMouseDown(object sender, MouseEventArgs e) {
			if (footPrint.Contains(e.Location)) {
				// Selection happens before MouseDown is raised, so subscribers already see the
				// updated SelectedTrace.
				SelectGraphic(e.Location);
				if(MouseDown != null) {
					MouseDown(this, e);
				}
			}
		}


		void OnMouseUp(object sender, MouseEventArgs e) {
			if(MouseUp != null) {
				MouseUp(this, e);
			}
		}


		
		
		public void RetileTraces() {
						//      -------------|         
						//      -----------------|      
						//      ---------------------| 
						//      -------------------------|
			//   margin ==> 
						//      -----------------|     
						//      ----------------------| 
						//      ----------------------------|
						//      ---------------------------------|
						//  <== margin 
			//      ---------------------------------------|      

			double marginTop = chartTopTraceMargin;
			double marginBottom = 1.0 - chartBottomTraceMargin;
			// Splits the space between the margins into equal tiles, in collection order, with
			// tileGap between them. Example with defaults and 4 traces: height (0.99 - 0.006)/4 =
			// 0.246, tops at 0.005, 0.253, 0.501 and 0.749, and the last bottom is 0.995.
			double traceHeight = (1.0 - marginTop - marginBottom - (Traces.Count-1.0) * tileGap) / Traces.Count;
			double counter = 0;
			foreach (ResizableChartGraphic graphic in Traces) {
				graphic.TopPosition = marginTop + (counter*traceHeight) + counter*tileGap;
				graphic.BottomPosition = graphic.TopPosition + traceHeight;
				// NaN working limits and group 0 undo any custom scaling and grouping, along with
				// the new layout.
				graphic.WorkingMin = double.NaN;
				graphic.WorkingMax = double.NaN;
				graphic.ScaleGroup = 0;
				counter++;
			}
			InvalidateContents(false);
		}

		public void SetAllTracesFullHeight() {
			//  originally they look like this
			//      -----------------|     
			//      ----------------------| 
			//      ----------------------------|
			//      ---------------------------------|

			foreach (Trace graphic in traces) {
				// Every trace spans the full height, overlaid on the others, with its working
				// range reset to its own Min and Max.
				graphic.TopPosition = chartTopTraceMargin;
				graphic.BottomPosition = chartBottomTraceMargin;
				graphic.WorkingMin = graphic.Min;
				graphic.WorkingMax = graphic.Max;
				graphic.ScaleGroup = 0;
			}

			// so everything looks like this
			//  -------- --------------------
			//  |                           |
			//  | ------                    | 
			//  | |    |                    |
			//  | ------                    |
			//  |                           |
			//  ----------------------------|
			InvalidateContents(false);
		}

		public void RecalculateLayout(Rectangle footprint) {
			footPrint = footprint;
			// Maps a pixel offset of three-fifths of the label font height below the top to a 0–1
			// fraction of the height. Example: a 20 px font gives 12 px, which on a 400 px
			// footprint is 0.03, so the tiles span 0.03–0.97. The previous tile positions are not
			// rescaled.
			double pos = TimeValueChart.Interpolate(
				3 * Utensils.LabelFont.Height / 5 + footPrint.Top,
				footPrint.Top,
				footPrint.Bottom,
				0,
				1);
			chartTopTraceMargin = pos;
			chartBottomTraceMargin = 1 - pos;
			// The background brush is rebuilt only for a non-empty area.
			if (footPrint.Height > 0 && footPrint.Width > 0) {
				Utensils.RecalculateBackgroundGradientBrush();
			}
		}



		#region Select a band

		void SelectGraphic(Point mouseDown) {
			if (TimeExtentsKnown) {
				// Clicking on a hot trace selects it. Clicking elsewhere clears the selection only
				// when MouseProximity reports no selected trace, so a click that still counts as
				// being on the current selection keeps it.
				if(MouseProximity.HotTrace != null) {
					this.SelectedTrace = MouseProximity.HotTrace.Trace;
				} else if(MouseProximity.SelectedTrace == null){
					this.SelectedTrace = null;
				}
				InvalidateContents(false);
			}
		}
		#endregion Select a band

		public SelectedTraceInfo SelectedGraphicInfo {
			get {
				return MouseProximity.SelectedTrace;
			}
		}

		#region IDisposable Members
		/// <summary>
		/// Clears the traces and drawn labels and disposes the tooltip; the chart's event
		/// subscriptions are left in place.
		/// </summary>
		public void Dispose() {
			traces.Clear();
			drawnLabels.Clear();
			tip.Dispose();
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable Members

	}
}
