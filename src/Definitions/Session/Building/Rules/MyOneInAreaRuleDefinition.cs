/*
 * Placement rule that passes only where the area ownership system reports the area as free to
 * claim.
 */
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions.GameSystems.Building.PlacementRules;
using Sandbox.Game.World;
using VRage.Game.Definitions;
using VRage.Game;
using VRageMath;

namespace Medieval.Definitions.Session.Building.Rules
{
	[MyDefinitionType(typeof(MyObjectBuilder_OneInAreaRuleDefinition))]
	public class MyOneInAreaRuleDefinition : MyPlacementRuleDefinition
	{
		public override bool IsValid(long identityId, Vector3D position)
		{
			MyAreaOwnershipSystem system = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
			// With no ownership system in the session, the rule lets every placement through.
			if (system == null)
			{
				return true;
			}

			return system.IsAreaFreeForClaim(position);
		}
	}
}
