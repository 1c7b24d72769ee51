/*
 * Turns a buildable block's object builder into runtime data: its rotation mode, integrity,
 * compound support, mount points, build-progress models, component recipe and voxel placement.
 * Init reads the model's dummies once and uses them twice. A dummy named "compound_…" enables
 * compounding, and dummies named "mountpoint_…" become mount points when the mountpoint rule
 * allows it. Mount points that come from builder side coordinates are converted into block-space
 * boxes through MountPointTransforms and CalculatePosition, which scale by the grid size from the
 * block's MyGridDataComponentDefinition. MyGeneratedBlockDefinition reuses all of this but never
 * creates default mount points, and it adds a tag.
 */
using Medieval.ObjectBuilders.Definitions.Block;
using Medieval.ObjectBuilders.Definitions.Equipment;
using Sandbox.Definitions;
using System;
using System.Collections.Generic;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions;
using VRage.Definitions.Block;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders;
using VRage.Logging;
using VRage.ObjectBuilders.Definitions.Grid;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Import;

namespace Medieval.Definitions.Block
{
    [MyDefinitionType(typeof(MyObjectBuilder_BuildableBlockDefinition), typeof(BuildableBlockPhysicalModelDefinitionHandler))]
    [MyDependency(typeof(MyGridDataComponentDefinition))]
    public class MyBuildableBlockDefinition : MyBlockDefinition
    {
        /// <summary>
        /// Pairs a model file with the build-progress upper bound up to which it applies; Init
        /// keeps the list sorted by descending bound.
        /// </summary>
        public struct BuildProgressModel
        {
            public readonly float UpperBound;
            public readonly string Model;

            public BuildProgressModel(float upperBound, string model)
            {
                UpperBound = upperBound;
                Model = model;
            }
        }

        /// <summary>
        /// One recipe entry, Count items of Id; ReturnedItem stays null unless the builder sets
        /// one.
        /// </summary>
        public class BlockComponent
        {
            public MyDefinitionId Id;
            public int Count;
            public MyDefinitionId? ReturnedItem;
        }

        protected class BuildableBlockPhysicalModelDefinitionHandler : PhysicalModelDefinitionHandler
        {
        }

        /// <summary>
        /// GenerateMountPoint moves the start point out and the end point in along the normal by
        /// this amount, so a flat face rectangle becomes a box 0.06 thick centred on the face
        /// plane.
        /// </summary>
        private const float THICKNESS_HALF = 0.03f;

        /// <summary>
        /// Compared against lower-cased dummy names, so "MountPoint_1" matches as well as
        /// "mountpoint_1".
        /// </summary>
        private const string MOUNTPOINT_PREFIX = "mountpoint_";

        public static MyStringHash SubBlockTag = MyStringHash.GetOrCompute("SubBlock");
        /// <summary>
        /// Gives the outward grid direction of each of the six sides; GenerateDefaultMountpoints
        /// also iterates its keys to visit every side once.
        /// </summary>
        public static Dictionary<BlockSideEnum, Vector3I> MountPointDirections = new Dictionary<BlockSideEnum, Vector3I>()
        {
            { BlockSideEnum.Front, Vector3I.Forward }, { BlockSideEnum.Back, Vector3I.Backward },
            { BlockSideEnum.Left, Vector3I.Left }, { BlockSideEnum.Right, Vector3I.Right },
            { BlockSideEnum.Top, Vector3I.Up }, { BlockSideEnum.Bottom, Vector3I.Down },
        };
        /// <summary>
        /// CalculatePosition uses each matrix's Left and Up as the face's two 2D axes, and the sign
        /// of its Forward to pick the Max or Min side of the block's box; the scale flips two axes
        /// of the directional basis.
        /// </summary>
        public static Dictionary<BlockSideEnum, Matrix> MountPointTransforms = new Dictionary<BlockSideEnum, Matrix>()
        {
            {BlockSideEnum.Front, Matrix.CreateFromDir(Vector3.Backward, Vector3.Up ) * Matrix.CreateScale(-1, 1, -1)},
            {BlockSideEnum.Back, Matrix.CreateFromDir(Vector3.Forward, Vector3.Up)* Matrix.CreateScale(-1, 1, -1)},

            {BlockSideEnum.Left, Matrix.CreateFromDir(Vector3.Right, Vector3.Up) * Matrix.CreateScale(-1, 1, -1)},
            {BlockSideEnum.Right, Matrix.CreateFromDir(Vector3.Left, Vector3.Up) * Matrix.CreateScale(-1, 1, -1)},

            {BlockSideEnum.Top, Matrix.CreateFromDir(Vector3.Down, Vector3.Forward) * Matrix.CreateScale(-1, -1, 1)},
            {BlockSideEnum.Bottom, Matrix.CreateFromDir(Vector3.Up, Vector3.Backward)* Matrix.CreateScale(-1, -1, 1)},
        };

        public MyRotationMode Rotation;
        public uint MaxIntegrity; // The amount of Integrity this block has, before it breaks.
        public ushort ComponentCount { get; private set; }
        public BlockComponent[] Components; // The components required to build this block.
        public List<BlockMountPoint> MountPoints;
        public float CriticalIntegrityRatio { get; private set; }
        public float BuildMultiplier { get; private set; }
        public bool CanCompound { get; private set; }
        public PlacementSettings? VoxelPlacement;

        /// <summary>
        /// Keeps the builder's value, which is null when unset, whereas MaxIntegrity falls back to
        /// 1.
        /// </summary>
        private uint? m_obMaxIntegrity;

        private List<BuildProgressModel> m_buildProgressModels = new List<BuildProgressModel>();
        public IReadOnlyList<BuildProgressModel> BuildProgressModels { get { return m_buildProgressModels; } }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var block = builder as MyObjectBuilder_BuildableBlockDefinition;
            // Unset builder fields fall back to defaults: rotation All and critical integrity
            // ratio 0.9.
            Rotation = MyRotationMode.All;
            if (block.Rotation.HasValue)
                Rotation = block.Rotation.Value;

            CriticalIntegrityRatio = 0.9f;
            if (block.CriticalIntegrityRatio.HasValue)
                CriticalIntegrityRatio = block.CriticalIntegrityRatio.Value;

            // Only the model's dummies are loaded; both dummy scans below read this one result.
            var model = MyModels.GetModelOnlyDummies(Model);
            m_obMaxIntegrity = block.MaxIntegrity;
            MaxIntegrity = m_obMaxIntegrity ?? 1;

            // The scan stops at the first lower-cased name that starts with "compound_"; if none
            // does, CanCompound keeps its current value.
            foreach (var dummy in model.Dummies)
            {
                if (dummy.Key.ToLower().StartsWith("compound_"))
                {
                    CanCompound = true;
                    break;
                }
            }

            MountPoints = new List<BlockMountPoint>();
            // An unset rule means Auto; HasFlag on each source decides what contributes, so a rule
            // with both the Dummies and ObjectBuilder bits combines the two lists.
            var mountpointRule = block.MountpointRule ?? MyMountpointRule.Auto;

            if (mountpointRule.HasFlag(MyMountpointRule.Dummies))
            {
                foreach (var dummy in model.Dummies)
                {
                    if (dummy.Key.ToLower().StartsWith(MOUNTPOINT_PREFIX))
                    {
                        var mp = GenerateMountPointFromDummy(dummy.Value);

                        MountPoints.Add(mp);
                    }
                }
            }

            // Builder mount points are added when the rule asks for them, and also as a fallback
            // when the dummies produced none.
            if (mountpointRule.HasFlag(MyMountpointRule.ObjectBuilder) || MountPoints.Count == 0)
            {
                if (block.MountPoints != null)
                {
                    foreach (var obMp in block.MountPoints)
                        MountPoints.Add(GenerateMountPoint(obMp));
                }
            }

            // Defaults are made only when both sources gave nothing and the subclass allows it.
            if (MountPoints.Count == 0 && ShouldGenerateDefaultMountpoints)
            {
                MyLog.Default.Warning($"Either model '{Model}' or Buildable block definition '{Id}'" +
                        $" does not contain Mountpoints. Creating default.");
                MountPoints = GenerateDefaultMountpoints();
            }

            m_buildProgressModels.Clear();
            if (block.BuildProgressModels != null)
            {
                foreach (var modelItem in block.BuildProgressModels)
                {
                    // A negative UpperBound counts as unset, so BuildPercentUpperBound is used
                    // instead; for example UpperBound -1 and BuildPercentUpperBound 0.5 give 0.5.
                    float upperBound = modelItem.UpperBound >= 0 ? modelItem.UpperBound : modelItem.BuildPercentUpperBound;
                    var item = new BuildProgressModel(upperBound, modelItem.File);
                    m_buildProgressModels.Add(item);
                }
            }
            // first model needs to have the highest upper bound to match correct next in function BuildModel
            m_buildProgressModels.Sort((BuildProgressModel x, BuildProgressModel y) => { return y.UpperBound.CompareTo(x.UpperBound); });

            // The recipe is reset first; a null or empty builder list leaves Components null and
            // ComponentCount 0, and only logs a warning.
            Components = null;
            ComponentCount = 0;
            var components = block.Components;
            if (components != null && components.Length > 0)
            {
                ComponentCount = (ushort)components.Length;
                Components = new BlockComponent[ComponentCount];
                for (int i = 0; i < components.Length; ++i)
                {
                    var component = components[i];
                    Components[i] = new BlockComponent
                    {
                        Id = component.Definition,
                        Count = component.Count,
                    };
                    if (component.ReturnedItem != null)
                    {
                        Components[i].ReturnedItem = component.ReturnedItem.Value;
                    }
                }
            }
            else
            {
                MyDefinitionBase.Log.Warning($"Components for {Id} are missing in the definition! Every block has to have components defined!");
            }

            // Without a builder value the multiplier is 1, so build speed is left unscaled.
            BuildMultiplier = block.BuildMultiplier ?? 1f;

            VoxelPlacement = block.VoxelPlacement;
        }

        /// <summary>
        /// The box takes its position, orientation and extents from the whole dummy matrix; Name
        /// and Default are not set, unlike mount points made from builder sides.
        /// </summary>
        private BlockMountPoint GenerateMountPointFromDummy(MyModelDummy modelDummy)
        {
            // The direction is based on the dummy matrix using the left vector (other vectors are used for visualization).
            var mp = new BlockMountPoint()
            {
                Normal = Vector3.Normalize(modelDummy.Matrix.Left),
                BoundingBox = new OrientedBoundingBox(ref modelDummy.Matrix),
                Enabled = true,
            };

            return mp;
        }

        private BlockMountPoint GenerateMountPoint(MyObjectBuilder_BlockMountPoint obMountPoint)
        {
            return GenerateMountPoint(obMountPoint.Side, obMountPoint.Start, obMountPoint.End, obMountPoint.Default, obMountPoint.Enabled);
        }

        /// <summary>
        /// Turns a side and two face coordinates into a box aligned with the block axes (identity
        /// rotation). Its extent along the normal is always 2 × THICKNESS_HALF = 0.06, and along
        /// the face it is the start–end distance times the grid size.
        /// </summary>
        private BlockMountPoint GenerateMountPoint(BlockSideEnum side, Vector2 start, Vector2 end, bool isDefault, bool enabled)
        {
            // The direction is the normal of the mount points plane.
            var mp = new BlockMountPoint()
            {
                Normal = MountPointDirections[side],
                Name = MyStringId.GetOrCompute(side.ToString()),
            };

            // The grid size comes from the definition named by GridDataDefinitionId, which is why
            // this class declares a dependency on MyGridDataComponentDefinition.
            var gridDef = MyDefinitionManager.Get<MyGridDataComponentDefinition>(GridDataDefinitionId);

            Vector3 startPosition = CalculatePosition(start, side, gridDef.Size);
            Vector3 endPosition = CalculatePosition(end, side, gridDef.Size);

            Vector3 startOffset = startPosition + mp.Normal * THICKNESS_HALF;
            Vector3 endOffset = endPosition - mp.Normal * THICKNESS_HALF;

            // Compute bounding box coordinates.
            Vector3 min = Vector3.Min(startOffset, endOffset);
            Vector3 max = Vector3.Max(startOffset, endOffset);

            // Half the min–max span and the midpoint give the half extents and centre that
            // OrientedBoundingBox expects.
            Vector3 size = (max - min) * 0.5f;
            Vector3 position = (max + min) * 0.5f;

            // Modify mount point bounding box.
            mp.BoundingBox = new OrientedBoundingBox(position, size, Quaternion.Identity);
            mp.Default = isDefault;
            mp.Enabled = enabled;

            return mp;
        }

        /// <summary>
        /// Maps a 2D face coordinate into block space by scaling it by the grid size along the face
        /// axes. It then shifts it by half the block's box size, so (0,0) lands on one face corner
        /// and the block's full size lands on the opposite corner. Finally it moves the point out
        /// to the face along the normal. For a box spanning -0.5..0.5, (0,0) gives -(Left+Up)·0.5·g
        /// and (1,1) gives +(Left+Up)·0.5·g.
        /// </summary>
        private Vector3 CalculatePosition(Vector2 position, BlockSideEnum side, float gridBlockSize)
        {
            BoundingBox boundingBox = BoundingBox;
            Matrix transform = MountPointTransforms[side];

            Vector3 result =
                    Vector3.Zero
                    + (position.X * transform.Left + position.Y * transform.Up) * gridBlockSize
                    - (transform.Left + transform.Up) * boundingBox.Size * gridBlockSize * 0.5f;

            Vector3 normalOffset;
            // A positive component in Forward puts the face on the Max side of the box, otherwise
            // on the Min side; multiplying by Abs(Forward) keeps only the offset along the normal
            // axis.
            if (transform.Forward.X > 0 || transform.Forward.Y > 0 || transform.Forward.Z > 0)
                normalOffset = boundingBox.Max - boundingBox.Center;
            else
                normalOffset = boundingBox.Min - boundingBox.Center;

            result += normalOffset * Vector3.Abs(transform.Forward) * gridBlockSize;

            return result;
        }

        /// <summary>
        /// Builds one enabled, default mount point per side that covers the whole face; for a Size
        /// of (2,3,1), Front gets start (2,0) and end (0,3), and Left gets start (1,0) and end
        /// (0,3).
        /// </summary>
        private List<BlockMountPoint> GenerateDefaultMountpoints()
        {
            var results = new List<BlockMountPoint>();


            foreach (var dir in MountPointDirections.Keys)
            {
                Vector2 start = Vector2.Zero, end = Vector2.Zero;

                // These give us the correct axis.
                if (dir == BlockSideEnum.Front || dir == BlockSideEnum.Back)
                {
                    start = new Vector2(Size.X, 0);
                    end = new Vector2(0, Size.Y);
                }
                else if (dir == BlockSideEnum.Right || dir == BlockSideEnum.Left)
                {
                    start = new Vector2(Size.Z, 0);
                    end = new Vector2(0, Size.Y);
                }
                else if (dir == BlockSideEnum.Top || dir == BlockSideEnum.Bottom)
                {
                    start = new Vector2(Size.X, 0);
                    end = new Vector2(0, Size.Z);
                }

                var mountpoint = GenerateMountPoint(dir, start, end, isDefault: true, enabled: true);

                results.Add(mountpoint);
            }

            return results;
        }

        /// <summary>
        /// Expands the recipe into single items in recipe order: {A×2, B×1} becomes A, A, B, each
        /// with Count 1 and its entry's ReturnedItem. An entry with Count 0 or less adds nothing,
        /// and a null Components gives an empty list.
        /// </summary>
        public List<BlockComponent> GetFlattenedBuildStack()
        {
            var resultList = new List<BlockComponent>();

            if (Components == null)
                return resultList;

            foreach (var item in Components)
            {
                for (int i = 0; i < item.Count; i++)
                {
                    var flatBuildStack = new BlockComponent();
                    flatBuildStack.Count = 1;
                    flatBuildStack.Id = item.Id;
                    flatBuildStack.ReturnedItem = item.ReturnedItem;
                    resultList.Add(flatBuildStack);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Yields the base class's models first, then each build-progress model file from the
        /// highest bound to the lowest.
        /// </summary>
        public override IEnumerable<string> AllLinkedModels
        {
            get
            {
                foreach (var val in base.AllLinkedModels)
                {
                    yield return val;
                }
                if (m_buildProgressModels != null && m_buildProgressModels.Count > 0)
                {
                    foreach (var model in m_buildProgressModels)
                    {
                        yield return model.Model;
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses override this to stop Init from creating full-face default mount points.
        /// </summary>
        protected virtual bool ShouldGenerateDefaultMountpoints => true;

        /// <summary>
        /// When the mount-point debug setting is on, draws every mount point box in yellow,
        /// transformed into the block's world space. Drawing is skipped when the active camera is
        /// farther away than DEBUG_DRAW_MODEL_DUMMIES_DISTANCE, using squared distances to compare.
        /// With no active camera, the boxes are drawn without that check.
        /// </summary>
        public override void DebugDraw(MyGridDataComponent gridData, MyBlock block)
        {
            base.DebugDraw(gridData, block);

            if (MyDebugDrawSettings.DEBUG_DRAW_MOUNT_POINT_DEFINITION == true)
            {
                MatrixD parentWorldMatrix = gridData.GetBlockWorldMatrix(block, false);

                if (MyCameraComponent.ActiveCamera != null)
                {
                    float maxDistanceSquared = 0;
                    Vector3D vectorDistance = Vector3D.Zero;

                    maxDistanceSquared = MyDebugDrawSettings.DEBUG_DRAW_MODEL_DUMMIES_DISTANCE * MyDebugDrawSettings.DEBUG_DRAW_MODEL_DUMMIES_DISTANCE;

                    var cameraMatrix = MyCameraComponent.ActiveCamera.GetWorldMatrix();

                    if (Vector3D.DistanceSquared(cameraMatrix.Translation, parentWorldMatrix.Translation) > maxDistanceSquared)
                        return;
                }

                foreach (var mountPoint in MountPoints)
                {
                    var bbox = (OrientedBoundingBoxD)mountPoint.BoundingBox;
                    bbox.Transform(ref parentWorldMatrix);
                    MyRenderProxy.DebugDrawOBB(bbox, Color.Yellow, 1f, false, true);
                }
            }
        }
    }

    /// <summary>
    /// A buildable block that never receives default mount points, so it gets only dummy or builder
    /// mount points, and that carries a tag id.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_GeneratedBlockDefinition), typeof(BuildableBlockPhysicalModelDefinitionHandler))]
    public class MyGeneratedBlockDefinition : MyBuildableBlockDefinition
    {
        public MyStringId GeneratedBlockTag;

        protected override bool ShouldGenerateDefaultMountpoints => false;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var generatedBlockBuilder = builder as MyObjectBuilder_GeneratedBlockDefinition;
            // A missing builder tag is replaced by an empty string before the id is computed.
            GeneratedBlockTag = MyStringId.GetOrCompute(generatedBlockBuilder.GeneratedBlockTag != null ? generatedBlockBuilder.GeneratedBlockTag : string.Empty);
        }
    }
}
