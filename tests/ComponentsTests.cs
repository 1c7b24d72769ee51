using System;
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

        // Stone dragged out of the inventory screen and the drop confirmed lies on the ground; its decay component (from
        // the floating object's container definition) fades it after 30 s and it is gone 5 s later.
        [Fact]
        public void DroppedItemDecaysAndIsRemoved()
        {
            using var run = GameRun.Start(new[] { "Inventory.xml" }, "-quicklaunch");
            run.Frames(3);
            MySession.Static.LocalCharacter.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Stone"), 2);
            Gui.InGameScreensTests.Tap(run, MyKeys.I);
            var screen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var mine = Gui.InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().Single(c => c.Inventory == MySession.Static.LocalCharacter.GetInventory()).InventoryGrid;
            Gui.InGameScreensTests.DragSlot(mine, 0);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            Gui.InGameScreensTests.Tap(run, MyKeys.I);
            var item = MySession.Static.Scene.Entities.OfType<MyFloatingObject>().Single();

            run.Frames(30 * 60);
            Assert.False(item.MarkedForClose);
            run.Frames(6 * 60);
            Assert.True(item.Closed);
        }

        // A fracture piece (made as world setup, tests/Data/Wear.xml) lies in the world, its decay 10 minutes off: the admin menu's
        // Trash page (admin mode ticked) 'Fractures' button decays it at once, and it is gone when its fading ends.
        [Fact]
        public void TheAdminMenusFracturesButtonClearsTheFracturePieces()
        {
            using var run = GameRun.Start(new[] { "Wear.xml" }, "-quicklaunch");
            run.Frames(3);
            var piece = GameRun.Spawn("FracturePiece");
            piece.PositionComp.SetPosition(MySession.Static.LocalCharacter.GetPosition() + new VRageMath.Vector3D(2, 0, 0));
            run.Frames(6 * 60);
            Assert.False(piece.MarkedForClose);

            Gui.InGameScreensTests.Tap(run, MyKeys.F10);
            var admin = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MyMedievalMasterScreen>();
            Gui.InGameScreensTests.Click(admin.FocusedControl);
            var pages = Gui.InGameScreensTests.Descendants(admin).OfType<MyGuiControlCombobox>().First();
            Gui.InGameScreensTests.Click(pages);
            Gui.InGameScreensTests.Click(pages, new VRageMath.Vector2(0.5f, 3.5f));
            Gui.InGameScreensTests.Press(admin, MyTexts.GetString(MyMedievalTexts.ScreenGameplayOptions_Fractures));
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            run.Frames(6 * 60);
            Assert.True(piece.Closed);
        }
    }
}
