/*
 * Reads the mechanical power system's transmission friction multiplier from its builder, using 1.1
 * when none is given.
 */
using Medieval.ObjectBuilders.Definitions.MechanicalPower;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.MechanicalPower
{
	[MyDefinitionType(typeof(MyObjectBuilder_MechanicalPowerSystemDefinition))]
	public class MyMechanicalPowerSystemDefinition : MyEntityComponentDefinition
	{
		/// <summary>
		/// The initializer and the Init fallback share the 1.1 value, so the field reads the same
		/// before Init and after Init with an unset builder.
		/// </summary>
		public float TransmissionFrictionMultiplier = 1.1f;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var conveyorBuilder = (MyObjectBuilder_MechanicalPowerSystemDefinition)builder;
			TransmissionFrictionMultiplier = conveyorBuilder.TransmissionFrictionMultiplier ?? 1.1f;
		}
	}
}
