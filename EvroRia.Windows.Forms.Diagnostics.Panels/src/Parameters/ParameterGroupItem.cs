using System;
using System.Linq;
using System.Windows.Forms;
using EvroRia.Common;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Parameters
{
    /// <summary>
    /// Binds one ParameterGroupDataItem to its group row, as ParameterItem does a parameter's: the row shows the
    /// parts of the coding choices that the group's coding matches and the coding itself, follows the item's
    /// updates, and writes an edited coding to the group.
    /// </summary>
    public class ParameterGroupItem
    {
        private readonly ListParameter parent;
        private readonly ParameterGroupDataItem dataItem;
        private readonly ListViewExGroupItem listViewItem;
        private readonly ListViewItem.ListViewSubItem subItemPart;
        private readonly ListViewItem.ListViewSubItem subItemValue;

        internal ParameterGroupItem(ListParameter parent, ParameterGroupDataItem dataItem, ListViewExGroupItem listViewItem,
            ListViewItem.ListViewSubItem subItemPart, ListViewItem.ListViewSubItem subItemValue)
        {
            // The data item and the row are required.
            if (dataItem == null)
                throw new ArgumentNullException("dataItem");
            if (listViewItem == null)
                throw new ArgumentNullException("listViewItem");

            this.parent = parent;
            this.dataItem = dataItem;
            this.listViewItem = listViewItem;
            this.subItemPart = subItemPart;
            this.subItemValue = subItemValue;

            // The row is filled before subscribing, so it shows the current value at once.
            UpdateText();
            dataItem.UpdateEvent += OnUpdateEvent;
        }

        private void OnUpdateEvent(object sender, ResultEventArgs e)
        {
            UpdateText();
        }

        private void UpdateText()
        {
            var choices = dataItem.CurrentMatchingCodingChoices;
            // Null choices give an empty cell. Several matching parts are joined, as in "1, 3".
            subItemPart.Text = choices == null ? string.Empty : string.Join(", ", choices.Select(c => c.Part.ToString()).ToArray());
            subItemValue.Text = dataItem.ValueAsString(dataItem.Value);
            // Color.Empty restores the list's own text colour.
            listViewItem.ForeColor = IsReadOnly ? System.Drawing.SystemColors.GrayText : System.Drawing.Color.Empty;
        }

        /// <summary>
        /// Read-only when the group or the list is, or when an access level filter is set below the write level.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (dataItem.IsReadOnly || parent.ReadOnly) return true;
                int? filterValue = SapiManager.GlobalInstance.AccessLevelFilter;
                // No filter means no limit. A filter equal to the write level still allows
                // writing.
                return filterValue.HasValue && filterValue.Value < dataItem.WriteAccessLevel;
            }
        }

        public void BeginCustomEdit(ListViewExEditEventArgs e)
        {
            CommunicationsState state = dataItem.Channel.CommunicationsState;
            // Edits are refused while communication or vehicle identification has failed, as well
            // as when read-only.
            if (state == CommunicationsState.CommunicationsError || state == CommunicationsState.VehicleIdentificationError || IsReadOnly)
            {
                e.Cancel = true;
            }
        }

        public void AfterCustomEdit(ListViewExEditEventArgs e)
        {
            // The old text is read from the row before writing, for the undo entry.
            string oldValue = listViewItem.SubItems[e.SubItem].Text;
            // Unchanged text causes no write and no undo entry.
            if (string.Equals(e.ValueAsText, oldValue))
                return;
            try
            {
                dataItem.WriteValue(e.ValueAsText);
                // The undo entry is added only after the write returns without an exception.
                ListParameter.AddUndoItem(dataItem, oldValue);
            }
            catch (FormatException ex)
            {
                StatusMessageBox.Report(listViewItem.ListView, string.Format(System.Globalization.CultureInfo.CurrentCulture, EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties.Resources.ParameterItem_Format_StringNotFormattedCorrectlyForParameter, e.ValueAsText, ex.Message), EvroRia.Common.Status.StatusMessageType.Error);
                // Cancelling keeps the old text in the cell. Only FormatException is reported
                // here.
                e.Cancel = true;
            }
        }
    }
}
