/*
 * Context menu definition that lists its main controllers by definition id, with a context type, a
 * style name, an optional position and a closable flag.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ContextMenuDefinition : MyObjectBuilder_DefinitionBase
  {
    [XmlElement("MainController")]
    public List<SerializableDefinitionId> MainControllers;
    public string ContextType;
    public string StyleName;
    public Vector2? Position;
    public bool CanBeClosed;

    /// <summary>
    /// Recomputed on every read; being read-only, it is not serialized.
    /// </summary>
    public MyStringId StyleNameId => MyStringId.GetOrCompute(StyleName);
  }
}
