/*
 * Draws a tax icon over visible areas whose paid upkeep is close to running out, and the icon
 * pulses faster as expiry nears. Draw walks the ownership groups and skips owners whose diplomatic
 * status says taxes cannot be paid to them. For each remaining area it asks the upkeep system,
 * fetched in Init, for the expiration time and compares the time left with the system's notify
 * threshold. Init must run before Draw, since it sets the icon and the upkeep system.
 */
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.GUI.Map;
using Sandbox;
using Sandbox.Game.Entities;
using Sandbox.Game.Inventory;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System;
using System.Linq;
using VRage;
using VRage.Collections;
using VRage.Game.Entity;
using VRage.Input;
using VRage.Library;
using VRage.Library.Utils;
using VRageMath;
using VRage.Session;
using VRage.Utils;
using VRageRender;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_AreaUpkeepLayer), true)]
    class MyAreaUpkeepLayer : MyPlanetMapRenderLayerBase
    {
        MyAreaUpkeepSystem m_areaUpkeepSystem;

        const int BLINK_TIME = 1000;

        MyStringId TaxIcon;
        /// <summary>
        /// Fraction of the notify threshold below which the icon starts to pulse.
        /// </summary>
        float m_blinkRatio = 0.2f;

        public override void Draw(float transitionAlpha)
        {
            var areasPerReg = Map.PlanetAreaComponent.AreasPerRegionCount;
            var areaGroups = Map.PlanetAreaOwnershipComponent.AreaGroups;
            foreach (var group in areaGroups)
            {
                var relationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(
                        new MyDiplomaticParty(MySession.Static.LocalIdentityId),
                        new MyDiplomaticParty(group.Owner));

                // A group whose owner has no status definition is not skipped here.
                if (relationship.StatusDefinition != null && !relationship.StatusDefinition.CanPayTaxes)
                {
                    continue;
                }
                foreach (long area in group.Areas)
                {
                    long expTime = m_areaUpkeepSystem.GetExpirationTime(Map.Planet.EntityId, area);
                    if (expTime == 0)
                        continue; // Means we do not even have record that the area exists, which means it was not paid

                    // Converts ticks to milliseconds (10000 ticks = 1 ms). The result is kept
                    // as a long.
                    long timeToExpire = expTime - (MySession.Static.ElapsedGameTime.Ticks / 10000);
                    
                    // Areas with more time left than the threshold get no icon. Already-expired
                    // areas, with negative time left, still pass.
                    if (timeToExpire > m_areaUpkeepSystem.NotifyThreshold)
                        continue;

                    if(!View.TryGetCellIdPosition(area, out var pos))
                        continue;

                    Rectangle rect = Map.GetCellRectangle(pos);

                    float blinkRatio = 1;
                    // For example, with a threshold of 10000 ms, pulsing starts below 2000 ms. At
                    // 1000 ms left the ratio is 0.5, so the phase runs 0–2 and the icon pulses
                    // twice per second.
                    if (timeToExpire < m_areaUpkeepSystem.NotifyThreshold * m_blinkRatio)
                    {
                        float blinkRatioValue = timeToExpire / (m_areaUpkeepSystem.NotifyThreshold * m_blinkRatio);
                        // Clamped so the pulse is at most 2.5 per second. This also covers expired
                        // areas, whose negative ratio becomes 0.4.
                        blinkRatioValue = Math.Max(0.4f, blinkRatioValue);
                        blinkRatio = ((MySandboxGame.TotalGamePlayTimeInMilliseconds % (float)BLINK_TIME) / BLINK_TIME / blinkRatioValue);
                        blinkRatio = MyMath.FastSin((blinkRatio - 0.25f) * MathHelper.TwoPi) * 0.1f + 0.9f;
                    }

                    // A white icon whose alpha combines the transition alpha with the pulse.
                    MyGuiManager.DrawSprite(TaxIcon.String, rect, new Color(1f, 1f, 1f, transitionAlpha * blinkRatio), true);
                }
            }
        }

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);

            var castedBuilder = builder as MyObjectBuilder_AreaUpkeepLayer;
            TaxIcon = MyStringId.GetOrCompute(castedBuilder.TaxIcon);
            m_areaUpkeepSystem = MySession.Static.Components.Get<MyAreaUpkeepSystem>();
        }

    }
}
