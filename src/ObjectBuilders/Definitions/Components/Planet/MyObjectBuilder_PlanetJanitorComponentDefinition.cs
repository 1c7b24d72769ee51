/*
 * Planet janitor component definition with two nullable handling flags, for inside the planet and
 * outside the atmosphere. It also holds a blacklist of tags, each read from a Tag item.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Planet
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetJanitorComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public bool? HandleInsidePlanet;
    public bool? HandleOutsideAtmosphere;
    [XmlArrayItem("Tag")]
    public List<string> Blacklist;
  }
}
