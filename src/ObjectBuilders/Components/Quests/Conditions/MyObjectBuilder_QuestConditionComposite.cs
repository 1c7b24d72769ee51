using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_QuestConditionComposite : MyObjectBuilder_QuestConditionBase
  {
    public MySerializableList<MyObjectBuilder_QuestConditionBase> Children;
  }
}
