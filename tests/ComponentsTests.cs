using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Game.Entities;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using VRage;
using VRage.ObjectBuilders.Inventory;
using VRage.ObjectBuilders;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents;
using VRage.Components.Interfaces;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Input.Devices.Keyboard;
using VRage.Logging;
using VRage.Utils;
using Xunit;

namespace Medieval.Game.Tests
{
    // Entities made from container definitions in a quick-launched world, on the session's clock.
    public class ComponentsTests
    {
        // The character looks at a closed door and taps the Use key: the door opens, and its two timers swing it and close it again.
        [Fact]
        public void DoorStateTimerSwitchesTheStateAfterItsDelay()
        {
            using var run = GameRun.Start(new[] { "Components.xml" }, "-quicklaunch");
            run.Frames(3);
            var state = CraftingStationTests.InSight("Door", @"Models\Door.mwm", "generic").Components.Get<MyEntityStateComponent>();
            Assert.Equal("Closed", state.CurrentState.String);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            run.Frames(120);
            Assert.Equal("Open", state.CurrentState.String);
            run.Frames(90);
            Assert.Equal("Swinging", state.CurrentState.String);
            run.Frames(60);
            Assert.Equal("Closed", state.CurrentState.String);
        }

        [Fact]
        public void AStatEffectRegeneratesHealthOnTheClock()
        {
            using var run = GameRun.Start(new[] { "Components.xml" }, "-quicklaunch");
            var target = GameRun.Spawn("Dummy");
            target.PositionComp.SetPosition(MySession.Static.LocalCharacter.GetPosition() + new VRageMath.Vector3D(2, 0, 0));
            var health = target.Components.Get<MyEntityStatComponent>().GetHealth();

            target.Components.Get<IMyDamageReceiver>().DoDamage(new MyDamageInformation(30, MyStringHash.GetOrCompute("Melee")));
            Assert.Equal(70, health.Current);
            run.Frames(300);
            Assert.InRange(health.Current, 76, 80);
        }

        // A masonry block (tests/Data/Jackhammer.xml) chipped to loose pieces by the jackhammer, Ctrl held: the pieces (made from the
        // content's fracture piece container) still lie there 6 s on. The admin menu's Trash page (admin mode ticked) 'Fractures'
        // button decays them at once, gone when their fading ends. Stone dragged out of the inventory screen after it, the drop
        // confirmed, lies on the ground; its decay (from the floating object's container) fades it after 30 s, gone 5 s later. No error.
        [Fact]
        public void TheAdminMenusFracturesButtonClearsTheFracturePiecesAndADroppedItemStillDecays()
        {
            JackhammerTests.Masonry();
            using var run = GameRun.Start(new[] { "Building.xml", "Jackhammer.xml", "Inventory.xml" }, "-quicklaunch");
            run.Frames(2);
            var errors = new List<string>();
            Action<MyLogSeverity, string> onLine = (severity, message) => { if (severity >= MyLogSeverity.Error) errors.Add(message); };
            MyLog.Default.LineWritten += onLine;
            var character = MySession.Static.LocalCharacter;
            var inventory = character.GetInventory();
            inventory.AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 1);
            var grid = ToolsTests.PlaceFromToolbar(run, "masonry");
            ToolsTests.TakeUp(run, "Jackhammer");
            ToolsTests.WalkUpTo(run, character, grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation);
            VRage.Input.MyInput.Static.SetKey(MyKeys.LeftControl, true);
            ToolsTests.Click(run);
            VRage.Input.MyInput.Static.SetKey(MyKeys.LeftControl, false);
            var pieces = MySession.Static.Scene.Entities.Where(e => e.Model?.AssetName.StartsWith(@"Models\Masonry") == true && e.Physics is { IsStatic: false }).ToList();
            Assert.Equal(4, pieces.Count);
            run.Frames(6 * 60);
            Assert.DoesNotContain(pieces, p => p.MarkedForClose);

            Gui.InGameScreensTests.Tap(run, MyKeys.F10);
            var admin = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MyMedievalMasterScreen>();
            Gui.InGameScreensTests.Click(admin.FocusedControl);
            var pages = Gui.InGameScreensTests.Descendants(admin).OfType<MyGuiControlCombobox>().First();
            Gui.InGameScreensTests.Click(pages);
            Gui.InGameScreensTests.Click(pages, new VRageMath.Vector2(0.5f, 3.5f));
            Gui.InGameScreensTests.Press(admin, MyTexts.GetString(MyMedievalTexts.ScreenGameplayOptions_Fractures));
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            run.Frames(6 * 60);
            Assert.All(pieces, p => Assert.True(p.Closed));

            var stone = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Stone");
            inventory.AddItems(stone, 2);
            Gui.InGameScreensTests.Tap(run, MyKeys.I);
            var screen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var mine = Gui.InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().Single(c => c.Inventory == inventory).InventoryGrid;
            Gui.InGameScreensTests.DragSlot(mine, inventory.Items.ToList().FindIndex(i => i.DefinitionId == stone));
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            Gui.InGameScreensTests.Tap(run, MyKeys.I);
            var item = MySession.Static.Scene.Entities.OfType<MyFloatingObject>().Single();
            run.Frames(30 * 60);
            Assert.False(item.MarkedForClose);
            run.Frames(6 * 60);
            Assert.True(item.Closed);
            MyLog.Default.LineWritten -= onLine;
            Assert.Empty(errors);
        }
    }
}
