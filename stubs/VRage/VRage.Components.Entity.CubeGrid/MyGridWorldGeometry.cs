// Stand-in for the engine's VRage.Components.Entity.CubeGrid: grid cells (from the grid's origin corner) placed in the world by a grid's cell size and world matrix (real math).
using System;
using System.Collections.Generic;
using VRage.Game.Components;
using VRageMath;

namespace VRage.Components.Entity.CubeGrid
{
    public struct MyGridWorldGeometry
    {
        private readonly float m_size;
        private readonly Vector3I m_min;
        private readonly Vector3I m_max;
        private readonly MatrixD m_world;

        public MyGridWorldGeometry(float size, Vector3I min, Vector3I max, MyPositionComponentBase position)
        {
            m_size = size;
            m_min = min;
            m_max = max;
            m_world = position?.WorldMatrix ?? MatrixD.Identity;
        }

        public Vector3D BlockPosition(Vector3I cell) => Vector3D.Transform(((Vector3D)cell + 0.5) * m_size, m_world);

        public Vector3I GridPosition(Vector3D worldPosition) => Vector3I.Floor(Vector3D.Transform(worldPosition, MatrixD.Invert(m_world)) / m_size);

        public MatrixD BlockWorldTransform(Vector3I cell, MyBlockOrientation orientation)
        {
            orientation.GetMatrix(out Matrix rotation);
            MatrixD local = rotation;
            local.Translation = ((Vector3D)cell + 0.5) * m_size;
            return local * m_world;
        }

        public OrientedBoundingBoxD CalculateBounds(Vector3I min, Vector3I max)
            => new OrientedBoundingBoxD(new BoundingBoxD((Vector3D)min * m_size, ((Vector3D)max + 1) * m_size), m_world);

        public IEnumerable<Vector3I> RaycastBlocks(Vector3D from, Vector3D to)
        {
            var start = GridPosition(from);
            var end = GridPosition(to);
            int steps = Math.Max(Math.Abs(end.X - start.X), Math.Max(Math.Abs(end.Y - start.Y), Math.Abs(end.Z - start.Z)));
            var seen = new HashSet<Vector3I>();
            for (int i = 0; i <= steps; i++)
            {
                double t = steps == 0 ? 0 : (double)i / steps;
                var cell = Vector3I.Round(Vector3D.Lerp(start, end, t));
                if (cell.X < m_min.X || cell.Y < m_min.Y || cell.Z < m_min.Z || cell.X > m_max.X || cell.Y > m_max.Y || cell.Z > m_max.Z)
                    continue;
                if (seen.Add(cell))
                    yield return cell;
            }
        }
    }
}
