/*
 * Drives one quick-launched game with the tool, building and claim data through a claim block's
 * whole life, using helpers from the tools, crafting station and screen tests for input. The
 * session clock (ElapsedGameTime) is moved forward by hand, and each move is followed by a couple
 * of frames so the claim and upkeep systems see the new time before it is checked. Each step
 * relies on the state the one before left: the timber given at the start pays the upkeep, and the
 * block's position is the key for every area, upkeep and permission lookup.
 */
using System;
using System.Linq;
using Medieval.GameSystems;
using Medieval.GameSystems.Building;
using Medieval.Constants;
using Medieval.Entities.Components.Grid;
using Medieval.GUI.ContextMenu;
using Medieval.GUI.Ingame.Map;
using Sandbox.Entities.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using VRageRender.Import;
using Xunit;
using AreaState = Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState;

namespace Medieval.Game.Tests
{
    public class ClaimsTests
    {
        // A claim block placed and hammered up claims its area for the builder. Use on it opens its shipped menu, whose Upkeep
        // panel pays the inventory's timber (confirmed) for more time left; a gate there, Use held on it, opens its shipped menu;
        // with the upkeep low, the map's Upkeep button goes to the claim. Another player may not build there; unpaid upkeep runs
        // out on the session clock.
        [Fact]
        public void ABuiltClaimBlockClaimsTheAreaAnotherPlayerIsRefusedAndUpkeepRunsOut()
        {
            using var run = GameRun.Start(new[] { "Tools.xml", "Building.xml", "Claims.xml" }, "-quicklaunch");
            run.Frames(2);
            var session = MySession.Static;
            var worker = session.LocalCharacter;
            var timber = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber");
            // Ten timber is the whole stock; the assert after paying expects none left, so Pay
            // takes all of it.
            worker.GetInventory().AddItems(timber, 10);
            // The dummy named claim, at the model's origin, is added to the model before the block
            // is placed, so the placed block's model already carries it.
            MyModels.GetModel(@"Models\ClaimBlock.mwm").Dummies["claim"] = new MyModelDummy { Name = "claim", Matrix = Matrix.Identity };
            var grid = ToolsTests.PlaceFromToolbar(run, "claim block");
            // This world position is used for every later area lookup, for walking to the block
            // and for the permission checks.
            var position = grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation;

            ToolsTests.TakeUp(run, "Hammer");
            ToolsTests.WalkUpTo(run, worker, position);
            var state = grid.Entity.Get<MyGridBuildingComponent>().GetBlockState(grid.GetFirstBlock().Id);
            // Clicks stop as soon as the block is functional; the cap of 100 keeps a block that
            // never finishes from looping forever, and the assert below then fails.
            for (var i = 0; i < 100 && !state.IsFunctional; i++)
                ToolsTests.Click(run);
            Assert.True(state.IsFunctional);

            var claims = session.Components.Get<MyAreaOwnershipSystem>();
            var area = claims.GetAreaInfo(position);
            // A fresh claim starts Contested, already owned by the local identity.
            Assert.Equal(AreaState.Contested, area.State);
            Assert.Equal(session.LocalIdentityId, area.Owner);
            // Moves the clock one millisecond past the contested time; for a contested time of
            // 60000 ms it moves by 60001 ms.
            session.ElapsedGameTime += TimeSpan.FromMilliseconds(claims.ContestedTimeInMs + 1);
            run.Frames(2);
            Assert.Equal(AreaState.Owned, claims.GetAreaInfo(position).State);

            var upkeep = session.Components.Get<MyAreaUpkeepSystem>();
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(position);
            var areaId = claims.GetAreaId(position);
            // Kept so the expiration after paying can be compared with it.
            var expiration = upkeep.GetExpirationTime(planet.EntityId, areaId);
            // With the worker walked up to the block, tapping Use opens the block's context menu.
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var menu = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            Assert.NotNull(MyContextMenuScreen.GetContextMenu("ClaimBlockMenu"));
            Gui.InGameScreensTests.Press(menu, "Upkeep");
            // The Upkeep panel must hold exactly one item grid; its first slot is picked as the
            // payment.
            Gui.InGameScreensTests.ClickSlot(Gui.InGameScreensTests.Descendants(menu).OfType<MyGrid>().Single(), 0);
            Gui.InGameScreensTests.Press(menu, "Pay");
            // Pay asks for confirmation, and the Yes is pressed on whichever screen has focus,
            // which is that question.
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            Assert.Equal(0, worker.GetInventory().GetItemAmount(timber));
            Assert.True(upkeep.GetExpirationTime(planet.EntityId, areaId) > expiration);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);

            // A half turn (pi radians) points the view the other way, where the gate is then put
            // in sight.
            ToolsTests.Turn(worker, Math.PI, 0);
            CraftingStationTests.InSight("Gate", @"Models\Gate.mwm", "generic");
            // Use held past its tap's 125 ms: the gate's secondary action.
            MyInput.Static.SetKey(MyKeys.E, true);
            run.Frames(1);
            // Real time is slept rather than session time added, with a frame on each side, so the
            // press and the still-held key are seen in separate frames.
            System.Threading.Thread.Sleep(200);
            run.Frames(1);
            MyInput.Static.SetKey(MyKeys.E, false);
            run.Frames(1);
            Assert.NotNull(MyContextMenuScreen.GetContextMenu("GateMenu"));
            Gui.InGameScreensTests.Tap(run, MyKeys.E);

            // 8 hours on, under a quarter of the payable time is left: the map's Upkeep button counts the claim and goes to it.
            session.ElapsedGameTime += TimeSpan.FromHours(8);
            run.Frames(2);
            Gui.InGameScreensTests.Tap(run, MyKeys.M);
            var map = MyScreenManager.GetFirstScreenOfType<MyMapScreen>().MapControl;
            // The button is found by its text, 1x, the count of one claim, and pressing it moves
            // the map's selection.
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMapScreen>(), "1x");
            // The claim's cell must be in the current view, and the selection must be that cell.
            Assert.True(map.CurrentView.TryGetCellIdPosition(areaId, out var cell));
            Assert.Equal(cell, map.SelectedCell);
            Gui.InGameScreensTests.Tap(run, MyKeys.M);

            // A new identity that never built or paid anything here.
            var other = MyIdentities.Static.CreateIdentity("Other");
            Assert.False(MyAreaPermissionSystem.Static.HasPermission(other.Id, position, MyPermissionsConstants.Build));
            // Both the permission system and the grid placer refuse the other identity, while the
            // placer still lets the owner build.
            Assert.False(session.Components.Get<MyGridPlacer>().IsPermissionsValid(other.Id, position));
            Assert.True(session.Components.Get<MyGridPlacer>().IsPermissionsValid(session.LocalIdentityId, position));

            // Twelve hours after paying in all, the paid time has run out: the area is Unclaimed,
            // the other identity may build, and the claim block's grid is left with no blocks.
            session.ElapsedGameTime += TimeSpan.FromHours(4);
            run.Frames(2);
            Assert.Equal(AreaState.Unclaimed, claims.GetAreaInfo(position).State);
            Assert.True(MyAreaPermissionSystem.Static.HasPermission(other.Id, position, MyPermissionsConstants.Build));
            Assert.Equal(0, grid.BlockCount);
        }
    }
}
