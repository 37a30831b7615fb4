/*
 * An ordered list of headers that raises one event for each kind of structural change and passes
 * every header's own ItemChanged on as ItemValueChanged. Headers are hooked when they are inserted
 * or set, and SetItem unhooks the header it replaces. Every event uses the collection as sender
 * and plain EventArgs.
 */
namespace EvroRia.Windows.Forms.Themed
{
    using System;
    using System.Collections.ObjectModel;

    public class CustomListViewHeaderCollection : Collection<CustomListViewHeader>
    {
        #region Event handling
        public event EventHandler ItemChanged;

        public event EventHandler ItemInserted;

        public event EventHandler ItemRemoved;

        public event EventHandler ItemsCleared;

        public event EventHandler ItemValueChanged;
        #endregion

        /// <summary>
        /// Each header goes through Add and so through InsertItem, so it is hooked and raises
        /// ItemInserted once per header; a null array throws.
        /// </summary>
        public void AddRange(CustomListViewHeader[] values)
        {
            foreach (CustomListViewHeader item in values)
            {
                this.Add(item);
            }
        }

        protected override void InsertItem(int index, CustomListViewHeader item)
        {
            base.InsertItem(index, item);

            // ItemInserted fires after the header is in the list but before its ItemChanged is
            // hooked.
            if (this.ItemInserted != null)
            {
                this.ItemInserted(this, new EventArgs());
            }

            // Without this subscription, later Width or Text changes on the header would never
            // show up as ItemValueChanged.
            item.ItemChanged += this.item_ItemChanged;
        }

        protected override void ClearItems()
        {
            // A single ItemsCleared is raised rather than one ItemRemoved per header.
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

        protected override void SetItem(int index, CustomListViewHeader item)
        {
            // The old header is read before it is replaced so that its handler can be detached
            // afterwards.
            CustomListViewHeader oldItem = this[index];
            base.SetItem(index, item);

            // Replacing a slot raises ItemChanged, which is separate from ItemValueChanged raised
            // by header edits.
            if (this.ItemChanged != null)
            {
                this.ItemChanged(this, new EventArgs());
            }

            if (oldItem != null)
            {
                oldItem.ItemChanged -= this.item_ItemChanged;
            }

            item.ItemChanged += this.item_ItemChanged;
        }

        /// <summary>
        /// The sender is swapped for the collection, so listeners learn that some header changed
        /// but not which one.
        /// </summary>
        private void item_ItemChanged(object sender, EventArgs e)
        {
            if (this.ItemValueChanged != null)
            {
                this.ItemValueChanged(this, new EventArgs());
            }
        }
    }
}
