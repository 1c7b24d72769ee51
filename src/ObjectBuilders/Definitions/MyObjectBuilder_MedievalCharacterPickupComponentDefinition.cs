/*
 * Character pickup settings read from XML: which items can be picked up and how long each takes,
 * which tools are excluded, and where a wheel graphic sits and how fast it spins. Items and tools
 * are matched by TypeId and SubtypeId strings, which are given as attributes.
 */
using Sandbox.Definitions.Components.Character;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MedievalCharacterPickupComponentDefinition : MyObjectBuilder_CharacterPickupComponentDefinition
  {
    [XmlArrayItem("Item")]
    public List<PickableItem> PickableItems;
    [XmlArrayItem("Tool")]
    public List<BlacklistedTool> ToolBlacklist;
    public WheelDef Wheel;

    /// <summary>
    /// This is a struct, so reading an entry from PickableItems yields a copy. To change an entry,
    /// write it back through the list indexer.
    /// </summary>
    public struct PickableItem
    {
      [XmlAttribute]
      public string TypeId;
      [XmlAttribute]
      public string SubtypeId;
      [XmlAttribute]
      public int PickupTime;
    }

    public struct BlacklistedTool
    {
      [XmlAttribute]
      public string TypeId;
      [XmlAttribute]
      public string SubtypeId;
    }

    public class WheelDef
    {
      public float PosX;
      public float PosY;
      public string Texture;
      public int Size;
      public float Scale;
      public float RadiansPerSecond;
    }
  }
}
