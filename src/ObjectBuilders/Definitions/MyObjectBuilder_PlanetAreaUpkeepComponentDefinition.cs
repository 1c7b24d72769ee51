/*
 * Upkeep settings for planet areas: factions listed as Tag elements, and a prepaid tax that stays
 * 60 when the XML omits it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetAreaUpkeepComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Tag")]
    public List<string> TaxFreeFactions;
    public int DefaultPrepaidTax = 60;
  }
}
