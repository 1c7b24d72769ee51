/*
 * Settings for a farming session component as read from XML. Every numeric setting is nullable, so
 * an omitted element stays null rather than zero.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FarmingSystemDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public float? MaxFarmSlope;
    public float? MinFarmDistance;
    public float? MaxPlantingDistance;
    public float? VoxelChangeRadius;
    public string PlowedMaterial;
    public string PlantedMaterial;
    public string ExhaustedMaterial;
    public string FarmableItemType;
    /// <summary>
    /// Each entry is a Material element inside a PlowableMaterials wrapper, and PlantableMaterials
    /// below uses the same layout.
    /// </summary>
    [XmlArrayItem("Material")]
    public List<string> PlowableMaterials;
    [XmlArrayItem("Material")]
    public List<string> PlantableMaterials;
  }
}
