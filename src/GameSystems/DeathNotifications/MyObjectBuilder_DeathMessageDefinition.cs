/*
 * Serialized data for a death message definition: the damage types it applies to and the two
 * message text ids.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.GameSystems.DeathNotifications
{
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	[MyObjectBuilderDefinition(null)]
	public class MyObjectBuilder_DeathMessageDefinition : MyObjectBuilder_DefinitionBase
	{
		/// <summary>
		/// Each damage type is written as its own repeated DamageType element.
		/// </summary>
		[XmlElement("DamageType")]
		public string[] DamageTypes;

		public string Message;

		public string AttributedMessage;
	}
}
