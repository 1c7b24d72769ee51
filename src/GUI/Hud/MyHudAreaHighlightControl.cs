/*
 * Highlights the claimable-area groups of a planet around the local character while the grid
 * placer is active. Placer events switch it on and off, and diplomacy and faction events tell the
 * affected groups to update their colours. Each Update queries the surface cells near the player
 * and registers a highlight for every group found with the shared highlight manager. Groups no
 * longer nearby are unregistered. Each highlight's alpha comes from its distance to the player and
 * is scaled by how sunlit the player's position is. A separate highlight marks the unowned area
 * the player stands in.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions;
using Medieval.Entities.Components.Planet;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Engine;
using VRage.Game;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud
{
    using Medieval.GameSystems;
    using Medieval.GameSystems.Building;
    using Medieval.GameSystems.Factions;
    using Sandbox.Game.SessionComponents;
    using System.Linq;

    internal class MyHudAreaHighlightControl : MyGuiControlBase
    {
        MyAreaHighlightManager m_highlights;
        MyAreaHighlightDefinition m_definition;
        bool m_enabled;
        /// <summary>
        /// Multiplier on the sector size giving the half-extent of the query box around the player.
        /// </summary>
        const float Range = 2.5f;

        /// <summary>
        /// Groups currently registered with the manager, each mapped to the highlight it
        /// contributed; m_unvisited is per-frame scratch used to find groups that dropped out of
        /// range.
        /// </summary>
        readonly Dictionary<MyAreaGroup, MyGroupHighlight> m_groupHighlights = new Dictionary<MyAreaGroup, MyGroupHighlight>();
        readonly HashSet<MyAreaGroup> m_unvisited = new HashSet<MyAreaGroup>();
        /// <summary>
        /// Created lazily the first time the player stands in an unowned area, then reused and
        /// re-registered as needed.
        /// </summary>
        MyGroupHighlight m_unownedHighlight = null;

        public MyHudAreaHighlightControl() : base()
        {
            m_definition = MyDefinitionManager.Get<MyAreaHighlightDefinition>("Default", false);
            Enabled = false;

            // These are static events, so the handlers keep this control reachable until
            // OnRemoving unsubscribes them.
            MyGridPlacer.OnPlacerActivated += OnGridPlacerActivated;
            MyGridPlacer.OnPlacerDeactivated += OnGridPlacerDeactivated;
            MyDiplomacyManager.OnDiplomaticStatusChanged += MyDiplomacyManager_OnDiplomaticStatusChanged;
            MyFactionManager.OnFactionDeleted += MyFactionManager_OnFactionDeleted;
        }

        void MyFactionManager_OnFactionDeleted(MyFactionManager factionManager, long factionId)
        {
            // A deleted faction can change how any owner relates to the player, so every tracked
            // group is told to refresh.
            foreach (var pair in m_groupHighlights)
                pair.Key.OnDiplomaticChange();
        }

        void MyDiplomacyManager_OnDiplomaticStatusChanged(MyDiplomaticParty party1, MyDiplomaticParty party2, MyStringHash oldStatus, MyStringHash newStatus)
        {
            foreach (var pair in m_groupHighlights)
            {
                var group = pair.Key;
                // A group is affected when its owner is one of the two parties as a player, or a
                // member of either party's faction.
                var updateColors = (party1.Type == DiplomaticPartyType.Player && party1.Identity == group.Owner) || (party2.Type == DiplomaticPartyType.Player && party2.Identity == group.Owner);
                updateColors = updateColors || (party1.Faction != null && party1.Faction.IsMember(group.Owner)) || (party2.Faction != null && party2.Faction.IsMember(group.Owner));

                if (updateColors)
                    group.OnDiplomaticChange();
            }
        }

        public override void OnRemoving(bool cleanUp = true)
        {
            base.OnRemoving(cleanUp);

            MyGridPlacer.OnPlacerActivated -= OnGridPlacerActivated;
            MyGridPlacer.OnPlacerDeactivated -= OnGridPlacerDeactivated;
            MyDiplomacyManager.OnDiplomaticStatusChanged -= MyDiplomacyManager_OnDiplomaticStatusChanged;
            MyFactionManager.OnFactionDeleted -= MyFactionManager_OnFactionDeleted;
        }

        public override void Update()
        {
            if (!m_enabled)
                return;

            var player = MySession.Static.LocalCharacter;
            if (player == null)
                return;

            var ownership = MyGuiScreenHudMedieval.Ownership;
            if (ownership == null)
                return;

            m_highlights = ownership.Highlights;
            var areas = ownership.Areas;

            var zenith = ownership.Entity.PositionComp.GetPosition();
            var localPos = player.PositionComp.GetPosition() - zenith;

            // For example, a sector size of 100 gives r = 250, a box 500 units wide centred on the
            // player.
            var r = areas.ApproximateSectorSize * Range;
            var q = new BoundingBoxD(localPos - r, localPos + r);

            // Start by assuming every tracked group is out of range; groups found by the iteration
            // below are removed from this set.
            m_unvisited.UnionWith(m_groupHighlights.Keys);

            var playerId = MySession.Static.LocalIdentityId;
            var radius = ownership.Planet.AverageRadius;

            // The player position is projected onto a sphere of the planet's average radius so it
            // compares with area centres projected the same way; the unit vector is kept for the
            // daylight factor.
            localPos.Normalize();
			Vector3D normalizedLocalPos = localPos;
            localPos *= radius;

            UpdateClaimBlockHighlight(ownership, areas.GetArea(localPos));

            // The callback runs for each surface cell touching the box; cells without a group are
            // skipped.
            MyEnvironmentCubemapHelper.IterateSurfaceCells(q, areas.AreaCount, (x, y, face) =>
            {
                var id = MyPlanetAreasComponent.PackAreaId(x, y, face);
                var group = ownership.GetGroup(id);
                if (group == null)
                    return;

                MyGroupHighlight highlight;
                if (!m_groupHighlights.TryGetValue(group, out highlight))
                {
                    // A newly seen group is registered here and was not in m_unvisited, so it
                    // survives this frame's removal pass.
                    m_groupHighlights[group] = highlight = group.Highlight;
                    m_highlights.AddHighlight(highlight);

                    if (!highlight.IsValid())
                        highlight.Calculate(playerId, m_definition);
                }
                else
                {
                    if (!highlight.IsValid())
                        highlight.Calculate(playerId, m_definition);

                    m_unvisited.Remove(group);
                }

                var center = areas.CalculateAreaCenter(x, y, face);
                center.Normalize();
                center *= radius;

                var distance = (float)Vector3D.Distance(ref localPos, ref center);
                // Several cells can belong to one group, so the nearest cell sets the alpha;
                // Distance was reset to infinity last frame, so the first cell always passes.
                if (highlight.Distance > distance)
                {
                    highlight.Distance = distance;
                    highlight.Alpha = GetAreaAlpha(highlight.Distance);
                }
            });

            // Whatever is still unvisited had no cell inside the box this frame and is
            // unregistered.
            foreach (var group in m_unvisited)
            {
                var highlight = m_groupHighlights[group];
                m_highlights.RemoveHighlight(highlight);
                m_groupHighlights.Remove(group);
            }
            m_unvisited.Clear();

            // Gives a factor from 1 (sun opposite the zenith) to 2 (sun straight overhead).
            var dayTime = 1 + GetDayTime(normalizedLocalPos);

            foreach (var highlight in m_groupHighlights.Values)
            {
                highlight.Alpha *= dayTime;
                // Reset so the next frame's minimum search starts fresh.
                highlight.Distance = float.PositiveInfinity;
            }

            if (m_unownedHighlight != null)
                m_unownedHighlight.Alpha = dayTime;
        }

        void UpdateClaimBlockHighlight(MyPlanetAreaOwnershipComponent ownership, long playerArea)
        {
            var playerState = ownership.GetAreaState(playerArea);
            if (playerState != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unowned)
            {
                ClearClaimHighlight();
                return;
            }

            if (m_unownedHighlight == null)
                m_unownedHighlight = new MyGroupHighlight(MyGuiScreenHudMedieval.Areas);

            // Re-registers when the highlight has never been added or is fading out after a clear.
            if (m_unownedHighlight.Id == -1 || m_unownedHighlight.Fade == MyGroupHighlight.FadeState.FadeOut)
                m_highlights.AddHighlight(m_unownedHighlight);

            // Recalculated only when the player enters an area outside the current highlight, not
            // every frame.
            if (!m_unownedHighlight.Areas.Contains(playerArea))
                m_unownedHighlight.Calculate(playerArea, new Color(Color.White, m_definition.MaxAlpha), m_definition);
        }

        protected override void OnEnabledChanged()
        {
            base.OnEnabledChanged();
            m_enabled = Enabled;

            // Disabling unregisters every group highlight and the claim highlight, so the next
            // enable rebuilds them from scratch.
            if (!m_enabled && MyGuiScreenHudMedieval.Ownership != null)
            {
                m_highlights = MyGuiScreenHudMedieval.Ownership.Highlights;

                foreach (var highlight in m_groupHighlights.Values)
                    m_highlights.RemoveHighlight(highlight);

                m_groupHighlights.Clear();
                ClearClaimHighlight();
            }
        }

        float GetDayTime(Vector3D zenith)
        {
            // The dot product of the sun direction and the unit zenith lies in [-1, 1].
            var sun = MySession.Static.Components.Get<MySectorWeatherComponent>().SunDirection;
            // map (-1,1) -> (0,1)
            return (float)((Vector3D.Dot(sun, zenith) + 1) * 0.5);
        }

        float GetAreaAlpha(float distance)
        {
            // Distance at or below Fade.Start gives input 1, at or beyond Fade.End gives 0; with
            // Start 10 and End 30, distance 20 gives 0.5 before the S-curve.
            return MathHelper.SCurve3(MathHelper.Clamp((m_definition.Fade.End - distance) / (m_definition.Fade.End - m_definition.Fade.Start), 0, 1));
        }

        void OnGridPlacerDeactivated(MyDefinitionId blockId)
        {
            Enabled = false;
            ClearClaimHighlight();
        }

        void OnGridPlacerActivated(MyDefinitionId blockId)
        {
            Enabled = true;
        }

        void ClearClaimHighlight()
        {
            // Only a highlight with a positive Id is unregistered.
            if (m_unownedHighlight != null && m_unownedHighlight.Id > 0)
                m_highlights.RemoveHighlight(m_unownedHighlight);
        }
    }
}
