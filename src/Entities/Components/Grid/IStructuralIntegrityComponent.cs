using VRage.Entity.Block;

namespace Medieval.Entities.Components.Grid
{
    /// <summary>
    /// A grid's structural integrity: the load that its blocks carry.
    /// </summary>
    public interface IStructuralIntegrityComponent
    {
        /// <summary>
        /// Returns the block's load as a normalized value.
        /// </summary>
        float GetNormalizedLoadForBlock(BlockId blockId);
    }
}
