/*
 * Carries one in-place edit of a list view cell to its handlers: the item and subitem indexes, the
 * value as text, the editing control when there is one, and a Cancel flag handlers may set. The
 * indexes are fixed at construction, while text, control and Cancel can be changed by handlers.
 * The control is not serialized, so a deserialized copy has none.
 */
using System;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
    [Serializable]
    public class ListViewExEditEventArgs : EventArgs
    {
        [NonSerialized]
        private Control editControl;
        private string valueAsText;
        private int itemIndex;
        private int subItemIndex;
        private bool cancel;

        public Control EditControl
        {
            get
            {
                return editControl;
            }
            set
            {
                editControl = value;
            }
        }

        public string ValueAsText
        {
            get
            {
                return valueAsText;
            }
            set
            {
                valueAsText = value;
            }
        }

        public int Item
        {
            get
            {
                return itemIndex;
            }
        }

        public int SubItem
        {
            get
            {
                return subItemIndex;
            }
        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }

        public ListViewExEditEventArgs(int item, int subItem, string valueAsText)
        {
            this.itemIndex = item;
            this.subItemIndex = subItem;
            this.editControl = null;
            this.valueAsText = valueAsText;
        }

        public ListViewExEditEventArgs(int item, int subItem, Control editControl)
        {
            this.itemIndex = item;
            this.subItemIndex = subItem;
            this.editControl = editControl;
            // The text is read from the control once, here; later edits in the control do not
            // update ValueAsText, and a null control throws NullReferenceException.
            this.valueAsText = this.editControl.Text;
        }
    }
}
