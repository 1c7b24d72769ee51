/*
 * Registers a constraint type for its object builder whose activation and deactivation are empty
 * overrides, so it adds no physics behaviour of its own.
 */
using VRage.Utils;
using VRage.Components.Physics;
using VRage.Definitions.Physics;
using Medieval.ObjectBuilders.Components.Mechanical;

namespace Medieval.Entities.Components.Mechanical
{
	[MyConstraint(typeof(MyObjectBuilder_DummyConstraint))]
	public class MyDummyConstraint : MyConstraint
	{
		protected override void OnActivate(MyPhysicsComponentBase left, MyPhysicsComponentBase right)
		{
		}

		protected override void OnDeactivate()
		{
		}
	}
}
