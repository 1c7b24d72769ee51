/*
 * Base entry with a float key; CompareTo orders entries by that key so List.Sort puts them
 * ascending, and any other object compares as equal.
 */
using System;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base
{
	public class MyKeyedData : IComparable
	{
		public float Key { get; internal set; }

		public int CompareTo(object obj)
		{
			if (obj is MyKeyedData other)
			{
				return Key.CompareTo(other.Key);
			}
			return 0;
		}

		public override string ToString()
		{
			return $"[{Key:0.00}]";
		}
	}
}
