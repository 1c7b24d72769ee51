/*
 * Keeps a graph of landscape stakes joined by ropes and turns small closed rope loops into
 * triangulated, roughly planar regions that callers can query for planes and triangles. Stakes
 * register as vertices in a free-list arena. Adding or removing a connection updates both
 * endpoints' neighbour sets and then runs the cycle logic. That logic finds loops of up to four
 * stakes, splits a loop when a chord is added, and merges or destroys loops when a shared edge is
 * removed. Each cycle gets a fitted normal and a triangulation, and every triangle is registered
 * in an AABB tree that the queries and the preview drawing search. On the server, connection
 * changes are broadcast by entity id, and clients replay them through the same methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Components;
using Medieval.Definitions.Physics;
using ObjectBuilders.Components.Planet;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage.Collections;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Network;
using VRage.Systems;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.Entities.Components.Shovel
{
    [MyDefinitionRequired(typeof(MyLandscapingSystemDefinition))]
    [ReplicatedComponent]
    [MyComponent(typeof(MyObjectBuilder_LandscapingSystem))]
    public partial class MyLandscapingSystem : MyEntityComponent, IMyEventProxy, IMyEventOwner
    {
        /// <summary>
        /// World-space triangle handed out by GetTrianglesInRange. Normal follows the P0, P1, P2
        /// winding through the cross product of the two edges leaving P0, so swapping two points
        /// reverses it.
        /// </summary>
        public struct LevelingTriangle
        {
            public Vector3D P0;
            public Vector3D P1;
            public Vector3D P2;

            public LevelingTriangle(Vector3D p0, Vector3D p1, Vector3D p2)
            {
                P0 = p0;
                P1 = p1;
                P2 = p2;
            }

            public Vector3 Normal
            {
                get { return (Vector3) Vector3D.Normalize(Vector3D.Cross(P1 - P0, P2 - P0)); }
            }
        }

        /// <summary>
        /// One stake in the graph, stored by value in m_vertexArena. Because it is a struct,
        /// mutating calls such as AddConnection only persist when made on the array element itself
        /// (Vertices[i].AddConnection), not on a copied local. The sets are created lazily, so a
        /// copy taken before the first add keeps a null set.
        /// </summary>
        private struct Vertex
        {
            public readonly MyLandscapeStakeComponent Component;
            /// <summary>
            /// Arena indices of directly roped stakes. It is null until the first connection and
            /// becomes null again after RemoveAllConnections.
            /// </summary>
            public HashSet<int> Connections;
            /// <summary>
            /// Ids in m_cycles of every cycle this stake belongs to; null until the first one is
            /// added.
            /// </summary>
            public HashSet<int> Cycles;
            /// <summary>
            /// Read once from the stake entity at construction and readonly afterwards. Every
            /// plane, triangle and preview vertex is built from this stored value.
            /// </summary>
            public readonly Vector3D Position;

            public Vertex(MyLandscapeStakeComponent component)
                : this()
            {
                Component = component;
                Position = Component.Entity.PositionComp.GetPosition();
            }

            public int ConnectionCount
            {
                get
                {
                    if (Connections != null) return Connections.Count;
                    return 0;
                }
            }

            public bool HasConnection(int rightId)
            {
                // Connections can be nulled, if client removed all links due to live update.
                if (Connections == null) return false;
                return Connections.Contains(rightId);
            }

            public void AddConnection(int rightId)
            {
                if (Connections == null) Connections = new HashSet<int>();
                Connections.Add(rightId);
            }

            public void RemoveConnection(int id)
            {
                if (Connections != null) Connections.Remove(id);
            }

            public void AddCycle(int cycleId)
            {
                if (Cycles == null) Cycles = new HashSet<int>();
                Cycles.Add(cycleId);
            }

            public void RemoveCycle(int cycleId)
            {
                if (Cycles == null) return;
                Cycles.Remove(cycleId);
            }
        }

        /// <summary>
        /// Undirected edge key between two arena indices. The constructor stores the larger index
        /// in Left, so Edge(3, 7) and Edge(7, 3) both give Left 7, Right 3 and compare equal. This
        /// lets m_ropeRenderObjects find a rope from either end.
        /// </summary>
        private struct Edge
        {
            public int Left;
            public int Right;

            public bool Equals(Edge other)
            {
                return Left == other.Left && Right == other.Right;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                return obj is Edge && Equals((Edge) obj);
            }

            public override int GetHashCode()
            {
                return Left*397 ^ Right;
            }

            public Edge(int left, int right)
            {
                if (left > right)
                {
                    Left = left;
                    Right = right;
                }
                else
                {
                    Left = right;
                    Right = left;
                }
            }

            /// <summary>
            /// Returns the endpoint that is not vertex. For a vertex that is not on the edge, it
            /// returns Left.
            /// </summary>
            public int Other(int vertex)
            {
                if (Left == vertex) return Right;
                return Left;
            }

            public static bool operator ==(Edge left, Edge right)
            {
                return left.Left == right.Left && left.Right == right.Right;
            }

            public static bool operator !=(Edge left, Edge right)
            {
                return left.Left != right.Left || left.Right != right.Right;
            }

            /// <summary>
            /// Comparer passed to m_ropeRenderObjects. It uses the same two fields and the same
            /// hash as the struct's own Equals.
            /// </summary>
            [DefaultComparer]
            public static readonly IEqualityComparer<Edge> Comparer = new EdgeComparer();

            sealed class EdgeComparer : IEqualityComparer<Edge>
            {
                public bool Equals(Edge left, Edge right)
                {
                    return left.Left == right.Left && left.Right == right.Right;
                }

                public int GetHashCode(Edge obj)
                {
                    return obj.Left*397 ^ obj.Right;
                }
            }
        }

        /// <summary>
        /// A closed loop of stake indices plus its triangulation. Vertices holds the loop in order,
        /// with the last element joined back to the first. Triangulate sizes Triangles to
        /// Vertices.Count - 2, and TriangleCount tells how many slots are filled and registered as
        /// tree proxies.
        /// </summary>
        class Cycle
        {
            /// <summary>
            /// One triangle of a cycle: its plane, three arena indices, and Id, the proxy id in
            /// m_markerPlanes. Id stays -1 until RegisterTriangleProxies assigns it.
            /// </summary>
            public struct Triangle
            {
                public PlaneD Plane;
                public int V0;
                public int V1;
                public int V2;
                public int Id;

                public Triangle(PlaneD plane, int v0, int v1, int v2)
                {
                    Plane = plane;
                    V0 = v0;
                    V1 = v1;
                    V2 = v2;
                    Id = -1;
                }
            }

            public int CycleId;
            public Triangle[] Triangles;
            /// <summary>
            /// Least-squares normal set by FitPlane. It is used for split scoring, preview offsets
            /// and debug labels.
            /// </summary>
            public Vector3D Normal;
            internal int TriangleCount;
            public readonly List<int> Vertices = new List<int>();
            /// <summary>
            /// Set by AddTriangle when any triangle had to be reversed to keep its plane D
            /// non-positive. It reverses the direction of the preview border band.
            /// </summary>
            public bool Flipped = false;

            /// <summary>
            /// True when v0 and v1 are neighbours in the loop, counting the wrap from last to
            /// first. For Vertices [a, b, c, d], ContainsEdge(a, d) is true through the left
            /// neighbour of index 0, while ContainsEdge(a, c) is false.
            /// </summary>
            public bool ContainsEdge(int v0, int v1)
            {
                for (int i = 0; i < Vertices.Count; i++)
                {
                    if (Vertices[i] != v0) continue;
                    // Left
                    var left = (i + Vertices.Count - 1)%Vertices.Count;
                    if (Vertices[left] == v1) return true;

                    // Right
                    var right = (i + 1)%Vertices.Count;
                    if (Vertices[right] == v1) return true;
                }

                return false;
            }

            /// <summary>
            /// Rotates Vertices so that the shared edge lies at the ends: v1 at index 0 and v0
            /// last, the other vertices between them in loop order. If v1 precedes v0, the list is
            /// also reversed.
            /// </summary>
            public void RotateVertices(int v0, int v1)
            {
                // Example: for [0, 2, 3] with v0 = 0 and v1 = 2, v1 follows v0, so index becomes 1
                // and no reversal is needed. The rotation gives [2, 3, 0], with v1 first and v0
                // last.
                int index = 0;
                bool flip = false;
                List<int> vertices = Vertices;
                for (int i = 0; i < vertices.Count; i++)
                {
                    if (vertices[i] != v0)
                    {
                        continue;
                    }

                    // In this case, right neighor will be aligned with mergeVertex1.
                    int right = (i + 1) % vertices.Count;
                    if (vertices[right] == v1)
                    {
                        index = right;
                        break;
                    }

                    // In this case, left neighor will be aligned with mergeVertex1.
                    int left = (i - 1 + vertices.Count) % vertices.Count;
                    if (vertices[left] == v1)
                    {
                        index = i;
                        flip = true;
                    }
                }

                // index will now be 0 and flip will denote if we have to reverse the array contents later.
                vertices.AddRange(vertices.GetRange(0, index));
                // Together with the AddRange above, this rotates the list left by index, so the
                // element at index becomes element 0. With index 0 both calls change nothing.
                vertices.RemoveRange(0, index);

                if (flip)
                {
                    vertices.Reverse();
                }
            }
        }

        /// <summary>
        /// User data stored with each AABB tree proxy. It names the cycle id and the slot in that
        /// cycle's Triangles array, and the comparer hashes both fields.
        /// </summary>
        private struct TriangleReference
        {
            public readonly int CycleId;
            public readonly int TriangleIndex;

            public TriangleReference(int cycleId, int triangleIndex)
            {
                CycleId = cycleId;
                TriangleIndex = triangleIndex;
            }

            [DefaultComparer]
            public static readonly IEqualityComparer<TriangleReference> Comparer =
                new TriangleReferenceComparer();

            private sealed class TriangleReferenceComparer : IEqualityComparer<TriangleReference>
            {
                public bool Equals(TriangleReference x, TriangleReference y)
                {
                    return x.CycleId == y.CycleId && x.TriangleIndex == y.TriangleIndex;
                }

                public int GetHashCode(TriangleReference obj)
                {
                    return obj.CycleId*397 ^ obj.TriangleIndex;
                }
            }
        }

        /// <summary>
        /// Light view over a run of ints given by a pointer and a length. It passes sub-loops
        /// through the triangulation recursion without allocating lists. The indexer checks bounds
        /// through a uint cast, which turns any negative index into a large value that fails the
        /// same check.
        /// </summary>
        private struct sarray
        {
            private readonly unsafe int* m_val;
            private readonly int m_length;

            public unsafe sarray(int* values, int size)
            {
                m_val = values;
                m_length = size;
            }

            public unsafe int this[int index]
            {
                get
                {
                    if ((uint)index >= (uint)m_length) throw new ArgumentOutOfRangeException();
                    return m_val[index];
                }
                set
                {
                    if ((uint)index >= (uint)m_length) throw new ArgumentOutOfRangeException();
                    m_val[index] = value;
                }
            }

            public int Count
            {
                get { return m_length; }
            }

            public static unsafe sarray operator +(sarray array, int offt)
            {
                return new sarray(array.m_val + offt, array.m_length - offt);
            }

            public unsafe sarray this[int start, int length]
            {
                get { return new sarray(m_val + start, length); }
            }

            public unsafe int* Data()
            {
                return m_val;
            }
        }

        /// <summary>
        /// Preview state per cycle. Fade is raised while the cycle is near the tracked target and
        /// lowered every frame. Triangles caches the fill and border vertices and is rebuilt when
        /// TriangleCount no longer matches the cycle.
        /// </summary>
        private struct CycleDrawInfo
        {
            public int Fade;
            public int TriangleCount;
            public bool Inside;
            public List<MyFormatPositionColor> Triangles;
        }

        // Max loop size is defined by the max vertices connected to one node
        // More edges are possible, but a loop imply that each connected node can be triangulated efficiently
        private const int MaxLoopSize = 4;

        /// <summary>
        /// Spatial index of every registered triangle. Each proxy box is the triangle's bounds
        /// inflated by TriangleInflate * 2 and carries a TriangleReference as user data.
        /// </summary>
        private readonly MyDynamicAABBTreeD m_markerPlanes = new MyDynamicAABBTreeD(Vector3D.Zero, 1.0);
        /// <summary>
        /// Stakes keyed by the index Allocate returns, which Add stores in the stake's StakeId.
        /// </summary>
        private readonly MyFreeList<Vertex> m_vertexArena = new MyFreeList<Vertex>();
        /// <summary>
        /// Exposes the arena's backing array directly. Every index held in Connections, Cycles,
        /// cycle loops and triangles indexes into it.
        /// </summary>
        private Vertex[] Vertices { get { return m_vertexArena.GetInternalArray(); } }

        /// <summary>
        /// Cycles keyed by CycleId. The tree queries check for a null slot before using a cycle.
        /// </summary>
        private readonly MyFreeList<Cycle> m_cycles = new MyFreeList<Cycle>();
        /// <summary>
        /// Rope render object id for each connected pair, added in AddConnection and removed
        /// together with the connection.
        /// </summary>
        private readonly Dictionary<Edge, uint> m_ropeRenderObjects = new Dictionary<Edge, uint>(Edge.Comparer);
        private MyLandscapingSystemDefinition m_definition;

        /// <summary>
        /// Fade counters for cycles (keyed by cycle id) and rope highlights (keyed by render object
        /// id). Entries are removed once their counter drops below zero.
        /// </summary>
        private readonly CachingDictionary<int, CycleDrawInfo> m_cyclesToDraw = new CachingDictionary<int, CycleDrawInfo>();
        private readonly CachingDictionary<uint, int> m_ropesToDraw = new CachingDictionary<uint, int>();
        private bool m_enableDraw;
        /// <summary>
        /// Id of the preview mesh. uint.MaxValue means no mesh has been created yet.
        /// </summary>
        uint m_previewRenderId = uint.MaxValue;
        public Medieval.Definitions.Physics.MyRopeConstraintDefinition AllowedRope { get { return m_definition.ValidRope; } }
        /// <summary>
        /// Scratch vertex list, rebuilt each frame by DrawNearbyCycles from every fading cycle and
        /// sent as one preview mesh.
        /// </summary>
        List<MyFormatPositionColor> m_vertices = new List<MyFormatPositionColor>();
        /// <summary>
        /// Targeting component whose detected point picks the highlighted cycle and whose entity
        /// position centres the preview range. It is dropped once its Entity becomes null.
        /// </summary>
        MyTargetingComponentBase m_trackedTarget;
        /// <summary>
        /// Last position of the tracked entity. It is kept after tracking stops, so fading cycles
        /// still get a distance fade.
        /// </summary>
        private Vector3D m_lastCameraPos;
        /// <summary>
        /// Cycle being triangulated. AddTriangle writes into it and CalculateSplit reads its
        /// Normal, so it must be set before TryTriangulate runs.
        /// </summary>
        private Cycle m_workingCycle;

        /// <summary>
        /// Registers a stake as an unconnected vertex and stores the arena key in StakeId, which
        /// every other method uses to find it.
        /// </summary>
        internal void Add(MyLandscapeStakeComponent component)
        {
            var vertex = new Vertex(component);
            component.StakeId = m_vertexArena.Allocate(ref vertex);
        }

        /// <summary>
        /// A negative StakeId marks an unregistered stake, so repeated removal does nothing.
        /// RemoveAllConnections reads this slot's connection set, so it runs before the slot is
        /// freed.
        /// </summary>
        internal void Remove(MyLandscapeStakeComponent component)
        {
            if (component.StakeId < 0) return;

            RemoveAllConnections(component);
            m_vertexArena.Free(component.StakeId);
            component.StakeId = -1;
        }

        /// <summary>
        /// Connections are stored on both endpoints, so checking the left stake's set is enough.
        /// </summary>
        public bool IsConnected(MyLandscapeStakeComponent left, MyLandscapeStakeComponent right)
        {
            int leftIndex = left.StakeId;
            int rightIndex = right.StakeId;
            if (leftIndex < 0 || rightIndex < 0) return false;

            return Vertices[leftIndex].HasConnection(rightIndex);
        }

        /// <summary>
        /// False for an unregistered stake; otherwise true when the stake has at least one rope.
        /// </summary>
        public bool HasConnection(MyLandscapeStakeComponent stake)
        {
            int index = stake.StakeId;
            if (index < 0) return false;

            return Vertices[index].ConnectionCount > 0;
        }

        /// <summary>
        /// Returns false without changing anything when either stake is unregistered, the pair is
        /// already connected, or def is not the definition's ValidRope. Clients replaying the
        /// server event pass AllowedRope, so that last check passes for them.
        /// </summary>
        public bool AddConnection(
            MyLandscapeStakeComponent left,
            MyLandscapeStakeComponent right,
            Medieval.Definitions.Physics.MyRopeConstraintDefinition def)
        {
            int leftIndex = left.StakeId;
            int rightIndex = right.StakeId;
            if (leftIndex < 0 || rightIndex < 0) return false;

            // Check if connection already exists
            if (Vertices[leftIndex].HasConnection(rightIndex)) return false;

            if (def != m_definition.ValidRope) return false;

            // Create connection on both vertices
            Vertices[leftIndex].AddConnection(rightIndex);
            Vertices[rightIndex].AddConnection(leftIndex);
            // Both neighbour sets are updated before CheckEdgeAdd because the cycle search walks
            // Connections. It needs the new edge to close a loop back to its start.
            CheckEdgeAdd(leftIndex, rightIndex);

            // Create visual
            var edge = new Edge(leftIndex, rightIndex);
            // The rope is drawn as a line-based render object between the two attachment points.
            // Its id is keyed by the undirected edge, so removal from either end finds it.
            uint renderObject = MyRenderProxy.CreateLineBasedObject(
                def.ColorMetalTexture,
                def.NormalGlossTexture,
                def.AddMapsTexture);
            MyRenderProxy.UpdateLineBasedObject(
                renderObject,
                left.WorldAttachmentPosition,
                right.WorldAttachmentPosition,
                LineObjectUvLayout.Repeated);
            
            m_ropeRenderObjects.Add(edge, renderObject);
            
            // Only the server broadcasts, and the client handlers return early on the server.
            // Stakes travel by entity id because StakeId is an arena key local to this system.
            if (Sync.IsServer)
            MyMultiplayer.RaiseEvent(this, x => x.AddConnectionClient, left.Entity.EntityId, right.Entity.EntityId);

            return true;
        }

        /// <summary>
        /// Does nothing for unregistered stakes or for a pair that is not connected.
        /// </summary>
        public void RemoveConnection(
            MyLandscapeStakeComponent left,
            MyLandscapeStakeComponent right)
        {
            int leftIndex = left.StakeId;
            int rightIndex = right.StakeId;
            if (leftIndex < 0 || rightIndex < 0) return;
            
            // Check if connection already exists
            if (!Vertices[leftIndex].HasConnection(rightIndex)) return;

            // Remove connection
            Vertices[leftIndex].RemoveConnection(rightIndex);
            Vertices[rightIndex].RemoveConnection(leftIndex);
            // The neighbour sets are cleared first, but cycles still list the removed edge in
            // their loops. That is how CheckEdgeRemove finds the cycles to destroy or merge.
            CheckEdgeRemove(leftIndex, rightIndex);

            // Remove visual
            var edge = new Edge(leftIndex, rightIndex);
            // AddConnection registers a render object for every connected edge, so this lookup
            // expects an entry.
            MyRenderProxy.RemoveRenderObject(m_ropeRenderObjects[edge]);
            m_ropeRenderObjects.Remove(edge);

            if (Sync.IsServer)
                MyMultiplayer.RaiseEvent(this, x => x.RemoveConnectionClient, left.Entity.EntityId, right.Entity.EntityId);
        }

        /// <summary>
        /// Removes every rope of one stake and broadcasts a single RemoveAllClient event rather
        /// than one event per rope.
        /// </summary>
        public void RemoveAllConnections(MyLandscapeStakeComponent stake)
        {
            int index = stake.StakeId;
            if (index < 0) return;

            HashSet<int> connections = Vertices[index].Connections;
            if (connections != null)
            {
                // Only the neighbours' back-links are removed inside the loop. This stake's own
                // set is dropped as a whole afterwards, so it is never modified while being
                // enumerated.
                foreach (int connIndex in connections)
                {
                    Vertices[connIndex].RemoveConnection(index);
                    CheckEdgeRemove(index, connIndex);

                    var edge = new Edge(index, connIndex);
                    MyRenderProxy.RemoveRenderObject(m_ropeRenderObjects[edge]);
                    m_ropeRenderObjects.Remove(edge);
                }
            }

            // Nulling the set leaves the stake registered but unconnected; ConnectionCount and
            // HasConnection treat null as empty.
            Vertices[index].Connections = null;
            if (Sync.IsServer)
                MyMultiplayer.RaiseEvent(this, x => x.RemoveAllClient, stake.Entity.EntityId);
        }

        /// <summary>
        /// Resolves an entity id from a network event to its stake component. Returns false when no
        /// entity has that id or it has no stake component.
        /// </summary>
        private static bool TryGetStake(long targetId, out MyLandscapeStakeComponent attach)
        {
            attach = null;
            MyEntity entity;
            if (!MyEntities.TryGetEntityById(targetId, out entity)) return false;
            return entity.Components.TryGet(out attach);
        }

        #region Multicasts

        /// <summary>
        /// Client side of AddConnection; it returns on the server, which has already applied the
        /// change. If either stake is missing on this client, the event does nothing.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void AddConnectionClient(long stakeAId, long stakeBId)
        {
            if (Sync.IsServer) return;

            MyLandscapeStakeComponent a;
            if (!TryGetStake(stakeAId, out a)) return;
            MyLandscapeStakeComponent b;
            if (!TryGetStake(stakeBId, out b)) return;

            AddConnection(a, b, AllowedRope);
        }

        /// <summary>
        /// Client side of RemoveConnection, with the same server guard and missing-stake behaviour
        /// as AddConnectionClient.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void RemoveConnectionClient(long stakeAId, long stakeBId)
        {
            if (Sync.IsServer) return;

            MyLandscapeStakeComponent a;
            if (!TryGetStake(stakeAId, out a)) return;
            MyLandscapeStakeComponent b;
            if (!TryGetStake(stakeBId, out b)) return;

            RemoveConnection(a, b);
        }

        /// <summary>
        /// Client side of RemoveAllConnections; it does nothing on the server or when the stake
        /// cannot be found.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void RemoveAllClient(long stakeId)
        {
            if (Sync.IsServer) return;

            MyLandscapeStakeComponent a;
            if (!TryGetStake(stakeId, out a)) return;

            RemoveAllConnections(a);
        }

        #endregion

        #region Queries

        /// <summary>
        /// Narrows the chosen triangle's double-precision plane to a single-precision Plane.
        /// Returns null when no triangle is near enough.
        /// </summary>
        public Plane? FindBestPlane(Vector3D position)
        {
            TriangleReference? bestTriangle = FindBestTriangle(position);
            if (bestTriangle == null) return null;

            var tri = m_cycles[bestTriangle.Value.CycleId].Triangles[bestTriangle.Value.TriangleIndex];
            return new Plane((Vector3)tri.Plane.Normal, (float) tri.Plane.D);
        }

        /// <summary>
        /// Casts a ray along the direction from the position to this entity, treating that as
        /// gravity toward a planet centre, through each triangle whose proxy box contains the
        /// point. A triangle containing the hit is preferred over any nearby one. Otherwise the
        /// closest edge within the padding wins, and 0.25 is used when no definition is present.
        /// </summary>
        private TriangleReference? FindBestTriangle(Vector3D position)
        {
            List<TriangleReference> sampleBuffer;
            // Direction from the queried point toward this system's entity. DistanceToTriangle
            // casts along it onto each candidate plane.
            Vector3D gravity = Vector3D.Normalize(Entity.PositionComp.GetPosition() - position);
            // The list comes from a pool and goes back when the using block ends, including on the
            // early returns inside it.
            using (PoolManager.Get(out sampleBuffer))
            {
                if (sampleBuffer == null)
                {
                    MyLog.Default.Error("MyLandscapingSystem.FindBestTriangle: PoolManager did not produce a list!");
                    return null;
                }

                // A zero-size box at the point only hits proxies whose inflated bounds contain it.
                // This is what lets points just outside a triangle still find it.
                var query = new BoundingBoxD(position, position);
                m_markerPlanes.OverlapAllBoundingBox(ref query, sampleBuffer);
                if (sampleBuffer.Count == 0) return null;

                int bestIndex = -1;
                float bestDistance = float.PositiveInfinity;
                bool foundInside = false;
                float padding = 0.25f;
                if (m_definition != null) padding = m_definition.TrianglePadding;

                for (int index = 0; index < sampleBuffer.Count; index++)
                {
                    Cycle cycle = m_cycles[sampleBuffer[index].CycleId];
                    if (cycle.Triangles == null)
                    {
                        continue;
                    }
                    var sampled = cycle.Triangles[sampleBuffer[index].TriangleIndex];
                    bool inside;
                    float distance = DistanceToTriangle(ref sampled, ref gravity, position, out inside);

                    // We are outside and further away than padding
                    if (!inside && distance > padding) continue;

                    // Once a containing triangle is found, outside ones are ignored. The first
                    // containing triangle resets the best distance. After that, containing
                    // triangles compete on distance to their plane, and outside triangles compete
                    // on distance past their edge.
                    if (foundInside && !inside) continue;
                    if (!foundInside && inside)
                    {
                        bestIndex = index;
                        bestDistance = distance;
                        foundInside = true;
                    }
                    else if (distance < bestDistance)
                    {
                        bestIndex = index;
                        bestDistance = distance;
                    }
                }

                // The returned reference is the cycle id and triangle index stored as the proxy's
                // user data.
                if (bestIndex >= 0) return sampleBuffer[bestIndex];
            }

            return null;
        }

        /// <summary>
        /// Appends one LevelingTriangle per triangle proxy that overlaps a cube of half-size range
        /// around position, using stored stake positions. outTriangles is not cleared first.
        /// </summary>
        public void GetTrianglesInRange(Vector3D position, float range, List<LevelingTriangle> outTriangles)
        {
            var box = new BoundingBoxD(position - range, position + range);
            m_markerPlanes.Query(x =>
            {
                TriangleReference reference = m_markerPlanes.GetUserData<TriangleReference>(x);
                Cycle cycle = m_cycles[reference.CycleId];
                // Returning true keeps the tree query running; references whose cycle slot is null
                // are skipped.
                if (cycle == null) return true;

                Cycle.Triangle triangle = cycle.Triangles[reference.TriangleIndex];
                Vector3D v0 = Vertices[triangle.V0].Position;
                Vector3D v1 = Vertices[triangle.V1].Position;
                Vector3D v2 = Vertices[triangle.V2].Position;
                if (cycle.Flipped)
                    outTriangles.Add(new LevelingTriangle(v0, v1, v2));
                else
                    outTriangles.Add(new LevelingTriangle(v0, v1, v2));

                return true;
            }, ref box);
        }


        /// <summary>
        /// Projects position onto the triangle's plane along gravity and measures the hit against
        /// the three edges. When the hit lies inside all edges, inside is set and the result is the
        /// distance along the ray. Otherwise the result is the largest edge distance, i.e. how far
        /// the hit lies beyond the most-violated edge.
        /// </summary>
        private float DistanceToTriangle(
            ref Cycle.Triangle tri,
            ref Vector3D gravity, Vector3D position, out bool inside)
        {
            inside = false;

            // Check if player position 'reaches' the plane 
            var ray = new RayD(position, gravity);
            double? distanceToPlane = ray.Intersects(tri.Plane);
            // With no intersection, for example a ray parallel to the plane, the triangle counts
            // as infinitely far. It then never beats another triangle or passes the padding test.
            if (distanceToPlane == null) return float.PositiveInfinity;
            position = ray.Evaluate(distanceToPlane.Value);

            float distanceToEdge0 = DistanceToEdge(tri.V0, tri.V1, ref tri.Plane.Normal, ref position);
            float distanceToEdge1 = DistanceToEdge(tri.V1, tri.V2, ref tri.Plane.Normal, ref position);
            float distanceToEdge2 = DistanceToEdge(tri.V2, tri.V0, ref tri.Plane.Normal, ref position);
            // Example: triangle (0,0,0), (1,0,0), (0,1,0) with normal +Z and hit point (0.2, -0.5,
            // 0). The first edge gives 0.5 and the other two are negative, so the result is 0.5
            // and inside stays false.
            float distanceToAnyEdge = Math.Max(Math.Max(distanceToEdge0, distanceToEdge1), distanceToEdge2);

            if (distanceToAnyEdge > 0) return distanceToAnyEdge;
            inside = true;
            return (float)Math.Abs(distanceToPlane.Value);
        }

        /// <summary>
        /// Signed distance from point to the line through the two stakes, measured in the plane
        /// with normal up. It is positive on the side given by the edge direction crossed with up,
        /// which is outside for a triangle wound counterclockwise around up.
        /// </summary>
        private float DistanceToEdge(int i0, int i1, ref Vector3D up, ref Vector3D point)
        {
            Vector3D v0 = Vertices[i0].Position;
            Vector3D right = Vector3D.Normalize(Vertices[i1].Position - v0);
            Vector3D outQ0 = Vector3D.Cross(right, up);
            return (float) Vector3D.Dot(point - v0, outQ0);
        }

        /// <summary>
        /// Returns an empty sequence for unregistered or unconnected stakes. The projection is lazy
        /// and reads the live HashSet, so enumerating it while connections change throws, as for
        /// any HashSet.
        /// </summary>
        public IEnumerable<MyLandscapeStakeComponent> GetConnections(MyLandscapeStakeComponent vertex)
        {
            if (!m_vertexArena.IsValidKey(vertex.StakeId)) return Enumerable.Empty<MyLandscapeStakeComponent>();
            var connections = Vertices[vertex.StakeId].Connections;
            if (connections == null) return Enumerable.Empty<MyLandscapeStakeComponent>();
            return connections.Select(x => Vertices[x].Component);
        }

        /// <summary>
        /// Appends the plane of every triangle whose proxy overlaps the cube around position,
        /// narrowed to single precision. Each triangle has one proxy, so each overlapping triangle
        /// adds its plane once.
        /// </summary>
        public void CollectBoundingPlanes(Vector3D position, float range, List<Plane> boundingPlanes)
        {
            var box = new BoundingBoxD(position - range, position + range);
            var edges = new Dictionary<Edge, int>();
            m_markerPlanes.Query(x =>
            {
                TriangleReference reference = m_markerPlanes.GetUserData<TriangleReference>(x);
                Cycle cycle = m_cycles[reference.CycleId];
                if (cycle == null) return true;

                Cycle.Triangle triangle = cycle.Triangles[reference.TriangleIndex];
                AddEdge(edges, triangle.V0, triangle.V1);
                AddEdge(edges, triangle.V1, triangle.V2);
                AddEdge(edges, triangle.V2, triangle.V0);
                boundingPlanes.Add((Plane)triangle.Plane);
                return true;
            }, ref box);
        }

        /// <summary>
        /// Records the index difference left - right under the undirected edge key, overwriting any
        /// earlier entry.
        /// </summary>
        private void AddEdge(Dictionary<Edge, int> edges, int left, int right)
        {
            int count = left - right;
            var edge = new Edge(left, right);
            if (edges.ContainsKey(edge))
            {
                edges[edge] = 0;
            }
            edges[edge] = count;
        }

        #endregion
        #region Preview

        /// <summary>
        /// Turning drawing on registers Draw as a fixed update. Turning it off only drops the
        /// tracked target; Draw unregisters itself once every fade has run out. The setter does
        /// nothing on a dedicated server.
        /// </summary>
        public bool EnableDraw
        {
            get { return m_enableDraw; }
            set
            {
                if (Sandbox.Engine.Platform.Game.IsDedicated) return;
                if (m_enableDraw == value) return;

                m_enableDraw = value;
                if (value)
                {
                    MyUpdateComponent.Static.AddFixedUpdate(Draw);
                }
                else
                {
                    m_trackedTarget = null;
                }
            }
        }

        /// <summary>
        /// Sets the targeting component used for highlighting. It is cleared again when drawing is
        /// turned off or when its entity goes away.
        /// </summary>
        public void TrackDetector(MyTargetingComponentBase targeting)
        {
            m_trackedTarget = targeting;
        }

        /// <summary>
        /// Ropes are updated before cycles each frame. The update stays registered while any rope
        /// or cycle is still fading or drawing is enabled.
        /// </summary>
        [FixedUpdate(false)]
        private void Draw()
        {
            DrawRopes();
            DrawNearbyCycles();

            // Unregister if nothing left to do
            if (m_cyclesToDraw.Count == 0 && m_ropesToDraw.Count == 0 && !EnableDraw)
            {
                MyUpdateComponent.Static.RemoveFixedUpdate(Draw);
            }
        }

        /// <summary>
        /// Ropes of the cycle under the tracked target's detected point gain 2 in UpdateRope each
        /// frame, and every listed rope loses 1, with a cap of PreviewFadeFrames + 1. Example with
        /// PreviewFadeFrames 10: a selected rope goes 2→1, 3→2 and so on up to 11→10, then holds at
        /// 10, which is full visibility. Once unselected it drops by one per frame and is removed
        /// when it passes below zero.
        /// </summary>
        private void DrawRopes()
        {
            if (m_trackedTarget != null && m_trackedTarget.Entity == null) m_trackedTarget = null;

            // Highlight connections of cycle around tracked target
            // Filters ropes to highlight
            TriangleReference? select = null;
            if (m_trackedTarget != null && m_trackedTarget.Detected.Entity != null)
            {
                select = FindBestTriangle(m_trackedTarget.Detected.Position);
            }
            if (select != null)
            {
                Cycle cycle = m_cycles[select.Value.CycleId];
                int lastIndex = cycle.Vertices.Count - 1;
                List<int> vertices = cycle.Vertices;
                // Covers each consecutive pair of loop vertices, then the closing edge from the
                // last vertex back to the first. Pairs without a rope render object are skipped in
                // UpdateRope.
                for (int i = 0; i < lastIndex; i++)
                {
                    UpdateRope(new Edge(vertices[i], vertices[i + 1]));
                }
                UpdateRope(new Edge(vertices[lastIndex], vertices[0]));

                // Applying the additions here lets the loop below see ropes selected for the first
                // time.
                m_ropesToDraw.ApplyAdditionsAndModifications();
            }

            foreach (var ropeObject in m_ropesToDraw)
            {
                int fade = ropeObject.Value - 1;
                float visibility = ((float) fade)/m_definition.PreviewFadeFrames;
                Color c = new Color(m_definition.PreviewColor, visibility * m_definition.PreviewColor.A / 255f);

                // A rope whose counter falls below zero leaves the list and has its highlight
                // cleared with a null color.
                if (fade < 0)
                {
                    m_ropesToDraw.Remove(ropeObject.Key, apply: false);
                    MyRenderProxy.UpdateModelHighlight(
                        ropeObject.Key, 
                        null, null, null, -1, 0f);
                    continue;
                }

                m_ropesToDraw[ropeObject.Key] = fade;
                MyRenderProxy.UpdateModelHighlight(
                    ropeObject.Key, 
                    null, null, c, m_definition.PreviewHighlightThickness, 0f);

                MyRenderProxy.DebugDrawText2D(Vector2.Zero, visibility.ToString(), c, 1f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            }

            // Removals inside the loop pass apply: false and are committed here, after enumeration
            // has finished.
            m_ropesToDraw.ApplyChanges();
        }

        /// <summary>
        /// A missing entry reads as 0, so a newly selected rope starts at 2.
        /// </summary>
        private void UpdateRope(Edge edge)
        {
            uint id;
            if (!m_ropeRenderObjects.TryGetValue(edge, out id)) return;

            int fade;
            m_ropesToDraw.TryGetValue(id, out fade);
            m_ropesToDraw[id] = Math.Min(fade + 2, m_definition.PreviewFadeFrames + 1);
        }

        /// <summary>
        /// Raises the fade of every cycle with a triangle near the tracked entity, then lowers all
        /// fades by one. It builds the surviving cycles' preview vertices into m_vertices and
        /// pushes them as a single debug mesh.
        /// </summary>
        private void DrawNearbyCycles()
        {
            if (m_trackedTarget != null && m_trackedTarget.Entity == null) m_trackedTarget = null;

            if (EnableDraw && m_trackedTarget != null)
            {
                m_lastCameraPos = m_trackedTarget.Entity.PositionComp.GetPosition();
                var box = new BoundingBoxD(m_lastCameraPos - m_definition.PreviewRange, m_lastCameraPos + m_definition.PreviewRange);
                m_markerPlanes.Query(x =>
                {
                    // Get sampled triangle and cycle
                    var reference = m_markerPlanes.GetUserData<TriangleReference>(x);
                    var cycle = m_cycles[reference.CycleId];
                    if (cycle == null) return true;

                    // Make fade out longer
                    int id = reference.CycleId;
                    CycleDrawInfo info;
                    m_cyclesToDraw.TryGetValue(id, out info);
                    // A cycle with several triangles in range is bumped once per triangle, but the
                    // cap keeps its fade at most PreviewFadeFrames + 1.
                    info.Fade = Math.Min(info.Fade + 2, m_definition.PreviewFadeFrames + 1);
                    m_cyclesToDraw[id] = info;
                    return true;
                }, ref box);

                m_cyclesToDraw.ApplyAdditionsAndModifications();
            }

            m_vertices.Clear();
            foreach (var drawInfo in m_cyclesToDraw)
            {
                CycleDrawInfo info = drawInfo.Value;
                info.Fade--;
                float fadeAlpha = ((float)info.Fade)/m_definition.PreviewFadeFrames;
                if (info.Fade < 0)
                {
                    m_cyclesToDraw.Remove(drawInfo.Key, apply: false);
                    continue;
                }

                Cycle cycle = m_cycles[drawInfo.Key];
                if (cycle != null)
                {
                    // Distance fade: full alpha up to PreviewFadeRange, then falling linearly to
                    // zero over PreviewRangeDiff. Example: with PreviewFadeRange 10 and
                    // PreviewRangeDiff 5, a distance of 12 gives (12 - 10) / 5 = 0.4, so alpha is
                    // scaled by 0.6. An infinite distance from GetDistance clamps to 1 and gives
                    // 0.
                    float distFade = GetDistance(m_lastCameraPos, cycle) - m_definition.PreviewFadeRange;
                    distFade /= m_definition.PreviewRangeDiff;
                    distFade = 1f - MathHelper.Clamp(distFade, 0f, 1f);
                    fadeAlpha *= distFade;

                    AddCycle(cycle, ref info, fadeAlpha);
                    // The decremented fade and any rebuilt vertex cache are written back because
                    // info is a struct copy.
                    m_cyclesToDraw[drawInfo.Key] = info;
                }
            }
            m_cyclesToDraw.ApplyChanges();

            // The mesh is created on first use and updated afterwards. Once nothing is left to
            // draw, it is removed.
            if (m_vertices.Count > 0 && m_cyclesToDraw.Count > 0)
            {
                if (m_previewRenderId == uint.MaxValue)
                {
                    m_previewRenderId = MyRenderProxy.DebugDrawCreateMesh(
                        "Landscaping polygon highlight",
                        m_vertices,
                        MatrixD.Identity);
                }
                else
                {
                    MyRenderProxy.DebugDrawUpdateMesh(
                        m_previewRenderId,
                        m_vertices);
                }
            }
            else if (m_previewRenderId != uint.MaxValue)
            {
                MyRenderProxy.RemoveRenderObject(ref m_previewRenderId);
            }
        }

        /// <summary>
        /// Appends one cycle's preview vertices to m_vertices at the given alpha. The geometry is
        /// cached in info.Triangles: the fill triangles, plus two triangles per loop edge forming a
        /// band whose outer vertices have zero alpha. For n vertices there are n - 2 fill
        /// triangles, which gives the capacity (n - 2) * 3 + n * 6.
        /// </summary>
        private void AddCycle(Cycle cycle, ref CycleDrawInfo info, float alpha)
        {
            // Create triangles if not valid
            var edgeColor = m_definition.PreviewColor;
            List<MyFormatPositionColor> triangles;
            if (info.Triangles == null || info.TriangleCount != cycle.TriangleCount)
            {
                info.TriangleCount = cycle.TriangleCount;
                triangles = info.Triangles = new List<MyFormatPositionColor>(info.TriangleCount*3 + (info.TriangleCount+2)*6);
                foreach (var tri in cycle.Triangles)
                {
                    Vector3D v0 = Vertices[tri.V0].Position;
                    Vector3D v1 = Vertices[tri.V1].Position;
                    Vector3D v2 = Vertices[tri.V2].Position;
                    triangles.AddTriangle(v0, edgeColor, v1, edgeColor, v2, edgeColor);
                }
                int count = cycle.Vertices.Count - 1;
                for (int i = 0; i < count; i++)
                {
                    AddEdgeTriangles(triangles, cycle, i+1, i, edgeColor, cycle.Flipped);
                }
                // The closing edge between the last vertex and the first is added separately,
                // matching the loop wrap.
                AddEdgeTriangles(triangles, cycle, 0, count, edgeColor, cycle.Flipped);

                // A positive PreviewOffset lifts every cached vertex along the cycle normal. It is
                // baked in once, when the cache is built.
                if (m_definition.PreviewOffset > 0)
                {
                    var offset = (Vector3) (cycle.Normal*m_definition.PreviewOffset);
                    for (int i = 0; i < triangles.Count; i++)
                    {
                        var change = triangles[i];
                        change.Position += offset;
                        triangles[i] = change;
                    }
                }
            }

            edgeColor = new Color(m_definition.PreviewColor, alpha*m_definition.PreviewColor.A/255f);
            triangles = info.Triangles;
            foreach (var triangle in triangles)
            {
                // Only set alpha if color is set
                MyFormatPositionColor copy = triangle;
                // Vertices built with alpha 0 (the band's outer edge) stay transparent, so the
                // band fades from the current color to nothing. All other vertices take this
                // frame's faded color.
                if (copy.Color.A != 0) copy.Color = edgeColor;
                m_vertices.Add(copy);
            }
        }

        /// <summary>
        /// Adds the border band for one loop edge. The two stake positions and their copies, pushed
        /// TrianglePadding along GetFarEdge, are joined as two triangles, with the pushed copies
        /// fully transparent. Flipped cycles push in the opposite direction.
        /// </summary>
        private void AddEdgeTriangles(
            List<MyFormatPositionColor> triangles, Cycle cycle, int current, int next,
            Color c, bool cycleFlipped)
        {
            Vertex[] vertices = Vertices;
            Vector3D v0 = vertices[cycle.Vertices[current]].Position;
            Vector3D v1 = vertices[cycle.Vertices[next]].Position;
            Vector3D t0, t1;
            if (cycleFlipped)
            {
                t0 = v0 - GetFarEdge(cycle, current)*m_definition.TrianglePadding;
                t1 = v1 - GetFarEdge(cycle, next)*m_definition.TrianglePadding;
            }
            else
            {
                t0 = v0 + GetFarEdge(cycle, current)*m_definition.TrianglePadding;
                t1 = v1 + GetFarEdge(cycle, next)*m_definition.TrianglePadding;
            }

            var out0 = new Color(c, 0f);
            triangles.AddTriangle(v0, c, t0, out0, t1, out0);
            triangles.AddTriangle(v0, c, t1, out0, v1, c);
        }

        /// <summary>
        /// Returns the in-plane bisector at one loop vertex. Each adjacent edge vector is crossed
        /// with the cycle normal, and the two normalized perpendiculars are summed and normalized.
        /// Both edge vectors point against loop order, so the perpendiculars fall on the same side.
        /// On a straight run the two coincide and the result is that perpendicular.
        /// </summary>
        private Vector3D GetFarEdge(Cycle cycle, int vertex)
        {
            Vertex[] vertices = Vertices;
            Vector3D vertexPosition = vertices[cycle.Vertices[vertex]].Position;
            Vector3D previousDirection =
                vertices[cycle.Vertices[vertex > 0 ? vertex - 1 : cycle.Vertices.Count - 1]].Position -
                vertexPosition;
            Vector3D nextDirection =
                vertexPosition -
                vertices[cycle.Vertices[vertex == cycle.Vertices.Count - 1 ? 0 : vertex + 1]].Position;

            Vector3D normal = cycle.Normal;
            previousDirection = Vector3D.Normalize(Vector3D.Cross(normal, previousDirection));
            nextDirection = Vector3D.Normalize(Vector3D.Cross(normal, nextDirection));

            return Vector3D.Normalize(previousDirection + nextDirection);
        }

        /// <summary>
        /// Same selection as FindBestTriangle, but over every triangle of one cycle and without
        /// padding. A containing triangle's plane distance beats any outside value; otherwise the
        /// smallest edge overshoot wins. Returns infinity when no triangle's plane is reached.
        /// </summary>
        private float GetDistance(Vector3D pos, Cycle cycle)
        {
            Vector3D gravity = Vector3D.Normalize(Entity.GetPosition() - pos);
            float bestDist = float.PositiveInfinity;
            bool foundInside = false;
            for (int i = 0; i < cycle.Triangles.Length; i++)
            {
                var tri = cycle.Triangles[i];
                bool inside;
                float dist = DistanceToTriangle(ref tri, ref gravity, pos, out inside);
                if (!foundInside || inside)
                {
                    if (inside && !foundInside)
                    {
                        bestDist = dist;
                        foundInside = true;
                    }
                    else if (dist < bestDist)
                    {
                        bestDist = dist;
                    }
                }
            }

            return bestDist;
        }

        #endregion
        #region Debug Draw

        private static bool s_enableDebugDraw;
        /// <summary>
        /// Static switch that registers or unregisters DebugDraw on every entity in the session
        /// that has a landscaping system. Systems entering the scene later pick it up in
        /// OnAddedToScene. Without a session, only the flag changes.
        /// </summary>
        public static bool EnableDebugDraw
        {
            get { return s_enableDebugDraw; }
            set
            {
                if (value == s_enableDebugDraw) return;
                s_enableDebugDraw = value;
                if (MySession.Static == null) return;

                MyEntities.GetEntities().Select(x => x.Components.Get<MyLandscapingSystem>()).Where(x => x != null).
                    ForEach(x =>
                    {
                        if (value) MyUpdateComponent.Static.AddFixedUpdate(x.DebugDraw);
                        else MyUpdateComponent.Static.RemoveFixedUpdate(x.DebugDraw);
                    });
            }
        }

        /// <summary>
        /// For triangles near the camera, draws a normal arrow from the centroid plus a translucent
        /// fill and a wireframe. It then labels every cycle and shows the plane found under a point
        /// ahead of the camera.
        /// </summary>
        [FixedUpdate(false)]
        private void DebugDraw()
        {
            if (MySession.Static.IsDedicated) return;

            Vector3D cameraPosition = MySector.ActiveCamera.GetPosition();
            int size = 20;
            // Only triangles whose proxy boxes overlap a 40-unit cube centred on the camera are
            // drawn.
            var bb = new BoundingBoxD(cameraPosition - size, cameraPosition + size);
            m_markerPlanes.Query(x =>
            {
                TriangleReference reference = m_markerPlanes.GetUserData<TriangleReference>(x);
                Cycle cycle = m_cycles[reference.CycleId];
                if(cycle == null) return true;
                Cycle.Triangle triangle = cycle.Triangles[reference.TriangleIndex];
                Vector3D v0 = Vertices[triangle.V0].Position;
                Vector3D v1 = Vertices[triangle.V1].Position;
                Vector3D v2 = Vertices[triangle.V2].Position;

                Vector3D mid = (v0 + v1 + v2)/3;
                MyRenderProxy.DebugDrawArrow3D(mid, mid + triangle.Plane.Normal, Color.Blue, Color.Blue, false, 0.1);
                var orange = Color.DarkGreen;
                Color edge = new Color(orange, 0.2f);
                MyRenderProxy.DebugDrawTriangle(v0, v1, v2, edge, true, false);
                MyRenderProxy.DebugDrawTriangle(v0, v1, v2, orange, false, false);
                return true;
            }, ref bb);

            // Cycle labels sit at the average of the triangle centroids, raised one unit along the
            // cycle normal. Null slots in the backing array are skipped.
            for (int i = 0; i < m_cycles.GetInternalArray().Length; i++)
            {
                var cycle = m_cycles.GetInternalArray()[i];
                if (cycle == null) continue;
                Vector3D mid = Vector3D.Zero;
                foreach (var tri in cycle.Triangles)
                {
                    Vector3D v0 = Vertices[tri.V0].Position;
                    Vector3D v1 = Vertices[tri.V1].Position;
                    Vector3D v2 = Vertices[tri.V2].Position;

                    Vector3D triMid = (v0 + v1 + v2)/3;
                    mid += triMid;
                }
                mid /= cycle.Triangles.Length;

                MyRenderProxy.DebugDrawText3D(
                    mid + cycle.Normal, $"Cycle: {i}", Color.Red, 0.8f, true, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM);
            }

            var cam = MySector.ActiveCamera.GetWorldMatrix();
            var point = cam.Translation + cam.Forward*1.5;
            var result = FindBestPlane(point);
            if (result != null)
            {
                // d is the signed distance from the probe point to the plane, and subtracting
                // normal * d gives the foot point, so the arrow runs from the plane to the probe.
                // Example: plane y = 0 (normal +Y, D 0) and point (0, 2, 0) give d = 2 and origin
                // (0, 0, 0).
                float d = (float)Vector3D.Dot((Vector3D)result.Value.Normal, point) + result.Value.D;
                var origin = point - result.Value.Normal*d;
                MyRenderProxy.DebugDrawArrow3D(origin, point, Color.Orange, Color.Orange, true, 0.1);
            }
        }

        #endregion
        #region New Cycle Calculation

        /// <summary>
        /// Runs after a new edge is stored on both stakes. If the endpoints already share a cycle,
        /// the edge is a chord across it and that cycle is split in two. Otherwise a search looks
        /// for loops closed by the new edge. Only the first shared cycle found is split.
        /// </summary>
        private void CheckEdgeAdd(int e0, int e1)
        {
            HashSet<int> leftCycles = Vertices[e0].Cycles;
            HashSet<int> rightCycles = Vertices[e1].Cycles;
            int sharedCycle = -1;
            if (leftCycles != null && rightCycles != null)
            {
                foreach (var cycle in leftCycles)
                {
                    if (!rightCycles.Contains(cycle)) continue;
                    sharedCycle = cycle;
                    break;
                }
            }

            if (sharedCycle >= 0)
            {
                // Split cycle in two
                SplitCycle(sharedCycle, e0, e1);
            }
            else CheckNewCycles(e0, e1);
        }

        /// <summary>
        /// Allocates the second cycle, divides the loop between the two cycles, moves the ids of
        /// the vertices that left, and retriangulates both. The chord endpoints stay in both
        /// cycles, so they keep the old id and gain the new one.
        /// </summary>
        private void SplitCycle(int existingIndex, int left, int right)
        {
            Cycle newCycle = new Cycle();
            int newIndex = m_cycles.Allocate(ref newCycle);
            newCycle.CycleId = newIndex;
            Cycle existing = m_cycles[existingIndex];
            SplitCycleIndices(existing, newCycle, left, right);

            foreach (var vertex in newCycle.Vertices)
            {
                if (vertex != left && vertex != right)
                {
                    Vertices[vertex].RemoveCycle(existingIndex);
                }
                Vertices[vertex].AddCycle(newIndex);
            }
            // The old proxies are removed before retriangulation because Triangulate replaces the
            // Triangles array and registers fresh proxies.
            DisposeTriangleProxies(existing);

            Triangulate(existing);
            Triangulate(newCycle);
        }

        /// <summary>
        /// Example: existing [a, b, c, d, e] split on b and d (indices 1 and 3) gives created [d,
        /// e, a, b] and existing [b, c, d]. Both keep the chord endpoints, and the existing list
        /// loses created.Count - 2 = 2 entries.
        /// </summary>
        private void SplitCycleIndices(Cycle existing, Cycle created, int e0, int e1)
        {
            List<int> vertices = existing.Vertices;
            int index0 = -1;
            int index1 = -1;
            for (int i = 0; i < vertices.Count; i++)
            {
                if (vertices[i] == e0) index0 = i;
                else if (vertices[i] == e1) index1 = i;
            }

            // Ordering the two positions lets both copies walk forward through the list.
            if (index0 > index1) MyUtils.Swap(ref index0, ref index1);

            // The created cycle takes the vertices from index1 around to index0
            created.Vertices.Capacity = vertices.Count - (index1 - index0);
            for (int i = index1; i < vertices.Count; i++)
            {
                created.Vertices.Add(vertices[i]);
            }
            for (int i = 0; i <= index0; i++)
            {
                created.Vertices.Add(vertices[i]);
            }

            // The existing cycle keeps the vertices from index0 to index1
            int write = 0;
            for (int i = index0; i <= index1; i++)
            {
                vertices[write++] = vertices[i];
            }
            int keep = index1 - index0 + 1;
            // The kept span index0..index1 has been moved to the front. The removed tail is as
            // long as the other side of the loop minus the two shared endpoints.
            vertices.RemoveRange(keep, created.Vertices.Count - 2);
        }

        /// <summary>
        /// Searches depth-first from each neighbour of start other than end, looking for paths back
        /// to end; start is already on the stack and visited. Each path plus the new edge closes a
        /// loop, which gets an id and is triangulated. Only loops that triangulate are recorded on
        /// their vertices; the rest are freed.
        /// </summary>
        private void CheckNewCycles(int start, int end)
        {
            var loop = new Stack<int>(4);
            var visited = new HashSet<int>();
            var collectedCycles = new List<Cycle>();

            loop.Push(start);
            visited.Add(start);

            // Start's connection set cannot be null here, because AddConnection added the new edge
            // to it before this call.
            foreach (var connection in Vertices[start].Connections)
            {
                if (connection == end) continue;
                FindCycle(connection, end, loop, visited, collectedCycles);
            }

            if (collectedCycles.Count == 0) return;

            foreach (var cycle in collectedCycles)
            {
                Cycle copy = cycle;
                int newIndex = m_cycles.Allocate(ref copy);
                copy.CycleId = newIndex;

                if (Triangulate(copy))
                {
                    foreach (var vertex in copy.Vertices)
                    {
                        Vertices[vertex].AddCycle(newIndex);
                    }
                }
                else
                {
                    m_cycles.Free(newIndex);
                }
            }
        }

        /// <summary>
        /// Stops descending once the stack holds MaxLoopSize entries, so a found loop has at most
        /// four vertices. Reaching target copies the stack, which enumerates from the most recent
        /// push back to start, then appends target. Example: start S, end E and path S-A-E give the
        /// loop [A, S, E].
        /// </summary>
        private void FindCycle(
            int current, int target,
            Stack<int> loop, HashSet<int> visited,
            List<Cycle> collectedCycles)
        {
            if (loop.Count >= MaxLoopSize) return;

            if (current != target)
            {
                foreach (int connection in Vertices[current].Connections)
                {
                    // Visited marks stop a path from revisiting a stake. The mark and the push are
                    // undone after each branch, so other branches may still use that stake.
                    if (visited.Contains(connection)) continue;
                    visited.Add(connection);
                    loop.Push(current);
                    FindCycle(connection, target, loop, visited, collectedCycles);

                    // Go back a loop
                    loop.Pop();
                    visited.Remove(connection);
                }
            }
            else
            {
                var cycle = new Cycle();
                cycle.Vertices.AddRange(loop);
                cycle.Vertices.Add(current);
                collectedCycles.Add(cycle);
            }
        }

        /// <summary>
        /// Runs after the edge is gone from both neighbour sets. Cycles holding both stakes count
        /// only when the two are adjacent in the loop. A single such cycle loses a boundary edge
        /// and is destroyed. Two or more are merged pairwise into the first of each pair, so the
        /// faces on both sides of the edge become one loop.
        /// </summary>
        private void CheckEdgeRemove(int left, int right)
        {
            HashSet<int> leftCycles = Vertices[left].Cycles;
            HashSet<int> rightCycles = Vertices[right].Cycles;
            List<Cycle> commonCycles = new List<Cycle>();
            if (leftCycles != null && rightCycles != null)
            {
                foreach (var cycle in leftCycles)
                {
                    if (!rightCycles.Contains(cycle)) continue;
                    if (m_cycles[cycle].ContainsEdge(left, right))
                        commonCycles.Add(m_cycles[cycle]);
                }
            }

            // Free cycle from memory
            if (commonCycles.Count == 1)
            {
                DestroyCycle(commonCycles[0]);
            }
            // Merge the two cycles together into one.
            else if (commonCycles.Count > 1)
            {
                int count = commonCycles.Count;
                // Adjust ending condition if odd.
                if ((count & 0x1) == 1)
                {
                    count--;
                    MergeCycle(commonCycles[count], commonCycles[count-1], left, right);
                }
                for (int i = 0; i < count; i += 2)
                {
                    int to = i;
                    int from = i + 1;
                    MergeCycle(commonCycles[to], commonCycles[from], left, right);
                    DestroyCycle(commonCycles[from]);
                }
            }
        }

        /// <summary>
        /// Drops the cycle's id from its stakes, removes its triangle proxies and frees its slot.
        /// It does nothing when the slot at its id is null.
        /// </summary>
        private void DestroyCycle(Cycle cycle)
        {
            if (m_cycles[cycle.CycleId] == null) return;
            Vertex[] vertices = Vertices;
            for (int i = 0; i < cycle.Vertices.Count; i++)
            {
                vertices[cycle.Vertices[i]].RemoveCycle(cycle.CycleId);
            }
            DisposeTriangleProxies(cycle);
            m_cycles.Free(cycle.CycleId);
        }

        /// <summary>
        /// Merges cycle <paramref name="from"/> into cycle <paramref name="to"/>.
        /// </summary>
        private void MergeCycle(Cycle to, Cycle from, int mergeVertex0, int mergeVertex1)
        {
            // Only two triangles (3 + 3 vertices, sharing 2) may merge, which gives a quad within
            // MaxLoopSize. Larger pairs are destroyed outright instead.
            if (to.Vertices.Count + from.Vertices.Count > 6 /*3 + 3 - 2*/)
            {
                DestroyCycle(to);
                DestroyCycle(from);
                return;
            }
            DisposeTriangleProxies(to);
            DisposeTriangleProxies(from);

            // Finds where from's interior goes in to. That is right after mergeVertex0 when
            // mergeVertex1 follows it, or at mergeVertex0's own position when mergeVertex1
            // precedes it. If neither neighbour is mergeVertex1, index stays -1.
            int index = -1;
            bool forward = false;
            List<int> vertices = to.Vertices;
            for (int i = 0; i < vertices.Count; i++)
            {
                if (vertices[i] != mergeVertex0) continue;
                int right = (i + 1)%vertices.Count;
                if (vertices[right] == mergeVertex1)
                {
                    index = right;
                    forward = true;
                    break;
                }
                int left = (i + vertices.Count - 1)%vertices.Count;
                if (vertices[left] != mergeVertex1) break;
                index = i;
                break;
            }

            if (index == -1) {
                MyLog.Default.Critical("LandscapingSystem: Merging two cycles that share not an edge!");
                DestroyCycle(to);
                DestroyCycle(from);
                return;
            }
            // After this, mergeVertex1 is the vertex at index - 1 in to and mergeVertex0 the one
            // at index. RotateVertices then puts mergeVertex1 first and mergeVertex0 last in from,
            // so its interior, inserted at index, continues the loop from to[index - 1] to
            // to[index].
            if (forward) MyUtils.Swap(ref mergeVertex0, ref mergeVertex1);
            
            from.RotateVertices(mergeVertex0, mergeVertex1);

            //   4-3-2
            //   | | |
            //   5-0-1
            // case is set up correctly

            // Orient from to match mergeVertex0 -> mergeVertex1, to count-1..2
            // We can skip the first node as it was mergeVertex0 and the last as it was mergeVertex1
            var copyrange = new ArraySegment<int>(from.Vertices.GetInternalArray(), 1, from.Vertices.Count - 2);
            // Example: to [0, 1, 2] and from [0, 2, 3], merging on 0 and 2. Since 2 precedes 0 in
            // to, index is 0. from rotates to [2, 3, 0], its interior [3] is inserted at 0, and to
            // becomes [3, 0, 1, 2].
            vertices.InsertRange(index, copyrange);
            
            //   4-3-2
            //   | | |
            //   5-0-1-2-...
            // merged
            
            if (Triangulate(to))
            {
                // Merge all entries in Vertex cycle entry
                foreach (var vertex in @from.Vertices)
                {
                    // On success every stake of from points at to. The shared pair held both ids
                    // and now keeps only to's.
                    Vertices[vertex].RemoveCycle(@from.CycleId);
                    Vertices[vertex].AddCycle(to.CycleId);
                }
            }
            else
            {
                // Problem, delete from cycle information from the vertex information
                foreach (var vertex in to.Vertices)
                {
                    // On failure both ids are removed from every stake of the merged loop, which
                    // includes all of from's stakes, so neither cycle is reachable from a vertex.
                    Vertices[vertex].RemoveCycle(@from.CycleId);
                    Vertices[vertex].RemoveCycle(to.CycleId);
                }
            }
        }

        #endregion
        #region Triangulation

        /// <summary>
        /// Stores the definition that supplies ValidRope, padding, inflation and the preview
        /// settings.
        /// </summary>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyLandscapingSystemDefinition) definition;
        }

        /// <summary>
        /// Fits a plane to <see cref="Cycle"/> by least squares.
        /// </summary>
        private bool FitPlane(Cycle c)
        {
            // Takes the normal as the direction of least spread of the stakes around their
            // centroid. When false is returned, Normal keeps its previous value.
            Vertex[] vertices = Vertices;
            int count = c.Vertices.Count;
            var indices = c.Vertices;

            if (count < 3) return false;
            // Find center point
            Vector3D centroid = Vector3.Zero;
            foreach (int i in indices) centroid += vertices[i].Position;
            centroid /= (double) count;

            //  Calculate covariance
            double xx = 0, xy = 0, xz = 0;
            double yy = 0, yz = 0, zz = 0;
            foreach (int i in indices)
            {
                Vector3D current = vertices[i].Position - centroid;
                xx += current.X*current.X;
                xy += current.X*current.Y;
                xz += current.X*current.Z;

                yy += current.Y*current.Y;
                yz += current.Y*current.Z;

                zz += current.Z*current.Z;
            }

            // For each axis, the determinant of the covariance minor without that axis is
            // computed. The largest one is used to solve a 2x2 system with that normal component
            // fixed at 1. A value under 0.001 means the stakes lie too close to a line or a point.
            Vector3D majorAxis;
            double xd = yy*zz - yz*yz;
            double yd = xx*zz - xz*xz;
            double zd = xx*yy - xy*xy;
            double sn = xd;
            int correct = 0;
            if (yd > sn)
            {
                correct = 1;
                sn = yd;
            }
            if (zd > sn)
            {
                correct = 2;
                sn = zd;
            }
            if (sn < 0.001f) return false;
            // Example: stakes (0,0,0), (1,0,0) and (0,1,0) give xx = yy = 2/3, xy = -1/3 and every
            // z term 0. Only zd = 1/3 is nonzero, and the normal comes out as (0, 0, 1).
            switch (correct)
            {
                case 0:
                    {
                        double m22 = (xz*yz - xy*zz)/xd;
                        double m23 = (xy*yz - xz*yy)/xd;
                        majorAxis = new Vector3D(1, m22, m23);
                        break;
                    }
                case 1:
                    {
                        double m12 = (yz*xz - xy*zz)/yd;
                        double m13 = (xy*xz - yz*xx)/yd;
                        majorAxis = new Vector3D(m12, 1, m13);
                        break;
                    }
                default:
                    {
                        double m12 = (yz*xy - xz*yy)/zd;
                        double m13 = (xz*xy - yz*xx)/zd;
                        majorAxis = new Vector3D(m12, m13, 1);
                        break;
                    }
            }
            c.Normal = Vector3D.Normalize(majorAxis);
            return true;
        }

        /// <summary>
        /// Builds the plane from the three stakes and appends the triangle to m_workingCycle. A
        /// positive D is negated together with the normal, and V0 and V2 are swapped so the winding
        /// follows the new normal. Every stored plane therefore has D of zero or less, and the
        /// cycle is marked Flipped.
        /// </summary>
        private void AddTriangle(sarray indices)
        {
            Cycle.Triangle triangle = new Cycle.Triangle(
                new PlaneD(
                    Vertices[indices[0]].Position,
                    Vertices[indices[1]].Position,
                    Vertices[indices[2]].Position),
                indices[0], indices[1], indices[2]);

            if (triangle.Plane.D > 0)
            {
                // Flip, need to flip direction of planes as well
                triangle.Plane.D = -triangle.Plane.D;
                triangle.Plane.Normal = -triangle.Plane.Normal;
                MyUtils.Swap(ref triangle.V0, ref triangle.V2);
                m_workingCycle.Flipped = true;
            }

            // Triangulate sizes Triangles to Vertices.Count - 2, the number of triangles that any
            // sequence of diagonal splits of an n-vertex loop produces.
            m_workingCycle.Triangles[m_workingCycle.TriangleCount++] = triangle;
        }

        /// <summary>
        /// Scores the diagonal between positions e0 and e1 (e0 &lt; e1) of list, returning 0 when
        /// it cannot be used. The side normal lies in the cycle plane, perpendicular to the
        /// diagonal and turned toward the vertex after e0. Vertices strictly between e0 and e1 must
        /// lie on that side and the others on the opposite side. The score is the largest square
        /// root of those distances divided by the diagonal length, inverted when above 1, so it
        /// falls in [0, 1].
        /// </summary>
        private double CalculateSplit(sarray list, int e0, int e1)
        {
            // We are doing some weird split voodoo here :D
            // This seems to check the simulated direction inside the cycle. If occupied, no legit split is happening.
            Vertex[] vertices = Vertices;
            Vector3D simDir = vertices[list[e1]].Position - vertices[list[e0]].Position;
            int e2 = e0 + 1;
            if (e2 == list.Count) e2 = 0;
            Vector3D normal = Vector3D.Cross(simDir, m_workingCycle.Normal);
            if (Vector3D.Dot(vertices[list[e2]].Position - vertices[list[e0]].Position, normal) < 0) normal = -normal;

            if (normal.LengthSquared() < 0.0001) return 0;

            Vector3D basePos = vertices[list[e0]].Position;
            normal = Vector3D.Normalize(normal);
            double maxDistInf = double.NegativeInfinity;

            for (int i = 0; i < list.Count; i++)
            {
                if ((i < e0) || (i > e1))
                {
                    double proj = Vector3D.Dot(vertices[list[i]].Position - basePos, normal);
                    if (proj > 0) return 0;
                    proj = Math.Sqrt(-proj);
                    if (maxDistInf < proj) maxDistInf = proj;
                }
                else if ((i > e0) && (i < e1))
                {
                    double proj = Vector3D.Dot(vertices[list[i]].Position - basePos, normal);
                    if (proj < 0) return 0;
                    proj = Math.Sqrt(proj);
                    if (maxDistInf < proj) maxDistInf = proj;
                }
            }
            // Example: unit square (0,0), (1,0), (1,1), (0,1) with diagonal 0–2. Both other
            // corners lie about 0.707 from it on opposite sides, the square root gives 0.841, and
            // 0.841 / 1.414 ≈ 0.59.
            double res = maxDistInf/simDir.Length();
            if (res > 1) res = 1/res;
            return res;
        }

        /// <summary>
        /// Triangulates a loop recursively. Three vertices are stored as a triangle. Otherwise the
        /// diagonal from position i to i + count/2 with the best positive CalculateSplit score
        /// splits the loop in two. An even count tries only the first half of the starts, since the
        /// rest repeat the same diagonals; an odd count tries all. Example: a quad tries 0–2 and
        /// 1–3, and a pentagon tries 0–2, 1–3, 2–4, 0–3 and 1–4. Fails when no diagonal scores
        /// above zero.
        /// </summary>
        private bool TryTriangulate(sarray indices)
        {
            int count = indices.Count;
            if (count == 3)
            {
                AddTriangle(indices);
                return true;
            }

            // Split the shape
            int half = (count >> 1);
            int iterEnd = ((count & 0x1) != 0) ? (count) : half;
            int splitIndex = -1;
            double dbestRez = 0;
            for (int i = 0; i < iterEnd; i++)
            {
                int e0 = i;
                int e1 = e0 + half;
                if (e1 >= count) e1 -= count;
                if (e1 < e0) MyUtils.Swap(ref e1, ref e0);

                double dres = CalculateSplit(indices, e0, e1);
                if (dres > dbestRez)
                {
                    dbestRez = dres;
                    splitIndex = i;
                }
            }

            // Recalculate the split
            if (splitIndex != -1)
            {
                int e0 = splitIndex;
                int e1 = e0 + half;
                // Recomputes the chosen diagonal in the same order the loop scored it, so e0 < e1
                // when TryTriangulateChildren runs.
                if (e1 >= count)
                {
                    e1 -= count;
                    MyUtils.Swap(ref e1, ref e0);
                }
                return TryTriangulateChildren(indices, e0, e1);
            } // end of if

            return false;
        }

        /// <summary>
        /// Splits the cycle along the diagonal e0-e1 (e0 < e1) into two cycles that share that
        /// diagonal, copied out in the same winding, and triangulates both.
        /// </summary>
        private unsafe bool TryTriangulateChildren(sarray indices, int e0, int e1)
        {
            int count = indices.Count;
            // Example: four vertices split on 0 and 2 give first [v0, v1, v2] and, wrapping from
            // e1, second [v2, v3, v0]. The counts are 3 and 4 - 3 + 2 = 3.
            int firstCount = e1 - e0 + 1;
            int secondCount = count - firstCount + 2;
            // The buffers are stackalloc'd, so they last until this method returns, which covers
            // both recursive calls. The && skips the second half once the first fails.
            int* first = stackalloc int[firstCount];
            for (int i = 0; i < firstCount; i++)
                first[i] = indices[e0 + i];
            int* second = stackalloc int[secondCount];
            for (int i = 0; i < secondCount; i++)
                second[i] = indices[(e1 + i) % count];
            return TryTriangulate(new sarray(first, firstCount)) && TryTriangulate(new sarray(second, secondCount));
        }

        /// <summary>
        /// Fits the normal, resets the triangle array to Vertices.Count - 2 slots, and triangulates
        /// the loop in place. On success the triangles are registered as tree proxies. On failure
        /// TriangleCount is reset to 0, so DisposeTriangleProxies later removes nothing for this
        /// cycle.
        /// </summary>
        private unsafe bool Triangulate(Cycle cycle)
        {
            m_workingCycle = cycle;
            FitPlane(cycle);
            cycle.Triangles = new Cycle.Triangle[cycle.Vertices.Count - 2];
            cycle.TriangleCount = 0;
            // The list's backing array is pinned so sarray can hold a raw pointer into it. Only
            // the first Vertices.Count entries are wrapped, since the array can be longer than the
            // list.
            fixed (int* vertices = cycle.Vertices.GetInternalArray())
            {
                var array = new sarray(vertices, cycle.Vertices.Count);
                if (!TryTriangulate(array))
                {
                    cycle.TriangleCount = 0;
                    return false;
                }
            }
            RegisterTriangleProxies(cycle);
            m_workingCycle = null;
            return true;
        }

        /// <summary>
        /// Adds one proxy per filled triangle, using the triangle's bounds inflated by twice
        /// TriangleInflate when a definition exists. The proxy id is written back into the array
        /// element because tri is a struct copy.
        /// </summary>
        private void RegisterTriangleProxies(Cycle cycle)
        {
            for (int i = 0; i < cycle.TriangleCount; i++)
            {
                Cycle.Triangle tri = cycle.Triangles[i];
                var bb = BoundingBoxD.CreateInvalid();
                Vector3D p0 = Vertices[tri.V0].Position;
                Vector3D p1 = Vertices[tri.V1].Position;
                Vector3D p2 = Vertices[tri.V2].Position;
                bb.Include(ref p0);
                bb.Include(ref p1);
                bb.Include(ref p2);
                if (m_definition != null)
                    bb.Inflate(m_definition.TriangleInflate*2);
                int id = m_markerPlanes.AddProxy(ref bb, new TriangleReference(cycle.CycleId, i), 0);
                cycle.Triangles[i].Id = id;
            }
        }

        /// <summary>
        /// Removes the first TriangleCount proxies and zeroes the count, so a second call on the
        /// same cycle removes nothing. This keeps a DestroyCycle after MergeCycle from removing the
        /// same proxies twice.
        /// </summary>
        private void DisposeTriangleProxies(Cycle cycle)
        {
            for (int i = 0; i < cycle.TriangleCount; i++)
            {
                Cycle.Triangle tri = cycle.Triangles[i];
                m_markerPlanes.RemoveProxy(tri.Id);
            }
            cycle.TriangleCount = 0;
        }
        #endregion

        #region Replication


        /// <summary>
        /// Without a definition from Init, a default one is created whose only set field is
        /// ValidRope: the first rope constraint definition found. First throws if none exist.
        /// </summary>
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            if (m_definition == null)
                m_definition = new MyLandscapingSystemDefinition()
                {
                    ValidRope = MyDefinitionManager.GetOfType<MyRopeConstraintDefinition>().First()
                };
        }

        /// <summary>
        /// Picks up a debug draw switch that was turned on before this system entered the scene.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            if (s_enableDebugDraw)
                MyUpdateComponent.Static.AddFixedUpdate(DebugDraw);
        }

        /// <summary>
        /// Removes the rope render objects and sets StakeId to -1 on every registered stake, so
        /// later Remove calls return early. It then clears the tree, the arena and the cycles.
        /// </summary>
        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            foreach (var renderObject in m_ropeRenderObjects.Values)
                MyRenderProxy.RemoveRenderObject(renderObject);

            var vertices = Vertices;
            for (int i = 0; i < m_vertexArena.UsedLength; i++)
            {
                if (vertices[i].Component != null)
                    vertices[i].Component.StakeId = -1;
            }

            m_ropeRenderObjects.Clear();
            m_markerPlanes.Clear();
            m_vertexArena.Clear();
            m_cycles.Clear();
        }

        #endregion
    }
}
