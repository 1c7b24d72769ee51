/*
 * Sets up a Havok constraint that can break. It turns a maximum resisted force into a squared
 * impulse threshold and stores a break time, and it throws InitializationException for a NaN or
 * negative force. The hinge and rope definitions build on it by calling this Init first.
 */
using System;
using VRage.Components;
using VRage.Definitions.Physics;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Definitions.Mechanical;

namespace Medieval.Definitions.Physics
{
	[MyDefinitionType(typeof(MyObjectBuilder_BreakableConstraintDefinition), null)]
	public class MyBreakableConstraintDefinition : MyHavokConstraintDefinition
	{
		/// <summary>
		/// Holds the squared force, so a MaxResistedForce of 100 gives 10000, and an unset force
		/// gives infinity.
		/// </summary>
		public float BreakImpulseThresholdSquared;
		public TimeSpan BreakTime;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var breakableConstraintBuilder = (MyObjectBuilder_BreakableConstraintDefinition)builder;
			float maxResistedForce = breakableConstraintBuilder.MaxResistedForce ?? float.PositiveInfinity;
			// Five seconds is used when no break time is configured, and the TimeDefinition is
			// converted to TimeSpan when it is assigned below.
			TimeDefinition breakTime = breakableConstraintBuilder.BreakTime ?? new TimeDefinition() { Seconds = 5.0f };

			// The negative check uses the nullable builder value, which is false when the value is
			// unset, so only an explicit NaN or negative force throws.
			if (float.IsNaN(maxResistedForce) || breakableConstraintBuilder.MaxResistedForce < 0f)
			{
				throw new InitializationException($"Invalid value for {nameof(breakableConstraintBuilder.MaxResistedForce)}: {breakableConstraintBuilder.MaxResistedForce}.");
			}

			BreakImpulseThresholdSquared = maxResistedForce * maxResistedForce;
			BreakTime = breakTime;
		}
	}
}
