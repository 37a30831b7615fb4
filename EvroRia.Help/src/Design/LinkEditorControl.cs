/*
 * Drop-down editor that lets a user pick a Link from a list holding Link.Empty and each entry of
 * Link.AvailableLinks. The incoming value is kept in valueAsLink only to preselect its entry when
 * the list is filled on start. The value read back is whichever item is selected in the list.
 */
namespace EvroRia.Help.Design
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;

    public sealed partial class LinkEditorControl : EvroRia.Design.DropDownEditorControlBase
    {
        private Link valueAsLink;

        public LinkEditorControl()
        {
            this.InitializeComponent();
        }

        public override object Value
        {
            get
            {
                return this.SelectedLink;
            }

            // A null value is stored as default(Link) rather than cast.
            protected set
            {
                if (value == null)
                {
                    this.valueAsLink = default(Link);
                }
                else
                {
                    this.valueAsLink = (Link)value;
                }
            }
        }

        private Link SelectedLink
        {
            get
            {
                var item = this.listBoxLinks.SelectedItem as LinkItem;
                return (item == null) ? Link.Empty : item.Link;
            }
        }

        protected override void InternalStart()
        {
            this.PopulateList();

            base.InternalStart();
        }

        private void PopulateList()
        {
            // The list is rebuilt on each start. Because the designer code sorts the list box,
            // items appear in the order of their display text, not the order added.
            this.listBoxLinks.Items.Clear();
            this.AddItem(Link.Empty);

            foreach (Link link in Link.AvailableLinks)
            {
                this.AddItem(link);
            }
        }

        private void AddItem(Link link)
        {
            LinkItem item = new LinkItem(link);
            this.listBoxLinks.Items.Add(item);
            // If the stored value matches none of the listed links, nothing gets selected, and
            // SelectedLink then returns Link.Empty.
            if (this.valueAsLink == link)
            {
                this.listBoxLinks.SelectedItem = item;
            }
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            this.Teardown();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            int hoveredIndex = this.listBoxLinks.IndexFromPoint(e.Location);
            // IndexFromPoint returns ListBox.NoMatches, which is -1, when the pointer is below the
            // last item. The empty tooltip text then clears the tip.
            if (hoveredIndex >= 0 && hoveredIndex < this.listBoxLinks.Items.Count)
            {
                this.toolTip.SetToolTip(this.listBoxLinks, ((LinkItem)(this.listBoxLinks.Items[hoveredIndex])).Link.Description);
            }
            else
            {
                this.toolTip.SetToolTip(this.listBoxLinks, string.Empty);
            }
        }

        private class LinkItem
        {
            private readonly Link link;

            public LinkItem(Link link)
            {
                this.link = link;
            }

            public Link Link
            {
                get
                {
                    return this.link;
                }
            }

            /// <summary>
            /// The display text, which also decides the sort order, comes from the type converter
            /// that TypeDescriptor reports for Link.
            /// </summary>
            public override string ToString()
            {
                return TypeDescriptor.GetConverter(typeof(Link)).ConvertToString(this.link);
            }
        }
    }
}
