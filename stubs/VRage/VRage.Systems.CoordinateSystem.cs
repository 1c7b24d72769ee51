// Stand-in for the engine's VRage.Systems.CoordinateSystem: local coordinate systems kept by id; alignment and snapping by plain matrix math.
using System;
using System.Collections.Generic;
using VRage.Components.Entity.CubeGrid;
using VRage.Game.Entity;
using VRageMath;

namespace VRage.Systems.CoordinateSystem
{
    public class MyLocalCoordSys
    {
        public long Id { get; }
        public MyTransformD Origin { get; }
        public float Size { get; }

        public MyLocalCoordSys(long id, MyTransformD origin, float size)
        {
            Id = id;
            Origin = origin;
            Size = size;
        }
    }

    public class MyCoordinateSystem
    {
        public const long UNASSIGNED = 0;

        public struct CoordSystemData
        {
            public long Id;
            public MyTransformD SnappedTransform;
        }

        public static MyCoordinateSystem Static { get; } = new MyCoordinateSystem();

        private readonly Dictionary<long, MyLocalCoordSys> m_systems = new Dictionary<long, MyLocalCoordSys>();
        private long m_lastId;

        public MyLocalCoordSys CreateCoordSys(MyTransformD origin, float size, long id = 0, bool sync = false)
        {
            if (id == 0)
                id = ++m_lastId;
            else
                m_lastId = Math.Max(m_lastId, id);
            var system = new MyLocalCoordSys(id, origin, size);
            m_systems[id] = system;
            return system;
        }

        // A world that unloads takes its coordinate systems with it.
        internal void Clear()
        {
            m_systems.Clear();
            m_lastId = 0;
        }

        public MyLocalCoordSys GetCoordSysById(long id) => m_systems.TryGetValue(id, out var system) ? system : null;

        /// <summary>
        /// The position argument is ignored in this stub, so any stored system makes this true; the
        /// engine instead returns true only when the position lies within the range of some
        /// system's origin.
        /// </summary>
        public bool IsAnyLocalCoordSysExist(ref Vector3D worldPos) => m_systems.Count > 0;

        public void RegisterCubeGrid(MyEntity grid, long coordSysId) => grid.Get<MyGridDataComponent>()?.SetCoordSystem(coordSysId);

        public bool IsTransformAlignedToLCS(ref MatrixD transform, float size, MyLocalCoordSys coordSys, bool checkPosition)
            => coordSys != null && IsAligned(transform, coordSys.Origin.TransformMatrix, checkPosition ? size : 0);

        public bool IsTransformAlignedToAnyLCS(ref MatrixD transform, double size, ref long coordSysId)
            => FindAligned(transform, size, ref coordSysId);

        public bool IsTransformAlignedToAnyLCS(ref MatrixD transform, float size, out long coordSysId)
        {
            coordSysId = UNASSIGNED;
            return FindAligned(transform, size, ref coordSysId);
        }

        public bool IsTransformsAligned(MatrixD first, MatrixD second, float size = 0) => IsAligned(first, second, size);

        public CoordSystemData SnapWorldPosToClosestGrid(ref Vector3D worldPos, double size, long skipCoordId = UNASSIGNED)
        {
            MyLocalCoordSys closest = null;
            double best = double.MaxValue;
            foreach (var system in m_systems.Values)
            {
                double distance = Vector3D.DistanceSquared(system.Origin.Position, worldPos);
                if (system.Id != skipCoordId && distance < best)
                {
                    best = distance;
                    closest = system;
                }
            }
            closest ??= GetCoordSysById(skipCoordId);
            if (closest == null)
                return new CoordSystemData { SnappedTransform = new MyTransformD(worldPos, Quaternion.Identity) };
            MatrixD origin = closest.Origin.TransformMatrix;
            Vector3D local = Vector3D.Transform(worldPos, MatrixD.Invert(origin));
            // A system's origin is a cell corner of its lattice; the point snaps to the centre of the cell that holds it.
            if (size > 0)
                local = (Vector3D.Floor(local / size) + 0.5) * size;
            return new CoordSystemData { Id = closest.Id, SnappedTransform = new MyTransformD(Vector3D.Transform(local, origin), closest.Origin.Rotation) };
        }

        private bool FindAligned(MatrixD transform, double size, ref long coordSysId)
        {
            foreach (var system in m_systems.Values)
            {
                if (IsAligned(transform, system.Origin.TransformMatrix, size))
                {
                    coordSysId = system.Id;
                    return true;
                }
            }
            return false;
        }

        private static bool IsAligned(MatrixD first, MatrixD second, double size)
        {
            const double epsilon = 1e-3;
            foreach (var axis in new[] { first.Forward, first.Up, first.Right })
            {
                if (Math.Abs(Math.Abs(Vector3D.Dot(axis, second.Forward)) - 1) > epsilon
                    && Math.Abs(Math.Abs(Vector3D.Dot(axis, second.Up)) - 1) > epsilon
                    && Math.Abs(Math.Abs(Vector3D.Dot(axis, second.Right)) - 1) > epsilon)
                    return false;
            }
            if (size <= 0)
                return true;
            Vector3D offset = Vector3D.Transform(first.Translation, MatrixD.Invert(second)) / size;
            return (offset - Vector3D.Round(offset)).LengthSquared() < epsilon;
        }
    }
}
