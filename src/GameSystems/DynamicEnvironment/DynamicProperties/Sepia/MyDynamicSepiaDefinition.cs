/*
 * Defines a sepia post-processing property as keyframes keyed by solar elevation, built from Sepia
 * XML elements. Init loads and sorts the entries, and Lerp blends strength and both colours
 * between two keyframes. The static Apply clones a value, passes it through BeforeApplication
 * subscribers and writes it into MyPostprocessSettingsWrapper.Settings.Data. Colours travel from
 * hex XML attributes to ColorDefinitionRGBA, then to Color, then to Vector3 for the renderer.
 */
using System.Xml.Serialization;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using ObjectBuilders.Definitions.GUI;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRageMath;
using VRageRender;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Sepia
{
	[MyDefinitionType(typeof(MyObjectBuilder_DynamicSepiaDefinition))]
	public class MyDynamicSepiaDefinition : MyDynamicPropertyDefinitionBase
	{
        public delegate void ModifierHandler(SepiaData data);
        /// <summary>
        /// Subscribers receive a clone and may edit it before it is written to the post-process
        /// settings. Because the setters are internal, only handlers in this assembly can change
        /// its values.
        /// </summary>
        public static event ModifierHandler BeforeApplication;

		public override MyKeyedData Default => SepiaData.Default;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_DynamicSepiaDefinition definitionBuilder = builder as MyObjectBuilder_DynamicSepiaDefinition;
			// Clearing first makes a repeated Init replace the keyframes instead of adding to
			// them. A null Data array leaves the list empty.
			m_data.Clear();
			if (definitionBuilder.Data != null)
			{
				MyObjectBuilder_DynamicSepiaDefinition.SepiaData[] data = definitionBuilder.Data;
				foreach (MyObjectBuilder_DynamicSepiaDefinition.SepiaData entryBuilder in data)
				{
					SepiaData entry = new SepiaData();
					entry.Init(entryBuilder);
					m_data.Add(entry);
				}
			}
			m_data.Sort();
		}

		/// <summary>
		/// Strength is blended as a float and the colours with Color.Lerp; for example, Strength
		/// from 0 to 0.8 at value 0.5 gives 0.4. Null or mismatched inputs return the other input
		/// unblended.
		/// </summary>
		public override MyKeyedData Lerp(MyKeyedData value1, MyKeyedData value2, float value)
		{
			SepiaData fromData = value1 as SepiaData;
			SepiaData toData = value2 as SepiaData;
			if (fromData == null || toData == null)
			{
				return fromData ?? toData;
			}
			return new SepiaData
			{
				Strength = MathHelper.Lerp(fromData.Strength, toData.Strength, value),
				LightColor = Color.Lerp(fromData.LightColor, toData.LightColor, value),
				DarkColor = Color.Lerp(fromData.DarkColor, toData.DarkColor, value)
			};
		}

		/// <summary>
		/// Unlike the atmosphere Apply, there is no planet check here. The values go straight into
		/// the shared post-process settings.
		/// </summary>
		public static void Apply(MyKeyedData value)
        {
			SepiaData data = (value as SepiaData)?.Clone();
            BeforeApplication?.Invoke(data);

            MyPostprocessSettingsWrapper.Settings.Data.SepiaStrength = data.Strength;
			MyPostprocessSettingsWrapper.Settings.Data.LightColor = (Vector3)data.LightColor;
			MyPostprocessSettingsWrapper.Settings.Data.DarkColor = (Vector3)data.DarkColor;
		}

		public class SepiaData : MyKeyedData
		{
			public static SepiaData Default = new SepiaData
			{
				Key = 0f,
				Strength = 0f,
				LightColor = Color.White,
				DarkColor = new Color(0, 8, 16)
			};

			public float Strength { get; internal set; }
			public Color LightColor { get; internal set; }
			public Color DarkColor { get; internal set; }

			/// <summary>
			/// The explicit casts convert the builder's ColorDefinitionRGBA values to Color, and
			/// SolarElevation becomes the Key.
			/// </summary>
			public void Init(MyObjectBuilder_DynamicSepiaDefinition.SepiaData builder)
			{
				Key = builder.SolarElevation;

				Strength = builder.Strength;
				LightColor = (Color)builder.LightColor;
				DarkColor = (Color)builder.DarkColor;
			}

			public override string ToString()
			{
				return $"Sepia {base.ToString()}: {Strength}, {LightColor.ToHex()}, {DarkColor.ToHex()}";
			}

			public SepiaData Clone()
			{
				return new SepiaData
				{
					Key = Key,
					Strength = Strength,
					LightColor = LightColor,
					DarkColor = DarkColor
				};
			}
		}
	}

    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_DynamicSepiaDefinition : MyObjectBuilder_DynamicPropertyDefinitionBase
    {
        public class SepiaData
        {
            [XmlAttribute]
            public float SolarElevation = 0;

            [XmlAttribute]
            public float Strength;

            /// <summary>
            /// LightColorHex and DarkColorHex are the serialized forms. They delegate to the Hex
            /// property of the ColorDefinitionRGBA fields below, so reading the XML sets those
            /// fields.
            /// </summary>
            [XmlAttribute("LightColor")]
            public string LightColorHex
            {
                get { return LightColor.Hex; }
                set { LightColor.Hex = value; }
            }

            [XmlAttribute("DarkColor")]
            public string DarkColorHex
            {
                get { return DarkColor.Hex; }
                set { DarkColor.Hex = value; }
            }

            /// <summary>
            /// These colours are kept when the XML omits the matching attribute.
            /// </summary>
            public ColorDefinitionRGBA LightColor = new ColorDefinitionRGBA(0xFF, 0xFF, 0xDE, 0xFF);
            public ColorDefinitionRGBA DarkColor = new ColorDefinitionRGBA(0, 8, 16, 0xFF);
        }

        [XmlElement("Sepia")]
        public SepiaData[] Data;
    }
}
