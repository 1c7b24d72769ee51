using System;
using Medieval.GameSystems;
using Medieval.GameSystems.Building;
using Medieval.Constants;
using Medieval.Entities.Components.Grid;
using Sandbox.Entities.Components;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using Xunit;
using AreaState = Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState;

namespace Medieval.Game.Tests
{
    public class ClaimsTests
    {
        // A claim block placed and hammered up claims its area for the builder; another player may not build there; unpaid upkeep runs out on the session clock.
        [Fact]
        public void ABuiltClaimBlockClaimsTheAreaAnotherPlayerIsRefusedAndUpkeepRunsOut()
        {
            using var run = GameRun.Start(new[] { "Tools.xml", "Building.xml", "Claims.xml" }, "-quicklaunch");
            run.Frames(2);
            var session = MySession.Static;
            var worker = session.LocalCharacter;
            worker.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 10);
            var grid = ToolsTests.PlaceFromToolbar(run, "claim block");
            var position = grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation;

            ToolsTests.TakeUp(run, "Hammer");
            ToolsTests.WalkUpTo(run, worker, position);
            var state = grid.Entity.Get<MyGridBuildingComponent>().GetBlockState(grid.GetFirstBlock().Id);
            for (var i = 0; i < 100 && !state.IsFunctional; i++)
                ToolsTests.Click(run);
            Assert.True(state.IsFunctional);

            var claims = session.Components.Get<MyAreaOwnershipSystem>();
            var area = claims.GetAreaInfo(position);
            Assert.Equal(AreaState.Contested, area.State);
            Assert.Equal(session.LocalIdentityId, area.Owner);
            session.ElapsedGameTime += TimeSpan.FromMilliseconds(claims.ContestedTimeInMs + 1);
            run.Frames(2);
            Assert.Equal(AreaState.Owned, claims.GetAreaInfo(position).State);

            var other = MyIdentities.Static.CreateIdentity("Other");
            Assert.False(MyAreaPermissionSystem.Static.HasPermission(other.Id, position, MyPermissionsConstants.Build));
            Assert.False(session.Components.Get<MyGridPlacer>().IsPermissionsValid(other.Id, position));
            Assert.True(session.Components.Get<MyGridPlacer>().IsPermissionsValid(session.LocalIdentityId, position));

            session.ElapsedGameTime += TimeSpan.FromHours(11);
            run.Frames(2);
            Assert.Equal(AreaState.Unclaimed, claims.GetAreaInfo(position).State);
            Assert.True(MyAreaPermissionSystem.Static.HasPermission(other.Id, position, MyPermissionsConstants.Build));
            Assert.Equal(0, grid.BlockCount);
        }
    }
}
