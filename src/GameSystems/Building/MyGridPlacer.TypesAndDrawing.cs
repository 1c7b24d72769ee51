using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.Definitions.Block;
using Medieval.Definitions.GameSystems.Building;
using Medieval.Entities.Block;
using Medieval.Entities.Components.Grid;
using Medieval.ObjectBuilders.Definitions.Block;
using Medieval.ObjectBuilders.Definitions.BlockGeneration;
using VRage.Audio;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Block;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Game.Models;
using VRage.Library.Collections;
using VRage.Profiler;
using VRage.Scene;
using VRage.ObjectBuilders.Scene;
using VRage.Utils;
using VRage.Session;
using VRage.Systems.CoordinateSystem;
using Sandbox.Engine.Utils;
using Sandbox.Game.World;
using Sandbox.Game.Gui;
using Sandbox.Game.SessionComponents.Clipboard;
using VRageMath;
using VRageRender;

namespace Medieval.GameSystems.Building
{
    public partial class MyGridPlacer : MySessionComponent
    {
        public struct MyBuildServerRequest
        {
            public long? SmallToLargeId;
            public bool Pasting;
            public List<MyObjectBuilder_Scene> Scenes;
            public int RefNum;
            public EntityId? ParentRelativeEntId;
        }

        public delegate void GridPlaced(MyEntity builder, List<MyEntity> placedEntities);
#pragma warning disable SA1111
        public static event PlacerActivation OnPlacerActivated = null;
        public static event PlacerActivation OnPlacerDeactivated = null;
#pragma warning restore SA1111

        public delegate void BlockPlaced(MyEntity builder, MyDefinitionId blockDefinitionId);

        private struct BoomerangData
        {
            public bool IsValid;
            public Vector3I SelectedGridLoc;
            public MyGridDataComponent SelectedGridData;
        }

        private struct GridHitLocationData
        {
            public Vector3I Location;
            public MyGridDataComponent GridData;
            public MyGridBuildingComponent GridBuilding;
            public double Distance;
            public List<MyBlock> Neighbours;
        }

        public struct MergeScene
        {
            public List<MyGridDataComponent> Grids;

            public MergeScene(MyGridDataComponent grid)
            {
                Grids = new List<MyGridDataComponent>() { grid };
            }

            public MergeScene(ICollection<MyGridDataComponent> grids)
            {
                Grids = new List<MyGridDataComponent>(grids);
            }

            public override string ToString()
            {
                return "Grid count: " + (Grids != null ? Grids.Count.ToString() : "<null>");
            }

        }
        private struct MergeCommand
        {
            public readonly int SceneIndex1;
            public readonly int GridIndex1;
            public readonly int SceneIndex2;
            public readonly int GridIndex2;

            public MergeCommand(int sceneIndex1, int gridIndex1, int sceneIndex2, int gridIndex2)
            {
                SceneIndex1 = sceneIndex1;
                GridIndex1 = gridIndex1;
                SceneIndex2 = sceneIndex2;
                GridIndex2 = gridIndex2;
            }

            public override string ToString()
            {
                return "[" + SceneIndex1 + "," + GridIndex1 + " - " + SceneIndex2 + "," +
                       GridIndex2 + "]";
            }
        }
        internal MyGridPlacerDefinition GridPlacerDefinition { get; private set; }
        internal MyBlockDefinition CurrentBlockDefinition
        {
            get
            {
                if (m_currentBuildingState != null)
                {
                    return m_currentBuildingState.CurrentBlockDefinition;
                }
                return null;
            }
        }

        internal MyRotationHandler RotationHandler
        {
            get { return m_rotationHandler; }
        }

        public void Draw()
        {
            var id = MyStringId.GetOrCompute("Square");
            var cameraMatrix = MySector.ActiveCamera.GetWorldMatrix();
            if (m_currentBuildingState != null && m_currentBuildingState.IsDataReady)
            {
                Color color = Color.LimeGreen;

                if (!m_lastValid)
                    color = Color.IndianRed;

                color.A = 255;

                OrientedBoundingBoxD box = m_currentBuildingState.FirstGhostGrid.Get<MyGridDataComponent>().WorldBoundingBox;

                float size = (float)((box.Center - cameraMatrix.Translation).Length() / GridPlacerDefinition.MaxBuildingDistanceCreative) * 0.04f;

                Vector3D[] corners = new Vector3D[12];
                Vector3[] dirVecs = new Vector3[12];

                box.GetCorners(corners, 0);

                CalculateBoxLines(corners, dirVecs);
                DrawBox(corners, dirVecs, id, color, size);

                if (m_currentBuildingState.BuildingMode == MyBuildingMode.RemoveLine ||
                    m_currentBuildingState.BuildingMode == MyBuildingMode.RemovePlane)
                {
                    if (m_gridDataRemBlocks.Entity != null)
                    {
                        foreach (Vector3I loc in m_blockRemLocations)
                        {
                            MatrixD blockMatrix = m_gridDataRemBlocks.GetGridPositionWorldMatrix(loc, MyBlockOrientation.Identity);
                            blockMatrix.Forward *= m_gridDataRemBlocks.Size;
                            blockMatrix.Up *= m_gridDataRemBlocks.Size;
                            blockMatrix.Right *= m_gridDataRemBlocks.Size;

                            box = new OrientedBoundingBoxD(blockMatrix);
                            box.GetCorners(corners, 0);

                            CalculateBoxLines(corners, dirVecs);

                            color = Color.DarkRed;
                            DrawBox(corners, dirVecs, id, color, size);
                        }
                    }
                }
            }

            DebugDraw();
        }

        private void DrawMergeIndicator()
        {
            Color color = Color.Red;

            if (m_mergeEntity1 != null && m_mergeEntity2 != null)
            {
                MyGridDataComponent gridData1 = m_mergeEntity1.Get<MyGridDataComponent>();
                MyGridDataComponent gridData2 = m_mergeEntity2.Get<MyGridDataComponent>();

                if (m_mergeEntity1.MarkedForClose || m_mergeEntity2.MarkedForClose ||
                    gridData1 == null || gridData2 == null)
                {
                    m_mergeBlock1 = null;
                    m_mergeBlock2 = null;
                    m_mergeEntity1 = null;
                    m_mergeEntity2 = null;

                    return;
                }

                MatrixD blockTransform1 = gridData1.GetGridPositionWorldMatrix(
                    m_mergeBlock1.Position, m_mergeBlock1.Orientation);

                MatrixD blockTransform2 = gridData2.GetGridPositionWorldMatrix(
                    m_mergeBlock2.Position, m_mergeBlock2.Orientation);

                if (MyCoordinateSystem.Static.IsTransformsAligned(blockTransform1, blockTransform2))
                    color = Color.Green;
            }

            if (m_mergeEntity1 != null)
            {
                MyGridDataComponent gridData1 = m_mergeEntity1.Get<MyGridDataComponent>();
                MatrixD blockMatrix1 = gridData1.GetBlockWorldMatrix(m_mergeBlock1);

                MyRenderProxy.DebugDrawCylinder(blockMatrix1, Vector3D.Zero, Vector3D.Forward,
                    0.01f, color);

                MyRenderProxy.DebugDrawCylinder(blockMatrix1, Vector3D.Zero, Vector3D.Right,
                    0.01f, color);
            }

            if (m_mergeEntity2 != null)
            {
                MyGridDataComponent gridData2 = m_mergeEntity2.Get<MyGridDataComponent>();
                MatrixD blockMatrix2 = gridData2.GetBlockWorldMatrix(m_mergeBlock2);

                MyRenderProxy.DebugDrawCylinder(blockMatrix2, Vector3D.Zero, Vector3D.Forward,
                    0.01f, color);

                MyRenderProxy.DebugDrawCylinder(blockMatrix2, Vector3D.Zero, Vector3D.Right,
                    0.01f, color);
            }
        }

        private static void CalculateBoxLines(Vector3D[] corners, Vector3[] dirVecs)
        {
            for (int i = 0; i < 3; i++)
                dirVecs[i] = (Vector3)(corners[i + 1] - corners[i]);

            dirVecs[3] = (Vector3)(corners[0] - corners[3]);

            for (int i = 4; i < 7; i++)
                dirVecs[i] = (Vector3)(corners[i + 1] - corners[i]);

            dirVecs[7] = (Vector3)(corners[4] - corners[7]);

            for (int i = 8; i < 12; i++)
            {
                dirVecs[i] = (Vector3)(corners[i - 4] - corners[i - 8]);
                corners[i] = corners[i - 8];
            }
        }

        private void DrawBox(Vector3D[] corners, Vector3[] dirVecs, MyStringId material, Color color, float size, float lineExtendRatio = 1.0f, MyBillboard.BlendTypeEnum blendType = MyBillboard.BlendTypeEnum.Standard)
        {
            int i = 0;

            foreach (Vector3D point in corners)
            {
                Vector3 dirVecNorm = dirVecs[i];
                float dirVecLength = dirVecNorm.Normalize();

                Vector3D from = point - dirVecNorm * (lineExtendRatio - 1f);
                dirVecLength *= lineExtendRatio;
                float scale = MathHelper.Min(1f, dirVecLength / 2.5f);
                float frequency = size / dirVecLength;

                MyTransparentGeometry.AddLineBillboard(material, color, from, uint.MaxValue, ref MatrixD.Identity, dirVecNorm, dirVecLength, size, new Vector2(scale, frequency), Vector2.Zero, blendType);
                i++;
            }
        }

        private void DebugDraw()
        {
            MyBlock debugBlock = m_lastHitData.GeneratedBlock != null && m_lastHitData.Entity != null
                ? m_lastHitData.GeneratedBlock : m_lastHitData.Block != null ? m_lastHitData.Block : null;

            if (debugBlock != null)
            {
                MyGridDataComponent debugEntityGridData = m_lastHitData.Entity.Components.Get<MyGridDataComponent>();
                if (debugEntityGridData != null)
                {
                    if (MyDebugDrawSettings.DEBUG_DRAW_BLOCK_ORIGINS)
                    {
                        MatrixD worldMatrix0 = MatrixD.CreateWorld(debugBlock.Model.BoundingBox.Center);
                        var localMatrix = debugEntityGridData.GetBlockLocalMatrix(debugBlock);
                        MatrixD blockMatrix = worldMatrix0 * localMatrix * m_lastHitData.Entity.WorldMatrix;

                        Vector3D origin = blockMatrix.Translation;
                        Vector3D right = blockMatrix.Translation + blockMatrix.Right;
                        Vector3D up = blockMatrix.Translation + blockMatrix.Up;
                        Vector3D forward = blockMatrix.Translation - blockMatrix.Forward;
                        MyRenderProxy.DebugDrawArrow3D(origin, right, Color.IndianRed, Color.IndianRed, false, 0.1, "X (Right)", 0.5f);
                        MyRenderProxy.DebugDrawArrow3D(origin, up, Color.ForestGreen, Color.ForestGreen, false, 0.1, "Y (Up)", 0.5f);
                        MyRenderProxy.DebugDrawArrow3D(origin, forward, Color.SkyBlue, Color.SkyBlue, false, 0.1, "Z (Backward)", 0.5f);

                        if (debugBlock as MyGeneratedBlock is MyGeneratedBlock genBlock)
                        {
                            var sb = new StringBuilder();
                            sb.AppendLine("Positions: " + genBlock.DefinitionId);
                            foreach (Vector3I pos in genBlock.Definition.Positions)
                            {
                                sb.AppendLine(pos.ToString());
                            }
                            sb.AppendLine("Generated Block Id: " + genBlock.DefinitionId);
                            sb.AppendLine("Generated Block Key: " + genBlock.Key);
                            sb.AppendLine("Generated Block Tag: " + (genBlock.Definition as MyGeneratedBlockDefinition).GeneratedBlockTag);
                            if (genBlock.GeneratedBlockItem != null)
                            {
                                sb.AppendLine("Block Position: " + genBlock.GeneratedBlockItem.BlockPosition.ToString());
                                sb.AppendLine("Block Rotation: " + genBlock.GeneratedBlockItem.Rotation.ToString());

                                var parentBlock = debugEntityGridData.GetBlock(genBlock.ParentBlock);
                                if (parentBlock != null)
                                {
                                    var matParent = debugEntityGridData.GetGridPositionLocalMatrix(parentBlock.Position, parentBlock.Orientation);
                                    foreach (Vector3I pos in genBlock.GeneratedBlockItem.PositionsToCheck)
                                    {
                                        var localPos = (Vector3D)pos;
                                        if (genBlock.GeneratedBlockItem.BlockPosition.HasValue)
                                            localPos += genBlock.GeneratedBlockItem.BlockPosition.Value;
                                        localPos *= debugEntityGridData.Size;
                                        var pos2 = Vector3D.Transform(localPos, matParent);

                                        pos2 = Vector3D.Transform(pos2, m_lastHitData.Entity.WorldMatrix);

                                        MyRenderProxy.DebugDrawOBB(
                                            new OrientedBoundingBoxD(pos2, new Vector3D(debugEntityGridData.Size * 0.5f), Quaternion.CreateFromRotationMatrix(m_lastHitData.Entity.WorldMatrix.GetOrientation())),
                                            Color.Chocolate, 0.2f, false, true);
                                        MyRenderProxy.DebugDrawText3D(pos2, pos.ToString(), Color.White, 0.5f, true);
                                    }
                                }

                                foreach (ReplaceItem replaceItem in genBlock.GeneratedBlockItem.ReplaceItems)
                                {
                                    sb.Append("Replace Tags: ");
                                    foreach (MatchItemTag matchTag in replaceItem.MatchItems)
                                    {
                                        sb.Append(matchTag.Tag + ", ");
                                    }
                                    sb.AppendLine("To: " + replaceItem.To);
                                }
                            }
                            MyRenderProxy.DebugDrawText3D(origin, sb.ToString(), Color.White, 0.5f, true);
                        }
                    }
                }
            }

            if (MyFakes.ENABLE_DEBUG_DRAW_TEXTURE_NAMES)
            {
                DebugDrawModelTextures();
            }
        }

        /// <summary>
        /// This will print all textures names.
        /// </summary>
        private void DebugDrawModelTextures()
        {
            int row = 16;
            if ((m_lastHitData.Entity != null) && !m_lastHitData.Entity.MarkedForClose && !m_lastHitData.Entity.Closed)
            {
                var debugBlock = m_lastHitData.GeneratedBlock != null ? m_lastHitData.GeneratedBlock
                    : m_lastHitData.Block != null ? m_lastHitData.Block : null;

                if (debugBlock != null)
                {
                    DebugDrawModelTextures(m_lastHitData.Entity, debugBlock, ref row);
                }
                else
                {
                    DebugDrawModelTextures(m_lastHitData.Entity, null, ref row);
                }
            }
        }

        private void DebugDrawModelTextures(MyEntity ent, MyBlock block, ref int row)
        {
            MyModel model = null;
            if (block != null)
            {
                model = block.Model as MyModel;
            }
            else if (ent != null)
            {
                model = ent.Model as MyModel;
            }

            if (model == null)
                return;

            row += 2;
            if (block != null)
            {
                MyRenderProxy.DebugDrawText2D(new Vector2(20.0f, (row++) * 10.0f), "SubTypeId: " + block.Definition.Id.SubtypeName, Color.Yellow, 0.5f);
                MyRenderProxy.DebugDrawText2D(new Vector2(20.0f, (row++) * 10.0f), "Display name: " + block.Definition.DisplayNameText, Color.Yellow, 0.5f);
            }
            MyRenderProxy.DebugDrawText2D(new Vector2(20.0f, (row++) * 10.0f), "Asset: " + model.AssetName, Color.Yellow, 0.5f);

            int idx = model.AssetName.LastIndexOf("\\") + 1;
            if (idx != -1 && (idx < model.AssetName.Length))
                MyTomasInputComponent.ClipboardText = model.AssetName.Substring(idx);
            else
                MyTomasInputComponent.ClipboardText = model.AssetName;

            DebugDrawTexturesInfo(model, ref row);
        }

        private static void DebugDrawTexturesInfo(MyModel model, ref int row)
        {
            HashSet<string> debugTextureNames = new HashSet<string>();

            var meshes = model.GetMeshList();
            foreach (var m in meshes)
            {
                if (m.Material.Textures != null)
                    foreach (var tex in m.Material.Textures.Values)
                        if (!string.IsNullOrWhiteSpace(tex))
                            debugTextureNames.Add(tex);
            }

            var orderedTextureNames = debugTextureNames.OrderBy(s => s, StringComparer.InvariantCultureIgnoreCase);

            foreach (var t in orderedTextureNames)
            {
                MyRenderProxy.DebugDrawText2D(new Vector2(20.0f, (row++) * 10.0f), t, Color.White, 0.5f);
            }

            row += 1;
        }

        private static MyCueId PlaceBlockCue = new MyCueId("HudPlaceBlock");
        private static MyCueId DeleteBlockCue = new MyCueId("HudDeleteBlock");

        private void OnRotatePitchPositive(ref MyInputContext.ActionEvent evt)
        {
            HandleRotation(evt.Flags, MyRotationAxes.PitchPositive);
        }

        private void OnRotatePitchNegative(ref MyInputContext.ActionEvent evt)
        {
            HandleRotation(evt.Flags, MyRotationAxes.PitchNegative);
        }

        private void OnRotateYawPositive(ref MyInputContext.ActionEvent evt)
        {
            HandleRotation(evt.Flags, MyRotationAxes.YawPositive);
        }

        private void OnRotateYawNegative(ref MyInputContext.ActionEvent evt)
        {
            HandleRotation(evt.Flags, MyRotationAxes.YawNegative);
        }

        private void OnRotateRollPositive(ref MyInputContext.ActionEvent evt)
        {
            HandleRotation(evt.Flags, MyRotationAxes.RollPositive);
        }

        private void OnRotateRollNegative(ref MyInputContext.ActionEvent evt)
        {
            HandleRotation(evt.Flags, MyRotationAxes.RollNegative);
        }

        private bool IsLocationValid(GridHitLocationData locationData, out Vector3I gridLocation, out MyGridDataComponent selectedGridData)
        {
            gridLocation = new Vector3I();
            selectedGridData = null;

            if (m_currentBuildingState.PlacementMode == MyPlacementMode.Block)
            {
                MyBuildableBlockDefinition buildableDefinition = m_currentBuildingState.CurrentBlockDefinition as MyBuildableBlockDefinition;
                if (buildableDefinition == null)
                    return false;

                if (locationData.Neighbours == null)
                    return false;

                List<MyBlock> neighborBlocks = locationData.Neighbours;

                HashSet<MyBlockOrientation> disallowedOrientationList;
                PoolManager.Get<HashSet<MyBlockOrientation>>(out disallowedOrientationList);

                MyRotationMode blockRotation = buildableDefinition.Rotation;

                foreach (Base6Directions.Direction forward in Base6Directions.EnumDirections)
                {
                    if (blockRotation == MyRotationMode.UseOnlyYawForward && forward != Base6Directions.Direction.Forward)
                        continue;
                    if (blockRotation == MyRotationMode.UseOnlyUpForward && forward != Base6Directions.Direction.Up)
                        continue;
                    if (blockRotation == MyRotationMode.UseOnlyYawUp && forward != Base6Directions.Direction.Right)
                        continue;

                    foreach (Base6Directions.Direction up in Base6Directions.EnumDirections)
                    {
                        if (up == forward || up == Base6Directions.GetOppositeDirection(forward))
                            continue; // Invalid orientation

                        ProfilerShort.Begin("Boomerang - Compounding");
                        MyBlockOrientation orientationCopy = new MyBlockOrientation(up, forward);

                        if (locationData.GridBuilding.IsCompoundOverlap(m_currentBuildingState.CurrentBlockDefinition, orientationCopy, locationData.Location))
                        {
                            disallowedOrientationList.Add(orientationCopy);
                        }
                        ProfilerShort.End();
                    }
                }

                MyTransform ghostTransform = locationData.GridData.GetGridPositionLocalTransform(locationData.Location, MyBlockOrientation.Identity);
                MatrixD ghostWorldMatrix = locationData.GridData.GetGridPositionWorldMatrix(locationData.Location, MyBlockOrientation.Identity);
                BoundingBox ghostGridBoundingBox = m_currentBuildingState.GetGhostGridsBoundingBox();

                BoundingBox ghostModelBoundingBox = MyModels.GetModelOnlyData(buildableDefinition.Model, null).BoundingBox;
                ghostModelBoundingBox.Inflate(locationData.GridData.Size * 0.2f);

                float totalCoveredDot = 1.0f / buildableDefinition.Positions.Count * 0.6f;
                bool mountPointsFound = false;

                foreach (MyBlock neighborBlock in neighborBlocks)
                {
                    if (neighborBlock.Definition is MyGeneratedBlockDefinition)
                        continue;

                    MyBuildableBlockDefinition neighborBlockDefinition = neighborBlock.Definition as MyBuildableBlockDefinition;
                    if (neighborBlockDefinition == null)
                        return false;

                    MatrixD neighborWorldMatrix = locationData.GridData.GetBlockWorldMatrix(neighborBlock);
                    MyModel neighborModel = MyModels.GetModelOnlyData(neighborBlock.Definition.Model);
                    OrientedBoundingBoxD orientedNeighborGridBoundingBox = new OrientedBoundingBoxD(neighborModel.BoundingBox, neighborWorldMatrix);

                    MyTransform neighborTransform = locationData.GridData.GetBlockLocalTransform(neighborBlock);
                    MatrixD identityMatrix = MatrixD.Identity;

                    foreach (MyBuildingState.MountPointData mountPointData in m_currentBuildingState.MountPoints)
                    {
                        if (disallowedOrientationList.Contains(mountPointData.BlockOrientation))
                            continue;

                        Matrix localMatrix;
                        mountPointData.BlockOrientation.GetMatrix(out localMatrix);
                        Vector3D ghostWorldOffset = Vector3D.TransformNormal(ghostGridBoundingBox.Center - locationData.GridData.Size * (0.5f), localMatrix * ghostWorldMatrix);

                        MatrixD adjustedGhostWorldMatrix = localMatrix * ghostWorldMatrix;
                        adjustedGhostWorldMatrix.Translation += ghostWorldOffset;

                        OrientedBoundingBoxD orientedGhostGridBoundingBox = new OrientedBoundingBoxD(ghostModelBoundingBox, adjustedGhostWorldMatrix);
#if DEBUG
                        MyRenderProxy.DebugDrawOBB(orientedNeighborGridBoundingBox, Color.LightCoral, 0.3f, false, false);
                        MyRenderProxy.DebugDrawOBB(orientedGhostGridBoundingBox, Color.LightCoral, 0.3f, false, false);
#endif
                        if (orientedNeighborGridBoundingBox.Intersects(ref orientedGhostGridBoundingBox))
                        {
                            ProfilerShort.Begin("Boomerang - MountPoints");

                            totalCoveredDot = Math.Min(totalCoveredDot, (1.0f / neighborBlockDefinition.Positions.Count) * 0.6f);

                            bool isConnect = MyGridBuildingComponent.IsMountpointConnect(
                                neighborBlockDefinition, neighborTransform, mountPointData.MountPoint,
                                ghostTransform, identityMatrix,
                                totalCoveredDot, locationData.GridData.Entity.WorldMatrix);

                            if (isConnect)
                            {
                                gridLocation = locationData.Location;
                                selectedGridData = locationData.GridData;

                                ProfilerShort.End();

                                mountPointsFound = true;
                                break;
                            }

                            ProfilerShort.End();
                        }
                    }
                }

                if (mountPointsFound)
                    return true;

                disallowedOrientationList.Clear();
                PoolManager.Return<HashSet<MyBlockOrientation>>(ref disallowedOrientationList);

                return false;
            }
            else
            {
                gridLocation = locationData.Location;
                selectedGridData = locationData.GridData;

                return true;
            }


        }

        private int HitLocationDataComparer(GridHitLocationData data1, GridHitLocationData data2)
        {
            return Comparer<double>.Default.Compare(data1.Distance, data2.Distance);
        }
    }
}
