/*
 * Draws a tax icon over each region cell on the current face that holds at least one area whose
 * upkeep runs out within the notify threshold. It counts only areas in groups owned by parties
 * whose diplomatic status with the local player lets taxes be paid. Draw calls GetTaxRegionState
 * for every cell, and that method rescans all groups and their areas each time. Init must run
 * first, since it sets the icon and the upkeep system.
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
    [MyMapRenderLayer(typeof(MyObjectBuilder_RegionUpkeepLayer), true)]
    class MyRegionUpkeepLayer : MyPlanetMapRenderLayerBase
    {
        MyAreaUpkeepSystem m_areaUpkeepSystem;

        MyStringId TaxIcon;

        public override void Draw(float transitionAlpha)
        {
            var areasPerReg = Map.PlanetAreaComponent.AreasPerRegionCount;
            for (int yReg = 0; yReg < Map.CurrentView.Size.Y; yReg++)
            {
                for (int xReg = 0; xReg < Map.CurrentView.Size.X; xReg++)
                {
                    if (!GetTaxRegionState(xReg, yReg, areasPerReg))
                        continue;

                    Rectangle cellRect = Map.GetCellRectangle(new Vector2I(xReg, yReg));
                    // Unlike the area layer, the icon does not pulse; its alpha is just the
                    // transition alpha.
                    MyGuiManager.DrawSprite(TaxIcon.String, cellRect, new Color(1f, 1f, 1f, transitionAlpha), true);
                }
            }
        }




        bool GetTaxRegionState(int xReg, int yReg, int areasPerReg)
        {
            var playerParty = new MyDiplomaticParty(MySession.Static.LocalIdentityId);

            var areaGroups = Map.PlanetAreaOwnershipComponent.AreaGroups;
            foreach (var group in areaGroups)
            {
                var relationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(
                        playerParty,
                        new MyDiplomaticParty(group.Owner));

                // Unlike the area layer, groups whose owner has no status definition are skipped
                // here as well.
                if (relationship.StatusDefinition == null || !relationship.StatusDefinition.CanPayTaxes) //No status or already paying taxes
                {
                    continue;
                }

                foreach (long id in group.Areas)
                {
                    // The first output is the face, even though it is stored in yPlanet.
                    MyPlanetAreasComponent.UnpackAreaId(id, out int yPlanet, out int fullX, out int fullY);
                    // Integer division turns full-face area coordinates into region coordinates.
                    // For example, with 4 areas per region, area (9,2) is in region (2,0).
                    fullX /= areasPerReg;
                    fullY /= areasPerReg;

                    if ((fullX == xReg && fullY == yReg && yPlanet == (int)Map.CurrentFace))
                    {
                        long expTime = m_areaUpkeepSystem.GetExpirationTime(Map.Planet.EntityId, id);
                        if (expTime == 0)
                            continue; // Means we do not even have record that the area exists, which means it was not paid

                        // Ticks are converted to milliseconds, kept as long.
                        long timeToExpire = expTime - MySession.Static.ElapsedGameTime.Ticks / 10000;
                        // Returns at the first matching area. Expired areas, with negative time
                        // left, also match.
                        if (timeToExpire <= m_areaUpkeepSystem.NotifyThreshold)
                        {
                            return true;
                        
                        }
                    }

                }
            }

            return false;
        }

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);

            var castedBuilder = builder as MyObjectBuilder_RegionUpkeepLayer;
            TaxIcon = MyStringId.GetOrCompute(castedBuilder.TaxIcon);

            // Fetched once here and used by GetTaxRegionState for expiration lookups.
            m_areaUpkeepSystem = MySession.Static.Components.Get<MyAreaUpkeepSystem>();
        }
    }
}
