/*
 * Lets a held rope tool tie two rope attachment points together or strip ropes from one point.
 * With the primary action the player picks a first point, then a second. While the first point is
 * picked, a line is drawn from it to the holder. When the second point is hit, a server event is
 * raised; the server checks the sender, connectability and length, attaches the rope and uses up
 * the item. Holding the secondary action for the configured time removes every rope on the target,
 * with a countdown wheel shown to the local player. Clear resets the shared selection state, the
 * event subscriptions and the line.
 */
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRage.ModAPI;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRage;
using VRage.Utils;
using Medieval.Definitions.Physics;
using Medieval.Definitions.Tools;
using Medieval.Entities.Components.Mechanical;
using Medieval.ObjectBuilders.Definitions.Tools;
using Sandbox.Definitions.Equipment;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Engine;
using VRage.Game.Components;
using VRage.Session;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GameSystems.Tools
{
	[MyHandItemBehavior(typeof(MyObjectBuilder_RopeToolBehaviorDefinition), true)]
	public class MyRopeToolBehavior : MyToolBehaviorBase, IMyEventProxy, IMyEventOwner
	{
		/// <summary>
		/// Render line id, with uint.MaxValue meaning no line exists. Start reads it to refuse a
		/// rope removal while a preview line is being drawn.
		/// </summary>
		private uint m_ropeObjectId = uint.MaxValue;
		/// <summary>
		/// Resolved in Init from the tool definition; it supplies the sounds, the textures and
		/// MaximumLength.
		/// </summary>
		private MyRopeConstraintDefinition m_ropeDefinition;
		/// <summary>
		/// Entity under the crosshair that has an attachment component, or null; the icon and hint
		/// queries read it.
		/// </summary>
		private MyEntity m_targetEntityForIcon;
		private readonly MyStringHash RopeAttachIcon = MyStringHash.GetOrCompute("Rope_Attach");
		private readonly MyStringHash RopeDetachIcon = MyStringHash.GetOrCompute("Rope_Cut");
		/// <summary>
		/// Shared by every instance, so repeated too-long attempts reuse one notification object.
		/// </summary>
		private static MyHudNotification RopeTooShortNotification = new MyHudNotification(MyMedievalTexts.Notification_RopeToolBehavior_RopeTooShort, 2500, null, new Vector4?(MyGuiConstants.NOTIFICATION_COLOR_ERROR), MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
		private MyGuiControlCountdownWheel m_ropeRemoveWheelGui;
		/// <summary>
		/// Set only when the local character activates the tool, so other players' tools never
		/// change it.
		/// </summary>
		public static bool IsActiveLocally = false;
		/// <summary>
		/// The point picked most recently. After a second pick the earlier one moves to
		/// m_lastAttachmentComp, so the pair (last, active) is the rope's two ends.
		/// </summary>
		private IMyRopeAttachmentComponent m_activeAttachmentComp;
		private IMyRopeAttachmentComponent m_lastAttachmentComp;

		private MyRopeToolBehaviorDefinition RopeToolDefinition => Definition as MyRopeToolBehaviorDefinition;

		protected override bool ValidateTarget()
		{
			return Target.Entity != null && Target.Entity.Components.Get<IMyRopeAttachmentComponent>() != null;
		}

		/// <summary>
		/// The selection is promoted before the action is examined. An existing active point
		/// becomes the last point, and the new target becomes active. Its closing event is watched
		/// so that a destroyed entity clears the selection.
		/// </summary>
		protected override bool Start(MyHandItemActionEnum action)
		{
			IMyRopeAttachmentComponent attach = Target.Entity.Components.Get<IMyRopeAttachmentComponent>();
			if (attach == null)
			{
				return false;
			}
			
			if (m_activeAttachmentComp != null)
			{
				if(m_lastAttachmentComp != null && m_lastAttachmentComp.Entity != null)
					m_lastAttachmentComp.Entity.OnClosing -= OnHookedEntityClosing;

				m_lastAttachmentComp = m_activeAttachmentComp;
			}

			m_activeAttachmentComp = attach;
			
			if(m_activeAttachmentComp.Entity != null)
				m_activeAttachmentComp.Entity.OnClosing += OnHookedEntityClosing;
			
			switch (action)
			{
				case MyHandItemActionEnum.Alternative:

					// Alternative discards the whole selection.
					Clear();
					return false;
				case MyHandItemActionEnum.Secondary:
					// Removal is only allowed when no preview line exists and the target already
					// has a rope. It runs after RopeRemoveTimeMs unless EndAction or a change of
					// target cancels it first.
					if (m_ropeObjectId == uint.MaxValue && m_activeAttachmentComp.HasRope()) {
						Scene.Scheduler.AddScheduledCallback(DetachRopeEvent, RopeToolDefinition.RopeRemoveTimeMs);
						if (MySession.Static.LocalCharacter == Holder) {
							AddRopeWheelGui();
						}

						return true;
					}
					else {
						Clear();
						return false;
					}
				case MyHandItemActionEnum.Primary:
					// Picking the same point twice in a row cancels the selection. A point that
					// cannot take a rope is dropped, but the earlier pick is kept.
					if (m_lastAttachmentComp == m_activeAttachmentComp) 
					{
						Clear();
						return false;
					}
					else if (!m_activeAttachmentComp.CanConnectRope())
					{
						ClearActiveAttachment();
						return false;
					}
					break;
			}

			return true;
		}
		/// <summary>
		/// Releasing the action before the timer fires cancels the pending removal and hides the
		/// wheel.
		/// </summary>
		public override void EndAction(MyHandItemActionEnum action)
		{
			base.EndAction(action);
			RemoveRopeWheelGui();
			Scene.Scheduler.RemoveScheduledUpdate(DetachRopeEvent);
		}

		protected override void Hit()
		{
			if (ActiveAction != MyHandItemActionEnum.Primary)
			{
				return;
			}

			AttachRope();

			// After a first pick (active set, last null), a preview line starts and follows both
			// the holder and the picked entity. After a second pick, AttachRope has already called
			// Clear, so this branch removes the line.
			if (m_activeAttachmentComp != null && m_lastAttachmentComp == null)
			{
				AddRopeRenderer();
				Holder.PositionComp.OnPositionChanged += UpdateRopePosForRender;
				m_activeAttachmentComp.Entity.PositionComp.OnPositionChanged += UpdateRopePosForRender;
			}
			else
			{
				RemoveRopeRenderer();
				Holder.PositionComp.OnPositionChanged -= UpdateRopePosForRender;
			}
		}

		private void AttachRope()
		{
			// Only the second pick does any work here. The first pick only plays the attach sound,
			// and only on a process that is not dedicated.
			if (m_activeAttachmentComp == m_lastAttachmentComp) 
				return;
			
			if (m_lastAttachmentComp == null)
			{
				if (!MySession.Static.IsDedicated)
				{
					PlaySound(m_ropeDefinition.AttachSound);
					return;
				}
			}
			else if (m_activeAttachmentComp != null)
			{
				// Hitting two points that are already tied asks the server to untie them instead.
				if (m_activeAttachmentComp.IsAttachedTo(m_lastAttachmentComp))
				{
					if (MySession.Static.LocalCharacter == Holder)
						MyMultiplayer.RaiseStaticEvent(x => RemoveRopeRequest, Holder.EntityId, m_lastAttachmentComp.Entity.EntityId, m_activeAttachmentComp.Entity.EntityId);
				}
				else if (m_activeAttachmentComp.CanConnectRope(m_lastAttachmentComp) && m_lastAttachmentComp.CanConnectRope(m_activeAttachmentComp))
				{
					var entityCurWorldPos = m_activeAttachmentComp.WorldAttachmentPosition;
					var lastEntityWorldPos = m_lastAttachmentComp.WorldAttachmentPosition;
					// The distance is checked on the client to give feedback early; AddRopeRequest
					// checks it again. Example: points 12 apart with MaximumLength 10 show the
					// notification, send no request and still fall through to Clear.
					if ((float) Vector3D.Distance(entityCurWorldPos, lastEntityWorldPos) > m_ropeDefinition.MaximumLength)
					{
						MyHud.Notifications.Add(RopeTooShortNotification);
					}
					else
					{
						// Only the holder's own client raises the request, so other machines
						// simulating this tool send nothing.
						if (MySession.Static.LocalCharacter == Holder)
							MyMultiplayer.RaiseStaticEvent(x => AddRopeRequest, Holder.EntityId, m_lastAttachmentComp.Entity.EntityId, m_activeAttachmentComp.Entity.EntityId);

						if (!MySession.Static.IsDedicated)
							PlaySound(m_ropeDefinition.AttachSound);
					}
				}

				Clear();
			}
		}

		private void PlaySound(MySoundPair sound)
		{
			if (sound == null || Target.Entity == null)
				return;
				
			// The sound plays at the target entity's position, not at the holder's.
			MyAudioComponent.Instance.TryPlayOneOffSound(sound.CueId, Target.Entity.PositionComp.GetPosition());
		}

		private void DetachRope()
		{
			// The removal targets the active point, which Start set to the entity under the
			// crosshair.
			if (MySession.Static.LocalCharacter == Holder)
				MyMultiplayer.RaiseStaticEvent(x => RemoveAllRopesRequest, Holder.EntityId, m_activeAttachmentComp.Entity.EntityId);
			
			if (!MySession.Static.IsDedicated)
				PlaySound(m_ropeDefinition.DetachSound);
			
			Clear();
		}

		public override void Activate()
		{
			if (MySession.Static.LocalCharacter == Holder)
				IsActiveLocally = true;
			
			base.Activate();
		}

		public override void Deactivate()
		{
			base.Deactivate();
			
			Clear();
			
			if (MySession.Static.LocalCharacter == Holder)
				IsActiveLocally = false;
		}

		/// <summary>
		/// Called whenever the holder or a picked entity moves. The line runs from the rope's
		/// anchor point to the centre of the holder's bounding box.
		/// </summary>
		private void UpdateRopePosForRender(MyPositionComponentBase myPositionComponentBase)
		{
			if (m_ropeObjectId == uint.MaxValue)
				return;
			
			// The first picked point is the anchor: last if set, otherwise active.
			var renderEntityComp = m_lastAttachmentComp ?? m_activeAttachmentComp;
			if(renderEntityComp == null)
				return;
			
			// When the anchor entity is gone or closing, the handlers unhook themselves and the
			// line is removed, so no update refers to a dead entity.
			if (renderEntityComp.Entity == null || renderEntityComp.Entity.MarkedForClose)
			{
				if (renderEntityComp.Entity != null)
					renderEntityComp.Entity.PositionComp.OnPositionChanged -= UpdateRopePosForRender;
				
				Holder.PositionComp.OnPositionChanged -= UpdateRopePosForRender;
				RemoveRopeRenderer();
				return;
			}
			
			MyRenderProxy.UpdateLineBasedObject(m_ropeObjectId, renderEntityComp.WorldAttachmentPosition, Holder.PositionComp.WorldAABB.Center);
		}

		private void AddRopeRenderer()
		{
			// Dedicated servers draw nothing, so they never get a render id.
			if(Sandbox.Engine.Platform.Game.IsDedicated)
				return;
				
			// An existing line is reused and only moved.
			if (m_ropeObjectId == uint.MaxValue)
			{
				m_ropeObjectId = MyRenderProxy.CreateLineBasedObject(m_ropeDefinition.ColorMetalTexture, m_ropeDefinition.NormalGlossTexture, m_ropeDefinition.AddMapsTexture, null);
			}

			MyRenderProxy.UpdateLineBasedObject(m_ropeObjectId, m_activeAttachmentComp.WorldAttachmentPosition, Holder.PositionComp.WorldAABB.Center);
		}

		private void RemoveRopeRenderer()
		{
			if (m_ropeObjectId != uint.MaxValue)
			{
				MyRenderProxy.RemoveRenderObject(m_ropeObjectId);
				m_ropeObjectId = uint.MaxValue;
			}
		}

		private void AddRopeWheelGui()
		{
			// The wheel is attached to the first HUD screen; with no HUD, no wheel is shown, but
			// the removal timer still runs.
			var hudScreen = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudBase>();
			if (hudScreen == null)
				return;

			// Any earlier wheel is removed first, so at most one is shown.
			if (m_ropeRemoveWheelGui != null)
			{
				RemoveRopeWheelGui();
			}

			var size = new Vector2(128f, 128f);
			// The wheel duration is in seconds; for example, RopeRemoveTimeMs 3000 gives a 3
			// second wheel.
			m_ropeRemoveWheelGui = new MyGuiControlCountdownWheel(new Vector2?(new Vector2(0.5f, 0.57f)), null, new Vector2?(size), RopeToolDefinition.RopeRemoveTimeMs / 1000f, 0f, 1f);
			hudScreen.Controls.Add(m_ropeRemoveWheelGui);
		}

		private void RemoveRopeWheelGui()
		{
			var hudScreen = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudBase>();
			if (hudScreen != null && hudScreen.Controls.Contains(m_ropeRemoveWheelGui))
			{
				hudScreen.Controls.Remove(m_ropeRemoveWheelGui, true);
			}

			// The reference is dropped even when no HUD was found, so a later AddRopeWheelGui
			// starts fresh.
			m_ropeRemoveWheelGui = null;
		}

		/// <summary>
		/// Scheduled callback that fires once the removal hold completes; it unschedules itself so
		/// it runs only once.
		/// </summary>
		private void DetachRopeEvent(long deltaFrames)
		{
			DetachRope();
			RemoveRopeWheelGui();
			Scene.Scheduler.RemoveScheduledUpdate(DetachRopeEvent);
		}

		[Event(null, 465), Reliable, Server]
		public static void RemoveAllRopesRequest(long holder, long hookId)
		{
			// The rope tool is looked up from the holder's id, and the sender must control that
			// holder before any rope is touched.
			MyRopeToolBehavior behavior;
			if (!TryGetRope(holder, out behavior) || !IsRequestedByHolder(behavior))
			{
				return;
			}

			IMyRopeAttachmentComponent entityAttacher;
			if (!TryGetAttacher(hookId, out entityAttacher))
			{
				return;
			}

			entityAttacher.DetachRopes();
		}

		[Event(null, 479), Reliable, Server]
		public static void RemoveRopeRequest(long holder, long entityA, long entityB)
		{
			MyRopeToolBehavior behavior;
			if (!TryGetRope(holder, out behavior) || !IsRequestedByHolder(behavior))
			{
				return;
			}

			IMyRopeAttachmentComponent entityAttacherA;
			if (!TryGetAttacher(entityA, out entityAttacherA))
			{
				return;
			}

			IMyRopeAttachmentComponent entityAttacherB;
			if (!TryGetAttacher(entityB, out entityAttacherB))
			{
				return;
			}
			
			// Only the rope between A and B is removed; other ropes on either point stay.
			entityAttacherA.DetachRope(entityAttacherB);
		}
		
		[Event(null, 497), Reliable, Server]
		public static void AddRopeRequest(long holder, long entityA, long entityB)
		{
			// The server repeats every client check: both points exist, the sender controls the
			// holder, each side accepts the other, and the distance is within MaximumLength.
			MyRopeToolBehavior behavior;
			if (!TryGetRope(holder, out behavior))
			{
				return;
			}

			IMyRopeAttachmentComponent entityAttacherA;
			if (!TryGetAttacher(entityA, out entityAttacherA))
			{
				return;
			}

			IMyRopeAttachmentComponent entityAttacherB;
			if (!TryGetAttacher(entityB, out entityAttacherB))
			{
				return;
			}

			if (!IsRequestedByHolder(behavior))
				return;

			if (!entityAttacherA.CanConnectRope(entityAttacherB) || !entityAttacherB.CanConnectRope(entityAttacherA))
				return;

			if ((float) Vector3D.Distance(entityAttacherA.WorldAttachmentPosition, entityAttacherB.WorldAttachmentPosition) > behavior.m_ropeDefinition.MaximumLength)
				return;

			if (entityAttacherA.AttachRope(entityAttacherB, behavior.m_ropeDefinition))
			{
				// On the last item in the stack, a rope costs durability; otherwise one item is
				// taken from the holder's inventory.
				if (behavior.Item.Amount <= 1)
					behavior.UpdateDurability(-1);
				else 
					behavior.Equipment.Inventory.Remove(behavior.Item, 1);
				
				var sender = MyEventContext.Current.Sender;
				// A remote sender is told of the success so that its client can apply the
				// durability change locally. A call that was invoked locally already did this
				// above.
				if(sender.IsValid && !MyEventContext.Current.IsLocallyInvoked)
					MyMultiplayer.RaiseStaticEvent(x => AddRopeSuccess, holder, MyEventContext.Current.Sender);
			}
		}
		
		[Event(null, 524), Reliable, Client]
		public static void AddRopeSuccess(long holder)
		{
			MyRopeToolBehavior behavior;
			if (!TryGetRope(holder, out behavior))
			{
				return;
			}

			// Only the durability branch is repeated here; a stack larger than one is left
			// unchanged on this side.
			if (behavior.Item.Amount <= 1)
				behavior.UpdateDurability(-1);
		}

		/// <summary>
		/// A request from the network counts only when its sender is the player who controls the
		/// rope's holder.
		/// </summary>
		private static bool IsRequestedByHolder(MyRopeToolBehavior behavior)
		{
			// Calls made on this machine skip the check.
			if (MyEventContext.Current.IsLocallyInvoked)
				return true;

			var controllingPlayer = MyPlayers.Static.GetControllingPlayer(behavior.Holder);
			// Compares the sender's id with the SteamId of the player who controls the holder; a
			// holder with no controlling player fails.
			return controllingPlayer != null && controllingPlayer.Id.SteamId == MyEventContext.Current.Sender.Value;
		}

		private static bool TryGetRope(long holderId, out MyRopeToolBehavior behavior)
		{
			behavior = null;
			
			MyEntity holder;
			if (!MyEntities.TryGetEntityById(holderId, out holder))
			{
				return false;
			}
			
			MyCharacterHandItemsComponent handItemComp;
			if (!holder.Components.TryGet(out handItemComp))
			{
				return false;
			}

			MyCharacterHandItemsComponent behaviorComp = holder.Components.Get<MyCharacterHandItemsComponent>();
			// Returns false if the holder exists but has no rope tool behavior among its hand
			// items.
			behavior = behaviorComp.GetBehavior<MyRopeToolBehavior>();
			return behavior != null;
		}

		private static bool TryGetAttacher(long entityId, out IMyRopeAttachmentComponent attach)
		{
			attach = null;
			
			MyEntity entity;
			if (!MyEntities.TryGetEntityById(entityId, out entity))
			{
				return false;
			}
			
			return entity.Components.TryGet(out attach);
		}
		
		private void OnHookedEntityClosing(MyEntity obj)
		{
			if(m_activeAttachmentComp == null)
				return;
			
			Clear();
		}

		/// <summary>
		/// Safe to call repeatedly: it leaves both points null, detaches every handler this
		/// behavior added, and frees the render line if one exists.
		/// </summary>
		public void Clear() 
		{
			ClearActiveAttachment();
			
			if (m_lastAttachmentComp != null && m_lastAttachmentComp.Entity != null)
			{
				m_lastAttachmentComp.Entity.OnClosing -= OnHookedEntityClosing;
				m_lastAttachmentComp.Entity.PositionComp.OnPositionChanged -= UpdateRopePosForRender;
			}
			
			m_lastAttachmentComp = null;
			
			// The holder's handler is always removed, even when no line was drawn.
			if(Holder.PositionComp != null)
				Holder.PositionComp.OnPositionChanged -= UpdateRopePosForRender;

			var renderEntityComp = m_lastAttachmentComp ?? m_activeAttachmentComp;
			if (renderEntityComp != null)
				renderEntityComp.Entity.PositionComp.OnPositionChanged -= UpdateRopePosForRender;

			if (m_ropeObjectId == uint.MaxValue) return;
			MyRenderProxy.RemoveRenderObject(m_ropeObjectId);
			m_ropeObjectId = uint.MaxValue;
		}

		private void ClearActiveAttachment()
		{
			if (m_activeAttachmentComp != null && m_activeAttachmentComp.Entity != null)
			{
				m_activeAttachmentComp.Entity.OnClosing -= OnHookedEntityClosing;
				m_activeAttachmentComp.Entity.PositionComp.OnPositionChanged -= UpdateRopePosForRender;
			}

			m_activeAttachmentComp = null;
		}

		/// <summary>
		/// Looking away from an attachable entity cancels any pending removal and hides the wheel.
		/// </summary>
		protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
		{
			base.OnTargetEntityChanged(myEntityProps);
			
			if (myEntityProps.Entity != null && myEntityProps.Entity.Components.Get<IMyRopeAttachmentComponent>() != null)
				m_targetEntityForIcon = myEntityProps.Entity;
			else
			{
				RemoveRopeWheelGui();
				Scene.Scheduler.RemoveScheduledUpdate(DetachRopeEvent);
				m_targetEntityForIcon = null;	
			}
		}
		
		public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
		{
			base.Init(holder, item, definition);
			m_ropeDefinition = MyDefinitionManager.Get<MyRopeConstraintDefinition>(RopeToolDefinition.RopeDefinitiondId);
		}

		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			// Both icons can appear at once when a point has a rope and can still take another.
			if (m_targetEntityForIcon == null) yield break;
			var attachmentComp = m_targetEntityForIcon.Components.Get<IMyRopeAttachmentComponent>();
			if (attachmentComp == null) yield break;

			if (attachmentComp.CanConnectRope())
				yield return new MyCrosshairIconInfo(RopeAttachIcon, MyCrosshairIconInfo.IconPosition.Bottom, 1f, 1f);
			if (attachmentComp.HasRope())
				yield return new MyCrosshairIconInfo(RopeDetachIcon, MyCrosshairIconInfo.IconPosition.Top, 1f, 1f);
		}

		public override IEnumerable<string> GetHintTexts()
		{
			if (m_targetEntityForIcon == null) yield break;
			var attachmentComp = m_targetEntityForIcon.Components.Get<IMyRopeAttachmentComponent>();
			if (attachmentComp == null) yield break;
			
			// Each hint names the target entity by its display name.
			if (attachmentComp.CanConnectRope())
				yield return MyTexts.GetString(MyMedievalTexts.Notification_RopeToolBehavior_Connect, m_targetEntityForIcon.DisplayNameText);
			if (attachmentComp.HasRope())
				yield return MyTexts.GetString(MyMedievalTexts.Notification_RopeToolBehavior_Disconnect, m_targetEntityForIcon.DisplayNameText);
		}
	}
}
