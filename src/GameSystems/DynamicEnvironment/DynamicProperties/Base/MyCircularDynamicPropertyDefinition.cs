using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base
{
	/// <summary>
	/// Keys lie in the range 0 to 1 and form a loop. Outside the first and last keys, lookup blends
	/// from the last key to the first across the 1→0 seam instead of clamping.
	/// </summary>
	[MyDefinitionType(typeof(MyObjectBuilder_CircularDynamicPropertyDefinition), null)]
	public abstract class MyCircularDynamicPropertyDefinition : MyDynamicPropertyDefinitionBase
	{
		/// <summary>
		/// This lookup requires m_data to be sorted by key.
		/// </summary>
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
			// Queries outside the range 0 to 1 are pinned to the ends of the cycle and do not
			// wrap.
			if (key < 0f || key > 1f)
			{
				key = MathHelper.Clamp(key, 0f, 1f);
			}
			float value = 0f;
			MyKeyedData myKeyedData = m_data[0];
			MyKeyedData myKeyedData2 = m_data[m_data.Count - 1];
			// The span across the seam equals the gap after the last key plus the gap before the
			// first. For example, with keys 0.2 and 0.8 the span is 0.4. A query of 0.1 gives a
			// weight of (0.2+0.1)/0.4 = 0.75, and a query of 0.9 gives 0.1/0.4 = 0.25.
			if (key < myKeyedData.Key || key > myKeyedData2.Key)
			{
				float key2 = myKeyedData.Key;
				float num = 1f - myKeyedData2.Key;
				float num2 = key2 + num;
				if (key < myKeyedData.Key)
				{
					value = (num + key) / num2;
				}
				else
				{
					value = (key - myKeyedData2.Key) / num2;
				}
				// The last key is the starting point and the first key is the end point, because
				// the blend runs forward through the seam.
				return Lerp(myKeyedData2, myKeyedData, value);
			}
			// The index is never 0 or -1 here, because the key lies strictly inside the first and
			// last keys and exact matches have already been returned.
			int num3 = m_data.FindIndex((MyKeyedData x) => x.Key > key);
			MyKeyedData value1 = m_data[num3 - 1];
			MyKeyedData value2 = m_data[num3];
			value = (key - value1.Key) / (value2.Key - value1.Key);
			return Lerp(value1, value2, value);
		}
	}
}
