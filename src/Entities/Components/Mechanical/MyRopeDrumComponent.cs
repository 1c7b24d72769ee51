using Medieval.Definitions.Entities;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game.Multiplayer;
using System;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Mechanical
{
	/// <summary>
	/// Attachment component for a rotary attachment to a <see cref="MyRopeConstraint">rope constraint</see>.
	/// </summary>
	[ReplicatedComponent]
	[MyDefinitionRequired(typeof(MyRopeDrumComponentDefinition))]
	[MyComponent(typeof(MyObjectBuilder_RopeDrumComponent))]
	public class MyRopeDrumComponent : MyMechanicalRopeAttachmentComponent, IMyEventProxy, IComponentDebugDraw, IUpdatableComponent
	{
		/// <summary>
		/// Whether or not to use unwind on pull. If enabled, when the rope is pulled away from this drum it will unwind until the minimum rope length is reached.
		/// </summary>
		public const bool UnwindOnPull = false;

		/// <summary>
		/// Internal minimum length of the winding.
		/// </summary>
		private float m_minimumRopeLength;
		/// <summary>
		/// Internal maximum length of the winding.
		/// </summary>
		private float m_maximumRopeLength;

		/// <summary>
		/// The last direction of the rope on the drum.
		/// </summary>
		private Vector2 m_lastRopeVector;
		/// <summary>
		/// The space of the drum.
		/// </summary>
		private Matrix m_drumSpace;

		/// <summary>
		/// The attached rope.
		/// </summary>
		public MyRopeConstraint Rope { get; private set; }

		/// <summary>
		/// Gets the definition of this component.
		/// </summary>
		public MyRopeDrumComponentDefinition Definition { get; private set; }

		/// <inheritdoc/>
		public override bool IsSerialized
		{
			get { return true; }
		}

		#region Component lifecycle
		/// <inheritdoc/>
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var builder = (MyObjectBuilder_RopeDrumComponent)base.Serialize(copy);

			builder.MinWindLength = MinWindingLength;
			builder.MaxUnwindLength = MaxWindingLength;

			return builder;
		}

		/// <inheritdoc/>
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);

			var drumBuilder = (MyObjectBuilder_RopeDrumComponent)builder;

			m_minimumRopeLength = drumBuilder.MinWindLength;
			m_maximumRopeLength = drumBuilder.MaxUnwindLength;
		}

		/// <inheritdoc/>
		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);

			Definition = (MyRopeDrumComponentDefinition)definition;
			// The winding axis becomes the forward direction of this matrix. The rope direction is
			// measured in the plane built around it.
			m_drumSpace = Matrix.CreateFromDir(Definition.WindingAxis);
			m_minimumRopeLength = Definition.MinRopeLength;
			m_maximumRopeLength = Definition.DefaultMaxRopeLength;
		}
		#endregion

		#region Rope wrapping logic
		/// <summary>
		/// Gets or sets the minimum winding length.
		/// </summary>
		public float MinWindingLength
		{
			get { return m_minimumRopeLength; }
			set
			{
				if(Rope == null)
				{
					return;
				}
				float minValue, maxValue;
				CalculateMinWindingRange(Rope, out minValue, out maxValue);
				value = MathHelper.Clamp(value, minValue, maxValue);
				// The value is clamped first so SetWindingRange accepts it. An out-of-range value
				// would otherwise be dropped without effect.
				SetWindingRange(value, m_maximumRopeLength);
			}
		}
		/// <summary>
		/// Gets or sets the maximum winding length.
		/// </summary>
		public float MaxWindingLength
		{
			get { return m_maximumRopeLength; }
			set
			{
				if(Rope == null)
				{
					return;
				}
				float minValue, maxValue;
				CalculateMaxWindingRange(Rope, out minValue, out maxValue);
				value = MathHelper.Clamp(value, minValue, maxValue);
				SetWindingRange(m_minimumRopeLength, value);
			}
		}

		/// <summary>
		/// Sets the winding range.
		/// </summary>
		public void SetWindingRange(float lengthMin, float lengthMax)
		{
			var ropeLengthMin = Rope != null ? CalculateMinRopeLength(Rope) : Definition.MinRopeLength;
			var ropeLengthMax = Rope != null ? CalculateMaxRopeLength(Rope) : Definition.MaxRopeLength;
			// The range must satisfy ropeMin <= lengthMin <= lengthMax <= ropeMax. Any violation
			// discards the whole request, with no clamping.
			if(ropeLengthMin > lengthMin || lengthMin > lengthMax || lengthMax > ropeLengthMax)
			{
				return;
			}
			if(Sync.IsServer)
			{
				m_minimumRopeLength = lengthMin;
				m_maximumRopeLength = lengthMax;
				if(Rope != null)
				{
					// The new maximum is applied to the rope right away, which can shorten or
					// lengthen the slack on the server at once.
					Rope.MaxRopeLength = m_maximumRopeLength;
				}
				MyMultiplayer.RaiseEvent(this, x => x.BroadcastUpdateWindingRange, lengthMin, lengthMax);
			}
			else
			{
				MyMultiplayer.RaiseEvent(this, x => x.RequestUpdateWindingRange, lengthMin, lengthMax);
			}
		}
		#endregion

		#region Constraint lifecycle
		/// <inheritdoc/>
		protected override void OnConstraintActivate(MyConstraint rope)
		{
			base.OnConstraintActivate(rope);

			Rope = (MyRopeConstraint)rope;
			// The stored limits are widened so they hold the rope as attached. The current length
			// must never be above the maximum, and the minimum must be at least what the
			// attachments need.
			m_maximumRopeLength = Math.Max(m_maximumRopeLength, Rope.CurrentLength);
			m_minimumRopeLength = Math.Max(m_minimumRopeLength, CalculateMinRopeLength(Rope));
			ResetRopeVector();
		}

		/// <inheritdoc/>
		protected override void OnConstraintDeactivate(MyConstraint constraint)
		{
			base.OnConstraintDeactivate(constraint);

			Rope = null;
		}
		#endregion

		/// <inheritdoc/>
		public override bool ListensToConstraintChange
		{
			// Only the server reacts to rope movement. Clients get their limits through the
			// broadcast events.
			get { return Sync.IsServer; }
		}

		/// <inheritdoc/>
		protected override void OnConstraintUpdate()
		{
			var newRopeVector = GetRopeVector();
			var cos = Vector2.Zero;
			var crossVector = m_lastRopeVector;
			Vector2.Dot(ref newRopeVector, ref crossVector, out cos.X);
			Vector2 transpose = Vector2.Transpose(crossVector);
			transpose.X = -transpose.X;
			Vector2.Dot(ref newRopeVector, ref transpose, out cos.Y);
			// This is the signed angle between the last and new rope directions, in the range
			// -pi..pi. The sign tells which way the drum turned.
			var angularDelta = (float)Math.Atan2(cos.Y, cos.X);
			// The angle is turned into rope length through the drum radius. For example, 0.1 rad
			// on a radius of 0.5 gives 0.05 of rope.
			var angleInRope = angularDelta * Definition.DrumRadius;
			// The rope limit changes by the wound or unwound amount but stays inside the winding
			// range, so turning past either end has no effect.
			var maximumRopeLength = MathHelper.Clamp(Rope.MaxRopeLength + angleInRope, m_minimumRopeLength, m_maximumRopeLength);
			Rope.MaxRopeLength = maximumRopeLength;
			m_lastRopeVector = newRopeVector;
		}

		/// <summary>
		/// Sets the rope vector to be the current direction of the rope.
		/// </summary>
		protected void ResetRopeVector()
		{
			m_lastRopeVector = GetRopeVector();
		}

		/// <summary>
		/// Gets the rope vector.
		/// </summary>
		/// <returns>The vector.</returns>
		private Vector2 GetRopeVector()
		{
			Vector3 drumDirection = Vector3.Transform(Vector3.Up, m_drumSpace);
			drumDirection = Vector3.TransformNormal(drumDirection, Entity.PositionComp.WorldMatrix);
			// The direction is measured in the plane around the world winding axis, using a basis
			// that depends only on that axis, so it does not turn with the drum.
			Vector3 drumAxis = Vector3.TransformNormal(m_drumSpace.Forward, Entity.PositionComp.WorldMatrix);
			Vector3 reference = Math.Abs(drumAxis.Y) < 0.9f ? Vector3.Up : Vector3.Right;
			Vector3 basisX = Vector3.Normalize(Vector3.Cross(reference, drumAxis));
			Vector3 basisY = Vector3.Cross(drumAxis, basisX);
			return Vector2.Normalize(new Vector2(Vector3.Dot(drumDirection, basisX), Vector3.Dot(drumDirection, basisY)));
		}

		/// <inheritdoc/>
		public override float Size
		{
			get { return Definition.DrumRadius; }
		}

		#region Static helper methods
		/// <summary>
		/// Calculate the minimum rope length.
		/// </summary>
		/// <param name="rope">The rope.</param>
		/// <returns>The minimum rope length.</returns>
		public static float CalculateMinRopeLength(MyRopeConstraint rope)
		{
			var c1MinWinding = 0f;
			var c2MinWinding = 0f;
			{
				MyRopeDrumComponent c1Drum;
				if((c1Drum = rope.Left as MyRopeDrumComponent) != null)
				{
					c1MinWinding = c1Drum.Definition.MinRopeLength;
				}
			}
			{
				MyRopeDrumComponent c2Drum;
				if((c2Drum = rope.Right as MyRopeDrumComponent) != null)
				{
					c2MinWinding = c2Drum.Definition.MinRopeLength;
				}
			}

			//Minimum rope length is at least the sum of the attachment sizes
			var c1Size = (rope.Left as MyMechanicalRopeAttachmentComponent)?.Size ?? 0;
			var c2Size = (rope.Right as MyMechanicalRopeAttachmentComponent)?.Size ?? 0;

			// Both attachments need room to wrap, so their sizes are added. Drum minimums are
			// compared instead, so the larger one wins. A side that is not a drum adds 0.
			return Math.Max(c1Size + c2Size, Math.Max(c1MinWinding, c2MinWinding));
		}

		/// <summary>
		/// Calculate the maximum rope length.
		/// </summary>
		/// <param name="rope">The rope.</param>
		/// <returns>The maximum rope length.</returns>
		public static float CalculateMaxRopeLength(MyRopeConstraint rope)
		{
			var c1MaxWinding = float.PositiveInfinity;
			var c2MaxWinding = float.PositiveInfinity;
			{
				MyRopeDrumComponent c1Drum;
				if((c1Drum = rope.Left as MyRopeDrumComponent) != null)
				{
					c1MaxWinding = c1Drum.Definition.MaxRopeLength;
				}
			}
			{
				MyRopeDrumComponent c2Drum;
				if((c2Drum = rope.Right as MyRopeDrumComponent) != null)
				{
					c2MaxWinding = c2Drum.Definition.MaxRopeLength;
				}
			}
			// This is the smallest of the drum and rope maximums, but never less than the current
			// length. That keeps the max range from becoming empty when the rope is already
			// longer.
			return Math.Max(rope.CurrentLength, Math.Min(Math.Min(c1MaxWinding, c2MaxWinding), rope.Definition.MaximumLength));
		}

		/// <summary>
		/// Calculate the valid range of the minimum winding length.
		/// </summary>
		/// <param name="rope">The rope.</param>
		/// <param name="min">The lowest allowed value.</param>
		/// <param name="max">The highest allowed value.</param>
		public static void CalculateMinWindingRange(MyRopeConstraint rope, out float min, out float max)
		{
			// The minimum winding cannot go past the present length, since the rope cannot be
			// forced shorter than it already is.
			min = CalculateMinRopeLength(rope);
			max = rope.CurrentLength;
		}

		/// <summary>
		/// Calculate the valid range of the maximum winding length.
		/// </summary>
		/// <param name="rope">The rope.</param>
		/// <param name="min">The lowest allowed value.</param>
		/// <param name="max">The highest allowed value.</param>
		public static void CalculateMaxWindingRange(MyRopeConstraint rope, out float min, out float max)
		{
			// The maximum winding cannot be below the present length, since the rope already
			// reaches that far.
			min = rope.CurrentLength;
			max = CalculateMaxRopeLength(rope);
		}

		/// <summary>
		/// Used by the gui to calculate a valid range based on the attachments and current rope length
		/// </summary>
		public void CalculateMinWindingRange(out float min, out float max)
		{
			if(Rope != null)
			{
				CalculateMinWindingRange(Rope, out min, out max);
				return;
			}
			min = Definition.MinRopeLength;
			max = Definition.MaxRopeLength;
		}

		/// <summary>
		/// Used by the gui to calculate a valid range based on the attachments and current rope length
		/// </summary>
		public void CalculateMaxWindingRange(out float min, out float max)
		{
			if(Rope != null)
			{
				CalculateMaxWindingRange(Rope, out min, out max);
				return;
			}
			min = Definition.MinRopeLength;
			max = Definition.MaxRopeLength;
		}

		#endregion

		#region Network events

		//Set values if from server, otherwise invoke to server
		[Event, Reliable, Server]
		private void RequestUpdateWindingRange(float minWinding, float maxWinding)
		{
			SetWindingRange(minWinding, maxWinding);
		}

		[Event, Reliable, Broadcast]
		private void BroadcastUpdateWindingRange(float minWinding, float maxWinding)
		{
			// Broadcast values are taken without checking. The server validated them in
			// SetWindingRange.
			m_minimumRopeLength = minWinding;
			m_maximumRopeLength = maxWinding;
			if(Rope != null)
			{
				Rope.MaxRopeLength = m_maximumRopeLength;
			}
		}
		#endregion

		#region Debug
		/// <summary>
		/// Renders debug gui
		/// </summary>
		public virtual void DebugDraw()
		{
			MyRenderProxy.DebugDrawText3D(Entity.PositionComp.GetPosition(), Status, Color.Red, 0.6f, true, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
		}

		/// <summary>
		/// Gets a human readable string representing the state to debug.
		/// </summary>
		protected virtual string Status
		{
			get
			{
				var currentRopeLength = Rope == null ? float.NaN : Rope.CurrentLength;
				var maxRopeLength = Rope == null ? float.NaN : Rope.MaxRopeLength;
				return string.Format("Min: {0} Max: {1}\nUnwound: {2} Current: {3}",
					MinWindingLength, MaxWindingLength,
					maxRopeLength, currentRopeLength);
			}
		}
		#endregion
	}
}
