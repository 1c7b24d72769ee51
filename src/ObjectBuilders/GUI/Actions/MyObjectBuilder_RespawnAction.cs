/*
 * Context menu action with one flag, SpawnInLastRespawn, which is false unless the XML sets it.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RespawnAction : MyObjectBuilder_ContextMenuAction
  {
    public bool SpawnInLastRespawn;
  }
}
