/*
 * Definition builder listing items for block generation. Each item has a key, a definition id, an
 * optional block position, positions to check, a rotation and tag-based replacement rules.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.BlockGeneration
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AdditionalBlocksDefinition : MyObjectBuilder_DefinitionBase
  {
    [XmlArrayItem("Item")]
    public List<GenerateBlockItem> GenerateBlockItems;

    public class GenerateBlockItem
    {
      [XmlAttribute]
      public string Key;
      public SerializableDefinitionId Id;
      /// <summary>
      /// Nullable, so an item may omit a fixed block position.
      /// </summary>
      public Vector3I? BlockPosition;
      /// <summary>
      /// Each checked position is read from a Position element inside the list.
      /// </summary>
      [XmlArrayItem("Position")]
      public List<Vector3I> PositionsToCheck;
      public Vector3 Rotation;
      /// <summary>
      /// Each rule is read from a Replace element; see ReplaceItem for its match tags and target
      /// definition.
      /// </summary>
      [XmlArrayItem("Replace")]
      public List<ReplaceItem> ReplaceItems;
    }
  }
}
