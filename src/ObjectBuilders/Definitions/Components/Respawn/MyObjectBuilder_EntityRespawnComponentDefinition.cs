/*
 * Respawn component definition listing destruction event names as Event items and naming a camera
 * dummy.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Respawn
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_EntityRespawnComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Event")]
    public string[] DestructionEvents;
    public string CameraDummy;
  }
}
