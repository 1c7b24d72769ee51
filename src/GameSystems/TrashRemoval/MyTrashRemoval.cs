/*
 * Finds and removes grids that match the admin trash settings, and draws a preview of which grids
 * match. Grids enter a queue and a list when their entity is activated in the scene. On the
 * server, each frame pops queued grids for about 0.1 ms, closes those judged trash and re-queues
 * the rest. GetTrashState returns None for trash, or else the flag of the first filter that spared
 * the grid. With the group check on, any grid joined to it by a physics constraint that is spared
 * also spares it. Apply and ApplyOperation let a caller remove or stop matching grids at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Medieval.Entities.Block;
using Medieval.Entities.Components;
using Medieval.GUI.Screens;
using Medieval.World;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Definitions;
using VRage.Definitions.Grid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Utils;
using VRage.ModAPI;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRage.Voxels;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GameSystems.TrashRemoval
{
	[MyDependency(typeof(MyAreaOwnershipSystem))]
	[MySessionComponentDescriptor(MyUpdateOrder.AfterSimulation)]
	public class MyTrashRemoval : MySessionComponentBase
	{
		/// <summary>
		/// Maps each filter flag to the text shown for it in the preview; GetName falls back to the
		/// enum name for flags not listed here.
		/// </summary>
		private static Dictionary<MyTrashRemovalFlags, MyStringId> m_names = new Dictionary<MyTrashRemovalFlags, MyStringId>
		{
			{
				MyTrashRemovalFlags.Enabled,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_Enabled
			},
			{
				MyTrashRemovalFlags.Static,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_Static
			},
			{
				MyTrashRemovalFlags.Dynamic,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_Dynamic
			},
			{
				MyTrashRemovalFlags.Stationary,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_DynamicStationary
			},
			{
				MyTrashRemovalFlags.Moving,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_DynamicMoving
			},
			{
				MyTrashRemovalFlags.Large,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_GridSize_Large
			},
			{
				MyTrashRemovalFlags.Small,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_GridSize_Small
			},
			{
				MyTrashRemovalFlags.WithBlockCount,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_WithBlockCount
			},
			{
				MyTrashRemovalFlags.DistanceFurtherFrom,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_DistanceMode_FurtherFrom
			},
			{
				MyTrashRemovalFlags.DistanceModeInverted,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_DistanceMode
			},
			{
				MyTrashRemovalFlags.Claimed,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_ClaimState_Claimed
			},
			{
				MyTrashRemovalFlags.Unclaimed,
				MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_ClaimState_Unclaimed
			}
		};

		/// <summary>
		/// When true, Draw outlines every queued grid.
		/// </summary>
		public bool PreviewEnabled;

		/// <summary>
		/// Settings used both by the periodic removal (through IsTrash) and by the preview.
		/// </summary>
		public MyTrashRemovalSettings PreviewSettings = MyTrashRemovalSettings.Default;

		[Automatic]
		private readonly MyAreaOwnershipSystem m_ownershipSystem;

		/// <summary>
		/// Grids whose entities are currently active; entries are removed on deactivation and when
		/// the grid is closed as trash.
		/// </summary>
		private List<MyGridDataComponent> m_grids = new List<MyGridDataComponent>();

		/// <summary>
		/// Round-robin queue of grids still to check; grids that are not trash go back to the end.
		/// </summary>
		private readonly Queue<MyGridDataComponent> m_gridQueue = new Queue<MyGridDataComponent>();

		private readonly Stopwatch m_updateTimer = new Stopwatch();

		/// <summary>
		/// Null when there is no session or the component is not present.
		/// </summary>
		public static MyTrashRemoval Static => MySession.Static?.Components?.Get<MyTrashRemoval>();

		public IReadOnlyCollection<MyGridDataComponent> Grids => m_grids;

		public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
		{
			base.Init(sessionComponent);
			// These handlers fill and clear the queue and list, and OnUnload removes them.
			MyEntities.OnCloseAll += MyEntities_OnCloseAll;
			MySession.Static.Scene.EntityActivated += OnEntityActivated;
			MySession.Static.Scene.EntityDeactivated += OnEntityDeactivated;
		}

		protected override void OnUnload()
		{
			m_gridQueue.Clear();
			m_grids.Clear();
			MySession.Static.Scene.EntityActivated -= OnEntityActivated;
			MySession.Static.Scene.EntityDeactivated -= OnEntityDeactivated;
			MyEntities.OnCloseAll -= MyEntities_OnCloseAll;
			base.OnUnload();
		}

		public override void UpdateAfterSimulation()
		{
			base.UpdateAfterSimulation();
			// Skips the work on clients, while trash debug drawing is on, or when the queue is
			// empty.
			if (MyDebugDrawSettings.DEBUG_DRAW_TRASH_REMOVAL || !Sync.IsServer || m_gridQueue.Count == 0)
			{
				return;
			}
			m_updateTimer.Reset();
			m_updateTimer.Start();
			// Time-sliced: e.g. a queue of 1000 grids is spread over many frames, with at least
			// one grid handled per frame.
			while (m_updateTimer.Elapsed.TotalMilliseconds < 0.1 && m_gridQueue.Count > 0)
			{
				MyGridDataComponent gridData = m_gridQueue.Dequeue();
				// Closed or marked entities are dequeued and not put back, so they leave the queue
				// here.
				if (gridData.Entity != null && !gridData.Entity.MarkedForClose)
				{
					if (IsTrash(gridData))
					{
						m_grids.Remove(gridData);
						gridData.Entity.Close();
					}
					else
					{
						m_gridQueue.Enqueue(gridData);
					}
				}
			}
		}

		public bool IsTrash(MyGridDataComponent gridData)
		{
			// Uses PreviewSettings, so while its Enabled flag is off nothing counts as trash.
			return GetTrashState(gridData, ref PreviewSettings, checkGroup: true) == MyTrashRemovalFlags.None;
		}

		private void MyEntities_OnCloseAll()
		{
			// Clears the queue and list when all entities are closed.
			m_gridQueue.Clear();
			m_grids.Clear();
		}

		private void OnEntityDeactivated(MyEntity deactivatedEntity)
		{
			MyGridDataComponent gridDataComponent = deactivatedEntity.Get<MyGridDataComponent>();
			if (gridDataComponent != null)
			{
				m_grids.Remove(gridDataComponent);
			}
		}

		private void OnEntityActivated(MyEntity activatedEntity)
		{
			MyGridDataComponent gridDataComponent = activatedEntity.Get<MyGridDataComponent>();
			if (gridDataComponent != null)
			{
				// A deactivated grid keeps its queue entry, so it is enqueued only when not
				// already queued.
				if (!m_gridQueue.Contains(gridDataComponent))
				{
					m_gridQueue.Enqueue(gridDataComponent);
				}
				m_grids.Add(gridDataComponent);
			}
		}

		public static string GetName(MyTrashRemovalFlags flag)
		{
			MyStringId value;
			// Localized text if the flag has a mapped name, otherwise the enum's own name.
			return m_names.TryGetValue(flag, out value) ? MyTexts.GetString(value, Array.Empty<object>()) : MyEnum<MyTrashRemovalFlags>.GetName(flag);
		}

		public void Apply(ref MyTrashRemovalSettings settings, MyTrashRemovalOperation operation)
		{
			// Walks every entity, not only queued ones, and uses the caller's settings as they
			// are, so Enabled must be set for anything to match.
			foreach (MyEntity entity in MyEntities.GetEntities())
			{
				MyGridDataComponent gridDataComponent = entity.Get<MyGridDataComponent>();
				if (gridDataComponent != null && GetTrashState(gridDataComponent, ref settings, checkGroup: true) == MyTrashRemovalFlags.None)
				{
					ApplyOperation(entity, operation);
				}
			}
		}

		public int CalculateLocalTrashCount()
		{
			// Counts on a copy with Enabled forced on, so the preview count works even when
			// removal itself is off.
			MyTrashRemovalSettings settings = PreviewSettings;
			settings.Flags |= MyTrashRemovalFlags.Enabled;
			int trashCount = 0;
			foreach (MyGridDataComponent item in m_gridQueue)
			{
				if (item != null && item.Entity != null && !item.Entity.MarkedForClose && GetTrashState(item, ref settings, checkGroup: true) == MyTrashRemovalFlags.None)
				{
					trashCount++;
				}
			}
			return trashCount;
		}

		public void ApplyOperation(MyEntity entity, MyTrashRemovalOperation operation)
		{
			// Remove takes precedence; Stop zeroes linear and angular velocity only when the
			// entity has physics.
			if ((operation & MyTrashRemovalOperation.Remove) == MyTrashRemovalOperation.Remove)
			{
				entity.Close();
			}
			else if ((operation & MyTrashRemovalOperation.Stop) == MyTrashRemovalOperation.Stop && entity.Physics != null)
			{
				entity.Physics.LinearVelocity = Vector3.Zero;
				entity.Physics.AngularVelocity = Vector3.Zero;
			}
		}

		private MyTrashRemovalFlags GetTrashState(MyGridDataComponent gridData, ref MyTrashRemovalSettings settings, bool checkGroup)
		{
			// Enabled is returned as a plain "not trash" answer for a missing entity, for disabled
			// settings and for blueprint or ghost grids.
			if (gridData?.Entity == null)
			{
				return MyTrashRemovalFlags.Enabled;
			}
			if (!settings.HasFlag(MyTrashRemovalFlags.Enabled))
			{
				return MyTrashRemovalFlags.Enabled;
			}
			if (gridData.Entity.HasTag(MyGridFamilyDefinition.BlueprintGridTag) || gridData.Entity.HasTag(MyGridFamilyDefinition.GhostGridTag))
			{
				return MyTrashRemovalFlags.Enabled;
			}
			MyPhysicsComponentBase physics = gridData?.Entity?.Physics;
			if (physics != null)
			{
				// Static keeps only static grids as trash and Dynamic keeps only non-static ones;
				// a grid without physics passes both.
				if (settings.HasFlag(MyTrashRemovalFlags.Static) && !physics.IsStatic)
				{
					return MyTrashRemovalFlags.Static;
				}
				if (settings.HasFlag(MyTrashRemovalFlags.Dynamic) && physics.IsStatic)
				{
					return MyTrashRemovalFlags.Dynamic;
				}
			}
			// Large spares grids tagged small, and Small spares grids tagged large.
			if (settings.HasFlag(MyTrashRemovalFlags.Large) && gridData.Entity.HasTag(MyGridFamilyDefinition.SmallGridTag))
			{
				return MyTrashRemovalFlags.Large;
			}
			if (settings.HasFlag(MyTrashRemovalFlags.Small) && gridData.Entity.HasTag(MyGridFamilyDefinition.LargeGridTag))
			{
				return MyTrashRemovalFlags.Small;
			}
			int blockCount = 0;
			// Generated blocks are not counted toward the threshold.
			foreach (MyBlock block in gridData.Blocks)
			{
				if (!(block is MyGeneratedBlock))
				{
					blockCount++;
				}
			}
			// Large grids are spared, e.g. with a threshold of 50, a grid of 60 counted blocks
			// returns WithBlockCount.
			if (settings.HasFlag(MyTrashRemovalFlags.WithBlockCount) && blockCount >= settings.BlockCountThreshold)
			{
				return MyTrashRemovalFlags.WithBlockCount;
			}
			// This test runs whatever the flags are. Normally grids near a player or camera are
			// spared; when inverted, grids away from all of them are spared.
			if (IsCloseToPlayerOrCamera(gridData.Entity, settings.PlayerDistanceThreshold, settings.HasFlag(MyTrashRemovalFlags.DistanceModeInverted)))
			{
				return MyTrashRemovalFlags.DistanceFurtherFrom;
			}
			// A grid counts as moving if any of its linear or angular velocity or acceleration is
			// nonzero.
			bool isMoving = physics != null && (physics.LinearVelocity.LengthSquared() > 0f || physics.LinearAcceleration.LengthSquared() > 0f || physics.AngularVelocity.LengthSquared() > 0f || physics.AngularAcceleration.LengthSquared() > 0f);
			if (settings.HasFlag(MyTrashRemovalFlags.Stationary) & isMoving)
			{
				return MyTrashRemovalFlags.Stationary;
			}
			if (settings.HasFlag(MyTrashRemovalFlags.Moving) && !isMoving)
			{
				return MyTrashRemovalFlags.Moving;
			}
			Vector3D position = gridData.Entity.PositionComp.GetPosition();
			// The claim filters are skipped entirely when no ownership system is present.
			if (settings.HasFlag(MyTrashRemovalFlags.Claimed) && m_ownershipSystem != null && !m_ownershipSystem.IsAreaClaimed(position))
			{
				return MyTrashRemovalFlags.Claimed;
			}
			if (settings.HasFlag(MyTrashRemovalFlags.Unclaimed) && m_ownershipSystem != null && m_ownershipSystem.IsAreaClaimed(position))
			{
				return MyTrashRemovalFlags.Unclaimed;
			}
			if (checkGroup)
			{
				// The copy keeps the caller's settings unchanged; when Large is set, Small is
				// cleared so joined grids are not also held to the Small filter.
				MyTrashRemovalSettings groupSettings = settings;
				if (groupSettings.HasFlag(MyTrashRemovalFlags.Large))
				{
					groupSettings.Flags &= ~MyTrashRemovalFlags.Small;
				}
				foreach (MyGridDataComponent connectedGrid in GetConnectedGrids(gridData))
				{
					// Joined grids are judged without their own group check, so the search goes
					// only one level deep and cannot loop.
					MyTrashRemovalFlags trashState = GetTrashState(connectedGrid, ref groupSettings, checkGroup: false);
					if (trashState != 0)
					{
						return trashState;
					}
				}
			}
			return MyTrashRemovalFlags.None;
		}

		private IEnumerable<MyGridDataComponent> GetConnectedGrids(MyGridDataComponent parentGrid)
		{
			// Grids with no constraint attachment have no joined grids.
			MyConstraintAttachmentComponent constraintAttachment = parentGrid.Entity.Get<MyConstraintAttachmentComponent>();
			if (constraintAttachment == null)
			{
				yield break;
			}
			foreach (MyEntity entity in constraintAttachment.GetGroup<MyPhysicsConstraintGroup>().Entities)
			{
				// Yields every other grid in the same physics constraint group, skipping the
				// parent itself.
				if (entity != parentGrid.Entity)
				{
					MyGridDataComponent gridDataComponent = entity.Get<MyGridDataComponent>();
					if (gridDataComponent != null)
					{
						yield return gridDataComponent;
					}
				}
			}
		}

		private bool IsCloseToPlayerOrCamera(MyEntity entity, float distanceThreshold, bool invertCheck)
		{
			Vector3D position = entity.PositionComp.GetPosition();
			// Compares squared distances, e.g. a threshold of 100 gives 10000, so a player 80 m
			// away (6400) counts as close.
			float distanceThresholdSquared = distanceThreshold * distanceThreshold;
			foreach (KeyValuePair<MyPlayer.PlayerId, MyPlayer> player in MyPlayers.Static.GetAllPlayers())
			{
				MyIdentity playerIdentity = MyPlayers.Static.GetIdentity(player.Value);
				MyEntity controlledEntity = playerIdentity.ControlledEntity;
				if (controlledEntity != null && Vector3D.DistanceSquared(controlledEntity.WorldMatrix.Translation, position) < (double)distanceThresholdSquared)
				{
					return !invertCheck;
				}
			}
			if (MySector.ActiveCamera != null && Vector3D.DistanceSquared(MySector.ActiveCamera.GetPosition(), position) < (double)distanceThresholdSquared)
			{
				return !invertCheck;
			}
			// Reached when no controlled entity or camera is within range.
			return invertCheck;
		}

		public override void Draw()
		{
			if (!PreviewEnabled)
			{
				return;
			}
			// Draws every grid in the queue.
			foreach (MyGridDataComponent item in m_gridQueue)
			{
				DrawTrashAdminView(item);
			}
		}

		private void DrawTrashAdminView(MyGridDataComponent gridData)
		{
			// Grids without an entity or position component are not drawn.
			if (gridData == null || gridData?.Entity?.PositionComp == null)
			{
				return;
			}
			MyTrashRemovalSettings settings = PreviewSettings;
			// Like the count, the preview forces Enabled on a copy so it shows results while
			// removal is off.
			settings.Flags |= MyTrashRemovalFlags.Enabled;
			MyTrashRemovalFlags trashState = GetTrashState(gridData, ref settings, checkGroup: true);
			Color color = Color.Green;
			BoundingBoxD worldAABB = gridData.Entity.PositionComp.WorldAABB;
			// Trash grids get a green box with no label; spared grids get a red box labelled with
			// the flag that spared them.
			if (trashState != 0)
			{
				color = Color.Red;
				string name = GetName(trashState);
				if (trashState == MyTrashRemovalFlags.WithBlockCount)
				{
					int blockCount = 0;
					foreach (MyBlock block in gridData.Blocks)
					{
						if (!(block is MyGeneratedBlock))
						{
							blockCount++;
						}
					}
					// Puts the threshold into the label text.
					name = string.Format(name, PreviewSettings.BlockCountThreshold);
					if (blockCount < PreviewSettings.BlockCountThreshold)
					{
						color = Color.Green;
					}
				}
				else if (trashState == MyTrashRemovalFlags.DistanceFurtherFrom)
				{
					// The distance label gets the distance threshold the same way.
					name = string.Format(name, PreviewSettings.PlayerDistanceThreshold);
				}
				MyRenderProxy.DebugDrawText3D(worldAABB.Center, name, color, 0.7f, false, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, -1, false, default(SpriteBatchMode));
			}
			MyRenderProxy.DebugDrawAABB(worldAABB, color, 1f, 1f, false, false, false);
		}
	}
}
