using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Entities.Components.AI
{
	/// <summary>
	/// Animal behaviour uses the "Animal" pathfinding layer unless the builder names one.
	/// </summary>
	[MyDefinitionType(typeof(MyObjectBuilder_AnimalBehaviorDefinition), null)]
	public class MyAnimalBehaviorDefinition : MyBaseAIBehaviorDefinition
	{
		/// <summary>
		/// The hunger threshold for the animal to seek out for food.
		/// </summary>
		public float HungerThreshold { get; private set; }

		/// <summary>
		/// The satisfactory threshold for when the animal is hungry sated.
		/// </summary>
		public float SatedThreshold { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_AnimalBehaviorDefinition myObjectBuilder_AnimalBehaviorDefinition = (MyObjectBuilder_AnimalBehaviorDefinition)builder;
			// Defaults: seek food at 50, count as sated at 70. Sated is meant to be the higher of
			// the two, so hunger does not flip back at once.
			HungerThreshold = myObjectBuilder_AnimalBehaviorDefinition.HungerThreshold ?? 50f;
			SatedThreshold = myObjectBuilder_AnimalBehaviorDefinition.SatedThreshold ?? 70f;
			// Runs after base Init and overrides the base "Human" layer default.
			PathfindingLayerId = myObjectBuilder_AnimalBehaviorDefinition.PathfindingLayerId ?? new MyDefinitionId(typeof(MyObjectBuilder_RDPathfindingLayerDefinition), "Animal");
		}
	}
}
