/*
 * Shows an entity's stat component as a stack of stat bars with a row of effect icons along the
 * bottom edge, tracking the local character unless other targets are allowed. Assigning
 * TrackedStatComponent moves the effect event handlers to the new component, refills the
 * per-category effect cache and rebuilds every child control. Effect add and remove events update
 * the cache and rebuild only the icon row. Each Update re-targets when needed, refreshes icon
 * duration ratios and drops icons of inactive effects. Size changes restack the bars from the
 * top-left corner and lay the icons out from the bottom-left corner.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.GUI.Hud;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using Sandbox.Game.GUI;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.Game.Components;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud
{
    public class MyHudControlStats : MyGuiControlParent
    {
        /// <summary>
        /// Bar controls in creation order, stacked top to bottom; each one has
        /// statControl_SizeChanged attached until RecreateControls unregisters it.
        /// </summary>
        private List<MyHudControlStat> m_trackedStats = new List<MyHudControlStat>();
        private List<MyEffectControl> m_effects = new List<MyEffectControl>();
        /// <summary>
        /// Holds one effect per category: OnEffectAdded overwrites an earlier effect of the same
        /// category, while the setter uses Add, which throws if the component reports two effects
        /// with one category.
        /// </summary>
        private Dictionary<MyStringHash, MyEntityEffect> m_effectCache = new Dictionary<MyStringHash, MyEntityEffect>();
        private MyEntityStatComponent m_trackedStatComponent;
        private MyGuiControlLabel m_nameLabel;
        /// <summary>
        /// Debug draw state seen by the previous Update; a change forces a full rebuild because
        /// debug draw also shows non-public effects.
        /// </summary>
        private bool m_debugEnabled;

        /// <summary>
        /// When false, Update switches tracking back to the local character's component whenever
        /// another entity's component is assigned.
        /// </summary>
        public bool AllowOtherTargets
        {
            get;
            set;
        }

        public MyEntityStatComponent TrackedStatComponent
        {
            get
            {
                return m_trackedStatComponent;
            }
            set
            {
                // Assigning the same instance returns before any rebuild, so Update assigns null
                // and then the component again to force a refresh.
                if (m_trackedStatComponent == value)
                    return;
                if (m_trackedStatComponent != null)
                {
                    m_trackedStatComponent.OnEffectAdded -= m_statComponent_OnEffectAdded;
                    m_trackedStatComponent.OnEffectRemoved -= m_statComponent_OnEffectRemoved;
                    m_trackedStatComponent = null;
                }
                m_trackedStatComponent = value;
                // The cache is cleared even when the new value is null, so no icons survive a
                // detach.
                m_effectCache.Clear();
                if (m_trackedStatComponent != null)
                {
                    m_trackedStatComponent.OnEffectAdded += m_statComponent_OnEffectAdded;
                    m_trackedStatComponent.OnEffectRemoved += m_statComponent_OnEffectRemoved;
                    foreach (MyEntityEffect effect in m_trackedStatComponent.GetEffects())
                        m_effectCache.Add(effect.Definition.Category, effect);
                }
                // Runs after the cache is filled so RecreateBuffs builds icons from the new
                // component's effects.
                RecreateControls();
            }
        }

        public override void Update()
        {
            base.Update();
            if (m_nameLabel != null)
            {
                // Keeps the name label 0.01 above the top-left corner, since Size can change after
                // the label was placed.
                Vector2 topLeft = -0.5f * Size;
                m_nameLabel.Position = topLeft - new Vector2(0.0f, 0.01f);
            }
            bool debugDrawChanged = m_debugEnabled != MyDebugDrawSettings.ENABLE_DEBUG_DRAW;
            m_debugEnabled = MyDebugDrawSettings.ENABLE_DEBUG_DRAW;
            // && binds tighter than ||, so this runs when a foreign target is tracked while not
            // allowed, or when the debug draw flag has just toggled.
            if (!AllowOtherTargets && m_trackedStatComponent?.Entity != MySession.Static.LocalCharacter || debugDrawChanged)
            {
                // No target or a disallowed one means retargeting to the local character;
                // otherwise only debug draw changed, and the null-then-restore pair below rebuilds
                // the same component.
                if (TrackedStatComponent == null || !AllowOtherTargets && m_trackedStatComponent?.Entity != MySession.Static.LocalCharacter)
                {
                    TrackedStatComponent = MySession.Static?.LocalCharacter?.Get<MyEntityStatComponent>();
                }
                else
                {
                    MyEntityStatComponent current = TrackedStatComponent;
                    TrackedStatComponent = null;
                    TrackedStatComponent = current;
                }
            }
            // Walks backwards so RemoveAt does not shift an unvisited control into the current
            // index.
            for (int index = m_effects.Count - 1; index >= 0; --index)
            {
                MyEffectControl control = m_effects[index];
                MyEntityEffect userData = control.UserData as MyEntityEffect;
                if (userData != null)
                {
                    if (!userData.IsActive)
                    {
                        m_effects.RemoveAt(index);
                        Controls.Remove(control);
                    }
                    else if (userData.Definition.Duration.HasValue)
                    {
                        // Remaining fraction of the duration: a 10 s effect active for 4 s gives 1
                        // - 0.4 = 0.6; after 12 s it gives -0.2, clamped to 0.
                        float remainingRatio = 1f - (float)(userData.TimeSinceActivation.TotalSeconds / userData.Definition.Duration.Value.TotalSeconds);
                        control.Ratio = MathHelper.Clamp(remainingRatio, 0.0f, 1f);
                    }
                }
            }
        }

        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            base.Draw(transitionAlpha, backgroundTransitionAlpha);
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            // Restacks bars with the same 0.001 gap that RecreateControls uses, starting at the
            // top-left corner.
            Vector2 barPosition = -0.5f * Size;
            foreach (MyHudControlStat trackedStat in m_trackedStats)
            {
                trackedStat.Position = barPosition;
                barPosition.Y += trackedStat.Size.Y + 1f / 1000f;
            }
            GetEnvelopingSize();
            // Uses the same ordering as RecreateBuffs, then places icons left to right from the
            // bottom-left corner, each offset by its width times its index.
            m_effects.Sort((e1, e2) =>
            {
                MyEntityEffect userData1 = e1.UserData as MyEntityEffect;
                MyEntityEffect userData2 = e2.UserData as MyEntityEffect;
                return CompareEffects(userData1, userData2);
            });
            int effectIndex = 0;
            Vector2 effectRowStart = new Vector2(-0.5f * Size.X, 0.5f * Size.Y);
            foreach (MyGuiControlBase effect in m_effects)
            {
                Vector2 effectPosition = effectRowStart + new Vector2(effect.Size.X * effectIndex++, 0.0f);
                effect.Position = effectPosition;
            }
        }

        private void RecreateControls()
        {
            foreach (MyHudControlStat trackedStat in m_trackedStats)
            {
                trackedStat.SizeChanged -= statControl_SizeChanged;
                trackedStat.Unregister();
            }
            m_trackedStats.Clear();
            foreach (MyGuiControlBase effect in m_effects)
                Controls.Remove(effect);
            m_effects.Clear();
            // Also drops the old name label; a new one is created below once a component is
            // tracked.
            Controls.Clear();
            if (m_trackedStatComponent == null)
                return;
            Vector2 barPosition = -0.5f * Size;
            // Styles cycle by bar index, so the fourth bar uses StatBar_1 again.
            string[] barStyles = new string[3]
            {
        "StatBar_1",
        "StatBar_2",
        "StatBar_3"
            };
            m_nameLabel = new MyGuiControlLabel();
            m_nameLabel.ApplyStyle(MyStringId.GetOrCompute("QuestInformationName"));
            m_nameLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
            m_nameLabel.Position = barPosition - new Vector2(0.0f, 0.01f);
            // Falls back to DisplayNameText when DisplayName is null, then to the localized
            // unknown-target text when the result is blank.
            m_nameLabel.Text = m_trackedStatComponent.Entity.DisplayName ?? m_trackedStatComponent.Entity.DisplayNameText;
            if (string.IsNullOrWhiteSpace(m_nameLabel.Text))
                m_nameLabel.Text = MyTexts.GetString(MyMedievalTexts.HudControlStatus_UnknownTarget);
            // The name is only shown when other targets are allowed, since otherwise it is always
            // the local character.
            m_nameLabel.Visible = AllowOtherTargets;
            Controls.Add(m_nameLabel);
            // One bar per HUD stat definition; a definition is skipped entirely when the component
            // lacks its main or gain stat or the matching clamped stat.
            foreach (MyHudStatDefinition statDefinition in MyDefinitionManager.GetOfType<MyHudStatDefinition>())
            {
                Dictionary<MyStringHash, MyEntityStat> stats = new Dictionary<MyStringHash, MyEntityStat>(MyStringHash.Comparer);
                MyEntityStat stat = null;
                if (statDefinition.MainStat != null)
                {
                    if (!m_trackedStatComponent.TryGetStat(statDefinition.MainStat.StatId, out stat))
                        continue;
                    stats[statDefinition.MainStat.StatId] = stat;
                    if (!m_trackedStatComponent.TryGetStat(statDefinition.MainStat.ClampedStatId, out stat))
                        continue;
                    stats[statDefinition.MainStat.ClampedStatId] = stat;
                }
                if (statDefinition.GainStat != null)
                {
                    if (!m_trackedStatComponent.TryGetStat(statDefinition.GainStat.StatId, out stat))
                        continue;
                    stats[statDefinition.GainStat.StatId] = stat;
                    if (!m_trackedStatComponent.TryGetStat(statDefinition.GainStat.ClampedStatId, out stat))
                        continue;
                    stats[statDefinition.GainStat.ClampedStatId] = stat;
                }
                MyHudControlStat barControl = new MyHudControlStat();
                barControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                barControl.Position = barPosition;
                barControl.Size = new Vector2(0.1f, 0.02f);
                barControl.SizeChanged += statControl_SizeChanged;
                // Init receives every stat the definition needs, keyed by stat id.
                barControl.Init(statDefinition, stats, barStyles[m_trackedStats.Count % barStyles.Length]);
                MyTooltip barTooltip = new MyTooltip();
                barTooltip.AddTitle(statDefinition.DisplayNameText);
                barTooltip.AddLine(statDefinition.DescriptionText);
                barControl.SetToolTip(barTooltip);
                m_trackedStats.Add(barControl);
                Controls.Add(barControl);
                // The next bar goes 0.001 below this one.
                barPosition.Y += barControl.Size.Y + 1f / 1000f;
            }
            RecreateBuffs();
            // Panel height is the bar stack plus 0.002, a 22-pixel term scaled by
            // GUI_OPTIMAL_SIZE.Y, and 0.03; two 0.02 bars give 0.042 + 0.002 + 0.03 = 0.074 plus
            // the pixel term.
            Vector2 envelopingSize = GetEnvelopingSize();
            envelopingSize.Y += 0.002f;
            envelopingSize.Y += 22f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            envelopingSize.Y += 0.03f;
            Size = envelopingSize;
        }

        /// <summary>
        /// Width is the widest bar and height sums each bar's height plus 0.001; with no bars the
        /// result is zero.
        /// </summary>
        private Vector2 GetEnvelopingSize()
        {
            Vector2 size = Vector2.Zero;
            foreach (MyHudControlStat trackedStat in m_trackedStats)
            {
                size.X = Math.Max(trackedStat.Size.X, size.X);
                size.Y += trackedStat.Size.Y + 1f / 1000f;
            }
            return size;
        }

        /// <summary>
        /// Any bar resize recomputes the panel size with the same padding as RecreateControls.
        /// </summary>
        private void statControl_SizeChanged(IMyGuiControlsOwner resizedControl, Vector2 newSize)
        {
            Vector2 envelopingSize = GetEnvelopingSize();
            envelopingSize.Y += 0.002f;
            envelopingSize.Y += 22f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y;
            envelopingSize.Y += 0.03f;
            Size = envelopingSize;
        }

        private void RecreateBuffs()
        {
            foreach (MyEffectControl effect in m_effects)
                Controls.Remove(effect);
            m_effects.Clear();
            int iconIndex = 0;
            float iconHeight = 0.0325f;
            // Icons are 0.0325 tall and three quarters as wide, about 0.0244.
            Vector2 iconSize = new Vector2(iconHeight / 1.33333337306976f, iconHeight);
            Vector2 rowStart = new Vector2(-0.5f * Size.X, 0.5f * Size.Y);
            List<MyEntityEffect> sortedEffects = new List<MyEntityEffect>(m_effectCache.Values);
            sortedEffects.Sort(new Comparison<MyEntityEffect>(CompareEffects));
            foreach (MyEntityEffect effect in sortedEffects)
            {
                // Inactive effects get no icon, and non-public ones only appear while debug draw
                // is on.
                if ((effect.Definition.Public || MyDebugDrawSettings.ENABLE_DEBUG_DRAW) && effect.IsActive)
                {
                    // iconIndex only advances for shown effects, so skipped effects leave no gap
                    // in the row.
                    Vector2 iconPosition = rowStart + new Vector2(iconSize.X * iconIndex++, 0.0f);
                    string[] icons = effect.Definition.Icons;
                    // Definitions without icons get the shared center texture.
                    if (icons == null)
                        icons = new string[1]
                        {
              "Textures\\HUD\\StatsAndEffects\\Stats_Center.png"
                        };
                    MyEffectControl effectControl = new MyEffectControl(icons, effect.Definition.EffectType);
                    effectControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
                    effectControl.Position = iconPosition;
                    effectControl.Size = iconSize;
                    effectControl.UserData = effect;
                    string tooltipTitle = effect.Definition.DisplayNameText;
                    // Falls back to the definition id so the tooltip never has a blank title.
                    if (string.IsNullOrWhiteSpace(tooltipTitle))
                        tooltipTitle = effect.Definition.Id.ToString();
                    MyTooltip effectTooltip = new MyTooltip();
                    effectTooltip.AddTitle(tooltipTitle);
                    effectTooltip.AddLine(effect.Definition.DescriptionText);
                    effectControl.SetToolTip(effectTooltip);
                    if (effect.Definition.Duration.HasValue)
                    {
                        float remainingRatio = 1f - (float)(effect.TimeSinceActivation.TotalSeconds / effect.Definition.Duration.Value.TotalSeconds);
                        effectControl.Ratio = MathHelper.Clamp(remainingRatio, 0.0f, 1f);
                    }
                    Controls.Add(effectControl);
                    m_effects.Add(effectControl);
                }
            }
        }

        /// <summary>
        /// Orders by effect type, then by shorter duration; effects without a duration count as
        /// double.MaxValue and sort last within their type, so 5 s, 30 s, unlimited.
        /// </summary>
        private int CompareEffects(MyEntityEffect effect1, MyEntityEffect effect2)
        {
            int typeOrder = effect1.Definition.EffectType.CompareTo(effect2.Definition.EffectType);
            if (typeOrder != 0)
                return typeOrder;
            double duration1 = effect1.Definition.Duration.HasValue ? effect1.Definition.Duration.Value.TotalSeconds : double.MaxValue;
            double duration2 = effect2.Definition.Duration.HasValue ? effect2.Definition.Duration.Value.TotalSeconds : double.MaxValue;
            return duration1.CompareTo(duration2);
        }

        private void m_statComponent_OnEffectRemoved(
          MyEntityStatComponent statComponent,
          MyStringHash effectCategory,
          MyEntityEffect effect)
        {
            // Events for non-public effects are ignored outside debug draw; removal is by
            // category, so whatever effect the cache holds for that category is dropped.
            if (!effect.Definition.Public && !MyDebugDrawSettings.ENABLE_DEBUG_DRAW)
                return;
            m_effectCache.Remove(effectCategory);
            RecreateBuffs();
        }

        private void m_statComponent_OnEffectAdded(
          MyEntityStatComponent statComponent,
          MyStringHash effectCategory,
          MyEntityEffect effect)
        {
            if (!effect.Definition.Public && !MyDebugDrawSettings.ENABLE_DEBUG_DRAW)
                return;
            // The indexer replaces any earlier effect of this category rather than throwing.
            m_effectCache[effectCategory] = effect;
            RecreateBuffs();
        }
    }
}
