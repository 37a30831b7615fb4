using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using EvroRia.Windows.Forms;
using EvroRia.Common;
using SapiLayer1;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    /// <summary>
    /// Keeps one list view row in step with a parameter data item: value, units, limits,
    /// description and part number text, plus colors and a state icon. Data item update events
    /// refresh the row. A change in the server's prohibited channel list recolors it.
    /// Begin/AfterCustomEdit together offer a drop-down of choices and write the edited text back
    /// with an undo entry. Icon indexes double as stored state, so a changed icon is re-aggregated
    /// into the parent group row.
    /// </summary>
    public class ParameterItem
    {
        private ListViewExGroupItem listViewItem;
        private ListViewItem.ListViewSubItem subItemPart;
        private ListViewItem.ListViewSubItem subItemValue;
        private ListViewItem.ListViewSubItem subItemUnits;
        private ListViewItem.ListViewSubItem subItemMin;
        private ListViewItem.ListViewSubItem subItemMax;
        private ListViewItem.ListViewSubItem subItemDescription;
        private ParameterDataItem dataItem;
        private ListParameter parent;

        /// <summary>
        /// Only dataItem and listViewItem are checked for null; the sub items are used unchecked in
        /// UpdateText and the edit methods. The row is filled at once with no exception, before any
        /// update event can arrive.
        /// </summary>
        internal ParameterItem(ListParameter parent, ParameterDataItem dataItem, ListViewExGroupItem listViewItem, 
            ListViewItem.ListViewSubItem subItemPart, 
            ListViewItem.ListViewSubItem subItemValue, 
            ListViewItem.ListViewSubItem subItemUnits, 
            ListViewItem.ListViewSubItem subItemMin, 
            ListViewItem.ListViewSubItem subItemMax, 
            ListViewItem.ListViewSubItem subItemDescription)
        {
            if (dataItem == null)
                throw new ArgumentNullException("dataItem");
            if (listViewItem == null)
                throw new ArgumentNullException("listViewItem");

            this.parent = parent;
            this.dataItem = dataItem;
            this.listViewItem = listViewItem;
            this.subItemPart = subItemPart;
            this.subItemValue = subItemValue;
            this.subItemUnits = subItemUnits;
            this.subItemMin = subItemMin;
            this.subItemMax = subItemMax;
            this.subItemDescription = subItemDescription;

            UpdateSubItems(null);

            dataItem.UpdateEvent += OnUpdateEvent;

            if (dataItem.ConfigureByPartNumber)
            {
                Net.ServerDataManager.GlobalInstance.ProhibitedChannelsUpdated += ServerDataManager_ProhibitedChannelsUpdated;
            }
        }

        void ServerDataManager_ProhibitedChannelsUpdated(object sender, EventArgs e)
        {
            // Only the fore color is refreshed here; text and icon wait for the next data item
            // update.
            listViewItem.ForeColor = this.IsReadOnly ? System.Drawing.SystemColors.GrayText : System.Drawing.Color.Empty;
        }

        private void OnUpdateEvent(object sender, ResultEventArgs e)
        {
            // A failed update is logged, and its exception is still passed on so the row can show
            // the message and range errors can be flagged.
            if (!e.Succeeded)
                Common.Status.StatusLog.Add(new EvroRia.Common.Status.StatusMessage(e.Exception.Message, EvroRia.Common.Status.StatusMessageType.Error, sender));
            UpdateSubItems(e.Exception);
        }

        private void UpdateSubItems(Exception exception)
        {
            UpdateText();
            ValidateValue(exception);
        }

        /// <summary>
        /// The tooltip text is kept in the value sub item's Tag. The state is compared whole, so a
        /// combined state such as Edited plus ReadOnly clears the Tag just like Normal does.
        /// </summary>
        private void UpdateSubItemValueToolTipText()
        {
            ItemState state = GetItemState(dataItem, null, ((DataItem)dataItem).IsReadOnly);

            if (subItemValue.Text.Length > 0 && (state == ItemState.Edited || state == ItemState.OutOfRange))
                subItemValue.Tag = String.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ParameterItem_UpdateSubItemValueText_Original_Value, Environment.NewLine, ((DataItem)dataItem).ValueAsString(dataItem.OriginalValue), ((DataItem)dataItem).ValueAsString(((DataItem)dataItem).Value));
            else
                subItemValue.Tag = null;
        }

        private void UpdateText()
        {
            subItemValue.Text = ((DataItem)dataItem).ValueAsString(((DataItem)dataItem).Value);
            UpdateSubItemValueToolTipText();
            if (((DataItem)dataItem).Units != null)
                subItemUnits.Text = ((DataItem)dataItem).Units;
            else
                subItemUnits.Text = String.Empty;
            subItemMin.Text = ((DataItem)dataItem).ValueAsString(((DataItem)dataItem).Min);
            subItemMax.Text = ((DataItem)dataItem).ValueAsString(((DataItem)dataItem).Max);
            subItemDescription.Text = ((DataItem)dataItem).Description;
            // The part column is written only for items configured by part number that have part
            // numbers. A coding choice without a parameter shows the "from parent" message, and no
            // matching choice shows "not available".
            if (dataItem.ConfigureByPartNumber && dataItem.HasPartNumbers)
            {
                if (dataItem.ValueAsCodingChoice != null)
                {
                    if (dataItem.ValueAsCodingChoice.Parameter == null)
                        subItemPart.Text = Resources.Message_ParameterValueFromParent;
                    else
                        subItemPart.Text = dataItem.ValueAsCodingChoice.Part.ToString();
                }
                else
                    subItemPart.Text = Resources.Message_NotAvailable;
            }
        }

        /// <summary>
        /// Builds a flag set. If there is no original value, the last persisted value is used as
        /// the baseline. Out of range wins over edited: with Min 0, Max 100 and value 150,
        /// maxCompare is positive and only OutOfRange is set. With value 50 against an original of
        /// 40, Edited is set. A missing Min or Max leaves its comparison at 0, so that side never
        /// triggers.
        /// </summary>
        internal static ItemState GetItemState(ParameterDataItem dataItem, Exception exception, bool isReadOnly)
        {
            ItemState state = ItemState.Normal;

            if (isReadOnly)
                state |= ItemState.ReadOnly;

            object original = dataItem.OriginalValue;

            if (original == null)
                original = dataItem.LastPersistedValue;

            // A null value counts as edited only when there was a baseline to depart from.
            if (((DataItem)dataItem).Value == null)
            {
                if (original != null)
                    state |= ItemState.Edited;
            }
            else
            {
                IComparable itemValue = ((DataItem)dataItem).Value as IComparable;
                if (itemValue != null)
                {
                    int minCompare = 0;
                    int maxCompare = 0;
                    if (((DataItem)dataItem).Min != null)
                        minCompare = itemValue.CompareTo(((DataItem)dataItem).Min);
                    if (((DataItem)dataItem).Max != null)
                        maxCompare = itemValue.CompareTo(((DataItem)dataItem).Max);
                    if (minCompare < 0 || maxCompare > 0)
                        state |= EvroRia.Windows.Forms.Diagnostics.Panels.Parameters.ItemState.OutOfRange;
                    else if (original == null || itemValue.CompareTo(original) != 0)
                        state |= ItemState.Edited;
                }
                else
                {
                    // Values that are not IComparable fall back to Equals, so they can be edited
                    // but never out of range.
                    if (!((DataItem)dataItem).Value.Equals(original))
                        state |= ItemState.Edited;
                }
            }

            if (exception != null)
            {
                CaesarException ce = exception as CaesarException;
                // Either of these two Caesar error numbers marks the value out of range, even if
                // the range comparison above did not.
                if (ce != null && (ce.ErrorNumber == 6058 || ce.ErrorNumber == 6126))
                    state |= EvroRia.Windows.Forms.Diagnostics.Panels.Parameters.ItemState.OutOfRange;
            }
            return state;
        }

        /// <summary>
        /// The row's first column shows the parameter name, with the exception message on a second
        /// line when the last update failed.
        /// </summary>
        private void ValidateValue(Exception exception)
        {
            ItemState state = GetItemState(dataItem, exception, this.IsReadOnly);
            
            if (exception != null)
                listViewItem.Text = ((DataItem)dataItem).Name + System.Environment.NewLine + exception.Message;
            else
                listViewItem.Text = ((DataItem)dataItem).Name;
            
            if (subItemValue != null)
            {
                // The value cell's own back color is only drawn when UseItemStyleForSubItems is
                // false, so it is switched off for the out-of-range highlight and back on
                // otherwise.
                if ((state & ItemState.OutOfRange) == ItemState.OutOfRange)
                {
                    listViewItem.UseItemStyleForSubItems = false;
                    subItemValue.BackColor = Color.FromArgb(255, 192, 192);
                }
                else
                {
                    listViewItem.UseItemStyleForSubItems = true;
                    subItemValue.BackColor = Color.Empty;
                }
            }

            UpdateItemForeColor(listViewItem, state);
            UpdateStateIcon(listViewItem, state);
        }

        /// <summary>
        /// A change of icon triggers a recount of the parent row. That recount updates the parent's
        /// icon in turn, so changes ripple up the group levels until an icon stays the same.
        /// </summary>
        private static void UpdateStateIcon(ListViewExGroupItem item, ItemState state)
        {
            if (item != null)
            {
                int oldIconIndex = item.StateImageIndex;
                ImageIndex iconIndex = GetImageIndexFromState(item, state);
                item.StateImageIndex = (int)iconIndex;
                if ((int)iconIndex != oldIconIndex)
                    UpdateStateImageFromChildren(item.Parent);
            }
        }

        private static void UpdateItemForeColor(ListViewExGroupItem item, ItemState state)
        {
            if (item != null)
            {
                Color color = Color.Empty;

                if ((state & ItemState.ReadOnly) == ItemState.ReadOnly)
                    color = SystemColors.GrayText;

                item.ForeColor = color;
            }
        }

        private static void UpdateItemBackColor(ListViewExGroupItem item, ItemState state)
        {
            if (item != null)
            {
                Color color = Color.Empty;

                if ((state & ItemState.OutOfRange) == ItemState.OutOfRange)
                    color = Color.FromArgb(255, 192, 192);
                else if (item.Level == 0)
                    color = SystemColors.Control;

                item.BackColor = color;
            }
        }

        private static void UpdateState(ListViewExGroupItem item, ItemState state)
        {
            if (item != null)
            {
                UpdateItemForeColor(item, state);
                UpdateItemBackColor(item, state);
                UpdateStateIcon(item, state);
            }
        }

        /// <summary>
        /// Rebuilds a group's state from its children's icon indexes, the inverse of
        /// GetImageIndexFromState. Indexes 0 and 3 mean edited, 1 and 4 mean out of range, and any
        /// other index adds nothing. The scan stops at the first out-of-range child, since nothing
        /// can outrank it. ReadOnly is never set here, so group rows always get the default fore
        /// color.
        /// </summary>
        private static void UpdateStateImageFromChildren(ListViewExGroupItem item)
        {
            if (item != null && item.HasChildren)
            {
                ItemState state = ItemState.Normal;
                foreach (ListViewExGroupItem child in item.Children)
                {
                    switch (child.StateImageIndex)
                    {
                        case 0:
                        case 3:
                            state |= ItemState.Edited;
                            break;
                        case 1:
                        case 4:
                            state |= ItemState.OutOfRange;
                            break;
                    }
                    if ((state & ItemState.OutOfRange) == ItemState.OutOfRange)
                        break;
                }
                UpdateState(item, state);
            }
        }

        /// <summary>
        /// Leaf rows use 1, 0 and 5 for out of range, edited and normal; rows with children use 4,
        /// 3 and 2. NoImage is returned only for a null item.
        /// </summary>
        private static ImageIndex GetImageIndexFromState(ListViewExGroupItem item, ItemState state)
        {
            ImageIndex idx = ImageIndex.NoImage;
            if (item != null)
            {
                if ((state & ItemState.OutOfRange) == ItemState.OutOfRange)
                    idx = (ImageIndex)(item.HasChildren ? 4 : 1);
                else if ((state & ItemState.Edited) == ItemState.Edited)
                    idx = (ImageIndex)(item.HasChildren ? 3 : 0);
                else
                    idx = (ImageIndex)(item.HasChildren ? 2 : 5);
            }
            return idx;
        }

        /// <summary>
        /// Edits are refused while the channel has a communications or vehicle identification
        /// error, or when the item is read-only. A drop-down list is built only for choice-typed
        /// items or items with coding choices; other items keep the list view's default editor.
        /// </summary>
        public void BeginCustomEdit(ListViewExEditEventArgs e)
        {
            CommunicationsState state = dataItem.Channel.CommunicationsState;
            if (state == CommunicationsState.CommunicationsError || state == CommunicationsState.VehicleIdentificationError || this.IsReadOnly)
            {
                e.Cancel = true;
                return;
            }
            if (dataItem.DataType == typeof(Choice) || dataItem.CodingChoices != null)
            {
                ComboBox cb = new ComboBox();
                e.EditControl = cb;

                cb.DropDownStyle = ComboBoxStyle.DropDownList;

                int maxChars = 0;
                Graphics g = cb.CreateGraphics();
                StringBuilder sb = new StringBuilder(256);

                if (dataItem.CodingChoices != null)
                {
                    // For coding choices, the flashware entry matching the channel's software part
                    // number decides which parts are hidden. The shown choices are kept in cb.Tag
                    // in the same order as the combo items, so AfterCustomEdit can map
                    // SelectedIndex back to a choice.
                    var swpn = SapiManager.GetSoftwarePartNumber(dataItem.Channel);
                    var shownChoices = new System.Collections.Generic.List<CodingChoice>();
                    cb.Tag = shownChoices;

                    var item = Net.ServerDataManager.GlobalInstance.EdexIncompatibilityTable.FlashwareItems.FirstOrDefault(fi => fi.PartNumber.IsEqual(swpn));

                    foreach (CodingChoice choice in dataItem.CodingChoices)
                    {
                        if (item != null && item.ProhibitedParameters.Contains(choice.Part))
                            continue;

                        sb.Length = 0;
                        sb.AppendFormat("{0} {1}", choice.Part.ToString(), choice.Meaning);
                        SizeF size = g.MeasureString(sb.ToString(), cb.Font);
                        if (size.Width > maxChars)
                            maxChars = (int)size.Width;
                        cb.Items.Add(sb.ToString());
                        shownChoices.Add(choice);
                        // The current part is preselected by comparing its text with the part
                        // column.
                        if (choice.Part.ToString() == subItemPart.Text)
                            cb.Text = sb.ToString();
                    }
                }
                else
                {
                    foreach (Choice choice in ((DataItem)dataItem).Choices)
                    {
                        sb.Length = 0;
                        sb.AppendFormat("{0} {1}", choice.RawValue.ToString(), choice.Name);
                        SizeF size = g.MeasureString(sb.ToString(), cb.Font);
                        if (size.Width > maxChars)
                            maxChars = (int)size.Width;
                        cb.Items.Add(sb.ToString());
                        if (choice.Name == subItemValue.Text)
                            cb.Text = sb.ToString();
                    }
                }
                g.Dispose();
                // The drop-down is widened to the widest measured entry. If every choice was
                // filtered out, the edit is cancelled instead of showing an empty list.
                if (cb.Items.Count > 0)
                    cb.DropDownWidth = maxChars;
                else
                {
                    e.Cancel = true;
                    e.EditControl = null;
                }
            }
        }

        /// <summary>
        /// Read-only when the item or its parent list is read-only, or when a
        /// part-number-configured item's channel is prohibited. It is also read-only when an access
        /// level filter is set below the item's write level: with a filter of 2 and a write level
        /// of 3, 2 &lt; 3 makes it read-only, while a filter of 3 or more allows writing.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (dataItem == null || dataItem.IsReadOnly || parent.ReadOnly) return true;

                if (dataItem.ConfigureByPartNumber && Net.ServerDataManager.GlobalInstance.ProhibitedChannels.Contains(dataItem.Channel)) return true;
                if (SapiManager.GlobalInstance.AccessLevelFilter.HasValue)
                {
                    int? filterValue = SapiManager.GlobalInstance.AccessLevelFilter;
                    int accessLevel = dataItem.WriteAccessLevel;
                    if (filterValue.GetValueOrDefault() < accessLevel & filterValue.HasValue)
                        return true;
                }
                return false;
            }
        }

        public void AfterCustomEdit(ListViewExEditEventArgs e)
        {
            UpdateSubItemValueToolTipText();
            // A combo selection is turned into text first. Coding choices come back through the
            // Tag list. Plain choices index Choices directly, which matches because
            // BeginCustomEdit adds every choice in order.
            if (e.EditControl.GetType() == typeof(ComboBox))
            {
                ComboBox cb = e.EditControl as ComboBox;
                if (cb.SelectedIndex != -1)
                {
                    if (dataItem.CodingChoices != null)
                    {
                        CodingChoice selected = ((System.Collections.Generic.List<CodingChoice>)cb.Tag)[cb.SelectedIndex];
                        if (((DataItem)dataItem).DataType == typeof(Choice))
                            e.ValueAsText = selected.RawValue;
                        else
                            e.ValueAsText = ((DataItem)dataItem).ValueAsString(selected.RawValue);
                    }
                    else
                        e.ValueAsText = ((DataItem)dataItem).Choices[cb.SelectedIndex].Name;
                }
            }
            // Clearing an item that already has no value is a no-op.
            if (((DataItem)dataItem).Value == null && e.ValueAsText.Length == 0)
                return;
            // A write happens when there is no current value or when the text differs from the
            // cell's current text, so re-entering the same value does nothing.
            if (((DataItem)dataItem).Value == null || (((DataItem)dataItem).Value != null 
                && !String.Equals(e.ValueAsText, listViewItem.SubItems[e.SubItem].Text)))
            {
                try
                {
                    // The old cell text is captured before the write, and the undo entry is added
                    // only after WriteValue returns without throwing.
                    string oldValue = listViewItem.SubItems[e.SubItem].Text;
                    ((DataItem)dataItem).WriteValue(e.ValueAsText);
                    ListParameter.AddUndoItem(dataItem, oldValue);
                }
                catch (FormatException ex)
                {
                    // Text that the item cannot parse is reported to the user and the edit is
                    // cancelled, leaving the value unchanged.
                    StatusMessageBox.Report(listViewItem.ListView, String.Format(System.Globalization.CultureInfo.CurrentCulture, EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.ParameterItem_Format_StringNotFormattedCorrectlyForParameter, e.ValueAsText, ex.Message), EvroRia.Common.Status.StatusMessageType.Error);
                    e.Cancel = true;
                }
            }
        }
    }
}
