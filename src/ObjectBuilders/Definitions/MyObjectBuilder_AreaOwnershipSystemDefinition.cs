/*
 * Session settings for area ownership, holding the contested time in minutes.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaOwnershipSystemDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public float ContestedTimeInMinutes;
  }
}
