using Sandbox.Entities.Components;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Input.Input;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    // The quick-launched player's character fights another character made from the same shipped definition.
    public class CombatTests
    {
        private static MyHandItem Equip<T>(MyEntity holder, string item) where T : MyObjectBuilder_HandItem
        {
            var id = new MyDefinitionId(typeof(T), item);
            holder.GetInventory().AddItems(id, 1);
            var handItem = (MyHandItem)holder.GetInventory().FindItem(id);
            holder.Components.Get<MyEntityEquipmentComponent>().EquipItem(handItem);
            return handItem;
        }

        private static void Swing(MyEntity attacker, GameRun run)
        {
            var handItems = attacker.Components.Get<MyCharacterHandItemsComponent>();
            handItems.FireAction(MyHandItemActionEnum.Primary, MyInputStateFlags.IsNewPressed);
            handItems.FireAction(MyHandItemActionEnum.Primary, MyInputStateFlags.IsNewReleased);
            run.Frames(10);
        }

        [Fact]
        public void ThePlayersSwordLowersTheOpponentsHealthOnItsRightAndIsBlockedByTheShieldOnItsLeft()
        {
            using var run = GameRun.Start(new[] { "Melee.xml" }, "-quicklaunch");
            run.Frames(2);
            var player = Sandbox.Game.World.MySession.Static.LocalCharacter;
            var at = player.PositionComp.WorldMatrix;
            var scene = VRage.Session.MySession.Static.Scene;
            var opponent = scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Character"));
            opponent.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(at.Translation + at.Forward * 1.2, -at.Forward, at.Up));
            scene.ActivateEntity(opponent);
            var health = opponent.Components.Get<MyEntityStatComponent>().GetHealth();
            Equip<MyObjectBuilder_HandItem>(player, "Sword");
            var shield = (MyDurableItem)Equip<MyObjectBuilder_DurableItem>(opponent, "Shield");

            // The player's swings alternate: from its left onto the opponent's right, then from its right onto
            // the opponent's left, where the shield is held.
            Swing(player, run);
            Assert.Equal(75, health.Current, 0);
            Assert.Equal(100, shield.Durability);
            Swing(player, run);
            Assert.Equal(75, health.Current, 0);
            Assert.Equal(75, shield.Durability);
        }
    }
}
