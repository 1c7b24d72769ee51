/*
 * Sets up a rope constraint on top of the breakable constraint: ray-cast release, maximum length,
 * three texture paths and optional attach, detach and winding sounds. GetObjectBuilder does the
 * reverse and writes these values back into a builder, saving each sound as the text of its sound
 * id.
 */
using Sandbox.Game.Entities;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.Mechanical;

namespace Medieval.Definitions.Physics
{
	[MyDefinitionType(typeof(MyObjectBuilder_RopeConstraintDefinition), null)]
	public class MyRopeConstraintDefinition : MyBreakableConstraintDefinition
	{
		/// <summary>
		/// The field initializers supply the defaults, and Init leaves Strength at this value.
		/// </summary>
		public float Strength = 0.6f;
		/// <summary>
		/// Stays infinite unless the builder gives a maximum length.
		/// </summary>
		public float MaximumLength = float.PositiveInfinity;
		public bool EnableRayCastRelease;
		public string ColorMetalTexture;
		public string NormalGlossTexture;
		public string AddMapsTexture;
		public MySoundPair AttachSound;
		public MySoundPair DetachSound;
		public MySoundPair WindingSound;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var ropeBuilder = (MyObjectBuilder_RopeConstraintDefinition)builder;
			EnableRayCastRelease = ropeBuilder.EnableRayCastRelease ?? false;
			if(ropeBuilder.MaximumLength.HasValue)
				MaximumLength = ropeBuilder.MaximumLength.Value;
			// Texture paths are copied as given and may be null.
			ColorMetalTexture = ropeBuilder.ColorMetalTexture;
			NormalGlossTexture = ropeBuilder.NormalGlossTexture;
			AddMapsTexture = ropeBuilder.AddMapsTexture;

			// A sound pair is created only for a non-empty name. Otherwise the field stays null,
			// and GetObjectBuilder writes it back as a null name.
			if (!string.IsNullOrEmpty(ropeBuilder.AttachSound))
			{
				AttachSound = new MySoundPair(ropeBuilder.AttachSound);
			}
			if (!string.IsNullOrEmpty(ropeBuilder.DetachSound))
			{
				DetachSound = new MySoundPair(ropeBuilder.DetachSound);
			}
			if (!string.IsNullOrEmpty(ropeBuilder.WindingSound))
			{
				WindingSound = new MySoundPair(ropeBuilder.WindingSound);
			}
		}

		public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
		{
			// Starts from the base builder, cast to the rope builder type, and then overlays this
			// class's values.
			var definition = (MyObjectBuilder_RopeConstraintDefinition)base.GetObjectBuilder();
			definition.EnableRayCastRelease = EnableRayCastRelease;
			definition.ColorMetalTexture = ColorMetalTexture;
			definition.NormalGlossTexture = NormalGlossTexture;
			definition.AddMapsTexture = AddMapsTexture;
			definition.AttachSound = AttachSound != null ? AttachSound.SoundId.ToString() : null;
			definition.DetachSound = DetachSound != null ? DetachSound.SoundId.ToString() : null;
			definition.WindingSound = WindingSound != null ? WindingSound.SoundId.ToString() : null;

			return definition;
		}
	}
}
