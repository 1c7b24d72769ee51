/*
 * Saved runtime state for the aim-combat-zone quest condition, holding its progress as an integer.
 */
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.Quests.Conditions.AimCombatZone
{
	[MyObjectBuilderDefinition(null)]
	[System.Xml.Serialization.XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_QuestConditionAimCombatZone : MyObjectBuilder_QuestConditionBase
	{
		/// <summary>
		/// Bit mask of the directions already completed; Serialize writes it from the runtime
		/// condition's flags enum and Deserialize casts it back.
		/// </summary>
		public int MarkedZones;
	}
}
