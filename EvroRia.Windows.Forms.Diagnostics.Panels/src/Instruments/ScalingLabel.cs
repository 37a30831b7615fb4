using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Windows.Forms.Themed;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// A label that fits its font to the largest size at which its text and scaling strings fit; the labels of one
    /// font group share the smallest of their sizes. It is coloured by the state it represents, may draw a border,
    /// and shows its text greyed while it has no data.
    /// </summary>
    public class ScalingLabel : Control
    {
        /// <summary>
        /// Shared by all labels and keyed by group name. A label stays in its group's list until it
        /// changes group or is disposed, and LeaveGroup removes lists that become empty.
        /// </summary>
        private static readonly Dictionary<string, List<ScalingLabel>> groups = new Dictionary<string, List<ScalingLabel>>();

        private readonly List<string> scalingStrings = new List<string>();
        private readonly ToolTip toolTip = new ToolTip();
        private StringAlignment alignment = StringAlignment.Near;
        private StringAlignment lineAlignment = StringAlignment.Center;
        private string fontGroup;
        private bool showBorder = true;
        private bool showNoDataIndication;
        private ValueState representedState = ValueState.Default;
        private float fittedSize;

        public ScalingLabel()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// The names of the font groups that labels belong to.
        /// </summary>
        public static IEnumerable<string> FontGroups
        {
            get { return groups.Keys.ToList(); }
        }

        [DefaultValue(typeof(StringAlignment), "Near")]
        public StringAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; Invalidate(); }
        }

        [DefaultValue(typeof(StringAlignment), "Center")]
        public StringAlignment LineAlignment
        {
            get { return lineAlignment; }
            set { lineAlignment = value; Invalidate(); }
        }

        [TypeConverter(typeof(FontGroupConverter))]
        public string FontGroup
        {
            get { return fontGroup; }
            set
            {
                // Leaving first keeps a label in at most one list, and setting the same group
                // again does not add it twice.
                LeaveGroup();
                // An empty name means no group, so "" never becomes a key.
                fontGroup = string.IsNullOrEmpty(value) ? null : value;
                if (fontGroup != null)
                {
                    List<ScalingLabel> members;
                    if (!groups.TryGetValue(fontGroup, out members))
                    {
                        groups[fontGroup] = members = new List<ScalingLabel>();
                    }
                    members.Add(this);
                }
                // Rescaling after joining repaints every member with the group's new minimum.
                Rescale();
            }
        }

        [DefaultValue(true)]
        public bool ShowBorder
        {
            get { return showBorder; }
            set { showBorder = value; Invalidate(); }
        }

        [DefaultValue(false)]
        public bool ShowNoDataIndication
        {
            get { return showNoDataIndication; }
            set { showNoDataIndication = value; Invalidate(); }
        }

        [Browsable(false)]
        public ValueState RepresentedState
        {
            get { return representedState; }
            set { representedState = value; Invalidate(); }
        }

        public string ToolTipText
        {
            get { return toolTip.GetToolTip(this); }
            set { toolTip.SetToolTip(this, value); }
        }

        public void AddScalingString(string value)
        {
            scalingStrings.Add(value);
            Rescale();
        }

        public void ClearScalingStrings()
        {
            scalingStrings.Clear();
            Rescale();
        }

        /// <summary>
        /// The font size this label shows with: its own fitted size, or the smallest of its group's.
        /// </summary>
        internal float DisplaySize
        {
            get
            {
                List<ScalingLabel> members;
                if (fontGroup != null && groups.TryGetValue(fontGroup, out members))
                {
                    // The list holds at least this label, so Min has an element. One member with
                    // long text makes the whole group smaller.
                    return members.Min(l => l.fittedSize);
                }
                return fittedSize;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Rescale();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Rescale();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            Rescale();
        }

        private void Rescale()
        {
            // Text is always measured along with the scaling strings. Null and empty strings are
            // skipped, and if none remain the size stays 1.
            var strings = scalingStrings.Concat(new[] { Text }).Where(s => !string.IsNullOrEmpty(s)).ToList();
            // Leaves a margin of 4 px across and 2 px down, and never goes below 1. For example, a
            // 100×20 client area gives 96×18.
            var area = new SizeF(Math.Max(ClientSize.Width - 4, 1), Math.Max(ClientSize.Height - 2, 1));
            float size = 1;
            if (strings.Count > 0)
            {
                // The 1×1 bitmap only supplies a Graphics to measure with.
                using (var bitmap = new Bitmap(1, 1))
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // The sizes a string takes grow with the font size, so the largest that fits is found by halving.
                    float low = 1, high = 200;
                    // Bounds run from 1 to 200 points and stop once they are within 0.5, which
                    // takes about 9 halvings (199 / 2^9 ≈ 0.39).
                    while (high - low > 0.5f)
                    {
                        float middle = (low + high) / 2;
                        using (var font = new Font(Font.FontFamily, middle, Font.Style))
                        {
                            bool fits = strings.All(s =>
                            {
                                var measured = graphics.MeasureString(s, font);
                                return measured.Width <= area.Width && measured.Height <= area.Height;
                            });
                            if (fits)
                            {
                                low = middle;
                            }
                            else
                            {
                                high = middle;
                            }
                        }
                    }
                    // low only ever takes sizes that fitted, so it is the largest size found. It
                    // is 1 when nothing larger fits.
                    size = low;
                }
            }

            fittedSize = size;
            List<ScalingLabel> members;
            if (fontGroup != null && groups.TryGetValue(fontGroup, out members))
            {
                // A change to this size can move the group minimum, so every member repaints.
                members.ForEach(l => l.Invalidate());
            }
            else
            {
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var theme = ThemeProvider.GlobalInstance.ActiveTheme;
            Color back = theme != null ? theme.GetStateBackColor(representedState) : BackColor;
            // The grey no-data text overrides the state colour.
            Color fore = showNoDataIndication ? SystemColors.GrayText : (theme != null ? theme.GetStateForeColor(representedState) : ForeColor);
            e.Graphics.Clear(back);

            // fittedSize is 0 until the first Rescale, and a Font cannot have size 0.
            using (var font = new Font(Font.FontFamily, Math.Max(DisplaySize, 1), Font.Style))
            using (var brush = new SolidBrush(fore))
            using (var format = new StringFormat { Alignment = alignment, LineAlignment = lineAlignment, Trimming = StringTrimming.EllipsisCharacter })
            {
                e.Graphics.DrawString(Text, font, brush, ClientRectangle, format);
            }

            if (showBorder)
            {
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, theme != null ? theme.ControlBorderColor : SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
        }

        private void LeaveGroup()
        {
            List<ScalingLabel> members;
            if (fontGroup != null && groups.TryGetValue(fontGroup, out members))
            {
                members.Remove(this);
                // Dropping empty groups keeps FontGroups to names that still have members.
                if (members.Count == 0)
                {
                    groups.Remove(fontGroup);
                }
                else
                {
                    // Losing a member can raise the minimum, so the rest repaint.
                    members.ForEach(l => l.Invalidate());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Leaving the group stops the static table from holding this label and its size
                // counting in the minimum.
                LeaveGroup();
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
