/*
 * Holds a key-sorted list of entries and answers lookups in one of three ways: an exact match,
 * clamping to the first or last entry outside their range, or linear blending of the two
 * neighbouring entries through the subclass's Lerp.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base
{
	[MyDefinitionType(typeof(MyObjectBuilder_DynamicPropertyDefinitionBase), null)]
	public abstract class MyDynamicPropertyDefinitionBase : MyDefinitionBase
	{
		protected List<MyKeyedData> m_data = new List<MyKeyedData>();

		public abstract MyKeyedData Default { get; }

		public abstract MyKeyedData Lerp(MyKeyedData value1, MyKeyedData value2, float value);

		public virtual MyKeyedData GetValue(float key)
		{
			if (m_data.Count == 0)
			{
				return null;
			}
			if (m_data.Count == 1)
			{
				return m_data[0];
			}
			foreach (MyKeyedData datum in m_data)
			{
				if (datum.Key == key)
				{
					return datum;
				}
			}
			MyKeyedData firstData = m_data[0];
			MyKeyedData lastData = m_data[m_data.Count - 1];
			if (key < firstData.Key)
			{
				return firstData;
			}
			if (key > lastData.Key)
			{
				return lastData;
			}
			// FindIndex returns the first entry with a larger key, which exists and is above index
			// 0 because the key lies strictly inside the range; keys 0.2 and 0.6 with key 0.5 give
			// weight 0.75.
			int nextIndex = m_data.FindIndex((MyKeyedData x) => x.Key > key);
			MyKeyedData lowerData = m_data[nextIndex - 1];
			MyKeyedData upperData = m_data[nextIndex];
			return Lerp(lowerData, upperData, (key - lowerData.Key) / (upperData.Key - lowerData.Key));
		}
	}
}
