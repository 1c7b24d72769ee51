/*
 * Identifies a diplomatic party as a pair of kind and numeric id, where the kind is a faction or a
 * player. Equality, hashing and ordering all use only that pair, so instances can serve as
 * dictionary keys and sort by kind, then id. The faction is not stored; it is looked up through
 * the faction manager each time it is read.
 */
using Medieval.GameSystems.Factions;
using System;

namespace Medieval.GameSystems.Factions
{
	public class MyDiplomaticParty : IComparable, IEquatable<MyDiplomaticParty>
	{
		public DiplomaticPartyType Type { get; private set; }
		public long Identity { get; private set; }

		/// <summary>
		/// Yields null for non-faction parties or when no faction manager exists.
		/// </summary>
		public MyFaction Faction
		{
			get
			{
				if (this.Type != DiplomaticPartyType.Faction)
				{
					return null;
				}
				MyFactionManager instance = MyFactionManager.Instance;
				if (instance == null)
				{
					return null;
				}
				return instance.GetFactionById(this.Identity);
			}
		}

		public MyDiplomaticParty(DiplomaticPartyType type, long id)
		{
			this.Type = type;
			this.Identity = id;
		}

		/// <summary>
		/// A null faction leaves Identity at its default of 0, still marked as a faction.
		/// </summary>
		public MyDiplomaticParty(MyFaction faction)
		{
			this.Type = DiplomaticPartyType.Faction;
			if (faction != null)
			{
				this.Identity = faction.FactionId;
			}
		}

		public MyDiplomaticParty(long identityId)
		{
			this.Type = DiplomaticPartyType.Player;
			this.Identity = identityId;
		}

		public override bool Equals(object obj)
		{
			MyDiplomaticParty otherParty = obj as MyDiplomaticParty;
			if (otherParty == null)
			{
				// Objects that are not parties fall back to reference equality.
				return base.Equals(obj);
			}
			return otherParty.Type == this.Type && otherParty.Identity == this.Identity;
		}

		public override string ToString()
		{
			if (this.Type == DiplomaticPartyType.Faction)
			{
				MyFaction faction = this.Faction;
				if (faction != null)
				{
					return faction.ToString();
				}
			}
			// Used for players and for factions the manager cannot find; a player with id 5 prints
			// "[Player] 5".
			return "[" + this.Type.ToString() + "] " + this.Identity.ToString();
		}

		public override int GetHashCode()
		{
			// Built from the same pair as Equals, so equal parties hash alike.
			return this.Identity.GetHashCode() + this.Type.GetHashCode();
		}

		public int CompareTo(object obj)
		{
			MyDiplomaticParty otherParty = obj as MyDiplomaticParty;
			if (otherParty == null)
			{
				// A null or non-party argument places this instance first.
				return -1;
			}
			int typeComparison = this.Type.CompareTo(otherParty.Type);
			if (typeComparison != 0)
			{
				return typeComparison;
			}
			return this.Identity.CompareTo(otherParty.Identity);
		}

		public static bool operator ==(MyDiplomaticParty a, MyDiplomaticParty b)
		{
			// Casting to object avoids recursing into this operator and covers both operands being
			// null.
			if ((object)a == (object)b)
			{
				return true;
			}
			if ((object)a == null || (object)b == null)
			{
				return false;
			}
			return a.Type == b.Type && a.Identity == b.Identity;
		}

		public static bool operator !=(MyDiplomaticParty a, MyDiplomaticParty b)
		{
			return !(a == b);
		}

		public static bool operator <(MyDiplomaticParty a, MyDiplomaticParty b)
		{
			return a.CompareTo(b) == -1;
		}

		public static bool operator >(MyDiplomaticParty a, MyDiplomaticParty b)
		{
			return a.CompareTo(b) == 1;
		}

		/// <summary>
		/// Delegates to the operator, so a null argument gives false.
		/// </summary>
		public bool Equals(MyDiplomaticParty other)
		{
			return this == other;
		}
	}
}
