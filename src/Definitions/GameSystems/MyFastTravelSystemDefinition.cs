using Medieval.ObjectBuilders.Definitions.GameSystems;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.GameSystems
{
	[MyDefinitionType(typeof(MyObjectBuilder_FastTravelSystemDefinition))]
	public class MyFastTravelSystemDefinition : MySessionComponentDefinition
	{
		/// <summary>
		/// The food cost multiplier for fast travel.
		/// </summary>
		public float FoodCostMultiplier { get; private set; }

		/// <summary>
		/// The food stat to decrement when fast traveling
		/// </summary>
		public MyStringHash FoodStat { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var ob = builder as MyObjectBuilder_FastTravelSystemDefinition;

			FoodCostMultiplier = 0.0f;
			if(ob.FoodCostMultiplier.HasValue)
			{
				FoodCostMultiplier = ob.FoodCostMultiplier.Value;
				// Negative multipliers are clamped to 0, and an unset multiplier also means no
				// food cost.
				if(FoodCostMultiplier < 0.0f) //no negative food costs
				{
					FoodCostMultiplier = 0.0f;
				}
			}
			FoodStat = MyStringHash.GetOrCompute(ob.FoodStat);
		}
	}
}
