/*
 * Turns a hinge constraint into a torsion spring. The hinge is limited to the range from 0 to the
 * definition's maximum angle, and a velocity motor is attached that always drives toward angle 0.
 * Each update sets the motor's force bounds from a force that grows with the square of the angle,
 * so the pull back strengthens as the hinge opens. The motor starts with zero force on activation
 * and gets its first bounds in Update, which NeedsUpdate keeps running.
 */
using System;
using VRage.Components.Physics;
using Medieval.Definitions.Physics;
using VRage.Utils;
using Medieval.ObjectBuilders.Components.Mechanical;
using VRage.Definitions.Physics;
using VRageMath;
using Medieval.Entities.Components;
using Havok;
using VRageRender;

namespace Medieval.Entities.Components.Mechanical
{
	[MyConstraint(typeof(MyObjectBuilder_TorsionSpringConstraint))]
	public class MyTorsionSpringConstraint : MyHingeConstraint
	{
		private HkVelocityConstraintMotor m_motor;
		private float m_maxAngle;
		private float m_maxForce;

		/// <summary>
		/// Gets the current force that should be applied on the attachments.
		/// </summary>
		public float CurrentForce
		{
			get
			{
				// Example: an angle of half the maximum with a maximum force of 1000 gives 0.25 ×
				// 1000 = 250. Negative angles give 0, and angles past the maximum give the full
				// force.
				float refAngle = MathHelper.Clamp(Angle / m_maxAngle, 0, 1);
				return refAngle * refAngle * m_maxForce;
			}
		}

		/// <inheritdoc/>
		public new MyTorsionSpringConstraintDefinition Definition
		{
			get { return (MyTorsionSpringConstraintDefinition)base.Definition; }
		}

		/// <inheritdoc/>
		protected override void LoadDefinition(MyConstraintDefinition definition)
		{
			base.LoadDefinition(definition);

			m_maxAngle = Definition.MaxAngle;
			m_maxForce = Definition.MaxForce;
		}

		/// <inheritdoc/>
		protected override HkLimitedHingeConstraintData CreateConstraintData()
		{
			var baseData = base.CreateConstraintData();
			baseData.MinAngularLimit = 0;
			baseData.MaxAngularLimit = m_maxAngle;

			// Kept in a field so OnActivate and Update can retune it after creation.
			m_motor = new HkVelocityConstraintMotor(1.0f, 1e6f);
			baseData.Motor = m_motor;

			return baseData;
		}

		/// <inheritdoc/>
		protected override void OnActivate(MyPhysicsComponentBase left, MyPhysicsComponentBase right)
		{
			base.OnActivate(left, right);
			// The large negative target keeps the motor driving toward angle 0, so the force
			// bounds alone decide how hard it pushes; zero bounds mean no push until the first
			// Update.
			m_motor.VelocityTarget = -100;
			m_motor.MinForce = 0;
			m_motor.MaxForce = 0;

			ConstraintData.SetMotorEnabled(Constraint, true);
		}

		/// <inheritdoc/>
		protected override string DebugText
		{
			get
			{
				return String.Format("{0}\nMaxAngle: {1}° MaxForce: {2}\nCurrent: {3}",
					base.DebugText,
					MathHelper.ToDegrees(m_maxAngle),
					m_maxForce,
					CurrentForce);
			}
		}

		/// <inheritdoc/>
		public override bool NeedsUpdate
		{
			get
			{
				return true;
			}
		}

		/// <inheritdoc/>
		public override void Update()
		{
			base.Update();

			// Dividing by 1/60 multiplies the force by 60, so 250 becomes bounds of -15000 to
			// 15000.
			var currentForce = CurrentForce / (1.0f / 60.0f);
			m_motor.MinForce = -currentForce;
			m_motor.MaxForce = currentForce;
		}
	}
}
