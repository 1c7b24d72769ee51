/*
 * Starts a quick-launch game run, advances a few frames, then checks that the local character is
 * in the scene, has an inventory and a controller, and stands on the nearest planet's average
 * radius.
 */
using Medieval.GameSystems;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.World;
using VRage.Game.Entity;
using Xunit;

namespace Medieval.Game.Tests
{
    public class WorldStartTests
    {
        // Quick launch: the scenario's planet with its areas, and the local player's character spawned on it.
        [Fact]
        public void QuickLaunchMakesThePlanetAndTheControlledCharacter()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);

            var character = MySession.Static.LocalCharacter;
            Assert.NotNull(character);
            Assert.True(character.InScene);
            Assert.NotNull(character.GetInventory());
            Assert.NotNull(character.Components.Get<MyCharacterControllerComponent>());
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(character.GetPosition());
            // The null-conditional makes a missing planet fail this same assertion.
            Assert.NotNull(planet?.Components.Get<MyPlanetAreasComponent>());
            // Precision 0 rounds both values to whole units, so the character's distance from the
            // planet centre must equal the average radius after rounding.
            Assert.Equal(planet.AverageRadius, (character.GetPosition() - planet.GetPosition()).Length(), 0);
        }
    }
}
