/*
 * Describes an equipment type as an electronics family paired with a name, and finds the types
 * that match the channels currently connected. The parameterless search collects the equipment
 * categories of the active channels and runs the per-category search on each. That search reads a
 * name from each online or log-file channel in the category, then pairs the first usable name with
 * every family of those channels whose name list contains it. Values compare and sort by family
 * first, then by ordinal name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SapiLayer1;

namespace EvroRia.Common
{
	public struct EquipmentType : IEquatable<EquipmentType>, IComparable<EquipmentType>
	{
		private readonly ElectronicsFamily family;
		private readonly string name;

		internal EquipmentType(ElectronicsFamily family, string equipmentType)
		{
			this.family = family;
			this.name = equipmentType;
		}

		public static IEnumerable<EquipmentType> ConnectedEquipmentTypes()
		{
			// Categories come from every active channel, online or not. Duplicates are removed so
			// each category is searched once, and the per-category results are concatenated.
			return from category in (from channel in SapiManager.GlobalInstance.ActiveChannels
									 select channel.Ecu.EquipmentCategory()).Distinct()
				   from type in EquipmentType.ConnectedEquipmentTypes(category)
				   select type;
		}

		public static IEnumerable<EquipmentType> ConnectedEquipmentTypes(string category)
		{
			// ToList fixes the set of matching channels at call time, while the family query below
			// stays deferred until the result is enumerated.
			List<Channel> connectedEqptChannels = (from Channel c in SapiManager.GlobalInstance.ActiveChannels
																						 where (c.Online || c.LogFile != null) && c.Ecu.EquipmentCategory() == category
																						 select c).ToList<Channel>();

			// The first non-blank name reported by a channel in the category is used.
			string equipmentTypeName = (from c in connectedEqptChannels
																	let directName = GetDirectEquipmentName(c)
																	where !String.IsNullOrWhiteSpace(directName)
																	select directName).FirstOrDefault<String>(equipment => !String.IsNullOrWhiteSpace(equipment));

			// When no channel in the category reports a non-blank name, the result is empty, even
			// if families exist.
			if (!String.IsNullOrWhiteSpace(equipmentTypeName))
			{
				// Every returned value shares the one chosen name. For example, two compatible
				// families that both list it yield two values that differ only in family.
				IEnumerable<ElectronicsFamily> compatibleFamilies = from items in ElectronicsFamily.InDevices(from channel in connectedEqptChannels
																																						 select channel.Ecu)
																														where (ElectronicsFamily.GetEquipmentNames(items).Contains(equipmentTypeName))
																														select items;

				return from family in compatibleFamilies
							 select new EquipmentType(family, equipmentTypeName);
			}

			return Enumerable.Empty<EquipmentType>();
		}

		/// <summary>
		/// Returns null when a non-roll-call channel has no CO_EquipmentType entry. A null channel
		/// throws ArgumentNullException.
		/// </summary>
		private static string GetDirectEquipmentName(Channel channel)
		{
			string name = null;
			if (channel == null)
				throw new ArgumentNullException("channel", "Must provide a valid channel");

			// Roll-call channels take the name fixed by their diagnosis variant instead of reading
			// it from ECU info.
			if (!channel.IsRollCall)
			{
				var eqptType = channel.EcuInfos["CO_EquipmentType"];
				if (eqptType != null)
				{
					name = eqptType.Value;
				}
			}
			else
			{
				name = channel.DiagnosisVariant.FixedEquipmentType;
			}

			return name;
		}

		public ElectronicsFamily Family
		{
			get
			{
				return this.family;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		#region Const

		/// <summary>
		/// Holds the default value of both fields, so its name is null.
		/// </summary>
		public static readonly EquipmentType Empty = new EquipmentType();

		#endregion

		#region Implementation

		#region IEquatable

		public override int GetHashCode()
		{
			return HashCode.HashWith(HashCode.HashWith(HashCode.InitialHash, family), name);
		}

		public override bool Equals(object obj)
		{
			return obj is EquipmentType && Equals((EquipmentType)obj);
		}

		public override string ToString()
		{
			return "{ Name=" + this.name + ", Family=" + this.family.ToString() + " }";
		}

		public static bool operator ==(EquipmentType left, EquipmentType right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(EquipmentType left, EquipmentType right)
		{
			return !left.Equals(right);
		}

		#endregion

		#region IComparable

		public static bool operator >(EquipmentType left, EquipmentType right)
		{
			return left.CompareTo(right) > 0;
		}

		public static bool operator <(EquipmentType left, EquipmentType right)
		{
			return left.CompareTo(right) < 0;
		}

		public static bool operator >=(EquipmentType left, EquipmentType right)
		{
			return (left > right || left == right);
		}

		public static bool operator <=(EquipmentType left, EquipmentType right)
		{
			return (left < right || left == right);
		}
		#endregion

		#region IEquatable<EquipmentType> Members

		public bool Equals(EquipmentType other)
		{
			// Names compare with string ==, which is ordinal and case-sensitive, so two null names
			// are equal.
			return this.name == other.name && this.family == other.family;
		}

		#endregion

		#region IComparable<EquipmentType> Members

		/// <summary>
		/// Orders by family and breaks ties with an ordinal name comparison. Within one family, "A"
		/// sorts before "B", and "B" sorts before "a" because uppercase letters have lower code
		/// points.
		/// </summary>
		public int CompareTo(EquipmentType other)
		{
			var ret = this.family.CompareTo(other.Family);
			if (ret == 0)
			{
				ret = String.CompareOrdinal(this.name, other.Name);
			}

			return ret;
		}
		#endregion

		#endregion
	}
}
