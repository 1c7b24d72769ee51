/*
 * Shades area cells on the current map to hint where a treasure lies, using each treasure map the
 * local character has equipped that carries a location. For each map, the player's and the
 * treasure's positions are taken relative to the planet centre, turned into area ids, and unpacked
 * into face and full-face area coordinates. How close the two are decides what gets marked: the
 * treasure's own cell, a 2x2 block, a quarter of the view, or, when they are in different regions,
 * the whole view if the selected cell falls in the treasure's quarter. Marked cells go into a set
 * of (x, y) pairs, and a final pass over the view draws them in the layer colour.
 */
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.Inventory.Items;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.GUI.Map;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.Inventory;
using Sandbox.Game.Players;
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
using Sandbox.Entities.Components;
using VRage.Collections;

namespace Medieval.GUI.Ingame.Map.RenderLayers
{
    [MyMapRenderLayer(typeof(MyObjectBuilder_AreaTreasureHintLayer), true)]
    class MyAreaTreasureHintLayer : MyPlanetMapRenderLayerBase
    {
        /// <summary>
        /// Translucent red, used unless the builder supplies a colour.
        /// </summary>
        Color m_color = new Color(1f, 0f, 0f, 0.3f);
        public override void Init(MyPlanetMapControl map, MyMapGridView view, MyObjectBuilder_PlanetMapRenderLayer builder)
        {
            base.Init(map, view, builder);

            //Init strings
            var castedBuilder = builder as MyObjectBuilder_AreaTreasureHintLayer;
            // The builder is read with an as-cast, so a builder of another type or one without a
            // colour keeps the default.
            if(castedBuilder != null && castedBuilder.Color.HasValue)
            {
                m_color = castedBuilder.Color.Value;
            }
        }

        VRageMath.Vector2I GetRegion()
        {
            return VRageMath.Vector2I.Zero;
        }

        public override void Draw(float transitionAlpha)
        {

            var areasPerReg = Map.PlanetAreaComponent.AreasPerRegionCount;
            // The selected cell is compared with region coordinates and with quarter bounds
            // further down.
            VRageMath.Vector2I selectedIntersection = Map.KingdomView.SelectedCell;
            bool drawWholeMap = false;
            var cellsToDraw = new HashSet<Tuple<int, int>>();
            var character = MySession.Static.LocalCharacter;
            // With no local character nothing is drawn, not even the whole-map fill.
            if (character == null)
                return;
            var equipment = character.Components.Get<MyEntityEquipmentComponent>(); 

            foreach(var item in equipment.EquippedItems)
            {
                var treasureMap = item as MyTreasureMapItem;
                if (treasureMap == null || !treasureMap.TreasureLocation.HasValue)
                    continue;

                // Positions are made relative to the planet centre before asking which area they
                // fall in.
                var currentPlayerAreaId = Map.PlanetAreaComponent.GetArea(character.PositionComp.GetPosition() - Map.Planet.PositionComp.GetPosition());
                var playerPos = Vector3I.Zero; //FullArea pos
                // The out parameters come back as face, x, y, so Z holds the cube face and X, Y
                // the area coordinates on that face.
                MyPlanetAreasComponent.UnpackAreaId(currentPlayerAreaId, out playerPos.Z, out playerPos.X, out playerPos.Y);

                var currentTreasureAreaId = Map.PlanetAreaComponent.GetArea(treasureMap.TreasureLocation.Value - Map.Planet.PositionComp.GetPosition());
                var treasurePos = Vector3I.Zero; //FullArea pos
                MyPlanetAreasComponent.UnpackAreaId(currentTreasureAreaId, out treasurePos.Z, out treasurePos.X, out treasurePos.Y);

                // The planet's areas-per-region count maps areas to regions.
                int xPlayerReg = playerPos.X / areasPerReg;
                // Integer division gives the region. For example, with 4 areas per region, area x
                // 9 is in region 2.
                int yPlayerReg = playerPos.Y / areasPerReg;

                VRageMath.Vector2I regionPlayer = new VRageMath.Vector2I(xPlayerReg, yPlayerReg);

                int xTreasureReg = treasurePos.X / areasPerReg;
                int yTreasureReg = treasurePos.Y / areasPerReg;

                VRageMath.Vector2I regionTreasure = new VRageMath.Vector2I(xTreasureReg, yTreasureReg);

                // Check we are in selected planet
                if ((int)this.Map.CurrentFace != treasurePos.Z)
                    continue;

                //Check regions same or not
                if (!(regionPlayer == regionTreasure)) //Not the same and is on the same planet face
                {
                    //Get start of 2 regions
                    int playerStartingAreaX = 0;
                    int playerStartingAreaY = 0;
                    // AreasPerRegionCount × RegionCount is the number of areas across a face, and
                    // half of it splits the face per axis. For example, 4 × 8 = 32, so treasure x
                    // 20 ≥ 16 picks the right half of the view.
                    if (treasurePos.X >= Map.PlanetAreaComponent.AreasPerRegionCount * Map.PlanetAreaComponent.RegionCount / 2)
                    {
                        playerStartingAreaX = Map.CurrentView.Size.X / 2;
                    }
                    if (treasurePos.Y >= Map.PlanetAreaComponent.AreasPerRegionCount * Map.PlanetAreaComponent.RegionCount / 2)
                    {
                        playerStartingAreaY = Map.CurrentView.Size.Y / 2;
                    }
                    // Width and height are half the view. Rectangle.Contains excludes the far
                    // edge, so every row and column of the quarter matches.
                    var boundsQuart = new VRageMath.Rectangle(playerStartingAreaX, playerStartingAreaY, Map.CurrentView.Size.X / 2, Map.CurrentView.Size.Y / 2);

                    // The flag is assigned, not ORed, so among maps whose treasure lies in another
                    // region, the last one in EquippedItems decides it. Once true, every cell is
                    // shaded and the marked set is ignored.
                    drawWholeMap = boundsQuart.Contains(selectedIntersection.X, selectedIntersection.Y); //Leave the check until even after loop
                    continue;
                }
                else if (regionTreasure != selectedIntersection) continue; //Also leave the check until after loop


                // Same area as the player: only the treasure's cell is marked, wrapped by the view
                // size. For example, x 19 in an 8-wide view becomes 3.
                if (playerPos == treasurePos)
                {
                    cellsToDraw.Add(new Tuple<int, int>(treasurePos.X % Map.CurrentView.Size.X, treasurePos.Y % Map.CurrentView.Size.Y));
                    continue;
                }

                //Check in close proximity, draw 2x2
                VRageMath.Vector3I deltaPos = playerPos - treasurePos;
                // Neighbouring areas, diagonals included, since the larger of the two axis
                // distances is 1.
                if (Math.Max(Math.Abs(deltaPos.X), Math.Abs(deltaPos.Y)) == 1)
                {
                    // The treasure's position inside its region.
                    Vector2I treasurePosCell = new Vector2I(
                        treasurePos.X % Map.PlanetAreaComponent.AreasPerRegionCount,
                        treasurePos.Y % Map.PlanetAreaComponent.AreasPerRegionCount
                        );

                    int halfAreaCount = Map.PlanetAreaComponent.AreasPerRegionCount / 2;
                    // Rounds each coordinate down to an even number so the 2x2 block is aligned.
                    // For example, cell (5,2) gives corner (4,2), and cells x 4–5, y 2–3 are
                    // marked.
                    Vector2I centerRegionCorner = new Vector2I(
                        (treasurePosCell.X / 2) * 2,
                        (treasurePosCell.Y / 2) * 2
                        );

                    for (int y = centerRegionCorner.Y; y < centerRegionCorner.Y + 2; y++) //only 2 cells
                    {
                        for (int x = centerRegionCorner.X; x < centerRegionCorner.X + 2; x++)
                        {
                            cellsToDraw.Add(new Tuple<int, int>(x, y));
                        }
                    }

                    continue;
                }

                //Draw one whole region
                int playerStartingAreaX1 = 0;
                int playerStartingAreaY1 = 0;
                // Farther away in the same region: a quarter of the view is marked, picked by
                // which half of its region the treasure is in on each axis. For example, with 8
                // areas per region, x % 8 = 6 ≥ 4 picks the right half.
                if (treasurePos.X % Map.PlanetAreaComponent.AreasPerRegionCount >= Map.PlanetAreaComponent.AreasPerRegionCount / 2)
                {
                    playerStartingAreaX1 = Map.CurrentView.Size.X / 2;
                }
                if (treasurePos.Y % Map.PlanetAreaComponent.AreasPerRegionCount >= Map.PlanetAreaComponent.AreasPerRegionCount / 2)
                {
                    playerStartingAreaY1 = Map.CurrentView.Size.Y / 2;
                }
                for (int y = playerStartingAreaY1; y < playerStartingAreaY1 + Map.CurrentView.Size.Y / 2; y++)
                {
                    for (int x = playerStartingAreaX1; x < playerStartingAreaX1 + Map.CurrentView.Size.X / 2; x++)
                    {
                        cellsToDraw.Add(new Tuple<int, int>(x, y));
                    }
                }


            }


            // Single drawing pass: every view cell is tested against the collected set unless the
            // whole map is to be shaded.
            for (int yReg = 0; yReg < Map.CurrentView.Size.Y; yReg++)
            {
                for (int xReg = 0; xReg < Map.CurrentView.Size.X; xReg++)
                {
                    if (!drawWholeMap)
                    {
                        var testTuple = new Tuple<int, int>(xReg, yReg);
                        if (!cellsToDraw.Contains(testTuple))
                            continue;
                    }


                    Rectangle cellRect = Map.GetCellRectangleWithoutGrid(new Vector2I(xReg, yReg));
                    MyGuiManager.DrawSprite("Textures\\GUI\\Blank.dds", cellRect, m_color, true);
                }
            }
        }
    }
}
