/*
 * Holds one owner's set of connected planet area ids and splits it when an area is removed.
 * Removal runs a breadth-first flood over the four neighbours given by the areas component. If the
 * remaining areas fall into more than one connected piece, a new group is built for each piece and
 * returned. Version goes up on every change, diplomatic ones included, so holders can tell a group
 * has changed.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.GameSystems;
using Sandbox.Engine.Platform;
using VRage.Collections;
using VRage.Utils;

namespace Medieval.Entities.Components.Planet;

public class MyAreaGroup
{
    private HashSet<long> m_areas;
    private long m_owner;
    private MyPlanetAreaOwnershipComponent m_ownership;
    private static HashSet<long> m_tmpAreas = new HashSet<long>();
    private static readonly List<MyAreaGroup> m_tmpGroups = new List<MyAreaGroup>(4);
    private static readonly List<HashSet<long>> m_tmpAreasSets = new List<HashSet<long>>(4);
    MyGroupHighlight m_highlight;
    /// <summary>
    /// The highlight is created on first access and is always null on a dedicated server.
    /// </summary>
    public MyGroupHighlight Highlight => !Game.IsDedicated ? m_highlight ??= new MyGroupHighlight(this, m_ownership.Areas) : null;
    private static readonly Queue<long> Next = new Queue<long>();
    public int Version { get; private set; }

    internal MyAreaGroup(long owner, MyPlanetAreaOwnershipComponent ownership)
    {
        m_owner = owner;
        m_ownership = ownership;
        m_areas = new HashSet<long>();
    }

    internal MyAreaGroup(long owner, MyPlanetAreaOwnershipComponent ownership, HashSet<long> areas)
    {
        m_owner = owner;
        m_ownership = ownership;
        m_areas = areas;
    }

    internal void AddArea(long areaId)
    {
        Version++;
        m_areas.Add(areaId);
    }
    internal void AddAreas(IEnumerable<long> areas)
    {
        Version++;
        m_areas.UnionWith(areas);
    }

    internal List<MyAreaGroup> RemoveArea(long areaId)
    {
        Version++;
        // The returned list is a static list shared by every group, so a caller must use it before
        // RemoveArea runs again on any group.
        var floodedGroups = m_tmpGroups;
        floodedGroups.Clear();
        if (m_areas.Remove(areaId))
        {
            m_tmpAreasSets.Clear();
            while (m_areas.Count > 0)
            {
                // A temp set that already holds a piece is replaced with a new one, so each piece
                // keeps its own set.
                if (m_tmpAreas.Count > 0)
                    m_tmpAreas = new HashSet<long>();
                var first = m_areas.First();
                ExtractConnectedGroup(m_tmpAreas, m_ownership.Areas, first);
                m_tmpAreasSets.Add(m_tmpAreas);
            }
            // Example: removing 2 from the row {1,2,3} leaves {1} and {3} unconnected, giving two
            // new groups; removing 3 leaves the single piece {1,2}, the returned list is empty and
            // this group keeps those areas.
            if (m_tmpAreasSets.Count > 1)
            {
                for (int i = 0; i < m_tmpAreasSets.Count; i++)
                {
                    MyAreaGroup areaGroup = new MyAreaGroup(m_owner, m_ownership);
                    areaGroup.m_areas = m_tmpAreasSets[i];
                    floodedGroups.Add(areaGroup);
                }
            }
            MyUtils.Swap(ref m_areas, ref m_tmpAreas);
            m_tmpAreasSets.Clear();

            return floodedGroups;
        }
        return floodedGroups;
    }

    internal void OnDiplomaticChange()
    {
        Version++;
    }

    /// <summary>
    /// Moves every area reachable from origin through this group's own areas out of m_areas and
    /// into destination, leaving the other pieces for later calls.
    /// </summary>
    private void ExtractConnectedGroup(HashSet<long> destination, MyPlanetAreasComponent areasComp, long origin)
    {
        Next.Enqueue(origin);
        destination.Add(origin);
        m_areas.Remove(origin);
        while (Next.Count > 0)
        {
            var current = Next.Dequeue();
            for (int d = 0; d < 4; d++)
            {
                var area = areasComp.GetNeighbour(current, d);
                if (m_areas.Contains(area) && (!destination.Contains(area)))
                {
                    Next.Enqueue(area);
                    destination.Add(area);
                    m_areas.Remove(area);
                }
            }
        }
    }

    internal bool Contains(long areaId)
    {
        return m_areas.Contains(areaId);
    }

    public CollectionReader<long> Areas => m_areas;
    public long Owner => m_owner;
    public int Count => m_areas.Count;
}
