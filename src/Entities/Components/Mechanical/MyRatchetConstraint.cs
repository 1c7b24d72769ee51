/*
 * Simulates a ratchet on a limited hinge: while locked, it lets the hinge turn only in the
 * definition's free direction and blocks turning back past the last tooth passed. Each Update
 * measures how far the angle has moved since the stored tooth angle. It raises Click whenever the
 * hinge passes more than one tooth, then moves the Havok angular limit to that tooth. When
 * unlocked, both limits are opened wide and the stored angle just follows the hinge.
 */
using System;
using System.Windows;
using Medieval.Definitions.Physics;
using Medieval.ObjectBuilders.Components.Mechanical;
using Sandbox.Game.Multiplayer;
using VRage.Components.Physics;
using VRage.Definitions.Physics;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Physics;
using Havok;
using VRage.FileSystem;
using VRage.Network;
using VRageMath;


namespace Medieval.Entities.Components.Mechanical
{
	[MyConstraint(typeof(MyObjectBuilder_RatchetConstraint), true)]
	public class MyRatchetConstraint : MyHingeConstraint
	{
		public MyRatchetConstraintDefinition Definition { get { return (MyRatchetConstraintDefinition)base.Definition; } }

		/// <summary>
		/// Raised from Update only while locked, each time the hinge moves more than one tooth in
		/// the free direction.
		/// </summary>
		public event Action<MyRatchetConstraint> Click;
		
		private Winding m_freeDirection;
		private bool m_locked;
		/// <summary>
		/// While locked this holds a tooth-aligned angle; while unlocked, the hinge angle reduced
		/// modulo 2π.
		/// </summary>
		private float m_previousAngle;
		private float m_toothLength;


		public bool Locked { get { return m_locked; } set { m_locked = value; } }

		protected override void LoadDefinition(MyConstraintDefinition definition)
		{
			base.LoadDefinition(definition);
			// For example, 8 teeth give a tooth length of π/4, about 0.785 radians.
			m_toothLength = (MathHelper.TwoPi) / Definition.ToothCount;
			m_freeDirection = Definition.FreeDirection;
		}

		public override bool NeedsUpdate => true;

		public override void Update()
		{
			base.Update();
			if (!Constraint.InWorld || Constraint.IsDisposed)
			{
				return;
			}

			float ang = Angle;

			if (m_locked)
			{
				float delta = ang - m_previousAngle;

				if (m_freeDirection == Winding.Clockwise)
				{
					// Turning back gives a negative delta and never counts as a click.
					if (delta > m_toothLength)
					{
						Click?.Invoke(this);
						float floorAngle = ToTeethFloor(ang);
						m_previousAngle = floorAngle;
					}
					else if (Math.Abs(delta) <= float.Epsilon)
					{
						// When the hinge is at rest, both angles are reduced by the same modulus,
						// so the stored angle does not drift from the hinge angle.
						ang %= MathHelper.TwoPi;
						m_previousAngle %= MathHelper.TwoPi;
					}

					// Both values shift together, so the delta between them is kept.
					if (ang > MathHelper.TwoPi)
					{
						ang -= MathHelper.TwoPi;
						m_previousAngle -= MathHelper.TwoPi;
					}

					float min = ToTeethFloor(m_previousAngle);

					// The lower limit at the stored tooth stops backward turning, while the 4π
					// upper limit leaves forward turning open.
					ConstraintData.MaxAngularLimit = (float)(4 * Math.PI);
					ConstraintData.MinAngularLimit = min;
				}
				else
				{
					// Same logic as the clockwise case, with the signs and limits swapped.
					if (delta < -m_toothLength)
					{
						Click?.Invoke(this);
						float ceilAngle = ToTeethCeil(ang);
						m_previousAngle = ceilAngle;
					}
					else if (Math.Abs(delta) <= float.Epsilon)
					{
						ang %= MathHelper.TwoPi;
						m_previousAngle %= MathHelper.TwoPi;
					}


					if (ang < -MathHelper.TwoPi)
					{
						ang += MathHelper.TwoPi;
						m_previousAngle += MathHelper.TwoPi;
					}

					float max = ToTeethCeil(m_previousAngle);

					ConstraintData.MaxAngularLimit = max;
					ConstraintData.MinAngularLimit = (float)-(4 * Math.PI);
				}

				// Writes the wrapped angle back to the hinge so it stays in the range the limits
				// were computed in.
				HkLimitedHingeConstraintData.SetCurrentAngle(Constraint, ang);
			}
			else
			{
				ang %= MathHelper.TwoPi;
				HkLimitedHingeConstraintData.SetCurrentAngle(Constraint, ang);
				m_previousAngle = ang;
				ConstraintData.MaxAngularLimit = (float)(4 * Math.PI);
				ConstraintData.MinAngularLimit = (float)-(4 * Math.PI);
			}
		}

		private float ToTeethFloor(float angle)
		{
			// With a tooth length of 0.785, an angle of 1.0 gives 1.27 teeth, which floors to 1
			// tooth, or 0.785.
			float delta = m_toothLength;
			angle /= delta;
			return (float)(Math.Floor(angle) * delta);
		}

		private float ToTeethCeil(float angle)
		{
			float delta = m_toothLength;
			angle /= delta;
			return (float)(Math.Ceiling(angle) * delta);
		}


		public override MyObjectBuilder_Constraint Serialize()
		{
			var builder = (MyObjectBuilder_RatchetConstraint)base.Serialize();
			// Only the lock state is saved; the tooth length and free direction are reloaded from
			// the definition.
			builder.Locked = m_locked;

			return builder;
		}

		public override void Deserialize(MyObjectBuilder_Constraint builder)
		{
			base.Deserialize(builder);
			var ratchetBuilder = (MyObjectBuilder_RatchetConstraint)builder;

			m_locked = ratchetBuilder.Locked;
		}

		protected override string DebugText => $"{MathHelper.ToDegrees(Angle)}°\n{(Locked ? "Locked" : "Unlocked")} " +
		                                       $"{m_freeDirection}";
	}
}
