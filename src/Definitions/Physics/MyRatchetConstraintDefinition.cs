/*
 * Adds ratchet settings to the hinge definition: the direction in which the ratchet turns freely,
 * clockwise unless configured, and its number of teeth, 12 unless configured.
 */
using Medieval.ObjectBuilders.Components.Mechanical;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.Mechanical;

namespace Medieval.Definitions.Physics
{
	[MyDefinitionType(typeof(MyObjectBuilder_RatchetConstraintDefinition), null)]
	public class MyRatchetConstraintDefinition : MyHingeConstraintDefinition
	{
		public Winding FreeDirection;
		public int ToothCount;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var ratchetBuilder = (MyObjectBuilder_RatchetConstraintDefinition)builder;
			FreeDirection = ratchetBuilder.FreeDirection ?? Winding.Clockwise;
			ToothCount = ratchetBuilder.ToothCount ?? 12;
		}
	}
}
