/*
 * Caches normalized structural loads per block. ForceRecalculation marks the cache stale and the
 * next load query empties it; Close disables the component and empties the cache as well.
 */
using System.Collections.Generic;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Utils;

namespace Medieval.Entities.Components.Grid.StructuralIntegrityClassic
{
    public class MyStructuralIntegrity
    {
        public static bool DEBUG_TURN_OFF_DMG;

        private readonly MyGridDataComponent m_grid;
        private readonly Dictionary<MyBlock, float> m_loads = new Dictionary<MyBlock, float>();
        private bool m_dirty = true;

        public MyStructuralIntegrity(MyGridDataComponent grid)
        {
            m_grid = grid;
        }

        public bool Enabled { get; set; }

        public MyStringHash DestructionParticleEffect { get; set; }

        public void ForceRecalculation() => m_dirty = true;

        public float GetNormalizedLoadForBlock(MyBlock block)
        {
            if (m_dirty)
            {
                m_loads.Clear();
                m_dirty = false;
            }
            // A block with no cached entry reads as zero load, and right after the cache is
            // emptied that includes every block.
            return m_loads.TryGetValue(block, out var load) ? load : 0f;
        }

        public void Close()
        {
            Enabled = false;
            m_loads.Clear();
        }

        public void DebugDraw()
        {
        }

        public void Draw()
        {
        }
    }
}
