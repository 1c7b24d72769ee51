/*
 * Empty XML builder that MyCircularDynamicPropertyDefinition is registered against and that the
 * fog builder derives from.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_CircularDynamicPropertyDefinition : MyObjectBuilder_DynamicPropertyDefinitionBase
	{
	}
}
