/*
 * Holds qualifier groups that all share one QualifierTypes value fixed at construction. Inserts
 * and replacements reject null groups and groups typed otherwise, then stamp the collection's type
 * onto each accepted group's items, so a group typed None is adopted. CopyTo inserts this
 * collection's groups into another collection of the same type.
 */
using System;

using EvroRia.Common;

namespace EvroRia.Collections
{
    public class QualifierGroupCollection : NotifyCollection<QualifierGroup>
    {
        QualifierTypes allowedTypes;

        public QualifierGroupCollection(QualifierTypes allowedTypes)
        {
            if (allowedTypes == QualifierTypes.None)
            {
                throw new ArgumentException("type must be a valid QualifierTypes value", "allowedTypes");
            }
            this.allowedTypes = allowedTypes;
        }

        public void CopyTo(QualifierGroupCollection collection, int index)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection", "collection must be valid");
            }
            if (collection.allowedTypes != allowedTypes)
            {
                throw new ArgumentException("collection types must match", "collection");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index", index, "index must be zero-based");
            }
            if (index >= collection.Count)
            {
                throw new ArgumentException("index must be within the constraints of the collection", "collection");
            }

            // Writes through Items, so the target raises no events and skips its checks; the types
            // already match. Index must fall inside the target's current items, so an empty target
            // always throws. Example: a target of 3, index 1 and two groups here put them at 1 and
            // 2, moving the target's old items from 1 on to 3 and 4.
            foreach (QualifierGroup group in this.Items)
            {
                collection.Items.Insert(index, group);
                ++index;
            }       
        }

        protected override void InsertItem(int index, QualifierGroup item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "group cannot be null");
            }
            if (item.Items.AllowedTypes != allowedTypes && item.Items.AllowedTypes != QualifierTypes.None)
            {
                throw new ArgumentException("group type must match that of collection", "item");
            }

            // Stamped before the base insert, so ItemAdded handlers see the group already typed.
            item.Items.AllowedTypes = allowedTypes;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, QualifierGroup item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item cannot be null");
            }
            if (item.Items.AllowedTypes != allowedTypes && item.Items.AllowedTypes != QualifierTypes.None)
            {
                throw new ArgumentException("group type must match that of collection", "item");
            }

            item.Items.AllowedTypes = allowedTypes;
            base.SetItem(index, item);
        }
    }
}
