/*
 * Empty XML builder for the keyed-property definition base; the bloom, tonemapping and circular
 * builders derive from it.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_DynamicPropertyDefinitionBase : MyObjectBuilder_DefinitionBase
	{
	}
}
