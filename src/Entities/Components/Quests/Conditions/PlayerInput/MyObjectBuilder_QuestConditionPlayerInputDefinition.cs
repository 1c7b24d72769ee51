/*
 * XML definition data for the player-input condition, serialized under the type name
 * Quest.Conditions.PlayerInput, with one string Key read from an XML attribute.
 */
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.Entities.Components.Quests.Conditions.PlayerInput
{
	[MyObjectBuilderDefinition(null)]
	[System.Xml.Serialization.XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	[System.Xml.Serialization.XmlType("Quest.Conditions.PlayerInput")]
	public class MyObjectBuilder_QuestConditionPlayerInputDefinition : MyObjectBuilder_QuestConditionBaseDefinition
	{
		[System.Xml.Serialization.XmlAttribute]
		public string Key;
	}
}
