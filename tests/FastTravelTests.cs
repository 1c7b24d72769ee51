using System.Linq;
using Medieval.GameSystems;
using Medieval.GUI.Ingame.Map;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Components.Entity.Camera;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class FastTravelTests
    {
        // The mouse moved over a cell of the map's current view and the button (the left one) clicked there.
        private static void ClickCell(GameRun run, MyPlanetMapControl map, Vector2I cell, MyMouseButtons button = MyMouseButtons.Left)
        {
            var cellSize = map.MapSize / new Vector2(map.CurrentView.Size.X, map.CurrentView.Size.Y);
            var at = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(map.GetPositionAbsoluteTopLeft() + map.MapOffset + (new Vector2(cell.X, cell.Y) + 0.5f) * cellSize);
            MyInput.Static.SetMousePosition((int)at.X, (int)at.Y);
            run.Frames(1);
            MyInput.Static.SetMouseButton(button, true);
            run.Frames(1);
            MyInput.Static.SetMouseButton(button, false);
            run.Frames(1);
        }

        // The map key opens the map; a click selects the character's region and a double click zooms into it; the fast travel
        // button shows the travel layer, and a click on the next area, confirmed, takes the character there for its food.
        // Then to the face's far corner, past the world loaded around the player, and back: the map opened again, a right click
        // shows the face's regions, a double click zooms into the corner's region and one on the corner area offers the travel;
        // the character arrives for its food and stays there, controlled, with the camera.
        [Fact]
        public void CharacterTravelsToTheNextAreaAndAcrossTheFaceFromTheMap()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(15); // a quarter second: the map takes a click within 250 ms of the game clock's start for a double click

            var character = MySession.Static.LocalCharacter;
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(character.GetPosition());
            var areas = planet.Components.Get<MyPlanetAreasComponent>();
            MyPlanetAreasComponent.UnpackAreaId(areas.GetArea(character.GetPosition() - planet.GetPosition()), out int face, out int x, out int y);
            var target = MyPlanetAreasComponent.PackAreaId(x % areas.AreasPerRegionCount == 0 ? x + 1 : x - 1, y, face);
            var food = character.Components.Get<MyEntityStatComponent>().GetFood();

            Gui.InGameScreensTests.Tap(run, MyKeys.M);
            var screen = MyScreenManager.GetFirstScreenOfType<MyMapScreen>();
            var map = screen.MapControl;
            var region = new Vector2I(x, y) / areas.AreasPerRegionCount;
            ClickCell(run, map, region);
            Assert.Equal(region, map.SelectedCell);
            ClickCell(run, map, region);
            Assert.Same(map.RegionView, map.CurrentView);

            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(screen).OfType<MyGuiControlParentWithTitle>().Single(p => p.Title == VRage.MyTexts.GetString(MyMedievalTexts.MapWindow_FastTravelTitle))
                .Controls.OfType<MyGuiControlImageButton>().Single());
            Assert.True(map.RegionView.GetLayer("FastTravel").Visible);
            run.Frames(1);
            Assert.True(map.CurrentView.TryGetCellIdPosition(target, out var cell));
            ClickCell(run, map, cell);
            var foodBefore = food.Current;
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), VRage.MyTexts.GetString(MyCommonTexts.Yes));

            Assert.Equal(target, areas.GetArea(character.GetPosition() - planet.GetPosition()));
            Assert.Equal(foodBefore - 1, food.Current);

            void TravelFar(long area)
            {
                run.Frames(30);
                Gui.InGameScreensTests.Tap(run, MyKeys.M);
                ClickCell(run, map, Vector2I.Zero, MyMouseButtons.Right);
                MyPlanetAreasComponent.UnpackAreaId(area, out _, out int toX, out int toY);
                MyPlanetAreasComponent.UnpackAreaId(areas.GetArea(character.GetPosition() - planet.GetPosition()), out _, out int fromX, out int fromY);
                ClickCell(run, map, new Vector2I(toX, toY) / areas.AreasPerRegionCount);
                ClickCell(run, map, new Vector2I(toX, toY) / areas.AreasPerRegionCount);
                Assert.True(map.CurrentView.TryGetCellIdPosition(area, out var at));
                ClickCell(run, map, at);
                ClickCell(run, map, at);
                foodBefore = food.Current;
                Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), VRage.MyTexts.GetString(MyCommonTexts.Yes));
                Assert.Equal(foodBefore - (System.Math.Abs(toX - fromX) + System.Math.Abs(toY - fromY)), food.Current);
                run.Frames(180);
                Assert.False(character.Closed);
                Assert.Same(character, MySession.Static.LocalCharacter);
                Assert.Equal(area, areas.GetArea(character.GetPosition() - planet.GetPosition()));
                Assert.InRange(Vector3D.Distance(MyCameraComponent.ActiveCamera.GetPosition(), character.GetPosition()), 0, 2);
            }
            int Far(int i) => i < areas.AreaCount / 2 ? areas.AreaCount - 1 : 0;
            TravelFar(MyPlanetAreasComponent.PackAreaId(Far(x), Far(y), face));
            TravelFar(MyPlanetAreasComponent.PackAreaId(x, y, face));
        }
    }
}
