/*
 * Defines the XML form of a tonemapping definition: each Tonemap element carries a SolarElevation
 * attribute and child Luminance, Brightness and Other elements whose values are attributes.
 */
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using ObjectBuilders.Definitions.GUI;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Tonemapping
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
	public class MyObjectBuilder_DynamicTonemappingDefinition : MyObjectBuilder_DynamicPropertyDefinitionBase
	{
		public class TonemappingData
		{
			public class LuminanceSettings
			{
				[XmlAttribute]
				public float Constant = 0.13f;

				[XmlAttribute]
				public float Exposure = 1.1f;
			}

			public class BrightnessSettings
			{
				/// <summary>
				/// Starts as opaque white; the FactorHex attribute reads and writes this object's
				/// hex value.
				/// </summary>
				public ColorDefinitionRGBA Factor = new ColorDefinitionRGBA(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

				[XmlAttribute]
				public float Multiplier = 0.13f;

				[XmlAttribute]
				public string FactorHex
				{
					get
					{
						return Factor.Hex;
					}
					set
					{
						Factor.Hex = value;
					}
				}
			}

			public class OtherSettings
			{
				[XmlAttribute]
				public float WhitePoint = 15f;

				[XmlAttribute]
				public float Saturation = 1.2f;

				[XmlAttribute]
				public float Contrast = 1f;

				[XmlAttribute]
				public float Vibrance = 0.25f;
			}

			[XmlAttribute]
			public float SolarElevation;

			/// <summary>
			/// The groups are created by initializers, so a missing child element keeps all of that
			/// group's default values.
			/// </summary>
			public LuminanceSettings Luminance = new LuminanceSettings();

			public BrightnessSettings Brightness = new BrightnessSettings();

			public OtherSettings Other = new OtherSettings();
		}

		/// <summary>
		/// Each repeated Tonemap element becomes one entry; the definition's Init checks the array
		/// for null before reading it.
		/// </summary>
		[XmlElement("Tonemap")]
		public TonemappingData[] Data;
	}
}
