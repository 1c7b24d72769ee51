/*
 * Shows the new-game screen as a horizontal carousel of scenario presets and starts a game from
 * the preset the player picks. Preset data comes from MyScenarioPresetManager into a sorted list,
 * and on every Draw two pools of seven reusable panels, one for default presets and one for the
 * rest, are filled from that list around the selected index. Scrolling is a small state machine
 * shared by HandleInput, the input actions and Update: input sets a target offset, Update moves
 * the fractional offset toward it and then eases it to a whole step, and each whole step shifts
 * the selected index with wraparound. Playing a preset either loads a workshop world or resolves
 * the preset's mods and starts a local session behind a loading screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Engine.Analytics;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Medieval.GUI.MainMenu.ScenarioPresets;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions;
using VRage;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Input;
using VRage.Game.ModAPI;
using VRage.GameServices;
using VRage.Input;
using VRage.Input.Devices.Mouse;
using VRage.Library.Utils;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ParallelWorkers;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.MainMenu
{
    /// <summary>
    /// Scrolling by drag, wheel, page, arrow or panel click needs more than three presets; with
    /// three or fewer, every preset is drawn in a fixed slot.
    /// </summary>
    public class MyNewGameScreen : MyGuiScreenBase
    {
        /// <summary>
        /// Scroll position in range from -1 to 1.
        /// </summary>
        float m_lerp = 0;
        /// <summary>
        /// Target for m_lerp, in panel steps relative to the selected preset; UpdateAccumulator
        /// clamps it to -3..3. Each whole step taken lowers its magnitude by one, so it holds what
        /// remains of the move.
        /// </summary>
        float m_accumulator = 0;
        /// <summary>
        /// Set while the settling phase runs, in which m_lerp eases over 0.3 seconds to -1, 0 or 1;
        /// null otherwise.
        /// </summary>
        DateTime? m_scrollFinishTime = null;
        /// <summary>
        /// m_lerp at the moment settling began, the start point of that ease.
        /// </summary>
        float m_lerpAtFinish = 0;
        /// <summary>
        /// Speed of m_lerp while it moves toward m_accumulator; each update it moves 20% of the way
        /// toward m_accumulator.
        /// </summary>
        float m_velocity = 0;

        MyGuiControlImageButton m_backButton;

        /// <summary>
        /// Non-null while the left button is held with more than three presets; Update skips the
        /// scroll animation in that time.
        /// </summary>
        DateTime? m_mouseDownTime = null;
        /// <summary>
        /// Press position, normalized to 0..1 of the mouse area; the drag only moves panels once
        /// the pointer is more than 0.01 away from it (squared length above 0.0001).
        /// </summary>
        Vector2 m_mouseDownPosition;
        /// <summary>
        /// Position from the previous update, used for the per-update drag delta and for the
        /// release speed.
        /// </summary>
        Vector2 m_lastMousePosition;
        /// <summary>
        /// Index picked with Left/Right ahead of the animation; while set, Draw focuses that
        /// preset's start button instead of the selected one. Settling clears it.
        /// </summary>
        int? m_targetIndex = null;

        /// <summary>
        /// Index into m_data of the centered preset. The setter plays a sound only when the value
        /// changes; HandlePresetCreated writes m_selectedPreset directly, so no sound plays there.
        /// </summary>
        int SelectedPreset
        {
            get
            {
                return m_selectedPreset;
            }
            set
            {
                if (m_selectedPreset != value)
                {
                    m_selectedPreset = value;
                    MyGuiAudio.Static.PlaySound(GuiSounds.MouseOver);
                }
            }
        }

        /// <summary>
        /// All presets from the manager, sorted with the presets that have an Order first,
        /// ascending, then the rest by DisplayName.
        /// </summary>
        List<MyScenarioPreset> m_data = new List<MyScenarioPreset>();
        /// <summary>
        /// Seven panels for non-default presets. Draw shows at most seven presets (selected ±3), so
        /// each pool can hold every one of them.
        /// </summary>
        List<MyScenarioPresetControl> m_presets = new List<MyScenarioPresetControl>();
        List<MyScenarioPresetControl> m_defaultPresets = new List<MyScenarioPresetControl>();

        private int m_selectedPreset = 1;

        /// <summary>
        /// Panel centers for offsets -4..4 from the selected preset, about 0.28 to 0.30 apart, with
        /// the center slot shifted slightly on Y. Offsets ±4 lie past the 0.96 cutoff in Draw, so
        /// they only serve as the far end of a slide.
        /// </summary>
        private Dictionary<int, Vector2> m_positionMapping = new Dictionary<int, Vector2>();

        public MyNewGameScreen() 
            : base()
        {
            EnabledBackgroundFade = true;
            m_isTopScreen = true;

            m_positionMapping[-4] = new Vector2(-1.14f, 0.0f);
            m_positionMapping[-3] = new Vector2(-0.86f, 0.0f);
            m_positionMapping[-2] = new Vector2(-0.58f, 0.0f);
            m_positionMapping[-1] = new Vector2(-0.30f, 0.0f);
            m_positionMapping[0] = new Vector2(0.0f, -0.015f);
            m_positionMapping[1] = new Vector2(0.30f, 0.0f);
            m_positionMapping[2] = new Vector2(0.58f, 0.0f);
            m_positionMapping[3] = new Vector2(0.86f, 0.0f);
            m_positionMapping[4] = new Vector2(1.14f, 0.0f);

            RecreateControls(true);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Cleared first so each pool holds exactly the seven panels created below.
            m_presets.Clear();
            m_defaultPresets.Clear();
            
            for (int i = 0; i < 7; i++)
            {
                m_presets.Add(CreatePanel(""));
            }

            for (int i = 0; i < 7; i++)
            {
                m_defaultPresets.Add(CreatePanel("", true));
            }
            // Index 1 is the home position, the middle one of three presets.
            SelectedPreset = 1;

            // The fullscreen coordinate is shifted by half a unit on both axes, into the
            // screen-centered space the panel positions in m_positionMapping use.
            Vector2 buttonPosition = MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM, 54, 54) - 0.5f * Vector2.One;
            m_backButton = new MyGuiControlImageButton();
            m_backButton.ApplyStyle("DecoratedPanel_Button");
            m_backButton.Text = MyTexts.GetString(MyMedievalTexts.ScreenSearch_Back);
            m_backButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
            m_backButton.Position = buttonPosition;
            m_backButton.ButtonClicked += HandleBackClicked;
            Controls.Add(m_backButton);

            m_data.Clear();
            m_data.AddRange(MyScenarioPresetManager.Static.ScenarioPresets);
            // Presets with an Order come first in ascending order, then those without, by
            // DisplayName. Example: Order 2, Order 5, then "Alpha", "Beta".
            m_data.Sort((x, y) =>
            {
                if (x.Order.HasValue && y.Order.HasValue)
                    return x.Order.Value.CompareTo(y.Order.Value);
                if (x.Order.HasValue)
                    return -1;
                if (y.Order.HasValue)
                    return 1;
                return x.DisplayName.CompareTo(y.DisplayName);
            });

            // With exactly three presets nothing scrolls, so the middle one is selected; otherwise
            // a selection past the end is pulled back to the last preset.
            if (m_data.Count == 3)
            {
                SelectedPreset = 1;
            }
            else if (SelectedPreset >= m_data.Count)
            {
                SelectedPreset = m_data.Count - 1;
            }
        }

        /// <summary>
        /// Creates a panel, wires its click, play, customize and delete events to this screen and
        /// adds it to Controls. Default-preset panels start opaque and visible, others hidden; Draw
        /// resets alpha and visibility each frame.
        /// </summary>
        MyScenarioPresetControl CreatePanel(string preset, bool defaultPreset = false)
        {
            MyScenarioPresetControl newPanel = new MyScenarioPresetControl(defaultPreset);
            newPanel.Size = new Vector2(400.0f, 500.0f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            newPanel.Title = preset;
            newPanel.OnMouseClicked += HandlePanelClicked;
            newPanel.Alpha = defaultPreset ? 1 : 0;
            newPanel.Visible = newPanel.Alpha > 0;
            newPanel.OnPlayClicked += HandlePlayScenarioClicked;
            newPanel.OnCustomizeClicked += HandleCustomizeScenarioClicked;
            newPanel.OnDeleteClicked += HandleDeleteScenarioClicked;
            Controls.Add(newPanel);
            return newPanel;
        }

        /// <summary>
        /// When the screen is unhidden, OnShow runs again to reload the presets and resubscribe;
        /// clearing FocusedControl lets Draw give focus to the selected panel again.
        /// </summary>
        public override bool UnhideScreen()
        {
            bool result = base.UnhideScreen();
            if (result)
            {
                OnShow();
                FocusedControl = null;
            }
            return result;
        }

        protected override void OnShow()
        {
            base.OnShow();
            
            // Reloaded on every show so the list reflects presets added or removed while the
            // screen was not shown.
            m_data.Clear();
            m_data.AddRange(MyScenarioPresetManager.Static.ScenarioPresets);
            m_data.Sort((x, y) =>
            {
                if (x.Order.HasValue && y.Order.HasValue)
                    return x.Order.Value.CompareTo(y.Order.Value);
                if (x.Order.HasValue)
                    return -1;
                if (y.Order.HasValue)
                    return 1;
                return x.DisplayName.CompareTo(y.DisplayName);
            });

            if (m_data.Count == 3)
            {
                SelectedPreset = 1;
            }
            else if (SelectedPreset >= m_data.Count)
            {
                SelectedPreset = m_data.Count - 1;
            }

            // Subscribed on every show and removed in OnClosed. Any earlier subscription is removed
            // first, so showing again without closing in between keeps a single subscription.
            MyScenarioPresetManager.Static.OnPresetAdded -= HandlePresetCreated;
            MyScenarioPresetManager.Static.OnPresetRemoved -= HandlePresetRemoved;
            MyScenarioPresetManager.Static.OnPresetAdded += HandlePresetCreated;
            MyScenarioPresetManager.Static.OnPresetRemoved += HandlePresetRemoved;
        }

        protected override void OnClosed()
        {
            MyScenarioPresetManager.Static.OnPresetAdded -= HandlePresetCreated;
            MyScenarioPresetManager.Static.OnPresetRemoved -= HandlePresetRemoved;
            base.OnClosed();
        }

        public override string GetFriendlyName()
        {
            return "New Game Screen";
        }

        /// <summary>
        /// Wheel actions move by their analog amount, page actions by three steps, Left/Right and
        /// next/previous control by one step, Home returns to index 1 and Delete asks to delete the
        /// selected preset.
        /// </summary>
        protected override void SetupInput()
        {
            base.SetupInput();
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ScrollUp"), ScrollPrev);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("ScrollDown"), ScrollNext);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("PreviousPage"), StepPreviousPage);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("NextPage"), StepNextPage);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("Left"), SelectLeft);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("Right"), SelectRight);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("Home"), ReturnToHome);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("Delete"), DeleteSelectedPreset);

            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("NextControl"), SelectRight);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("PreviousControl"), SelectLeft);

        }

        /// <summary>
        /// Dragging with the left button moves the carousel directly; releasing turns the last
        /// movement into a fling that Update animates.
        /// </summary>
        public override void HandleInput(bool receivedFocusInThisUpdate)
        {
            if (MyInput.Static.IsMouseDown(MyMouseButtons.Left) && m_data.Count > 3)
            {
                Vector2 screenArea = MyInput.Static.GetMouseAreaSize();
                Vector2 mousePosition = MyInput.Static.GetMousePosition() / screenArea;
                if (m_mouseDownTime == null)
                {
                    m_mouseDownTime = DateTime.Now;
                    m_mouseDownPosition = mousePosition;
                }
                else
                {
                    // The press position is only a threshold; once passed, each update moves by
                    // the delta from the last position.
                    Vector2 diff = mousePosition - m_mouseDownPosition;
                    if (diff.LengthSquared() > 0.0001f)
                    {
                        Vector2 delta = mousePosition - m_lastMousePosition;

                        // Moving the pointer right lowers m_lerp, which slides panels right, so
                        // they follow the pointer; a drag of MinimumSize.X makes one whole step.
                        m_lerp -= (delta.X / MyScenarioPresetControl.MinimumSize.X);

                        // Crossing ±1 commits one step: the selection moves by one with
                        // wraparound, and m_lerp and m_accumulator each move one unit toward zero.
                        // Example: with 10 presets, selected 9 and m_lerp 1.05 becomes selected 0
                        // and m_lerp 0.05.
                        if (m_lerp >= 1f || m_lerp <= -1f)
                        {
                            m_accumulator -= Math.Sign(m_accumulator);
                            SelectedPreset += Math.Sign(m_lerp);
                            m_lerp -= Math.Sign(m_lerp);
                            if (SelectedPreset >= m_data.Count)
                                SelectedPreset -= m_data.Count;
                            if (SelectedPreset < 0)
                                SelectedPreset += m_data.Count;
                        }
                    }
                }
                m_lastMousePosition = mousePosition;
            }
            else if (m_data.Count > 3 && m_mouseDownTime != null)
            {
                Vector2 screenArea = MyInput.Static.GetMouseAreaSize();
                Vector2 mousePosition = MyInput.Static.GetMousePosition() / screenArea;

                Vector2 diff = mousePosition - m_lastMousePosition;

                m_accumulator = -(diff.X / MyScenarioPresetControl.MinimumSize.X) * 10;
                m_accumulator = MathHelper.Clamp(m_accumulator, -3, 3) + m_lerp;
                m_velocity = m_accumulator;

                m_mouseDownTime = null;
            }

            base.HandleInput(receivedFocusInThisUpdate);
        }

        /// <summary>
        /// Runs three phases: move toward m_accumulator, settle to a whole step, or start settling
        /// for a leftover offset. Each phase is followed by the same step commit as in HandleInput.
        /// </summary>
        public override bool Update(bool hasFocus)
        {
            if (m_mouseDownTime != null)
                return base.Update(hasFocus);

            bool stopAnimationFinish = false;

            if (m_accumulator != 0)
            {
                if (m_velocity != m_accumulator)
                {
                    // Easing the velocity makes the scroll speed up and slow down gradually
                    // instead of jumping to the target speed.
                    m_velocity = MathHelper.Lerp(m_velocity, m_accumulator, 0.2f);
                }
                // With an update step of 1/60 s, a velocity of 3 adds 0.1 per update.
                m_lerp += m_velocity * 2 * MyEngineConstants.UPDATE_STEP_SIZE_IN_SECONDS;

                // Within half a step of the target, movement switches to the settling ease.
                if (Math.Abs(m_accumulator - m_lerp) < 0.5f)
                {
                    m_scrollFinishTime = DateTime.Now;
                    m_lerpAtFinish = m_lerp;
                    m_accumulator = 0f;
                }
            }
            else if (m_scrollFinishTime != null)
            {
                TimeSpan passed = DateTime.Now - m_scrollFinishTime.Value;
                // Progress of the 0.3-second ease, clamped to 0..1.
                float finishLerp = (float)(passed.TotalSeconds / 0.3f);
                finishLerp = MathHelper.Clamp(finishLerp, 0f, 1f);

                // m_velocity briefly holds the old m_lerp so that, after the ease, it becomes the
                // change made in this update.
                m_velocity = m_lerp;

                // m_accumulator is zero here, so this rounds m_lerp to -1, 0 or 1: 0.3 settles to
                // 0, 0.7 to 1, -0.6 to -1.
                float endValue = m_lerp + m_accumulator;
                float finalValue = ((endValue < 0.5f) && (endValue > -0.5f)) ? 0 : Math.Sign(endValue);

                m_lerp = InterpolationEquationsF.Interpolate(InterpolationMethod.Cubic_InOut, m_lerpAtFinish, finalValue, finishLerp);
                m_velocity = m_lerp - m_velocity;

                if (finishLerp >= 1.0f)
                {
                    stopAnimationFinish = true;
                }
            }
            else if (m_lerp != 0)
            {
                m_scrollFinishTime = DateTime.Now;
                m_lerpAtFinish = m_lerp;
                m_accumulator = 0f;
                m_targetIndex = null;
            }

            // When settling reaches ±1, this commits the step and m_lerp returns to 0.
            if (m_lerp >= 1f || m_lerp <= -1f)
            {
                m_accumulator -= Math.Sign(m_accumulator);
                SelectedPreset += Math.Sign(m_lerp);
                m_lerp -= Math.Sign(m_lerp);
                if (SelectedPreset >= m_data.Count)
                    SelectedPreset -= m_data.Count;
                if (SelectedPreset < 0)
                    SelectedPreset += m_data.Count;
            }

            // Done only after the step commit above, so a finished ease to ±1 has already moved
            // the selection.
            if (stopAnimationFinish)
            {
                m_scrollFinishTime = null;
                m_lerpAtFinish = 0f;
                m_accumulator = 0f;
                m_targetIndex = null;
                m_lerp = 0f;
            }

            return base.Update(hasFocus);

        }

        /// <summary>
        /// Assigns presets to pooled panels each frame and places, fades and sizes them by their
        /// offset from the selection plus m_lerp.
        /// </summary>
        public override bool Draw()
        {
            int startIndex = 0;
            int endIndex = 0;

            // With three or fewer presets, each one is drawn at its offset from the selection,
            // with no wraparound.
            if (m_data.Count <= 3)
            {
                startIndex = 0;
                endIndex = m_data.Count - 1;
            }
            else
            {
                // Seven presets around the selection; the outer ones sit at ±0.86 and fade almost
                // to nothing.
                startIndex = SelectedPreset - 3;
                endIndex = SelectedPreset + 3;
            }

            // All pool panels start transparent, so the ones not used below end up hidden.
            for (int i = 0; i < 7; i++)
            {
                m_defaultPresets[i].Alpha = 0;
                m_presets[i].Alpha = 0;
            }

            int normalPreset = 0;
            int defaultPreset = 0;

            for (int i = startIndex; i <= endIndex; i++)
            {
                int normalizedI = i;

                // One wrap is enough: the offset is at most 3 and this range only wraps with four
                // or more presets.
                if (normalizedI < 0)
                    normalizedI += m_data.Count;

                if (normalizedI >= m_data.Count)
                    normalizedI -= m_data.Count;

                var data = m_data[normalizedI];

                // Default and other presets take the next free panel of their own pool, in drawing
                // order.
                MyScenarioPresetControl instance = data.IsDefault ? m_defaultPresets[defaultPreset++] : m_presets[normalPreset++];
                instance.Title = data.DisplayName;
                instance.Description = data.Description;
                instance.Thumbnail = data.Thumbnail;
                instance.StartImmediately = data.StartsImmediately;
                instance.UserData = data;

                // Keyboard focus follows the Left/Right target while one is set, otherwise the
                // selected preset.
                if (m_targetIndex != null)
                {
                    if (normalizedI == m_targetIndex.Value)
                    {
                        if (FocusedControl != instance.StartButton)
                        {
                            FocusedControl = instance.StartButton;
                        }
                    }
                }
                else if (normalizedI == SelectedPreset)
                {
                    if (FocusedControl != instance.StartButton)
                    {
                        FocusedControl = instance.StartButton;
                    }
                }

                int index = i - SelectedPreset;
                int secondIndex = index;

                // secondIndex is the slot the panel slides into as |m_lerp| grows: a positive
                // offset moves every panel one slot left, a negative one right.
                if (m_lerp > 0)
                    secondIndex = secondIndex - 1;
                else if (m_lerp < 0)
                    secondIndex = secondIndex + 1;

                Vector2 pos = m_positionMapping[index];
                Vector2 secondPos = m_positionMapping[secondIndex];

                // Example: offset 1 with m_lerp 0.5 lies halfway between 0.30 and 0.0, at x 0.15.
                instance.Position = Vector2.Lerp(pos, secondPos, Math.Abs(m_lerp));

                Vector2 size = MyScenarioPresetControl.MinimumSize;

                float posAbs = Math.Abs(instance.Position.X);

                // Outside the center slot the alpha is (1 - t)², with t running from 0 at x 0.3 to
                // 1 at x 0.96; x 0.58 gives about 0.33 and x 0.86 about 0.02.
                if (posAbs > 0.3f)
                {
                    if (posAbs > 0.96f)
                    {
                        instance.Alpha = 0f;
                    }
                    else
                    {
                        float alphaT = (posAbs - 0.3f) / 0.66f;
                        alphaT = 1 - alphaT;
                        alphaT = alphaT * alphaT;

                        alphaT = 1 - alphaT;

                        instance.Alpha = 1.0f - alphaT;
                    }
                }
                else
                {
                    // Inside 0.3 the panel is opaque and its size eases with Cubic_Out from
                    // MaximumSize at the center to MinimumSize at x 0.3.
                    instance.Alpha = 1f;
                    float lerpT = posAbs / 0.3f;
                    size.X = InterpolationEquationsF.Interpolate(InterpolationMethod.Cubic_Out, MyScenarioPresetControl.MaximumSize.X, MyScenarioPresetControl.MinimumSize.X, lerpT);
                    size.Y = InterpolationEquationsF.Interpolate(InterpolationMethod.Cubic_Out, MyScenarioPresetControl.MaximumSize.Y, MyScenarioPresetControl.MinimumSize.Y, lerpT);
                }

                instance.Size = size;
            }

            // Visibility follows alpha, hiding panels that are fully transparent.
            for (int i = 0; i < 7; i++)
            {
                m_defaultPresets[i].Visible = m_defaultPresets[i].Alpha > 0;
                m_presets[i].Visible = m_presets[i].Alpha > 0;
            }

            return base.Draw();
        }

        /// <summary>
        /// Default presets and null are ignored. The prompt defaults to No; m_data is not changed
        /// here but in HandlePresetRemoved, subscribed to the manager's OnPresetRemoved.
        /// </summary>
        private void DeletePreset(MyScenarioPreset preset)
        {
            if (preset == null || preset.IsDefault)
                return;

            MyMessageBox.Show(
                string.Format(MyTexts.GetString(MyMedievalTexts.NewGameScreen_DeleteConfirmation), preset.DisplayName),
                MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
                MyMessageBoxButtons.YesNo,
                MyMessageBoxIcon.Question,
                MyMessageBoxDefaultButton.DefaultButton2,
                result =>
                {
                    if (result == MyDialogResult.Yes)
                    {
                        MyScenarioPresetManager.Static.DeletePreset(preset);
                    }
                });
        }

        /// <summary>
        /// Keeps the same ordering as OnShow and selects the new preset by index.
        /// </summary>
        private void HandlePresetCreated(MyScenarioPreset preset)
        {
            m_data.Add(preset);
            m_data.Sort((x, y) =>
            {
                if (x.Order.HasValue && y.Order.HasValue)
                    return x.Order.Value.CompareTo(y.Order.Value);
                if (x.Order.HasValue)
                    return -1;
                if (y.Order.HasValue)
                    return 1;
                return x.DisplayName.CompareTo(y.DisplayName);
            });
            m_selectedPreset = m_data.IndexOf(preset);
        }

        /// <summary>
        /// The index is read before removal; a removed selection moves to the preset before it, or
        /// to 0.
        /// </summary>
        private void HandlePresetRemoved(MyScenarioPreset preset)
        {
            var removedIndex = m_data.IndexOf(preset);
            m_data.Remove(preset);

            if (SelectedPreset == removedIndex)
                SelectedPreset = Math.Max(removedIndex - 1, 0);

            // Three presets remaining return to the fixed middle selection.
            if (m_data.Count == 3)
                SelectedPreset = 1;
        }

        private void AddFakePreset(ref MyInputContext.ActionEvent action)
        {
            MyObjectBuilder_MedievalSessionSettings settings = new MyObjectBuilder_MedievalSessionSettings()
            {
                GameMode = MyGameModeEnum.Survival,
                OnlineMode = MyOnlineModeEnum.FRIENDS,
            };

            MyObjectBuilder_ScenarioPreset preset = new MyObjectBuilder_ScenarioPreset()
            {
                DisplayName = String.Format(MyTexts.GetString(MyMedievalTexts.NewGameScreen_Preset_DefaultName), m_data.Count - 2),
                Description = MyTexts.GetString(MyMedievalTexts.NewGameScreen_Preset_DefaultDescription),
                Thumbnail = @"Scenarios\Planet\Thumbnails\EmptyPlanet.jpg",
                StartsImmediately = true,
                IsDefault = false,
                BaseScenario = new SerializableDefinitionId(typeof(MyObjectBuilder_ScenarioDefinition), "SafeAreaStart"),
                ModId = null,
                Settings = settings,
                Id = new SerializableDefinitionId(typeof(MyObjectBuilder_ScenarioPreset), "Preset " + (m_data.Count - 2).ToString("000")),
            };

            MyScenarioPresetManager.Static.SavePreset(preset);
        }

        private void DeleteSelectedPreset(ref MyInputContext.ActionEvent action)
        {
            // SelectedPreset indexes m_data directly; the preset under the carousel center is the
            // one deleted.
            MyScenarioPreset selectedPreset = m_data[SelectedPreset];
            DeletePreset(selectedPreset);
        }

        /// <summary>
        /// Scrolls back to index 1, the home position, by setting a target for Update.
        /// </summary>
        private void ReturnToHome(ref MyInputContext.ActionEvent action)
        {
            if (m_data.Count == 3)
                return;

            // Selected 0 moving right, or 2 moving left, is already heading to 1, so nothing
            // changes.
            if (Math.Abs(SelectedPreset - 1) <= 1)
            {
                if (SelectedPreset == 0 && m_lerp > 0)
                {
                    return;
                }
                if (SelectedPreset == 2 && m_lerp < 0)
                {
                    return;
                }
            }

            // Already at 1 but offset: the target cancels the offset.
            if (SelectedPreset == 1 && m_lerp != 0)
            {
                m_accumulator = -m_lerp;
                return;
            }

            // Past the middle the move goes forward through the wrap, otherwise back. Example with
            // 10 presets: selected 8 gives 3 (8, 9, 0, 1); selected 4 gives -3 (4, 3, 2, 1).
            if (SelectedPreset == 0)
            {
                m_accumulator = 1;
            }
            else if (SelectedPreset > m_data.Count / 2)
            {
                m_accumulator = m_data.Count - SelectedPreset + 1;
            }
            else
            {
                m_accumulator = -(SelectedPreset - 1);
            }

            // A running ease is cancelled; both branches shrink the target's magnitude by
            // |m_lerp|, e.g. 3 with m_lerp 0.4 becomes 2.6.
            if (m_scrollFinishTime != null)
            {
                if (Math.Sign(m_accumulator) == Math.Sign(m_lerp))
                {
                    m_accumulator = m_accumulator - m_lerp;
                }
                else
                {
                    m_accumulator = m_accumulator + m_lerp;
                }

                m_scrollFinishTime = null;
                m_lerpAtFinish = 0f;
            }
        }

        private void SelectLeft(ref MyInputContext.ActionEvent action)
        {
            // Repeated presses move the target further from the selection; it wraps into
            // 0..Count-1.
            if (m_targetIndex != null)
                m_targetIndex--;
            else
                m_targetIndex = SelectedPreset-1;
            while (m_targetIndex < 0)
                m_targetIndex += m_data.Count;

            UpdateAccumulator(-1f);
        }

        private void SelectRight(ref MyInputContext.ActionEvent action)
        {
            if (m_targetIndex != null)
                m_targetIndex++;
            else
                m_targetIndex = SelectedPreset+1;

            // The target wraps forward: with 10 presets, 9 goes to 0.
            while (m_targetIndex >= m_data.Count)
                m_targetIndex -= m_data.Count;


            // A pending move to the left is dropped, and any ease cancelled, before the step to
            // the right is added.
            if (m_accumulator < 0f)
            {
                m_accumulator = 0;
                m_scrollFinishTime = null;
                m_lerpAtFinish = 0f;
            }
            UpdateAccumulator(1f);
        }

        private void StepPreviousPage(ref MyInputContext.ActionEvent action)
        {
            UpdateAccumulator(-3f);
        }

        private void StepNextPage(ref MyInputContext.ActionEvent action)
        {
            UpdateAccumulator(3f);
        }

        /// <summary>
        /// An analog value of 120 is one step; smaller values give a fraction, which settling
        /// rounds.
        /// </summary>
        private void ScrollNext(ref MyInputContext.ActionEvent action)
        {
            UpdateAccumulator(action.AnalogValue / 120);
        }

        private void ScrollPrev(ref MyInputContext.ActionEvent action)
        {
            UpdateAccumulator(-action.AnalogValue / 120);
        }

        /// <summary>
        /// Adds to the target and clamps it to ±3; ignored with three or fewer presets.
        /// </summary>
        private void UpdateAccumulator(float amount)
        {
            if (m_data.Count <= 3)
                return;

            m_accumulator += amount;
            m_accumulator = MathHelper.Clamp(m_accumulator, -3, 3);

            if (m_scrollFinishTime != null)
            {
                // A running ease is cancelled and the sign of the current offset added to the
                // target.
                m_accumulator += Math.Sign(m_lerp);

                m_scrollFinishTime = null;
                m_lerpAtFinish = 0f;
            }
        }

        void HandlePlayScenarioClicked(MyScenarioPresetControl scenarioControl)
        {
            // UserData was set to the preset in Draw.
            MyScenarioPreset preset = (MyScenarioPreset)scenarioControl.UserData;

            // Presets other than workshop worlds start a local session behind a loading screen. The
            // session only starts from OnShown, so the loading screen is drawn before the work
            // begins. When the scenario has no background of its own, a random numbered loading
            // background from the configured range is used, padded to three digits.
            if (preset.ModType.GetValueOrDefault() != MyScenarioPreset.ModTypes.World)
            {
                string loadingScreenImage = MySessionLoadingHelper.GetLoadingScreenBackgroundScenario(preset.BaseScenario);

                if (string.IsNullOrWhiteSpace(loadingScreenImage))
                {
                    var pickRandomBgr = MyUtils.GetRandomInt(MyPerGameSettings.GUI.LoadingScreenIndexRange.X, MyPerGameSettings.GUI.LoadingScreenIndexRange.Y + 1);
                    string fileNumber = pickRandomBgr.ToString().PadLeft(3, '0');
                    loadingScreenImage = @"Textures\GUI\Screens\loading_background_" + fileNumber + ".dds";
                }

                Helpers.MyGuiScreenBlank loadingScreen = MyGuiSandbox.CreateScreen<Helpers.MyGuiScreenBlank>(loadingScreenImage);
                loadingScreen.OnShown += () => StartSession(preset, loadingScreenImage);
                MyGuiSandbox.AddScreen(loadingScreen);
            }
            else
            {
                // Workshop world presets need a workshop item id. The world is loaded only if the
                // query returns an item with that id.
                if (!preset.ModId.HasValue)
                    return;

                MyWorkshopQuery query = MyGameService.CreateWorkshopQuery();
                query.ItemIds = new List<ulong>();
                query.ItemIds.Add(preset.ModId.Value);
                query.ItemIds.Add(preset.ModId.Value);
                query.QueryCompleted += (completedQuery, result) =>
                {
                    // The world is loaded only if the results hold an item with the preset's id;
                    // otherwise nothing happens.
                    MyWorkshopItem item = completedQuery.Items.FirstOrDefault(x => x.Id == preset.ModId.Value);
                    if (item != null)
                    {
                        MySessionLoadingHelper.CreateAndLoadWorkshopWorld(item);
                    }
                };
                query.Run();
            }
        }

        /// <summary>
        /// A preset without a base scenario starts nothing. Missing settings default to Survival
        /// with friends-only online mode.
        /// </summary>
        void StartSession(MyScenarioPreset preset, string loadingScreenImage)
        {
            if (preset.BaseScenario == null)
                return;

            var settings = preset.Settings;
            if (settings == null)
            {
                settings = MyObjectBuilderSerializer.CreateNewObject<MyObjectBuilder_MedievalSessionSettings>();
                settings.GameMode = MyGameModeEnum.Survival;
                settings.OnlineMode = MyOnlineModeEnum.FRIENDS;
            }

            var mods = preset.Mods;
            if (mods == null)
                mods = new MyModSetup();
            // The preset's own workshop item is added to its mod list unless a reference with that
            // id is already there.
            if (preset.ModId.HasValue && mods.Mods.All(x => x.PublishedFileId != preset.ModId.Value))
                mods.Mods.Add(new SerializableModReference(preset.ModId.Value));

            // Local mods are checked against the online mode, offline counting as allowed; failure
            // shows an error and stops.
            if (!MyWorkshop.CheckLocalModsAllowed(mods, settings.OnlineMode == MyOnlineModeEnum.OFFLINE))
            {
                MyMessageBox.Show(MyCommonTexts.DialogTextLocalModsDisabledInMultiplayer, MyCommonTexts.MessageBoxCaptionError);
                return;
            }

            MyWorkshop.ResolveAndDownloadModSetupAsync(mods, delegate(MyWorkshop.ResultData result)
            {
                // Starts the session if the download succeeded, or if it failed but the game is
                // offline and the mods can run offline. Otherwise the error is shown and the blank
                // loading screen closed, back to this screen. Declining the mismatched-mods prompt
                // exits to the menu.
                if (result.Success || (settings.OnlineMode == MyOnlineModeEnum.OFFLINE && MyWorkshop.CanRunOffline(mods)))
                {
                    MySessionLoadingHelper.CheckMismatchmods(result.MismatchMods, delegate(ResultEnum val)
                    {
                        if (val == ResultEnum.NO)
                        {
                            MySessionLoadingHelper.UnloadAndExitToMenu();
                            return;
                        }
                        StartSession(preset, loadingScreenImage, settings, mods, result.Mods);
                    });
                }
                else
                {
                    MyScreenManager.GetFirstScreenOfType<Helpers.MyGuiScreenBlank>()?.CloseScreen();
                    MyMessageBox.Show(MyCommonTexts.DialogTextDownloadModsFailed, MyCommonTexts.MessageBoxCaptionError);
                }

                return;
            }, null);
        }

        /// <summary>
        /// Removes every screen, this one and the loading screen included, then loads with the same
        /// background. The world name is the preset name plus the current time as yyyy-MM-dd HH:mm.
        /// </summary>
        private void StartSession(MyScenarioPreset preset, string loadingScreenImage, MyObjectBuilder_SessionSettings settings, MyModSetup modSetup, List<MyWorkshopItem> mods)
        {
            MyScreenManager.RemoveAllScreensExcept(null);
            MyGuiScreenGamePlay.StartLoading(delegate
            {
                Workers.ClearCallbacks();
                MyAnalyticsHelper.Instance.SetEntry(MyGameEntryEnum.Custom);
                MySession.Start($"{preset.DisplayName} {DateTime.Now:yyyy-MM-dd HH:mm}", "", "", settings, modSetup, mods, new MyWorldGenerator.Args
                {
                    Scenario = preset.BaseScenario
                });
            }, loadingScreenImage);
        }

        /// <summary>
        /// Opens the settings screen for the clicked preset; OnShow reloads the list when this
        /// screen is shown again.
        /// </summary>
        void HandleCustomizeScenarioClicked(MyScenarioPresetControl scenarioControl)
        {
            MyScenarioPreset preset = (MyScenarioPreset)scenarioControl.UserData;
            MyGuiSandbox.AddScreen(MyGuiSandbox.CreateScreen<MyCustomizeSettingsScreen>(preset, null));
        }

        void HandleDeleteScenarioClicked(MyScenarioPresetControl scenarioControl)
        {
            MyScenarioPreset preset = (MyScenarioPreset)scenarioControl.UserData;
            DeletePreset(preset);
        }

        /// <summary>
        /// Clicking a partly transparent side panel scrolls it toward the center: two steps when
        /// idle, one when a scroll is running, plus the sign of the current offset. The center
        /// panel has alpha 1 and hidden panels 0, so clicks on them are not handled here.
        /// </summary>
        void HandlePanelClicked(MyGuiControlBase control, bool isPrimary)
        {
            MyDecoratedPanel clickedControl = control as MyDecoratedPanel;

            if (!isPrimary)
                return;

            if (clickedControl.Alpha > 0 && clickedControl.Alpha < 1 && m_data.Count > 3)
            {
                if (m_accumulator == 0)
                {
                    m_accumulator = clickedControl.Position.X > 0 ? 2 : -2;
                }
                else
                {
                    m_accumulator = clickedControl.Position.X > 0 ? 1 : -1;
                }

                m_accumulator += Math.Sign(m_lerp);
                return;
            }
        }

        /// <summary>
        /// Closing runs OnClosed, which removes the manager subscriptions.
        /// </summary>
        void HandleBackClicked(MyGuiControlImageButton obj)
        {
            CloseScreen();
        }
    }
}
