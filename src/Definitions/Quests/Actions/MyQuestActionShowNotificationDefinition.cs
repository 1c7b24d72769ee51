/*
 * Quest action definition for a notification: a localized text id, a sound cue and a delay for
 * that sound. Init reads all three from the builder after the base copies Weight.
 */
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using VRage.Audio;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Actions
{
    [MyQuestActionDefinitionType(typeof(MyObjectBuilder_QuestActionShowNotificationDefinition))]
    public class MyQuestActionShowNotificationDefinition : MyQuestActionBaseDefinition
    {
        public MyStringId Text { get; private set; }
        public MyCueId SoundCue { get; private set; }
        public long SoundDelay { get; private set; }

        public override void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            base.Init(builder);
            var actionBuilder = builder as MyObjectBuilder_QuestActionShowNotificationDefinition;
            // The text string becomes a MyStringId and SoundCueId is wrapped in a new MyCueId.
            // SoundDelay is copied as a long with no unit conversion, and a builder of another
            // type makes actionBuilder null, so this line throws.
            Text = MyStringId.GetOrCompute(actionBuilder.Text);
            SoundCue = new MyCueId(actionBuilder.SoundCueId);
            SoundDelay = actionBuilder.SoundDelay;
        }

        public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestActionShowNotification);
    }
}
