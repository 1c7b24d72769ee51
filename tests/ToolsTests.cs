using Medieval.GameSystems.Tools;
using Sandbox.Entities.Components;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using Xunit;

namespace Medieval.Game.Tests
{
    public class ToolsTests
    {
        private static MyEntity Spawn(string container)
        {
            var scene = Sandbox.Game.World.MySession.Static.Scene;
            var entity = scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), container));
            scene.ActivateEntity(entity);
            return entity;
        }

        private static MyHandItem Give(MyEntity holder, string item)
        {
            var inventory = holder.GetInventory();
            inventory.AddItems(new MyDefinitionId(typeof(MyObjectBuilder_HandItem), item), 1);
            return (MyHandItem)inventory.FindItem(new MyDefinitionId(typeof(MyObjectBuilder_HandItem), item));
        }

        [Fact]
        public void EquippingAnItemMakesItsBehaviourAndUnequippingRemovesIt()
        {
            using var run = GameRun.Start(new[] { "Tools.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Spawn("Worker");
            var hammer = Give(worker, "Hammer");
            var equipment = worker.Components.Get<MyEntityEquipmentComponent>();
            var handItems = worker.Components.Get<MyCharacterHandItemsComponent>();

            Assert.True(equipment.EquipItem(hammer));
            var behavior = handItems.GetBehavior<MyBuilderToolBehavior>();
            Assert.True(behavior.IsActive);
            Assert.Same(hammer, handItems.MainHand);

            Assert.True(equipment.UnequipItem(hammer));
            Assert.Null(handItems.GetBehavior<MyBuilderToolBehavior>());
            Assert.False(behavior.IsActive);
        }
    }
}
