/*
 * Draws a directional marker for the local player and for other players whose positions the local
 * player may see. Draw reads player ids and area ids from the session's map data component and
 * filters them by diplomacy. It passes each remaining player whose identity still controls a live
 * entity to DrawPlayerPositionDot. That method draws only when the player's area, or its region at
 * zoom 0, appears in the current view, and it places the marker at the entity's projected world
 * position. Init loads both marker textures from the builder.
 */
using Medieval.Definitions;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using ObjectBuilders.GUI.Map;
using Sandbox.Game.Entities;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using System;
using VRage.Game.Entity;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_PlanetMapPositionLayer))]
    class MyPlanetMapPositionLayer : MyPlanetMapRenderLayerBase
    {
        private MyStringId m_localPlayerTexture;
        private MyStringId m_otherPlayersTexture;


        public override void Draw(float transitionAlpha)
        {
            var comp = MySession.Static.Components.Get<MyMapDataComponent>();
            if (comp == null)
                return;
            foreach (var item in comp.PlayerPositions)
            {
                var playerId = item.Item1;
                var position = item.Item2;
                var local = false;
                // The local identity is always drawn with the local texture. Other players go
                // through the diplomacy check only when a local human player exists, and are drawn
                // without that check otherwise.
                if (playerId == MySession.Static.LocalIdentityId)
                {
                    local = true;
                }
                else if (MySession.Static.LocalHumanPlayer != null)
                {
                    var rel = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(MySession.Static.LocalIdentityId), new MyDiplomaticParty(playerId));
                    // A relation with no status definition, or one whose status does not share
                    // location on the map, hides that player.
                    if (rel.StatusDefinition == null || !rel.StatusDefinition.ShareLocationOnMap)
                        continue; // just skip any non-allies
                }

                var p = MyIdentities.Static.GetIdentity(playerId);
                if (p != null && p.ControlledEntity != null && !p.ControlledEntity.MarkedForClose)
                    DrawPlayerPositionDot(position, p, transitionAlpha, local ? m_localPlayerTexture.String : m_otherPlayersTexture.String);
            }
        }

        private void DrawPlayerPositionDot(long areaId, MyIdentity playerIdent, float transitionAlpha, string texture)
        {
            // if we can't draw more than one area on this zoom level, draw it for the entire region
            var id = Map.CurrentZoomLevel == 0 ? Map.PlanetAreaComponent.GetRegionFromArea(areaId) : areaId;
            Vector2I cellPos;
            if (Map.CurrentView.TryGetCellIdPosition(id, out cellPos))
            {
                // The cell lookup only decides whether to draw; the marker sits at the entity's
                // exact map position, not at the cell's center.
                Vector2 screen = Map.GetMapPosition(playerIdent.ControlledEntity.GetPosition());
                Vector2 direction = Map.GetMapPosition(playerIdent.ControlledEntity.GetPosition() + playerIdent.ControlledEntity.WorldMatrix.Forward);
                // Projecting a point one unit ahead of the entity gives its heading on the map.
                // The vector from that point back to the marker is normalized and given a quarter
                // turn, so (0, 1) becomes (1, 0), and the result is passed as the sprite's
                // rotation vector.
                direction = screen - direction;
                direction.Normalize();
                direction = new Vector2(direction.Y, -direction.X);
                MyRenderProxy.DrawSprite(textureName: texture, 
                    position: screen, 
                    size: new Vector2(0),
                    color: new Color(1, 1, 1, transitionAlpha),
                    align:VRage.Utils.MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                    rotationAroundCenter: 0,
                    rotationVector:direction,
                    scale:1f);
            }
        }

        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);
            var layerBuilder = builder as MyObjectBuilder_PlanetMapPositionLayer;
            m_localPlayerTexture = MyStringId.GetOrCompute(layerBuilder.LocalPlayerImage);
            m_otherPlayersTexture = MyStringId.GetOrCompute(layerBuilder.OtherPlayersImage);
        }
    }
}
