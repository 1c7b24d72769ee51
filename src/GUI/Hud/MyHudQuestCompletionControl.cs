/*
 * Shows a large centred label when a quest notification arrives, fading it in, holding and fading
 * it out over four seconds of game time. The notification handler sets the text, schedules the cue
 * to play after the given delay and restarts the fade timer. Each Draw subtracts the game time
 * elapsed since the previous draw from the remaining fade time and derives the label alpha from
 * it. The handler is registered in the constructor and removed both in OnRemoving and in the
 * finalizer.
 */
using Medieval.Entities.Components.Quests.Actions;
using Sandbox.Graphics.GUI;
using System;
using VRage;
using VRage.Audio;
using VRage.Engine;
using VRage.Systems;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud
{
    internal class MyHudQuestCompletionControl : MyGuiControlParent
    {
        MyGuiControlLabel m_questCompletedLabel;
        TimeSpan m_lastFrameTime = new TimeSpan(0);

        /// <summary>
        /// One second of fade-in, two seconds fully visible, one second of fade-out.
        /// </summary>
        const float TotalFadeDuration = 4f;
        const float SubFadeDuration = 1f;
        float m_fadeTime = 0;
        /// <summary>
        /// Holds the cue until the scheduled PlaySoundEffect call; a newer notification overwrites
        /// it.
        /// </summary>
        MyCueId m_audioToPlay;

        public MyHudQuestCompletionControl() : base()
        {
            OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            Size = new Vector2(1, 1);

            Vector2 pos = new Vector2(0, -0.2f);
            m_questCompletedLabel = new MyGuiControlLabel(
                pos,
                new Vector2(1, 1),
                null,
                null,
                1.8f,
                MyGuiConstants.DEFAULT_FONT,
                null,
                MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);

            m_questCompletedLabel.ApplyStyle(MyStringId.GetOrCompute("QuestCompletionTitle"));
            Controls.Add(m_questCompletedLabel);

            Register();
        }

        ~MyHudQuestCompletionControl()
        {
            Unregister();
        }

        public override void OnRemoving(bool cleanUp = true)
        {
            // Removing an event handler that is not subscribed does nothing, so calling Unregister
            // again from the finalizer is harmless.
            Unregister();
            base.OnRemoving(cleanUp);
        }

        public void Register()
        {
            MyQuestActionShowNotification.OnShowNotification += MyQuestActionShowNotification_OnShowNotification;
        }

        public void Unregister()
        {
            MyQuestActionShowNotification.OnShowNotification -= MyQuestActionShowNotification_OnShowNotification;
        }

        private void MyQuestActionShowNotification_OnShowNotification(string text, MyCueId cueId, long delay)
        {
            m_questCompletedLabel.Text = text;

            m_audioToPlay = cueId;
            MyUpdateComponent.Static.Schedule(PlaySoundEffect, delay);

            m_fadeTime = TotalFadeDuration;
            // Resetting the reference time means the first Draw counts only time since the
            // notification, not time since an older draw.
            m_lastFrameTime = Sandbox.Game.World.MySession.Static.ElapsedGameTime;
        }

        void PlaySoundEffect(long deltaFrames)
        {
            Sandbox.Game.GUI.MyGuiAudio.PlaySound(m_audioToPlay);
        }

        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            float deltaTime = (float)(Sandbox.Game.World.MySession.Static.ElapsedGameTime - m_lastFrameTime).TotalSeconds;
            // A negative difference, with game time behind the stored time, is treated as no time
            // passed.
            deltaTime = Math.Max(deltaTime, 0);

            m_fadeTime -= deltaTime;
            m_fadeTime = Math.Max(m_fadeTime, 0);
            m_lastFrameTime = Sandbox.Game.World.MySession.Static.ElapsedGameTime;

            if (m_fadeTime > 0)
            {
                // fade in
                if (m_fadeTime > TotalFadeDuration - SubFadeDuration)
                {
                    // Here m_fadeTime lies in (3, 4], so x runs from 0 to 1; at m_fadeTime 3.5, x
                    // is 0.5 and alpha is 0.25.
                    float x = TotalFadeDuration - m_fadeTime;
                    m_questCompletedLabel.Alpha = MathHelper.Lerp(0f, 1f, x * x);
                }
                // wait while showing
                else if (m_fadeTime > SubFadeDuration)
                {
                    m_questCompletedLabel.Alpha = 1f;
                }
                // fade out
                else
                {
                    // Here m_fadeTime lies in (0, 1]; at 0.5, x is 0.5 and alpha is 1 - 0.25 =
                    // 0.75.
                    float x = SubFadeDuration - m_fadeTime;
                    m_questCompletedLabel.Alpha = MathHelper.Lerp(1f, 0f, x * x);
                }
            }
            else
            {
                m_questCompletedLabel.Alpha = 0;
            }
            base.Draw(transitionAlpha, backgroundTransitionAlpha);
        }
    }
}
