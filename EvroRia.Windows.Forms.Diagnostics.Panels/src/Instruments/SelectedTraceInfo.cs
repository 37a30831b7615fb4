namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// The edge of the selected trace that the mouse (or pen) is near, and how near.
    /// </summary>
    public class SelectedTraceInfo
    {
        private readonly Trace trace;
        private readonly ResizableChartGraphic.TraceEdge traceEdge;
        private readonly double mouseDistanceToTraceEdge;
        private readonly bool mouseOnTraceEdge;

        /// <param name="definitelySelection">Whether the mouse is close enough to the edge to take it.</param>
        public SelectedTraceInfo(Trace trace, ResizableChartGraphic.TraceEdge traceEdge, double mouseDistanceToTraceEdge, bool definitelySelection)
        {
            this.trace = trace;
            this.traceEdge = traceEdge;
            this.mouseDistanceToTraceEdge = mouseDistanceToTraceEdge;
            this.mouseOnTraceEdge = definitelySelection;
        }

        public Trace Trace
        {
            get { return trace; }
        }

        public ResizableChartGraphic.TraceEdge TraceEdge
        {
            get { return traceEdge; }
        }

        public double MouseDistanceToTraceEdge
        {
            get { return mouseDistanceToTraceEdge; }
        }

        public bool MouseOnTraceEdge
        {
            get { return mouseOnTraceEdge; }
        }
    }
}
