using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.VisualStyles;

namespace EvroRia.Windows.Forms
{
    /// <summary>
    /// Provides a horizontal track bar control with a floating-point value,
    /// drawn with visual styles when they are available. Supports
    /// <see cref="ISupportInitialize">
    /// ISupportInitialize</see>.
    /// </summary>
    public sealed class CustomTrackBar : Control, ISupportInitialize
    {
        /// <summary>
        /// Inset of the groove on each side: a control 112 wide gets a groove from x=6 that is 100
        /// long.
        /// </summary>
        private const int GrooveMargin = 6;
        private const int GrooveHeight = 4;
        readonly Size ThumbSize = new Size(ThumbEdge, ThumbEdge);
        private const int ThumbEdge = 11;
        private const double LargeChangeDefault = 5.0;
        private const double SmallChangeDefault = 1.0;
        Rectangle grooveRect;
        Rectangle thumbRect;
        bool layoutDirty;
        bool thumbHot;
        private double largeChange = LargeChangeDefault;
        private double smallChange = SmallChangeDefault;

        /// <summary>
        /// Creates a new instance of the CustomTrackBar class.
        /// </summary>
        public CustomTrackBar()
        {
            // Selectable lets the control take focus so the keys claimed in IsInputKey reach
            // OnKeyDown. Double buffering with user paint avoids flicker while dragging.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.Opaque, false);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // ResizeRedraw is off because OnResize already marks the layout dirty and invalidates
            // the whole control.
            SetStyle(ControlStyles.ResizeRedraw, false);
            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// Raises the Paint event and draws the track and the thumb.
        /// </summary>
        /// <param name="e">Event arguments for the repaint</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Layout is computed lazily here. Resize, range and value changes only set the dirty
            // flag and invalidate.
            RecalculateLayout();
            if (TrackBarRenderer.IsSupported)
            {
                // The state is chosen in this order: disabled, pressed while dragging, hot under
                // the pointer or focused, and normal.
                TrackBarThumbState thumbState;
                if (!Enabled)
                {
                    thumbState = TrackBarThumbState.Disabled;
                }
                else if (Capture)
                {
                    thumbState = TrackBarThumbState.Pressed;
                }
                else if (thumbHot || Focused)
                {
                    thumbState = TrackBarThumbState.Hot;
                }
                else
                {
                    thumbState = TrackBarThumbState.Normal;
                }
                TrackBarRenderer.DrawHorizontalTrack(e.Graphics, grooveRect);
                TrackBarRenderer.DrawHorizontalThumb(e.Graphics, thumbRect, thumbState);
            }
            else
            {
                
                // Used when visual styles are unavailable: a sunken groove and a raised thumb.
                ControlPaint.DrawBorder3D(e.Graphics, grooveRect, Border3DStyle.Sunken);
                e.Graphics.FillRectangle(SystemBrushes.ButtonFace, thumbRect);
                ControlPaint.DrawBorder3D(e.Graphics, thumbRect, Border3DStyle.Raised);
            }

            if (Focused && ShowFocusCues)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, this.ClientRectangle);
            }
        }

        /// <summary>
        /// Raises the Resize event.
        /// </summary>
        /// <param name="e">Additional arguments sent with the resize event.</param>
        protected override void OnResize(EventArgs e)
        {
            MarkLayoutDirty();
            base.OnResize(e);
        }

        private void RecalculateLayout()
        {
            if (layoutDirty)
            {
                layoutDirty = false;
                grooveRect.Height = GrooveHeight;
                // Clamped at zero so a control narrower than both margins gets an empty groove
                // rather than a negative width.
                grooveRect.Width = Math.Max(0, ClientRectangle.Width - GrooveMargin * 2);
                grooveRect.X = ClientRectangle.X + GrooveMargin;
                grooveRect.Y = ClientRectangle.Y + (ClientRectangle.Height - grooveRect.Height) / 2;
                thumbRect.Size = ThumbSize;
                // Centers the thumb on the value's position along the groove. Example: groove at
                // x=6 and 100 wide, range 0 to 10, value 2.5: 6 + 100 * 0.25 - 5.5 = 25.5, which
                // rounds away from zero to 26.
                thumbRect.X = (int)Math.Round(grooveRect.X + grooveRect.Width * (value - minimum) / (maximum - minimum) - thumbRect.Width / 2.0, MidpointRounding.AwayFromZero);
                thumbRect.Y = grooveRect.Y + (grooveRect.Height - thumbRect.Height) / 2;
            }
        }

        private void MarkLayoutDirty()
        {
            layoutDirty = true;
            Invalidate();
        }

        private void ConstrainValue()
        {
            // Assigning through the property raises ValueChanged when clamping moves the value.
            Value = ConstrainValue(Value);
        }

        private double ConstrainValue(double value)
        {
            // Between BeginInit and EndInit values pass through unchanged, so range and value can
            // be set in any order; EndInit clamps afterwards.
            if (!initializing)
            {
                if (value < minimum)
                {
                    return minimum;
                }
                else if (value > maximum)
                {
                    return maximum;
                }
            }
            return value;
        }

        /// <summary>
        /// Raises the MouseDown event of the control.
        /// </summary>
        /// <param name="e">Additional arguments sent with the MouseDown event.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Dragging starts only when the left button is pressed on the thumb itself. A press
            // elsewhere moves the value through the click handler.
            if (e.Button == MouseButtons.Left && thumbRect.Contains(e.Location))
            {
                Capture = true;
                Invalidate(thumbRect);
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Raises the MouseMove event of the control.
        /// </summary>
        /// <param name="e">Additional arguments sent with the MouseMove event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (Capture)
            {
                SetValueFromMousePoint(e.Location);
            }
            else if ((!thumbHot && thumbRect.Contains(e.Location)) || (thumbHot))
            {
                // Repaints only when the pointer enters the thumb or while it is marked hot, that
                // is, when the hot state may change.
                thumbHot = thumbRect.Contains(e.Location);
                Invalidate(thumbRect);
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Raises the MouseLeave event of the control.
        /// </summary>
        /// <param name="e">Additional arguments sent with the MouseLeave event.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            Invalidate(thumbRect);
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Responds to the MouseUp event of the indicated control.
        /// </summary>
        /// <param name="e">Additional arguments sent with the MouseUp event.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (Capture)
            {
                Capture = false;
                Invalidate(thumbRect);
            }
            base.OnMouseUp(e);
        }

        private void SetValueFromMousePoint(Point pt)
        {
            // Measures from the groove's left edge, assuming the groove is centered. Example:
            // control 112 wide, groove 100, pointer at x=56: pos is 50 and the value is 0 + 10 *
            // 50 / 100 = 5. Points outside the groove are clamped to the range.
            double pos = pt.X - (ClientRectangle.Width - grooveRect.Width) / 2.0;
            double val = minimum + (maximum - minimum) * pos / grooveRect.Width;
            SetValueFromHandler(Math.Max(minimum, Math.Min(maximum, val)));
        }

        /// <summary>
        /// Responds to the MouseClick event of the indicated control. 
        /// </summary>
        /// <param name="e"><see cref="EventArgs" /> associated with the Click event.
        /// </param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Only events that report a single click move the thumb to the pointer.
            if (e.Clicks == 1)
            {
                SetValueFromMousePoint(e.Location);
            }
            base.OnMouseClick(e);
        }

        /// <summary>
        /// Notifes the control as to whether it is an input control.
        /// </summary>
        /// <param name="keyData">Character being sent.</param>
        /// <returns>true if the specified key is an input key, otherwise false.</returns>
        protected override bool IsInputKey(Keys keyData)
        {
            if ((keyData & Keys.Alt) == Keys.Alt)
            {
                // Most likely a menu mnemonic
                return false;
            }
            // Claiming these keys keeps the form from using them for focus navigation, so they
            // reach OnKeyDown. Up and Down are not claimed.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Prior:
                case Keys.Next:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Right:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Raises the KeyDown event.
        /// </summary>
        /// <param name="e">The event arguments for the KeyDown event</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys are ignored while the thumb is dragged. Each step is clamped before it is
            // assigned: Value 9.5 plus LargeChange 5 with Maximum 10 gives 10.
            if (!Capture)
            {
                switch (e.KeyCode)
                {
                    case Keys.Left:
                        e.Handled = true;
                        SetValueFromHandler(Math.Max(minimum, value - smallChange));
                        break;

                    case Keys.Right:
                        e.Handled = true;
                        SetValueFromHandler(Math.Min(maximum, value + smallChange));
                        break;

                    case Keys.Prior:
                        e.Handled = true;
                        SetValueFromHandler(Math.Max(minimum, value - largeChange));
                        break;

                    case Keys.Next:
                        e.Handled = true;
                        SetValueFromHandler(Math.Min(maximum, value + largeChange));
                        break;

                    case Keys.Home:
                        e.Handled = true;
                        SetValueFromHandler(minimum);
                        break;

                    case Keys.End:
                        e.Handled = true;
                        SetValueFromHandler(maximum);
                        break;
                    default:
                        e.Handled = false;
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Raises the ChangeUICues event.
        /// </summary>
        /// <param name="e">The event arguments for the Change UI Cues event</param>
        protected override void OnChangeUICues(UICuesEventArgs e)
        {
            // A change in focus cue visibility changes only the focus rectangle, so the whole
            // control is repainted.
            if (e.ChangeFocus)
            {
                Invalidate();
            }
            base.OnChangeUICues(e);
        }

        /// <summary>
        /// Raises the Got Focus event.
        /// </summary>
        /// <param name="e">The event arguments for the GotFocus event</param>
        protected override void OnGotFocus(EventArgs e)
        {
            if (ShowFocusCues)
            {
                Invalidate();
            }
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Raises the Lost Focus event.
        /// </summary>
        /// <param name="e">The event arguments for the Lost Focus event</param>
        protected override void OnLostFocus(EventArgs e)
        {
            if (ShowFocusCues)
            {
                Invalidate();
            }
            base.OnLostFocus(e);
        }

        ///<summary>
        /// Sets up minimum and maximum values.
        /// </summary>
        /// <param name="minValue">Minimum value to set.</param>
        /// <param name="maxValue">Maximum value to set.</param>
        public void SetRange(double minValue, double maxValue)
        {
            if ((minimum != minValue) || (maximum != maxValue))
            {
                // A reversed pair collapses the range onto the minimum: SetRange(5, 2) gives 5 to
                // 5. Nothing happens when both limits are unchanged.
                if (minValue > maxValue)
                {
                    maxValue = minValue;
                }
                this.minimum = minValue;
                this.maximum = maxValue;
                this.ConstrainValue();
                this.MarkLayoutDirty();
            }
        }

        /// <summary>
        /// Occurs when the Value property of the track bar changes.
        /// </summary>
        /// <remarks>
        /// The ValueChanged event is raised when the
        /// Value property is changed, either by
        /// manipulation of the slider by the user or in code.
        /// </remarks>
        [Category("Action"),
        Description("Raised when the Value property of the track bar changes, either by movement of the thumb or by manipulation in code.")]
        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        private void RaiseValueChanged(ValueChangedEventArgs e)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Gets or sets the value to be added to or subtracted from the
        /// <see cref="Value"/> property when the
        /// slider is moved a large distance.
        /// </summary>
        /// <remarks>
        /// Increas the property to allow the user to move the
        /// slider farther with a single interaction. A negative value
        /// restores the default.
        ///</remarks>
        [DefaultValue(LargeChangeDefault)]
        [Category("Behavior")]
        [Description("The value added to or subtracted from the Value property when the thumb is moved a large distance.")]
        public double LargeChange
        {
            get { return largeChange; }
            set
            {
                if (largeChange != value)
                {
                    // A negative value restores the default. Zero is accepted and makes Page Up
                    // and Page Down leave the value unchanged.
                    if (value < 0)
                    {
                        largeChange = LargeChangeDefault;
                    }
                    else
                    {
                        largeChange = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value to be added to or subtracted from the
        /// <see cref="Value"/> property when the
        /// slider is moved a small distance.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The typical way for the user to change the SmallChange
        /// property is to press an arrow key on the keyboard.
        /// </para>
        /// <para>
        /// You also can change the SmallChange
        /// property in code. A negative value restores the default.
        /// </para></remarks>
        [DefaultValue(SmallChangeDefault)]
        [Category("Behavior")]
        [Description("The value added to or subtracted from the Value property when the thumb is moved a small distance.")]
        public double SmallChange
        {
            get { return smallChange; }
            set
            {
                if (smallChange != value)
                {
                    // A negative value restores the default. Zero is accepted and makes the arrow
                    // keys leave the value unchanged.
                    if (value < 0)
                    {
                        smallChange = SmallChangeDefault;
                    }
                    else
                    {
                        smallChange = value;
                    }
                }
            }
        }

        private double minimum = 0;
        /// <summary>
        /// Gets or sets the lower limit of the range this
        /// TrackBar is working with.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The Minimum value is the smallest number the user can
        /// select by moving the slider. A Value below the
        /// Minimum is raised to the Minimum.
        /// </para></remarks>
        [Category("Behavior")]
        [DefaultValue(0d)]
        [Description("The lower limit of the range the track bar is working with.")]
        public double Minimum
        {
            get { return minimum; }
            set
            {
                if (minimum != value)
                {
                    if (value > maximum)
                    {
                        // Raise the maximum so that the range stays valid.
                        maximum = value;
                    }
                    SetRange(value, maximum);
                }
            }
        }

        private double maximum = 10;
        /// <summary>
        /// Gets or sets the upper limit of the range the
        /// TrackBar is working with.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The Maximum value is the largest number the user can
        /// select by moving the slider. A Value above the
        /// Maximum is lowered to the Maximum.
        /// </para></remarks>
        [Category("Behavior")]
        [Description("The upper limit of the range the track bar is working with.")]
        [DefaultValue(10d)]
        public double Maximum
        {
            get { return maximum; }
            set
            {
                if (maximum != value)
                {
                    if (value < minimum)
                    {
                        // Lower the minimum so that the range stays valid.
                        minimum = value;
                    }
                    // Because of the adjustment above, SetRange does not see a reversed pair.
                    // Without it, SetRange would replace the requested maximum with the old
                    // minimum.
                    SetRange(minimum, value);
                }
            }
        }

        bool settingValueFromHandler = false;
        private void SetValueFromHandler(double value)
        {
            // This flag only tags ValueChanged as ByUserEvent for mouse and keyboard changes;
            // assignments from code report ByCode.
            settingValueFromHandler = true;
            Value = value;
            settingValueFromHandler = false;
        }

        double value = 0;
        /// <summary>
        /// Gets or sets a numeric value which represents the current position of
        /// the slider on the control.
        /// </summary>
        /// <remarks>
        /// The Value property represents the current position
        /// of the slider along the track of this control. The position
        /// corresponds to a value in between the Minimum value
        /// and the Maximum value. The
        /// Value property can be modified by the user moving the
        /// slider in a variety of ways and can also be changed programmatically. To
        /// be notified that the Value property has changed, handle the
        /// ValueChanged event.
        /// </remarks>
        [Category("Behavior")]
        [Description("A numeric value representing the current position of the thumb on the track bar.")]
        [DefaultValue(0d)]
        public double Value
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    // Out-of-range values are clamped before they are stored, unless
                    // initialization is in progress.
                    value = ConstrainValue(value);

                    double prevVal = this.value;
                    this.value = value;
                    MarkLayoutDirty();
                    RaiseValueChanged(new ValueChangedEventArgs(prevVal, this.value,
                        settingValueFromHandler ? TrackBarAction.ByUserEvent : TrackBarAction.ByCode));
                }
            }
        }

        bool initializing;
        /// <summary>
        /// Signals that initialization of the track bar has started. While
        /// initializing, the value is not constrained to the range.
        /// </summary>
        public void BeginInit()
        {
            initializing = true;
        }

        /// <summary>
        /// Signals that initialization of the track bar has
        /// been completed.
        /// </summary>
        public void EndInit()
        {
            initializing = false;
            // Values set during initialization are clamped here, which raises ValueChanged if they
            // were out of range.
            ConstrainValue();
        }
    }
}
