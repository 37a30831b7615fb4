using System;
using System.ComponentModel;
using System.Drawing;

namespace EvroRia.Windows.Forms.Themed
{
     /// <summary>
     /// Extends EventArgs just like ItemChangedEventArgs
     /// </summary>
     public class SubItemValueChangedEventArgs : EventArgs
     {
          private CustomListViewSubItem subItem;

          /// <summary>
          /// Getter for subItem property
          /// </summary>
          public CustomListViewSubItem SubItem
          {
              get { return subItem; }
          }
          /// <summary>
          /// Creates a new SubItemValueChangedEventArgs object.
          /// </summary>
          /// <param name="subItem"></param>
          public SubItemValueChangedEventArgs(CustomListViewSubItem subItem)
          {
               // The argument holds the sub item itself, so handlers read its current values
               // rather than a snapshot.
               this.subItem = subItem;
          }
     }

     /// <summary>
    /// Class for CustomListView SubItems, it implements SubItemValueChangedEventArgs and 
    /// ToolTipText and overrides the type converter
     /// </summary>
     [TypeConverter(typeof(CustomListViewSubItemTypeConverter))]
     public class CustomListViewSubItem
     {
          // attributes (PRIVATE)
          private string text;
          private string toolTipText;

          /// <summary>
          /// Null means no colour has been set on this sub item.
          /// </summary>
          private Nullable<Color> backColor = null;
          private Nullable<Color> foreColor = null;
          
          private EventHandler<SubItemValueChangedEventArgs> itemChanged;

        #region Properties

        [Localizable(true)]
        public string Text
          {
               get {return text;}
               // Text and ToolTipText raise ItemChanged on every assignment, even when the value
               // is unchanged, unlike the colour setters below.
               set {text = value; this.OnItemChanged();}
        }

        [Localizable(true)]
        public string ToolTipText
        {
            get { return toolTipText; }
            set { toolTipText = value; this.OnItemChanged(); }
        }

          public Nullable<Color> BackColor
          {
               get {return backColor;}
               
               set 
               { 
                    // Nullable comparison treats two nulls as equal, so assigning null again
                    // raises no event.
                    if (backColor != value)
                    {
                         backColor = value;
                         this.OnItemChanged();
                    }
               }
        }

          public Nullable<Color> ForeColor
          {
               get {return foreColor;}
               
               set 
               { 
                    if (foreColor != value)
                    {
                         foreColor = value;
                         this.OnItemChanged();
                    }
               }
          }

        #endregion

        /// <summary>
          /// EventHandler fires when the item data property changes
          /// </summary>
          private void OnItemChanged()
          {
               if (this.itemChanged != null)
               {
                    // Handlers run synchronously on the thread that set the property, with this
                    // sub item as both sender and payload.
                    itemChanged(this, new SubItemValueChangedEventArgs(this));
               }
          }

          /// <summary>
          /// External method to subscribe to OnItemChanged event
          /// </summary>
          public event EventHandler<SubItemValueChangedEventArgs> ItemChanged
          {
               add
               {
                    // Lock-free subscription: a combined delegate is built and published only if
                    // the field still holds the value read. If another thread changed it
                    // meanwhile, CompareExchange returns the newer value and the loop retries from
                    // it.
                    EventHandler<SubItemValueChangedEventArgs> eventHandler = itemChanged;
                    EventHandler<SubItemValueChangedEventArgs> eventHandler2;
                    do
                    {
                         eventHandler2 = eventHandler;
                         EventHandler<SubItemValueChangedEventArgs> value2 = (EventHandler<SubItemValueChangedEventArgs>)Delegate.Combine(eventHandler2, value);
                         eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<SubItemValueChangedEventArgs>>(ref itemChanged, value2, eventHandler2);
                    }
                    while (eventHandler != eventHandler2);
               }
               remove
               {
                    // Same retry loop for removal. Removing a handler that was never added leaves
                    // the list as it was.
                    EventHandler<SubItemValueChangedEventArgs> eventHandler = itemChanged;
                    EventHandler<SubItemValueChangedEventArgs> eventHandler2;
                    do
                    {
                         eventHandler2 = eventHandler;
                         EventHandler<SubItemValueChangedEventArgs> value2 = (EventHandler<SubItemValueChangedEventArgs>)Delegate.Remove(eventHandler2, value);
                         eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<SubItemValueChangedEventArgs>>(ref itemChanged, value2, eventHandler2);
                    }
                    while (eventHandler != eventHandler2);
               }
          }
     }
}
