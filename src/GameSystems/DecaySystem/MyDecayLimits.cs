/*
 * Counts entities per definition type against a configured maximum, and keeps one running total of
 * how far all types together exceed their limits, so `IsAnyOverLimit` needs no scan. Only types
 * that have a limit are counted: `IncreaseCount`, `DecreaseCount` and `IsOverLimit` ignore any
 * other type. Limits can be changed at any time through `SetMaxLimit`, which keeps the running
 * total correct.
 */
using System.Collections.Generic;
using VRage.Game;

namespace Medieval.GameSystems.DecaySystem
{
	/// <summary>
	/// Keeps track of the count of entites per type
	/// </summary>
	internal class MyDecayLimits
	{
		private readonly Dictionary<MyDefinitionId, short> m_limitsPerType;

		private Dictionary<MyDefinitionId, short> m_currentCountPerType =
			new Dictionary<MyDefinitionId, short>(MyDefinitionId.Comparer);

		/// <summary>
		/// Sum over all limited types of (count - limit) where count exceeds limit; e.g. limit 2
		/// with count 5 contributes 3.
		/// </summary>
		private int m_overLimitCtr;

		internal MyDecayLimits(Dictionary<MyDefinitionId, short> limitsPerType)
		{
			m_limitsPerType = limitsPerType;

			foreach (var type in limitsPerType.Keys)
			{
				m_currentCountPerType.Add(type, 0);
			}
		}

		internal void SetMaxLimit(MyDefinitionId typeDef, short maxLimit)
		{
			short count;
			m_currentCountPerType.TryGetValue(typeDef, out count);

			short oldLimit;
			// The old excess is removed before the new one is added, e.g. count 5, old limit 3,
			// new limit 4: total -2 then +1.
			if (m_limitsPerType.TryGetValue(typeDef, out oldLimit) && count > oldLimit)
			{
				m_overLimitCtr -= count - oldLimit;
			}

			m_limitsPerType[typeDef] = maxLimit;

			if (count > maxLimit)
			{
				m_overLimitCtr += count - maxLimit;
			}
			if (!m_currentCountPerType.ContainsKey(typeDef))
			{
				m_currentCountPerType.Add(typeDef, 0);
			}
		}

		internal void IncreaseCount(MyDefinitionId typeDef)
		{
			if (!m_limitsPerType.ContainsKey(typeDef))
			{
				return;
			}

			if (++m_currentCountPerType[typeDef] > m_limitsPerType[typeDef])
			{
				++m_overLimitCtr;
			}
		}

		internal void DecreaseCount(MyDefinitionId typeDef)
		{
			if (!m_limitsPerType.ContainsKey(typeDef))
			{
				return;
			}

			// After the decrement, count >= limit means the count was above the limit before, so
			// the excess shrinks by one.
			if (--m_currentCountPerType[typeDef] >= m_limitsPerType[typeDef])
			{
				--m_overLimitCtr;
			}
		}

		internal bool IsOverLimit(MyDefinitionId typeDef)
		{
			if (!m_limitsPerType.ContainsKey(typeDef))
			{
				return false;
			}

			return m_currentCountPerType[typeDef] > m_limitsPerType[typeDef];
		}

		internal bool IsAnyOverLimit => m_overLimitCtr > 0;
	}
}
