/*
 * XML definition data for the aim-combat-zone condition, read by
 * MyQuestConditionAimCombatZoneDefinition.Init: which swing directions must be aimed at and
 * whether an attack or a block must happen at the same time.
 */
using System;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.Quests.Conditions.AimCombatZone
{
	[MyObjectBuilderDefinition(null)]
	[System.Xml.Serialization.XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	[System.Xml.Serialization.XmlType("Quest.Conditions.AimCombatZone")]
	public class MyObjectBuilder_QuestConditionAimCombatZoneDefinition : MyObjectBuilder_QuestConditionBaseDefinition
	{
		/// <summary>
		/// Values must match the definition-side SwingDirection enum, because Init converts between
		/// the two with a plain cast.
		/// </summary>
		[Flags]
		public enum SwingDirection
		{
			None = 0,
			Left = 1,
			Forward = 2,
			Right = 4,

			All = Left | Forward | Right
		}

		/// <summary>
		/// Left null in XML, Init turns this into All, so every zone must be marked.
		/// </summary>
		public SwingDirection? SwingDirections = null;
		[System.Xml.Serialization.XmlAttribute]
		public bool AttackRequired;
		[System.Xml.Serialization.XmlAttribute]
		public bool BlockRequired;
	}
}
