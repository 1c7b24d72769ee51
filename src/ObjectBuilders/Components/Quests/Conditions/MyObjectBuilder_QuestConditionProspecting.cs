using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_QuestConditionProspecting : MyObjectBuilder_QuestConditionBase
  {
    public Vector3D? OreDepositPosition;
    public SerializableDefinitionId? OreDepositMaterial;
  }
}
