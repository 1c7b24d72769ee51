/*
 * Keychain session settings. ListsPerPlayer keeps its initializer value of 3 when the XML omits
 * it.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_KeychainSystemDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public int ListsPerPlayer = 3;
  }
}
