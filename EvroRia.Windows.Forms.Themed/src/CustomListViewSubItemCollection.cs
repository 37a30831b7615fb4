/*
 * A list of sub-items with an Add(string) shortcut and change events. Structural changes raise
 * ItemInserted, ItemRemoved, ItemsCleared or ItemChanged with plain EventArgs. A sub-item's own
 * ItemChanged, which carries SubItemValueChangedEventArgs, comes out as the collection's
 * ItemValueChanged with the same event data.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.Collections.ObjectModel;

    public class CustomListViewSubItemCollection : Collection<CustomListViewSubItem>
    {
        #region Event handling
        public event EventHandler ItemChanged;

        public event EventHandler ItemInserted;

        public event EventHandler ItemRemoved;

        public event EventHandler ItemsCleared;
        
        public event EventHandler<SubItemValueChangedEventArgs> ItemValueChanged;
        #endregion

        /// <summary>
        /// Builds the sub-item and sets its Text before adding it. base.Add still routes through
        /// InsertItem, so the new sub-item is hooked and ItemInserted fires. The created sub-item
        /// is returned so the caller can use it further.
        /// </summary>
        public CustomListViewSubItem Add(string text)
        {
            CustomListViewSubItem item = new CustomListViewSubItem();
            item.Text = text;
            base.Add(item);
            return item;
        }
 
        protected override void InsertItem(int index, CustomListViewSubItem item)
        {
            base.InsertItem(index, item);

            if (this.ItemInserted != null)
            {
                this.ItemInserted(this, new EventArgs());
            }

            // Hooks the sub-item so that its changes come out as ItemValueChanged.
            item.ItemChanged += this.OnItemChanged;
        }

        protected override void ClearItems()
        {
            base.ClearItems();

            if (this.ItemsCleared != null)
            {
                this.ItemsCleared(this, new EventArgs());
            }
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            if (this.ItemRemoved != null)
            {
                this.ItemRemoved(this, new EventArgs());
            }
        }

        protected override void SetItem(int index, CustomListViewSubItem item)
        {
            // The previous sub-item is kept so that its handler can be detached once the slot is
            // replaced.
            CustomListViewSubItem oldItem = this[index];
            base.SetItem(index, item);

            // ItemChanged here reports only slot replacement; sub-item edits go out through
            // ItemValueChanged.
            if (this.ItemChanged != null)
            {
                this.ItemChanged(this, new EventArgs());
            }

            if (oldItem != null)
            {
                oldItem.ItemChanged -= this.OnItemChanged;
            }

            item.ItemChanged += this.OnItemChanged;
        }

        /// <summary>
        /// Raises ItemValueChanged rather than ItemChanged, passing the sub-item's event data on as
        /// is with the collection as sender.
        /// </summary>
        private void OnItemChanged(object sender, SubItemValueChangedEventArgs e)
        {
            if (ItemValueChanged != null)
            {
                ItemValueChanged(this, e);
            }
        }
    }
}
