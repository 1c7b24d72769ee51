/*
 * Block definition builder for buildable blocks. It holds rotation, integrity, mount point
 * settings, progress models, required components and voxel placement. Most scalar settings are
 * nullable, so a definition can omit them and leave them null after reading.
 */
using VRage.ObjectBuilders.Definitions.Block;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Grid;

namespace Medieval.ObjectBuilders.Definitions.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BuildableBlockDefinition : MyObjectBuilder_BlockDefinition
  {
    public MyRotationMode? Rotation;
    public float? CriticalIntegrityRatio;
    public uint? MaxIntegrity;
    public MyMountpointRule? MountpointRule;
    /// <summary>
    /// Mount points are read from MountPoint items inside a MountPoints list element.
    /// </summary>
    [XmlArrayItem("MountPoint")]
    public List<MyObjectBuilder_BlockMountPoint> MountPoints;
    [XmlArrayItem("Model")]
    public List<BuildProgressModel> BuildProgressModels;
    [XmlArrayItem("Component")]
    public Component[] Components;
    public float? BuildMultiplier;
    public PlacementSettings? VoxelPlacement;

    /// <summary>
    /// One build progress stage: two float bounds and a model file path, all stored as XML
    /// attributes.
    /// </summary>
    public struct BuildProgressModel
    {
      [XmlAttribute]
      public float UpperBound;
      [XmlAttribute]
      public float BuildPercentUpperBound;
      [XmlAttribute]
      public string File;
    }

    /// <summary>
    /// The XmlType name keeps this nested struct from clashing, in XML type naming, with other
    /// types named Component.
    /// </summary>
    [XmlType("BuildableBlockComponent")]
    public struct Component
    {
      public SerializableDefinitionId Definition;
      [XmlAttribute]
      public int Count;
      /// <summary>
      /// Nullable, so a component entry can leave out the returned item.
      /// </summary>
      public SerializableDefinitionId? ReturnedItem;
    }
  }
}
