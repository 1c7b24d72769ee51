using VRage.Entity.Block;

namespace Medieval.Entities.Components.Grid
{
    /// <summary>
    /// The interface name spells "lntegrity" with a lowercase L. References must use it exactly as
    /// written.
    /// </summary>
    public interface IStructurallntegrityComponent
    {
        /// <summary>
        /// Returns the block's load as a normalized value.
        /// </summary>
        float GetNormalizedLoadForBlock(BlockId blockId);
    }
}
