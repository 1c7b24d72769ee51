/*
 * Component definition with an owner-only flag and an optional waypoint definition id, which is
 * null when omitted.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_WaypointComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public bool OnlyOwner;
    public SerializableDefinitionId? Waypoint;
  }
}
