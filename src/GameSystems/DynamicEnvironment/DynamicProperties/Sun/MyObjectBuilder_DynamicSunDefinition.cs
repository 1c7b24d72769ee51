/*
 * Describes the XML shape of a sun definition: a list of Sun elements, each keyed by a
 * SolarElevation attribute. Each element holds Main, Environment, Light and Ambient groups whose
 * values are attributes. XmlSerializer fills these objects, and MyDynamicSunDefinition.Init copies
 * them into flat SunData records.
 */
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using VRage.ObjectBuilders;
using System.Xml.Serialization;
using Sandbox.Game.World;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Sun
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_DynamicSunDefinition : MyObjectBuilder_DynamicPropertyDefinitionBase
    {
        public class SunData
        {
            /// <summary>
            /// Used for both Main and Environment. When attributes are omitted, both start with
            /// Brightness and SkyboxBrightness at 2 and ShadowFadeout at 0.
            /// </summary>
            public class SceneSettings
            {
                [XmlAttribute]
                public float ShadowFadeout;

                [XmlAttribute]
                public float Brightness = 2f;

                [XmlAttribute]
                public float SkyboxBrightness = 2f;
            }

            public class LightData
            {
                [XmlAttribute]
                public float Diffuse = 1f;

                [XmlAttribute]
                public float Gloss = 0.9f;

                /// <summary>
                /// In the XML, the colour is read and written as the Color attribute through
                /// ColorHex below. This initial value is kept when that attribute is missing.
                /// </summary>
                public global::ObjectBuilders.Definitions.GUI.ColorDefinitionRGBA Color = new global::ObjectBuilders.Definitions.GUI.ColorDefinitionRGBA(byte.MaxValue, byte.MaxValue, 222, byte.MaxValue);

                /// <summary>
                /// Exposes the colour as hex text, the form the XML attribute holds. The setter
                /// passes the text to Color.Hex.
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

            public class AmbientData
            {
                [XmlAttribute]
                public float Forward = 0.07f;

                [XmlAttribute]
                public float Diffuse = 4.5f;

                [XmlAttribute]
                public float Specular = 1f;

                [XmlAttribute]
                public float Glass = 1f;
            }

            /// <summary>
            /// Becomes the entry's Key once copied into SunData, and stays 0 when the attribute is
            /// absent.
            /// </summary>
            [XmlAttribute]
            public float SolarElevation;

            public SceneSettings Main = new SceneSettings();

            public SceneSettings Environment = new SceneSettings();

            public LightData Light = new LightData();

            public AmbientData Ambient = new AmbientData();
        }

        /// <summary>
        /// Each Sun element becomes one array item. With none present the array stays null, which
        /// Init checks for.
        /// </summary>
        [XmlElement("Sun")]
        public SunData[] Data;
    }
}
