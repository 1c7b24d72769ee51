/*
 * The constructor builds a breadth-first list of the blocks reached from a hit sphere and sorts
 * it. TryGetNextFracture then hands the blocks out one at a time, nearest first, and Dispose
 * empties the list.
 */
using System;
using System.Collections.Generic;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRageMath;

namespace Medieval.Entities.Components.Grid.Destruction
{
    /// <summary>
    /// The blocks a hit reaches, nearest first: those in the hit sphere and, through the grid's
    /// connections, the blocks joined to them, each with its distance from the impact.
    /// </summary>
    public class MyGridDestructionFractureQueue : IDisposable
    {
        public struct FracturedPieceNode
        {
            public MyBlock Block;
            public int FpIndex;
            public float DistanceFromImpact;
        }

        private readonly List<FracturedPieceNode> m_nodes = new List<FracturedPieceNode>();
        /// <summary>
        /// Index of the next node to hand out. It only moves forward, so each node is returned
        /// once.
        /// </summary>
        private int m_next;

        public MyGridDestructionFractureQueue(BoundingSphereD impact, MyGridDataComponent gridData, MyGridConnectivityComponent connectivity, bool nonWeaponDamage)
        {
            var seeds = new List<MyBlock>();
            gridData.GetBlocksInSphere(impact, seeds);
            // Seed blocks are marked visited up front, so a connection that leads back to another
            // seed does not queue it a second time.
            var visited = new HashSet<MyBlock>(seeds);
            var open = new Queue<MyBlock>(seeds);
            while (open.Count > 0)
            {
                var block = open.Dequeue();
                // The distance runs from the block's origin to the sphere's surface and is clamped
                // at zero. For example, a block 7 m from the centre of a 5 m sphere gets 2, and a
                // block inside the sphere gets 0.
                var distance = Math.Max(0, Vector3D.Distance(gridData.GetBlockWorldMatrix(block).Translation, impact.Center) - impact.Radius);
                m_nodes.Add(new FracturedPieceNode { Block = block, DistanceFromImpact = (float)distance });
                // Without connectivity, only the blocks inside the sphere are listed.
                if (connectivity == null)
                    continue;
                foreach (var connection in connectivity.GetBlockAdjacency(block).Connections)
                    if (visited.Add(connection.Adjacency.Self))
                        open.Enqueue(connection.Adjacency.Self);
            }
            // List.Sort is not stable, so blocks at equal distance can come out in any order.
            m_nodes.Sort((a, b) => a.DistanceFromImpact.CompareTo(b.DistanceFromImpact));
        }

        public bool TryGetNextFracture(out FracturedPieceNode node)
        {
            if (m_next < m_nodes.Count)
            {
                node = m_nodes[m_next++];
                return true;
            }
            node = default;
            return false;
        }

        public void Dispose() => m_nodes.Clear();
    }
}
