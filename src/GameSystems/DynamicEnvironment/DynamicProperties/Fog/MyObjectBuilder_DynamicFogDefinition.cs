/*
 * Defines the XML form of a fog definition: each Fog element gives TimeOfDay, Multiplier, Density
 * and a hex Color attribute.
 */
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using ObjectBuilders.Definitions.GUI;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Fog
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_DynamicFogDefinition : MyObjectBuilder_CircularDynamicPropertyDefinition
	{
		public class FogData
		{
			[XmlAttribute]
			public float TimeOfDay;

			[XmlAttribute]
			public float Multiplier;

			[XmlAttribute]
			public float Density;

			public ColorDefinitionRGBA Color = new ColorDefinitionRGBA(0, 0, 0, byte.MaxValue);

			/// <summary>
			/// Forwards the hex string to and from the Color object, which starts as opaque black,
			/// so an absent attribute leaves black.
			/// </summary>
			[XmlAttribute("Color")]
			public string ColorHex
			{
				get
				{
					return Color.Hex;
				}
				set
				{
					Color.Hex = value;
				}
			}
		}

		[XmlElement("Fog")]
		public FogData[] Data;
	}
}
