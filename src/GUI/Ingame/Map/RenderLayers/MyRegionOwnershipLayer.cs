/*
 * Draws one icon per region cell that sums up which kinds of owned land the region holds. Draw
 * walks every cell of View and passes each region id to GetRegionState. That method scales the
 * region to area coordinates on the current face and ORs together the RegionState flag of the
 * diplomatic status of each owned area's owner. DrawRegion then picks one of seven icons from the
 * combined flags. Init caches areas per region and resolves the icon names to string ids.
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
using System.Runtime.InteropServices;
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
    [MyMapRenderLayer(typeof(MyObjectBuilder_RegionOwnershipLayer), true)]
    public class MyRegionOwnershipLayer : MyPlanetMapRenderLayerBase
    {
        MyStringId PlayerIcon;
        MyStringId AllyIcon;
        MyStringId EnemyIcon;
        MyStringId PlayerAllyIcon;
        MyStringId PlayerEnemyIcon;
        MyStringId AllyEnemyIcon;
        MyStringId PlayerAllyEnemyIcon;

        /// <summary>
        /// Cached in Init and used to turn region coordinates into the first area coordinates of
        /// the region.
        /// </summary>
        int m_areasPerRegion;

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            m_areasPerRegion = Map.PlanetAreaComponent.AreasPerRegionCount;

            //Init strings
            var castedBuilder = builder as MyObjectBuilder_RegionOwnershipLayer;
            PlayerIcon = MyStringId.GetOrCompute(castedBuilder.PlayerIcon);
            AllyIcon = MyStringId.GetOrCompute(castedBuilder.AllyIcon);
            EnemyIcon = MyStringId.GetOrCompute(castedBuilder.EnemyIcon);
            PlayerAllyIcon = MyStringId.GetOrCompute(castedBuilder.PlayerAllyIcon);
            PlayerEnemyIcon = MyStringId.GetOrCompute(castedBuilder.PlayerEnemyIcon);
            AllyEnemyIcon = MyStringId.GetOrCompute(castedBuilder.AllyEnemyIcon);
            PlayerAllyEnemyIcon = MyStringId.GetOrCompute(castedBuilder.PlayerAllyEnemyIcon);


        }
        public override void Draw(float transitionAlpha)
        {
            for (int yReg = 0; yReg < View.Size.Y; yReg++)
            {
                for (int xReg = 0; xReg < View.Size.X; xReg++)
                {
                    long region = View[xReg, yReg];
                    RegionState state = GetRegionState(region);
                    DrawRegion(new Vector2I(xReg,yReg), state, transitionAlpha);
                }
            }
        }
        RegionState GetRegionState(long region)
        {
            // The unpacked face is discarded; the areas are repacked with the map's current face.
            MyPlanetAreasComponent.UnpackAreaId(region, out int _,out int xReg, out int yReg);
            // For example, with 8 areas per region, region (2,3) starts at area (16,24).
            xReg *= m_areasPerRegion;
            yReg *= m_areasPerRegion;

            RegionState regionState = RegionState.ContainsNoLand;
            // The block scanned is RegionView.Size wide and high, starting at the region's first
            // area.
            for (int y = yReg; y < Map.RegionView.Size.Y + yReg; y++)
            {
                for (int x = xReg; x < Map.RegionView.Size.X + xReg; x++)
                {
                    // PackAreaId takes x, y, face, which is a different order from UnpackAreaId's
                    // outputs.
                    var info = Map.PlanetAreaOwnershipComponent.GetAreaInfo(MyPlanetAreasComponent.PackAreaId(x, y, (int)Map.CurrentFace));
                    // Only fully owned areas count; areas being conquered and missing info are
                    // ignored.
                    if (info == null || info.State != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned)
                        continue;
                    var relationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(
                        new MyDiplomaticParty(MySession.Static.LocalIdentityId),
                        new MyDiplomaticParty(info.Owner)
                    );
                    if (relationship.StatusDefinition != null)
                    {
                        // Flags accumulate over the block, so a region with player and enemy areas
                        // ends with both set.
                        regionState |= relationship.StatusDefinition.RegionState;
                    }
                }
            }


            return regionState;
        }
        void DrawRegion(Vector2I cellPos, RegionState regionState, float transitionAlpha)
        {
            Rectangle rect = Map.GetCellRectangleWithoutGrid(cellPos);
            var color = new Color(1, 1, 1, transitionAlpha * 0.8f); //Magic from previous existing system where drawing banner for group

            // HasFlag with a combined mask is true only when every listed flag is set, so the most
            // specific combination is tested first. For example, player plus enemy fails the first
            // two tests and matches the third. With no land, no branch matches and nothing is
            // drawn.
            if (regionState.HasFlag(RegionState.ContainsPlayerLand | RegionState.ContainsEnemyLand | RegionState.ContainsAllyLand))
            {
                MyGuiManager.DrawSprite(PlayerAllyEnemyIcon.String, rect, color, true);
            }
            else if (regionState.HasFlag(RegionState.ContainsPlayerLand | RegionState.ContainsAllyLand))
            {
                MyGuiManager.DrawSprite(PlayerAllyIcon.String, rect, color, true);
            }
            else if (regionState.HasFlag(RegionState.ContainsPlayerLand | RegionState.ContainsEnemyLand))
            {
                MyGuiManager.DrawSprite(PlayerEnemyIcon.String, rect, color, true);
            }
            else if (regionState.HasFlag(RegionState.ContainsEnemyLand | RegionState.ContainsAllyLand))
            {
                MyGuiManager.DrawSprite(AllyEnemyIcon.String, rect, color, true);
            }
            else if (regionState.HasFlag(RegionState.ContainsAllyLand))
            {
                MyGuiManager.DrawSprite(AllyIcon.String, rect, color, true);
            }
            else if (regionState.HasFlag(RegionState.ContainsEnemyLand))
            {
                MyGuiManager.DrawSprite(EnemyIcon.String, rect, color, true);
            }
            else if (regionState.HasFlag(RegionState.ContainsPlayerLand))
            {
                MyGuiManager.DrawSprite(PlayerIcon.String, rect, color, true);
            }



        }

        public override void OnRemoving()
        {
            base.OnRemoving();
        }

        
    }
}
