using Sandbox.Definitions;
using VRage.Utils;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRage.Game;

namespace Medieval.Entities.Components.AI
{
	[MyDefinitionType(typeof(MyObjectBuilder_BaseAIBehaviorDefinition), null)]
	public class MyBaseAIBehaviorDefinition : MyAiControllerComponentDefinition
	{
		/// <summary>
		/// How far away an AI will be able to detect visual cues from.
		/// </summary>
		public float SightRange { get; private set; }

		/// <summary>
		/// How close does a player need to be to an AI to hear their sounds.
		/// </summary>
		public float HearingRange { get; private set; }

		/// <summary>
		/// The pathfinding layer to be used when this AI moves around.
		/// </summary>
		public MyDefinitionId PathfindingLayerId { get; set; }

		/// <summary>
		/// How wide the field of view is for this AI in Dot Product with a radius of 1.
		/// </summary>
		public float VisionCone { get; private set; }

		/// <summary>
		/// Unset builder fields fall back to defaults: 30 m sight and hearing, the "Human" layer,
		/// and a 0.3 vision cone.
		/// </summary>
		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_BaseAIBehaviorDefinition obj = (MyObjectBuilder_BaseAIBehaviorDefinition)builder;
			SightRange = obj.SightRange ?? 30f;
			HearingRange = obj.HearingRange ?? 30f;
			PathfindingLayerId = obj.PathfindingLayerId ?? new MyDefinitionId(typeof(MyObjectBuilder_RDPathfindingLayerDefinition), "Human");
			// Compared against the dot of the raw offset to the target with the forward vector. A
			// larger value narrows the cone.
			VisionCone = obj.VisionCone ?? 0.3f;
		}
	}
}
