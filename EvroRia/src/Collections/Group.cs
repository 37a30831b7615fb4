/*
 * A named holder for an untyped, changeable list of items; the constructor rejects an empty name
 * with an ArgumentException.
 */
using System;
using System.Collections;

namespace EvroRia.Collections {
   public class Group {
      private string name;
      public string Name {
         get { return name; }
      }

      /// <summary>
      /// Callers get this list itself, not a copy, so they add and remove items directly.
      /// </summary>
      private ArrayList items = new ArrayList();
      public ArrayList Items {
         get { return items; }
      }

      public Group(string name) {
         if ( name.Length == 0 ) {
            throw new ArgumentException("No group name", "name");
         }
         this.name = name;
      }
   }
}
