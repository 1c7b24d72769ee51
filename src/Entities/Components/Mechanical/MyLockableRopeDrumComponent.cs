/*
 * Extends the base rope drum with a locked state that is saved with the component. While locked,
 * the base update keeps turning drum rotation into rope length. While unlocked, the rope may pay
 * out to the maximum winding length, and the drum subpart's model is turned by the length drawn
 * out beyond the furthest point reached so far. Lock and unlock apply at once on the server and
 * are broadcast to clients. A client only sends a request and waits for that broadcast. Each
 * change raises a lock or unlock event on the entity's event bus.
 */
using System;
using Medieval.Definitions.Entities;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Components.Physics;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Mechanical
{
	/// <summary>
	/// Rope drum which can be locked in one position. The rope wound on the drum can move with the attached entity.
	/// </summary>
	[ReplicatedComponent]
	[MyDependency(typeof(MyComponentEventBus), Critical = true)]
	[MyDependency(typeof(MyModelAttachmentComponent))]
	[MyComponent(typeof(MyObjectBuilder_LockableRopeDrumComponent))]
	public class MyLockableRopeDrumComponent : MyRopeDrumComponent, IMyComponentEventProvider
	{
		/// <summary>
		/// Found in OnAddedToScene, and stays null if there is no attachment component or nothing
		/// is attached at the drum subpart; unlocked updates then do nothing.
		/// </summary>
		private MyPositionComponentBase m_drumSubpartTransform;
		private MyComponentEventBus m_eventBus;

		/// <summary>
		/// Baseline for the unlocked drum's rotation: the longest rope length reached since
		/// unlocking. It is set to the current length on unlock and to MaxWindingLength when the
		/// rope detaches.
		/// </summary>
		private float m_maximumUnwoundLength;
		private bool m_locked = true;

		/// <inheritdoc/>
		public new MyLockableRopeDrumComponentDefinition Definition
		{
			get { return (MyLockableRopeDrumComponentDefinition)base.Definition; }
		}

		/// <summary>
		/// Whether or not this drum is currently <see cref="Lock">locked</see>.
		/// </summary>
		public bool Locked { get { return m_locked; } }

		#region Events
		/// <summary>
		/// Event invoked when the drum gets locked.
		/// </summary>
		public const string EventDrumLock = "RopeDrumLock";
		/// <summary>
		/// Event invoked when the drum gets unlocked.
		/// </summary>
		public const string EventDrumUnlock = "RopeDrumUnlock";
		#endregion

		#region Component lifecycle
		/// <inheritdoc/>
		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();

			m_eventBus = Container.Get<MyComponentEventBus>();
		}

		/// <inheritdoc/>
		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			var attachment = Container.Get<MyModelAttachmentComponent>();
			if(attachment == null)
			{
				return;
			}

			MyEntity entity = null;
			// Only the first entity attached at the drum subpart is used.
			foreach(var attachedEntity in attachment.GetAttachedEntities(Definition.DrumSubpart))
			{
				entity = attachedEntity;
				break;
			}
			if(entity == null)
			{
				return;
			}

			m_drumSubpartTransform = entity.PositionComp;
		}
		#endregion

		#region Serialize
		/// <inheritdoc/>
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var builder = (MyObjectBuilder_LockableRopeDrumComponent)base.Serialize(copy);

			builder.UnwoundLength = m_maximumUnwoundLength;
			builder.Locked = Locked;

			return builder;
		}

		/// <inheritdoc/>
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);

			var drumBuilder = (MyObjectBuilder_LockableRopeDrumComponent)builder;

			m_locked = drumBuilder.Locked;
			m_maximumUnwoundLength = drumBuilder.UnwoundLength;
		}
		#endregion

		#region Events
		/// <inheritdoc/>
		protected override void OnConstraintActivate(MyConstraint rope)
		{
			base.OnConstraintActivate(rope);

			if(m_locked)
			{
				// A drum that starts locked caps the new rope at its present length, so no further
				// rope pays out.
				Rope.MaxRopeLength = Rope.CurrentLength;
			}
		}

		/// <inheritdoc/>
		protected override void OnConstraintDeactivate(MyConstraint constraint)
		{
			base.OnConstraintDeactivate(constraint);

			m_maximumUnwoundLength = MaxWindingLength;
		}
		#endregion

		#region Locking
		/// <summary>
		/// Lock the drum in its current position, dragging the rope wound on it with the <see cref="MyMechanicalRopeAttachmentComponent.Entity">entity</see>.
		/// </summary>
		public void Lock()
		{
			if(m_locked)
			{
				return;
			}

			if(Sync.IsServer)
			{
				LockInternal();
				// Clients receive the server's resulting cap rather than using their own current
				// length.
				MyMultiplayer.RaiseEvent(this, x => x.BroadcastSetLocked, true, Rope?.MaxRopeLength ?? 0);
			}
			else
			{
				// The client leaves its state unchanged until the server's broadcast arrives.
				MyMultiplayer.RaiseEvent(this, x => x.RequestSetLocked, true);
			}
		}

		private void LockInternal(float? maxRopeLength = null)
		{
			if(Rope != null)
			{
				Rope.MaxRopeLength = maxRopeLength ?? Rope.CurrentLength;
			}
			m_locked = true;
			m_eventBus.Invoke(EventDrumLock);

			// The base update measures rotation from the last rope vector, so it is reset here;
			// otherwise the first locked update would count the turning done while unlocked.
			ResetRopeVector();
		}

		/// <summary>
		/// Unlock the drum, so it can be rotated again as if the rope were attached. 
		/// </summary>
		public void UnLock()
		{
			if(!m_locked)
			{
				return;
			}

			if(Sync.IsServer)
			{
				UnlockInternal();
				// The unlock branch of BroadcastSetLocked does not read this length.
				MyMultiplayer.RaiseEvent(this, x => x.BroadcastSetLocked, false, MaxWindingLength);
			}
			else
			{
				MyMultiplayer.RaiseEvent(this, x => x.RequestSetLocked, false);
			}
		}

		private void UnlockInternal()
		{
			if(Rope != null)
			{
				// Rope that is already out becomes the baseline, so only rope drawn out after
				// unlocking turns the drum.
				m_maximumUnwoundLength = Rope.CurrentLength;
				Rope.MaxRopeLength = MaxWindingLength;
			}
			m_locked = false;
			m_eventBus.Invoke(EventDrumUnlock);
		}
		#endregion

		#region Unwinding
		/// <inheritdoc/>
		protected override void OnConstraintUpdate()
		{
			if(m_locked)
			{
				base.OnConstraintUpdate();
				return;
			}
			if(m_drumSubpartTransform != null)
			{
				float currentRopeLength = Rope.CurrentLength;
				// Example: baseline 5, current 5.3 and drum radius 0.5 give 0.3 of rope, a turn of
				// 0.6 radians about the winding axis. A negative value means the rope is shorter
				// than the baseline, and the drum is not turned back.
				float unwoundLength = currentRopeLength - m_maximumUnwoundLength;
				if(unwoundLength < 0)
				{
					return;
				}
				Quaternion unwoundAngle = Quaternion.CreateFromAxisAngle(Definition.WindingAxis, unwoundLength / Definition.DrumRadius);
				MatrixD localMatrix = m_drumSubpartTransform.LocalMatrix;
				// The turn is added on top of the existing local matrix; because the baseline then
				// moves up to the current length, each update adds only the new increment.
				MatrixD.Transform(ref localMatrix, ref unwoundAngle, out localMatrix);
				m_drumSubpartTransform.LocalMatrix = localMatrix;
				m_maximumUnwoundLength = Math.Max(currentRopeLength, m_maximumUnwoundLength);
			}
		}
		#endregion

		bool IMyComponentEventProvider.HasEvent(string eventName)
		{
			// Only the two drum lock events are reported as provided.
			switch(eventName)
			{
				case EventDrumLock: return true;
				case EventDrumUnlock: return true;
				default: return false;
			}
		}

		/// <inheritdoc/>
		protected override string Status
		{
			get
			{
				return string.Format("{0}\n{1}",
					Locked ? "Locked" : "Unlocked",
					base.Status);
			}
		}

		#region Network events
		[Event, Reliable, Server]
		private void RequestSetLocked(bool locked)
		{
			if(Locked == locked)
			{
				return;
			}
			if(locked)
			{
				Lock();
			}
			else
			{
				UnLock();
			}
		}

		[Event, Reliable, Broadcast]
		private void BroadcastSetLocked(bool locked, float maxRopeLength)
		{
			if(Locked == locked)
			{
				return;
			}
			if(locked)
			{
				LockInternal(maxRopeLength);
			}
			else
			{
				UnlockInternal();
			}
		}
		#endregion
	}
}
