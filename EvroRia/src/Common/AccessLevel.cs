/*
 * Pairs a display name with an integer level; ToString returns the name, and equality stays by
 * reference because Equals and GetHashCode defer to object.
 */
using System;

namespace EvroRia.Common
{
   public sealed class AccessLevel
	{
      public AccessLevel( string name, Int32 level )
		{
			this.Level = level;
			this.Name = name;
		}

      public string Name { get; private set; }
      public Int32 Level { get; private set; }
      public override string ToString() {
         return Name;
      }
      public override bool Equals(object obj) {
         return base.Equals (obj);
      }
      public override int GetHashCode() {
         return base.GetHashCode ();
      }
   }
}
