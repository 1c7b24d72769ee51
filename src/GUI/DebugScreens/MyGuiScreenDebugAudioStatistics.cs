/*
 * Draws an on-screen audio debug overlay in up to three columns: general audio stats on the left,
 * followed by either reverb parameters or the recent and active sound lists. A middle column shows
 * the latest environment observation and the available ambience and music, and a right column
 * lists the valid environment rules. Draw renders the columns first and only then polls the N, R
 * and Y keys, so a toggle changes what is shown from the next frame on. Every line goes through
 * DrawTitle or DrawText, which format into one shared StringBuilder and move a position passed by
 * ref, so each column stacks downward from its own start. The two session components are fetched
 * once in the constructor, and Draw skips the columns whose component is null.
 */
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Game.Gui;
using Medieval.GameSystems.Ambience;
using Medieval.GameSystems.EnvironmentRules;
using Medieval.GameSystems;
using Sandbox.Gui.Utility;
using System.Text;
using VRage.Audio;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Session;
using VRageMath;
using VRage;

namespace Medieval.GUI.DebugScreens
{
    public class MyGuiScreenDebugAudioStatistics : MyGuiScreenDebugBase
    {
        /// <summary>
        /// Looked up once at construction; Draw checks it for null before drawing the rules column.
        /// </summary>
        private MyEnvironmentRulesSystem m_environmentRulesSystem;
        /// <summary>
        /// Also looked up once; DrawAmbienceStats uses it without a check, so it must only be
        /// called when this is not null.
        /// </summary>
        private MyAmbienceComponent m_ambienceComponent;

        /// <summary>
        /// Starts true if Shift is held when the screen is created; Y flips it afterwards.
        /// </summary>
        private bool m_showActiveRules;
        /// <summary>
        /// Chooses what follows the general stats in the left column: true shows reverb parameters,
        /// false shows the last played and currently active sounds. R flips it.
        /// </summary>
        private bool m_showReverb;

        /// <summary>
        /// Shared by DrawTitle and DrawText and cleared at the start of each call, so every line is
        /// built fresh without reallocating.
        /// </summary>
        StringBuilder m_stringBuilder = new StringBuilder(1024);

        public MyGuiScreenDebugAudioStatistics() : base(new Vector2(0.5f, 0.5f), Vector2.Zero, null, true)
        {
            // These flags keep the overlay on top and drawing while unfocused, and stop it from
            // taking focus or grabbing input.
            m_isTopMostScreen = true;
            m_drawEvenWithoutFocus = true;
            CanHaveFocus = false;
            m_canShareInput = false;
            m_grabInputFocus = false;
            m_environmentRulesSystem = MySession.Static.Components.Get<MyEnvironmentRulesSystem>();
            m_ambienceComponent = MySession.Static.Components.Get<MyAmbienceComponent>();
            m_showActiveRules = MyInput.Static.IsAnyShiftKeyDown();
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugStatistics";
        }

        /// <summary>
        /// Converts a 25-pixel inset, scaled by the safe screen scale, into normalized fullscreen
        /// coordinates; at scale 1 this is the pixel point (25, 25).
        /// </summary>
        public Vector2 GetScreenLeftTopPosition()
        {
            var safeArea = MyGuiManager.GetSafeFullscreenRectangle();
            float insetPx = 25f * MyGuiManager.GetSafeScreenScale();
            var screenCoordinateFullscreen = new Vector2(insetPx);
            return MyGuiManager.GetNormalizedCoordinateFromScreenCoordinate_FULLSCREEN(screenCoordinateFullscreen);
        }

        /// <summary>
        /// Mirrors the left inset from the safe area's right edge; for a 1920-wide area at scale 1
        /// the pixel point is (1895, 25) before normalizing.
        /// </summary>
        public Vector2 GetScreenRightTopPosition()
        {
            var safeArea = MyGuiManager.GetSafeFullscreenRectangle();
            float insetPx = 25f * MyGuiManager.GetSafeScreenScale();
            var screenCoordinateFullscreen = new Vector2(safeArea.Width - insetPx, insetPx);
            return MyGuiManager.GetNormalizedCoordinateFromScreenCoordinate_FULLSCREEN(screenCoordinateFullscreen);
        }

        public override bool Draw()
        {
            // When the base screen does not draw, the overlay is skipped and no keys are polled
            // this frame.
            if (!base.Draw())
                return false;
            DrawGeneralStats();
            if (m_ambienceComponent != null)
            {
                DrawAmbienceStats();
            }
            // The rules column needs both the component and the Y toggle.
            if(m_environmentRulesSystem != null && m_showActiveRules)
            {
                DrawActiveRules();
            }
            // Keys are read after drawing, so the track skip and both toggles show up on the
            // following frame.
            if (MyInput.Static.IsKeyPressed(MyKeys.N))
            {
                if (m_ambienceComponent != null)
                {
                    m_ambienceComponent.PlayNextTrack();
                }
            }
            if (MyInput.Static.IsKeyPressed(MyKeys.R))
            {
                m_showReverb = !m_showReverb;
            }
            if (MyInput.Static.IsKeyPressed(MyKeys.Y))
            {
                m_showActiveRules = !m_showActiveRules;
            }
            return true;
        }

        /// <summary>
        /// Builds the left column from the top-left inset: command hints, sound totals, and then
        /// the view selected by m_showReverb.
        /// </summary>
        private void DrawGeneralStats()
        {
            float lineDistance = MyGuiConstants.DEBUG_STATISTICS_ROW_DISTANCE;

            Vector2 position = GetScreenLeftTopPosition();
            DrawTitle(ref position, "Commands:");
            DrawText(ref position, "Press N to play next music track");
            DrawText(ref position, "Press Y to toggle valid rules");
            // Each hint names the view that R switches to, not the one currently shown.
            if (m_showReverb)
            {
                DrawText(ref position, "Press R to show active sounds");
            }
            else
            {
                DrawText(ref position, "Press R to show reverb");
            }

            // Adding one row distance leaves a blank row between sections.
            position.Y += lineDistance;
            DrawTitle(ref position, "General stats:");
            DrawText(ref position, "2D sounds played in total: {0}", MyAudio.Static.GetSoundInstancesTotal2D());
            DrawText(ref position, "3D sounds played in total: {0}", MyAudio.Static.GetSoundInstancesTotal3D());

            position.Y += lineDistance;

            if (m_showReverb)
            {
                DrawTitle(ref position, "Reverb settings:");
                // If no parameters are returned, only the Enabled line is shown under the title.
                MyReverbParameters parameters = MyAudio.Static.GetReverbParameters();
                DrawText(ref position, "Enabled: {0}", MyAudio.Static.EnableReverb);
                if (parameters != null)
                {
                    DrawText(ref position, "Wet-Dry Mix: {0:0.00}", parameters.WetDryMix);
                    DrawText(ref position, "Room Size: {0:0.00}", parameters.RoomSize);
                    DrawText(ref position, "Density: {0:0.00}", parameters.Density);
                    DrawText(ref position, "Decay Time: {0:0.00}", parameters.DecayTime);
                    DrawText(ref position, "Reverb Gain: {0:0.00}", parameters.ReverbGain);
                    DrawText(ref position, "Reflections Gain: {0:0.00}", parameters.ReflectionsGain);
                    DrawText(ref position, "Room Filter Main: {0:0.00}", parameters.RoomFilterMain);
                    DrawText(ref position, "Room Filter Freq: {0:0.00}", parameters.RoomFilterFreq);
                    DrawText(ref position, "Room Filter HF: {0:0.00}", parameters.RoomFilterHF);
                    DrawText(ref position, "High EQ Cutoff: {0}", parameters.HighEQCutoff);
                    DrawText(ref position, "High EQ Gain: {0}", parameters.HighEQGain);
                    DrawText(ref position, "Low EQ Cutoff: {0}", parameters.LowEQCutoff);
                    DrawText(ref position, "Low EQ Gain: {0}", parameters.LowEQGain);
                    DrawText(ref position, "Disable Late Field: {0}", parameters.DisableLateField);
                    DrawText(ref position, "Early Diffusion: {0}", parameters.EarlyDiffusion);
                    DrawText(ref position, "Late Diffusion: {0}", parameters.LateDiffusion);
                    DrawText(ref position, "Position Matrix Left: {0}", parameters.PositionMatrixLeft);
                    DrawText(ref position, "Position Matrix Right: {0}", parameters.PositionMatrixRight);
                    DrawText(ref position, "Position Left: {0}", parameters.PositionLeft);
                    DrawText(ref position, "Position Right: {0}", parameters.PositionRight);
                    DrawText(ref position, "Side Delay: {0}", parameters.SideDelay);
                    DrawText(ref position, "Rear Delay: {0}", parameters.RearDelay);
                    DrawText(ref position, "Reverb Delay: {0}", parameters.ReverbDelay);
                    DrawText(ref position, "Reflections Delay: {0}", parameters.ReflectionsDelay);
                }
            }
            else
            {
                DrawTitle(ref position, "Last played sounds:");
                // LastSounds is read as a ring buffer whose next write slot is LastSoundIndex, so
                // the newest entry is the slot before it, wrapping to the end. With 8 entries, an
                // index of 3 marks slot 2, and an index of 0 marks slot 7.
                int mostRecentIndex = MyCueBank.LastSoundIndex > 0 ? (MyCueBank.LastSoundIndex - 1) : (MyCueBank.LastSounds.Count - 1);
                // Entries are listed in storage order, so the newest one can sit mid-list; the
                // marker is what identifies it.
                for (int i = 0; i < MyCueBank.LastSounds.Count; ++i)
                {
                    if (i == mostRecentIndex)
                    {
                        DrawText(ref position, "{0} (Most recent)", MyCueBank.LastSounds[i]);
                    }
                    else
                    {
                        DrawText(ref position, "{0}", MyCueBank.LastSounds[i]);
                    }
                }

                position.Y += lineDistance;

                DrawTitle(ref position, "Current active sounds:");
                foreach (var sourceVoice in MyAudio.Static.GetActiveSources())
                {
                    // The shown volume is the product of the base volume and its multiplier;
                    // sources at or below zero are left out.
                    float volume = sourceVoice.Volume * sourceVoice.VolumeMultiplier;
                    if (volume <= 0)
                        continue;
                    // Distances over 5000 are folded to 0, and 0 drops the metre suffix. A source
                    // 6000 m away therefore prints like one at the listener, while one at 12.4 m
                    // prints "(12m)".
                    float dist = (sourceVoice.DistanceToListener > 5000 ? 0 : sourceVoice.DistanceToListener);
                    if (dist == 0)
                        DrawText(ref position, "{0} - {1:0.00}", sourceVoice.CueEnum, volume);
                    else
                        DrawText(ref position, "{0} - {1:0.00} ({2:0}m)", sourceVoice.CueEnum, volume, dist);
                }
            }
        }

        /// <summary>
        /// Draws the middle column, offset 0.35 in normalized units to the right of the left
        /// column's start.
        /// </summary>
        private void DrawAmbienceStats()
        {
            var position = GetScreenLeftTopPosition();

            position.X += 0.35f;

            DrawTitle(ref position, "Latest observation:");
            // With no observation yet, only a message is drawn, followed by padding before the
            // ambience and music lists.
            if (MyEnvironmentRulesSystem.LatestObservation.HasValue)
            {
                DrawText(ref position, "Elapsed Game Time: {0}", MyEnvironmentRulesSystem.LatestObservation.Value.Time);
                DrawText(ref position, "Location: {0:0.00}, {1:0.00}, {2:0.00}", 
                    MyEnvironmentRulesSystem.LatestObservation.Value.Location.X,
                    MyEnvironmentRulesSystem.LatestObservation.Value.Location.Y,
                    MyEnvironmentRulesSystem.LatestObservation.Value.Location.Z);

                // Planet is null-checked first because its Generator id is read through it.
                if (MyEnvironmentRulesSystem.LatestObservation.Value.Planet != null)
                {
                    DrawText(ref position, "Planet: {0}", MyEnvironmentRulesSystem.LatestObservation.Value.Planet.Generator.Id);
                }
                else
                {
                    DrawText(ref position, "Planet: Unavailable");
                }

                if (MyEnvironmentRulesSystem.LatestObservation.Value.Biome.HasValue)
                {
                    DrawText(ref position, "Biome: {0}", MyEnvironmentRulesSystem.LatestObservation.Value.Biome);
                }
                else
                {
                    DrawText(ref position, "Biome: Unavailable");
                }

                // The height ratio needs the planet's shape, so without a planet only the altitude
                // in metres is printed. The altitude is cast to float for the ratio call.
                if (MyEnvironmentRulesSystem.LatestObservation.Value.Planet != null)
                {
                    DrawText(ref position, "Altitude: {0:0.00} meters (height ratio: {1:0.00})",
                        MyEnvironmentRulesSystem.LatestObservation.Value.Altitude,
                        MyEnvironmentRulesSystem.LatestObservation.Value.Planet.Provider.Shape.AltitudeToRatio((float)MyEnvironmentRulesSystem.LatestObservation.Value.Altitude));
                }
                else
                {
                    DrawText(ref position, "Altitude: {0:0.00} meters",
                        MyEnvironmentRulesSystem.LatestObservation.Value.Altitude);
                }

                DrawText(ref position, "DistanceToSurface: {0:0.00} meters",
                        MyEnvironmentRulesSystem.LatestObservation.Value.DistanceToSurface);

                DrawText(ref position, "Latitude: {0:0.00} degrees", MyEnvironmentRulesSystem.LatestObservation.Value.Latitude);
                DrawText(ref position, "Longitude: {0:0.00} degrees", MyEnvironmentRulesSystem.LatestObservation.Value.Longitude);
                DrawText(ref position, "SolarElevation: {0:0.00} degrees", MyEnvironmentRulesSystem.LatestObservation.Value.SolarElevation);
                DrawText(ref position, "SolarAltitude: {0:0.00} degrees", MyEnvironmentRulesSystem.LatestObservation.Value.SolarAltitude);

                DrawText(ref position, "Season: {0}", MyEnvironmentRulesSystem.LatestObservation.Value.Season);
                DrawText(ref position, "TimeOfDay: {0}", MyEnvironmentRulesSystem.LatestObservation.Value.TimeOfDay);

                // InterpolatedTimeOfDay is read as a fraction of a day and scaled to 1440 minutes,
                // and the modulo turns a full day into 00:00. For example, 0.5104 gives 734.976,
                // which truncates to 734 and is shown as 12:14, while 0.75 gives 18:00.
                int minutes = (int)(MyEnvironmentRulesSystem.LatestObservation.Value.InterpolatedTimeOfDay * (24 * 60));
                minutes %= (24 * 60);
                int hours = minutes / 60;
                minutes -= hours * 60;
                DrawText(ref position, "TimeOfDay (Interpolated): {0:0.00} ({1:00}:{2:00})", MyEnvironmentRulesSystem.LatestObservation.Value.InterpolatedTimeOfDay, hours, minutes);

                DrawText(ref position, "IsInside: {0}", MyEnvironmentRulesSystem.LatestObservation.Value.IsInside);
                DrawText(ref position, "IsUnderground: {0}", MyEnvironmentRulesSystem.LatestObservation.Value.IsUnderground);
                DrawText(ref position, "Combat State: {0}", MyEnvironmentRulesSystem.CombatState);
                // Looks up the ownership claim at the observed location; a null result is reported
                // as Unclaimed.
                var claim = MyAreaOwnershipSystem.Instance.GetAreaInfo(MyEnvironmentRulesSystem.LatestObservation.Value.Location);
                if (claim != null)
                {
                    DrawText(ref position, "Claim State: {0}", claim.State);
                }
                else
                {
                    DrawText(ref position, "Claim State: Unclaimed");
                }
            }
            else
            {
                DrawText(ref position, "No observation was made yet.");
                // Adds 13 blank rows after the message so the lists below start further down
                // rather than directly under it.
                position.Y += 13.0f * MyGuiConstants.DEBUG_STATISTICS_ROW_DISTANCE;
            }

            position.Y += MyGuiConstants.DEBUG_STATISTICS_ROW_DISTANCE;
            DrawTitle(ref position, "Available ambience:");
            // The entry that compares equal to the active ambience is tagged (Active); each line
            // shows the urgency in brackets and then the cue.
            foreach(var sound in m_ambienceComponent.AvailableAmbience)
            {
                if(sound == m_ambienceComponent.ActiveAmbience)
                {
                    DrawText(ref position, "({0}) {1} (Active)", sound.Urgency, sound.Cue);
                }
                else
                {
                    DrawText(ref position, "({0}) {1}", sound.Urgency, sound.Cue);
                }
            }

            position.Y += MyGuiConstants.DEBUG_STATISTICS_ROW_DISTANCE;
            DrawTitle(ref position, "Available music:");
            // Uses the same layout as the ambience list, with ActiveMusic marking the current
            // track.
            foreach (var sound in m_ambienceComponent.AvailableMusic)
            {
                if (sound == m_ambienceComponent.ActiveMusic)
                {
                    DrawText(ref position, "({0}) {1} (Active)", sound.Urgency, sound.Cue);
                }
                else
                {
                    DrawText(ref position, "({0}) {1}", sound.Urgency, sound.Cue);
                }
            }
        }

        /// <summary>
        /// Draws the right column 0.8 normalized units from the left start, one line per valid rule
        /// id.
        /// </summary>
        private void DrawActiveRules()
        {
            var position = GetScreenLeftTopPosition();

            position.X += 0.8f;

            DrawTitle(ref position, "Valid environment rules:");

            foreach (var rule in m_environmentRulesSystem.ValidRules)
            {
                DrawText(ref position, rule.Id.ToString());
            }
        }

        /// <summary>
        /// Draws a yellow title at font size 0.85. The position advances by the row distance scaled
        /// by 0.85 over the debug text scale, so the gap follows the title's size relative to
        /// normal lines.
        /// </summary>
        private void DrawTitle(ref Vector2 origin, string text, params object[] parameters)
        {
            var fontSize = 0.85f;
            float lineDistance = MyGuiConstants.DEBUG_STATISTICS_ROW_DISTANCE;

            m_stringBuilder.Clear();
            m_stringBuilder.AppendFormat(text, parameters);

            MyFontHelper.DrawString(MyGuiConstants.DEFAULT_FONT, m_stringBuilder, origin, fontSize, Color.Yellow);
            origin.Y += lineDistance * (fontSize / MyGuiConstants.DEBUG_STATISTICS_TEXT_SCALE);
        }

        /// <summary>
        /// Draws one white line at the debug text scale and advances exactly one row distance; with
        /// no parameters, the text is formatted as is.
        /// </summary>
        private void DrawText(ref Vector2 origin, string text, params object[] parameters)
        {
            float lineDistance = MyGuiConstants.DEBUG_STATISTICS_ROW_DISTANCE;

            m_stringBuilder.Clear();
            m_stringBuilder.AppendFormat(text, parameters);

            MyFontHelper.DrawString(MyGuiConstants.DEBUG_FONT_ID, m_stringBuilder, origin, MyGuiConstants.DEBUG_STATISTICS_TEXT_SCALE, Color.White);
            origin.Y += lineDistance;
        }
    }
}
