// Placeholders of part "obsG" for types owned by other parts; the lead deletes this folder.
using VRage.ObjectBuilders;

namespace VRage.Game
{
  public class MyObjectBuilder_ToolbarItem : MyObjectBuilder_Base { }

  public class MyObjectBuilder_ToolbarItemDefinition : MyObjectBuilder_ToolbarItem
  {
    public SerializableDefinitionId DefinitionId;
  }
}



