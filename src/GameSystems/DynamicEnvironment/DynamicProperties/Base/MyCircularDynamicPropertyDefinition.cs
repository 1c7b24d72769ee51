/*
 * Looks up keyed entries on a wrapping 0..1 axis. An exact key match returns the stored entry, and
 * a key between two entries blends them through the subclass's Lerp. A key before the first entry
 * or after the last blends from the last entry to the first across the seam. m_data must be sorted
 * ascending by key.
 */
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base
{
	[MyDefinitionType(typeof(MyObjectBuilder_CircularDynamicPropertyDefinition), null)]
	public abstract class MyCircularDynamicPropertyDefinition : MyDynamicPropertyDefinitionBase
	{
		public override MyKeyedData GetValue(float key)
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
			if (key < 0f || key > 1f)
			{
				key = MathHelper.Clamp(key, 0f, 1f);
			}
			float weight = 0f;
			MyKeyedData firstData = m_data[0];
			MyKeyedData lastData = m_data[m_data.Count - 1];
			if (key < firstData.Key || key > lastData.Key)
			{
				float firstKey = firstData.Key;
				float gapAfterLast = 1f - lastData.Key;
				// The seam span is the gap from the last key up to 1 plus the gap from 0 to the
				// first key; with keys 0.2 and 0.8 it is 0.4, so key 0.1 gives weight 0.75 and key
				// 0.9 gives weight 0.25.
				float seamSpan = firstKey + gapAfterLast;
				if (key < firstData.Key)
				{
					weight = (gapAfterLast + key) / seamSpan;
				}
				else
				{
					weight = (key - lastData.Key) / seamSpan;
				}
				return Lerp(lastData, firstData, weight);
			}
			int nextIndex = m_data.FindIndex((MyKeyedData x) => x.Key > key);
			MyKeyedData value1 = m_data[nextIndex - 1];
			MyKeyedData value2 = m_data[nextIndex];
			weight = (key - value1.Key) / (value2.Key - value1.Key);
			return Lerp(value1, value2, weight);
		}
	}
}
