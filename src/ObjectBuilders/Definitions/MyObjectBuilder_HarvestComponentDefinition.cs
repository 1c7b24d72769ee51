/*
 * Harvest component settings: an optional cooldown that is null when the element is omitted, and
 * an effect given by name.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HarvestComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public TimeDefinition? HarvestCooldown;
    public string HarvestEffect;
  }
}
