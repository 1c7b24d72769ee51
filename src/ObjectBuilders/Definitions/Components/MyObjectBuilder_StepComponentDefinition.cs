/*
 * Step component definition for footsteps. It lists step bones, maps voxel and physical materials
 * to per-movement-state effects, and maps voxel materials to left and right foot decals. Nullable
 * step thresholds and a nullable maximum footprint count are left null when omitted.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_StepComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Bone")]
    public StepBone[] StepBones;
    [XmlArrayItem("Mapping")]
    public MaterialToEffect[] MaterialToEffects;
    /// <summary>
    /// Both thresholds are nullable and independent, so either one may be given without the other.
    /// </summary>
    public float? LowerStepThreshold;
    public float? HigherStepThreshold;
    [XmlArrayItem("Mapping")]
    public FootprintMapping[] FootprintsMapping;
    public uint? MaxFootprintsCount;

    /// <summary>
    /// Bone name, postfix and left-foot flag, all stored as attributes of a Bone item.
    /// </summary>
    public struct StepBone
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public string Postfix;
      [XmlAttribute]
      public bool IsLeftFoot;
    }

    public struct MaterialToEffect
    {
      /// <summary>
      /// Because this uses XmlElement rather than an array item, each repeated VoxelMaterial
      /// element inside a Mapping adds one entry. PhysicalMaterial elements below work the same
      /// way.
      /// </summary>
      [XmlElement("VoxelMaterial")]
      public string[] VoxelMaterial;
      [XmlElement("PhysicalMaterial")]
      public string[] PhysicalMaterials;
      /// <summary>
      /// Effects for this material set, each read from an Effect item.
      /// </summary>
      [XmlArrayItem("Effect")]
      public StepEffect[] StepEffects;
    }

    /// <summary>
    /// Pairs a character movement state name with the event name to use, both as attributes.
    /// </summary>
    public struct StepEffect
    {
      [XmlAttribute]
      public string CharacterMovementState;
      [XmlAttribute]
      public string EventName;
    }

    /// <summary>
    /// Left and right foot decal names for one voxel material, all stored as attributes.
    /// </summary>
    public struct FootprintMapping
    {
      [XmlAttribute]
      public string VoxelMaterial;
      [XmlAttribute]
      public string LeftFootDecal;
      [XmlAttribute]
      public string RightFootDecal;
    }
  }
}
