/*
 * Definition data for a unique entity component, holding one Tag string.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_UniqueEntityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string Tag;
  }
}
