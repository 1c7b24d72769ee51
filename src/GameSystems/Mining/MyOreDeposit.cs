using Sandbox.Game.Entities;
using VRage.Definitions;
using VRage.Voxels;
using VRageMath;

namespace Medieval.GameSystems.Mining
{
    /// <summary>
    /// Holds information about an ore deposit and exposes methods for efficient querying.
    /// </summary>
    public class MyOreDeposit
    {
        /// <summary>The voxel material the deposit consists of.</summary>
        public MyVoxelMaterialDefinition VoxelMaterial;

        /// <summary>
        /// Bounds of the deposit, in voxels, in local coordinates. To get a position in world, subtract 
        /// <c>Planet.Storage.Size / 2</c>, then transform by the planet's world matrix.
        /// </summary>
        public BoundingBoxI LocationBounds;

        /// <summary>The planet this deposit is constructed from.</summary>
        public MyPlanet Planet;

        private int? m_oroginalMaterialCount;

        /// <summary>
        /// Returns the center of this ore deposit based on the location and orientation of its planet.
        /// </summary>
        public Vector3D GetWorldCenter () {
            // Storage coordinates start at a corner while the planet's origin is its center;
            // subtracting half the storage size recenters them, e.g. with a size of 512 a center
            // of 300 becomes 44.
            Vector3D uncentered = LocationBounds.Center - (Planet.Storage.Size >> 1);
            MatrixD matrix = Planet.PositionComp.WorldMatrix;
            return Vector3D.Transform(ref uncentered, ref matrix);
        }

        /// <summary>
        /// Returns a closed oriented bounding box for space claim supprot.
        /// </summary>
        public OrientedBoundingBoxD GetOBB () {
            // Same recentering as in the world center, applied to both corners before the world
            // matrix orients the box.
            Vector3I halfSize = Planet.Storage.Size >> 1;
            BoundingBoxD localBox = new BoundingBoxD(
                LocationBounds.Min - halfSize,
                LocationBounds.Max - halfSize
            );
            MatrixD worldMatrix = Planet.PositionComp.WorldMatrix;
            return OrientedBoundingBoxD.Create(localBox, worldMatrix);
        }

        /// <summary>
        /// Determines whether this ore deposit has been mined. Efficient when deposits are small.
        /// </summary>
        public bool HasBeenMined() {
            // Only reports whether the storage range was edited; a modified range need not mean
            // this material was removed.
            return Planet.Storage.IsRangeModified(ref LocationBounds);
        }

        /// <summary>
        /// Obtains the initial amount of this material that was present in this ore deposit. This is a VERY EXPENSIVE
        /// operation so use small deposits.
        /// </summary>
        public int GetInitialMaterialCount() {
            // The initial count cannot change, so it is computed once per instance and cached.
            if (m_oroginalMaterialCount != null)
                return (int)m_oroginalMaterialCount;
            MyStorageData data = new MyStorageData();
            data.Resize(LocationBounds.Size);
            Vector3I r1 = LocationBounds.Min;
            // ReadRange takes inclusive bounds while the box Max is exclusive, hence the minus
            // one.
            Vector3I r2 = LocationBounds.Max - 1;
            Vector3I lodVoxelCoordStart = Vector3I.Zero;
            // This reads from the provider, the generated terrain, not from storage, so player
            // edits are ignored and the count reflects the untouched deposit.
            Planet.Provider.ReadRange(data, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, ref lodVoxelCoordStart, 0, ref r1, ref r2);
            m_oroginalMaterialCount = CountMaterial(data);
            return (int)m_oroginalMaterialCount;
        }

        /// <summary>
        /// Obtains the current amount of this material in this deposit.
        /// </summary>
        public int GetCurrentMaterialCount() {
            MyStorageData data = new MyStorageData();
            data.Resize(LocationBounds.Size);
            Vector3I r1 = LocationBounds.Min;
            Vector3I r2 = LocationBounds.Max - 1;
            // Unlike the initial count this reads storage, so it includes edits and is recomputed
            // on every call.
            Planet.Storage.ReadRange(data, MyStorageDataTypeFlags.Material | MyStorageDataTypeFlags.Content, 0, ref r1, ref r2);
            return CountMaterial(data);
        }

        /// <summary>
        /// Sums the content byte of every voxel holding this material, so a partly filled voxel
        /// counts less than a full one; the result is content units, not voxels.
        /// </summary>
        private int CountMaterial(MyStorageData data) {
            byte[] materials = data[MyStorageDataTypeEnum.Material];
            byte[] content = data[MyStorageDataTypeEnum.Content];
            byte index = VoxelMaterial.Index;
            int matCount = 0;
            for (int i = 0; i < data.SizeLinear; i++) {
                if (materials[i] == index) {
                    matCount += content[i];
                }
            }
            return matCount;
        }

        /// <summary>
        /// Internal so deposits are only built by the helper from scanner results.
        /// </summary>
        internal MyOreDeposit(MyVoxelMaterialDefinition voxelMaterial, BoundingBoxI locationBounds, MyPlanet planet) {
            VoxelMaterial = voxelMaterial;
            LocationBounds = locationBounds;
            Planet = planet;
        }
    }
}
