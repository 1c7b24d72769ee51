/*
 * Turns sun lighting entries read from a definition into keyed records, and pushes a chosen or
 * blended record into the sector's sun and environment-light settings. Init copies each builder
 * entry into a SunData keyed by its solar elevation, then sorts the list held by the base class.
 * Lerp blends two records field by field. The static Apply gives a copy to any BeforeApplication
 * handlers, then writes the copy's fields into MySector.SunProperties. Default supplies the record
 * used when no definition is active.
 */
using System.Xml.Serialization;
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using ObjectBuilders.Definitions.GUI;
using Sandbox.Game.World;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using System;
using VRage.Game;
using VRageMath;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Sun
{
    [MyDefinitionType(typeof(MyObjectBuilder_DynamicSunDefinition))]
    public class MyDynamicSunDefinition : MyDynamicPropertyDefinitionBase
    {
        /// <summary>
        /// One keyed snapshot of sun lighting. Key holds the solar elevation the entry belongs to
        /// and is filled by Init. Each other field maps onto exactly one sector setting written in
        /// Apply.
        /// </summary>
        public new class SunData : MyKeyedData
        {
            /// <summary>
            /// Hides the base Default with one shared instance. The Default override below hands
            /// out this same object, and the environment system fades toward it, so nothing should
            /// write to it. Its Key of 0 places it at zero solar elevation.
            /// </summary>
            public new static SunData Default = new SunData
            {
                Key = 0f,
                MainBrightness = 4.5f,
                MainSkyboxBrightness = 0.4f,
                MainShadowFadeout = 0f,
                EnvironmentBrightness = 0.9f,
                EnvironmentSkyboxBrightness = 3.7f,
                EnvironmentShadowFadeout = 0f,
                LightDiffuse = 1f,
                LightGloss = 0.9f,
                LightColor = new Color(255, 255, 222),
                AmbientForward = 0.07f,
                AmbientDiffuse = 1.377f,
                AmbientSpecular = 2.533f,
                AmbientGlass = 0f
            };


            public float MainBrightness { get; internal set; }

            public float MainSkyboxBrightness { get; internal set; }

            public float MainShadowFadeout { get; internal set; }

            public float EnvironmentBrightness { get; internal set; }

            public float EnvironmentSkyboxBrightness { get; internal set; }

            public float EnvironmentShadowFadeout { get; internal set; }

            public float LightDiffuse { get; internal set; }

            public float LightGloss { get; internal set; }

            public Color LightColor { get; internal set; }

            public float AmbientForward { get; internal set; }

            public float AmbientDiffuse { get; internal set; }

            public float AmbientSpecular { get; internal set; }

            public float AmbientGlass { get; internal set; }

            /// <summary>
            /// Flattens the nested builder groups into flat fields. Any attribute the XML left out
            /// arrives with the builder's own field default, and those defaults differ from
            /// SunData.Default. For example, Ambient Diffuse is 4.5 there versus 1.377 here.
            /// </summary>
            public void Init(MyObjectBuilder_DynamicSunDefinition.SunData builder)
            {
                Key = builder.SolarElevation;
                MainBrightness = builder.Main.Brightness;
                MainSkyboxBrightness = builder.Main.SkyboxBrightness;
                MainShadowFadeout = builder.Main.ShadowFadeout;
                EnvironmentBrightness = builder.Environment.Brightness;
                EnvironmentSkyboxBrightness = builder.Environment.SkyboxBrightness;
                EnvironmentShadowFadeout = builder.Environment.ShadowFadeout;
                LightDiffuse = builder.Light.Diffuse;
                LightGloss = builder.Light.Gloss;
                // The builder's ColorDefinitionRGBA becomes a Color through a conversion this
                // assignment relies on.
                LightColor = builder.Light.Color;
                AmbientForward = builder.Ambient.Forward;
                AmbientDiffuse = builder.Ambient.Diffuse;
                AmbientSpecular = builder.Ambient.Specular;
                AmbientGlass = builder.Ambient.Glass;
            }

            public override string ToString()
            {
                // Prints only the main brightness and the colour as hex, after the base class
                // text. The other fields are left out.
                return $"Sun {base.ToString()}: {MainBrightness}, {LightColor.ToHex()}";
            }

            /// <summary>
            /// Copies every field, Key included, into a new instance. Apply uses this copy so that
            /// the stored entries and the shared Default are never handed to handlers.
            /// </summary>
            public SunData Clone()
            {
                return new SunData
                {
                    Key = Key,
                    MainBrightness = MainBrightness,
                    MainSkyboxBrightness = MainSkyboxBrightness,
                    MainShadowFadeout = MainShadowFadeout,
                    EnvironmentBrightness = EnvironmentBrightness,
                    EnvironmentSkyboxBrightness = EnvironmentSkyboxBrightness,
                    EnvironmentShadowFadeout = EnvironmentShadowFadeout,
                    LightDiffuse = LightDiffuse,
                    LightGloss = LightGloss,
                    LightColor = LightColor,
                    AmbientForward = AmbientForward,
                    AmbientDiffuse = AmbientDiffuse,
                    AmbientSpecular = AmbientSpecular,
                    AmbientGlass = AmbientGlass
                };
            }
        }

        public delegate void ModifierHandler(SunData data);

        /// <summary>
        /// Static, so one subscription affects every sun definition and lasts until it is removed.
        /// It fires once per Apply call, and the environment system makes that call on every fixed
        /// update.
        /// </summary>
        public static event ModifierHandler BeforeApplication;

        /// <summary>
        /// Returned as the base type, but it is the same shared SunData.Default instance, not a
        /// copy.
        /// </summary>
        public override MyKeyedData Default => SunData.Default;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_DynamicSunDefinition definitionBuilder = builder as MyObjectBuilder_DynamicSunDefinition;
            // Clearing first means that running Init again replaces the entries instead of
            // appending to those from an earlier load.
            m_data.Clear();

            // With no Sun elements the list stays empty, and only the sort below runs.
            if (definitionBuilder.Data != null)
            {
                MyObjectBuilder_DynamicSunDefinition.SunData[] data = definitionBuilder.Data;

                foreach (MyObjectBuilder_DynamicSunDefinition.SunData entryBuilder in data)
                {
                    SunData sunData = new SunData();
                    sunData.Init(entryBuilder);
                    m_data.Add(sunData);
                }
            }

            // Sorting once after all entries are added puts them in MyKeyedData's order, however
            // the XML lists them.
            m_data.Sort();
        }

        /// <summary>
        /// Handlers of BeforeApplication get a copy of the instance, so changes they make reach the
        /// renderer only. A non-SunData value gives null here, and the property reads then throw.
        /// </summary>
        public static void Apply(MyKeyedData value)
        {
            SunData sunData = (value as SunData)?.Clone();

            // Handlers run in subscription order on the same copy, so each one sees the changes
            // made by those before it.
            BeforeApplication?.Invoke(sunData);

            MySector.SunProperties.SunIntensity = sunData.MainBrightness;
            MySector.SunProperties.EnvironmentLight.SkyboxBrightness = sunData.MainSkyboxBrightness;
            MySector.SunProperties.EnvironmentLight.ShadowFadeoutMultiplier = sunData.MainShadowFadeout;

            // The Environment group feeds the Env* fields, while the Main group above feeds the
            // sun intensity and the non-Env skybox and shadow values. The two groups of three are
            // not interchangeable.
            MySector.SunProperties.EnvironmentLight.EnvAtmosphereBrightness = sunData.EnvironmentBrightness;
            MySector.SunProperties.EnvironmentLight.EnvSkyboxBrightness = sunData.EnvironmentSkyboxBrightness;
            MySector.SunProperties.EnvironmentLight.EnvShadowFadeoutMultiplier = sunData.EnvironmentShadowFadeout;

            MySector.SunProperties.EnvironmentLight.SunDiffuseFactor = sunData.LightDiffuse;
            MySector.SunProperties.EnvironmentLight.SunGlossFactor = sunData.LightGloss;
            MySector.SunProperties.EnvironmentLight.SunColorRaw = sunData.LightColor;

            MySector.SunProperties.EnvironmentLight.AmbientForwardPass = sunData.AmbientForward;
            MySector.SunProperties.EnvironmentLight.AmbientDiffuseFactor = sunData.AmbientDiffuse;
            MySector.SunProperties.EnvironmentLight.AmbientSpecularFactor = sunData.AmbientSpecular;
            MySector.SunProperties.EnvironmentLight.GlassAmbient = sunData.AmbientGlass;
        }

        /// <summary>
        /// Blends two records at fraction value: 0 gives value1's numbers and 1 gives value2's. For
        /// example, a MainBrightness of 4 to 8 at 0.25 gives 5. The colour is blended by
        /// Color.Lerp.
        /// </summary>
        public override MyKeyedData Lerp(MyKeyedData value1, MyKeyedData value2, float value)
        {
            SunData fromData = value1 as SunData;
            SunData toData = value2 as SunData;
            // When only one side is a SunData, that side is returned unchanged; when neither is,
            // the result is null. Both the environment system's fade toward Default and its
            // smoothing pass through this method.
            if (fromData == null || toData == null) return fromData ?? toData;

            return new SunData
            {
                MainBrightness = MathHelper.Lerp(fromData.MainBrightness, toData.MainBrightness, value),

                MainSkyboxBrightness = MathHelper.Lerp(fromData.MainSkyboxBrightness, toData.MainSkyboxBrightness, value),
                MainShadowFadeout = MathHelper.Lerp(fromData.MainShadowFadeout, toData.MainShadowFadeout, value),
                EnvironmentBrightness = MathHelper.Lerp(fromData.EnvironmentBrightness, toData.EnvironmentBrightness, value),
                EnvironmentSkyboxBrightness = MathHelper.Lerp(fromData.EnvironmentSkyboxBrightness, toData.EnvironmentSkyboxBrightness, value),
                EnvironmentShadowFadeout = MathHelper.Lerp(fromData.EnvironmentShadowFadeout, toData.EnvironmentShadowFadeout, value),
                LightDiffuse = MathHelper.Lerp(fromData.LightDiffuse, toData.LightDiffuse, value),
                LightGloss = MathHelper.Lerp(fromData.LightGloss, toData.LightGloss, value),
                LightColor = Color.Lerp(fromData.LightColor, toData.LightColor, value),
                AmbientForward = MathHelper.Lerp(fromData.AmbientForward, toData.AmbientForward, value),
                AmbientDiffuse = MathHelper.Lerp(fromData.AmbientDiffuse, toData.AmbientDiffuse, value),
                AmbientSpecular = MathHelper.Lerp(fromData.AmbientSpecular, toData.AmbientSpecular, value),
                AmbientGlass = MathHelper.Lerp(fromData.AmbientGlass, toData.AmbientGlass, value)
            };
        }
    }
}
