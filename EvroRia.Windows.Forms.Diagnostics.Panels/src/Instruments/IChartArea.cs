using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Interface supporting objects that contain (and control) <see cref="ChartArea"/> instances.
    /// </summary>
    public interface IChartArea
    {
        /// <summary>
        /// Requests that the object resize its <see cref="ChartArea"/> to fit the indicated rectangle.
        /// </summary>
        /// <param name="footprint">The <see cref="Rectangle"/> that circumscribes the chart area.</param>
        void RecalculateLayout(Rectangle footprint);

        /// <summary>
        /// Requests that the object repaint all of its graphical contents.
        /// </summary>
        /// <param name="updateNow">Pass true if the invalidation must be immediate, rather than waiting for an expose event that Windows may ignore.</param>
        void InvalidateContents(bool updateNow);

        /// <summary>
        /// Gets a <see cref="Boolean"/> indicating whether the <see cref="Trace"/> instances in a chart area have known
        /// metadata (as indicated by their time stamps).
        /// </summary>
        bool TimeExtentsKnown { get; }

        /// <summary>
        /// Requests that the object repaint a specific collection of graphical contents.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> instance that the object must use.</param>
        void Draw(Graphics graphics);

        /// <summary>
        /// Gets an integral <see cref="Rectangle"/> describing the horizontal footprint of this <see cref="ChartArea"/>.
        /// </summary>
        Rectangle Footprint { get; }

        /// <summary>
        /// Gets a reference to a <see cref="ChartUtensils"/> instance that describes how the chart should be drawn.
        /// </summary>
        ChartUtensils Utensils { get; }
        /// <summary>
        /// Gets the chart "parent" object (the object implementing this interface...), passed as a constructor
        /// parameter to the <see cref="ChartArea"/> class.
        /// </summary>
        TimeValueChart Chart { get; }

        /// <summary>
        /// Mouse move event bubbling up to any consumer.
        /// </summary>
        event MouseEventHandler MouseMove;
        /// <summary>
        /// Mouse down event bubbling up to any consumer.
        /// </summary>
        event MouseEventHandler MouseDown;
    }
}
