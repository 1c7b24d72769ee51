/*
 * Shades region cells on the current map to hint where treasures lie, using each equipped treasure
 * map that has a location. For each map, the player's and the treasure's positions are converted
 * to area ids on the planet and then to region coordinates. Treasures on a face other than the one
 * shown are ignored. A treasure in the player's own region marks that single region cell.
 * Otherwise a quarter of the view is marked, on the treasure's half of the face on each axis. If
 * the player is on a different face, the whole map is shaded and no later maps are read. A final
 * pass draws every marked cell in the layer colour.
 */
using ObjectBuilders.GUI.Map;
using Sandbox;
using Sandbox.Game.GUI;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System.Collections.Generic;
using VRage;
using VRage.Game.Entity;
using VRage.Input;
using VRageMath;
using VRage.Library;
using VRage.Library.Utils;
using VRage.Utils;
using VRageRender;
using VRage.Session;
using System;
using VRage.Collections;
using Medieval.Inventory.Items;
using Medieval.GameSystems;
using Sandbox.Entities.Components;
using System.Linq;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_RegionTreasureHintLayer), true)]
    class MyRegionTreasureHintLayer : MyPlanetMapRenderLayerBase
    {
        /// <summary>
        /// Translucent red, used unless the builder supplies a colour.
        /// </summary>
        Color m_color = new Color(1f, 0f, 0f, 0.3f);
        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);

            //Init strings
            var castedBuilder = builder as MyObjectBuilder_RegionTreasureHintLayer;
            if (castedBuilder != null && castedBuilder.Color.HasValue)
            {
                m_color = castedBuilder.Color.Value;
            }
        }
        public override void Draw(float transitionAlpha)
        {
            var areasPerReg = Map.PlanetAreaComponent.AreasPerRegionCount;
            var cellsToDraw = new HashSet<Tuple<int, int>>();

            bool drawWholeMap = false;

            var character = MySession.Static.LocalCharacter;
            if (character == null)
                return;
            var equipment = character.Components.Get<MyEntityEquipmentComponent>();
            foreach (var item in equipment.EquippedItems)
            {
                var treasureMap = item as MyTreasureMapItem;
                if (treasureMap == null || !treasureMap.TreasureLocation.HasValue)
                    continue;

                // Set local values - Player
                var currentPlayerAreaId = Map.PlanetAreaComponent.GetArea(character.PositionComp.GetPosition() - Map.Planet.PositionComp.GetPosition());
                var playerPos = Vector3I.Zero;
                // The outputs are face, x, y, so Z holds the player's cube face.
                MyPlanetAreasComponent.UnpackAreaId(currentPlayerAreaId, out playerPos.Z, out playerPos.X, out playerPos.Y);

                // The planet's areas-per-region count maps areas to regions.
                int xPlayerReg = playerPos.X / areasPerReg;
                int yPlayerReg = playerPos.Y / areasPerReg;

                var stage1PlayerInSChema = new Vector2I(xPlayerReg, yPlayerReg);

                // Set local values - Target
                var currentTreasureAreaId = Map.PlanetAreaComponent.GetArea(treasureMap.TreasureLocation.Value - Map.Planet.PositionComp.GetPosition());
                var treasurePos = Vector3I.Zero;
                MyPlanetAreasComponent.UnpackAreaId(currentTreasureAreaId, out treasurePos.Z, out treasurePos.X, out treasurePos.Y);

                int xTreasureReg = treasurePos.X / areasPerReg;
                int yTreasureReg = treasurePos.Y / areasPerReg;

                var stage1TreasureInSChema = new Vector2I(xTreasureReg, yTreasureReg);

                // Quesion for check region or cell - Check we are on the same planet
                if ((int)Map.CurrentFace != treasurePos.Z)
                    continue;

                //Check regions same or not
                if (stage1PlayerInSChema != stage1TreasureInSChema) //Not the same and is on the same planet face
                {
                    if (playerPos.Z != (int)Map.CurrentFace)
                    {
                        drawWholeMap = true; // region sanity check
                        // Because of the break, maps after this one add nothing, and the final
                        // pass shades every cell regardless of the marked set.
                        break; // One treasure map in other region/planet? One is enough to ruin it for everyone
                    }


                    //Get start of 2 regions
                    int startingAreaX = 0;
                    int startingAreaY = 0;
                    // AreasPerRegionCount × RegionCount is the number of areas across a face. For
                    // example, 4 × 8 = 32, so treasure x 20 ≥ 16 starts the quarter at half the
                    // view width.
                    if (treasurePos.X >= Map.PlanetAreaComponent.AreasPerRegionCount * Map.PlanetAreaComponent.RegionCount / 2)
                    {
                        startingAreaX = Map.CurrentView.Size.X / 2;
                    }
                    if (treasurePos.Y >= Map.PlanetAreaComponent.AreasPerRegionCount * Map.PlanetAreaComponent.RegionCount / 2)
                    {
                        startingAreaY = Map.CurrentView.Size.Y / 2;
                    }
                    for (int y = startingAreaY; y < startingAreaY + Map.CurrentView.Size.Y / 2; y++)
                    {
                        for (int x = startingAreaX; x < startingAreaX + Map.CurrentView.Size.X / 2; x++)
                            cellsToDraw.Add(new Tuple<int, int>(x, y));
                    }
                }
                else
                {
                    // Same region: only that region's cell is marked, at its region coordinates.
                    cellsToDraw.Add(new Tuple<int, int>(stage1TreasureInSChema.X, stage1TreasureInSChema.Y));
                }


            }

            // Single drawing pass over the view; every cell is tested against the marked set
            // unless the whole map is to be shaded.
            for (int yReg = 0; yReg < Map.CurrentView.Size.Y; yReg++)
            {
                for (int xReg = 0; xReg < Map.CurrentView.Size.X; xReg++)
                {
                    if (!drawWholeMap)
                    {
                        var rectCordsTuple = new Tuple<int, int>(xReg, yReg);
                        if (!cellsToDraw.Contains(rectCordsTuple))
                            continue;
                    }

                    Rectangle cellRect = Map.GetCellRectangleWithoutGrid(new Vector2I(xReg, yReg));
                    MyGuiManager.DrawSprite("Textures\\GUI\\Blank.dds", cellRect, m_color, true);
                }
            }
        }
    }
}
