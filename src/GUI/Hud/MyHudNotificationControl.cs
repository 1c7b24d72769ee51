/*
 * Shows a HUD warning and plays a sound when claimed areas owned by the local identity are close
 * to upkeep expiry. Update compares each owned area's expiration time with the upkeep system's
 * threshold. It keeps the expiring areas in m_cachedAreas and writes their count into the label.
 * The handler for the static area-state event adds or drops areas as their claim or owner changes.
 * The constructor subscribes to that event and OnRemoving unsubscribes, so the static event stops
 * calling a removed control.
 */
using System;
using System.Collections.Generic;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Audio;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud
{
    public class MyHudNotificationControl : MyGuiControlParent
    {
        private MyGuiControlLabel m_label;

        /// <summary>
        /// Area ids that the label counts. Adding an id to this set is what decides whether the
        /// warning sound plays.
        /// </summary>
        private HashSet<long> m_cachedAreas = new HashSet<long>();

        public MyHudNotificationControl()
        {
            // HUD position (1, 0) is the top-right corner, which matches the right/top alignment
            // of the label.
            Vector2 position = new Vector2(1f, 0.0f);
            position = MyGuiScreenHudBase.ConvertHudToNormalizedGuiPosition(ref position);
            m_label =
                new MyGuiControlLabel(position, new Vector2?(), null, new Vector4?(), new float?(0.7f),
                    MyGuiConstants.DEFAULT_FONT, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP);
            m_label.ApplyStyle(MyStringId.GetOrCompute("UpkeepExpirationWarning"));
            Controls.Add(m_label);
            MyPlanetAreaOwnershipComponent.OnAreaStateChanged += HandleAreaStateChanged;
        }

        public override void OnRemoving(bool cleanUp = true)
        {
            base.OnRemoving(cleanUp);
            MyPlanetAreaOwnershipComponent.OnAreaStateChanged -= HandleAreaStateChanged;
        }

        public override void Update()
        {
            base.Update();
            var sys = MySession.Static.Components.Get<MyAreaUpkeepSystem>();

            // When owner notifications are off, the method returns before touching the label, so
            // the label keeps whatever text it last had.
            if (!sys.NotifyOwner)
            {
                return;
            }

            var upkeep = MyGuiScreenHudMedieval.Upkeep;
            var ownership = MyGuiScreenHudMedieval.Ownership;
            int threshold = sys.NotifyThreshold;
            // Game time is converted to milliseconds to match the threshold, which is later
            // formatted with TimeSpan.FromMilliseconds.
            long currentTime = MySession.Static.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond;
            if (upkeep != null && ownership != null)
            {
                foreach (long area in ownership.GetAreas(MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Claimed))
                {
                    if (ownership.GetAreaOwner(area) != MySession.Static.LocalIdentityId)
                    {
                        continue;
                    }

                    long expTime = upkeep.GetExpirationTime(area);
                    if (expTime - currentTime < threshold)
                    {
                        // HashSet.Add returns true only when the area is new to the set, so the
                        // sound plays once each time an area enters the warning window.
                        if (m_cachedAreas.Add(area))
                        {
                            MyGuiAudio.PlaySound(new MyCueId("HudClaimExpiringSoon"));
                        }
                    }
                    else
                    {
                        // An area whose expiry has been pushed beyond the threshold leaves the
                        // set, so it can warn again later.
                        m_cachedAreas.Remove(area);
                    }
                }
            }

            // The count can stay non-zero when upkeep or ownership data is missing, because the
            // set is then left as it was.
            if (m_cachedAreas.Count > 0)
            {
                m_label.Text = string.Format(MyTexts.GetString(MyMedievalTexts.Notification_Upkeep_ExpireNotice),
                    m_cachedAreas.Count, TimeSpan.FromMilliseconds(threshold));
            }
            else
            {
                m_label.Text = "";
            }
        }

        /// <summary>
        /// Any transition other than a claim by the local identity removes the area. A newly
        /// claimed area is added without a sound, and the next Update drops it again if it is not
        /// near expiry.
        /// </summary>
        private void HandleAreaStateChanged(MyPlanetAreaOwnershipComponent component, long areaId,
            MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState,
            MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState newState, long oldOwner, long currentOwner)
        {
            if (newState == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Claimed &&
                currentOwner == MySession.Static.LocalIdentityId)
            {
                m_cachedAreas.Add(areaId);
            }
            else
            {
                m_cachedAreas.Remove(areaId);
            }
        }
    }
}
