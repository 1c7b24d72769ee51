/*
 * Add-controller action with a minimum respawn list count that defaults to 3, and a respawn
 * builder type that reaches XML only through a string property.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ExploreRespawnsAction : MyObjectBuilder_CMA_AddController
  {
    public int MinListRespawnCount = 3;

    [XmlIgnore]
    public MyObjectBuilderType RespawnType;

    /// <summary>
    /// A null type writes null; null or empty text reads back as the default type, and any other
    /// text goes through MyObjectBuilderType.Parse.
    /// </summary>
    [XmlElement("RespawnType")]
    public string RespawnTypeString
    {
      get => RespawnType.IsNull ? null : RespawnType.ToString();
      set => RespawnType = string.IsNullOrEmpty(value) ? default : MyObjectBuilderType.Parse(value);
    }
  }
}
