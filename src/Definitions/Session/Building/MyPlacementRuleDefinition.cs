/*
 * Abstract base for a single placement check. Subclasses decide whether an identity may place
 * something at a world position.
 */
using VRage.Game.Definitions;
using VRage.Game;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.GameSystems.Building;

namespace Medieval.Definitions.Session.Building
{
	[MyDefinitionType(typeof(MyObjectBuilder_PlacementRuleDefinition))]
	public abstract class MyPlacementRuleDefinition : MyDefinitionBase
	{
		public abstract bool IsValid(long identityId, Vector3D position);
	}
}
