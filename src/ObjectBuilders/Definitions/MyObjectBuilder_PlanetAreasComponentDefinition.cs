using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_PlanetAreasComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public int NumAreas;
    public int NumRegions;
    public float AreaSize = float.NaN;
  }
}
