/*
 * Multi-component data for a signpost: optional text with color, size and value, and an optional
 * id for a displayed item definition.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SignpostComponent : MyObjectBuilder_MultiComponent
  {
    public SignpostText Text;
    public SerializableDefinitionId? DisplayedItem;

    public class SignpostText
    {
      public string Color;
      public float Size;
      public string Value;
    }
  }
}
