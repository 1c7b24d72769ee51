/*
 * Shows up to two tracked quests of the local character as stacked panels on the HUD and tells the
 * HUD marker renderer which environment items to highlight for them. Static quest events and
 * controller changes all funnel into UpdateScreen, which rebuilds the panel list from the quest
 * component's active quests each time instead of patching it. Panels and their condition labels
 * are pooled: on rebuild they are removed from Controls and queued, then dequeued and refilled
 * before any new one is made. The set of gatherable subtypes is shared state, filled during the
 * rebuild and pushed to the HUD marker renderer either at once or by a retried scheduled callback.
 */
using System.Collections.Generic;
using System.Text;
using Medieval.Entities.Components.Quests;
using Medieval.Entities.Components.Quests.Conditions;
using Sandbox;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Game;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud
{
    class MyHudQuestTrackerControl : MyGuiControlParent
    {
        /// <summary>
        /// Pool of panels that are detached from Controls but kept for reuse by the next
        /// UpdateScreen.
        /// </summary>
        Queue<SingleQuestTrackerControl> m_unusedTrackers = new Queue<SingleQuestTrackerControl>();
        /// <summary>
        /// Panels currently shown, in top-to-bottom order; every entry is also in Controls.
        /// </summary>
        List<SingleQuestTrackerControl> m_trackers = new List<SingleQuestTrackerControl>();
        /// <summary>
        /// Subtype ids of items to highlight, gathered from the shown quests; a set, so an item
        /// needed by both quests is listed once.
        /// </summary>
        HashSet<MyStringHash> m_gatherables = new HashSet<MyStringHash>();

        public MyHudQuestTrackerControl()
            : base(size: new Vector2(0.3f, 0.5f))
        {
            // Subscribing here means the control reacts to quest events from construction on; if a
            // local character already exists, the panels are also filled at once.
            Register();
            OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
        }

        public void Register()
        {
            MyQuestEntityComponent.OnQuestComponentInitialized += MyQuestEntityComponent_OnQuestComponentInitialized;
            MyQuestEntityComponent.OnQuestStarted += MyQuestEntityComponent_QuestStarted;
            MyQuestEntityComponent.OnQuestUpdated += MyQuestEntityComponent_QuestUpdated;
            MyQuestEntityComponent.OnQuestCompleted += MyQuestEntityComponent_QuestCompleted;
            MyQuestEntityComponent.OnQuestTrackedChanged += MyQuestEntityComponent_QuestTrackedChanged;

            // Without a session or local character there is nothing to show yet; a later
            // OnQuestComponentInitialized fills the panels.
            if (MySession.Static != null && MySession.Static.LocalCharacter != null)
            {
                var questComponent = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
                if (questComponent != null)
                {
                    UpdateScreen(questComponent);
                }
            }
        }

        public void Unregister()
        {
            MyQuestEntityComponent.OnQuestComponentInitialized -= MyQuestEntityComponent_OnQuestComponentInitialized;
            MyQuestEntityComponent.OnQuestStarted -= MyQuestEntityComponent_QuestStarted;
            MyQuestEntityComponent.OnQuestUpdated -= MyQuestEntityComponent_QuestUpdated;
            MyQuestEntityComponent.OnQuestCompleted -= MyQuestEntityComponent_QuestCompleted;
            MyQuestEntityComponent.OnQuestTrackedChanged -= MyQuestEntityComponent_QuestTrackedChanged;

            // Only the current local character's controller is detached here; ControlTaken
            // handlers added for other entities in OnQuestComponentInitialized stay attached.
            if (MySession.Static.LocalCharacter != null)
            {
                var control = MySession.Static.LocalCharacter.Components.Get<Sandbox.Game.EntityComponents.MyEntityControllerComponentBase>();
                if (control != null)
                {
                    control.ControlTaken -= Identity_OnControllerChanged;
                }
            }
        }

        /// <summary>
        /// Fires when any entity whose quest component was initialized is taken over; the panels
        /// refresh only if the newly controlled entity is the local character.
        /// </summary>
        void Identity_OnControllerChanged(Sandbox.Game.Players.MyIdentity newIdentity)
        {
            var controlledEntity = newIdentity.ControlledEntity;
            if (MySession.Static != null && MySession.Static.LocalCharacter != null && MySession.Static.LocalCharacter == controlledEntity)
            {
                var questComponent = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
                if (questComponent != null)
                {
                    UpdateScreen(questComponent);
                }
            }
        }

        private void MyQuestEntityComponent_OnQuestComponentInitialized(MyQuestEntityComponent questComponent)
        {
            // Hooks ControlTaken for every entity that gets a quest component, not just the local
            // one, so switching control to that entity later still refreshes the panels.
            questComponent.Entity.Components.Get<Sandbox.Game.EntityComponents.MyEntityControllerComponentBase>().ControlTaken += Identity_OnControllerChanged;

            if (MySession.Static.LocalCharacter == questComponent.Entity)
            {
                UpdateScreen(questComponent);
            }
        }

        /// <summary>
        /// The started, updated, completed and tracked-changed handlers all filter on the local
        /// character and then rebuild everything; the subtype id and cause arguments are not read.
        /// </summary>
        void MyQuestEntityComponent_QuestStarted(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId)
        {
            if (questComponent.Entity != MySession.Static.LocalCharacter)
            {
                return;
            }
            UpdateScreen(questComponent);
        }

        void MyQuestEntityComponent_QuestUpdated(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId)
        {
            if (questComponent.Entity != MySession.Static.LocalCharacter)
            {
                return;
            }
            UpdateScreen(questComponent);
        }

        void MyQuestEntityComponent_QuestCompleted(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId, CompletionCause completionCause)
        {
            if (questComponent.Entity != MySession.Static.LocalCharacter)
            {
                return;
            }
            UpdateScreen(questComponent);
        }

        void MyQuestEntityComponent_QuestTrackedChanged(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId, bool isTracked)
        {
            if (questComponent.Entity != MySession.Static.LocalCharacter)
            {
                return;
            }
            UpdateScreen(questComponent);
        }

        /// <summary>
        /// Re-run the rebuild when this control is resized so the layout starts from the new
        /// half-size offset.
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            if (MySession.Static != null && MySession.Static.LocalCharacter != null)
            {
                var questComponent = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>();
                if (questComponent != null)
                {
                    UpdateScreen(questComponent);
                }
            }
        }

        public override void Update()
        {
            base.Update();
        }

        private void UpdateScreen(MyQuestEntityComponent questComponent)
        {
            // Detach every shown panel and return it to the pool before rebuilding; the gatherable
            // set is cleared too so items from quests no longer shown stop being highlighted.
            foreach (var tracker in m_trackers)
            {
                Controls.Remove(tracker);
                m_unusedTrackers.Enqueue(tracker);
            }
            m_trackers.Clear();

            m_gatherables.Clear();

            // Stacking starts at -0.5 * Size, the top-left corner when positions are measured from
            // this control's center.
            Vector2 controlPos = -0.5f * Size;
            int maxQuests = 2;
            foreach (var quest in questComponent.ActiveQuests)
            {
                if (quest.IsTracked)
                {
                    // Post-decrement caps the panels at two: with maxQuests 2 the first tracked
                    // quest sees 2 and leaves 1, the second sees 1 and leaves 0, the third sees 0
                    // and breaks. Untracked quests do not count.
                    if(maxQuests-- <= 0)
                        break;
                    // Collected after the cap check, so only quests that get a panel contribute
                    // highlighted items.
                    CollectGatherables(quest.CurrentStepCondition, m_gatherables);
                    SingleQuestTrackerControl newTracker = null;
                    if (!m_unusedTrackers.TryDequeue(out newTracker))
                    {
                        newTracker = new SingleQuestTrackerControl(new Vector2(Size.X, 0.2f));
                    }
                    // UpdateForQuest resizes the panel to its content, so it must run before the
                    // panel is positioned and its height read.
                    newTracker.UpdateForQuest(quest);
                    m_trackers.Add(newTracker);
                    Controls.Add(newTracker);
                    newTracker.Position = controlPos;
                    // Next panel goes below this one plus a 0.03 gap; e.g. a first panel 0.22 tall
                    // at y = -0.25 puts the second at y = 0.
                    controlPos += new Vector2(0, newTracker.Size.Y + 0.03f);
                }
            }

            // The HUD screen or its marker renderer may not exist yet; in that case the push is
            // retried later with the same gatherable set.
            var screen = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>();
            if (screen != null && screen.HudMarkerRenderer != null)
            {
                screen.HudMarkerRenderer.ShouldDrawGatherableIndicators = m_gatherables.Count > 0;

                screen.HudMarkerRenderer.IndicatedGatherables.Clear();

                foreach (var gatherable in m_gatherables)
                {
                    screen.HudMarkerRenderer.IndicatedGatherables.Add(gatherable);
                }
            }
            else
            {
                // Schedules UpdateGatherables, which retries the push and schedules itself again
                // until the HUD screen and renderer exist.
                VRage.Systems.MyUpdateComponent.Static.Schedule(UpdateGatherables, 100);
            }
           
        }

        /// <summary>
        /// Reads m_gatherables when it runs, so it pushes whatever the latest rebuild collected,
        /// not the set at the moment of scheduling.
        /// </summary>
        void UpdateGatherables(long interval)
        {
            var screen = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>();
            if (screen != null && screen.HudMarkerRenderer != null)
            {
                screen.HudMarkerRenderer.ShouldDrawGatherableIndicators = m_gatherables.Count > 0;

                screen.HudMarkerRenderer.IndicatedGatherables.Clear();

                foreach (var gatherable in m_gatherables)
                {
                    screen.HudMarkerRenderer.IndicatedGatherables.Add(gatherable);
                }
            }
            else
            {
                VRage.Systems.MyUpdateComponent.Static.Schedule(UpdateGatherables, 100);
            }
        }

        /// <summary>
        /// Walks a condition tree depth-first: gather conditions add their highlighted item
        /// subtypes, composites recurse into each child, any other condition type adds nothing.
        /// </summary>
        void CollectGatherables(MyQuestConditionBase condition, HashSet<MyStringHash> gatherables)
        {
            if (condition is MyQuestConditionGather gatherCondition)
            {
                // A gather condition already met no longer highlights its items.
                if (gatherCondition.IsCompleted)
                    return;

                var gatherDef = gatherCondition.Definition as Medieval.Definitions.Quests.Conditions.MyQuestConditionGatherDefinition;
                if (gatherDef.HighlightedEnvironmentItems != null)
                {
                    foreach (var gatherable in gatherDef.HighlightedEnvironmentItems)
                        gatherables.Add(gatherable.SubtypeId);
                }
            }
            else if (condition is MyQuestConditionComposite composite)
            {
                foreach (var child in composite.Children)
                {
                    CollectGatherables(child, gatherables);
                }
            }
        }

        /// <summary>
        /// One quest panel: dark background, title with step progress, short step description and
        /// one label per condition line, resized to fit its text.
        /// </summary>
        class SingleQuestTrackerControl : MyGuiControlParent
        {
            MyGuiControlLabel m_titleLabel;
            MyGuiControlLabel m_descriptionLabel;
            MyGuiControlImage m_backgroundControl;

            List<MyGuiControlLabel> m_conditionLabels = new List<MyGuiControlLabel>();
            /// <summary>
            /// Condition labels detached on the previous update, reused before new ones are made;
            /// reused labels keep the style and white color mask set when they were created.
            /// </summary>
            Queue<MyGuiControlLabel> m_unusedConditionLabels = new Queue<MyGuiControlLabel>();

            public SingleQuestTrackerControl(Vector2 size) : base(size: size)
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;

                var backgroundTexture = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
                MyGuiCompositeTexture skinTexture;
                if(MyGuiSkinManager.Skin != null && MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("WhiteGradient"), out skinTexture))
                    backgroundTexture = skinTexture;
                m_backgroundControl = new MyGuiControlImage(backgroundTexture: backgroundTexture);
                // Background is padded by the texture's minimum size so it extends past the
                // panel's own bounds.
                m_backgroundControl.Size = Size + backgroundTexture.MinSizeGui;
                m_backgroundControl.ColorMask = new Color(Color.Black, 0.8f);
                Controls.Add(m_backgroundControl);

                // Initial layout from the top-left corner; UpdateForQuest lays the labels out
                // again once the real height is known.
                Vector2 controlPos = new Vector2(-0.5f * Size.X, -0.5f * Size.Y);

                m_titleLabel = new MyGuiControlLabel(position: controlPos,
                    size: new Vector2(Size.X, 0.1f),
                    font: MyGuiConstants.DEFAULT_FONT,
                    textScale: 0.8f,
                    originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);

                m_titleLabel.ApplyStyle(MyStringId.GetOrCompute("QuestTrackerTitle"));
                Controls.Add(m_titleLabel);
             
                controlPos.Y += m_titleLabel.Size.Y;
                
                m_descriptionLabel = new MyGuiControlLabel(position: controlPos,
                  size: new Vector2(Size.X, 0.5f),
                  font: MyGuiConstants.DEFAULT_FONT,
                  textScale: 0.7f,
                  originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);

                m_descriptionLabel.ApplyStyle(MyStringId.GetOrCompute("QuestTrackerText"));
                m_descriptionLabel.Wordwrap(Size.X);
                Controls.Add(m_descriptionLabel);
            }

            protected override void OnSizeChanged()
            {
                base.OnSizeChanged();
                // Padding here is 1.5 times the texture minimum size, larger than the padding used
                // in the constructor.
                m_backgroundControl.Size = Size + m_backgroundControl.BackgroundTexture.MinSizeGui * 1.5f;
            }

            public void UpdateForQuest(MyQuest quest)
            {
                var questCount = quest.Definition.Steps.Count;
                var questIndex = quest.CurrentStepIndex;
                // The step index is zero-based, so it is shifted by one for display: index 0 of 3
                // steps passes 1 and 3 to the step-count text.
                m_titleLabel.Text = $"({MyTexts.GetString(MyMedievalTexts.QuestTracker_StepCount, questIndex + 1, questCount)}) {quest.Definition.DisplayNameText}";
                m_descriptionLabel.Text = MyKeysToString.ProcessString(quest.CurrentStepDescriptionShort);
                m_descriptionLabel.Wordwrap(Size.X);

                // Return all condition labels from the previous quest to the pool before building
                // new ones.
                foreach (var label in m_conditionLabels)
                {
                    Controls.Remove(label);
                    m_unusedConditionLabels.Enqueue(label);
                }

                m_conditionLabels.Clear();

                // A step with no condition shows only title and description, and the panel keeps
                // its previous size and label positions.
                if (quest.CurrentStepCondition == null)
                    return;

                var conditionLabelOffset = 0f;

                var conditionDescriptions = quest.CurrentStepCondition.GetDescription();
                foreach (var conditionDescription in conditionDescriptions)
                {
                    MyGuiControlLabel conditionLabel = null;
                    if (!m_unusedConditionLabels.TryDequeue(out conditionLabel))
                    {
                        conditionLabel = new MyGuiControlLabel(position: Vector2.Zero,
                            font: MyGuiConstants.DEFAULT_FONT,
                            textScale: 0.7f);
                        conditionLabel.ApplyStyle(MyStringId.GetOrCompute("QuestTrackerText"));
                        conditionLabel.ColorMask = new Vector4(1f, 1f, 1f, 1f);
                    }
                    conditionLabel.Text = MyKeysToString.ProcessString(conditionDescription);
                    // Conditions wrap 0.02 narrower than the description, and each label is sized
                    // to its wrapped text so the heights can be summed.
                    conditionLabel.Wordwrap(Size.X - 0.02f);
                    var textSize = conditionLabel.GetTextSize();
                    conditionLabel.Size = textSize;
                    m_conditionLabels.Add(conditionLabel);
                    Controls.Add(conditionLabel);
                    conditionLabelOffset += conditionLabel.Size.Y;
                }

                // Panel height is title height + description text height + a 0.01 gap + all
                // condition heights; e.g. 0.1 + 0.05 + 0.01 + 2 × 0.03 = 0.22.
                var totalY = m_titleLabel.Size.Y;
                var textSizeD = m_descriptionLabel.GetTextSize();
                totalY += textSizeD.Y;
                totalY += 0.01f;
                totalY += conditionLabelOffset;

                // Only the height changes; width stays as set at construction. UpdateScreen reads
                // this height to place the next panel.
                Size = new Vector2(Size.X, totalY);

                // The half-size offset changed with the new height, so every label is positioned
                // again from the new top-left corner, in the same order the heights were summed.
                Vector2 controlPos = -0.5f * Size;

                m_titleLabel.Position = controlPos;
                controlPos += new Vector2(0, m_titleLabel.Size.Y);


                m_descriptionLabel.Position = controlPos;
                controlPos += new Vector2(0, textSizeD.Y);

                controlPos.Y += 0.01f;

                foreach (var conditionLabel in m_conditionLabels)
                {
                    conditionLabel.Position = controlPos;
                    controlPos += new Vector2(0, conditionLabel.Size.Y);
                }
            }
        }
    }
}
