/*
 * Orders list view rows so that hierarchical group items stay under their parents. When two items
 * sit at different levels, the deeper one is replaced by its parent, recursively, until the levels
 * match. Items at the same level under different parents are ordered as their parents are. Items
 * under the same parent are kept in list view index order for SortOrder.None, and otherwise
 * compared by ordinal text, reversed for Descending. Items that are not group items count as level
 * 0.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace EvroRia.Windows.Forms
{
   // Sorter Comparer
   public class ListViewExItemComparer : IComparer {
      private System.Windows.Forms.SortOrder _SortOrder;
      public System.Windows.Forms.SortOrder Sorting{
         get{ return _SortOrder;}
      }

      public ListViewExItemComparer(System.Windows.Forms.SortOrder sortOrder){
         _SortOrder = sortOrder;
      }

      /// <summary>
      /// Compares the order of two listview objects
      /// </summary>
      /// <param name="x">Object 1</param>
      /// <param name="y">Object 2</param>
      /// <returns>How to Order</returns>
      public int Compare(object x, object y) {
         int result = 0;
         ListViewExGroupItem xObj = x as ListViewExGroupItem;
         ListViewExGroupItem yObj = y as ListViewExGroupItem;

         // An item that is not a group item counts as level 0.
         int xLevel = xObj != null ? xObj.Level : 0;
         int yLevel = yObj != null ? yObj.Level : 0;

         if ( xLevel == yLevel ) {
            if ( xObj != null && yObj != null && xObj.Parent != yObj.Parent ) {
               // Example: two level-1 items under level-0 parents P and Q sort as P and Q do, so
               // each child stays with its own parent.
               result = Compare(xObj.Parent, yObj.Parent);
            }
            else if ( _SortOrder == SortOrder.None ) {
               // will effectively display items in the order they were added
               System.Windows.Forms.ListViewItem objListItem = x as System.Windows.Forms.ListViewItem;
               System.Windows.Forms.ListViewItem y1 = y as System.Windows.Forms.ListViewItem;
               // Example: indexes 2 and 5 give -1, so items keep the order in which they were
               // added.
               if ( objListItem.Index < y1.Index ) {
                  result = -1;
               }
               else {
                  result = 1;
               }
            }
            else {
               result = CompareDefault(x, y);
               if ( _SortOrder == SortOrder.Descending ) {
                  result *= -1;
               }
            }
         }
         else if ( xObj == null) {
            // A level-0 row is compared with the ancestor of the deeper item that sits on its
            // level.
            result = Compare(x, yObj.Parent);
         }
         else if ( yObj == null) {
            result = Compare(xObj.Parent, y);
         }
         else if ( xLevel > yLevel) {
            // A direct child sorts right after its parent.
            if ( yObj == xObj.Parent ) {
               result = 1;
            }
            else {
               result = Compare(xObj.Parent, yObj);
            }
         }
         else if ( xLevel < yLevel) {
            // Mirrors the case above: the parent sorts before its child.
            if ( xObj == yObj.Parent ) {
               result = -1;
            }
            else {
               result = Compare(xObj, yObj.Parent);
            }
         }

         return result;
      }
    
      /// <summary>
      /// Sort key for items under the same parent: ordinal comparison of the item text. Subclasses
      /// can override it, and Compare reverses its result for descending order.
      /// </summary>
      public virtual int CompareDefault(object x, object y) {
         System.Windows.Forms.ListViewItem objListItem = x as System.Windows.Forms.ListViewItem;
         System.Windows.Forms.ListViewItem y1 = y as System.Windows.Forms.ListViewItem;

         return String.CompareOrdinal(objListItem.Text, y1.Text);
      }
   }
}
