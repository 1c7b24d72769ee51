/*
 * Defines a death message for a set of damage types. Init turns the builder's damage type strings
 * into hashes and the two message strings into text ids. MatchesDamageType then tests whether a
 * given damage type is in the set.
 */
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.GameSystems.DeathNotifications
{
	[MyDefinitionType(typeof(MyObjectBuilder_DeathMessageDefinition))]
	public class MyDeathMessageDefinition : MyDefinitionBase
	{
		/// <summary>
		/// Uses the MyStringHash comparer, so duplicate damage type names collapse to one entry.
		/// </summary>
		private HashSet<MyStringHash> m_damageTypes = new HashSet<MyStringHash>(MyStringHash.Comparer);

		public IReadOnlyCollection<MyStringHash> DamageTypes => m_damageTypes;

		public MyStringId Message { get; private set; }

		public MyStringId AttributedMessage { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_DeathMessageDefinition definitionBuilder = builder as MyObjectBuilder_DeathMessageDefinition;
			m_damageTypes.Clear();
			// With no damage types listed, the set stays empty and MatchesDamageType returns false
			// for every type.
			if (definitionBuilder.DamageTypes != null)
			{
				string[] damageTypes = definitionBuilder.DamageTypes;
				foreach (string text in damageTypes)
				{
					MyStringHash damageType = MyStringHash.GetOrCompute(text);
					m_damageTypes.Add(damageType);
				}
			}
			// Message takes only the victim's name, while AttributedMessage also takes the
			// attacker's name.
			Message = MyStringId.GetOrCompute(definitionBuilder.Message);
			AttributedMessage = MyStringId.GetOrCompute(definitionBuilder.AttributedMessage);
		}

		public bool MatchesDamageType(MyStringHash damageType)
		{
			return m_damageTypes.Contains(damageType);
		}
	}
}
