/*
 * XML definition data grouping owned areas into named sets, each with a faction tag, an optional
 * permission set, and areas placed by integer X, Y and Side.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.SafeZones
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetAreaOwnershipComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Set")]
    public List<OwnedAreaSet> OwnedAreaSets;

    public class OwnedAreaSet
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public string FactionTag;
      public SerializableDefinitionId? PermissionSet;
      /// <summary>
      /// Areas sit directly inside their set as Area elements, with no wrapping list element.
      /// </summary>
      [XmlElement("Area")]
      public List<OwnedArea> Areas;
    }

    public struct OwnedArea
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public int X;
      [XmlAttribute]
      public int Y;
      [XmlAttribute]
      public int Side;
    }
  }
}
