/*
 * Loads tonemapping settings keyed by solar elevation and blends them through the base class's
 * clamped lookup. In the XML these settings are grouped under luminance, brightness and other
 * sections. Apply clones the chosen entry, runs BeforeApplication handlers on the copy, then
 * writes every value into the global post-process settings. It splits the brightness colour into
 * separate red, green and blue factors.
 */
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;
using VRageRender;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Tonemapping
{
	[MyDefinitionType(typeof(MyObjectBuilder_DynamicTonemappingDefinition), null)]
	public class MyDynamicTonemappingDefinition : MyDynamicPropertyDefinitionBase
	{
		public class TonemapData : MyKeyedData
		{
			public float LuminanceConstant { get; internal set; }

			public float LuminanceExposure { get; internal set; }

			public float BrightnessMultiplier { get; internal set; }

			public Color BrightnessFactor { get; internal set; }

			public float WhitePoint { get; internal set; }

			public float Saturation { get; internal set; }

			public float Contrast { get; internal set; }

			public float Vibrance { get; internal set; }

			/// <summary>
			/// Fallback returned by the Default property; its white BrightnessFactor sets each
			/// channel factor to 1.
			/// </summary>
			public static TonemapData Default = new TonemapData
			{
				Key = 0f,
				LuminanceConstant = 0.13f,
				LuminanceExposure = 1.1f,
				BrightnessMultiplier = 2.3f,
				BrightnessFactor = new Color(255, 255, 255),
				WhitePoint = 15f,
				Saturation = 1.2f,
				Contrast = 1f,
				Vibrance = 0.25f
			};

			/// <summary>
			/// Flattens the builder's three nested groups into one entry; solar elevation becomes
			/// the sort and lookup key.
			/// </summary>
			public void Init(MyObjectBuilder_DynamicTonemappingDefinition.TonemappingData builder)
			{
				base.Key = builder.SolarElevation;
				LuminanceConstant = builder.Luminance.Constant;
				LuminanceExposure = builder.Luminance.Exposure;
				BrightnessMultiplier = builder.Brightness.Multiplier;
				BrightnessFactor = (Color)builder.Brightness.Factor;
				WhitePoint = builder.Other.WhitePoint;
				Saturation = builder.Other.Saturation;
				Contrast = builder.Other.Contrast;
				Vibrance = builder.Other.Vibrance;
			}

			public override string ToString()
			{
				return $"Tonemap {base.ToString()}";
			}

			/// <summary>
			/// Copies every field so BeforeApplication handlers can edit the result without
			/// changing Default or a stored entry, which GetValue returns directly on an exact key
			/// match.
			/// </summary>
			public TonemapData Clone()
			{
				return new TonemapData
				{
					Key = base.Key,
					LuminanceConstant = LuminanceConstant,
					LuminanceExposure = LuminanceExposure,
					BrightnessMultiplier = BrightnessMultiplier,
					BrightnessFactor = BrightnessFactor,
					WhitePoint = WhitePoint,
					Saturation = Saturation,
					Contrast = Contrast,
					Vibrance = Vibrance
				};
			}
		}

		public delegate void ModifierHandler(TonemapData data);

		/// <summary>
		/// Static subscriber list shared by every tonemapping definition; handlers may change the
		/// clone's fields before Apply writes them.
		/// </summary>
		public static event ModifierHandler BeforeApplication;

		public override MyKeyedData Default => TonemapData.Default;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_DynamicTonemappingDefinition definitionBuilder = builder as MyObjectBuilder_DynamicTonemappingDefinition;
			m_data.Clear();
			if (definitionBuilder.Data != null)
			{
				MyObjectBuilder_DynamicTonemappingDefinition.TonemappingData[] data = definitionBuilder.Data;
				foreach (MyObjectBuilder_DynamicTonemappingDefinition.TonemappingData entryBuilder in data)
				{
					TonemapData tonemapData = new TonemapData();
					tonemapData.Init(entryBuilder);
					m_data.Add(tonemapData);
				}
			}
			// Sorting after loading gives GetValue the ascending key order its neighbour search
			// needs; keys are not range-checked.
			m_data.Sort();
		}

		public override MyKeyedData Lerp(MyKeyedData value1, MyKeyedData value2, float value)
		{
			TonemapData fromData = value1 as TonemapData;
			TonemapData toData = value2 as TonemapData;
			// A non-TonemapData argument makes the other one the result, or null if neither
			// matches.
			if (fromData == null || toData == null)
			{
				return fromData ?? toData;
			}
			// Each value blends linearly, so WhitePoint 15 to 25 at weight 0.5 gives 20; the
			// result's Key stays 0.
			return new TonemapData
			{
				LuminanceConstant = MathHelper.Lerp(fromData.LuminanceConstant, toData.LuminanceConstant, value),
				LuminanceExposure = MathHelper.Lerp(fromData.LuminanceExposure, toData.LuminanceExposure, value),
				BrightnessMultiplier = MathHelper.Lerp(fromData.BrightnessMultiplier, toData.BrightnessMultiplier, value),
				BrightnessFactor = Color.Lerp(fromData.BrightnessFactor, toData.BrightnessFactor, value),
				WhitePoint = MathHelper.Lerp(fromData.WhitePoint, toData.WhitePoint, value),
				Saturation = MathHelper.Lerp(fromData.Saturation, toData.Saturation, value),
				Contrast = MathHelper.Lerp(fromData.Contrast, toData.Contrast, value),
				Vibrance = MathHelper.Lerp(fromData.Vibrance, toData.Vibrance, value)
			};
		}

		public static void Apply(MyKeyedData value)
		{
			// Handlers below receive only this clone, never the entry returned by the lookup.
			TonemapData tonemapData = (value as TonemapData).Clone();
			MyDynamicTonemappingDefinition.BeforeApplication?.Invoke(tonemapData);
			MyPostprocessSettingsWrapper.Settings.Data.ConstantLuminance = tonemapData.LuminanceConstant;
			MyPostprocessSettingsWrapper.Settings.Data.LuminanceExposure = tonemapData.LuminanceExposure;
			// ToVector3 scales each colour byte to 0..1, so a factor of (255, 128, 0) gives about
			// 1, 0.5 and 0 for red, green and blue.
			Vector3 brightnessFactor = tonemapData.BrightnessFactor.ToVector3();
			MyPostprocessSettingsWrapper.Settings.Data.Brightness = tonemapData.BrightnessMultiplier;
			MyPostprocessSettingsWrapper.Settings.Data.BrightnessFactorR = brightnessFactor.X;
			MyPostprocessSettingsWrapper.Settings.Data.BrightnessFactorG = brightnessFactor.Y;
			MyPostprocessSettingsWrapper.Settings.Data.BrightnessFactorB = brightnessFactor.Z;
			MyPostprocessSettingsWrapper.Settings.Data.WhitePoint = tonemapData.WhitePoint;
			MyPostprocessSettingsWrapper.Settings.Data.Saturation = tonemapData.Saturation;
			MyPostprocessSettingsWrapper.Settings.Data.Contrast = tonemapData.Contrast;
			MyPostprocessSettingsWrapper.Settings.Data.Vibrance = tonemapData.Vibrance;
		}
	}
}
