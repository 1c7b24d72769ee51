/*
 * Defines the XML form of a bloom definition: each repeated Bloom element becomes one BloomData
 * whose values are attributes. Omitted attributes keep the initializers, which match the runtime
 * BloomData.Default.
 */
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Bloom
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_DynamicBloomDefinition : MyObjectBuilder_DynamicPropertyDefinitionBase
	{
		public class BloomData
		{
			/// <summary>
			/// Becomes the sort and lookup key; it is 0 when the attribute is absent.
			/// </summary>
			[XmlAttribute]
			public float SolarElevation;

			[XmlAttribute]
			public float Size = 4f;

			[XmlAttribute]
			public float Exposure = 5.0493073f;

			[XmlAttribute]
			public float LumaThreshold = 0.79881614f;

			[XmlAttribute]
			public float Emissiveness = 1.3083488f;

			[XmlAttribute]
			public float DepthSlope = 0.3f;

			[XmlAttribute]
			public float DepthStrength = 2f;

			[XmlAttribute]
			public float Multiplier = 0.35f;
		}

		[XmlElement("Bloom")]
		public BloomData[] Data;
	}
}
