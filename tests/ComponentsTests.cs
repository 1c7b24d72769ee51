using System;
using VRage.ObjectBuilders;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents;
using VRage.Components.Interfaces;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Utils;
using Xunit;

namespace Medieval.Game.Tests
{
    // Entities made from container definitions in a quick-launched world, on the session's clock.
    public class ComponentsTests
    {
        private static MyEntity Spawn(string container)
        {
            var scene = VRage.Session.MySession.Static.Scene;
            var entity = scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), container));
            scene.ActivateEntity(entity);
            return entity;
        }


        [Fact]
        public void DoorStateTimerSwitchesTheStateAfterItsDelay()
        {
            using var run = GameRun.Start(new[] { "Components.xml" }, "-quicklaunch");
            var state = Spawn("Door").Components.Get<MyEntityStateComponent>();
            Assert.Equal("Closed", state.CurrentState.String);

            state.TransitionTo(MyStringHash.GetOrCompute("Open"));
            run.Frames(120);
            Assert.Equal("Open", state.CurrentState.String);
            run.Frames(90);
            Assert.Equal("Closed", state.CurrentState.String);
        }

        [Fact]
        public void AStatEffectRegeneratesHealthOnTheClock()
        {
            using var run = GameRun.Start(new[] { "Components.xml" }, "-quicklaunch");
            var target = Spawn("Dummy");
            var health = target.Components.Get<MyEntityStatComponent>().GetHealth();

            target.Components.Get<IMyDamageReceiver>().DoDamage(new MyDamageInformation(30, MyStringHash.GetOrCompute("Melee")));
            Assert.Equal(70, health.Current);
            run.Frames(300);
            Assert.InRange(health.Current, 76, 80);
        }

        [Fact]
        public void AMeleeSwingLowersTheTargetsHealthThroughItsDamageProxy()
        {
            using var run = GameRun.Start(new[] { "Components.xml", "Melee.xml" }, "-quicklaunch");
            var fighter = Spawn("Fighter");
            var target = Spawn("Dummy");
            var sword = new MyDefinitionId(typeof(VRage.ObjectBuilders.Inventory.MyObjectBuilder_HandItem), "Sword");
            fighter.GetInventory().AddItems(sword, 1);
            fighter.Components.Get<Sandbox.Entities.Components.MyEntityEquipmentComponent>().EquipItem((Sandbox.Game.Inventory.MyHandItem)fighter.GetInventory().FindItem(sword));
            fighter.Components.Get<Sandbox.Game.Entities.Character.Components.MyCharacterShapecastDetectorComponent>().SetDetected(new Sandbox.Game.Entities.Character.MyDetectedEntityProperties { Entity = target });
            var handItems = fighter.Components.Get<Sandbox.Game.EntityComponents.Character.MyCharacterHandItemsComponent>();

            handItems.FireAction(Sandbox.Game.EntityComponents.Character.MyHandItemActionEnum.Primary, VRage.Input.Input.MyInputStateFlags.IsNewPressed);
            handItems.FireAction(Sandbox.Game.EntityComponents.Character.MyHandItemActionEnum.Primary, VRage.Input.Input.MyInputStateFlags.IsNewReleased);
            run.Frames(10);
            Assert.Equal(75, target.Components.Get<MyEntityStatComponent>().GetHealth().Current, 0);
        }

        [Fact]
        public void DroppedItemDecaysAndIsRemoved()
        {
            using var run = GameRun.Start(new[] { "Components.xml" }, "-quicklaunch");
            var item = Spawn("DroppedItem");
            run.Frames(540);
            Assert.False(item.MarkedForClose);
            run.Frames(240);
            Assert.True(item.MarkedForClose);
        }
    }
}
