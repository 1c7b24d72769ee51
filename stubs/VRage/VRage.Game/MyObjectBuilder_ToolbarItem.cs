// Stand-in for the engine's VRage.Game: the object builders of toolbar items (by definition, inventory item, animation, rope).
using VRage.ObjectBuilders;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ToolbarItem : MyObjectBuilder_Base { }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ToolbarItemDefinition : MyObjectBuilder_ToolbarItem
    {
        public SerializableDefinitionId DefinitionId;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ToolbarItemInventoryItem : MyObjectBuilder_ToolbarItemDefinition
    {
        public uint? ItemId;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ToolbarItemAnimation : MyObjectBuilder_ToolbarItemDefinition { }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ToolbarItemRope : MyObjectBuilder_ToolbarItemDefinition { }
}
