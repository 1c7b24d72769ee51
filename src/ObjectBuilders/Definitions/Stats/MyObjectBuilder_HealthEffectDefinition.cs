using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Stats
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_HealthEffectDefinition : MyObjectBuilder_EntityStatEffectDefinition
  {
    public float? HealthToFoodRatio;
    public TimeDefinition? RegenCooldown;
  }
}
