/*
 * Lets the local player place either a ghost of one block definition or a ghost of a copied or
 * blueprint scene, and is driven by an input context on the tool layer. Activate creates or reuses
 * a MyBuildingState that holds the ghost grid and computes its start transform. It then
 * initialises the rotation handler, registers the fixed Update and pushes the input context.
 * Deactivate undoes these steps, disposes the state and unhooks the rotation-indicator handlers.
 * The actions registered in SetupInput all change that one shared building state: distance,
 * snapping, compounding, rotation and merge markers. Clipboard events feed pasting: claim blocks
 * are stripped from a copy before it is stored, and pasting starts after a copy only when admin
 * mode, or creative mode with copy-paste, allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using Medieval.Definitions.GameSystems.Building;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.Definitions.Block;
using Medieval.ObjectBuilders.GameSystems.Building;
using Sandbox.Definitions;
using Sandbox.Engine.Platform;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Camera;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.Gui;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.SessionComponents.Clipboard;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Session;
using VRage.Definitions;
using VRage.Definitions.Block;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Input;
using VRage.Input.Input;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Import;
using MyInput = VRage.Input.MyInput;
using MyDefinitionManager = VRage.Game.MyDefinitionManager;
using MyLog = VRage.Logging.MyLog;

namespace Medieval.GameSystems.Building
{
    [StaticEventOwner]
    [MySessionComponent(typeof(MyObjectBuilder_GridPlacer))]
    [UpdateAfter(typeof(MyFirstPersonControllerComponent))]
    public partial class MyGridPlacer : MySessionComponent
    {
        long m_smallToLargeId = -1;

        /// <summary>
        /// Rotation mode of the state, saved by DeactivateInternal. Init(bool) compares it with the
        /// new state's mode to decide whether a re-activation must reset the rotation handler.
        /// </summary>
        MyRotationMode m_lastRotMode = MyRotationMode.UnlockVertical;

        /// <summary>
        /// Grid positions currently highlighted for removal. Deactivate passes them with null to
        /// clear the highlight and then empties the list.
        /// </summary>
        List<Vector3I> m_blockRemLocations = new List<Vector3I>();

        public static event PastingStarted OnPastingStarted;

        public static event PastingEnded OnPastingEnded;

        public static event BlockPlaced OnBlockPlaced;

        public static event GridPlaced OnGridPlaced;

        /// <summary>
        /// What is being placed: the block definition id in Block mode, the id of the original
        /// scene in Scene mode, and null when nothing is active or in any other mode. Deactivate
        /// reads it before disposing the state so OnPlacerDeactivated still receives the id.
        /// </summary>
        public MyDefinitionId? ActiveDefinitionId
        {
            get
            {
                if (m_currentBuildingState == null)
                    return null;

                switch (m_currentBuildingState.PlacementMode)
                {
                    case MyPlacementMode.Block:
                        return m_currentBuildingState.CurrentBlockDefinition.Id;
                    case MyPlacementMode.Scene:
                        return VRage.Game.MyObjectBuilderExtensions.GetId(m_currentBuildingState.PrimaryScene.OriginalScene);
                    default:
                        return null;
                }
            }
        }

        private const float GRID_SIZE_COMPARE_TOLERANCE = 0.0001f;

        public const int MAX_GRIDS_PLACE = 30;

        /// <summary>
        /// Actions are registered once in the constructor. The context is pushed in
        /// ActivateInternal and popped in Deactivate, and its Popped event is bound to Deactivate,
        /// so anything that pops this context ends placement.
        /// </summary>
        readonly MyInputContext m_inputContext = new MyInputContext("GridPlacer")
        {
            Layer = MyInputContextLayer.LayerTools
        };

        /// <summary>
        /// Result of the latest raytrace. MarkMergeIndicator takes Block and Entity from it, and
        /// DeactivateInternal resets it through ClearLastHitData.
        /// </summary>
        MyGridPlacer.RaytraceHitData m_lastHitData;

        /// <summary>
        /// Its IsValid flag decides whether the compound actions may toggle compounding.
        /// </summary>
        MyGridPlacer.BoomerangData m_lastBoomerangData;

        readonly MyRotationHandler m_rotationHandler = new MyRotationHandler();

        /// <summary>
        /// Null while nothing is being placed. Activate creates it, DeactivateInternal clears it
        /// but keeps the instance, and Deactivate and OnUnload dispose it and set it to null.
        /// </summary>
        MyBuildingState m_currentBuildingState = null;
        float? m_currentSubmersion = null;

        Dictionary<int, MyGridPlacer.MyBuildServerRequest> m_serverResponseList = new Dictionary<int, MyGridPlacer.MyBuildServerRequest>();

        long m_lastCoordSysId = 0;
        bool m_lastValid = false;
        MyEntity m_lastObstructingEntity = null;
        MatrixD m_lastLCSPlacementTransform = new MatrixD();
        MyGridDataComponent m_gridDataRemBlocks;
        /// <summary>
        /// Session time taken at Init and handed to the rotation handler with each rotation input.
        /// </summary>
        TimeSpan m_lastElapsedGameTime;
        int m_currentRefNum = 0;

        /// <summary>
        /// True from ActivateInternal until Deactivate.
        /// </summary>
        public bool IsActive = false;

        /// <summary>
        /// Controller whose OnRotationIndicatorChanged is hooked. It is kept so the handler is
        /// removed from the same instance it was added to.
        /// </summary>
        MyEntityControllerComponent m_activeController;
        int m_mouseBtnDownTime;
        bool m_holdBuildingOnBtnDown;

        /// <summary>
        /// Filled by MarkMergeIndicator: the first release over a block fills pair 1, the second
        /// fills pair 2, and a third clears both pairs.
        /// </summary>
        MyEntity m_mergeEntity1;
        MyBlock m_mergeBlock1;
        MyEntity m_mergeEntity2;
        MyBlock m_mergeBlock2;

        MyHudNotification m_noConstructPermission = new MyHudNotification(MyMedievalTexts.Notification_BuilderToolBehavior_NoConstructPermission, 2500, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0, MyNotificationLevel.Normal);
        MyHudNotification m_noDeconstructPermission = new MyHudNotification(MyMedievalTexts.Notification_BuilderToolBehavior_NoDeconstructPermission, 2500, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 0, MyNotificationLevel.Normal);

        /// <summary>
        /// A dedicated server has no local player input, so the actions are not registered there
        /// and the context stays empty.
        /// </summary>
        public MyGridPlacer()
        : base()
        {
            if (Sandbox.Engine.Platform.Game.IsDedicated)
                return;

            SetupInput();
        }

        /// <summary>
        /// Set from the disableAfterPlace argument of each Activate call.
        /// </summary>
        bool m_disableAfterPlace = false;

        /// <summary>
        /// The cast uses as, so a definition of any other type leaves GridPlacerDefinition null.
        /// Activate later reads its building distances from it.
        /// </summary>
        protected override void LoadDefinition(MySessionComponentDefinition definition)
        {
            base.LoadDefinition(definition);

            GridPlacerDefinition = definition as MyGridPlacerDefinition;
        }

        /// <summary>
        /// Hooks the clipboard so copies pass through the claim-block filter and then start
        /// pasting. OnUnload removes the same two handlers.
        /// </summary>
        protected override void OnSessionReady()
        {
            base.OnSessionReady();

            MyClipboardComponent.Static.OnBeforeGridCopied += HandleBeforeGridCopied;
            MyClipboardComponent.Static.OnAfterGridCopied += OnGridCopied;
        }

        /// <summary>
        /// Unhooks the clipboard handlers and disposes any ghost state still alive, without going
        /// through Deactivate.
        /// </summary>
        protected override void OnUnload()
        {
            MyClipboardComponent.Static.OnBeforeGridCopied -= HandleBeforeGridCopied;
            MyClipboardComponent.Static.OnAfterGridCopied -= OnGridCopied;

            if (m_currentBuildingState != null)
                m_currentBuildingState.Dispose();
            m_currentBuildingState = null;

            base.OnUnload();
        }

        /// <summary>
        /// For each entity with grid data, this collects every block whose container definition has
        /// a component of type ClaimBlockComponent. It removes the stored building states and
        /// hierarchy entries with those block ids, then the blocks themselves. A grid left with no
        /// blocks is dropped from the scene. Blocks whose definition cannot be found are kept.
        /// </summary>
        void HandleBeforeGridCopied(VRage.ObjectBuilders.Scene.MyObjectBuilder_Scene sceneWithGrid)
        {
            // remove from copy any blocks which forbid copy
            HashSet<VRage.ObjectBuilders.Block.MyObjectBuilder_Block> blocksToRemove = new HashSet<VRage.ObjectBuilders.Block.MyObjectBuilder_Block>();
            // The loop walks a pooled copy of the entity list because the loop body can remove
            // entries from sceneWithGrid.Entities, which could not be changed while being
            // enumerated directly.
            var entities = (List<VRage.ObjectBuilders.MyObjectBuilder_EntityBase>)VRage.Library.Collections.PoolManager.Get<MySerializableList<VRage.ObjectBuilders.MyObjectBuilder_EntityBase>>();

            entities.AddRange(sceneWithGrid.Entities);
            foreach (var entityData in entities)
            {
                var compData = entityData.ComponentContainer.GetComponent<VRage.ObjectBuilders.Components.Entity.Grid.MyObjectBuilder_GridDataComponent>();
                if (compData == null)
                    continue;

                // Reset per entity, so ids are matched only against blocks of the same grid.
                blocksToRemove.Clear();

                foreach (var blockData in compData.Blocks)
                {
                    var def = MyDefinitionManager.Get<MyContainerDefinition>(blockData.DefinitionId);
                    if (def == null)
                        continue;

                    var claimblockType = MyObjectBuilderType.Parse("ClaimBlockComponent");
                    if (def.Components.FirstOrDefault(x => x.DefinitionId.TypeId == claimblockType) != null)
                    {
                        blocksToRemove.Add(blockData);
                        continue;
                    }
                }

                Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_GridBuildingComponent buildData = entityData.ComponentContainer.GetComponent<Medieval.ObjectBuilders.Components.Grid.MyObjectBuilder_GridBuildingComponent>();
                if (buildData != null)
                {
                    // Matching is by block id. For example, if the block with Id 7 was collected,
                    // every stored state whose BlockId is 7 is removed.
                    buildData.StoredStates.RemoveAll(x => blocksToRemove.FirstOrDefault(y => y.Id == x.BlockId) != null);
                }

                VRage.ObjectBuilders.Components.Entity.Grid.MyObjectBuilder_GridHierarchyComponent hierarchyData = entityData.ComponentContainer.GetComponent<VRage.ObjectBuilders.Components.Entity.Grid.MyObjectBuilder_GridHierarchyComponent>();
                if (hierarchyData != null)
                {
                    hierarchyData.BlockToEntityMap.RemoveAll(x => blocksToRemove.FirstOrDefault(y => y.Id == x.BlockId) != null);
                }

                foreach (var removeBlock in blocksToRemove)
                {
                    compData.Blocks.Remove(removeBlock);
                }

                // Example: a grid made only of claim blocks ends with zero blocks and is removed
                // entirely.
                if (compData.Blocks.Count == 0)//whole grid was filtered out
                {
                    sceneWithGrid.Entities.Remove(entityData);
                }
            }

        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so pasting needs admin mode for the local identity, or
        /// creative mode together with copy-paste enabled. Creative mode alone is not enough, and
        /// in that case only a warning is logged.
        /// </summary>
        void OnGridCopied(VRage.ObjectBuilders.Scene.MyObjectBuilder_Scene sceneWithGrid)
        {
            if (MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId) ||
                MySession.Static.CreativeMode && MySession.Static.IsCopyPastingEnabled)
                Activate(sceneWithGrid);
            else
                MyLog.Default.Warning("Trying to paste grid when it is not allowed.");
        }

        // primary activation method - directly start selecting grid to build
        public void Activate(MyDefinitionId blockDefinitionId, bool disableAfterPlace = false)
        {
            // When already active, the old ghost is cleared but the state object, its building
            // distance and the pushed input context are kept. Init(true) may then keep the current
            // rotation, and ActivateInternal is skipped.
            bool alreadyActive = m_currentBuildingState != null;

            if (alreadyActive)
                DeactivateInternal();

            if (m_currentBuildingState == null)
            {
                m_currentBuildingState = new MyBuildingState(this);
                // A new state starts at half the creative maximum distance, or at the full
                // survival maximum. For example, a creative maximum of 20 gives a start distance
                // of 10.
                m_currentBuildingState.CurrentBuildingDistance = MySession.Static.CreativeMode ? GridPlacerDefinition.MaxBuildingDistanceCreative * .5 : GridPlacerDefinition.MaxBuildingDistanceSurvival;
            }

            m_currentBuildingState.CreateGhostGrid(blockDefinitionId);

            MyHud.BlockInfo.Visible = true;
            MyHud.BlockInfo.TargetGrid = m_currentBuildingState.FirstGhostGrid;
            // Relies on the ghost grid holding at least one block; its first block becomes the
            // HUD's target.
            MyHud.BlockInfo.TargetBlock = m_currentBuildingState.FirstGhostGrid.Get<MyGridDataComponent>().Blocks.First().Id;

            Init(alreadyActive);

            m_disableAfterPlace = disableAfterPlace;

            if (!alreadyActive)
                ActivateInternal();

            if (OnPlacerActivated != null)
                OnPlacerActivated(blockDefinitionId);

            // A handler left by an earlier activation is removed before it is added again, so
            // Deactivate has only one to remove.
            if (m_activeController != null)
                m_activeController.OnRotationIndicatorChanged -= OnRotationIndicatorChanged;
            // Requires a local character with a controller component.
            m_activeController = MySession.Static.LocalCharacter.Components.Get<MyEntityControllerComponent>();
            m_activeController.OnRotationIndicatorChanged += OnRotationIndicatorChanged;
            // Removing the handler before adding it keeps at most one subscription on the
            // spectator across repeated activations.
            MySessionComponentSpectator.Static.OnRotationIndicatorChanged -= OnRotationIndicatorChanged;
            MySessionComponentSpectator.Static.OnRotationIndicatorChanged += OnRotationIndicatorChanged;
        }

        // secondary activation method - loading copy or blueprints
        public void Activate(VRage.ObjectBuilders.Scene.MyObjectBuilder_Scene copyOrBlueprintGrids, bool disableAfterPlace = false)
        {
            bool alreadyActive = m_currentBuildingState != null;

            if (alreadyActive)
                DeactivateInternal();

            if (m_currentBuildingState == null)
            {
                m_currentBuildingState = new MyBuildingState(this);
                // Pasting always starts at half the pasting maximum, whatever the game mode.
                m_currentBuildingState.CurrentBuildingDistance = GridPlacerDefinition.MaxBuildingDistancePasting * .5f;
            }

            m_currentBuildingState.CreateGhostGrid(copyOrBlueprintGrids);

            if (m_currentBuildingState.FirstGhostGrid == null)//we cancelled pasting
            {
                Deactivate();
                return;
            }

            Init(alreadyActive);

            m_disableAfterPlace = disableAfterPlace;

            if (!alreadyActive)
                ActivateInternal();

            if (OnPlacerActivated != null)
                OnPlacerActivated(VRage.Game.MyObjectBuilderExtensions.GetId(copyOrBlueprintGrids));

            if (m_activeController != null)
                m_activeController.OnRotationIndicatorChanged -= OnRotationIndicatorChanged;
            m_activeController = MySession.Static.LocalCharacter.Components.Get<MyEntityControllerComponent>();
            m_activeController.OnRotationIndicatorChanged += OnRotationIndicatorChanged;
            MySessionComponentSpectator.Static.OnRotationIndicatorChanged -= OnRotationIndicatorChanged;
            MySessionComponentSpectator.Static.OnRotationIndicatorChanged += OnRotationIndicatorChanged;
        }

       
        // previously copied grid or blueprint
        bool IsPastingBlueprint(VRage.ObjectBuilders.Scene.MyObjectBuilder_Scene scene)
        {
            // Returns true only when every entity has a definition id whose container definition
            // carries the Blueprint tag. It returns false at the first entity without a definition
            // id, and true for a scene with no entities.
            MyStringHash blueprintTag = MyStringHash.GetOrCompute("Blueprint");

            foreach (VRage.ObjectBuilders.MyObjectBuilder_EntityBase ent in scene.Entities)
            {
                if (ent.EntityDefinitionId == null)
                    return false;

                MyContainerDefinition tagdef = MyDefinitionManager.Get<MyContainerDefinition>(ent.EntityDefinitionId.Value);
                if (!tagdef.Tags.Contains(blueprintTag))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same as Init(bool) except that it always resets the rotation handler.
        /// </summary>
        void Init()
        {
            m_lastElapsedGameTime = MySession.Static.ElapsedGameTime;

            MatrixD initialTransform = CalculateStartTransform();
            m_currentBuildingState.SetTransform(initialTransform);
            m_currentBuildingState.StartTransform = initialTransform;

            m_rotationHandler.Init(GridPlacerDefinition, m_currentBuildingState);
        }

        /// <summary>
        /// Sets both the current transform and the start transform to the computed start. A full
        /// activation always resets rotation. A shallow one resets it only when the previous mode
        /// was UnlockVertical and the new one is not. For example, switching between two blocks
        /// that both use a locked mode keeps the player's rotation.
        /// </summary>
        void Init(bool shallowActivate)
        {
            m_lastElapsedGameTime = MySession.Static.ElapsedGameTime;

            MatrixD initialTransform = CalculateStartTransform();
            m_currentBuildingState.SetTransform(initialTransform);
            m_currentBuildingState.StartTransform = initialTransform;

            MyRotationMode newRotMode = m_currentBuildingState.GetRotationMode(true);
            if (shallowActivate == false || m_lastRotMode == MyRotationMode.UnlockVertical && newRotMode != MyRotationMode.UnlockVertical) // occurs when first item is not buildable, initial rot is invalid
                m_rotationHandler.Init(GridPlacerDefinition, m_currentBuildingState);
        }

        /// <summary>
        /// The InStack check keeps a re-push from pushing the context twice or binding Popped to
        /// Deactivate a second time.
        /// </summary>
        void ActivateInternal()
        {
            AddFixedUpdate(Update);
            if (!m_inputContext.InStack)
            {
                m_inputContext.Popped += Deactivate;
                m_inputContext.Push();
            }

            IsActive = true;
        }

        /// <summary>
        /// Popped is unbound before Pop so that popping does not call Deactivate again from inside
        /// itself.
        /// </summary>
        public void Deactivate()
        {
            m_holdBuildingOnBtnDown = false;

            // Read now, because the state that supplies the id is disposed below.
            MyDefinitionId? lastDefinition = ActiveDefinitionId;

            m_inputContext.Popped -= Deactivate;
            m_inputContext.Pop();

            RemoveFixedUpdate(Update);
            DeactivateInternal();
            if (m_currentBuildingState != null)
                m_currentBuildingState.Dispose();
            m_currentBuildingState = null;
            m_rotationHandler.Reset(MatrixD.Identity);

            if (m_blockRemLocations.Count > 0)
            {
                UpdateHighlightRemoveBlocks(m_blockRemLocations, null);
                m_blockRemLocations.Clear();
            }

            IsActive = false;

            MyHud.BlockInfo.Visible = false;

            if (OnPlacerDeactivated != null && lastDefinition != null)
                OnPlacerDeactivated(lastDefinition.Value);

            if (m_activeController != null)
            {
                m_activeController.OnRotationIndicatorChanged -= OnRotationIndicatorChanged;
                m_activeController = null;
            }

            MySessionComponentSpectator.Static.OnRotationIndicatorChanged -= OnRotationIndicatorChanged;
        }

        /// <summary>
        /// Saves the rotation mode for the next Init and resets the ghost's dithering and highlight
        /// only once its data is ready. It clears the state but keeps it, so Activate can reuse the
        /// instance.
        /// </summary>
        void DeactivateInternal()
        {
            if (m_currentBuildingState != null)
            {
                m_lastRotMode = m_currentBuildingState.GetRotationMode(true);
                if (m_currentBuildingState.IsDataReady)
                {
                    m_currentBuildingState.UpdateDithering(0f, false);
                    MyRenderComponentGrid renderC = m_currentBuildingState.FirstGhostGrid.Render as MyRenderComponentGrid;
                    if (renderC != null)
                        renderC.Highlight(null, -1f);
                }

                if (m_currentBuildingState != null)
                    m_currentBuildingState.Clear();
            }

            ClearLastHitData();
        }

        void SetupInput()
        {
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ToolbarItemDeselect"), BuildingCancel);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("Cancel"), BuildingCancel);

            // Press, first repeat and release all reach these handlers, and each handler decides
            // by the flags what to do.
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ToolPrimary"), VRage.Input.Input.MyInputStateFlags.IsNewPressed | VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat | VRage.Input.Input.MyInputStateFlags.ReleasedLast, BuildingPlace);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ToolSecondary"), VRage.Input.Input.MyInputStateFlags.IsNewPressed | VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat | VRage.Input.Input.MyInputStateFlags.ReleasedLast, BuildingRemove);

            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ToolTertiary"), VRage.Input.Input.MyInputStateFlags.IsNewPressed | VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat | VRage.Input.Input.MyInputStateFlags.ReleasedLast, MarkMergeIndicator);

            // Rotation reacts to held keys with repeat, so holding a key keeps rotating.
            m_inputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_VERTICAL_POSITIVE, VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat, (ref VRage.Game.Input.MyInputContext.ActionEvent action) =>this.HandleRotation(action.Flags, Sandbox.Game.SessionComponents.Clipboard.MyRotationAxes.CUBE_ROTATE_VERTICAL_POSITIVE));
            m_inputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_VERTICAL_NEGATIVE, VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat, (ref VRage.Game.Input.MyInputContext.ActionEvent action) => this.HandleRotation(action.Flags, Sandbox.Game.SessionComponents.Clipboard.MyRotationAxes.CUBE_ROTATE_VERTICAL_NEGATIVE));
            m_inputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_HORISONTAL_POSITIVE, VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat, (ref VRage.Game.Input.MyInputContext.ActionEvent action) => this.HandleRotation(action.Flags, Sandbox.Game.SessionComponents.Clipboard.MyRotationAxes.CUBE_ROTATE_HORISONTAL_POSITIVE));
            m_inputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_HORISONTAL_NEGATIVE, VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat, (ref VRage.Game.Input.MyInputContext.ActionEvent action) => this.HandleRotation(action.Flags, Sandbox.Game.SessionComponents.Clipboard.MyRotationAxes.CUBE_ROTATE_HORISONTAL_NEGATIVE));
            m_inputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_ROLL_POSITIVE, VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat, (ref VRage.Game.Input.MyInputContext.ActionEvent action) => this.HandleRotation(action.Flags, Sandbox.Game.SessionComponents.Clipboard.MyRotationAxes.CUBE_ROTATE_ROLL_POSITIVE));
            m_inputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_ROLL_NEGATIVE, VRage.Input.Input.MyInputStateFlags.PressedOrFirstRepeat, (ref VRage.Game.Input.MyInputContext.ActionEvent action) => this.HandleRotation(action.Flags, Sandbox.Game.SessionComponents.Clipboard.MyRotationAxes.CUBE_ROTATE_ROLL_NEGATIVE));

            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("MoveFurther"), MoveBuildingDistanceFurther);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("MoveCloser"), MoveBuildingDistanceCloser);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("SwitchBuildingMode"), VRage.Input.Input.MyInputStateFlags.IsNewPressed | VRage.Input.Input.MyInputStateFlags.ReleasedLast, SwitchAlignMode);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("CompoundBuilding"), VRage.Input.Input.MyInputStateFlags.IsNewPressed | VRage.Input.Input.MyInputStateFlags.ReleasedLast, CompoundAndAlignMode);
            // Only a fresh press triggers this action, so holding the key does not repeat it.
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("SwitchCompoundBuilding"), VRage.Input.Input.MyInputStateFlags.IsNewPressed, CompoundSwitch);

        }

        // player decides to merge two blocks
        private void MarkMergeIndicator(ref MyInputContext.ActionEvent action)
        {
            // Acts only on the release of the tertiary key while a block is hit.
            if (m_lastHitData.Block == null)
                return;

            if (action.Flags != MyInputStateFlags.ReleasedLast)
                return;

            if (m_mergeBlock1 != null && m_mergeBlock2 != null)
            {
                m_mergeBlock1 = null;
                m_mergeEntity1 = null;
                m_mergeBlock2 = null;
                m_mergeEntity2 = null;
                return;
            }

            if (m_mergeBlock1 == null)
            {
                m_mergeBlock1 = m_lastHitData.Block;
                m_mergeEntity1 = m_lastHitData.Entity;
            }
            else
            {
                m_mergeBlock2 = m_lastHitData.Block;
                m_mergeEntity2 = m_lastHitData.Entity;
            }
        }

        private void CompoundAndAlignMode(ref MyInputContext.ActionEvent action)
        {
            // Three cases. When a boomerang target is valid and snapping is off, snapping is
            // turned on if the state allows it by default. When the target is valid, or snapping
            // is on and the key is released, compounding is toggled. Otherwise snapping is
            // toggled, but only when the state snaps by default.
            if (m_lastBoomerangData.IsValid && m_currentBuildingState.ShouldSnap == false)
            {
                if (m_currentBuildingState.ShouldSnapByDefault)
                    m_currentBuildingState.ShouldSnap = true;
            }
            else if (m_lastBoomerangData.IsValid || (m_currentBuildingState.ShouldSnap && action.Flags.HasFlag(MyInputStateFlags.ReleasedLast)))
            {
                if (action.Flags.HasFlag(MyInputStateFlags.IsNewPressed) || action.Flags.HasFlag(MyInputStateFlags.ReleasedLast))
                {
                    m_currentBuildingState.IsCompounding = !m_currentBuildingState.IsCompounding;
                }
            }
            else
            {
                if (!m_currentBuildingState.ShouldSnapByDefault)
                    return;

                if (action.Flags.HasFlag(MyInputStateFlags.IsNewPressed) || action.Flags.HasFlag(MyInputStateFlags.ReleasedLast))
                    m_currentBuildingState.ShouldSnap = !m_currentBuildingState.ShouldSnap;
            }

            action.Captured = false;
        }

        private void CompoundSwitch(ref MyInputContext.ActionEvent action)
        {
            // Without a valid boomerang target there is nothing to compound with, so the input is
            // ignored.
            if (m_lastBoomerangData.IsValid == false)
                return;

            if (action.Flags.HasFlag(MyInputStateFlags.IsNewPressed) || action.Flags.HasFlag(MyInputStateFlags.ReleasedLast))
            {
                m_currentBuildingState.IsCompounding = !m_currentBuildingState.IsCompounding;
            }
        }

        private void SwitchAlignMode(ref MyInputContext.ActionEvent action)
        {
            // Alignment can only be switched for states that snap by default, and the switch
            // happens on key release.
            if (!m_currentBuildingState.ShouldSnapByDefault)
                return;

            if (action.Flags.HasFlag(MyInputStateFlags.ReleasedLast))
            {
                m_currentBuildingState.ShouldSnap = !m_currentBuildingState.ShouldSnap;
            }
        }

        private void MoveBuildingDistanceCloser(ref MyInputContext.ActionEvent action)
        {
            // Each 120 units of analog value divides the distance by 1.1. For example, 11 with a
            // value of 120 becomes 10, and with 240 it becomes about 9.09. The result is floored
            // at zero.
            double dist = m_currentBuildingState.CurrentBuildingDistance / (float)Math.Pow(1.1f, action.AnalogValue / 120f);
            if (dist < 0)
                dist = 0;

            m_currentBuildingState.CurrentBuildingDistance = dist;
        }

        private void MoveBuildingDistanceFurther(ref MyInputContext.ActionEvent action)
        {
            // Each 120 units of analog value multiplies the distance by 1.1, and the result is
            // capped. Admin mode or creative copy-paste uses the creative maximum in Block mode
            // and the pasting maximum otherwise; any other case uses the survival maximum. For
            // example, 10 with a value of 120 becomes 11, then drops back to 10 if the cap is 10.
            double dist = m_currentBuildingState.CurrentBuildingDistance * (float)Math.Pow(1.1f, action.AnalogValue / 120f);
            float maxBuildingDistance;

            if (MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId) ||
                MySession.Static.CreativeMode && MySession.Static.IsCopyPastingEnabled)
                maxBuildingDistance = m_currentBuildingState.PlacementMode == MyPlacementMode.Block ? GridPlacerDefinition.MaxBuildingDistanceCreative : GridPlacerDefinition.MaxBuildingDistancePasting;
            else
                maxBuildingDistance = GridPlacerDefinition.MaxBuildingDistanceSurvival;
            if (dist > maxBuildingDistance)
                dist = maxBuildingDistance;

            m_currentBuildingState.CurrentBuildingDistance = dist;
        }

        void HandleRotation(VRage.Input.Input.MyInputStateFlags flags, Sandbox.Game.SessionComponents.Clipboard.MyRotationAxes rotationAxis)
        {
            // Rotation input is ignored while any building mode other than None is in progress.
            if (m_currentBuildingState.BuildingMode != MyBuildingMode.None)
            {
                return;
            }

            m_rotationHandler.HandleRotation(flags, rotationAxis, m_currentBuildingState, m_lastElapsedGameTime);
        }
    }
}
