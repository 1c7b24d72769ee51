/*
 * Holds the tuning values for dragging and holding objects. Each value comes from the builder, or
 * from a fixed fallback when the builder leaves it unset.
 */
using VRage.Components.Session;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.Session;

namespace Medieval.Definitions.Session
{
	[MyDefinitionType(typeof(MyObjectBuilder_ManipulationComponentDefinition))]
	public class MyManipulationComponentDefinition : MySessionComponentDefinition
	{
		public float MaximumDragAcceleration = 15.0f;
		public float MaximumDragLength = 2.0f;
		public float BaseDragStrength = 0.04f;
		public float DragStrengthMultiplier = 0.0070710676f;
		public float MaximumDragVelocity = 10.0f;
		public float HoldHeightFactor = 0.8f;
		public float DistanceAdjustSpeed = 0.14999999f;
		public float RotationSpeed = 1.570796f;
		public float MaximumHoldDistance = 2f;
		public float MinimumHoldDistance = 0.3f;
		public float MaximumHeldMass = 250f;
		public float MaximumHeldVolumeRadius = 1.5f;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var ob = (MyObjectBuilder_ManipulationComponentDefinition)builder;

			// Builder values are used as given, with no range checks. Only unset values fall back
			// to the defaults.
			MaximumDragAcceleration = ob.MaximumDragAcceleration ?? 15f;
			MaximumDragLength = ob.MaximumDragLength ?? 2f;

			BaseDragStrength = ob.BaseDragStrength ?? 0.04f;
			DragStrengthMultiplier = ob.DragStrengthMultiplier ?? 0.0070710676f;
			MaximumDragVelocity = ob.MaximumDragVelocity ?? 10f;

			HoldHeightFactor = ob.HoldHeightFactor ?? 0.8f;
			DistanceAdjustSpeed = ob.DistanceAdjustSpeed ?? 0.14999999f;
			// The builder gives degrees and the field holds radians: 90 becomes about 1.5708, and
			// the 180 fallback becomes about 3.1416.
			RotationSpeed = MathHelper.ToRadians(ob.RotationSpeed ?? 180f);
			MaximumHoldDistance = ob.MaximumHoldDistance ?? 2f;
			MinimumHoldDistance = ob.MinimumHoldDistance ?? 0.3f;

			MaximumHeldMass = ob.MaximumHeldMass ?? 250f;
			MaximumHeldVolumeRadius = ob.MaximumHeldVolumeRadius ?? 1.5f;
		}

		/// <summary>
		/// Shared instance created without a builder. Init never runs on it, so it carries the
		/// field initializer values declared above.
		/// </summary>
		public static readonly MyManipulationComponentDefinition Default = new MyManipulationComponentDefinition();
	}
}
