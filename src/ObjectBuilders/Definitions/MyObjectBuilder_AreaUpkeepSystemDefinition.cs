/*
 * Area upkeep settings: a time unit, points per unit, a cap on payable units, notification options
 * for the owner and allies, and point values per resource.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaUpkeepSystemDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public TimeDefinition? TimeUnit;
    public int? PointsPerTimeUnit;
    public int? MaxPayableTimeUnits;
    public bool? NotifyOwner;
    public bool? NotifyOwnersAllies;
    public float? NotifyAtPercentage;
    [XmlArrayItem("Resource")]
    public List<ResourcePoints> PointsPerResource;

    /// <summary>
    /// One Resource element per entry, identified by TypeId and SubtypeId attributes, with its
    /// point Value.
    /// </summary>
    public struct ResourcePoints
    {
      [XmlAttribute]
      public string TypeId;
      [XmlAttribute]
      public string SubtypeId;
      [XmlAttribute]
      public int Value;
    }
  }
}
