/*
 * Handles the local player's place and remove input for the grid placer, plus the server handlers
 * that carry out removals. The input handlers drive a building-mode state machine. A press starts
 * single-block mode and records the press time. Moving the rotation indicator after a delay
 * promotes that to line mode, and Shift while held promotes line to plane. Release commits.
 * Removals raise server events, which repeat the admin-or-creative and permission checks before
 * deconstructing. Placing serializes ghost grids or a pasted scene, stores the request under a
 * reference number and raises Server_BuildRequest.
 */
using System.Collections.Generic;
using System.Text;
using Sandbox;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Game.Localization;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRageMath;
using VRageRender;
using VRage.Game.Input;
using VRage;
using VRage.Input;
using VRage.Input.Input;
using VRage.Components.Entity.Camera;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Entity;
using System;
using VRage.Game.Components;
using VRage.Network;
using System.Linq;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Session;
using VRage.Entity.Block;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Definitions.Inventory;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Session;
using VRage.Serialization;
using VRage.Voxels;
using VRage.Definitions.Block;
using Medieval.Constants;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.GameSystems.Building;
using Medieval.Entities.Components.Grid;
using VRage.Entities;
using VRage.Game.Components.Session;
using Sandbox.Graphics.GUI;
using Medieval.Definitions.Block;
using VRage.Library.Utils;
using VRage.Components;
using Medieval.Definitions.Crafting;
using Sandbox.Definitions;

namespace Medieval.GameSystems.Building
{
	[UpdateAfter(typeof(Sandbox.Game.EntityComponents.Camera.MyFirstPersonControllerComponent))]
	public partial class MyGridPlacer : MySessionComponent
	{
		private void BuildingRemove(ref MyInputContext.ActionEvent action)
		{
			// Removal is only available when the local identity has admin mode enabled or the
			// session is in creative mode; otherwise the action is dropped.
			if (!MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId) && !MySession.Static.CreativeMode)
				return;
			var playerId = MySession.Static.LocalIdentityId;
			// Permission is checked at the last raycast hit position. The server later checks
			// again at each block's own world position.
			Vector3D queryPos = m_lastHitData.WorldPos;
			if (!IsPermissionsValid(playerId, queryPos))
			{
				MyHud.Notifications.Add(m_noDeconstructPermission);
				return;
			}
			// A placement line or plane drag in progress blocks remove input, so the two drag
			// modes never run at once.
			if (m_currentBuildingState.BuildingMode == MyBuildingMode.Line || m_currentBuildingState.BuildingMode == MyBuildingMode.Plane)
				return;
			if (m_lastHitData.Entity == null)
				return;

			m_gridDataRemBlocks = m_lastHitData.Entity.Get<MyGridDataComponent>();
			if (m_gridDataRemBlocks == null || m_gridDataRemBlocks.GridFamilyId != CurrentBlockDefinition?.GridDataDefinitionId)
				return;

			// A press only starts RemoveBlock when no other mode is active. The recorded time is
			// what OnRotationIndicatorChanged compares against to promote RemoveBlock to
			// RemoveLine.
			if (action.Flags.HasFlag(MyInputStateFlags.Pressed) && m_lastHitData.Block != null)
			{
				m_gridDataRemBlocks = m_lastHitData.Entity.Get<MyGridDataComponent>();

				if (m_currentBuildingState.BuildingMode == MyBuildingMode.None)
				{
					m_currentBuildingState.BuildingMode = MyBuildingMode.RemoveBlock;
					m_mouseBtnDownTime = (int)MySession.Static.ElapsedGameTime.TotalMilliseconds;
				}
			}
			// Changing build mode if holding building button or Delete button.
			else if ((action.Flags.HasFlag(MyInputStateFlags.IsPressed) && m_gridDataRemBlocks != null))
			{
				// Shift only upgrades RemoveLine to RemovePlane; nothing in this handler turns a
				// plane back into a line during the same hold.
				if (m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveLine && MyInput.Static.IsAnyShiftKeyDown())
					m_currentBuildingState.BuildingMode = MyBuildingMode.RemovePlane;
			}
			else if (action.Flags.HasFlag(MyInputStateFlags.Released))
			{
				// If nothing is under the cursor on release, no request is sent, but the mode and
				// collected locations below are still reset.
				if (m_lastHitData.Block != null)
				{
					if (m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveLine || m_currentBuildingState.BuildingMode == MyBuildingMode.RemovePlane)
					{
						// Every block found at every collected location goes into one list. They
						// are sent in a single event, so the server can suspend split detection
						// once for the whole batch.
						List<BlockId> blocksToRemove = new List<BlockId>();
						foreach (var posToRemove in m_blockRemLocations)
						{
							m_gridDataRemBlocks.GetBlocks<MyBlock>(posToRemove, blocksToRemove);
						}

						if (blocksToRemove.Count > 0)
						{
							MyGuiAudio.PlaySound(DeleteBlockCue);
							MyMultiplayer.RaiseEvent(this, e => e.Server_RemoveRequestMultiple, m_lastHitData.Entity.Id, blocksToRemove);
						}
					}
					else if (m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveBlock)
					{
						MyGuiAudio.PlaySound(DeleteBlockCue);
						// Single-block mode sends only the block that was hit at release time, not
						// the one hit at press time.
						MyMultiplayer.RaiseEvent(this, e => e.Server_RemoveRequest, m_lastHitData.Entity.Id, m_lastHitData.Block.Id);
					}
				}

				UpdateHighlightRemoveBlocks(m_blockRemLocations);
				m_blockRemLocations.Clear();
				m_gridDataRemBlocks = null;
				m_currentBuildingState.BuildingMode = MyBuildingMode.None;
				m_currentBuildingState.ClearSecondaryGhostGrids();
			}
		}

		/// <summary>
		/// Resolves the identity behind the current event: the local identity when invoked locally,
		/// otherwise the sender's player. It returns -1 when the sender has no player, and that
		/// value flows into the admin and permission checks of the callers.
		/// </summary>
		private long GetPlayerIdentityId()
		{
			long identityId;
			if (MyEventContext.Current.IsLocallyInvoked)
			{
				identityId = MySession.Static.LocalIdentityId;
			}
			else
			{
				var playerId = new MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
				var playerForRemovedBlock = MyPlayers.Static.GetPlayer(playerId);
				if (playerForRemovedBlock != null)
					identityId = playerForRemovedBlock.Identity.Id;
				else
					return -1;
			}
			return identityId;
		}

		/// <summary>
		/// The server repeats the admin-or-creative check for the sending identity instead of
		/// relying on the client's check.
		/// </summary>
		[Event, Reliable, Server]
		public void Server_RemoveRequest(VRage.Scene.EntityId gridEntityId, BlockId blockId)
		{
			if (!MySession.Static.IsAdminModeEnabled(GetPlayerIdentityId()) && !MySession.Static.CreativeMode)
				return;

			Server_RemoveBlockInternal(gridEntityId, blockId);
		}

		[Event, Reliable, Server]
		public void Server_RemoveRequestMultiple(VRage.Scene.EntityId gridEntityId, List<BlockId> blocksToRemove)
		{
			if (!MySession.Static.IsAdminModeEnabled(GetPlayerIdentityId()) && !MySession.Static.CreativeMode)
				return;
			// Split detection is suspended around the loop and resumed only when the connectivity
			// component was found. Without the component, blocks are removed one by one with no
			// suspension.
			MyGridConnectivityComponent grid;
			if (Scene.TryGetComponent<MyGridConnectivityComponent>(gridEntityId, out grid))
			{
				grid.SuspendSplitDetection();
			}
			foreach (var blockId in blocksToRemove)
			{
				Server_RemoveBlockInternal(gridEntityId, blockId);
			}
			if (grid != null)
			{
				grid.ResumeSplitDetection();
			}
		}

		/// <summary>
		/// Looks up the grid's building component, then returns silently if the block is gone or
		/// the identity lacks permission at the block's world position. Blocks whose entity carries
		/// the sub-block tag are skipped. A warning is logged only when the grid has no building
		/// component.
		/// </summary>
		private void Server_RemoveBlockInternal(VRage.Scene.EntityId gridEntityId, BlockId blockId)
		{
			MyGridBuildingComponent gridBuildingComponent;
			if (Scene.TryGetComponent<MyGridBuildingComponent>(gridEntityId, out gridBuildingComponent))
			{
				var block = gridBuildingComponent.GridDataComponent.GetBlock(blockId);
				if (block == null)
				{
					return;
				}
				var wm = gridBuildingComponent.GridDataComponent.GetBlockWorldMatrix(block);
				if (!IsPermissionsValid(GetPlayerIdentityId(), wm.Translation))
				{
					return;
				}
				// Only remove it if it is a actual block and not a subblock (MyBuildableBlockDefinition)
				MyGridHierarchyComponent blockHierarchyComponent;
				if (Scene.TryGetComponent<MyGridHierarchyComponent>(gridEntityId, out blockHierarchyComponent))
				{
					var entity = blockHierarchyComponent.GetBlockEntity(blockId);
					if (entity?.HasTag(MyBuildableBlockDefinition.SubBlockTag) == true)
					{
						return;
					}
				}
				gridBuildingComponent.DeconstructBlock(blockId);
				return;
			}
			MyLog.Default.Warning($"Trying to remove block from a grid that does not exist: GridId: {gridEntityId}, BlockId: {blockId}");
		}

		private void BuildingPlace(ref MyInputContext.ActionEvent action)
		{
			// Missing items notification.
			if (!m_lastValid)
			{
				// With invalid placement, a press reports the first missing item for the current
				// block. Execution continues afterwards so that a later release can still reset
				// the mode.
				if (action.Flags.HasFlag(MyInputStateFlags.Pressed) && !CheckBuildRequirements(out var missingItem))
				{
					var blockDef = MyDefinitionManager.Get<VRage.Definitions.Block.MyBlockDefinition>(m_currentBuildingState.CurrentBlockDefinition.Id);
					var itemDef = MyInventoryItemDefinition.GetItemOrTagDefinition(missingItem.ItemDefinitionId);
					var notifyMissingItem = new MyHudNotificationDebug(
						MyTexts.GetString(MyCommonTexts.NotificationMissingComponentToPlaceBlockFormat, itemDef.DisplayNameText, blockDef.DisplayNameText), 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, alignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, level: MyNotificationLevel.Important);
					MyHud.Notifications.Add(notifyMissingItem);
				}
			}

			// Handle Animation.
			if (m_rotationHandler.IsAnimating)
				return;

			// Removing - Handle on demand.
			if (m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveLine || m_currentBuildingState.BuildingMode == MyBuildingMode.RemovePlane)
				return;

			// Handle Permissions.
			var queryPos = (m_currentBuildingState?.FirstGhostGrid?.Components.Get<MyGridDataComponent>()).WorldBoundingBox.Center;
			// Permission is checked at the centre of the first ghost grid's world bounding box.
			if (!IsPermissionsValid(MySession.Static.LocalIdentityId, queryPos))
			{
				MyHud.Notifications.Add(m_noConstructPermission);
				return;
			}

			if (action.Flags.HasFlag(MyInputStateFlags.Pressed))
			{
				// A press only enters Block mode from None and only with a valid placement. It
				// stores the press time used for the line-mode delay.
				if (m_currentBuildingState.BuildingMode == MyBuildingMode.None)
				{
					if (!m_lastValid)
					{
						return;
					}

					m_currentBuildingState.BuildingMode = MyBuildingMode.Block;
					m_mouseBtnDownTime = (int)MySession.Static.ElapsedGameTime.TotalMilliseconds;
					m_holdBuildingOnBtnDown = true;
				}
			}
			// Changing build mode if holding building button.
			else if (action.Flags.HasFlag(MyInputStateFlags.IsPressed))
			{
				// Line becomes Plane only while Shift is held and the current placement is valid.
				if (m_currentBuildingState.BuildingMode == MyBuildingMode.Line && MyInput.Static.IsAnyShiftKeyDown())
				{
					if (!m_lastValid)
					{
						return;
					}
					m_currentBuildingState.BuildingMode = MyBuildingMode.Plane;
				}
			}
			else if (action.Flags.HasFlag(MyInputStateFlags.Released))
			{
				// An invalid placement on release places nothing, but the mode is still reset
				// below. When m_disableAfterPlace is set, the mode is left alone here and
				// BuildingPlaceInternal deactivates instead.
				if (m_lastValid)
				{
					BuildingPlaceInternal();
				}

				// Reset mode if not disabled after place
				if (!m_disableAfterPlace)
				{
					m_currentBuildingState.BuildingMode = MyBuildingMode.None;
					m_currentBuildingState.ClearSecondaryGhostGrids();
				}

				m_holdBuildingOnBtnDown = false;
			}
		}

		private void OnRotationIndicatorChanged(Vector2 rotationIndicator)
		{
			// Movement within SingleBlockDelayMs of the press is ignored. For example, with a 200
			// ms delay and a press at 1000 ms, movement at 1150 ms does nothing, while movement at
			// 1250 ms turns Block into Line or RemoveBlock into RemoveLine.
			if ((MySession.Static.ElapsedGameTime.TotalMilliseconds - m_mouseBtnDownTime) < GridPlacerDefinition.SingleBlockDelayMs)
				return;

			if (m_currentBuildingState != null && m_currentBuildingState.BuildingMode == MyBuildingMode.Block)
			{
				m_currentBuildingState.BuildingMode = MyBuildingMode.Line;
			}
			if (m_currentBuildingState != null && m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveBlock)
			{
				m_currentBuildingState.BuildingMode = MyBuildingMode.RemoveLine;
			}
		}

		private void BuildingPlaceInternal()
		{
			// Prepare scenes (that will be sent for spawn on the server).
			var scenesToSend = new List<MyObjectBuilder_Scene>();
			// Any placement mode other than Block is treated as pasting.
			if (m_currentBuildingState.PlacementMode != MyPlacementMode.Block)
			{
				PreparePastingScene(scenesToSend);
			}
			else
			{
				PrepareBlockPlacingScene(scenesToSend);
			}

			long? smallToLargeId = null;
			// Only a positive id is sent; zero or negative means no small-to-large link.
			if (m_smallToLargeId > 0)
				smallToLargeId = m_smallToLargeId;

			// A parent grid that still exists and is not marked for closing makes the scene
			// positions relative to it. The same check decides whether its id goes into
			// ParentRelativeEntId.
			var buildParentGrid = m_lastBoomerangData.SelectedGridData?.Entity;
			if (buildParentGrid != null && !buildParentGrid.MarkedForClose)
			{
				UpdatePositionToRelative(scenesToSend);
			}

			var buildRequestInfo = new MyBuildServerRequest
			{
				Pasting = m_currentBuildingState.PlacementMode != MyPlacementMode.Block,
				SmallToLargeId = smallToLargeId,
				Scenes = scenesToSend,
				RefNum = m_currentRefNum++,
				ParentRelativeEntId = (buildParentGrid != null && !buildParentGrid.MarkedForClose) ? buildParentGrid.Id : (VRage.Scene.EntityId?)null
			};
			// The request is stored under its reference number before it is sent, so the server's
			// response can be matched back to it. The post-increment gives each request a new
			// number.
			m_serverResponseList[buildRequestInfo.RefNum] = buildRequestInfo;

			MyMultiplayer.RaiseEvent(this,
				e => e.Server_BuildRequest, buildRequestInfo);

			// With snapping on, the rotation handler is reset to the last snapped orientation
			// combined with a freshly generated random rotation.
			if (m_currentBuildingState.Snap)
			{
				var rndRot = m_rotationHandler.GenerateRandomRotation(m_currentBuildingState, false);
				m_rotationHandler.Reset(m_currentBuildingState.LastOrientationSnappedMode * rndRot);
			}

			if (m_disableAfterPlace)
			{
				Deactivate();
			}

			MyGuiAudio.PlaySound(PlaceBlockCue);
		}

		private void UpdatePositionToRelative(List<MyObjectBuilder_Scene> scenesToSend)
		{
			// Uses the parent's inverse world matrix. Positions are transformed with translation,
			// while forward and up are transformed as directions only. Each entity is assumed to
			// already have a position and orientation.
			var posMatrix = m_lastBoomerangData.SelectedGridData.Entity.PositionComp.WorldMatrixInvScaled;

			foreach (var scene in scenesToSend)
			{
				foreach (var entityBase in scene.Entities)
				{
					var posOri = entityBase.PositionAndOrientation.Value;
					var newPos = Vector3D.Transform(posOri.Position, posMatrix);
					var newFwd = Vector3D.TransformNormal(posOri.Forward, posMatrix);
					var newUp = Vector3D.TransformNormal(posOri.Up, posMatrix);
					entityBase.PositionAndOrientation = new MyPositionAndOrientation(newPos, (Vector3)newFwd, (Vector3)newUp);
				}
			}
		}

		/// <summary>
		/// Each valid building scene becomes a new scene built from its ghost grids' object
		/// builders. The box starts invalid, so the first grid's AABB replaces it and later ones
		/// are merged in. The sphere encloses the box with a radius equal to the half diagonal; a 4
		/// by 2 by 4 box has half extents (2, 1, 2) and radius 3.
		/// </summary>
		private void PrepareBlockPlacingScene(List<MyObjectBuilder_Scene> scenesToSend)
		{
			foreach (var sceneBuilding in m_currentBuildingState.Scenes)
			{
				if (!sceneBuilding.IsValid)
					continue;

				var scene = new MyObjectBuilder_Scene();
				scene.Entities = new MySerializableList<MyObjectBuilder_EntityBase>();

				var boundingBox = BoundingBoxD.CreateInvalid();
				foreach (var grid in sceneBuilding.GhostGrids)
				{
					var entOb = grid.GetObjectBuilder(true);
					scene.Entities.Add(entOb);

					if (boundingBox.IsValid == false)
					{
						boundingBox = grid.PositionComp.WorldAABB;
					}
					else
					{
						boundingBox.Include(grid.PositionComp.WorldAABB);
					}
				}

				scene.BoundingBox = boundingBox;
				scene.BoundingSphere = new SerializableBoundingSphereD();
				scene.BoundingSphere.Center = boundingBox.Center;
				scene.BoundingSphere.Radius = boundingBox.HalfExtents.Length();

				scenesToSend.Add(scene);
			}
		}

		/// <summary>
		/// Pasting reuses each original scene object and overwrites its entity positions with the
		/// ghost grids' current world matrices, matching them by index. This requires the ghost
		/// grids to be in the same order as the entities and at least as many. OnPastingStarted
		/// fires after the loop even if no scene was valid.
		/// </summary>
		private void PreparePastingScene(List<MyObjectBuilder_Scene> scenesToSend)
		{
			foreach (var sceneBuilding in m_currentBuildingState.Scenes)
			{
				if (!sceneBuilding.IsValid)
					continue;

				var scene = sceneBuilding.OriginalScene;
				var grids = new List<MyEntity>(sceneBuilding.GhostGrids);

				for (var gridIndex = 0; gridIndex < scene.Entities.Count; gridIndex++)
				{
					var posOri = new MyPositionAndOrientation(grids[gridIndex].WorldMatrix);
					scene.Entities[gridIndex].PositionAndOrientation = posOri;
				}

				scenesToSend.Add(scene);
			}

			OnPastingStarted?.Invoke();
		}
	}
}
