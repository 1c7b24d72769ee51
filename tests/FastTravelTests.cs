using Medieval.GameSystems;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.World;
using Xunit;

namespace Medieval.Game.Tests
{
    public class FastTravelTests
    {
        // The local character travels from its area to the next one, as the map's travel click does, paying food for the distance.
        [Fact]
        public void CharacterTravelsToTheNextArea()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);

            var character = MySession.Static.LocalCharacter;
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(character.GetPosition());
            var areas = planet.Components.Get<MyPlanetAreasComponent>();
            MyPlanetAreasComponent.UnpackAreaId(areas.GetArea(character.GetPosition() - planet.GetPosition()), out int face, out int x, out int y);
            var target = MyPlanetAreasComponent.PackAreaId(x == 0 ? 1 : x - 1, y, face);
            var food = character.Components.Get<MyEntityStatComponent>().GetFood();
            var foodBefore = food.Current;

            Assert.True(MySession.Static.Components.Get<MyFastTravelSystem>().TravelTo(character, target, out var distance));
            Assert.Equal(target, areas.GetArea(character.GetPosition() - planet.GetPosition()));
            Assert.Equal(2, distance);
            Assert.Equal(foodBefore - distance, food.Current);
        }
    }
}
