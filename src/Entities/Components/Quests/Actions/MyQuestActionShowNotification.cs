/*
 * Raises the static OnShowNotification event with the localized text, the sound cue and the sound
 * delay from the definition, so that a subscriber can show the notification. It runs only when the
 * quest owner is the local character, so only that player's machine raises the event. Nothing
 * happens if no subscriber is attached.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
using VRage;
using VRage.Audio;

namespace Medieval.Entities.Components.Quests.Actions;

[MyQuestActionType(typeof(MyObjectBuilder_QuestActionShowNotification))]
public class MyQuestActionShowNotification : MyQuestActionBase
{
    /// <summary>
    /// Receives the text after localization, the cue to play and the delay taken from the
    /// definition's SoundDelay.
    /// </summary>
    public delegate void ShowNotificationDelegate(string text, MyCueId cueId, long delay);

    public static event ShowNotificationDelegate OnShowNotification;

    public override void Init(MyQuestActionBaseDefinition definition)
    {
        base.Init(definition);
        _ = m_definition;
    }

    public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
    {
        if (owner.Entity != MySession.Static.LocalCharacter)
        {
            return;
        }

        MyQuestActionShowNotificationDefinition myQuestActionShowNotificationDefinition = m_definition as MyQuestActionShowNotificationDefinition;
        if (OnShowNotification != null)
        {
            // MyTexts.GetString turns the definition's Text id into the localized string before it
            // is passed on.
            OnShowNotification(MyTexts.GetString(myQuestActionShowNotificationDefinition.Text), myQuestActionShowNotificationDefinition.SoundCue, myQuestActionShowNotificationDefinition.SoundDelay);
        }
    }
}
