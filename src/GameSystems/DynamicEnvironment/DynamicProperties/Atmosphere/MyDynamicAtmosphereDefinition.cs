/*
 * Turns XML-configured atmosphere keyframes into blendable data and pushes the result onto the
 * observed planet. Init reads each builder entry into an AtmosphereData keyed by its
 * SolarElevation and stores them in the inherited m_data list, which is then sorted. Lerp blends
 * two keyframes field by field. The static Apply clones a chosen value, lets BeforeApplication
 * subscribers edit the copy, copies every field into a MyAtmosphereSettings and assigns it to the
 * planet from MyEnvironmentRulesSystem.LatestObservation. The nested object builder classes mirror
 * the same fields, with Red, Green and Blue XML attributes mapped onto vector components.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using Medieval.GameSystems.EnvironmentRules;
using ObjectBuilders.Definitions.GUI;
using Sandbox.Game.Entities;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Atmosphere
{
	[MyDefinitionType(typeof(MyObjectBuilder_DynamicAtmosphereDefinition))]
	public class MyDynamicAtmosphereDefinition : MyDynamicPropertyDefinitionBase
	{
        /// <summary>
        /// Handlers receive a copy of the data and may change it before it is copied into the
        /// renderer settings.
        /// </summary>
        public delegate void ModifierHandler(AtmosphereData data);
        /// <summary>
        /// Static, so it is shared by all atmosphere definitions. With no subscribers, the
        /// null-conditional invoke skips the call.
        /// </summary>
        public static event ModifierHandler BeforeApplication;

		/// <summary>
		/// Every call returns the same static AtmosphereData.Default instance, not a copy.
		/// </summary>
		public override MyKeyedData Default => AtmosphereData.Default;

		/// <summary>
		/// Clearing m_data first means that initialising a definition again replaces its earlier
		/// keyframes instead of appending to them.
		/// </summary>
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_DynamicAtmosphereDefinition definitionBuilder = builder as MyObjectBuilder_DynamicAtmosphereDefinition;
			m_data.Clear();
			// A missing Data array leaves the keyframe list empty rather than failing.
			if (definitionBuilder.Data != null)
			{
				MyObjectBuilder_DynamicAtmosphereDefinition.AtmosphereData[] data = definitionBuilder.Data;
				foreach (MyObjectBuilder_DynamicAtmosphereDefinition.AtmosphereData entryBuilder in data)
				{
					AtmosphereData entry = new AtmosphereData();
					entry.Init(entryBuilder);
					m_data.Add(entry);
				}
			}
			// Sorting runs after all entries are added, so the order of Atmosphere elements in the
			// XML does not matter. The order comes from whatever comparison MyKeyedData defines.
			m_data.Sort();
		}

		/// <summary>
		/// Blends each field linearly, with value as the weight: 0 gives value1 and 1 gives value2.
		/// For example, RayleighHeight going from 36 to 20 at value 0.25 yields 36 + (20 - 36) *
		/// 0.25 = 32. Vectors are blended per component. Key is not set on the result.
		/// </summary>
		public override MyKeyedData Lerp(MyKeyedData value1, MyKeyedData value2, float value)
		{
			AtmosphereData fromData = value1 as AtmosphereData;
			AtmosphereData toData = value2 as AtmosphereData;
			// If either input is null or of another type, no blend is made. The other input is
			// returned as is, or null when both are missing.
			if (fromData == null || toData == null)
			{
				return fromData ?? toData;
			}
			return new AtmosphereData
			{
				RayleighScattering = Vector3.Lerp(fromData.RayleighScattering, toData.RayleighScattering, value),
				RayleighHeight = MathHelper.Lerp(fromData.RayleighHeight, toData.RayleighHeight, value),
				RayleighHeightSpace = MathHelper.Lerp(fromData.RayleighHeightSpace, toData.RayleighHeightSpace, value),
				RayleighTransitionModifier = MathHelper.Lerp(fromData.RayleighTransitionModifier, toData.RayleighTransitionModifier, value),
				MieScattering = MathHelper.Lerp(fromData.MieScattering, toData.MieScattering, value),
				MieColorScattering = Vector3.Lerp(fromData.MieColorScattering, toData.MieColorScattering, value),
				MieHeight = MathHelper.Lerp(fromData.MieHeight, toData.MieHeight, value),
				MieG = MathHelper.Lerp(fromData.MieG, toData.MieG, value),
				Intensity = MathHelper.Lerp(fromData.Intensity, toData.Intensity, value),
				FogIntensity = MathHelper.Lerp(fromData.FogIntensity, toData.FogIntensity, value),
				SeaLevelModifier = MathHelper.Lerp(fromData.SeaLevelModifier, toData.SeaLevelModifier, value),
				AtmosphereTopModifier = MathHelper.Lerp(fromData.AtmosphereTopModifier, toData.AtmosphereTopModifier, value),
				Scale = MathHelper.Lerp(fromData.Scale, toData.Scale, value)
			};
		}

		/// <summary>
		/// value is expected to be an AtmosphereData. Clone hands subscribers a private copy, so
		/// edits made by BeforeApplication handlers never reach the stored keyframe.
		/// </summary>
		public static void Apply(MyKeyedData value)
        {
            AtmosphereData data = (value as AtmosphereData)?.Clone();
            BeforeApplication?.Invoke(data);

            // Every field is copied by hand. A new AtmosphereData field therefore reaches the
            // renderer only if it is also assigned here, as well as in Lerp, Init and Clone.
            var settings = default(MyAtmosphereSettings);

            settings.RayleighScattering = data.RayleighScattering;
            settings.RayleighHeight = data.RayleighHeight;
            settings.RayleighHeightSpace = data.RayleighHeightSpace;
            settings.RayleighTransitionModifier = data.RayleighTransitionModifier;
            settings.MieScattering = data.MieScattering;
            settings.MieColorScattering = data.MieColorScattering;
            settings.MieHeight = data.MieHeight;
            settings.MieG = data.MieG;
            settings.Intensity = data.Intensity;
            settings.FogIntensity = data.FogIntensity;
            settings.SeaLevelModifier = data.SeaLevelModifier;
            settings.AtmosphereTopModifier = data.AtmosphereTopModifier;
            settings.Scale = data.Scale;

            // The settings are stored only when a latest observation exists and it has a planet.
            // Otherwise the computed values are dropped, even though the handlers have already
            // run.
            if (MyEnvironmentRulesSystem.LatestObservation.HasValue)
            {
                MyPlanet planet = MyEnvironmentRulesSystem.LatestObservation.Value.Planet;
                if (planet != null)
                {
                    planet.AtmosphereSettings = settings;
                }
            }
		}

        public class AtmosphereData : MyKeyedData
        {
            /// <summary>
            /// Fallback keyframe at key 0. Its numbers match the field defaults of the object
            /// builder's RayleighSettings, MieSettings and AtmosphereSettings.
            /// </summary>
            public static AtmosphereData Default = new AtmosphereData()
            {
                Key = 0,
                RayleighScattering = new Vector3(100f, 84f, 63f),
                RayleighHeight = 36f,
                RayleighHeightSpace = 15f,
                RayleighTransitionModifier = 0.4f,
                MieScattering = 50f,
                MieColorScattering = new Vector3(34f, 20f, 16f),
                MieHeight = 200f,
                MieG = 0.9995474f,
                Intensity = 6f,
                FogIntensity = 1f,
                SeaLevelModifier = 1f,
                AtmosphereTopModifier = 1.1f,
                Scale = 1f
            };

            /// <summary>
            /// Setters are internal, so only code in this assembly, such as Init, Clone and the
            /// Lerp initialiser, can change a keyframe. BeforeApplication handlers outside the
            /// assembly can read the copy but not alter it.
            /// </summary>
            public Vector3 RayleighScattering { get; internal set; }
            public float RayleighHeight { get; internal set; }
            public float RayleighHeightSpace { get; internal set; }
            public float RayleighTransitionModifier { get; internal set; }

            public float MieScattering { get; internal set; }
            public Vector3 MieColorScattering { get; internal set; }
            public float MieHeight { get; internal set; }
            public float MieG { get; internal set; }

            public float Intensity { get; internal set; }
            public float FogIntensity { get; internal set; }
            public float SeaLevelModifier { get; internal set; }
            public float AtmosphereTopModifier { get; internal set; }
            public float Scale { get; internal set; }

            /// <summary>
            /// Flattens the builder's Rayleigh, Mie and Atmosphere groups into one property set.
            /// SolarElevation becomes the Key, and the SerializableVector3 fields are converted to
            /// Vector3 by explicit casts.
            /// </summary>
            public void Init(MyObjectBuilder_DynamicAtmosphereDefinition.AtmosphereData builder)
            {
                Key = builder.SolarElevation;

                RayleighScattering = (Vector3)builder.Rayleigh.Scattering;
                RayleighHeight = builder.Rayleigh.Height;
                RayleighHeightSpace = builder.Rayleigh.HeightSpace;
                RayleighTransitionModifier = builder.Rayleigh.TransitionModifier;

                MieScattering = builder.Mie.Scattering;
                MieColorScattering = (Vector3)builder.Mie.ColorScattering;
                MieHeight = builder.Mie.Height;
                MieG = builder.Mie.G;

                Intensity = builder.Atmosphere.Intensity;
                FogIntensity = builder.Atmosphere.FogIntensity;
                SeaLevelModifier = builder.Atmosphere.SeaLevelModifier;
                AtmosphereTopModifier = builder.Atmosphere.AtmosphereTopModifier;
                Scale = builder.Atmosphere.Scale;
            }

            public override string ToString()
            {
                return $"Tonemap {base.ToString()}";
            }

            /// <summary>
            /// Copies every property into a new instance. The Vector3 and float members are value
            /// types, so editing the copy does not change the original.
            /// </summary>
            public AtmosphereData Clone()
            {
                return new AtmosphereData
                {
                    Key = Key,

                    RayleighScattering = RayleighScattering,
                    RayleighHeight = RayleighHeight,
                    RayleighHeightSpace = RayleighHeightSpace,
                    RayleighTransitionModifier = RayleighTransitionModifier,

                    MieScattering = MieScattering,
                    MieColorScattering = MieColorScattering,
                    MieHeight = MieHeight,
                    MieG = MieG,

                    Intensity = Intensity,
                    FogIntensity = FogIntensity,
                    SeaLevelModifier = SeaLevelModifier,
                    AtmosphereTopModifier = AtmosphereTopModifier,
                    Scale = Scale
                };
            }
        }
    }

    /// <summary>
    /// XML shape of the definition: each Atmosphere element becomes one AtmosphereData. Field
    /// initialisers supply the defaults for anything the XML leaves out.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_DynamicAtmosphereDefinition : MyObjectBuilder_DynamicPropertyDefinitionBase
    {
        public class AtmosphereData
        {
            public class RayleighSettings
            {
                /// <summary>
                /// Red, Green and Blue store nothing themselves. They read and write the X, Y and Z
                /// components of Scattering, so an XML attribute Red="90" sets Scattering.X to 90.
                /// </summary>
                [XmlAttribute("Red")]
                public float Red
                {
                    get { return Scattering.X; }
                    set { Scattering.X = value; }
                }

                [XmlAttribute("Green")]
                public float Green
                {
                    get { return Scattering.Y; }
                    set { Scattering.Y = value; }
                }

                [XmlAttribute("Blue")]
                public float Blue
                {
                    get { return Scattering.Z; }
                    set { Scattering.Z = value; }
                }

                [XmlAttribute]
                public float Height = 36;
                [XmlAttribute]
                public float HeightSpace = 15;
                [XmlAttribute]
                public float TransitionModifier = 0.4f;

                public SerializableVector3 Scattering = new SerializableVector3(100f, 84f, 63f);
            }
            public class MieSettings
            {
                /// <summary>
                /// As in RayleighSettings, these three attributes map to the X, Y and Z components
                /// of ColorScattering. The Scattering attribute below is a separate scalar, not
                /// part of that vector.
                /// </summary>
                [XmlAttribute("Red")]
                public float Red
                {
                    get { return ColorScattering.X; }
                    set { ColorScattering.X = value; }
                }

                [XmlAttribute("Green")]
                public float Green
                {
                    get { return ColorScattering.Y; }
                    set { ColorScattering.Y = value; }
                }

                [XmlAttribute("Blue")]
                public float Blue
                {
                    get { return ColorScattering.Z; }
                    set { ColorScattering.Z = value; }
                }

                [XmlAttribute]
                public float Scattering = 50;
                [XmlAttribute]
                public float Height = 200;
                [XmlAttribute]
                public float G = 0.9995474f;

                public SerializableVector3 ColorScattering = new SerializableVector3(34f, 20f, 16f);
            }
            public class AtmosphereSettings
            {
                [XmlAttribute]
                public float Intensity = 6f;
                [XmlAttribute]
                public float FogIntensity = 1f;
                [XmlAttribute]
                public float SeaLevelModifier = 1f;
                [XmlAttribute]
                public float AtmosphereTopModifier = 1.1f;
                [XmlAttribute]
                public float Scale = 1f;
            }

            /// <summary>
            /// Becomes the keyframe's Key in Init. It is 0 when the attribute is absent, the same
            /// key as the default keyframe.
            /// </summary>
            [XmlAttribute]
            public float SolarElevation = 0;

            public RayleighSettings Rayleigh = new RayleighSettings();
            public MieSettings Mie = new MieSettings();
            public AtmosphereSettings Atmosphere = new AtmosphereSettings();
        }

        [XmlElement("Atmosphere")]
        public AtmosphereData[] Data;
    }
}
