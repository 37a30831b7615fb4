/*
 * Shows readiness values as rows of labels, one row for each active channel whose fault codes
 * support snapshots. Each row holds a label for every readiness fake-instrument qualifier whose
 * name starts with "Readiness" and contains the channel's ECU name. The control follows the global
 * manager's active-channel collection. It rebuilds every row when the collection is replaced, adds
 * a row on a successful connect and removes it on a disconnect. Each item's update event adds,
 * refreshes or removes its label depending on whether its value state is meaningful, meaning
 * neither Default nor NotSupported. Rows are found by the name "panel" plus the ECU name and
 * labels by "label" plus the qualifier name. Labels are laid out in equal widths across the parent
 * whenever the theme, the parent's size or a row's content changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using EvroRia.Extensions.FakeInstruments;
using EvroRia.Windows.Forms.Themed;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class ReadinessControl : UserControl
    {
        #region Fields

        private IContainer components;
        private ChannelBaseCollection activeChannels;
        /// <summary>
        /// Holds every readiness item created for a channel, including items that have no label
        /// yet, so RemoveChannel can detach their update handlers.
        /// </summary>
        private Dictionary<Channel, List<DataItem>> readinessDataItems = new Dictionary<Channel, List<DataItem>>();

        #endregion


        #region Properties

        /// <summary>
        /// Yields the items tagged on the labels of each row, in control order. Items that are held
        /// but not shown because their state is Default or NotSupported are not included.
        /// </summary>
        public IEnumerable<DataItem> DisplayedReadinessDataItems
        {
            get
            {
                return
                (
                    from c in
                    (
                        from panel in Controls.OfType<Panel>()
                        from label in panel.Controls.OfType<ScalingLabel>()
                        select new { panel, label }
                    )
                    select new { c, dataItem = c.label.Tag as DataItem } into c
                    where c.dataItem != null
                    select c.dataItem
                );
            }
        }

        private static ThemeDefinition ActiveTheme
        {
            get
            {
                return ThemeProvider.GlobalInstance.ActiveTheme;
            }
        }

        #endregion


        #region Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The global provider keeps a reference to this control through the handler, so it
                // must be detached on disposal; so does the global manager.
                ThemeProvider.GlobalInstance.ThemeChanged -= ThemeChanged;
                SapiManager.GlobalInstance.ActiveChannelsChanged -= GlobalInstance_ActiveChannelsChanged;

                // Only the collection's own events are detached here, and the reference is cleared
                // afterwards.
                if (activeChannels != null)
                {
                    activeChannels.ConnectCompleteEvent -= activeChannels_ConnectCompleteEvent;
                    activeChannels.DisconnectCompleteEvent -= activeChannels_DisconnectCompleteEvent;
                    activeChannels = null;
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReadinessControl));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ReadinessControl";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The control subscribes to channel changes before InitializeComponent runs, but no rows
        /// are built until OnLoad or the first change event calls UpdateActiveChannels.
        /// </summary>
        public ReadinessControl()
        {
            SapiManager.GlobalInstance.ActiveChannelsChanged += GlobalInstance_ActiveChannelsChanged;

            InitializeComponent();

            ThemeProvider.GlobalInstance.ThemeChanged += ThemeChanged;
        }

        /// <summary>
        /// The loop casts each direct child to Panel, which relies on AddChannel being the only
        /// code that adds children.
        /// </summary>
        private void ThemeChanged(object sender, EventArgs e)
        {
            foreach (Panel panel in Controls)
            {
                RescaleReadinessLabels(panel);
            }
        }

        private void GlobalInstance_ActiveChannelsChanged(object sender, EventArgs e)
        {
            UpdateActiveChannels();
        }

        protected override void OnLoad(EventArgs e)
        {
            UpdateActiveChannels();

            base.OnLoad(e);
        }

        /// <summary>
        /// The old collection is unhooked and its rows are removed before the current one is taken.
        /// Without this step a replaced collection would leave stale rows and handlers behind, and
        /// the channels of the new collection would gain a second row.
        /// </summary>
        private void UpdateActiveChannels()
        {
            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent -= activeChannels_ConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent -= activeChannels_DisconnectCompleteEvent;

                foreach (var channel in activeChannels)
                {
                    RemoveChannel(channel);
                }
            }

            // Note that this may be null because the active channels
            // gets set when the PanelManager goes through it's
            // initialization processes
            activeChannels = SapiManager.GlobalInstance.ActiveChannels;
            if (activeChannels != null)
            {
                activeChannels.ConnectCompleteEvent += activeChannels_ConnectCompleteEvent;
                activeChannels.DisconnectCompleteEvent += activeChannels_DisconnectCompleteEvent;

                foreach (var channel in activeChannels)
                {
                    AddChannel(channel);
                }
            }
        }

        private void activeChannels_DisconnectCompleteEvent(object sender, EventArgs e)
        {
            RemoveChannel(sender as Channel);
        }

        /// <summary>
        /// Events that arrive after disposal are ignored, and a connect that failed adds no row.
        /// </summary>
        private void activeChannels_ConnectCompleteEvent(object sender, ResultEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }

            var channel = sender as Channel;
            if (channel != null)
            {
                if (e.Succeeded)
                {
                    AddChannel(channel);
                }
            }
        }

        /// <summary>
        /// Returns the text after the first ": " in the item's name, or an empty string when the
        /// name is empty or has no such separator. For example, "A: B" gives "B", and "A: " gives
        /// an empty string.
        /// </summary>
        public static string GetReadinessItemShortName(DataItem item)
        {
            string text = item.Name;

            if (!string.IsNullOrEmpty(text) && text.Contains(": "))
            {
                return text.Substring(text.IndexOf(": ", StringComparison.Ordinal) + 2);
            }

            return string.Empty;
        }

        private void AddChannel(Channel channel)
        {
            // A channel without snapshot support gets neither a row nor any items, and
            // RemoveChannel applies the same check.
            if (channel.FaultCodes.SupportsSnapshot)
            {
                // Suspend all layout logic
                SuspendLayout();

                var panel = new Panel();
                panel.SuspendLayout();
                panel.Dock = DockStyle.Top;
                panel.Name = "panel" + channel.Ecu.Name;
                // The row starts with a height of zero and only gets its height from
                // RescaleReadinessLabels, so a row without labels takes up no space.
                panel.Height = 0;

                foreach (var qualifier in FakeInstrumentManager.GlobalInstance.FakeInstrumentQualifiers)
                {
                    // The prefix test ignores case, but the ECU name test is a case-sensitive
                    // substring match. An ECU name that appears inside another qualifier's name
                    // therefore matches that qualifier too.
                    if (qualifier.Name.StartsWith("Readiness", StringComparison.OrdinalIgnoreCase)
                        && qualifier.Name.Contains(channel.Ecu.Name))
                    {
                        var readinessItem = DataItem.Create(qualifier, activeChannels);
                        if (readinessItem != null)
                        {
                            if (!readinessDataItems.ContainsKey(channel))
                            {
                                readinessDataItems.Add(channel, new List<DataItem>());
                            }

                            // The item is subscribed and stored even when it gets no label, so a
                            // later valid value can add the label through
                            // readinessItem_UpdateEvent.
                            readinessItem.UpdateEvent += readinessItem_UpdateEvent;
                            readinessDataItems[channel].Add(readinessItem);

                            if (readinessItem.ValueState != ValueState.Default && readinessItem.ValueState != ValueState.NotSupported)
                            {
                                AddReadinessLabel(readinessItem, panel);
                            }
                        }
                    }
                }

                RescaleReadinessLabels(panel);

                panel.ResumeLayout();

                Controls.Add(panel);

                // Resume layout logic
                ResumeLayout();
            }
        }

        /// <summary>
        /// The row is removed by its name key, the update handler of each of the channel's items is
        /// detached and the channel's item list is dropped.
        /// </summary>
        private void RemoveChannel(Channel channel)
        {
            if (channel.FaultCodes.SupportsSnapshot)
            {
                if (Controls.ContainsKey("panel" + channel.Ecu.Name))
                {
                    Controls.RemoveByKey("panel" + channel.Ecu.Name);
                }

                if (readinessDataItems.ContainsKey(channel))
                {
                    foreach (var readinessItem in readinessDataItems[channel])
                    {
                        readinessItem.UpdateEvent -= readinessItem_UpdateEvent;
                    }

                    readinessDataItems.Remove(channel);
                }
            }
        }

        /// <summary>
        /// The label's name is the key the update handler uses to find it again. Its Tag carries
        /// the item for UpdateReadinessValue and DisplayedReadinessDataItems.
        /// </summary>
        private static void AddReadinessLabel(DataItem readinessItem, Panel panel)
        {
            var label = new ScalingLabel();
            label.Name = "label" + readinessItem.Qualifier.Name;
            label.Text = GetReadinessItemShortName(readinessItem);
            label.FontGroup = "internal_readiness";
            label.Alignment = StringAlignment.Center;
            label.Tag = readinessItem;
            label.Margin = new Padding(0);

            UpdateReadinessValue(label);

            panel.Controls.Add(label);
        }

        private static void UpdateReadinessValue(ScalingLabel label)
        {
            DataItem readinessItem = label.Tag as DataItem;

            label.RepresentedState = readinessItem.ValueState;
            // The tooltip combines the short name, the channel's ECU name and the value text, and
            // uses the invariant culture.
            label.ToolTipText = string.Format(CultureInfo.InvariantCulture, "{0} ({1}) - {2}", label.Text, readinessItem.Channel.Ecu.Name, readinessItem.Value.ToString());
        }

        private void RescaleReadinessLabels(Panel panel)
        {
            // An empty row keeps its current height, and the division by the label count is
            // skipped. So does a row of a control without a parent yet: its load lays the rows out
            // again.
            if (panel.Controls.Count > 0 && Parent != null)
            {
                // Labels shouldn't get wider as they get further down cause
                // that would be ugly shit.
                int itemWidth = Parent.Size.Width / panel.Controls.Count;

                // let's make them all aligned 50% above, 50% below text height
                int itemHeight = (int)(ActiveTheme.Font.Height * 1.5);

                // X-Coordinate where the item should be positioned
                int x = 0;

                // The width is an integer division of the parent's width. For example, a width of
                // 900 with 4 labels gives 225 each at x = 0, 225, 450 and 675, while 1000 with 3
                // labels gives 333 and leaves 1 pixel unused. A font height of 14 gives a label
                // height of 21.
                foreach (ScalingLabel label in panel.Controls)
                {
                    label.Location = new Point(x, 0);
                    label.Size = new Size(itemWidth, itemHeight);
                    x += itemWidth;
                }

                panel.Height = itemHeight;
            }
        }

        /// <summary>
        /// A label that exists is refreshed when the state is meaningful, or removed, disposed and
        /// the row re-laid out when it is not. A missing label is added when the state becomes
        /// meaningful. Updates for an item whose channel has no row are ignored.
        /// </summary>
        private void readinessItem_UpdateEvent(object sender, ResultEventArgs e)
        {
            DataItem readinessItem = sender as DataItem;

            bool hasValidInformation = readinessItem.ValueState != ValueState.Default && readinessItem.ValueState != ValueState.NotSupported;

            var panel = Controls["panel" + readinessItem.Channel.Ecu.Name] as Panel;
            if (panel != null)
            {
                var label = panel.Controls["label" + readinessItem.Qualifier.Name] as ScalingLabel;

                // Is already part of the UI
                if (label != null)
                {
                    if (hasValidInformation)
                    {
                        UpdateReadinessValue(label);
                    }
                    else
                    {
                        panel.Controls.Remove(label);
                        label.Dispose();
                        RescaleReadinessLabels(panel);
                    }
                }

                // Is not yet part of the UI
                else
                {
                    if (hasValidInformation)
                    {
                        AddReadinessLabel(readinessItem, panel);
                        RescaleReadinessLabels(panel);
                    }
                }
            }
        }

        /// <summary>
        /// Parent must be set when the control is created, since its SizeChanged event is
        /// subscribed here.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // Redraw panel if the parent changes size
            Parent.SizeChanged += Parent_SizeChanged;
        }

        /// <summary>
        /// Each resize divides the new parent width again among the labels of each row.
        /// </summary>
        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            foreach (Panel panel in Controls)
            {
                RescaleReadinessLabels(panel);
            }
        }

        #endregion

    }
}
