/*
 * Makes an entity a landscaping stake that ropes can join to other stakes. When added to the
 * scene, it registers with the landscaping system of the closest planet and takes its attachment
 * point from a named model dummy or from the entity position. It then reconnects to the stakes
 * listed in its saved data. Serialization writes the IDs of connected stake entities, and the
 * component is saved only while it has at least one connection. The rope methods hand their work
 * to the system, those taking a second attachment accept only stakes, and with no system each rope
 * query returns false and each rope change does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Components;
using Medieval.Definitions.Physics;
using Medieval.Entities.Components.Mechanical;
using Medieval.ObjectBuilders.Components.Planet;
using Medieval.WorldEnvironment;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRageMath;

namespace Medieval.Entities.Components.Shovel
{
	[MyDefinitionRequired(typeof(MyLandscapeStakeComponentDefinition))]
	[MyComponent(typeof(MyObjectBuilder_LandscapeStakeComponent))]
	[MyDependency(typeof(MyModelComponent))]
	public class MyLandscapeStakeComponent : MyEntityComponent, IMyRopeAttachmentComponent
	{
		internal int StakeId = -1;
		private MyLandscapingSystem m_system;
		private MyLandscapeStakeComponentDefinition m_definition;
		private Vector3D m_attachPosition;

		/// <summary>
		/// Read from the definition's Range.
		/// </summary>
		public float Radius => m_definition.Range;

		public virtual Vector3D WorldAttachmentPosition => m_attachPosition;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = (MyLandscapeStakeComponentDefinition)definition;
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			// Without a planet, or without a landscaping system on it, m_system stays null and the
			// stake takes no part in connections.
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(Entity.PositionComp.GetPosition());
			if (planet == null)
				return;

			if (!planet.Components.TryGet(out m_system))
				return;

			// The dummy's local translation is transformed into world space once, at this point;
			// the attachment point does not follow later moves.
			if (!string.IsNullOrEmpty(m_definition.Dummy) && Entity.Model.Dummies.TryGetValue(m_definition.Dummy, out var dummy))
			{
				m_attachPosition = Vector3D.Transform(dummy.Matrix.Translation, Entity.PositionComp.WorldMatrix);
			}
			else
			{
				m_attachPosition = Entity.PositionComp.GetPosition();
			}

			m_system.Add(this);

			// Set by Deserialize, which runs before this point when loading. The list is used once
			// and then cleared, so a later re-add does not reconnect again.
			if (m_rememberedConnections != null)
			{
				for (int i = 0; i < m_rememberedConnections.Count; i++)
				{
					long id = m_rememberedConnections[i];
					MyEntity entity;
					MyLandscapeStakeComponent result;
					// IDs whose entity is not found, or whose entity has no stake component, are
					// skipped; restored links use the system's AllowedRope.
					if (MyEntities.TryGetEntityById(id, out entity) && entity.Components.TryGet(out result))
					{
						m_system.AddConnection(this, result, m_system.AllowedRope);
					}
				}

				m_rememberedConnections = null;
			}
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();

			m_system?.Remove(this);
		}

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var ob = (MyObjectBuilder_LandscapeStakeComponent)base.Serialize(copy);
			foreach (MyLandscapeStakeComponent component in m_system.GetConnections(this))
			{
				// The list is created only when there is at least one connection to write.
				ob.Connections ??= new List<long>();
				ob.Connections.Add(component.Entity.EntityId);
			}

			return ob;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);

			var ob = (MyObjectBuilder_LandscapeStakeComponent)builder;
			m_rememberedConnections = ob.Connections;
		}

		/// <summary>
		/// Stakes without connections, or without a system, are left out of the saved data.
		/// </summary>
		public override bool IsSerialized => m_system != null && m_system.GetConnections(this).Any();
		public override string DebugName => "Landscape Stake";

		private List<long> m_rememberedConnections;

		public virtual bool HasRope()
		{
			if (m_system == null)
				return false;

			return m_system.HasConnection(this);
		}

		public virtual bool CanConnectRope()
		{
			if (m_system == null)
				return false;

			return true;
		}

		public virtual bool CanConnectRope(IMyRopeAttachmentComponent secondEntityAttachmentComp)
		{
			if (m_system == null)
				return false;

			// Ropes may join only two stakes. For any other target with a non-blank display name,
			// a HUD error naming that target is shown before the request is refused.
			if (!(secondEntityAttachmentComp is MyLandscapeStakeComponent result))
			{
				if (secondEntityAttachmentComp?.Entity != null && !string.IsNullOrWhiteSpace(secondEntityAttachmentComp.Entity.DisplayNameText))
				{
					var hudNotification = new MyHudNotification(MyMedievalTexts.Notification_CannotConnectLandscapingStake, 3000, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
					hudNotification.SetTextFormatArguments(secondEntityAttachmentComp.Entity.DisplayNameText);
					MyHud.Notifications.Add(hudNotification);
				}

				return false;
			}

			// A second rope between the same pair of stakes is refused.
			return !m_system.IsConnected(this, result);
		}

		public virtual bool IsAttachedTo(IMyRopeAttachmentComponent secondEntityAttachmentComp)
		{
			if (m_system == null)
				return false;

			if (!(secondEntityAttachmentComp is MyLandscapeStakeComponent result))
				return false;

			return m_system.IsConnected(this, result);
		}

		public virtual bool AttachRope(IMyRopeAttachmentComponent secondEntityAttachmentComp, MyRopeConstraintDefinition ropeDefinition)
		{
			if (m_system == null)
				return false;

			// A non-stake target is refused here without the HUD message that CanConnectRope
			// shows.
			if (!(secondEntityAttachmentComp is MyLandscapeStakeComponent result))
				return false;

			return m_system.AddConnection(this, result, ropeDefinition);
		}

		public virtual void DetachRopes()
		{
			if (m_system == null)
				return;

			m_system.RemoveAllConnections(this);
		}

		public virtual void DetachRope(IMyRopeAttachmentComponent secondEntityAttachmentComp)
		{
			if (m_system == null)
				return;

			if (!(secondEntityAttachmentComp is MyLandscapeStakeComponent result))
				return;

			m_system.RemoveConnection(this, result);
		}
	}
}
