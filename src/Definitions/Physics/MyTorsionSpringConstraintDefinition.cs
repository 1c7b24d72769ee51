/*
 * Adds torsion spring settings to the hinge definition: a maximum force, 1000 by default, and a
 * maximum angle that is read in degrees and stored in radians.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.Mechanical;

namespace Medieval.Definitions.Physics
{
	[MyDefinitionType(typeof(MyObjectBuilder_TorsionSpringConstraintDefinition), null)]
	public class MyTorsionSpringConstraintDefinition : MyHingeConstraintDefinition
	{
		public float MaxForce;
		public float MaxAngle;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var torsionSpringBuilder = (MyObjectBuilder_TorsionSpringConstraintDefinition)builder;

			// The default of 180 degrees becomes about 3.1416 radians.
			MaxAngle = MathHelper.ToRadians(torsionSpringBuilder.MaxAngle ?? 180f);
			MaxForce = torsionSpringBuilder.MaxForce ?? 1000f;
		}
	}
}
