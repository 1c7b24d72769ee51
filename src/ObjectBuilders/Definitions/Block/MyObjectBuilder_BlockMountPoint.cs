/*
 * XML form of a mount point: a block side and a Start/End pair of 2D vectors, plus Default and
 * Enabled flags.
 */
using VRage.Definitions.Block;
using System.Xml.Serialization;
using VRage.ObjectBuilders.Definitions.Grid;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Block
{
  public class MyObjectBuilder_BlockMountPoint
  {
    [XmlAttribute]
    public BlockSideEnum Side;
    public Vector2 Start;
    public Vector2 End;
    [XmlAttribute]
    public bool Default;
    /// <summary>
    /// The initializer makes a mount point with no Enabled attribute in the XML deserialize as
    /// enabled.
    /// </summary>
    [XmlAttribute]
    public bool Enabled = true;
  }
}
