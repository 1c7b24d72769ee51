// Stand-in for the engine's VRageMath: bounding-box proxy trees kept as a plain list of boxes with real overlap queries.
using System;
using System.Collections.Generic;

namespace VRageMath
{
    public struct MyLineSegmentOverlapResult<T>
    {
        public double Distance;
        public T Element;
    }

    public class MyDynamicAABBTreeD
    {
        private sealed class Proxy
        {
            public BoundingBoxD Aabb;
            public object UserData;
            public uint Flags;
        }

        private readonly Dictionary<int, Proxy> m_proxies = new Dictionary<int, Proxy>();
        private int m_nextId;

        /// <summary>
        /// Both arguments are ignored, so stored boxes and GetAabb results are exactly the boxes
        /// given, while the engine's tree stores boxes enlarged by the extension.
        /// </summary>
        public MyDynamicAABBTreeD(Vector3D extension, double aabbMultiplier = 1) { }

        /// <summary>
        /// Ids only grow, so a removed id never comes back, unlike the engine's tree, which reuses
        /// freed node ids; rebalance is ignored.
        /// </summary>
        public int AddProxy(ref BoundingBoxD aabb, object userData, uint flags, bool rebalance = true)
        {
            int id = m_nextId++;
            m_proxies[id] = new Proxy { Aabb = aabb, UserData = userData, Flags = flags };
            return id;
        }

        public void RemoveProxy(int proxyId) => m_proxies.Remove(proxyId);

        /// <summary>
        /// Displacement is ignored and a known id always gives true; the engine's tree gives false
        /// when the new box still fits inside its stored enlarged box.
        /// </summary>
        public bool MoveProxy(int proxyId, ref BoundingBoxD aabb, Vector3D displacement)
        {
            if (!m_proxies.TryGetValue(proxyId, out var p)) return false;
            p.Aabb = aabb;
            return true;
        }

        public T GetUserData<T>(int proxyId) => (T)m_proxies[proxyId].UserData;
        public BoundingBoxD GetAabb(int proxyId) => m_proxies[proxyId].Aabb;
        public int Count => m_proxies.Count;
        public void Clear() => m_proxies.Clear();

        public void Query(Func<int, bool> callback, ref BoundingBoxD box)
        {
            foreach (var pair in new List<KeyValuePair<int, Proxy>>(m_proxies))
                if (pair.Value.Aabb.Intersects(box) && !callback(pair.Key))
                    return;
        }

        public void GetAll<T>(List<T> elements, bool clear, List<BoundingBoxD> boxes = null)
        {
            if (clear) { elements.Clear(); boxes?.Clear(); }
            foreach (var p in m_proxies.Values)
            {
                elements.Add((T)p.UserData);
                boxes?.Add(p.Aabb);
            }
        }

        public void OverlapAllBoundingBox<T>(ref BoundingBoxD box, List<T> elements, uint requiredFlags = 0, bool clear = true)
        {
            if (clear) elements.Clear();
            foreach (var p in m_proxies.Values)
                if ((p.Flags & requiredFlags) == requiredFlags && p.Aabb.Intersects(box))
                    elements.Add((T)p.UserData);
        }

        public void OverlapAllBoundingSphere<T>(ref BoundingSphereD sphere, List<T> elements, bool clear = true)
        {
            if (clear) elements.Clear();
            foreach (var p in m_proxies.Values)
                if (p.Aabb.Intersects(sphere))
                    elements.Add((T)p.UserData);
        }

        public void OverlapAllOutsideBoundingSphere<T>(ref BoundingSphereD sphere, List<T> elements, bool clear = true)
        {
            if (clear) elements.Clear();
            foreach (var p in m_proxies.Values)
                if (sphere.Contains(p.Aabb) != ContainmentType.Contains)
                    elements.Add((T)p.UserData);
        }

        public void OverlapAllLineSegment<T>(ref LineD line, List<MyLineSegmentOverlapResult<T>> elements, bool clear = true)
        {
            if (clear) elements.Clear();
            foreach (var p in m_proxies.Values)
                if (p.Aabb.Intersects(ref line, out double distance))
                    elements.Add(new MyLineSegmentOverlapResult<T> { Distance = distance, Element = (T)p.UserData });
        }
    }

    public class MyDynamicAABBTree
    {
        private readonly MyDynamicAABBTreeD m_tree;

        public MyDynamicAABBTree(Vector3 extension, float aabbMultiplier = 1) => m_tree = new MyDynamicAABBTreeD(extension, aabbMultiplier);

        public int AddProxy(ref BoundingBox aabb, object userData, uint flags, bool rebalance = true)
        {
            BoundingBoxD box = aabb;
            return m_tree.AddProxy(ref box, userData, flags, rebalance);
        }

        public void RemoveProxy(int proxyId) => m_tree.RemoveProxy(proxyId);

        public bool MoveProxy(int proxyId, ref BoundingBox aabb, Vector3 displacement)
        {
            BoundingBoxD box = aabb;
            return m_tree.MoveProxy(proxyId, ref box, displacement);
        }

        public T GetUserData<T>(int proxyId) => m_tree.GetUserData<T>(proxyId);
        public int Count => m_tree.Count;
        public void Clear() => m_tree.Clear();

        public void OverlapAllBoundingBox<T>(ref BoundingBox box, List<T> elements, uint requiredFlags = 0, bool clear = true)
        {
            BoundingBoxD b = box;
            m_tree.OverlapAllBoundingBox(ref b, elements, requiredFlags, clear);
        }
    }
}
