/*
 * Tints each cell of the kingdom-level map by how reachable the region in it is for fast travel
 * from the local character's current area. Init copies the four state colors from the object
 * builder. Every Draw asks the planet's reachability component to recalculate for the local
 * character and area. For each cell it then unpacks the region coordinates and face from the
 * cell's id, merges the reachability of all areas inside that region with GetRegionReachability,
 * and paints a blank sprite in the color of the first matching state.
 */
using Medieval.Definitions;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.GUI.Map;
using Sandbox;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Utility;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_KingdomFastTravelLayer))]
    public class MyKingdomFastTravelLayer : MyPlanetMapRenderLayerBase
    {
        private Color m_unreachable, m_reachable, m_blockedByTerrain, m_blockedByPlayer;

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            var ob = (MyObjectBuilder_KingdomFastTravelLayer)builder;
            m_unreachable = ob.UnreachableColor;
            m_reachable = ob.ReachableColor;
            m_blockedByTerrain = ob.BlockedByTerrainColor;
            m_blockedByPlayer = ob.BlockedByPlayerColor;
        }

        public override void Draw(float transitionAlpha)
        {
            var reach = Map.Planet.Components.Get<MyPlanetReachabilityComponent>();
            var player = MySession.Static.LocalCharacter;
            var area = Map.PlanetAreaComponent.GetArea(player.PositionComp.GetPosition() - Map.Planet.PositionComp.GetPosition());
            // Recalculation is requested on each Draw, before any region is queried.
            reach.CalculateReachability(player, area);
            Vector2I regionCoords;
            int face;
            var size = Map.CurrentView.Size;
            for (int y = 0; y < size.Y; y++)
                for (int x = 0; x < size.X; x++)
                {
                    // At this level each cell id packs a face and region coordinates rather than a
                    // single area.
                    MyPlanetAreasComponent.UnpackAreaId(View[x, y], out face, out regionCoords.X, out regionCoords.Y);
                    var c = Color.White;
                    var reachable = GetRegionReachability(reach, regionCoords, face);
                    // States are tested in priority order. Because the flags are merged with OR, a
                    // region counts as available if any one of its areas is. Passable alone shares
                    // the out-of-range color, and a region with none of these flags keeps white.
                    if (reachable.HasReason(MyReachabilityState.AvailableForTravel))
                    {
                        c = m_reachable;
                    }
                    else if (reachable.HasReason(MyReachabilityState.OutOfRange))
                    {
                        c = m_unreachable;
                    }
                    else if (reachable.HasReason(MyReachabilityState.BlockedByEnvironment))
                    {
                        c = m_blockedByTerrain;
                    }
                    else if (reachable.HasReason(MyReachabilityState.BlockedByEnemy))
                    {
                        c = m_blockedByPlayer;
                    }
                    else if (reachable.HasReason(MyReachabilityState.Passable))
                    {
                        c = m_unreachable;
                    }
                    // A state color configured with zero alpha leaves that cell undrawn.
                    if (c.A != 0)
                    {
                        var rect = Map.GetCellRectangle(new Vector2I(x, y));
                        MyGuiManager.DrawSprite("Textures\\GUI\\Blank.dds", rect, c);
                    }
                }
        }

        /// <summary>
        /// Merges the flags of every area in a region, starting from Blocked and ORing in each
        /// area's IsReachable result.
        /// </summary>
        private MyReachabilityState GetRegionReachability(MyPlanetReachabilityComponent reach, Vector2I area, int face)
        {
            var result = MyReachabilityState.Blocked;
            // get all areas which are inside of this region
            int density = reach.Areas.AreasPerRegionCount;
            // Regions are density areas wide on each axis. With 4 areas per region, region (2, 1)
            // gives the offset (8, 4), and the loops visit 16 areas in all.
            var areaOffset = area * density;
            for (int areaRelY = 0; areaRelY < density; areaRelY++)
            {
                for (int areaRelX = 0; areaRelX < density; areaRelX++)
                {
                    var areaId = MyPlanetAreasComponent.PackAreaId(areaRelY + areaOffset.X, areaRelX + areaOffset.Y, face);

                    result = result | reach.IsReachable(areaId);
                }
            }
            return result;
        }
    }
}
