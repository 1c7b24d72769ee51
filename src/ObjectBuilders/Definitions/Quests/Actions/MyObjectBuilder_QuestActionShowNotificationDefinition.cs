/*
 * A notification action with text, a sound cue id and a SoundDelay held as a long. All three are
 * child elements, not attributes.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Actions.ShowNotification")]
  public class MyObjectBuilder_QuestActionShowNotificationDefinition : MyObjectBuilder_QuestActionBaseDefinition
  {
    public string Text;
    public string SoundCueId;
    public long SoundDelay;
  }
}
