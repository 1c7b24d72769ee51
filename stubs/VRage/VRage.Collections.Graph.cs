// Stand-in for the engine's VRage.Collections.Graph: an adjacency-list graph that splits itself into its connected components.
using System.Collections.Generic;

namespace VRage.Collections.Graph
{
    public struct GraphEdge<T>
    {
        public readonly T From;
        public readonly T To;

        public GraphEdge(T from, T to)
        {
            From = from;
            To = to;
        }

        public class GraphComparer : IEqualityComparer<GraphEdge<T>>
        {
            private readonly IEqualityComparer<T> m_comparer;

            public GraphComparer(IEqualityComparer<T> comparer) { m_comparer = comparer ?? EqualityComparer<T>.Default; }

            public bool Equals(GraphEdge<T> a, GraphEdge<T> b) =>
                m_comparer.Equals(a.From, b.From) && m_comparer.Equals(a.To, b.To) || m_comparer.Equals(a.From, b.To) && m_comparer.Equals(a.To, b.From);

            public int GetHashCode(GraphEdge<T> edge) => m_comparer.GetHashCode(edge.From) ^ m_comparer.GetHashCode(edge.To);
        }
    }

    public interface IGraph<T>
    {
        void AddVertex(T vertex);
        void AddEdge(GraphEdge<T> edge);
    }

    public interface IGraphSplitHandler<T>
    {
        IGraph<T> CreateSplit();
        bool AllowSingleVertex(T vertex);
        void HandleSplitGraph(IGraph<T> split);
        void HandleSplitVertex(T vertex);
    }

    public class AlGraph<T> : IGraph<T>
    {
        private readonly IEqualityComparer<T> m_comparer;
        private readonly Dictionary<T, HashSet<T>> m_adjacency;

        public AlGraph(IEqualityComparer<T> comparer = null)
        {
            m_comparer = comparer ?? EqualityComparer<T>.Default;
            m_adjacency = new Dictionary<T, HashSet<T>>(m_comparer);
        }

        public Dictionary<T, HashSet<T>>.KeyCollection Vertices => m_adjacency.Keys;

        public IEnumerable<GraphEdge<T>> Edges
        {
            get
            {
                var seen = new HashSet<GraphEdge<T>>(new GraphEdge<T>.GraphComparer(m_comparer));
                foreach (var pair in m_adjacency)
                    foreach (var to in pair.Value)
                    {
                        var edge = new GraphEdge<T>(pair.Key, to);
                        if (seen.Add(edge))
                            yield return edge;
                    }
            }
        }

        public bool ContainsVertex(T vertex) => m_adjacency.ContainsKey(vertex);

        public void AddVertex(T vertex)
        {
            if (!m_adjacency.ContainsKey(vertex))
                m_adjacency[vertex] = new HashSet<T>(m_comparer);
        }

        public void RemoveVertex(T vertex)
        {
            if (!m_adjacency.TryGetValue(vertex, out var neighbours))
                return;
            foreach (var other in neighbours)
                if (!m_comparer.Equals(other, vertex))
                    m_adjacency[other].Remove(vertex);
            m_adjacency.Remove(vertex);
        }

        public void AddEdge(GraphEdge<T> edge)
        {
            AddVertex(edge.From);
            AddVertex(edge.To);
            m_adjacency[edge.From].Add(edge.To);
            m_adjacency[edge.To].Add(edge.From);
        }

        public void RemoveEdge(GraphEdge<T> edge)
        {
            if (m_adjacency.TryGetValue(edge.From, out var from))
                from.Remove(edge.To);
            if (m_adjacency.TryGetValue(edge.To, out var to))
                to.Remove(edge.From);
        }

        public void UnionWith(AlGraph<T> other)
        {
            foreach (var pair in other.m_adjacency)
            {
                AddVertex(pair.Key);
                foreach (var to in pair.Value)
                    AddEdge(new GraphEdge<T>(pair.Key, to));
            }
        }

        public void SplitToConnectedComponents(IGraphSplitHandler<T> handler)
        {
            var components = new List<List<T>>();
            var visited = new HashSet<T>(m_comparer);
            foreach (var start in m_adjacency.Keys)
            {
                if (!visited.Add(start))
                    continue;
                var component = new List<T> { start };
                for (int i = 0; i < component.Count; i++)
                    foreach (var next in m_adjacency[component[i]])
                        if (visited.Add(next))
                            component.Add(next);
                components.Add(component);
            }
            if (components.Count <= 1)
                return;
            components.Sort((a, b) => b.Count.CompareTo(a.Count));
            for (int c = 1; c < components.Count; c++)
            {
                var component = components[c];
                if (component.Count == 1 && !handler.AllowSingleVertex(component[0]))
                {
                    RemoveVertex(component[0]);
                    handler.HandleSplitVertex(component[0]);
                    continue;
                }
                var split = handler.CreateSplit();
                foreach (var vertex in component)
                {
                    split.AddVertex(vertex);
                    foreach (var to in m_adjacency[vertex])
                        split.AddEdge(new GraphEdge<T>(vertex, to));
                }
                foreach (var vertex in component)
                    m_adjacency.Remove(vertex);
                handler.HandleSplitGraph(split);
            }
        }
    }
}
