/*
 * Shows the input/output items configured in IOItemInformationCollection for every online channel
 * in SapiManager's active channel set, and lets the user switch the selected item on or off, set
 * it to a percentage, or stop it, for a chosen number of seconds. OnLoad subscribes to
 * ActiveChannelsChanged, and SetActiveChannels then hooks connect, disconnect, init,
 * communications-state and parameter read/write events on each channel and asks every configured
 * item to acquire that channel's services. Each of those events ends in BuildList, which regroups
 * the rows and is deferred through the dirty flag while the control is hidden. Selecting a row
 * runs SetupControls, which shows the analog or digital tab and seeds percent. UpdateControls then
 * copies the percent and duration fields into the text boxes and track bars and decides which
 * controls are enabled, while the text boxes and track bars write back into those fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using EvroRia.Common;
using EvroRia.Collections;
using EvroRia.Windows.Forms;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// Besides its own logic, the class re-declares many inherited properties with new so that it
    /// can attach designer attributes to them.
    /// </summary>
    public class InputOutputControl : UserControl
    {
        /// <summary>
        /// Holds the designer-supplied configuration. BuildList matches each entry to a channel by
        /// ECU name, and each entry acquires and clears its services per channel through
        /// AcquireServices and ClearServices.
        /// </summary>
        private Collection<IOItemInformation> ioItemInformationCollection = new Collection<IOItemInformation>();
        /// <summary>
        /// Only SetActiveChannels replaces this field, and it unhooks every event on the old
        /// collection and its channels before storing the new one.
        /// </summary>
        private ChannelBaseCollection activeChannels;
        /// <summary>
        /// The write target for the On, Off, Set and Stop buttons. When it is null, those handlers
        /// do nothing and UpdateControls disables them. It is cleared when the list selection
        /// empties or when its write service's channel goes offline.
        /// </summary>
        private InputOutputItem selectedInputOutputItem;
        /// <summary>
        /// Nothing in this class changes it, so every group row is expanded after each rebuild.
        /// </summary>
        private bool initialGroupItemState = true;

        /// <summary>
        /// The analog level kept within the percent track bar's 0 to 100 range whenever it is typed
        /// in. Typed values keep one decimal, but the track bar receives the truncated integer.
        /// </summary>
        private double percent;
        /// <summary>
        /// The activation length in seconds. It starts at 60, is clamped down by UpdateMaxDuration,
        /// and cannot go below the track bar minimum of 1 when typed.
        /// </summary>
        private double duration;
        /// <summary>
        /// Set when BuildList is skipped because the control is hidden, and consumed by
        /// OnVisibleChanged.
        /// </summary>
        private bool dirty;

        private ListViewEx inputOutputList;
        private ColumnHeader ioItemColumn;
        private TabControl activationTabControl;
        private TabPage digitalTabPage;
        private TabPage analogTabPage;
        private Button offButton;
        private Button onButton;
        private TrackBar percentTrackBar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private Button analogSetTo;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private ColumnHeader statusColumn;
        private Button stopButton;
        private ColumnHeader actualColumn;
        private ColumnHeader commandedColumn;
        private ColumnHeader unitsColumn;
        private TrackBar durationTrackBar;
        private System.Windows.Forms.Label secondsLabel;
        private System.Windows.Forms.Label durationLabel;
        private DecimalTextBox percentTextBox;
        private DecimalTextBox durationTextBox;

        /// <summary>
        /// The minimum of 1 has to be in place before the text box bounds are copied from the track
        /// bar. UpdateMaxDuration lowers the designer's 3600-second maximum to maxDurationSeconds,
        /// and the DecimalTextBox bounds, which the designer left at 0, are taken from the track
        /// bars so that both inputs share one range.
        /// </summary>
        public InputOutputControl()
        {
            InitializeComponent();

            durationTrackBar.Minimum = 1;
            duration = 60;

            UpdateMaxDuration(maxDurationSeconds);

            this.durationTextBox.MinimumValue = durationTrackBar.Minimum;
            this.percentTextBox.MinimumValue = percentTrackBar.Minimum;
            this.percentTextBox.MaximumValue = percentTrackBar.Maximum;

            // Gives the duration box an empty context menu in place of whatever menu it would
            // otherwise show.
            this.durationTextBox.ContextMenu = new ContextMenu();
        }

        /// <summary>
        /// Clamps duration before changing the bar so the stored value never exceeds the new
        /// maximum. For example, with duration 60 and max 30, duration becomes 30. A larger max
        /// later does not raise duration again.
        /// </summary>
        private void UpdateMaxDuration(int max)
        {
            if (duration > max)
            {
                duration = max;
            }

            durationTrackBar.Maximum = max;
            this.durationTextBox.MaximumValue = durationTrackBar.Maximum;
        }

        /// <summary>
        /// The getter formats with the current culture, so 42.5 reads as "42.5" or "42,5" depending
        /// on the locale. The setter clamps and rounds through ParseTrackBarInput against the
        /// percent track bar.
        /// </summary>
        private string PercentText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}", percent);
            }
            set
            {
                percent = ParseTrackBarInput(value, percentTrackBar);
            }
        }

        /// <summary>
        /// Same pattern as PercentText, but it uses the duration track bar, whose maximum changes
        /// with the selected item.
        /// </summary>
        private string DurationText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}", duration);
            }
            set
            {
                duration = ParseTrackBarInput(value, durationTrackBar);
            }
        }

        /// <summary>
        /// Converts typed text into a value inside the track bar's range. Text that does not parse,
        /// NaN and infinity all map to the maximum rather than the minimum. For example, with
        /// 0..100, "150" gives 100, an empty string gives 100, and " 12.34 " gives 12.3.
        /// </summary>
        private static double ParseTrackBarInput(string value, TrackBar trackBarControl)
        {
            double input = 0.0;

            double minimum = (double)trackBarControl.Minimum;
            double maximum = (double)trackBarControl.Maximum;

            // Only a decimal point and surrounding white space are allowed, so a leading minus
            // sign or a thousands separator makes the parse fail, and "-5" therefore yields the
            // maximum.
            if (!double.TryParse(value, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.CurrentCulture.NumberFormat, out input) ||
                double.IsNaN(input) || double.IsInfinity(input))
            {
                input = maximum;
            }
            else if (input > maximum)
            {
                input = maximum;
            }
            else if (input < minimum)
            {
                input = minimum;
            }

            // Keeps one decimal place. Even so, DurationScroll and TrackbarScroll later truncate
            // the value to an integer for the bars.
            return Math.Round(input, 1);
        }

        /// <summary>
        /// Read-only, so the designer fills the existing collection through Content serialization
        /// instead of assigning a new one.
        /// </summary>
        [Description("Qualifiers and Configuration Information for Input Output Items")]
        [Category("Content")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Collection<IOItemInformation> IOItemInformationCollection
        {
            get
            {
                return ioItemInformationCollection;
            }
        }

        /// <summary>
        /// Integer view of duration for the track bar. The getter truncates, so 12.9 seconds shows
        /// as 12.
        /// </summary>
        private int DurationScroll
        {
            get
            {
                return (int)duration;
            }
            set
            {
                duration = value;
            }
        }

        /// <summary>
        /// Integer view of percent for the track bar. The getter truncates, so 42.7 becomes 42.
        /// </summary>
        private int TrackbarScroll
        {
            get
            {
                return (int)percent;
            }
            set
            {
                percent = value;
            }
        }

        /// <summary>
        /// Takes the bar's integer position as the new percent and resyncs the text box and button
        /// states.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            TrackbarScroll = percentTrackBar.Value;
            UpdateControls();
        }
        /// <summary>
        /// The single place where the fields are pushed into the controls and enablement is
        /// decided. Every input handler and SetupControls ends here.
        /// </summary>
        private void UpdateControls()
        {
            bool selectedItem = (selectedInputOutputItem != null);

            percentTextBox.Text = PercentText;
            // The bar receives truncated percent, which means the Set button later writes this
            // integer rather than any decimal that was typed.
            percentTrackBar.Value = TrackbarScroll;

            // Duration controls apply only when an item is selected and that item reports
            // DoesDuration. Otherwise they are disabled, and duration keeps whatever value it
            // already had.
            bool showDuration = ((selectedItem) && (selectedInputOutputItem.IOItemInformation.DoesDuration));

            if (showDuration)
            {
                // Applying the item's maximum before duration is displayed lets the text box and
                // bar show the clamped value. If MaxDuration is 0, duration is clamped to 0.
                UpdateMaxDuration(selectedInputOutputItem.IOItemInformation.MaxDuration);
            }

            durationTextBox.Text = DurationText;
            durationTrackBar.Value = DurationScroll;

            // Duration is 0 only after an item maximum of 0 has clamped it, because typed and
            // scrolled values stay at or above the minimum of 1.
            bool locked = (duration == 0);

            // The buttons need a selection. For an item that uses duration, they also need a
            // nonzero duration; for example, a DoesDuration item with MaxDuration 0 gets disabled
            // buttons.
            bool enableButtons = ((selectedItem) && ((((showDuration) && (!locked))) || (!showDuration)));

            durationTextBox.Enabled = showDuration;
            durationTrackBar.Enabled = showDuration;
            durationLabel.Enabled = showDuration;
            secondsLabel.Enabled = showDuration;



            percentTextBox.Enabled = enableButtons;
            offButton.Enabled = enableButtons;
            onButton.Enabled = enableButtons;
            percentTrackBar.Enabled = enableButtons;
            analogSetTo.Enabled = enableButtons;
        }

        /// <summary>
        /// Subscribes at load rather than in the constructor. Dispose removes the same handler and
        /// releases the channels.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            SapiManager.GlobalInstance.ActiveChannelsChanged += new EventHandler(GlobalInstance_ActiveChannelsChanged);
            UpdateActiveChannels();
            UpdateControls();
        }

        /// <summary>
        /// Rebuilds every row from the current channels and their parameter values. It is called
        /// after channel changes, connects, disconnects, init completion and successful parameter
        /// reads or writes.
        /// </summary>
        private void BuildList()
        {
            // Don't update list if disposed
            if (this.IsDisposed)
            {
                return;
            }

            // Don't bother updating the list if it's not visible
            if (!Visible)
            {
                // Deferring the rebuild avoids reading the ECU parameters while nothing is shown.
                // OnVisibleChanged performs the rebuild later.
                dirty = true;
                return;
            }

            inputOutputList.BeginUpdate();
            inputOutputList.Items.Clear();

            if (activeChannels != null)
            {
                foreach (Channel channel in activeChannels)
                {
                    // A new collection is created for each channel, so a group name shared by two
                    // channels appears as two separate group rows.
                    GroupCollection groupCollection = new GroupCollection();

                    // Channels that are offline, have no connection resource or have a
                    // communications state of None contribute no rows.
                    if ((channel.ConnectionResource != null) &&
                        (channel.Online) &&
                        (channel.CommunicationsState != CommunicationsState.None))
                    {
                        foreach (IOItemInformation ioItemInformation in ioItemInformationCollection)
                        {
                            // An item is listed only on the channel whose ECU name matches its Ecu
                            // and only when HaveAllRequired is true.
                            if ((ioItemInformation.Ecu == channel.Ecu.Name) &&
                                (ioItemInformation.HaveAllRequired))
                            {
                                ServiceInputValue serviceInputValue = ioItemInformation.WriteServiceAddressInput;

                                // Each choice of the write-service address input becomes one row.
                                // An item with no choices produces no rows.
                                if ((serviceInputValue != null) &&
                                    (serviceInputValue.Choices != null) &&
                                    (serviceInputValue.Choices.Count > 0))
                                {
                                    foreach (Choice choice in serviceInputValue.Choices)
                                    {
                                        // When the item has an "All" choice, that choice is left
                                        // out of the rows.
                                        if ((!ioItemInformation.HasAllChoice) ||
                                            (choice.Index != 0)) // "All" choice has index 0
                                        {
                                            string value = string.Empty;
                                            string parameterName = string.Empty;

                                            // Finds the first mapping whose RawValue equals the
                                            // choice's raw value, parsed as an invariant-culture
                                            // integer. A raw value that is not an integer makes
                                            // int.Parse throw.
                                            foreach (IOItemParameterMapping ioItemParameterMapping in ioItemInformation.RawValueToParameterCollection)
                                            {
                                                if (ioItemParameterMapping.RawValue == int.Parse(choice.RawValue.ToString(), CultureInfo.InvariantCulture))
                                                {
                                                    parameterName = ioItemParameterMapping.ParameterName;
                                                    break;
                                                }
                                            }

                                            if (!string.IsNullOrEmpty(parameterName))
                                            {
                                                // The mapped name is looked up on this channel. If
                                                // it is missing, the row is still created with an
                                                // empty value.
                                                Parameter parameter = channel.Parameters[parameterName];

                                                if (parameter != null)
                                                {
                                                    // If the parameter currently equals its first
                                                    // choice, no row is created for this choice.
                                                    if (parameter.Value == parameter.Choices[0] as Choice)
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        if (parameter.Channel.Online)
                                                        {
                                                            // A parameter that has not yet been read is fetched
                                                            // by reading its whole group from the ECU while the
                                                            // channel is online, so the value column is not
                                                            // empty on first display.
                                                            if (!parameter.HasBeenReadFromEcu)
                                                            {
                                                                try
                                                                {
                                                                    parameter.Channel.Parameters.ReadGroup(parameter.GroupQualifier, true, true);
                                                                }
                                                                catch (CaesarException)
                                                                {
                                                                    // A failed read leaves the choice loop, so this
                                                                    // choice and every remaining choice of the same item
                                                                    // get no row on this pass.
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        if (parameter.Value == null)
                                                        {
                                                            value = string.Empty;
                                                        }
                                                        else
                                                        {
                                                            value = parameter.Value.ToString();
                                                        }
                                                    }
                                                }
                                            }

                                            // The value is empty when there is no mapping, no
                                            // parameter, or a null parameter value.
                                            InputOutputItem inputOutputItem = new InputOutputItem(inputOutputList, ioItemInformation, choice, value);

                                            groupCollection.Add(ioItemInformation.Group, inputOutputItem);
                                        } // if
                                    } // foreach
                                } // if
                            } // if
                        } // foreach

                        // Each group gets a bold header row with the Control background, and its
                        // InputOutputItem rows are added as children.
                        foreach (Group group in groupCollection)
                        {
                            ListViewExGroupItem groupItem = new ListViewExGroupItem(group.Name);

                            groupItem.Font = new Font(groupItem.Font.FontFamily, groupItem.Font.Size, FontStyle.Bold);
                            groupItem.BackColor = SystemColors.Control;

                            foreach (InputOutputItem item in group.Items)
                            {
                                groupItem.Add(item);
                            }

                            inputOutputList.Items.Add(groupItem);

                            if (initialGroupItemState)
                            {
                                groupItem.Expand();
                            }
                            else
                            {
                                groupItem.Collapse();
                            }
                        }
                    }
                }

                inputOutputList.EndUpdate();

                // Select the first item in the list
                if ((inputOutputList.Items.Count > 0) && (inputOutputList.SelectedIndices.Count == 0))
                {
                    inputOutputList.Items[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// Serves both the read-complete and write-complete events. Only successful results rebuild
        /// the list, which refreshes the value column.
        /// </summary>
        private void ParametersReadWriteCompleteEvent(object sender, ResultEventArgs e)
        {
            if (e.Succeeded)
            {
                BuildList();
            }
        }

        /// <summary>
        /// Lets each configured item attach to the channel. AddChannel calls it once the channel's
        /// events are hooked.
        /// </summary>
        private void AcquireServices(Channel channel)
        {
            foreach (IOItemInformation ioItemInformation in ioItemInformationCollection)
            {
                ioItemInformation.AcquireServices(channel);
            }
        }

        /// <summary>
        /// Counterpart of AcquireServices, called from RemoveChannel as a channel is unhooked.
        /// </summary>
        private void ClearServices(Channel channel)
        {
            foreach (IOItemInformation ioItemInformation in ioItemInformationCollection)
            {
                ioItemInformation.ClearServices(channel);
            }
        }

        private void GlobalInstance_ActiveChannelsChanged(object sender, EventArgs e)
        {
            UpdateActiveChannels();
        }

        private void UpdateActiveChannels()
        {
            SetActiveChannels(SapiManager.GlobalInstance.ActiveChannels);
        }

        /// <summary>
        /// The order matters: the old collection and each of its channels are unhooked and their
        /// services cleared before the field is replaced. Then the new set is hooked and the list
        /// rebuilt. Passing null, as Dispose does, only performs the unhooking and leaves an empty
        /// list.
        /// </summary>
        private void SetActiveChannels(SapiLayer1.ChannelBaseCollection activeChannels)
        {
            if (this.activeChannels != null)
            {
                // Removing a freshly created delegate works because delegates compare equal when
                // they have the same target and method.
                this.activeChannels.ConnectCompleteEvent -= new SapiLayer1.ConnectCompleteEventHandler(OnConnectCompleteEvent);
                this.activeChannels.DisconnectCompleteEvent -= new SapiLayer1.DisconnectCompleteEventHandler(OnDisconnectCompleteEvent);

                foreach (Channel channel in this.activeChannels)
                {
                    RemoveChannel(channel);
                }
            }

            this.activeChannels = activeChannels;

            if (this.activeChannels != null)
            {
                this.activeChannels.ConnectCompleteEvent += new ConnectCompleteEventHandler(OnConnectCompleteEvent);
                this.activeChannels.DisconnectCompleteEvent += new DisconnectCompleteEventHandler(OnDisconnectCompleteEvent);

                foreach (Channel channel in this.activeChannels)
                {
                    AddChannel(channel);
                }
            }

            BuildList();
        }

        /// <summary>
        /// Subscribes to the channel's events and then acquires services. RemoveChannel must undo
        /// exactly these four subscriptions.
        /// </summary>
        private void AddChannel(Channel channel)
        {
            channel.InitCompleteEvent += OnChannelInitCompleteEvent;
            channel.CommunicationsStateUpdateEvent += OnChannelCommunicationsStateUpdateEvent;
            channel.Parameters.ParametersReadCompleteEvent += ParametersReadWriteCompleteEvent;
            channel.Parameters.ParametersWriteCompleteEvent += ParametersReadWriteCompleteEvent;

            AcquireServices(channel);
        }

        private void RemoveChannel(Channel channel)
        {
            channel.InitCompleteEvent -= OnChannelInitCompleteEvent;
            channel.CommunicationsStateUpdateEvent -= OnChannelCommunicationsStateUpdateEvent;
            channel.Parameters.ParametersReadCompleteEvent -= ParametersReadWriteCompleteEvent;
            channel.Parameters.ParametersWriteCompleteEvent -= ParametersReadWriteCompleteEvent;

            ClearServices(channel);
        }

        private void OnChannelInitCompleteEvent(object sender, EventArgs e)
        {
            BuildList();
        }

        /// <summary>
        /// Only the first selected row is used. If that row is not an InputOutputItem, the as-cast
        /// yields null and SetupControls hides both tab pages. Focus is returned to the list
        /// afterwards.
        /// </summary>
        private void activationPossibilitiesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (inputOutputList.SelectedItems.Count > 0)
            {
                selectedInputOutputItem = inputOutputList.SelectedItems[0] as InputOutputItem;

                SetupControls();

                inputOutputList.Focus();
            }
            else
            {
                selectedInputOutputItem = null;
            }
        }

        /// <summary>
        /// Default duration cap of 60 seconds applied by the constructor. Items that use duration
        /// replace it with their own MaxDuration in UpdateControls.
        /// </summary>
        private static int maxDurationSeconds = 60;

        /// <summary>
        /// Both pages are removed first so that only the page matching the selected item remains.
        /// The tab control is empty when nothing is selected.
        /// </summary>
        private void SetupControls()
        {
            activationTabControl.TabPages.Remove(analogTabPage);
            activationTabControl.TabPages.Remove(digitalTabPage);

            if (selectedInputOutputItem != null)
            {
                bool isAnalog = selectedInputOutputItem.IOItemInformation.IsAnalog;

                activationTabControl.TabPages.Add(isAnalog ? analogTabPage : digitalTabPage);

                // For analog items, percent starts from the value last read when that value
                // converts to an int, and at 50 when nothing has been read. A value that cannot be
                // converted leaves percent unchanged.
                if (isAnalog)
                {
                    if (selectedInputOutputItem.ValueRead != null)
                    {
                        TypeConverter typeConverter = TypeDescriptor.GetConverter(selectedInputOutputItem.ValueRead);
                        if (typeConverter.CanConvertTo(typeof(int)))
                        {
                            percent = ((int)typeConverter.ConvertTo(selectedInputOutputItem.ValueRead, typeof(int)));
                        }
                    }
                    else
                    {
                        percent = 50;
                    }
                }
                else
                {
                    // The captions come from choices 0 and 1 of the write service's second input
                    // value. The Off button then writes false and the On button writes true.
                    offButton.Text = selectedInputOutputItem.IOItemInformation.WriteService.InputValues[1].Choices[0].Name;
                    onButton.Text = selectedInputOutputItem.IOItemInformation.WriteService.InputValues[1].Choices[1].Name;
                }
            }

            UpdateControls();
        }

        private void onButton_Click(object sender, EventArgs e)
        {
            if (selectedInputOutputItem != null)
            {
                // Writes the "on" state for the current duration in seconds. The duration is
                // passed even when the item does not use it.
                selectedInputOutputItem.WriteTo(true, duration);
            }
        }

        private void offButton_Click(object sender, EventArgs e)
        {
            if (selectedInputOutputItem != null)
            {
                selectedInputOutputItem.WriteTo(false, duration);
            }
        }

        /// <summary>
        /// Uses the track bar's integer position, so a typed 42.7 percent is sent as 42.
        /// </summary>
        private void analogSetTo_Click(object sender, EventArgs e)
        {
            if (selectedInputOutputItem != null)
            {
                selectedInputOutputItem.WriteTo((float)percentTrackBar.Value, duration);
            }
        }

        /// <summary>
        /// Resyncs the controls once the user releases the percent bar.
        /// </summary>
        private void trackBar1_MouseUp(object sender, MouseEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Connect events can arrive after the control is disposed, so they are ignored then. A
        /// successful connect hooks the channel and rebuilds the list.
        /// </summary>
        private void OnConnectCompleteEvent(object sender, SapiLayer1.ResultEventArgs e)
        {
            // Dont update if disposed
            if (this.IsDisposed)
            {
                return;
            }

            Channel channel = sender as Channel;

            if ((channel != null) &&
                (e.Succeeded))
            {
                AddChannel(channel);
                BuildList();
            }
        }

        /// <summary>
        /// When the channel behind the selected item goes offline, the selection is dropped so that
        /// the button handlers stop writing to it. The controls themselves are not refreshed here.
        /// </summary>
        private void OnChannelCommunicationsStateUpdateEvent(object sender, CommunicationsStateEventArgs e)
        {
            if ((selectedInputOutputItem != null) &&
                (selectedInputOutputItem.IOItemInformation.WriteService.Channel == sender) &&
                (!selectedInputOutputItem.IOItemInformation.WriteService.Channel.Online))
            {
                selectedInputOutputItem = null;
            }
        }

        /// <summary>
        /// Unhooks and clears the disconnected channel before rebuilding. BuildList also skips
        /// channels that are offline.
        /// </summary>
        private void OnDisconnectCompleteEvent(object sender, EventArgs e)
        {
            // Don't update if disposed
            if (this.IsDisposed)
            {
                return;
            }

            Channel channel = sender as Channel;

            if (channel != null)
            {
                RemoveChannel(channel);

                BuildList();
            }
        }

        /// <summary>
        /// Asks the selected item to end its activation. Nothing happens when no item is selected.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e)
        {
            if (selectedInputOutputItem != null)
            {
                selectedInputOutputItem.Stop();
            }
        }

        /// <summary>
        /// Takes the bar's integer position as the duration in seconds and resyncs the controls.
        /// </summary>
        private void durationTrackBar_Scroll(object sender, EventArgs e)
        {
            DurationScroll = durationTrackBar.Value;
            UpdateControls();
        }

        /// <summary>
        /// If BuildList was skipped while hidden, the list is rebuilt here before the base raises
        /// VisibleChanged. Clearing dirty first lets BuildList set it again if the control is still
        /// hidden.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            // Rebuild the list if it changed while hidden
            if (dirty)
            {
                dirty = false;
                BuildList();
            }

            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Leaving the box commits the typed duration, the same as pressing Enter.
        /// </summary>
        private void OnDurationTextBox_Leave(object sender, EventArgs e)
        {
            SetDuration();
        }

        /// <summary>
        /// Enter commits the typed text. Escape discards it by showing the current duration again
        /// without changing it.
        /// </summary>
        private void OnDurationTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Return))
            {
                SetDuration();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                durationTextBox.Text = DurationText;
            }
        }

        /// <summary>
        /// Empty text keeps the previous duration. Other text is clamped to the current bar range
        /// and rounded to one decimal.
        /// </summary>
        private void SetDuration()
        {
            if (!string.IsNullOrEmpty(durationTextBox.Text))
            {
                DurationText = durationTextBox.Text;
            }

            UpdateControls();
        }

        private void OnPercentBox_Leave(object sender, EventArgs e)
        {
            SetPercent();
        }

        /// <summary>
        /// Enter commits the typed percent, and Escape restores the text from the current percent.
        /// </summary>
        private void OnPercentBoxKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Enter) || (e.KeyCode == Keys.Return))
            {
                SetPercent();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                percentTextBox.Text = PercentText;
            }
        }

        /// <summary>
        /// Unlike SetDuration, empty text is not skipped here. It fails to parse, so clearing the
        /// box and committing sets percent to 100.
        /// </summary>
        private void SetPercent()
        {
            PercentText = percentTextBox.Text;
            UpdateControls();
        }

        /// <summary>
        /// Stops listening for channel-set changes before releasing the channels, so no callback
        /// repopulates the list. SetActiveChannels(null) then unhooks every channel and clears its
        /// services.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SapiManager.GlobalInstance.ActiveChannelsChanged -= new EventHandler(GlobalInstance_ActiveChannelsChanged);
                SetActiveChannels(null);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. The text box bounds of 0 and the duration maximum of 3600
        /// set here are replaced by the constructor, and the percent bar keeps 0 to 100.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputOutputControl));
            this.activationTabControl = new System.Windows.Forms.TabControl();
            this.digitalTabPage = new System.Windows.Forms.TabPage();
            this.label7 = new System.Windows.Forms.Label();
            this.offButton = new System.Windows.Forms.Button();
            this.onButton = new System.Windows.Forms.Button();
            this.analogTabPage = new System.Windows.Forms.TabPage();
            this.percentTextBox = new EvroRia.Windows.Forms.DecimalTextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.analogSetTo = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.percentTrackBar = new System.Windows.Forms.TrackBar();
            this.stopButton = new System.Windows.Forms.Button();
            this.durationTrackBar = new System.Windows.Forms.TrackBar();
            this.secondsLabel = new System.Windows.Forms.Label();
            this.durationLabel = new System.Windows.Forms.Label();
            this.durationTextBox = new EvroRia.Windows.Forms.DecimalTextBox();
            this.inputOutputList = new EvroRia.Windows.Forms.ListViewEx();
            this.ioItemColumn = new System.Windows.Forms.ColumnHeader();
            this.actualColumn = new System.Windows.Forms.ColumnHeader();
            this.commandedColumn = new System.Windows.Forms.ColumnHeader();
            this.unitsColumn = new System.Windows.Forms.ColumnHeader();
            this.statusColumn = new System.Windows.Forms.ColumnHeader();
            this.activationTabControl.SuspendLayout();
            this.digitalTabPage.SuspendLayout();
            this.analogTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.percentTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.durationTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputOutputList)).BeginInit();
            this.SuspendLayout();
            // 
            // activationTabControl
            // 
            resources.ApplyResources(this.activationTabControl, "activationTabControl");
            this.activationTabControl.Controls.Add(this.digitalTabPage);
            this.activationTabControl.Controls.Add(this.analogTabPage);
            this.activationTabControl.Name = "activationTabControl";
            this.activationTabControl.SelectedIndex = 0;
            // 
            // digitalTabPage
            // 
            this.digitalTabPage.Controls.Add(this.label7);
            this.digitalTabPage.Controls.Add(this.offButton);
            this.digitalTabPage.Controls.Add(this.onButton);
            resources.ApplyResources(this.digitalTabPage, "digitalTabPage");
            this.digitalTabPage.Name = "digitalTabPage";
            this.digitalTabPage.UseVisualStyleBackColor = true;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // offButton
            // 
            resources.ApplyResources(this.offButton, "offButton");
            this.offButton.Name = "offButton";
            this.offButton.UseVisualStyleBackColor = true;
            this.offButton.Click += new System.EventHandler(this.offButton_Click);
            // 
            // onButton
            // 
            resources.ApplyResources(this.onButton, "onButton");
            this.onButton.Name = "onButton";
            this.onButton.UseVisualStyleBackColor = true;
            this.onButton.Click += new System.EventHandler(this.onButton_Click);
            // 
            // analogTabPage
            // 
            this.analogTabPage.Controls.Add(this.percentTextBox);
            this.analogTabPage.Controls.Add(this.label6);
            this.analogTabPage.Controls.Add(this.analogSetTo);
            this.analogTabPage.Controls.Add(this.label3);
            this.analogTabPage.Controls.Add(this.label2);
            this.analogTabPage.Controls.Add(this.label1);
            this.analogTabPage.Controls.Add(this.percentTrackBar);
            resources.ApplyResources(this.analogTabPage, "analogTabPage");
            this.analogTabPage.Name = "analogTabPage";
            this.analogTabPage.UseVisualStyleBackColor = true;
            // 
            // percentTextBox
            // 
            resources.ApplyResources(this.percentTextBox, "percentTextBox");
            this.percentTextBox.MaximumValue = 0D;
            this.percentTextBox.MinimumValue = 0D;
            this.percentTextBox.Name = "percentTextBox";
            this.percentTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnPercentBoxKeyDown);
            this.percentTextBox.Leave += new System.EventHandler(this.OnPercentBox_Leave);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // analogSetTo
            // 
            resources.ApplyResources(this.analogSetTo, "analogSetTo");
            this.analogSetTo.Name = "analogSetTo";
            this.analogSetTo.UseVisualStyleBackColor = true;
            this.analogSetTo.Click += new System.EventHandler(this.analogSetTo_Click);
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // percentTrackBar
            // 
            resources.ApplyResources(this.percentTrackBar, "percentTrackBar");
            this.percentTrackBar.Maximum = 100;
            this.percentTrackBar.Name = "percentTrackBar";
            this.percentTrackBar.TickFrequency = 10;
            this.percentTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.percentTrackBar.Scroll += new System.EventHandler(this.trackBar1_Scroll);
            this.percentTrackBar.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trackBar1_MouseUp);
            // 
            // stopButton
            // 
            resources.ApplyResources(this.stopButton, "stopButton");
            this.stopButton.Name = "stopButton";
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            // 
            // durationTrackBar
            // 
            resources.ApplyResources(this.durationTrackBar, "durationTrackBar");
            this.durationTrackBar.LargeChange = 720;
            this.durationTrackBar.Maximum = 3600;
            this.durationTrackBar.Name = "durationTrackBar";
            this.durationTrackBar.SmallChange = 60;
            this.durationTrackBar.TickFrequency = 720;
            this.durationTrackBar.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.durationTrackBar.Scroll += new System.EventHandler(this.durationTrackBar_Scroll);
            // 
            // secondsLabel
            // 
            resources.ApplyResources(this.secondsLabel, "secondsLabel");
            this.secondsLabel.Name = "secondsLabel";
            // 
            // durationLabel
            // 
            resources.ApplyResources(this.durationLabel, "durationLabel");
            this.durationLabel.Name = "durationLabel";
            // 
            // durationTextBox
            // 
            resources.ApplyResources(this.durationTextBox, "durationTextBox");
            this.durationTextBox.MaximumValue = 0D;
            this.durationTextBox.MinimumValue = 0D;
            this.durationTextBox.Name = "durationTextBox";
            this.durationTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnDurationTextBox_KeyDown);
            this.durationTextBox.Leave += new System.EventHandler(this.OnDurationTextBox_Leave);
            // 
            // inputOutputList
            // 
            resources.ApplyResources(this.inputOutputList, "inputOutputList");
            this.inputOutputList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ioItemColumn,
            this.actualColumn,
            this.commandedColumn,
            this.unitsColumn,
            this.statusColumn});
            this.inputOutputList.EditableColumn = -1;
            this.inputOutputList.GridLines = true;
            this.inputOutputList.Name = "inputOutputList";
            this.inputOutputList.UseCompatibleStateImageBehavior = false;
            this.inputOutputList.SelectedIndexChanged += new System.EventHandler(this.activationPossibilitiesList_SelectedIndexChanged);
            // 
            // ioItemColumn
            // 
            resources.ApplyResources(this.ioItemColumn, "ioItemColumn");
            // 
            // actualColumn
            // 
            resources.ApplyResources(this.actualColumn, "actualColumn");
            // 
            // commandedColumn
            // 
            resources.ApplyResources(this.commandedColumn, "commandedColumn");
            // 
            // unitsColumn
            // 
            resources.ApplyResources(this.unitsColumn, "unitsColumn");
            // 
            // statusColumn
            // 
            resources.ApplyResources(this.statusColumn, "statusColumn");
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.durationTextBox);
            this.Controls.Add(this.durationLabel);
            this.Controls.Add(this.secondsLabel);
            this.Controls.Add(this.durationTrackBar);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.activationTabControl);
            this.Controls.Add(this.inputOutputList);
            this.Name = "InputOutputControl";
            this.activationTabControl.ResumeLayout(false);
            this.digitalTabPage.ResumeLayout(false);
            this.digitalTabPage.PerformLayout();
            this.analogTabPage.ResumeLayout(false);
            this.analogTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.percentTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.durationTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.inputOutputList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// This and the following re-declarations only forward to the base property. Their sole
        /// effect is the designer attributes, which keep these properties out of the property grid
        /// and, where marked Hidden, out of generated designer code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new ImageLayout BackgroundImageLayout
        {
            get
            {
                return base.BackgroundImageLayout;
            }
            set
            {
                base.BackgroundImageLayout = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new bool UseWaitCursor
        {
            get
            {
                return base.UseWaitCursor;
            }
            set
            {
                base.UseWaitCursor = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoValidate AutoValidate
        {
            get
            {
                return base.AutoValidate;
            }
            set
            {
                base.AutoValidate = value;
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new ContextMenuStrip ContextMenuStrip
        {
            get
            {
                return base.ContextMenuStrip;
            }
            set
            {
                base.ContextMenuStrip = value;
            }
        }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new AutoSizeMode AutoSizeMode
        {
            get
            {
                return base.AutoSizeMode;
            }
            set
            {
                base.AutoSizeMode = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new BorderStyle BorderStyle
        {
            get
            {
                return base.BorderStyle;
            }
            set
            {
                base.BorderStyle = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new ControlBindingsCollection DataBindings
        {
            get
            {
                return base.DataBindings;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new Padding Margin
        {
            get
            {
                return base.Margin;
            }
            set
            {
                base.Margin = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size MaximumSize
        {
            get
            {
                return base.MaximumSize;
            }
            set
            {
                base.MaximumSize = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                base.MinimumSize = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Padding Padding
        {
            get
            {
                return base.Padding;
            }
            set
            {
                base.Padding = value;
            }
        }



        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }

        /// <summary>
        /// The properties from here on are hidden from the property grid only, without a
        /// serialization attribute.
        /// </summary>
        [Browsable(false)]
        public new string AccessibleDescription
        {
            get
            {
                return base.AccessibleDescription;
            }
            set
            {
                base.AccessibleDescription = value;
            }
        }
        [Browsable(false)]
        public new string AccessibleName
        {
            get
            {
                return base.AccessibleName;
            }
            set
            {
                base.AccessibleName = value;
            }
        }
        [Browsable(false)]
        public new AccessibleRole AccessibleRole
        {
            get
            {
                return base.AccessibleRole;
            }
            set
            {
                base.AccessibleRole = value;
            }
        }

        [Browsable(false)]
        public new RightToLeft RightToLeft
        {
            get
            {
                return base.RightToLeft;
            }
            set
            {
                base.RightToLeft = value;
            }
        }

        [Browsable(false)]
        public new Image BackgroundImage
        {
            get
            {
                return base.BackgroundImage;
            }
            set
            {
                base.BackgroundImage = value;
            }
        }

        [Browsable(false)]
        public new Cursor Cursor
        {
            get
            {
                return base.Cursor;
            }
            set
            {
                base.Cursor = value;
            }
        }

        [Browsable(false)]
        public new bool AllowDrop
        {
            get
            {
                return base.AllowDrop;
            }
            set
            {
                base.AllowDrop = value;
            }
        }

        [Browsable(false)]
        public new ContextMenu ContextMenu
        {
            get
            {
                return base.ContextMenu;
            }
            set
            {
                base.ContextMenu = value;
            }
        }

        [Browsable(false)]
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        [Browsable(false)]
        public new ImeMode ImeMode
        {
            get
            {
                return base.ImeMode;
            }
            set
            {
                base.ImeMode = value;
            }
        }

        [Browsable(false)]
        public new int TabIndex
        {
            get
            {
                return base.TabIndex;
            }
            set
            {
                base.TabIndex = value;
            }
        }

        [Browsable(false)]
        public new bool TabStop
        {
            get
            {
                return base.TabStop;
            }
            set
            {
                base.TabStop = value;
            }
        }

        /// <summary>
        /// BuildList's visibility check reads this forwarding property, which returns base.Visible.
        /// </summary>
        [Browsable(false)]
        public new bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        [Browsable(false)]
        public new object Tag
        {
            get
            {
                return base.Tag;
            }
            set
            {
                base.Tag = value;
            }
        }

        [Browsable(false)]
        public new bool CausesValidation
        {
            get
            {
                return base.CausesValidation;
            }
            set
            {
                base.CausesValidation = value;
            }
        }

        [Browsable(false)]
        public new bool AutoScroll
        {
            get
            {
                return base.AutoScroll;
            }
            set
            {
                base.AutoScroll = value;
            }
        }

        /// <summary>
        /// The default of "0, 0" tells the designer that a zero margin needs no generated code.
        /// </summary>
        [DefaultValue(typeof(Size), "0, 0")]
        [Browsable(false)]
        public new Size AutoScrollMargin
        {
            get
            {
                return base.AutoScrollMargin;
            }
            set
            {
                base.AutoScrollMargin = value;
            }
        }

        [DefaultValue(typeof(Size), "0, 0")]
        [Browsable(false)]
        public new Size AutoScrollMinSize
        {
            get
            {
                return base.AutoScrollMinSize;
            }
            set
            {
                base.AutoScrollMinSize = value;
            }
        }

        /// <summary>
        /// Read-only, so the value returned is the base object itself, and callers adjust its edges
        /// directly.
        /// </summary>
        [Browsable(false)]
        public new ScrollableControl.DockPaddingEdges DockPadding
        {
            get
            {
                return base.DockPadding;
            }
        }
    }
}
