// Stand-in for the engine's Sandbox.Engine.Voxels: voxel storage that keeps every voxel written to it over its original voxels (a planet's: full inside its radius, its generator's material layers by depth, which its ore scanner reports) and saves them to a file and reads them back, shape and material providers, and the voxel manipulator.
using System;
using System.Collections.Generic;
using System.IO;
using Sandbox.Engine.Voxels.Planet;
using Sandbox.Engine.Voxels.Shape;
using Sandbox.Game.Entities;
using VRage.Definitions;
using VRage.Game.Models;
using VRage.ModAPI;
using VRage.Voxels;
using VRageMath;

namespace Sandbox.Engine.Voxels
{
    public class MyStorageBase : IMyStorage
    {
        private readonly Dictionary<Vector3I, ushort> m_written = new Dictionary<Vector3I, ushort>();

        public MyStorageBase(Vector3I size) { Size = size; }

        public Vector3I Size { get; }

        protected virtual void ReadOriginal(Vector3I voxel, out byte content, out byte material)
        {
            content = 0;
            material = 0;
        }

        public void ReadRange(MyStorageData target, MyStorageDataTypeFlags dataToRead, int lodIndex, ref Vector3I lodVoxelRangeMin, ref Vector3I lodVoxelRangeMax)
        {
            var flags = MyVoxelRequestFlags.None;
            ReadRange(target, dataToRead, lodIndex, ref lodVoxelRangeMin, ref lodVoxelRangeMax, ref flags);
        }

        public void ReadRange(MyStorageData target, MyStorageDataTypeFlags dataToRead, int lodIndex, ref Vector3I lodVoxelRangeMin, ref Vector3I lodVoxelRangeMax, ref MyVoxelRequestFlags requestFlags)
        {
            // lodIndex and requestFlags are ignored in this stub: the range is always read as LOD
            // 0 voxels, where the engine reads the coarser voxels of the requested LOD.
            var size = lodVoxelRangeMax - lodVoxelRangeMin + 1;
            if (target.Size3D.X < size.X || target.Size3D.Y < size.Y || target.Size3D.Z < size.Z)
                target.Resize(size);
            for (int z = 0; z < size.Z; z++)
                for (int y = 0; y < size.Y; y++)
                    for (int x = 0; x < size.X; x++)
                    {
                        var local = new Vector3I(x, y, z);
                        var voxel = lodVoxelRangeMin + local;
                        byte content, material;
                        if (m_written.TryGetValue(voxel, out var value))
                        {
                            content = (byte)(value & 0xFF);
                            material = (byte)(value >> 8);
                        }
                        else
                            ReadOriginal(voxel, out content, out material);
                        int index = target.ComputeLinear(ref local);
                        if ((dataToRead & MyStorageDataTypeFlags.Content) != 0)
                            target.Content(index, content);
                        if ((dataToRead & MyStorageDataTypeFlags.Material) != 0)
                            target.Material(index, material);
                    }
        }

        public void WriteRange(MyStorageData source, MyStorageDataTypeFlags dataToWrite, ref Vector3I voxelRangeMin, ref Vector3I voxelRangeMax)
        {
            var old = new MyStorageData();
            ReadRange(old, MyStorageDataTypeFlags.ContentAndMaterial, 0, ref voxelRangeMin, ref voxelRangeMax);
            var size = voxelRangeMax - voxelRangeMin + 1;
            for (int z = 0; z < size.Z; z++)
                for (int y = 0; y < size.Y; y++)
                    for (int x = 0; x < size.X; x++)
                    {
                        var local = new Vector3I(x, y, z);
                        int src = source.ComputeLinear(ref local), dst = old.ComputeLinear(ref local);
                        byte content = (dataToWrite & MyStorageDataTypeFlags.Content) != 0 ? source.Content(src) : old.Content(dst);
                        byte material = (dataToWrite & MyStorageDataTypeFlags.Material) != 0 ? source.Material(src) : old.Material(dst);
                        m_written[voxelRangeMin + local] = (ushort)(content | material << 8);
                    }
        }

        // The voxels written, saved to a file (each one's coordinates, content and material) and read back over the storage.
        internal void Save(string path)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
                foreach (var voxel in m_written)
                {
                    writer.Write(voxel.Key.X);
                    writer.Write(voxel.Key.Y);
                    writer.Write(voxel.Key.Z);
                    writer.Write(voxel.Value);
                }
        }

        internal void Load(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                    m_written[new Vector3I(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32())] = reader.ReadUInt16();
        }

        public MyVoxelMaterialDefinition GetMaterialAt(ref Vector3D localCoords)
        {
            var voxel = new Vector3I((int)Math.Floor(localCoords.X), (int)Math.Floor(localCoords.Y), (int)Math.Floor(localCoords.Z));
            var data = new MyStorageData();
            ReadRange(data, MyStorageDataTypeFlags.Material, 0, ref voxel, ref voxel);
            return MyVoxelMaterialDefinition.Get(data.Material(0));
        }

        public bool IsRangeModified(ref BoundingBoxI box)
        {
            foreach (var voxel in m_written.Keys)
                if (box.Contains(voxel))
                    return true;
            return false;
        }

        /// <summary>
        /// This stub ignores lod and tests the box only against the storage's bounds from zero to
        /// Size, whereas the engine also weighs the voxel content, so an empty region inside the
        /// bounds is not reported as disjoint here.
        /// </summary>
        public ContainmentType Intersect(ref BoundingBoxI box, int lod)
        {
            return new BoundingBoxI(Vector3I.Zero, Size).Contains(box);
        }

        /// <summary>
        /// Always null in this stub, where the engine's storage gives the geometry built from its
        /// voxels.
        /// </summary>
        public MyVoxelGeometry GetGeometry() => null;
    }

    public class MyVoxelGeometry
    {
        public Vector3I CellsCount;

        public bool Intersect(ref Line line, out MyIntersectionResultLineTriangle result)
        {
            // This stub never reports a hit: result stays default and the call returns false,
            // where the engine tests the line against the voxel surface's triangles.
            result = default;
            return false;
        }
    }

    public class MyPlanetShapeProvider
    {
        public float Radius;
        public MyHeightCubemap Heightmap;

        public unsafe void GetBounds(Vector3D* localPoints, int pointCount, out float minHeight, out float maxHeight)
        {
            // The points are ignored and both heights are the radius, where the engine samples the
            // heightmap over the points to find the lowest and highest surface.
            minHeight = maxHeight = Radius;
        }

        public float GetValueForPositionCacheless(int face, ref Vector2 texcoord, out Vector3 localNormal)
        {
            // Face and texcoord are ignored here: the height is always 0 and the normal always Up,
            // where the engine reads them from the heightmap.
            localNormal = Vector3.Up;
            return 0f;
        }

        public float AltitudeToRatio(float altitude) => Radius > 0 ? altitude / Radius : 0f;
    }

    public class MyPlanetMaterialProvider
    {
        public MyCubemap[] Maps = new MyCubemap[2];

        internal MyPlanet Planet;

        public OreDepositScanner GetScanner() => new OreDepositScanner { Provider = this };

        // The material of a voxel: the generator's layer holding its depth below the surface (index 0 without layers).
        internal byte GetMaterial(float depth)
        {
            var layers = Planet?.Generator?.Layers;
            if (layers == null || layers.Count == 0)
                return 0;
            foreach (var layer in layers)
                if (depth < layer.Value)
                    return VRage.Game.MyDefinitionManager.Get<MyVoxelMaterialDefinition>(layer.Key).Index;
            return VRage.Game.MyDefinitionManager.Get<MyVoxelMaterialDefinition>(layers[layers.Count - 1].Key).Index;
        }

        public class OreDepositScanner
        {
            internal MyPlanetMaterialProvider Provider;

            // Each material layer below the point (planet-local, from its centre) is a deposit: its part under the point, as wide as the range.
            public IEnumerable<OreDeposit> GetOreDepositsInRange(Vector3 localPosition, int range)
            {
                var planet = Provider.Planet;
                var layers = planet?.Generator?.Layers;
                if (layers == null || localPosition == Vector3.Zero)
                    yield break;
                var up = Vector3.Normalize(localPosition);
                float top = 0, half = Math.Max(range, 1) / 2f;
                var center = planet.Storage.Size / 2;
                foreach (var layer in layers)
                {
                    var mid = (Vector3)center + up * (planet.AverageRadius - (top + layer.Value) / 2f);
                    var extent = new Vector3(half, half, half);
                    var bounds = new BoundingBoxI(new Vector3I(mid - extent), new Vector3I(mid + extent) + 1);
                    top = layer.Value;
                    if (Vector3.Distance(mid, (Vector3)center + localPosition) <= range + half)
                        yield return new OreDeposit { Material = VRage.Game.MyDefinitionManager.Get<MyVoxelMaterialDefinition>(layer.Key), StorageBounds = bounds };
                }
            }
        }

        public struct OreDeposit
        {
            public MyVoxelMaterialDefinition Material;
            public BoundingBoxI StorageBounds;
        }
    }

    public class MyPlanetStorageProvider
    {
        public readonly MyPlanetShapeProvider Shape = new MyPlanetShapeProvider();
        public readonly MyPlanetMaterialProvider Material = new MyPlanetMaterialProvider();

        public MyPlanetStorageProvider(MyPlanet planet) { Material.Planet = planet; }

        public void ReadRange(MyStorageData target, MyStorageDataTypeFlags dataType, ref Vector3I writeOffset, int lodIndex, ref Vector3I minInLod, ref Vector3I maxInLod)
        {
            var size = maxInLod - minInLod + 1;
            for (int z = 0; z < size.Z; z++)
                for (int y = 0; y < size.Y; y++)
                    for (int x = 0; x < size.X; x++)
                    {
                        var p = writeOffset + new Vector3I(x, y, z);
                        int index = target.ComputeLinear(ref p);
                        ReadVoxel(minInLod + new Vector3I(x, y, z), out var content, out var material);
                        if ((dataType & MyStorageDataTypeFlags.Content) != 0)
                            target.Content(index, content);
                        if ((dataType & MyStorageDataTypeFlags.Material) != 0)
                            target.Material(index, material);
                    }
        }

        // A voxel is full below the surface (the shape's radius from the storage's centre), empty above, partly full within one voxel of it.
        internal void ReadVoxel(Vector3I voxel, out byte content, out byte material)
        {
            var storage = Material.Planet?.Storage;
            // The surface here is a plain sphere of Shape.Radius; Shape.Heightmap is never read,
            // unlike the engine, whose planet surface follows its heightmap.
            var depth = storage == null ? -1f : Shape.Radius - ((Vector3)(voxel - storage.Size / 2)).Length();
            content = (byte)(MathHelper.Clamp(depth + 0.5f, 0f, 1f) * 255);
            material = Material.GetMaterial(depth);
        }
    }

    public class MyPlanetStorage : MyStorageBase
    {
        private readonly MyPlanetStorageProvider m_provider;

        public MyPlanetStorage(MyPlanetStorageProvider provider, Vector3I size) : base(size) { m_provider = provider; }

        protected override void ReadOriginal(Vector3I voxel, out byte content, out byte material) => m_provider.ReadVoxel(voxel, out content, out material);
    }

    public class MyVoxelStorage : MyStorageBase
    {
        public MyVoxelStorage(Vector3I size) : base(size) { }

        public bool NeedToCheckContact;
    }

    public static class MyVoxelManipulator
    {
        public struct ChunkData
        {
            public MyVoxelBase Target;
        }

        /// <summary>
        /// Does nothing in this stub, so no render or physics update follows a voxel change as it
        /// does in the engine.
        /// </summary>
        public static void NotifyVoxelChanged(MyStorageDataTypeFlags changedData, MyVoxelBase voxelMap, MyShape shape)
        {
        }
    }

    public static class MyCubemapHelpers
    {
        public static void CalculateSampleTexcoord(ref Vector3 localPos, out int face, out Vector2 texCoord)
        {
            Sandbox.Game.Entities.Planet.MyEnvironmentCubemapHelper.ProjectToCube(ref localPos, out face, out texCoord);
            texCoord = (texCoord + 1f) * 0.5f;
        }
    }
}
