/*
 * Collects objects into named groups and creates each group the first time its name is used
 * through the indexer, so Add and plain lookups share the same lazy creation. Enumeration yields
 * the groups in name order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvroRia.Collections
{ 
  public class GroupCollection : IEnumerable<Group>
  {
    /// <summary>
    /// Keyed by group name, with the group as the value; the sorted key order sets the enumeration
    /// order.
    /// </summary>
    private SortedList list = new SortedList();
    public GroupCollection()
    {
    }

    public void Add(String groupName, Object groupItem)
    {
      if (groupItem == null)
      {
        throw new ArgumentNullException("groupItem");
      }
      if (groupName.Length == 0)
      {
        throw new ArgumentException("No group name", "groupName");
      }
      this[groupName].Items.Add(groupItem);
    }

    public Group this[String groupName]
    {
      get
      {
        if (groupName.Length == 0)
        {
          throw new ArgumentException("No group name", "groupName");
        }
        // A name not yet stored gives null here, which leads to a new group being created and
        // stored.
        Group group = list[groupName] as Group;
        if (group == null)
        {
          group = new Group(groupName);
          list[groupName] = group;
        }
        return group;
      }
    }

    #region IEnumerable<Group> Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
    public IEnumerator<Group> GetEnumerator()
    {
      foreach (Group group in list.Values)
      {
        yield return group;
      }
    }

    #endregion
  }
}
