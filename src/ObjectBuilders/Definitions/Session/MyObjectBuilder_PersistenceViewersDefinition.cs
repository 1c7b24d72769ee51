/*
 * Persistence viewer settings: a minimum ballistic speed, an extension time, whether views are
 * removed on sleep, tags, and two camera ranges.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PersistenceViewersDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public double MinBallisticSpeed;
    public float ExtensionTime;
    public bool RemoveViewOnSleep;
    [XmlArrayItem("Tag")]
    public List<string> Tags = new List<string>();
    public int CameraRange;
    public int CameraRange0;
  }
}
