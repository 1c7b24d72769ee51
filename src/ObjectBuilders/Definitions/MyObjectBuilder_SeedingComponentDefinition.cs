/*
 * Seeding settings: a list of offset vectors, each written as an Offset element, plus an optional
 * cooldown and an effect name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SeedingComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Offset")]
    public List<SerializableVector3> SeedingOffsets;
    public TimeDefinition? SeedingCooldown;
    public string SeedingEffect;
  }
}
