/*
 * Quest condition builder that nests other condition builders in Children. A whole condition tree
 * is therefore saved recursively, with each child keeping its own fields.
 */
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestConditionComposite : MyObjectBuilder_QuestConditionBase
  {
    public MySerializableList<MyObjectBuilder_QuestConditionBase> Children;
  }
}
