/*
 * Holds a block's integrity figures and derives its built, damaged and functional flags by
 * comparing them.
 */
namespace Medieval.Entities.Components.Grid
{
    public class MyBlockStructuralState
    {
        public uint MaxIntegrity { get; internal set; }
        public uint BuildIntegrity { get; internal set; }                        
        public uint ActualIntegrity { get; internal set; }
        public float CriticalIntegrityRatio { get; internal set; }

        public bool IsFullyBuilt { get { return BuildIntegrity >= MaxIntegrity; } }
        public bool HasDamage { get { return ActualIntegrity < BuildIntegrity; } }
        /// <summary>
        /// Max 100 at ratio 0.25 needs actual integrity of at least 25.
        /// </summary>
        public bool IsFunctional { get { return ActualIntegrity >= MaxIntegrity * CriticalIntegrityRatio; } }
    }
}
