/*
 * Definition that names a gather action hint and a gather sound as strings.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GatherableDefinition : MyObjectBuilder_DefinitionBase
  {
    public string GatherActionHint;
    public string GatherSound;
  }
}
