/*
 * Seed bag hand item definition: an optional growable id, the voxel materials it supports, and
 * mappings from voxel to seed.
 */
using Sandbox.ObjectBuilders.Definitions;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SeedBagHandItemDefinition : MyObjectBuilder_HandItemDefinition
  {
    public SerializableDefinitionId? GrowableDefinitionId;
    [XmlElement("SupportedVoxelMaterial")]
    public List<SerializableDefinitionId> SupportedVoxelMaterials;
    /// <summary>
    /// Each mapping is a repeated Seed element whose Voxel and Seed ids are child elements.
    /// </summary>
    [XmlElement("Seed")]
    public List<SeedMapping> Seeds;

    public struct SeedMapping
    {
      public SerializableDefinitionId Voxel;
      public SerializableDefinitionId Seed;
    }
  }
}
