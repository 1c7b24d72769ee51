/*
 * Callback contract for being told when a grid block's structural state changes.
 */
using VRage.Entity.Block;

namespace Medieval.Entities.Components.Grid
{
    public interface IMyBlockStateWatcher
    {
        void OnBlockStateChange(MyGridBuildingComponent buildingComp, BlockId blockId, MyBlockStructuralState structuralState);
    }
}
