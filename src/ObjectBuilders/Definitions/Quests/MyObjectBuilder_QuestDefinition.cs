/*
 * A quest definition: flags for abandoning, repeating, and enabling fail and success conditions,
 * plus tags and action lists for start, fail and success, each wrapped with Action items.
 * FailCondition, SuccessCondition and each step's Condition are declared with the base condition
 * type, so the XML type name chooses the concrete condition. Action entries work the same way
 * through the base action type.
 */
using System.Xml.Serialization;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    public bool IsAbandonable;
    public bool IsRepeatable;
    public bool FailConditionsEnabled;
    public bool SuccessConditionsEnabled;
    [XmlArrayItem("Tag")]
    public string[] Tags;
    [XmlArrayItem("Action")]
    public MyObjectBuilder_QuestActionBaseDefinition[] StartActions;
    public MyObjectBuilder_QuestConditionBaseDefinition FailCondition;
    [XmlArrayItem("Action")]
    public MyObjectBuilder_QuestActionBaseDefinition[] FailActions;
    public MyObjectBuilder_QuestConditionBaseDefinition SuccessCondition;
    [XmlArrayItem("Action")]
    public MyObjectBuilder_QuestActionBaseDefinition[] SuccessActions;
    [XmlArrayItem("Step")]
    public QuestStepDefinition[] Steps;

    /// <summary>
    /// Each step pairs a full and a short description and Image entries with one condition and its
    /// own actions.
    /// </summary>
    public class QuestStepDefinition
    {
      public string FullDescription;
      public string ShortDescription;
      [XmlArrayItem("Image")]
      public string[] Images;
      public MyObjectBuilder_QuestConditionBaseDefinition Condition;
      [XmlArrayItem("Action")]
      public MyObjectBuilder_QuestActionBaseDefinition[] Actions;
    }
  }
}
