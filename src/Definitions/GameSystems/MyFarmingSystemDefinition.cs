/*
 * Loads the farming settings. Four slope and distance values fall back to 0 when absent, four
 * material and item names are copied as given, and two material sets are filled from the builder's
 * lists.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Definitions;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.GameSystems
{
	[MyDefinitionType(typeof(MyObjectBuilder_FarmingSystemDefinition))]
	public class MyFarmingSystemDefinition : MySessionComponentDefinition
	{
		/// <summary>
		/// Plowable materials are kept as raw strings, while plantable ones are stored as string
		/// hashes. Lookups must use the matching form.
		/// </summary>
		public HashSet<string> PlowableMaterials = new HashSet<string>();
		public HashSet<MyStringHash> PlantableMaterials = new HashSet<MyStringHash>();
		public float MaxFarmSlope;
		public float MinFarmDistance;
		public float MaxPlantingDistance;
		public float VoxelChangeRadius;
		public string FarmableItemType;
		public string PlowedMaterial;
		public string PlantedMaterial;
		public string ExhaustedMaterial;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var ob = builder as MyObjectBuilder_FarmingSystemDefinition;

			// Each of the four values ends up 0 when the builder leaves it unset.
			MaxFarmSlope = 0.0f;
			if (ob.MaxFarmSlope.HasValue)
			{
				MaxFarmSlope = ob.MaxFarmSlope.Value;
			}
			MinFarmDistance = 0.0f;
			if (ob.MinFarmDistance.HasValue)
			{
				MinFarmDistance = ob.MinFarmDistance.Value;
			}
			MaxPlantingDistance = 0.0f;
			if (ob.MaxPlantingDistance.HasValue)
			{
				MaxPlantingDistance = ob.MaxPlantingDistance.Value;
			}
			VoxelChangeRadius = 0.0f;
			if (ob.VoxelChangeRadius.HasValue)
			{
				VoxelChangeRadius = ob.VoxelChangeRadius.Value;
			}

			// These names are copied without checks and can be null.
			PlowedMaterial = ob.PlowedMaterial;
			PlantedMaterial = ob.PlantedMaterial;
			ExhaustedMaterial = ob.ExhaustedMaterial;
			FarmableItemType = ob.FarmableItemType;

			// A missing list leaves its set empty, and duplicate names collapse to one entry.
			if (ob.PlowableMaterials != null)
			{
				foreach (var materialName in ob.PlowableMaterials)
				{
					PlowableMaterials.Add(materialName);
				}
			}

			if (ob.PlantableMaterials != null)
			{
				foreach (var materialName in ob.PlantableMaterials)
				{
					// Each name is hashed with GetOrCompute before it is added.
					PlantableMaterials.Add(MyStringHash.GetOrCompute(materialName));
				}
			}
		}
	}
}
