/*
 * Shades each area cell of the region-level map by fast travel reachability from the local
 * character's area, and feeds the set of shaded areas to the view's area ownership layer. Draw
 * recalculates reachability each frame. When that reports a change, or the layer was just enabled,
 * it clears the ownership layer's ShadedAreas and refills it with every cell it paints this frame.
 * OnEnable clears that set when the layer is hidden and schedules a refill when it is shown again.
 * Unowned areas get a blank tinted sprite, and owned ones get the configured texture.
 */
using Medieval.Definitions;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.GUI.Map;
using Sandbox;
using Sandbox.Game.World;
using Sandbox.Graphics;
using System.Collections.Generic;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_RegionFastTravelLayer))]
    public class MyRegionFastTravelLayer : MyPlanetMapRenderLayerBase
    {
        private Color m_unreachable, m_reachable, m_blockedByTerrain, m_blockedByPlayer;
        private string m_texture;

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            var ob = (MyObjectBuilder_RegionFastTravelLayer)builder;
            m_unreachable = ob.UnreachableColor;
            m_reachable = ob.ReachableColor;
            m_blockedByTerrain = ob.BlockedByTerrainColor;
            m_blockedByPlayer = ob.BlockedByPlayerColor;
            m_texture = ob.Texture;
        }

        /// <summary>
        /// Set when the layer is shown; it stays set until a Draw finds the ownership layer and
        /// rebuilds its shaded set.
        /// </summary>
        bool m_needsUpdate = true;
        public override void OnEnable(bool enabled)
        {
            if (!enabled)
            {
                var ownershipLayer = View.GetLayer<MyAreaOwnershipLayer>();
                if (ownershipLayer != null)
                    ownershipLayer.ShadedAreas.Clear();
            }
            else
                m_needsUpdate = true;
        }

        public override void Draw(float transitionAlpha)
        {
            var reach = Map.Planet.Components.Get<MyPlanetReachabilityComponent>();
            var player = MySession.Static.LocalCharacter;
            var area = Map.PlanetAreaComponent.GetArea(player.PositionComp.GetPosition() - Map.Planet.PositionComp.GetPosition());
            // The recalculation is written before the OR, so it runs even when an update is
            // already pending.
            m_needsUpdate = reach.CalculateReachability(player, area) || m_needsUpdate;
            var ownershipLayer = View.GetLayer<MyAreaOwnershipLayer>();
            HashSet<long> shadedLayers = null;
            // shadedLayers stays null on frames without a pending update, so the set from the last
            // rebuild is kept unchanged.
            if (ownershipLayer != null && m_needsUpdate)
            {
                m_needsUpdate = false;
                shadedLayers = ownershipLayer.ShadedAreas;
                shadedLayers.Clear();
            }

            var size = Map.CurrentView.Size;
            for (int y = 0; y < size.Y; y++)
                for (int x = 0; x < size.X; x++)
                {
                    var cellArea = View[x, y];
                    var c = Color.White;
                    var reachable = reach.IsReachable(cellArea);
                    // Unlike the kingdom layer, terrain and enemy blocks are tested before
                    // OutOfRange, and each cell's own area flags are used directly. A cell with
                    // none of these flags stays white.
                    if (reachable.HasReason(MyReachabilityState.AvailableForTravel))
                    {
                        c = m_reachable;
                    }
                    else if (reachable.HasReason(MyReachabilityState.BlockedByEnvironment))
                    {
                        c = m_blockedByTerrain;
                    }
                    else if (reachable.HasReason(MyReachabilityState.BlockedByEnemy))
                    {
                        c = m_blockedByPlayer;
                    }
                    else if (reachable.HasReason(MyReachabilityState.OutOfRange))
                    {
                        c = m_unreachable;
                    }
                    else if (reachable.HasReason(MyReachabilityState.Passable))
                    {
                        c = m_unreachable;
                    }
                    // Alpha is scaled by the transition, so during a fade-out, cells that reach
                    // zero alpha are neither drawn nor added to the shaded set.
                    c.A = (byte) (c.A * transitionAlpha);
                    if (c.A != 0)
                    {
                        var rect = Map.GetCellRectangleWithoutGrid(new Vector2I(x, y));
                        if (shadedLayers != null)
                            shadedLayers.Add(cellArea);
                        // Ownership decides only which sprite is used; both sprites are tinted
                        // with the same state color.
                        if (Map.PlanetAreaOwnershipComponent.GetAreaState(cellArea) == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unowned)
                            MyGuiManager.DrawSprite("Textures\\GUI\\Blank.dds", rect, c);
                        else
                            MyGuiManager.DrawSprite(m_texture, rect, c);
                    }
                }
        }
    }
}
