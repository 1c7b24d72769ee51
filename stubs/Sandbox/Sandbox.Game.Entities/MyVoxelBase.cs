// Stand-in for the engine's Sandbox.Game.Entities: voxel maps and planets, entities over a voxel storage that keeps what is written (a planet with a static body); a line meets a voxel map where its storage's content (weighed between voxels) is over half full.
using System;
using System.Collections.Generic;
using Sandbox.Engine.Voxels;
using Sandbox.Game.Entities.Planet;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Game.Entities
{
    public abstract class MyVoxelBase : MyEntity
    {
        private MyStorageBase m_storage;
        private MyVoxelBase m_rootVoxel;

        public MyStorageBase Storage
        {
            get => m_storage;
            set
            {
                m_storage = value;
                Size = value?.Size ?? Vector3I.Zero;
            }
        }

        public MyVoxelBase RootVoxel
        {
            get => m_rootVoxel ?? this;
            set => m_rootVoxel = value;
        }

        public Vector3I Size { get; private set; }
        public Vector3I StorageMin;
        public string StorageName;
        public Vector3 SizeInMetres => new Vector3(Size.X, Size.Y, Size.Z);
        public Vector3 SizeInMetresHalf => SizeInMetres / 2f;
        public Vector3D PositionLeftBottomCorner => WorldMatrix.Translation - (Vector3D)SizeInMetresHalf;

        public virtual void Init(string storageName, MyStorageBase storage, Vector3D positionMinCorner)
        {
            StorageName = storageName;
            Storage = storage;
            var matrix = MatrixD.CreateTranslation(positionMinCorner + (Vector3D)SizeInMetresHalf);
            WorldMatrix = matrix;
            PositionComp.LocalAABB = new BoundingBox(-SizeInMetresHalf, SizeInMetresHalf);
            // Voxel maps are saved in the session's sector, not in the world's persistence chunks.
            Save = false;
        }

        // The first point along the line where its storage's content, read between the voxels around it, is more than half full
        // (found in quarter-metre steps, then narrowed to a thousandth of a step).
        public bool GetIntersectionWithLine(ref LineD line, ref Vector3D? result, bool ignoreMaterials = false) => FindAlongLine(ref line, ref result, true);

        // Where the line crosses the surface: into the content from outside, or out of it when the line starts inside.
        internal bool GetSurfaceCrossing(ref LineD line, ref Vector3D? result)
        {
            result = null;
            return Storage != null && FindAlongLine(ref line, ref result, !IsFull(new VRage.Voxels.MyStorageData(), line.From));
        }

        // The first point along the line whose content is full, or (full false) not full.
        private bool FindAlongLine(ref LineD line, ref Vector3D? result, bool full)
        {
            result = null;
            if (Storage == null)
                return false;
            var data = new VRage.Voxels.MyStorageData();
            for (double distance = 0, last = 0; distance <= line.Length + 0.25; last = distance, distance += 0.25)
            {
                if (IsFull(data, line.From + line.Direction * Math.Min(distance, line.Length)) != full)
                    continue;
                double inside = Math.Min(distance, line.Length), outside = Math.Min(last, inside);
                for (int i = 0; i < 10 && distance > 0; i++)
                {
                    var middle = (inside + outside) / 2;
                    if (IsFull(data, line.From + line.Direction * middle) == full)
                        inside = middle;
                    else
                        outside = middle;
                }
                result = line.From + line.Direction * inside;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The normal given is the reverse of the line's direction, not the surface's; the engine's
        /// voxel intersection reports the surface normal at the hit.
        /// </summary>
        public override bool GetIntersectionWithLine(ref LineD line, ref VRage.Game.Models.MyIntersectionResultLineTriangleEx? result, VRage.Game.Models.IntersectionFlags flags = VRage.Game.Models.IntersectionFlags.ALL_TRIANGLES)
        {
            Vector3D? point = null;
            result = GetIntersectionWithLine(ref line, ref point) ? new VRage.Game.Models.MyIntersectionResultLineTriangleEx { Entity = this, IntersectionPointInWorldSpace = point.Value, NormalInWorldSpace = -(Vector3)line.Direction, InputLineInObjectSpace = line } : null;
            return result.HasValue;
        }

        // The content at a point, weighed from the eight voxels around it, is over half full.
        private bool IsFull(VRage.Voxels.MyStorageData data, Vector3D point)
        {
            var local = Vector3D.Transform(point, PositionComp.WorldMatrixInvScaled) + SizeInMetresHalf;
            var min = new Vector3I((int)Math.Floor(local.X), (int)Math.Floor(local.Y), (int)Math.Floor(local.Z)) + StorageMin;
            var max = min + 1;
            if (!new BoundingBoxI(Vector3I.Zero, Storage.Size - 1).Contains(min) || !new BoundingBoxI(Vector3I.Zero, Storage.Size - 1).Contains(max))
                return false;
            Storage.ReadRange(data, VRage.Voxels.MyStorageDataTypeFlags.Content, 0, ref min, ref max);
            var f = local - Vector3D.Floor(local);
            double content = 0;
            for (int z = 0; z < 2; z++)
                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 2; x++)
                    {
                        var p = new Vector3I(x, y, z);
                        content += data.Content(data.ComputeLinear(ref p)) * (x == 0 ? 1 - f.X : f.X) * (y == 0 ? 1 - f.Y : f.Y) * (z == 0 ? 1 - f.Z : f.Z);
                    }
            return content > VRage.Voxels.MyStorageData.IsoLevel;
        }

        public int CountCornersInside(ref MatrixD aabbWorldTransform, ref BoundingBoxD aabb)
        {
            int count = 0;
            foreach (var corner in aabb.GetCorners())
                if (IsInside(Vector3D.Transform(corner, aabbWorldTransform)))
                    count++;
            return count;
        }

        public bool IsAnyAabbCornerInside(ref MatrixD aabbWorldTransform, BoundingBoxD aabb)
        {
            var corners = aabb.GetCorners();
            foreach (var corner in corners)
                if (IsInside(Vector3D.Transform(corner, aabbWorldTransform)))
                    return true;
            return false;
        }

        public bool AreAllAabbCornersInside(ref MatrixD aabbWorldTransform, BoundingBoxD aabb)
        {
            var corners = aabb.GetCorners();
            foreach (var corner in corners)
                if (!IsInside(Vector3D.Transform(corner, aabbWorldTransform)))
                    return false;
            return true;
        }

        /// <summary>
        /// Inside here means inside the map's box (a planet overrides it with a sphere), whatever
        /// the storage holds, so the corner checks above ignore the voxel content that the engine's
        /// checks read.
        /// </summary>
        protected virtual bool IsInside(Vector3D worldPoint)
        {
            var local = worldPoint - PositionLeftBottomCorner;
            return new BoundingBoxD(Vector3D.Zero, SizeInMetres).Contains(local) != ContainmentType.Disjoint;
        }
    }

    public class MyVoxelMap : MyVoxelBase
    {
    }

    public struct MyAtmosphereSettings
    {
        public Vector3 RayleighScattering;
        public float MieScattering;
        public Vector3 MieColorScattering;
        public float RayleighHeight;
        public float MieHeight;
        public float RayleighHeightSpace;
        public float RayleighTransitionModifier;
        public float MieG;
        public float Intensity;
        public float FogIntensity;
        public float SeaLevelModifier;
        public float AtmosphereTopModifier;
        public float Scale;
        public Vector3 SunColorLinear;
        public Vector3 SunSpecularColorLinear;
    }

    public class MyPlanet : MyVoxelBase
    {
        public MyPlanet()
        {
            Provider = new MyPlanetStorageProvider(this);
            MyPlanets.Register(this);
        }

        public readonly MyPlanetStorageProvider Provider;
        public Sandbox.Definitions.MyPlanetGeneratorDefinition Generator;
        public MyAtmosphereSettings AtmosphereSettings;
        public float MinimumRadius;
        public float AverageRadius;
        public float MaximumRadius;

        public void InitPlanet(string storageName, Vector3D positionMinCorner, float averageRadius, float minimumRadius, float maximumRadius)
        {
            AverageRadius = averageRadius;
            MinimumRadius = minimumRadius;
            MaximumRadius = maximumRadius;
            Provider.Shape.Radius = averageRadius;
            int size = (int)Math.Ceiling(maximumRadius) * 2;
            Init(storageName, new MyPlanetStorage(Provider, new Vector3I(size, size, size)), positionMinCorner);
            Physics = new Sandbox.Engine.Physics.MyPhysicsBody(this, VRage.Components.Physics.RigidBodyFlag.RBF_STATIC);
        }

        /// <summary>
        /// The surface is taken as a sphere of the average radius, so terrain height plays no part,
        /// unlike the engine's planet, which follows its generated terrain; a point at the centre
        /// gets the point straight up.
        /// </summary>
        public Vector3D GetClosestSurfacePointLocal(Vector3D localPos)
        {
            if (localPos == Vector3D.Zero)
                localPos = Vector3D.Up;
            return Vector3D.Normalize(localPos) * AverageRadius;
        }

        public Vector3D GetClosestSurfacePointLocal(ref Vector3D localPos) => GetClosestSurfacePointLocal(localPos);

        public Vector3D GetClosestSurfacePointGlobal(ref Vector3D globalPos)
        {
            var center = WorldMatrix.Translation;
            return center + GetClosestSurfacePointLocal(globalPos - center);
        }

        public Vector3D GetClosestSurfacePointGlobal(Vector3D globalPos) => GetClosestSurfacePointGlobal(ref globalPos);

        protected override bool IsInside(Vector3D worldPoint)
        {
            return Vector3D.DistanceSquared(worldPoint, WorldMatrix.Translation) <= (double)AverageRadius * AverageRadius;
        }
    }

    public class MyVoxelMaps
    {
        private readonly List<MyVoxelBase> m_voxelMaps = new List<MyVoxelBase>();

        public void Add(MyVoxelBase voxelMap)
        {
            if (!m_voxelMaps.Contains(voxelMap))
                m_voxelMaps.Add(voxelMap);
        }

        public void RemoveVoxelMap(MyVoxelBase voxelMap) => m_voxelMaps.Remove(voxelMap);

        public List<MyVoxelBase> Instances => m_voxelMaps;

        public MyVoxelBase TryGetVoxelMapByNameStart(string prefix)
        {
            foreach (var voxelMap in m_voxelMaps)
                if (voxelMap.StorageName != null && voxelMap.StorageName.StartsWith(prefix, StringComparison.Ordinal))
                    return voxelMap;
            return null;
        }

        public void Clear() => m_voxelMaps.Clear();
    }

    public static class MyGamePruningStructureSandbox
    {
        /// <summary>
        /// Gives the planet whose centre is nearest, however far away it is, and null only when no
        /// planet is registered; the engine's lookup only considers planets near the position.
        /// </summary>
        public static MyPlanet GetClosestPlanet(Vector3D position)
        {
            MyPlanet closest = null;
            double closestDistance = double.MaxValue;
            foreach (var planet in MyPlanets.GetPlanets())
            {
                double distance = Vector3D.DistanceSquared(planet.WorldMatrix.Translation, position);
                if (distance < closestDistance)
                {
                    closest = planet;
                    closestDistance = distance;
                }
            }
            return closest;
        }

        /// <summary>
        /// Only planets are gathered, each as a sphere of its larger radius; voxel maps that are
        /// not planets are never added, though the engine's query returns them too.
        /// </summary>
        public static void GetAllVoxelMapsInBox(ref BoundingBoxD box, List<MyVoxelBase> result)
        {
            foreach (var planet in MyPlanets.GetPlanets())
            {
                var radius = (double)Math.Max(planet.MaximumRadius, planet.AverageRadius);
                var sphere = new BoundingSphereD(planet.WorldMatrix.Translation, radius);
                if (box.Intersects(sphere))
                    result.Add(planet);
            }
        }
    }
}
