/*
 * Loads bloom post-processing settings keyed by solar elevation from builder entries, sorts them,
 * and blends them through the base class's clamped lookup. Apply clones the chosen entry and lets
 * BeforeApplication handlers edit the copy. It then writes the values into the global post-process
 * settings, so handlers never change stored entries or Default.
 */
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;
using VRageRender;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Bloom
{
	[MyDefinitionType(typeof(MyObjectBuilder_DynamicBloomDefinition), null)]
	public class MyDynamicBloomDefinition : MyDynamicPropertyDefinitionBase
	{
		public class BloomData : MyKeyedData
		{
			public float Size { get; internal set; }

			public float Exposure { get; internal set; }

			public float LumaThreshold { get; internal set; }

			public float Emissiveness { get; internal set; }

			public float DepthSlope { get; internal set; }

			public float DepthStrength { get; internal set; }

			public float Multiplier { get; internal set; }

			/// <summary>
			/// Fallback returned by the Default property; its values equal the field initializers
			/// of the builder's BloomData.
			/// </summary>
			public static BloomData Default = new BloomData
			{
				Key = 0f,
				Size = 4f,
				Exposure = 5.0493073f,
				LumaThreshold = 0.79881614f,
				Emissiveness = 1.3083488f,
				DepthSlope = 0.3f,
				DepthStrength = 2f,
				Multiplier = 0.35f
			};

			public void Init(MyObjectBuilder_DynamicBloomDefinition.BloomData builder)
			{
				// Solar elevation becomes the key used for sorting and lookup.
				base.Key = builder.SolarElevation;
				Size = builder.Size;
				Exposure = builder.Exposure;
				LumaThreshold = builder.LumaThreshold;
				Emissiveness = builder.Emissiveness;
				DepthSlope = builder.DepthSlope;
				DepthStrength = builder.DepthStrength;
				Multiplier = builder.Multiplier;
			}

			public override string ToString()
			{
				return $"Bloom {base.ToString()}: {Size}, {Multiplier}";
			}

			/// <summary>
			/// Copies every field, including Key, so Apply can hand handlers a copy; GetValue may
			/// return a stored entry directly on an exact key match.
			/// </summary>
			public BloomData Clone()
			{
				return new BloomData
				{
					Key = base.Key,
					Size = Size,
					Exposure = Exposure,
					LumaThreshold = LumaThreshold,
					Emissiveness = Emissiveness,
					DepthSlope = DepthSlope,
					DepthStrength = DepthStrength,
					Multiplier = Multiplier
				};
			}
		}

		public delegate void ModifierHandler(BloomData data);

		/// <summary>
		/// Static, so one subscriber list is shared by every bloom definition; handlers receive the
		/// clone built in Apply and may change its fields before they are written.
		/// </summary>
		public static event ModifierHandler BeforeApplication;

		public override MyKeyedData Default => BloomData.Default;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_DynamicBloomDefinition definitionBuilder = builder as MyObjectBuilder_DynamicBloomDefinition;
			// Clearing first keeps a repeated Init from appending to earlier entries.
			m_data.Clear();
			if (definitionBuilder.Data != null)
			{
				MyObjectBuilder_DynamicBloomDefinition.BloomData[] data = definitionBuilder.Data;
				foreach (MyObjectBuilder_DynamicBloomDefinition.BloomData entryBuilder in data)
				{
					BloomData bloomData = new BloomData();
					bloomData.Init(entryBuilder);
					m_data.Add(bloomData);
				}
			}
			// Entries keep file order until this sort; GetValue's neighbour search needs them
			// ascending by key. Keys are not range-checked here.
			m_data.Sort();
		}

		public override MyKeyedData Lerp(MyKeyedData value1, MyKeyedData value2, float value)
		{
			BloomData fromData = value1 as BloomData;
			BloomData toData = value2 as BloomData;
			// When either argument is not BloomData, the other one is returned unchanged, or null
			// if neither matches.
			if (fromData == null || toData == null)
			{
				return fromData ?? toData;
			}
			// Each field is blended linearly, so Size 4 to 8 at weight 0.25 gives 5; the result's
			// Key stays 0.
			return new BloomData
			{
				Size = MathHelper.Lerp(fromData.Size, toData.Size, value),
				Exposure = MathHelper.Lerp(fromData.Exposure, toData.Exposure, value),
				LumaThreshold = MathHelper.Lerp(fromData.LumaThreshold, toData.LumaThreshold, value),
				Emissiveness = MathHelper.Lerp(fromData.Emissiveness, toData.Emissiveness, value),
				DepthSlope = MathHelper.Lerp(fromData.DepthSlope, toData.DepthSlope, value),
				DepthStrength = MathHelper.Lerp(fromData.DepthStrength, toData.DepthStrength, value),
				Multiplier = MathHelper.Lerp(fromData.Multiplier, toData.Multiplier, value)
			};
		}

		public static void Apply(MyKeyedData value)
		{
			BloomData bloomData = (value as BloomData)?.Clone();
			BeforeApplication?.Invoke(bloomData);
			// Math.Round rounds halves to even, so Size 4.5 gives bloom size 4 and 5.5 gives 6.
			MyPostprocessSettingsWrapper.Settings.BloomSize = (int)Math.Round(bloomData.Size);
			MyPostprocessSettingsWrapper.Settings.Data.BloomExposure = bloomData.Exposure;
			MyPostprocessSettingsWrapper.Settings.Data.BloomLumaThreshold = bloomData.LumaThreshold;
			MyPostprocessSettingsWrapper.Settings.Data.BloomEmissiveness = bloomData.Emissiveness;
			MyPostprocessSettingsWrapper.Settings.Data.BloomDepthSlope = bloomData.DepthSlope;
			MyPostprocessSettingsWrapper.Settings.Data.BloomDepthStrength = bloomData.DepthStrength;
			MyPostprocessSettingsWrapper.Settings.Data.BloomMult = bloomData.Multiplier;
		}
	}
}
