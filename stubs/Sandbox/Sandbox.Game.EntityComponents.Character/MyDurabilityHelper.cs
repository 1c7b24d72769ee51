// Stand-in for the engine's Sandbox.Game.EntityComponents.Character: MyDurabilityHelper, which has no durability loss tables, so tools lose nothing.
using VRage.Definitions;
using VRage.Definitions.Engine;

namespace Sandbox.Game.EntityComponents.Character
{
    public static class MyDurabilityHelper
    {
        public static int GetDurabilityLoss(MyPhysicalMaterialDefinition toolMaterial, MyPhysicalMaterialDefinition targetMaterial) => 0;

        public static int GetDurabilityLoss(MyPhysicalMaterialDefinition toolMaterial, MyVoxelMaterialDefinition voxelMaterial) => 0;
    }
}
