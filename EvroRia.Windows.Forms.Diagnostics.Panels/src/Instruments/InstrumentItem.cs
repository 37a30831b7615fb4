using System;
using System.Globalization;
using EvroRia.Common;
using EvroRia.Common.Status;
using EvroRia.UnitConversion;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using EvroRia.Windows.Forms.Themed;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// CustomListViewItem extension to contain instrument information.
    /// </summary>
    public class InstrumentItem : IDisposable
    {
        #region Fields

        /// <summary>
        /// The parent's visibility decides whether a change is applied now or deferred through
        /// dirty.
        /// </summary>
        private CustomListView parent;

        private CustomListViewSubItem valueSubItem;
        private CustomListViewSubItem unitsSubItem;
        private CustomListViewSubItem minSubItem;
        private CustomListViewSubItem maxSubItem;
        private CustomListViewSubItem descriptionSubItem;
        private DataItem dataItem;
        /// <summary>
        /// Starts true, so the first visibility change refreshes every column even though the
        /// constructor already filled them.
        /// </summary>
        private bool dirty = true;
        private bool disposed;
        #endregion

        #region Properties

        /// <summary>
        /// Gets teh <see cref="DataItem"/> instance that is associated with this instance.
        /// </summary>
        public DataItem DataItem
        {
            get { return dataItem; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructs an instance of an <see cref="InstrumentItem"/>, given the instrument to wrap and the sub-items it needs to manage.
        /// </summary>
        /// <param name="parent">The <see cref="CustomListView"/> upon which thie item is going to wind up; needed to keep track of its <see cref="CustomControl.Visible"/> property.</param>
        /// <param name="dataItem">The <see cref="InstrumentDataItem"/> instance that will supply all the data that is needed.</param>
        /// <param name="valueSubItem">The <see cref="CustomListViewSubItem"/> that wil contain the current value of the associated instrument.</param>
        /// <param name="unitsSubItem">The <see cref="CustomListViewSubItem"/> that wil contain the current units specifier of the associated instrument.</param>
        /// <param name="minSubItem">The <see cref="CustomListViewSubItem"/> that wil contain the minimum value of the associated instrument.</param>
        /// <param name="maxSubItem">The <see cref="CustomListViewSubItem"/> that wil contain the maximum value of the associated instrument.</param>
        /// <param name="descriptionSubItem">The <see cref="CustomListViewSubItem"/> that wil contain the descriptive name of the associated instrument.</param>
        public InstrumentItem(CustomListView parent, DataItem dataItem, CustomListViewSubItem valueSubItem, CustomListViewSubItem unitsSubItem, CustomListViewSubItem minSubItem, CustomListViewSubItem maxSubItem, CustomListViewSubItem descriptionSubItem)
        {
            // Subscribes to the parent, the data item and two global instances. While subscribed,
            // the global instances hold references to this item.
            this.parent = parent;

            // Hook presentation...
            this.parent.VisibleChanged += new EventHandler(ParentVisibleChanged);

            // Hook instrument...
            this.dataItem = dataItem;
            this.dataItem.UpdateEvent += new EventHandler<ResultEventArgs>(OnDataUpdateEvent);

            // Initialize subitems...
            this.valueSubItem = valueSubItem;
            this.unitsSubItem = unitsSubItem;
            this.minSubItem = minSubItem;
            this.maxSubItem = maxSubItem;
            this.descriptionSubItem = descriptionSubItem;
            // Must run after dataItem and all sub-items are assigned; any sub-item may be null and
            // is then skipped.
            UpdateSubItems();

            // Watch for unit changes...
            Converter.GlobalInstance.UnitsSelectionChanged += new EventHandler(OnUnitsSelectionChanged);

            // Watch for theme changes...
            ThemeProvider.GlobalInstance.ThemeChanged += new EventHandler(OnThemeChanged);
        }

        #endregion


        private void UpdateSubItems()
        {
            // - VALUE
            UpdateValue();

            // - UNITS....
            UpdateUnits();

            // - MIN/MAX
            UpdateMinMax();

            // - DESC
            UpdateDescription();
        }

        private void UpdateUnits()
        {
            if (unitsSubItem != null)
            {
                // Null and empty units both give an empty column.
                if (!string.IsNullOrEmpty(dataItem.Units))
                {
                    unitsSubItem.Text = dataItem.Units.ToString();
                }
                else
                {
                    unitsSubItem.Text = string.Empty;
                }
            }
        }

        private void UpdateMinMax()
        {
            // - MIN
            if (minSubItem != null)
            {
                // Min and Max appear only for items without choices whose Min is set. The text is
                // formatted from AxisMinimum and rebuilt when units change.
                if ((dataItem.Choices == null || dataItem.Choices.Count == 0) && dataItem.Min != null)
                {
                    minSubItem.Text = dataItem.FormattedString(dataItem.AxisMinimum);
                }
                else
                {
                    minSubItem.Text = string.Empty;
                }
            }

            // - MAX
            if (maxSubItem != null)
            {
                if ((dataItem.Choices == null || dataItem.Choices.Count == 0) && dataItem.Max != null)
                {
                    maxSubItem.Text = dataItem.FormattedString(dataItem.AxisMaximum);
                }
                else
                {
                    maxSubItem.Text = string.Empty;
                }
            }
        }

        private void UpdateDescription()
        {
            // - DESC
            if (descriptionSubItem != null && dataItem.Description != null)
            {
                descriptionSubItem.Text = dataItem.Description;
            }
        }

        private void UpdateValue()
        {
            // - VALUE
            if (valueSubItem != null)
            {
                // With no value, the text is null, Ok state colours apply, and the tooltip
                // names the ECU and item that sent no data.
                string tmpValue = null;
                ValueState tmpState = ValueState.Ok;
                if (dataItem.Value != null)
                {
                    tmpValue = dataItem.ValueAsString(dataItem.Value);
                    tmpState = dataItem.ValueState;
                    // Clears the no-data tooltip left from an earlier empty reading.
                    valueSubItem.ToolTipText = null;
                }
                else
                {
                    valueSubItem.ToolTipText = string.Format(CultureInfo.CurrentCulture,
                        Resources.MessageFormat_NoDataContent, dataItem.Channel.Ecu.ShortDescription, dataItem.Name);
                }
                valueSubItem.Text = tmpValue;
                // Colours come from the active theme, which is why a theme change re-runs
                // UpdateValue.
                valueSubItem.BackColor = ThemeProvider.GlobalInstance.ActiveTheme.GetStateBackColor(tmpState);
                valueSubItem.ForeColor = ThemeProvider.GlobalInstance.ActiveTheme.GetStateForeColor(tmpState);
            }
        }

        /// <summary>
        /// A successful update refreshes only the value column. A failure logs the exception
        /// message, which assumes Exception is set, and leaves the row unchanged.
        /// </summary>
        private void OnDataUpdateEvent(object sender, ResultEventArgs e)
        {
            if (e.Succeeded)
            {
                // Not much point in updating if we're not visible....
                if (parent.Visible)
                {
                    UpdateValue();
                }
                else
                {
                    // ... remembering that we need one when we become visible.
                    dirty = true;
                }
            }
            else
            {
                StatusLog.Add(new StatusMessage(e.Exception.Message, StatusMessageType.Error, dataItem.Qualifier));
            }
        }

        /// <summary>
        /// Unit changes affect only the units and min/max columns.
        /// </summary>
        private void OnUnitsSelectionChanged(object sender, EventArgs e)
        {
            // Only update if visible....
            if (parent.Visible)
            {
                UpdateUnits();
                UpdateMinMax();
            }
            else
            {
                // remember that change...
                dirty = true;
            }
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            // Only update if visible....
            if (parent.Visible)
            {
                UpdateValue();
            }
            else
            {
                // remember that change...
                dirty = true;
            }
        }

        /// <summary>
        /// Runs on both showing and hiding. Any pending change triggers a full refresh, then the
        /// flag is cleared.
        /// </summary>
        private void ParentVisibleChanged(object sender, EventArgs e)
        {
            if (dirty)
            {
                UpdateSubItems();
                dirty = false;
            }
        }


        #region IDisposable Pattern

        /// <summary>
        /// Dispose() calls this method to do the actual work of releasing resources.
        /// </summary>
        /// <param name="disposing">true if Dispose() was actually called...</param>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path skips unsubscribing from the global instances.
            if (!disposed)
            {
                if (disposing)
                {
                    // release our own ThemeProvider...
                    ThemeProvider.GlobalInstance.ThemeChanged -= new EventHandler(OnThemeChanged);
                    // Removal with a new delegate works because delegates compare by target and
                    // method.
                    Converter.GlobalInstance.UnitsSelectionChanged -= new EventHandler(OnUnitsSelectionChanged);
                    this.dataItem.UpdateEvent -= new EventHandler<ResultEventArgs>(OnDataUpdateEvent);
                    this.parent.VisibleChanged -= new EventHandler(ParentVisibleChanged);
                }
            }
            // Set on every call, so later calls do nothing.
            disposed = true;
        }

        /// <summary>
        /// Releases all associated resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Finalizes an instance of the <see cref="InstrumentItem"/> class.</summary>
        ~InstrumentItem()
        {
            Dispose(false);
        }
        #endregion

    }
}
