using System;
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
            var health = target.Components.Get<MyEntityStatComponent>().GetHealth();

            target.Components.Get<IMyDamageReceiver>().DoDamage(new MyDamageInformation(30, MyStringHash.GetOrCompute("Melee")));
            Assert.Equal(70, health.Current);
            run.Frames(300);
            Assert.InRange(health.Current, 76, 80);
        }

        [Fact]
        public void DroppedItemDecaysAndIsRemoved()
        {
            using var run = GameRun.Start(new[] { "Components.xml" }, "-quicklaunch");
            var item = GameRun.Spawn("DroppedItem");
            run.Frames(540);
            Assert.False(item.MarkedForClose);
            run.Frames(240);
            Assert.True(item.MarkedForClose);
        }
    }
}
