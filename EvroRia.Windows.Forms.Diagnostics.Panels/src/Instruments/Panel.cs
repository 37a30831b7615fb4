using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Represents a Panel control that automatically adjusts the size and locatoin of controls added to
    /// component panel when the size of the panel changes.
    /// </summary>
    public class Panel : System.Windows.Forms.Panel, ISupportInitialize
    {
        /// <summary>
        /// Set between BeginInit and EndInit; while true, OnSizeChanged leaves children alone so
        /// sizes assigned during initialization are not rescaled before their proportions are
        /// recorded.
        /// </summary>
        bool initializing;

        /// <summary>
        /// Initializes a new instance of the <see cref="Panel"/> class.
        /// </summary>
        public Panel()
        {
            // ResizeRedraw repaints the whole panel on every resize so the border follows the new
            // edges; the next three styles let OnPaint draw everything into one buffer to avoid
            // flicker.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            // The global provider keeps a reference to this panel until Dispose removes the
            // handler, so a panel that is never disposed stays reachable.
            ThemeProvider.GlobalInstance.ThemeChanged += ThemeChanged;
        }

        #region Supressed Properties for Base Control

        /// <summary>
        /// The properties in this region are hidden from the property grid and, where marked
        /// Hidden, not written into designer code; painting uses theme colors, not BackColor or
        /// ForeColor.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ImageLayout BackgroundImageLayout  {
            get { return base.BackgroundImageLayout; }
            set { base.BackgroundImageLayout = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool UseWaitCursor {
            get { return base.UseWaitCursor; }
            set { base.UseWaitCursor = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new System.Windows.Forms.ContextMenuStrip ContextMenuStrip {
            get { return base.ContextMenuStrip; }
            set { base.ContextMenuStrip = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new bool AutoSize {
            get { return base.AutoSize; }
            set { base.AutoSize = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoSizeMode AutoSizeMode {
            get { return base.AutoSizeMode; }
            set { base.AutoSizeMode = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new System.Windows.Forms.BorderStyle BorderStyle {
            get { return base.BorderStyle; }
            set { base.BorderStyle = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ControlBindingsCollection DataBindings {
            get { return base.DataBindings; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Margin {
            get { return base.Margin; }
            set { base.Margin = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new Size MaximumSize {
            get { return base.MaximumSize; }
            set { base.MaximumSize = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size MinimumSize {
            get { return base.MinimumSize; }
            set { base.MinimumSize = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Padding {
            get { return base.Padding; }
            set { base.Padding = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new System.Drawing.Font Font {
            get { return base.Font; }
            set { base.Font = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new System.Drawing.Color ForeColor {
            get { return base.ForeColor; }
            set { base.ForeColor = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new System.Drawing.Color BackColor {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Browsable(false)]
        public new string AccessibleDescription {
            get { return base.AccessibleDescription; }
            set { base.AccessibleDescription = value; }
        }

        [Browsable(false)]
        public new string AccessibleName {
            get { return base.AccessibleName; }
            set { base.AccessibleName = value; }
        }

        [Browsable(false)]
        public new System.Windows.Forms.AccessibleRole AccessibleRole {
            get { return base.AccessibleRole; }
            set { base.AccessibleRole = value; }
        }

        [Browsable(false)]
        public new System.Windows.Forms.RightToLeft RightToLeft {
            get { return base.RightToLeft; }
            set { base.RightToLeft = value; }
        }

        [Browsable(false)]
        public new Image BackgroundImage {
            get { return base.BackgroundImage; }
            set { base.BackgroundImage = value; }
        }

        [Browsable(false)]
        public new System.Windows.Forms.Cursor Cursor {
            get { return base.Cursor; }
            set { base.Cursor = value; }
        }

        [Browsable(false)]
        public new bool AllowDrop {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; }
        }

        [Browsable(false)]
        public new ContextMenu ContextMenu {
            get { return base.ContextMenu; }
            set { base.ContextMenu = value; }
        }

        [Browsable(false)]
        public new bool Enabled {
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        [Browsable(false)]
        public new System.Windows.Forms.ImeMode ImeMode {
            get { return base.ImeMode; }
            set { base.ImeMode = value; }
        }

        [Browsable(false)]
        public new int TabIndex {
            get { return base.TabIndex; }
            set { base.TabIndex = value; }
        }

        [Browsable(false)]
        public new bool TabStop {
            get { return base.TabStop; }
            set { base.TabStop = value; }
        }

        [Browsable(false)]
        public new bool Visible {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        [Browsable(false)]
        public new object Tag {
            get { return base.Tag; }
            set { base.Tag = value; }
        }

        [Browsable(false)]
        public new bool CausesValidation {
            get { return base.CausesValidation; }
            set { base.CausesValidation = value; }
        }

        [Browsable(false)]
        public new bool AutoScroll {
            get { return base.AutoScroll; }
            set { base.AutoScroll = value; }
        }

        [Browsable(false)]
        [DefaultValue(typeof(Size), "0, 0")]
        public new Size AutoScrollMargin {
            get { return base.AutoScrollMargin; }
            set { base.AutoScrollMargin = value; }
        }

        [Browsable(false)]
        [DefaultValue(typeof(Size), "0, 0")]
        public new Size AutoScrollMinSize {
            get { return base.AutoScrollMinSize; }
            set { base.AutoScrollMinSize = value; }
        }

        #endregion

        #region Proportional Control Property Persistance

        /// <summary>
        /// Child bounds stored as fractions of the panel size; X = 0.25 puts the child's left edge
        /// at a quarter of the panel width.
        /// </summary>
        struct ProportionalSize
        {
            public double X;
            public double Y;
            public double Width;
            public double Height;
        }

        /// <summary>
        /// Filled only by EndInit, so controls added after initialization have no entry and are
        /// never scaled.
        /// </summary>
        Dictionary<System.Windows.Forms.Control, ProportionalSize> controlHash = new Dictionary<System.Windows.Forms.Control, ProportionalSize>();


        /// <summary>
        /// Gets or sets a value indicating whether all components should be proportionally scaled when the Panel changes its size.
        /// </summary>
        /// <value><c>true</c> if all components should be proportionally scaled; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [Browsable(true)]
        [Category("Layout")]
        [Description("When true all child components will be scaled proportional to the size of this component.")]
        public bool AutoScaleComponents
        {
            get { return autoScaleComponents; }
            set { autoScaleComponents = value; }
        }
        bool autoScaleComponents = true;

        /// <summary>
        /// Called when [size changed].
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // When AutoScaleComponents of this Dashboard is true, get the reference to the IComponentChangeService 
            // if the component is sited. This service is used to track changes to the Size and Location properties 
            // affected by the AutoScaleComponents because AutoScaleComponents affects the values of these properties, 
            // their changes must be tracked using the IComponentChangeService.  
            if (autoScaleComponents && !initializing)
            {
                // Suspended so the Location and Size assignments below do not each trigger a
                // layout pass; ResumeLayout(true) performs a single pass at the end.
                this.SuspendLayout();

                // Stays null when the panel is not sited, as at run time, so designer
                // notifications are skipped there.
                IComponentChangeService changeService = null;
                if (this.Site != null)
                {
                    changeService = this.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                }

                // For each of the child controls in this container, set their new Location and Size properties according
                // to the current size of this container. 
                foreach (Control contained in Controls)
                {
                    PropertyDescriptor sizeProperty = null;
                    PropertyDescriptor locationProperty = null;

                    // Get the most current version of the Size and Location properties.
                    if (changeService != null)
                    {
                        PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(contained);
                        sizeProperty = properties.Find("Size", false);
                        locationProperty = properties.Find("Location", false);

                        // Take the Size and Location properties for the child control through the Change Service so that the designer
                        // can track the changes (designer supports undo and redo function). 
                        changeService.OnComponentChanging(contained, sizeProperty);
                        // Changing must be raised before the values change and Changed afterwards,
                        // so designer undo can record both the old and the new values.
                        changeService.OnComponentChanging(contained, locationProperty);
                    }

                    // Here determine the new size and location for the container. 
                    if (controlHash.ContainsKey(contained))
                    {
                        ProportionalSize percent = controlHash[contained];

                        // Captured before assignment because OnComponentChanged needs both the old
                        // and the new values.
                        Point oldLocation = contained.Location;
                        Size oldSize = contained.Size;

                        // The int casts truncate; with X = 0.25 and a panel width of 401 the child
                        // lands at x = 100.
                        contained.Location = new Point((int)(percent.X * Size.Width), (int)(percent.Y * Size.Height));
                        contained.Size =
                            new Size((int)(percent.Width * Size.Width), (int)(percent.Height * Size.Height));

                        // Let the Designer know that the Size and Location properties of the child control were changes. 
                        // This allows the designer to track that a change has actually occurred. 
                        if (changeService != null)
                        {
                            changeService.OnComponentChanged(contained, sizeProperty, oldSize, contained.Size);
                            changeService.OnComponentChanged(contained, locationProperty, oldLocation, contained.Location);
                        }
                    }
                }
                this.ResumeLayout(true);
            }
            // Runs after the children have been moved, so SizeChanged handlers see the scaled
            // layout; it also runs when scaling is skipped.
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Double division does not throw on zero, so a panel with zero width or height yields
        /// Infinity or NaN fractions; a child at x = 50 in a 200-wide panel gets X = 0.25.
        /// </summary>
        ProportionalSize GetProportionalSize(System.Windows.Forms.Control control)
        {
            ProportionalSize result = new ProportionalSize();

            result.X = (double)control.Location.X / (double)this.Size.Width;
            result.Y = (double)control.Location.Y / (double)this.Size.Height;
            result.Width = (double)control.Size.Width / (double)this.Size.Width;
            result.Height = (double)control.Size.Height / (double)this.Size.Height;

            return result;
        }

        #endregion

        #region Appearance/Design
        
        /// <summary>
        /// A helper property to quickly access the theme definition.  Returns
        /// ThemeProvider.GlobalInstance.ActiveTheme.
        /// </summary>
        /// <value>The active <see cref="ThemeDefinition"/>.</value>
        private static ThemeDefinition ActiveTheme
        {
            // Read on every paint, so a theme switch takes effect at the next repaint.
            get { return ThemeProvider.GlobalInstance.ActiveTheme; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show a border around the panel.
        /// </summary>
        /// <value><c>true</c> if a border around the panel will be shown; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [Category("Appearance")]
        [Description("Show a border?")]
        public bool ShowBorder
        {
            // Changing this does not invalidate; the new setting appears at the next repaint.
            get { return showBorder; }
            set { showBorder = value; }
        }
        bool showBorder = true;

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Paint" /> event.
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Forms.PaintEventArgs" />
        /// that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // The background always uses the theme color, whatever BackColor is set to.
            using (Brush b = new SolidBrush(ActiveTheme.BackgroundColor))
            {
                g.FillRectangle(b, this.ClientRectangle);
            }
            if (showBorder)
            {
                Rectangle border = this.ClientRectangle;
                // One pixel is taken off because a 1-pixel pen draws the right and bottom edges at
                // X + Width and Y + Height; on a 100x50 panel, 99x49 keeps the border on pixels 0
                // to 99 and 0 to 49.
                border = new Rectangle(border.Location, new Size(this.ClientRectangle.Size.Width - 1,
                    this.ClientRectangle.Size.Height - 1));
                using (Pen p = new Pen(ActiveTheme.ControlBorderColor, 1))
                {
                    g.DrawRectangle(p, border);
                }
            }
            // Called after the panel's own drawing, so Paint event handlers draw on top of the
            // background and border.
            base.OnPaint(e);
        }

        /// <summary>
        /// Handles the ThemeChanged event of the ThemeProvider control.  Invalidates
        /// and causes the control to redraw.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ThemeChanged(object sender, EventArgs e)
        {
            // Only queues a repaint; OnPaint then reads the new active theme.
            Invalidate();
        }

        #endregion

        #region Movable Design Support

        /// <summary>
        /// Signals the object that initialization is starting.
        /// </summary>
        public void BeginInit()
        {
            initializing = true;
        }

        /// <summary>
        /// Signals the object that initialization is complete.
        /// </summary>
        public void EndInit()
        {
            // Proportions are taken from the sizes set during initialization, before the flag is
            // cleared, so the first later resize already uses them. EndInit must run only once per
            // panel, because Add throws for a control that is already recorded.
            foreach (System.Windows.Forms.Control control in Controls)
            {
                controlHash.Add(control, GetProportionalSize(control));
            }
            initializing = false;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the panel from the global provider so it no longer holds this panel.
                ThemeProvider.GlobalInstance.ThemeChanged -= ThemeChanged;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
