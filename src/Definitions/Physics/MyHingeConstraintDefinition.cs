/*
 * Adds hinge limits to the breakable constraint: a maximum friction torque and the distance and
 * time the hinge may be pulled apart. Each limit has a default for when the builder leaves it
 * unset.
 */
using System;
using Medieval.ObjectBuilders.Definitions.Mechanical;
using VRage.Components;
using VRage.Definitions.Physics;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace Medieval.Definitions.Physics
{
	[MyDefinitionType(typeof(MyObjectBuilder_HingeConstraintDefinition), null)]
	public class MyHingeConstraintDefinition : MyBreakableConstraintDefinition
	{
		public float MaxFrictionTorque { get; private set; }
		public float MaxPullDistance { get; private set; }
		public float MaxPullDistanceSq { get; private set; }
		public TimeSpan MaxPullTime { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var hingeBuilder = (MyObjectBuilder_HingeConstraintDefinition)builder;

			// The defaults are a torque of 10, a distance of 0.2 and a pull time of 3 seconds.
			MaxFrictionTorque = hingeBuilder.MaxFrictionTorque ?? 10f;
			MaxPullDistance = hingeBuilder.MaxPullDistance ?? 0.2f;
			// A cached square of the pull distance, so the default 0.2 gives 0.04.
			MaxPullDistanceSq = MaxPullDistance * MaxPullDistance;
			MaxPullTime = hingeBuilder.MaxPullTime ?? TimeSpan.FromSeconds(3.0);
		}
	}
}
