/*
 * A UserControl that wraps a TimeValueChart with a toolbar and a horizontal scroll bar. Toolbar
 * buttons forward zoom, view, retile and display requests to the inner chart. The chart's
 * CurrentTimeChanged, SelectionChanged and TimeExtentsChanged events all lead to UpdateControls,
 * which sets the button states and resyncs the scroll bar. The scroll bar's range is its own pixel
 * width, mapped linearly onto StartOfData..EndOfData, so a scroll turns a bar position back into a
 * time and moves the chart's view there. The control listens to the global theme provider to
 * repaint its background and detaches on dispose.
 */
#region using
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using EvroRia.Windows.Forms.Themed;

#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class ZoomTimeValueChart : UserControl
    {
        #region ( Initialization ) 

        private const int smallIncrementDivisor = 40;

        /// <summary>
        /// Constructor
        /// </summary>
        public ZoomTimeValueChart( )
        {
            // Double-buffered user painting with a full redraw on resize, since OnPaint fills the
            // whole client area.
            SetStyle( ControlStyles.ResizeRedraw, true );
            SetStyle( ControlStyles.DoubleBuffer, true );
            SetStyle( ControlStyles.AllPaintingInWmPaint, true );
            SetStyle( ControlStyles.UserPaint, true );
            // Must run before the event hookups below because it creates innerControl and the
            // buttons.
            InitializeComponent( );
            innerControl.CurrentTimeChanged += new EventHandler( InnerControlCurrentTimeChanged );
            innerControl.SelectionChanged += new EventHandler( InnerControlSelectionChanged );
            innerControl.TimeExtentsChanged += new EventHandler( InnerControlTimeExtentsChanged );
            // Sets the initial button states and scroll bar before any chart event has fired.
            UpdateControls( );
            ThemeProvider.GlobalInstance.ThemeChanged += new EventHandler( ThemeChanged );
            // InitializeComponent turned the chart's labels off, so this setter sees a change and
            // turns them on; the button is already checked, so no CheckedChanged follows.
            ShowLabels = true;
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method.
                ThemeProvider.GlobalInstance.ThemeChanged -= new EventHandler( ThemeChanged );
            }
            base.Dispose( disposing );
        }


        private void InitializeComponent( )
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ZoomTimeValueChart ) );
            this.graphPanel = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Panel();
            this.innerControl = new EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.TimeValueChart();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.viewSelectionButton = new System.Windows.Forms.ToolStripButton();
            this.extractSelectionButton = new System.Windows.Forms.ToolStripButton();
            this.zoomInButton = new System.Windows.Forms.ToolStripButton();
            this.zoomOutButton = new System.Windows.Forms.ToolStripButton();
            this.viewAllButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.reTileTracesButton = new System.Windows.Forms.ToolStripButton();
            this.allTracesFull = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.hideLabelsButton = new System.Windows.Forms.ToolStripButton();
            this.samplePointVisibilityButton = new System.Windows.Forms.ToolStripButton();
            this.hScrollbar = new System.Windows.Forms.HScrollBar();
            ((System.ComponentModel.ISupportInitialize)(this.graphPanel)).BeginInit();
            this.graphPanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // graphPanel
            // 
            this.graphPanel.AutoScaleComponents = false;
            this.graphPanel.Controls.Add(this.innerControl);
            resources.ApplyResources(this.graphPanel, "graphPanel");
            this.graphPanel.Name = "graphPanel";
            // 
            // innerControl
            // 
            resources.ApplyResources(this.innerControl, "innerControl");
            this.innerControl.Name = "innerControl";
            this.innerControl.SelectedTrace = null;
            this.innerControl.ShowLabels = false;
            // 
            // buttonPanel
            // 
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Controls.Add(this.toolStrip1);
            this.buttonPanel.Controls.Add(this.hScrollbar);
            this.buttonPanel.Name = "buttonPanel";
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewSelectionButton,
            this.extractSelectionButton,
            this.zoomInButton,
            this.zoomOutButton,
            this.viewAllButton,
            this.toolStripSeparator1,
            this.reTileTracesButton,
            this.allTracesFull,
            this.toolStripSeparator2,
            this.hideLabelsButton,
            this.samplePointVisibilityButton});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // viewSelectionButton
            // 
            this.viewSelectionButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.ViewSelection;
            resources.ApplyResources(this.viewSelectionButton, "viewSelectionButton");
            this.viewSelectionButton.Name = "viewSelectionButton";
            this.viewSelectionButton.Click += new System.EventHandler(this.viewSelectionButton_Click);
            // 
            // extractSelectionButton
            // 
            resources.ApplyResources(this.extractSelectionButton, "extractSelectionButton");
            this.extractSelectionButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.save;
            this.extractSelectionButton.Name = "extractSelectionButton";
            this.extractSelectionButton.Click += new System.EventHandler(this.extractSelectionButton_Click);
            // 
            // zoomInButton
            // 
            this.zoomInButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.ZoomIn;
            resources.ApplyResources(this.zoomInButton, "zoomInButton");
            this.zoomInButton.Name = "zoomInButton";
            this.zoomInButton.Click += new System.EventHandler(this.zoomInButton_Click);
            // 
            // zoomOutButton
            // 
            this.zoomOutButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.ZoomOut;
            resources.ApplyResources(this.zoomOutButton, "zoomOutButton");
            this.zoomOutButton.Name = "zoomOutButton";
            this.zoomOutButton.Click += new System.EventHandler(this.zoomOutButton_Click);
            // 
            // viewAllButton
            // 
            this.viewAllButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.ViewAll;
            resources.ApplyResources(this.viewAllButton, "viewAllButton");
            this.viewAllButton.Name = "viewAllButton";
            this.viewAllButton.Click += new System.EventHandler(this.viewAllButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // reTileTracesButton
            // 
            this.reTileTracesButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.ReTile;
            resources.ApplyResources(this.reTileTracesButton, "reTileTracesButton");
            this.reTileTracesButton.Name = "reTileTracesButton";
            this.reTileTracesButton.Click += new System.EventHandler(this.RetileTracesButton_Click);
            // 
            // allTracesFull
            // 
            this.allTracesFull.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.AllFull;
            resources.ApplyResources(this.allTracesFull, "allTracesFull");
            this.allTracesFull.Name = "allTracesFull";
            this.allTracesFull.Click += new System.EventHandler(this.AllTracesFull_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // hideLabelsButton
            // 
            this.hideLabelsButton.Checked = true;
            this.hideLabelsButton.CheckOnClick = true;
            this.hideLabelsButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.hideLabelsButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.Labels;
            resources.ApplyResources(this.hideLabelsButton, "hideLabelsButton");
            this.hideLabelsButton.Name = "hideLabelsButton";
            this.hideLabelsButton.CheckedChanged += new System.EventHandler(this.OnCheckedChanged);
            // 
            // samplePointVisibilityButton
            // 
            this.samplePointVisibilityButton.CheckOnClick = true;
            this.samplePointVisibilityButton.Image = global::EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.DataPoints;
            resources.ApplyResources(this.samplePointVisibilityButton, "samplePointVisibilityButton");
            this.samplePointVisibilityButton.Name = "samplePointVisibilityButton";
            this.samplePointVisibilityButton.CheckedChanged += new System.EventHandler(this.OnSamplePointVisibilityChanged);
            // 
            // hScrollbar
            // 
            resources.ApplyResources(this.hScrollbar, "hScrollbar");
            this.hScrollbar.Name = "hScrollbar";
            this.hScrollbar.TabStop = true;
            this.hScrollbar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScroll);
            this.hScrollbar.Resize += new System.EventHandler(this.OnScrollBarResize);
            // 
            // ZoomTimeValueChart
            // 
            this.Controls.Add(this.graphPanel);
            this.Controls.Add(this.buttonPanel);
            this.Name = "ZoomTimeValueChart";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.graphPanel)).EndInit();
            this.graphPanel.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion ( Initialization ) 

        #region ( Properties ) 

        /// <summary>
        /// The theme is read on each paint, so a theme change only needs an Invalidate.
        /// </summary>
        private static ThemeDefinition ActiveTheme
        {
            get { return ThemeProvider.GlobalInstance.ActiveTheme; }
        }

        public TimeValueChart InnerControl
        {
            get { return innerControl; }
        }

        /// <summary>
        /// Show the fault display panel
        /// </summary>
        [Description( "Show the fault display panel?" )]
        [Category( "Appearance" )]
        [DefaultValue( false )]
        public bool ShowFaults
        {
            get { return innerControl.ShowFaults; }
            set { innerControl.ShowFaults = value; }
        }

        /// <summary>
        ///   Show the sample point markers, even when "zoomed" out to small time divisions.
        /// </summary>
        [Category("Appearance"), Description("Defines when to show sample points"), DefaultValue(SamplePointVisibility.None)]
        public SamplePointVisibility ShowSamplePoints
        {
            get { return innerControl.ShowSamplePoints; }
            set { innerControl.ShowSamplePoints = value; }
        }

        [DefaultValue(true), Category("Appearance"), Description("Defines when to show labels")]
        public bool ShowLabels
        {
            get { return innerControl.ShowLabels; }
            set
            {
                // The guard stops the loop: setting Checked raises CheckedChanged, whose handler
                // sets ShowLabels to the same value and stops here.
                if ( value != innerControl.ShowLabels )
                {
                    innerControl.ShowLabels = value;
                    hideLabelsButton.Checked = value;
                }
            }
        }

        /// <summary>
        /// Indicates whether the border is displayed for the "graph" panel.
        /// </summary>
        [Category("Appearance"), DefaultValue(true), Description("Show a border?")]
        public bool ShowBorder
        {
            // Reports true only when both the panel and the chart show a border.
            get { return graphPanel.ShowBorder && innerControl.ShowBorder; }
            set
            {
                graphPanel.ShowBorder = value;
                innerControl.ShowBorder = value;
            }
        }

        /// <summary>
        /// Indicates whether the button panel is displayed
        /// </summary>
        [Category("Appearance"), Description("Defines whether to show the button panel"), DefaultValue(true)]
        public bool ShowButtonPanel
        {
            // Hides only the toolbar; the scroll bar in the same panel stays visible.
            get { return toolStrip1.Visible; }
            set
            {
                if ( value != toolStrip1.Visible )
                {
                    toolStrip1.Visible = value;
                }
            }
        }

        #endregion ( Properties ) 

        #region ( Methods )

        /// <summary>
        /// Synchronize the scroll bar range and position with the chart's current view
        /// </summary>
        private void UpdateScrollBar( )
        {
            hScrollbar.Minimum = 0;
            // The bar's range equals its width in pixels, with 10 as the range when the width is
            // zero.
            hScrollbar.Maximum = hScrollbar.Width > 0 ? hScrollbar.Width : 10;
            // Extents are recalculated before they are used for the conversions below.
            innerControl.CalculateTimeExtents( );
            if ( innerControl.TimeExtentsKnown )
            {
                hScrollbar.Enabled = true;
                // LargeChange is the bar length of the visible span. Example: width 400, 100 s of
                // data and a 25 s view give 100; a result of 0 falls back to 10, and SmallChange
                // is a tenth of LargeChange.
                int largeChange = SpanToScrollBar( innerControl.SpanOfView );
                hScrollbar.LargeChange = largeChange > 0 ? largeChange : 10;
                hScrollbar.SmallChange = hScrollbar.LargeChange / 10;
                int position = TimeToScrollBar( innerControl.StartOfView );
                // A view start that maps outside the bar's range resets the thumb to the start.
                if ( position < hScrollbar.Minimum || position > hScrollbar.Maximum )
                {
                    position = hScrollbar.Minimum;
                }
                hScrollbar.Value = position;
            }
            else
            {
                hScrollbar.Enabled = false;
            }
        }

        /// <summary>
        /// Convert from time to scroll bar position
        /// </summary>
        private int TimeToScrollBar( DateTime time )
        {
            return SpanToScrollBar( time - innerControl.StartOfData );
        }

        /// <summary>
        /// Convert a span of time to a length on the scroll bar
        /// </summary>
        private int SpanToScrollBar( TimeSpan span )
        {
            TimeSpan availableTime = innerControl.EndOfData - innerControl.StartOfData;
            // Multiplying before dividing, in 64-bit ticks, keeps precision. Example: Maximum 400,
            // 100 s of data and a 25 s span give 400 × 25 s / 100 s = 100.
            return (int)( ( hScrollbar.Maximum * span.Ticks ) / availableTime.Ticks );
        }

        /// <summary>
        /// Convert from scroll bar position to time
        /// </summary>
        /// <param name="position">The NewValue of the slider</param>
        /// <returns>A date time</returns>
        public DateTime ScrollBarToTime( int position )
        {
            DateTime time;
            // Positions at or beyond either end map exactly to StartOfData or EndOfData, so
            // rounding cannot move past the data.
            if ( position <= hScrollbar.Minimum )
            {
                time = innerControl.StartOfData;
            }
            else if ( position >= hScrollbar.Maximum )
            {
                time = innerControl.EndOfData;
            }
            else
            {
                TimeSpan availableTime = innerControl.EndOfData - innerControl.StartOfData;
                // Inverse of SpanToScrollBar: position 100 on a bar of 400 over 100 s of data
                // gives StartOfData plus 25 s.
                long newTicks = ( availableTime.Ticks * position ) / hScrollbar.Maximum;
                time = innerControl.StartOfData + new TimeSpan( newTicks );
            }
            return time;
        }

        /// <summary>
        /// Update the controls based on the current state
        /// </summary>
        public void UpdateControls( )
        {
            // Zoom Out and View All are enabled together because both need the chart to be able to
            // zoom out.
            bool zoom = innerControl.CanZoom( ZoomDirection.ZoomOut );
            viewAllButton.Enabled = zoom;
            zoomOutButton.Enabled = zoom;
            zoomInButton.Enabled = innerControl.CanZoom( ZoomDirection.ZoomIn );
            // Both selection buttons need known extents and a valid selection.
            viewSelectionButton.Enabled = extractSelectionButton.Enabled = innerControl.TimeExtentsKnown && innerControl.TimeSelection.SelectionValid;
            // Extraction is shown only while a log file is open and the application allows
            // extracting a selection to a log file.
            extractSelectionButton.Visible = SapiManager.GlobalInstance.LogFileIsOpen && ApplicationInformation.CanExtractSelectionToLogFile;
            // Runs last so the scroll bar reflects the chart state after any change that raised
            // the triggering event.
            UpdateScrollBar( );
        }

        #endregion ( Methods )

        #region ( Event Handlers )

        /// <summary>
        /// Responsible for moving the view area given the new scroll bar position
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScroll( object sender, ScrollEventArgs e )
        {
            // e.NewValue is the position the thumb is moving to; it is turned into a time and
            // handed to MoveViewRegion.
            DateTime newTime = ScrollBarToTime( e.NewValue );
            innerControl.MoveViewRegion( newTime );
        }

        private void viewSelectionButton_Click( object sender, EventArgs e )
        {
            innerControl.ViewSelection( );
        }

        private void zoomOutButton_Click( object sender, EventArgs e )
        {
            innerControl.Zoom( 20, ZoomDirection.ZoomOut );
        }

        private void zoomInButton_Click( object sender, EventArgs e )
        {
            innerControl.Zoom( 20, ZoomDirection.ZoomIn );
        }

        private void viewAllButton_Click( object sender, EventArgs e )
        {
            innerControl.ViewAll( );
        }

        protected override void OnPaint( PaintEventArgs e )
        {
            // The themed background is filled before the base paint so child controls and handlers
            // draw on top of it.
            e.Graphics.FillRectangle(new SolidBrush(ActiveTheme.BackgroundColor), ClientRectangle);
            base.OnPaint( e );
        }

        private void ThemeChanged( object sender, EventArgs e )
        {
            Invalidate( );
        }

        private void InnerControlCurrentTimeChanged( object sender, EventArgs e )
        {
            UpdateControls( );
        }

        private void InnerControlSelectionChanged( object sender, EventArgs e )
        {
            UpdateControls( );
        }

        private void InnerControlTimeExtentsChanged( object sender, EventArgs e )
        {
            UpdateControls( );
        }

        private void OnScrollBarResize( object sender, EventArgs e )
        {
            UpdateScrollBar( );
        }

         /// <summary>
        /// Retile the traces
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RetileTracesButton_Click( object sender, EventArgs e )
        {
            innerControl.GraphArea.RetileTraces( );
        }

        /// <summary>
        /// Set all traces to full height
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllTracesFull_Click( object sender, EventArgs e )
        {
            innerControl.GraphArea.SetAllTracesFullHeight( );
        }

        private void OnCheckedChanged( object sender, EventArgs e )
        {
            // The button's checked state tracks ShowLabels: checked means labels are shown.
            ShowLabels = hideLabelsButton.Checked;
            innerControl.InvalidateChartDisplay( );
        }

        private void OnSamplePointVisibilityChanged( object sender, EventArgs e )
        {
            // Only two of the visibility values are chosen here: checked gives Always and
            // unchecked gives None.
            ShowSamplePoints = samplePointVisibilityButton.Checked ? SamplePointVisibility.Always : SamplePointVisibility.None;
            innerControl.InvalidateChartDisplay( );
        }

        private void extractSelectionButton_Click( object sender, EventArgs e )
        {
            // Passes the current selection bounds; the button is enabled only while that selection
            // is valid.
            SapiManager.GlobalInstance.ExtractPartialLog( innerControl.TimeSelection.SelectionBegin, innerControl.TimeSelection.SelectionEnd );
        }

        #endregion ( Event Handlers )

        #region Data Members

        private TimeValueChart innerControl;
        private System.Windows.Forms.HScrollBar hScrollbar;
        private System.Windows.Forms.Panel buttonPanel;
        private Panel graphPanel;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton viewSelectionButton;
        private System.Windows.Forms.ToolStripButton zoomInButton;
        private System.Windows.Forms.ToolStripButton zoomOutButton;
        private System.Windows.Forms.ToolStripButton viewAllButton;
        private System.Windows.Forms.ToolStripButton reTileTracesButton;
        private System.Windows.Forms.ToolStripButton allTracesFull;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton hideLabelsButton;
        private System.Windows.Forms.ToolStripButton samplePointVisibilityButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton extractSelectionButton;

        #endregion Data Members
    }
}
