/*
 * Context menu condition holding a respawn builder type, which XML reads and writes only through
 * the RespawnTypeString element.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RespawnTypeCondition : MyObjectBuilder_ContextMenuCondition
  {
    [XmlIgnore]
    public MyObjectBuilderType RespawnType;

    [XmlElement("RespawnType")]
    public string RespawnTypeString
    {
      // A null type writes null; null or empty text reads back as the default type, and any other
      // text is parsed by MyObjectBuilderType.Parse.
      get => RespawnType.IsNull ? null : RespawnType.ToString();
      set => RespawnType = string.IsNullOrEmpty(value) ? default : MyObjectBuilderType.Parse(value);
    }
  }
}
