/*
 * Saved state for the player-input condition, with no fields beyond the base builder's completion
 * data.
 */
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.Quests.Conditions.PlayerInput
{
	[MyObjectBuilderDefinition(null)]
	[System.Xml.Serialization.XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_QuestConditionPlayerInput : MyObjectBuilder_QuestConditionBase
	{
	}
}
