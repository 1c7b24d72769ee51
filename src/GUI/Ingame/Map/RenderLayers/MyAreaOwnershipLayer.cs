/*
 * Tints each visible, claimed planet area on the map and draws each area group's banner. Draw
 * walks the ownership component's area groups and skips areas outside the current view and unowned
 * ones. It colours the rest by owner: the local player's own colour, or else the colour of the
 * diplomatic status between the local player and the owner. Areas being conquered pulse, and
 * hovering an area sets the map's ownership tooltip. Init has to run first, because it loads the
 * colours, the shaded texture and the banner component that Draw reads.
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
using System.Collections.Generic;
using System.Linq;
using System.Text;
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
    [MyMapRenderLayer(typeof(MyObjectBuilder_AreaOwnershipLayer), true)]
    public class MyAreaOwnershipLayer : MyPlanetMapRenderLayerBase
    {
        Color AlliedBgColor;
        Color PlayerBgColor;
        Color EnemyBgColor;

        /// <summary>
        /// Length in milliseconds of one pulse of an area that is being conquered.
        /// </summary>
        const int BLINK_TIME = 1000;

        int m_blinkTimeStart;

        string m_shadedTexture;
        MyBannerComponent m_bannerComponent;

        bool m_forwardAnim = true;

        /// <summary>
        /// Areas listed here are drawn with the shaded texture from the builder; all other areas
        /// use the plain blank sprite.
        /// </summary>
        public HashSet<long> ShadedAreas = new HashSet<long>();
        string Texture(long area)
        {
            return ShadedAreas.Contains(area) ? m_shadedTexture : "Textures\\GUI\\Blank.dds";
        }

        public override void Draw(float transitionAlpha)
        {
            var areaGroups = Map.PlanetAreaOwnershipComponent.AreaGroups;

            foreach (var group in areaGroups)
            {
                // Starts at int.MaxValue so the first area that passes the filters replaces it. If
                // no area does, it stays at MaxValue and the group gets no banner.
                Vector2I topLeftGroupAreaId = new Vector2I(int.MaxValue, int.MaxValue);

                Vector2 mousePosition = MyInput.Static.GetMousePosition();
                foreach (long area in group.Areas)
                {
                    // Areas with no cell in the current view are skipped entirely, so they neither
                    // draw nor count toward where the banner goes.
                    if (!View.TryGetCellIdPosition(area, out var pos))
                        continue;

                    var info = Map.PlanetAreaOwnershipComponent.GetAreaInfo(area);
                    if (info == null || info.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unowned)
                        continue;

                    float blinkRatio = 1;
                    if (info.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Conquering)
                    {
                        // Phase within the current second, from 0 to 1. For example, 12250 ms
                        // gives 250 / 1000 = 0.25.
                        blinkRatio = ((MySandboxGame.TotalGamePlayTimeInMilliseconds % (float)BLINK_TIME) / BLINK_TIME);
                        // Maps the phase to a brightness between 0.8 and 1.0. Phase 0 gives
                        // sin(-π/2) = -1, so 0.8; phase 0.25 gives 0.9; phase 0.5 gives 1.0.
                        blinkRatio = MyMath.FastSin((blinkRatio - 0.25f) * MathHelper.TwoPi) * 0.1f + 0.9f;
                    }

                    int areaX = pos.X;
                    int areaY = pos.Y;

                    // The banner anchor cell is replaced as a whole when this cell's row or column
                    // is smaller than the stored one.
                    if (areaY < topLeftGroupAreaId.Y || areaX < topLeftGroupAreaId.X)
                    {
                        topLeftGroupAreaId.X = areaX;
                        topLeftGroupAreaId.Y = areaY;
                    }

                    Rectangle rect = Map.GetCellRectangle(new Vector2I(areaX, areaY));
                    // Only an area whose cell rectangle holds the mouse sets the tooltip, so
                    // moving off the areas sets nothing here.
                    if (rect.Contains((int)mousePosition.X, (int)mousePosition.Y))
                    {
                        // The format's arguments are, in order, the area name, the owner's display
                        // name and the faction name.
                        string template = MyTexts.GetString(MyMedievalTexts.ToolTipMap_OwnershipTooltip_Format);
                        var owner = MyIdentities.Static.GetIdentity(info.Owner);
                        // Falls back to the no-owner text when the owner id has no identity.
                        string ownerName = MyTexts.GetString(MyMedievalTexts.ToolTipMap_OwnershipTooltip_NoOwner);
                        if (owner != null)
                            ownerName = owner.DisplayName;

                        string factionName;
                        {
                            // An owner without a faction gets the no-faction text instead.
                            var faction = MyFactionManager.GetPlayerFaction(info.Owner);
                            factionName = faction != null ? faction.FactionName : MyTexts.GetString(MyMedievalTexts.ToolTipMap_OwnershipTooltip_NoFaction);
                        }

                        Map.SetOwnershipTooltip(string.Format(template, info.Name, ownerName, factionName));
                    }

                    // The player's own areas use the colour from the builder. Every other owner is
                    // coloured by its diplomatic status toward the local player.
                    if (info.Owner == MySession.Static.LocalIdentityId)
                    {
                        MyGuiManager.DrawSprite(Texture(area), rect, PlayerBgColor * blinkRatio * transitionAlpha, true);
                    }
                    else
                    {
                        var relationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(
                            new MyDiplomaticParty(MySession.Static.LocalIdentityId),
                            new MyDiplomaticParty(info.Owner)
                        );

                        // Alpha is fixed at 160 of 255, whatever the status colour's own alpha is.
                        // Blink and transition alpha then scale the whole colour.
                        var color = relationship.StatusDefinition != null ? relationship.StatusDefinition.Color : Color.Transparent;
                        color.A = 160;
                        MyGuiManager.DrawSprite(Texture(area), rect, color * blinkRatio * transitionAlpha, true);
                    }
                }

                // True only when at least one area of the group was drawn, which is the only case
                // where an anchor cell was recorded.
                if (topLeftGroupAreaId.X != int.MaxValue)
                {
                    Rectangle bannerRect = Map.GetCellRectangleWithoutGrid(topLeftGroupAreaId);

                    // Shrinks the anchor cell for the banner. For a 100-pixel-wide cell, offsetX
                    // is 30, the left edge moves right by 15 and the width becomes 70, so the
                    // banner stays centred across the cell.
                    int offsetY = (int)(bannerRect.Height  * 0.3);
                    int offsetX = (int)(bannerRect.Width  * 0.3);

                    bannerRect.X += offsetX / 2;
                    bannerRect.Y += offsetY / 2;
                    bannerRect.Width -= offsetX;
                    bannerRect.Height -= offsetX;
                    
                    // Returns null when the group owner has no banner, and then nothing is drawn.
                    MyBannerComponent.Banner banner = m_bannerComponent.TryGetBanner(group.Owner);
                    if (banner != null)
                    {
                        var position = new Vector2(bannerRect.Left, bannerRect.Top);
                        var size = new Vector2(bannerRect.Width, bannerRect.Height);
                        banner.DrawBannerSprite(size, position, Vector2.Zero, new Color(1f, 1f, 1f, transitionAlpha * 0.8f), 0.625f);
                    }
                }
            }
        }

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);

            // The direct cast throws if Init is given a builder of another type.
            var myBuilder = (MyObjectBuilder_AreaOwnershipLayer)builder;
            AlliedBgColor = new Color(myBuilder.AlliedBgColor);
            PlayerBgColor = new Color(myBuilder.PlayerBgColor);
            EnemyBgColor = new Color(myBuilder.EnemyBgColor);
            this.m_shadedTexture = myBuilder.ShadedTexture;

            // Fetched once here; Draw uses it to look up each group's banner.
            m_bannerComponent = MySession.Static.Components.Get<MyBannerComponent>();
        }

        public override void OnRemoving()
        {
            base.OnRemoving();
        }
    }
}
