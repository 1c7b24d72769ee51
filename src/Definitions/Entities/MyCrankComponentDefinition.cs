/*
 * Reads a crank's physics tuning and optional sound. Impulse defaults to 10 and the velocity limit
 * to 0. The sound is looked up by subtype name, and the audio dependency loads audio definitions
 * first.
 */
using System;
using ObjectBuilders.Definitions;
using VRage.Components;
using VRage.Definitions.Audio;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Entities
{
	[MyDefinitionType(typeof(MyObjectBuilder_CrankComponentDefinition))]
	[MyDependency(typeof(MyAudioDefinition))]
	public class MyCrankComponentDefinition : MyEntityComponentDefinition
	{
		public float AngularImpulse { get; private set; }
		public float AngularVelocityLimit { get; private set; }
		public MyAudioDefinition ActionSound { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var cdef = builder as MyObjectBuilder_CrankComponentDefinition;

			AngularImpulse = cdef.AngularImpulse ?? 10;
			AngularVelocityLimit = cdef.AngularVelocityLimit ?? 0;
			// Reset first so that a blank sound name leaves no sound, even if Init runs again.
			ActionSound = null;
			if (!String.IsNullOrWhiteSpace(cdef.ActionSound))
			{
				// Looks up the audio definition by the subtype hash of the configured name.
				ActionSound = MyDefinitionManager.Get<MyAudioDefinition>(MyStringHash.GetOrCompute(cdef.ActionSound));
			}
		}
	}
}
