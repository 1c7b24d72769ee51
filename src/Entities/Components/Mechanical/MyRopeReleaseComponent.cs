/*
 * Disconnects ropes attached to this mechanical attachment once the direction from the attachment
 * point to the rope's other end falls inside a cone around a release axis. The direction's two
 * rotation angles are applied to a local backward axis to give m_releaseAxis, and the cone's
 * half-angle is cached as its cosine. Ropes are tracked through constraint activation and
 * deactivation, and every constraint update tests them. The server applies and broadcasts angle
 * and direction changes; clients send a request that the server validates first. A debug cone can
 * be drawn each fixed update.
 */
using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity.UseObject;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Logging;
using VRage.Network;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Mechanical
{
	[ReplicatedComponent]
	[MyComponent(typeof(MyObjectBuilder_RopeReleaseComponent))]
	public class MyRopeReleaseComponent : MyMechanicalRopeAttachmentComponent, IComponentDebugDraw, IUpdatableComponent, IComponent, IMyEventProxy, IMyEventOwner
	{
		private List<MyRopeConstraint> m_ropes = new List<MyRopeConstraint>();

		private Vector3D m_localBaseAxis;

		/// <summary>
		/// Two angles in radians: when the release axis is built, X rotates about the Y axis and Y
		/// rotates about the X axis.
		/// </summary>
		private Vector2 m_releaseDirection;

		private float m_releaseAngle;

		/// <summary>
		/// Cached cosine of m_releaseAngle, so the per-rope test compares a dot product without
		/// calling acos.
		/// </summary>
		private float m_releaseAngleCos;

		private Vector3D m_releaseAxis;

		/// <summary>
		/// 0.17453292 radians is 10 degrees, the angle a new component starts with.
		/// </summary>
		public const float DefaultReleaseAngle = 0.17453292f;

		public override bool IsSerialized => true;

		public Vector2 ReleaseDirection
		{
			get
			{
				return m_releaseDirection;
			}
			set
			{
				// Only the server changes state directly and then tells every client. A client's
				// change takes effect only once the server accepts it and broadcasts it back.
				if (Sync.IsServer)
				{
					SetReleaseDirectionInternal(value);
					MyMultiplayer.RaiseEvent(this, (MyRopeReleaseComponent x) => x.ClientUpdateDirection, value);
				}
				else
				{
					MyMultiplayer.RaiseEvent(this, (MyRopeReleaseComponent x) => x.RequestUpdateDirection, value);
				}
			}
		}

		public float ReleaseAngle
		{
			get
			{
				return m_releaseAngle;
			}
			set
			{
				if (Sync.IsServer)
				{
					SetReleaseAngleInternal(value);
					MyMultiplayer.RaiseEvent(this, (MyRopeReleaseComponent x) => x.ClientUpdateAngle, value);
				}
				else
				{
					MyMultiplayer.RaiseEvent(this, (MyRopeReleaseComponent x) => x.RequestUpdateAngle, value);
				}
			}
		}

		public MyRopeReleaseComponent()
		{
			SetReleaseAngleInternal(DefaultReleaseAngle);
		}

		/// <inheritdoc />
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			MyObjectBuilder_RopeReleaseComponent builder = (MyObjectBuilder_RopeReleaseComponent)base.Serialize(copy);
			builder.Orientation = m_releaseDirection;
			builder.Threshold = m_releaseAngle;
			return builder;
		}

		/// <inheritdoc />
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			// The direction is stored without rebuilding m_releaseAxis; that happens when the
			// component is added to the scene.
			MyObjectBuilder_RopeReleaseComponent releaseBuilder = (MyObjectBuilder_RopeReleaseComponent)builder;
			SetReleaseAngleInternal(releaseBuilder.Threshold);
			m_releaseDirection = releaseBuilder.Orientation;
		}

		private void SetReleaseDirectionInternal(Vector2 value)
		{
			m_releaseDirection = value;
			UpdateLocalReleaseAxis();
		}

		private void SetReleaseAngleInternal(float value)
		{
			m_releaseAngle = value;
			m_releaseAngleCos = (float)Math.Cos(m_releaseAngle);
		}

		private void UpdateLocalReleaseAxis()
		{
			// The base axis is rotated by the two direction angles. Before OnAddedToScene sets the
			// base axis, it is the zero vector, which gives a zero release axis.
			m_releaseAxis = Vector3.TransformNormal(m_localBaseAxis, Matrix.CreateRotationY(m_releaseDirection.X) * Matrix.CreateRotationX(m_releaseDirection.Y));
		}

		private void UpdateRelease()
		{
			// Both endpoints are brought into the entity's local space so they can be compared
			// with the local release axis.
			MatrixD worldMatrixInvScaled = base.Entity.PositionComp.WorldMatrixInvScaled;
			Vector3D attachmentPosition = Vector3D.Transform(WorldAttachmentPosition, worldMatrixInvScaled);
			// Walking from the end keeps the loop valid if disconnecting a rope removes it from
			// m_ropes.
			for (int i = m_ropes.Count - 1; i >= 0; i--)
			{
				MyRopeConstraint rope = m_ropes[i];
				Vector3D otherPosition = Vector3D.Transform(((MyMechanicalRopeAttachmentComponent)rope.GetOther(this)).WorldAttachmentPosition, worldMatrixInvScaled);
				Vector3D direction = Vector3D.Normalize(otherPosition - attachmentPosition);
				double dot = Vector3D.Dot(direction, m_releaseAxis);
				// A rope is released when its angle to the axis is under the release angle. At 10
				// degrees the threshold is about 0.985, so a rope 5 degrees off axis (dot about
				// 0.996) disconnects.
				if (dot > (double)m_releaseAngleCos)
				{
					rope.Disconnect();
				}
			}
		}

		[Event(null, 196)]
		[Reliable]
		[Server]
		private void RequestUpdateAngle(float releaseAngle)
		{
			// Requests carrying NaN or infinity are dropped. Accepted values go through the
			// property setter, which on the server applies and broadcasts them.
			if (!IsFinite(releaseAngle))
			{
				return;
			}
			ReleaseAngle = releaseAngle;
		}

		[Event(null, 203)]
		[Reliable]
		[Server]
		private void RequestUpdateDirection(Vector2 releaseDirection)
		{
			if (!IsFinite(releaseDirection.X) || !IsFinite(releaseDirection.Y))
			{
				return;
			}
			ReleaseDirection = releaseDirection;
		}

		private static bool IsFinite(float value)
		{
			return !float.IsNaN(value) && !float.IsInfinity(value);
		}

		[Event(null, 210)]
		[Reliable]
		[Broadcast]
		private void ClientUpdateAngle(float releaseAngle)
		{
			SetReleaseAngleInternal(releaseAngle);
		}

		[Event(null, 216)]
		[Reliable]
		[Broadcast]
		private void ClientUpdateDirection(Vector2 releaseDirection)
		{
			SetReleaseDirectionInternal(releaseDirection);
		}

		[FixedUpdate(false, -1)]
		private void DoDrawCone()
		{
			// A negative angle disables drawing.
			if (!(m_releaseAngle < 0f))
			{
				Color color = new Vector4(0.6f, 0.6f, 0.6f, 0.25f);
				MatrixD matrix = MatrixD.CreateFromDir(m_releaseAxis);
				matrix.Translation = GetAttachmentTransform().Position;
				matrix = matrix * base.Entity.PositionComp.WorldMatrix;
				// The sine and cosine of the release angle are passed as the cone's size values,
				// for example about 0.174 and 0.985 at 10 degrees.
				float angleRadian = (float)Math.Sin(m_releaseAngle);
				float halfWidth = (float)Math.Cos(m_releaseAngle);
				MySimpleObjectDraw.DrawTransparentCone(ref matrix, angleRadian, halfWidth, ref color, 9);
			}
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			m_localBaseAxis = Vector3D.Backward;
			UpdateLocalReleaseAxis();
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();
			// Turning drawing off unregisters the fixed update, so DoDrawCone does not keep
			// running after the component leaves the scene.
			DrawCone = false;
		}

		private bool m_drawCone;

		public bool DrawCone
		{
			get
			{
				return m_drawCone;
			}
			set
			{
				// Registering only on an actual change keeps DoDrawCone from being added or
				// removed twice.
				if (m_drawCone != value)
				{
					m_drawCone = value;
					if (value)
					{
						AddFixedUpdate(DoDrawCone);
					}
					else
					{
						RemoveFixedUpdate(DoDrawCone);
					}
				}
			}
		}

		public override string DebugName => "MyRopeHookComponent";

		protected override void OnConstraintActivate(MyConstraint rope)
		{
			base.OnConstraintActivate(rope);
			m_ropes.Add((MyRopeConstraint)rope);
		}

		protected override void OnConstraintDeactivate(MyConstraint constraint)
		{
			base.OnConstraintDeactivate(constraint);
			m_ropes.Remove((MyRopeConstraint)constraint);
		}

		public override bool ListensToConstraintChange => true;

		protected override void OnConstraintUpdate()
		{
			UpdateRelease();
		}

		void IComponentDebugDraw.DebugDraw()
		{
			MatrixD worldMatrixInv = base.Entity.PositionComp.WorldMatrixInvScaled;
			MatrixD worldMatrix = base.Entity.PositionComp.WorldMatrix;
			Vector3 position = GetAttachmentTransform().Position;
			Vector3D worldPosition = Vector3D.Transform(position, worldMatrix);
			MyRenderProxy.DebugDrawSphere(worldPosition, 0.05f, Color.Red, 1f, depthRead: true, smooth: false, cull: true);
			MyRenderProxy.DebugDrawArrow3D(worldPosition, worldPosition + Vector3D.TransformNormal(m_releaseAxis, worldMatrix), Color.Blue);
			for (int i = m_ropes.Count - 1; i >= 0; i--)
			{
				MyRopeConstraint rope = m_ropes[i];
				Vector3D otherPosition = Vector3D.Transform(((MyMechanicalRopeAttachmentComponent)rope.GetOther(this)).WorldAttachmentPosition, worldMatrixInv);
				MyRenderProxy.DebugDrawSphere(Vector3D.Transform(otherPosition, worldMatrix), 0.05f, Color.Red, 1f, depthRead: true, smooth: false, cull: true);
				Vector3D direction = Vector3D.Normalize(otherPosition - position);
				double dot = Vector3D.Dot(direction, m_releaseAxis);
				double degrees = MathHelper.ToDegrees(Math.Acos(dot));
				MyRenderProxy.DebugDrawText3D(worldPosition + Vector3D.TransformNormal(direction, worldMatrix), $"Angle: {degrees}", Color.Red, 0.6f, depthRead: true);
				if (dot > (double)m_releaseAngleCos)
				{
					rope.Disconnect();
				}
			}
		}
	}
}
