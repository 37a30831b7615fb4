/*
 * Hosts a stack of WarningItem controls keyed by name and docked to the top, and exposes the most
 * recently constructed panel through GlobalInstance. Add creates or refreshes the item for a key.
 * Closing an item marks it suppressed and hides it, and a suppressed item stays hidden on later
 * Add calls for the same key until Clear removes every item.
 */
using System;
using System.Windows.Forms;

namespace EvroRia.Common
{
    public partial class WarningsPanel : UserControl
    {
        #region Data Members

        static private WarningsPanel globalInstance = null;

        #endregion Data Members


        #region Identity

        public WarningsPanel()
        {
            InitializeComponent();
            // Each new panel replaces the static reference, so the latest one constructed is the
            // global one.
            WarningsPanel.globalInstance = this;
        }

        #endregion Identity


        #region Global Interface

        static public WarningsPanel GlobalInstance
        {
            get { return WarningsPanel.globalInstance; }
        }

        #endregion Global Interface


        #region Operations

        public void Add(string key, MessageBoxIcon icon, string title, string message, EventHandler function)
        {
            WarningItem item = null;
            bool newItem = false;
            if (this.Controls.ContainsKey(key))
            {
                item = this.Controls[key] as WarningItem;
                item.Visible = !item.SuppressWarning;
            }
            else
            {
                item = new WarningItem();
                item.Name = key;
                item.Dock = System.Windows.Forms.DockStyle.Top;
                item.AutoSize = true;
                item.CloseClicked += new EventHandler(item_CloseClicked);
                newItem = true;
            }
            // The properties are filled in before a new item joins Controls, so it first appears
            // with its content; an existing item keeps its place in the stack.
            item.SetItemClickedHandler(function);
            item.Icon = icon;
            item.Text = message;
            item.Title = title;

            if (newItem)
            {
                Controls.Add(item);
            }
            PerformLayout();
        }

        void item_CloseClicked(object sender, EventArgs e)
        {
            WarningItem warningItem = sender as WarningItem;
            if (warningItem != null)
            {
                warningItem.SuppressWarning = true;
                Remove(warningItem.Name);
            }
        }


        public void Remove(string key)
        {
            if (this.Controls.ContainsKey(key))
            {
                // Remove only hides the control, keeping it and its suppressed state under the
                // key.
                this.Controls[key].Visible = false;
            }
        }

        public void Clear()
        {
            this.Controls.Clear();
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // Layout is redone whenever the parent resizes, so the docked items follow the new
            // width and re-measure their text.
            this.Parent.SizeChanged += new EventHandler(Parent_SizeChanged);
        }

        private void Parent_SizeChanged(object sender, EventArgs e)
        {
            this.PerformLayout();
        }
        #endregion Operations
    }
}
