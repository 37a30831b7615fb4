/*
 * Holds the items of one CustomListViewGroup. Each item that is inserted or set in a slot has its
 * Parent set to that group. Structural changes raise their own events. An item's ItemChanged is
 * passed on through the collection's ItemChanged, the same event used when a slot is replaced. An
 * item's ItemValueChanged is passed on with its original event data, and the collection becomes
 * the sender.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.Collections.ObjectModel;

    public class CustomListViewItemCollection : Collection<CustomListViewItem>
    {
        #region Member Variables
        /// <summary>
        /// Set once by the constructor and given to every item that enters the collection as its
        /// Parent.
        /// </summary>
        private readonly CustomListViewGroup parent;
        #endregion

        #region Event handling
        public event EventHandler ItemChanged;

        public event EventHandler ItemInserted;

        public event EventHandler ItemRemoved;

        public event EventHandler ItemsCleared;

        public event EventHandler<ItemValueChangedEventArgs> ItemValueChanged;
        #endregion

        #region Constructor
        public CustomListViewItemCollection(CustomListViewGroup parent)
        {
            this.parent = parent;
        }
        #endregion

        /// <summary>
        /// Each item passes through InsertItem, so each one gets its Parent set and is hooked, and
        /// each raises ItemInserted.
        /// </summary>
        public void AddRange(CustomListViewItem[] values)
        {
            foreach (CustomListViewItem item in values)
            {
                this.Add(item);
            }
        }

        protected override void InsertItem(int index, CustomListViewItem item)
       {
            base.InsertItem(index, item);

            // Parent is set before ItemInserted fires, so handlers already see the item attached
            // to its group.
            item.Parent = this.parent;
            if (this.ItemInserted != null)
            {
                this.ItemInserted(this, new EventArgs());
            }

            // Both subscriptions are needed for the item's own edits to reach listeners of this
            // collection.
            item.ItemChanged += this.OnItemChanged;
            item.ItemValueChanged += this.OnItemValueChanged;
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

        protected override void SetItem(int index, CustomListViewItem item)
        {
            // The replaced item is read first so that both of its handlers can be detached after
            // the swap.
            CustomListViewItem oldItem = this[index];
            base.SetItem(index, item);

            // The new item is given the owning group as its Parent, just as on insert.
            item.Parent = this.parent;
            // The same ItemChanged event also carries relayed item edits, so listeners cannot tell
            // a replacement from an item changing itself.
            if (this.ItemChanged != null)
            {
                this.ItemChanged(this, new EventArgs());
            }

            if (oldItem != null)
            {
                oldItem.ItemChanged -= this.OnItemChanged;
                oldItem.ItemValueChanged -= this.OnItemValueChanged;
            }

            item.ItemChanged += this.OnItemChanged;
            item.ItemValueChanged += this.OnItemValueChanged;
        }

        /// <summary>
        /// The sender becomes the collection, and the item's own EventArgs are dropped.
        /// </summary>
        private void OnItemChanged(object sender, EventArgs e)
        {
            if (this.ItemChanged != null)
            {
                this.ItemChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// The ItemValueChangedEventArgs instance is passed on unchanged, so the change details
        /// survive and only the sender is replaced.
        /// </summary>
        private void OnItemValueChanged(object sender, ItemValueChangedEventArgs e)
        {
            if (this.ItemValueChanged != null)
            {
                this.ItemValueChanged(this, e);
            }
        }
    }
}
