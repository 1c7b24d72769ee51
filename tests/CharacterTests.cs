using System.Linq;
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu;
using Sandbox.Game.Players;
using Sandbox.Entities.Components;
using Sandbox.Graphics.GUI;
using VRage.Components.Entity.Camera;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using VRageRender.Import;
using Xunit;

namespace Medieval.Game.Tests
{
    public class CharacterTests
    {
        // A quick-equip key (X, QuickEquip.xml) mapped to an item tag (Blade): tapped, it equips the inventory's knife, which
        // carries the tag, and puts it on the toolbar; tapped again, it puts the knife away.
        [Fact]
        public void ATagMappedQuickEquipKeyEquipsAndUnequipsTheTaggedItem()
        {
            using var run = GameRun.Start(new[] { "QuickEquip.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var knife = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Knife");
            character.GetInventory().AddItems(knife, 1);
            var equipment = character.Components.Get<MyEntityEquipmentComponent>();

            Gui.InGameScreensTests.Tap(run, MyKeys.X);
            Assert.True(equipment.IsEquipped(knife));
            Assert.Contains(Enumerable.Range(0, Sandbox.Game.Screens.Helpers.MyToolbar.SlotCount), s =>
                Sandbox.Game.Screens.Helpers.MyLocalToolbar.Current.GetSlotItem(s) is Sandbox.Game.Screens.Helpers.MyToolbarItemDefinition item && item.DefinitionId == knife);
            Gui.InGameScreensTests.Tap(run, MyKeys.X);
            Assert.False(equipment.IsEquipped(knife));
        }

        // Use on a wardrobe (Wardrobe.xml) opens its shipped menu and shows the character from behind; the Maiden row clicked makes
        // the character of the Maiden definition with its model, the hue slider set colours it; Escape closes the menu (a tap for each of its panels, the sliders', the models'), back to the
        // first-person view. Use again: the Maiden row is selected, and the Character row clicked makes it of the Character definition again.
        [Fact]
        public void AWardrobeShowsTheCharacterFromBehindAndMakesTheChosenModelAndColourItsOwn()
        {
            using var run = GameRun.Start(new[] { "Wardrobe.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var firstPerson = MyCameraComponent.ActiveCamera;
            CraftingStationTests.InSight("Wardrobe", @"Models\Wardrobe.mwm", "wardrobe");
            Gui.InGameScreensTests.Tap(run, MyKeys.E);

            var menu = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            var behind = MyCameraComponent.ActiveCamera.GetPosition() - Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(character).Translation;
            Assert.True(Vector3D.Dot(behind, character.WorldMatrix.Forward) < -1);
            Gui.InGameScreensTests.ClickRow(Gui.InGameScreensTests.Descendants(menu).OfType<MyGuiControlListbox>().Single(), 1);
            Assert.Equal("Maiden", character.DefinitionId.Value.SubtypeName);
            Assert.Equal(@"Models\Maiden.mwm", character.Model.AssetName);
            run.Frames(70); // the change's progress screen closes
            var hue = Gui.InGameScreensTests.Descendants(menu).OfType<MyGuiControlSlider>().First();
            Gui.InGameScreensTests.Drag(hue, new Vector2(hue.Ratio, 0.5f), new Vector2(0.5f, 0.5f));
            Assert.Equal(0.5f, character.ModelComp.ColorMask.X, 2);
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>());
            Assert.Same(firstPerson, MyCameraComponent.ActiveCamera);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var models = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>()).OfType<MyGuiControlListbox>().Single();
            Assert.Equal(new[] { models.Items[1] }, models.SelectedItems);
            Gui.InGameScreensTests.ClickRow(models, 0);
            Assert.Equal("Character", character.DefinitionId.Value.SubtypeName);
            Assert.Equal(@"Models\Character.mwm", character.Model.AssetName);
        }

        // The character model's "character" use dummy (art) round its body. Another player's character 2 m ahead (made, placed
        // and taken control of as its spawn does): Use opens the shipped CharacterMenu, whose keychain 1 clicked puts that player
        // on the player's first keychain, clicked again takes it off. Use on a character that is nobody's opens nothing.
        [Fact]
        public void UseOnAnotherPlayersCharacterOpensItsMenuWhoseKeychainGivesAndTakesBackTheKey()
        {
            MyModels.GetModel(@"Models\Character.mwm").Dummies["character"] = new MyModelDummy { Name = "character", Matrix = Matrix.CreateScale(0.6f, 1.8f, 0.6f) * Matrix.CreateTranslation(0, 0.9f, 0) };
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var player = MySession.Static.LocalCharacter;
            MyEntity CharacterAt(Vector3D offset)
            {
                var at = player.PositionComp.WorldMatrix;
                var character = GameRun.Spawn("Character");
                character.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(at.Translation + Vector3D.TransformNormal(offset, at), -at.Forward, at.Up));
                ToolsTests.LookAt(player, character.PositionComp.GetPosition() + at.Up * 1.3);
                return character;
            }
            var neighbour = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1002), MyIdentities.Static.CreateIdentity("Neighbour")).Identity;
            MyIdentities.Static.SetControlledEntity(neighbour, CharacterAt(2 * Vector3D.Forward));

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var menu = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            Assert.NotNull(MyContextMenuScreen.GetContextMenu("CharacterMenu"));
            Gui.InGameScreensTests.Press(menu, "1");
            Assert.True(MyKeychainSystem.Static.HasPermission(MySession.Static.LocalIdentityId, 0, neighbour.Id));
            Gui.InGameScreensTests.Press(menu, "1");
            Assert.False(MyKeychainSystem.Static.HasPermission(MySession.Static.LocalIdentityId, 0, neighbour.Id));
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>());

            CharacterAt(2 * Vector3D.Left);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>());
        }
    }
}
