/*
 * Loads fog settings keyed by time of day into a sorted list, and the circular lookup blends the
 * last entry into the first across the 0..1 wrap. Apply clones the chosen entry and lets
 * BeforeApplication handlers edit the copy. It then writes multiplier, density and colour into
 * MySector.FogProperties.
 */
using Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Base;
using Sandbox.Game.World;
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.GameSystems.DynamicEnvironment.DynamicProperties.Fog
{
	[MyDefinitionType(typeof(MyObjectBuilder_DynamicFogDefinition), null)]
	public class MyDynamicFogDefinition : MyCircularDynamicPropertyDefinition
	{
		public class FogData : MyKeyedData
		{
			public float Multiplier { get; internal set; }

			public float Density { get; internal set; }

			public Color FogColor { get; internal set; }

			public static FogData Default = new FogData
			{
				Key = 0f,
				Multiplier = 0f,
				Density = 0f,
				FogColor = new Color(0, 0, 0)
			};

			public void Init(MyObjectBuilder_DynamicFogDefinition.FogData builder)
			{
				// Time of day becomes the key; the definition's Init drops entries outside 0..1
				// before calling this.
				base.Key = builder.TimeOfDay;
				Multiplier = builder.Multiplier;
				Density = builder.Density;
				FogColor = (Color)builder.Color;
			}

			public override string ToString()
			{
				return $"Fog {base.ToString()}: {Multiplier}, {Density}, {FogColor.ToHex()}";
			}

			public FogData Clone()
			{
				return new FogData
				{
					Key = base.Key,
					Multiplier = Multiplier,
					Density = Density,
					FogColor = FogColor
				};
			}
		}

		public delegate void ModifierHandler(FogData data);

		/// <summary>
		/// Static subscriber list shared by every fog definition; handlers edit the clone built in
		/// Apply before its values reach the sector fog settings.
		/// </summary>
		public static event ModifierHandler BeforeApplication;

		public override MyKeyedData Default => FogData.Default;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_DynamicFogDefinition definitionBuilder = builder as MyObjectBuilder_DynamicFogDefinition;
			m_data.Clear();
			if (definitionBuilder.Data != null)
			{
				MyObjectBuilder_DynamicFogDefinition.FogData[] data = definitionBuilder.Data;
				foreach (MyObjectBuilder_DynamicFogDefinition.FogData entryBuilder in data)
				{
					// Entries with TimeOfDay below 0 or above 1 are skipped rather than clamped.
					if (!(entryBuilder.TimeOfDay < 0f) && !(entryBuilder.TimeOfDay > 1f))
					{
						FogData entry = new FogData();
						entry.Init(entryBuilder);
						m_data.Add(entry);
					}
				}
				// A count mismatch means at least one entry was dropped; the definition still
				// loads, with a single warning naming its Id.
				if (m_data.Count != definitionBuilder.Data.Length)
				{
					FormattableString message = $"Dynamic Fog definition with invalid time of day values (< 0, or > 1): {definitionBuilder.Id}";
					MyDefinitionBase.Log.Warning(message);
				}
			}
			m_data.Sort();
		}

		public override MyKeyedData Lerp(MyKeyedData value1, MyKeyedData value2, float value)
		{
			FogData fromData = value1 as FogData;
			FogData toData = value2 as FogData;
			if (fromData == null || toData == null)
			{
				return fromData ?? toData;
			}
			// Key is set to the blend weight rather than an interpolated time of day; the colour
			// is blended with Color.Lerp.
			return new FogData
			{
				Key = value,
				Multiplier = MathHelper.Lerp(fromData.Multiplier, toData.Multiplier, value),
				Density = MathHelper.Lerp(fromData.Density, toData.Density, value),
				FogColor = Color.Lerp(fromData.FogColor, toData.FogColor, value)
			};
		}

		public static void Apply(MyKeyedData value)
		{
			FogData fogData = (value as FogData)?.Clone();
			MyDynamicFogDefinition.BeforeApplication?.Invoke(fogData);
			MySector.FogProperties.FogMultiplier = fogData.Multiplier;
			MySector.FogProperties.FogDensity = fogData.Density;
			MySector.FogProperties.FogColor = (Vector3)fogData.FogColor;
		}
	}
}
