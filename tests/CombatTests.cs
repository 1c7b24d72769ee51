using Medieval.ObjectBuilders.Definitions.Inventory;
using Sandbox.Entities.Components;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    // The quick-launched player's character fights another character made from the same shipped definition.
    public class CombatTests
    {
        private static void Swing(GameRun run)
        {
            ToolsTests.Click(run);
            run.Frames(10);
        }

        // Another character, made from the shipped character's definition, facing the player at that distance before it.
        private static MyEntity Opponent(double distance)
        {
            var at = Sandbox.Game.World.MySession.Static.LocalCharacter.PositionComp.WorldMatrix;
            var scene = VRage.Session.MySession.Static.Scene;
            var opponent = scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Character"));
            opponent.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(at.Translation + at.Forward * distance, -at.Forward, at.Up));
            scene.ActivateEntity(opponent);
            return opponent;
        }

        [Fact]
        public void ThePlayersSwordLowersTheOpponentsHealthOnItsRightAndIsBlockedByTheShieldOnItsLeft()
        {
            using var run = GameRun.Start(new[] { "Melee.xml" }, "-quicklaunch");
            run.Frames(2);
            var opponent = Opponent(1.2);
            var health = opponent.Components.Get<MyEntityStatComponent>().GetHealth();
            var shieldId = new MyDefinitionId(typeof(MyObjectBuilder_DurableItem), "Shield");
            opponent.GetInventory().AddItems(shieldId, 1);
            var shield = (MyDurableItem)opponent.GetInventory().FindItem(shieldId);
            opponent.Components.Get<MyEntityEquipmentComponent>().EquipItem(shield);
            ToolsTests.TakeUp(run, "Sword");

            // The player's swings alternate: from its left onto the opponent's right, then from its right onto
            // the opponent's left, where the shield is held.
            Swing(run);
            Assert.Equal(75, health.Current, 0);
            Assert.Equal(100, shield.Durability);
            Swing(run);
            Assert.Equal(75, health.Current, 0);
            Assert.Equal(75, shield.Durability);
        }

        // The player walks toward another character standing ahead, stops and shoots a crossbow's bolt at its chest: the bolt
        // lowers its Health.
        [Fact]
        public void ACrossbowBoltLowersTheHealthOfTheCharacterItHits()
        {
            using var run = GameRun.Start(new[] { "Crossbow.xml" }, "-quicklaunch");
            run.Frames(2);
            var player = Sandbox.Game.World.MySession.Static.LocalCharacter;
            var at = player.PositionComp.WorldMatrix;
            var opponent = Opponent(9);
            var health = opponent.Components.Get<MyEntityStatComponent>().GetHealth();
            player.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_ProjectileItem), "Bolt"), 1);
            ToolsTests.TakeUp(run, "Crossbow");
            run.Frames(60);

            ToolsTests.WalkUpTo(run, player, at.Translation + at.Forward * 4);
            ToolsTests.LookAt(player, opponent.PositionComp.GetPosition() + opponent.WorldMatrix.Up * 1.3);
            ToolsTests.Click(run);
            run.Frames(30);
            Assert.True(health.Current < 100);
        }
    }
}
