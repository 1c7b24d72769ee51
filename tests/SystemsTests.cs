/*
 * Exercises session systems in quick-launched worlds: house chat and diplomacy, the console, the
 * debug and admin screens, environment items, the banner editor, trash removal, unique entities
 * and save/load. Each test starts its own GameRun and steers it as a player would, tapping keys,
 * typing and clicking controls through InGameScreensTests, then asserts on the static systems such
 * as chat, factions, diplomacy, spectator, banner and render proxy. TwoHouses adds players and
 * factions in code and Grid loads a one-block grid from an object builder. Several tests pick
 * controls by their place in a screen's list or by a combobox row offset, so they depend on the
 * layout those screens build.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.GUI.Banner;
using Medieval.GUI.ContextMenu;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.GameSystems.TrashRemoval;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.GUI;
using Sandbox.Game.Players;
using Sandbox.Game.Screens;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Input;
using VRage.Input.Devices.Mouse;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.ObjectBuilders.Inventory;
using VRage.Utils;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    // Session systems in a quick-launched world with two houses: the local player and a friend in
    // the House of Oak, a stranger in the House of Elm.
    public class SystemsTests
    {
        /// <summary>
        /// Creates two extra players with ids 1001 and 1002, each with its own identity; the local
        /// identity founds OAK, the stranger founds ELM, and the friend is put into OAK. Both
        /// factions are fetched back by tag after creation.
        /// </summary>
        private static (MyFaction Oak, MyFaction Elm, MyPlayer Friend, MyPlayer Stranger) TwoHouses()
        {
            var manager = MyFactionManager.Instance;
            var me = MySession.Static.LocalIdentityId;
            var friend = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1001), MyIdentities.Static.CreateIdentity("Friend"));
            var stranger = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1002), MyIdentities.Static.CreateIdentity("Stranger"));
            manager.RequestCreateFaction(me, "OAK", "House of Oak");
            manager.RequestCreateFaction(stranger.Identity.Id, "ELM", "House of Elm");
            var oak = manager.GetFactionByTag("OAK");
            oak.ApplyForFaction(friend.Identity.Id, true);
            return (oak, manager.GetFactionByTag("ELM"), friend, stranger);
        }

        [Fact]
        public void HouseChatReachesOnlyTheHousesMembers()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            // Only the friend is needed; the stranger's house still exists so the message can be
            // shown not to reach it.
            var (_, _, friend, _) = TwoHouses();

            // Enter opens the HUD's chat; the line typed in its text box is sent by Enter.
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Enter);
            run.Frames(2);
            Gui.InGameScreensTests.Type(run, "/h hello");
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Enter);

            // /h posts to the channel whose hash is "House".
            var house = MyStringHash.GetOrCompute("House");
            Assert.Contains(MyChatSystem.Static.ReceivedMessages, m => m.Channel == house && m.Message == "hello");
            // The only delivery of hello to another player is to the friend's SteamId; the
            // stranger, in Elm, gets none.
            Assert.Equal(new[] { friend.Id.SteamId }, MyChatSystem.Static.SentToOtherPlayers.Where(m => m.Message.Message == "hello").Select(m => m.Target));

            // The house's message of the day set by /hmotd and its text shown back by /hmotd alone.
            foreach (var line in new[] { "/hmotd Gather at the sawmill", "/hmotd" })
            {
                Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Enter);
                run.Frames(2);
                Gui.InGameScreensTests.Type(run, line);
                Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Enter);
            }
            // /hmotd alone answers on the system channel with the text the first line set.
            Assert.Contains(MyChatSystem.Static.ReceivedMessages, m => m.Channel == MyChatSystem.SystemChannel && m.Message == "Gather at the sawmill");
        }

        [Fact]
        public void AHouseDeclaresAnotherHostileAndBothSeeIt()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var (oak, elm, _, stranger) = TwoHouses();
            // changed records the new status carried by the last change event.
            string changed = null;
            MyDiplomacyManager.DiplomaticStatusChangedDelegate onChanged = (a, b, oldStatus, newStatus) => changed = newStatus.String;
            MyDiplomacyManager.OnDiplomaticStatusChanged += onChanged;
            try
            {
                var hostile = MyStringHash.GetOrCompute("Hostile");
                // Setting a status takes the acting identity, here the local player who founded
                // Oak, and the target faction's id.
                Assert.Equal(MyFaction.SetDiplomaticStatusResult.Ok, oak.SetDiplomaticStatus(MySession.Static.LocalIdentityId, DiplomaticPartyType.Faction, elm.FactionId, hostile));
                Assert.Equal("Hostile", changed);
                // The status also holds between members: the local identity and the stranger's
                // identity.
                Assert.Equal(hostile, MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(MySession.Static.LocalIdentityId), new MyDiplomaticParty(stranger.Identity.Id)).Status);
                // Asked in reverse order, Elm to Oak, the status is the same, so both sides see
                // it.
                Assert.Equal(hostile, MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(elm), new MyDiplomaticParty(oak)).Status);
                // Setting Hostile again when already Hostile is refused as an invalid transition.
                Assert.Equal(MyFaction.SetDiplomaticStatusResult.InvalidTransition, oak.SetDiplomaticStatus(MySession.Static.LocalIdentityId, DiplomaticPartyType.Faction, elm.FactionId, hostile));
            }
            finally
            {
                // The event is static, so the handler is removed even when an assertion fails,
                // keeping it from firing in later tests.
                MyDiplomacyManager.OnDiplomaticStatusChanged -= onChanged;
            }
        }

        // The console key opens the console: a line typed and Enter runs it, its answer shown.
        [Fact]
        public void ConsoleRunsARegisteredCommandAndRefusesAnUnknownOne()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.OemTilde);
            var console = MyScreenManager.GetFirstScreenOfType<MyGuiScreenConsole>();

            // Profiler.Extended with true sets the scheduler's ExtendedProfiling flag and answers
            // with a fixed line.
            Gui.InGameScreensTests.Type(run, "Profiler.Extended true");
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Enter);
            Assert.Equal("Extended profiling enabled.", console.Answer.Text);
            Assert.True(MySession.Static.GameUpdateScheduler.ExtendedProfiling);
            Gui.InGameScreensTests.Type(run, "Nonsense.Command 1");
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Enter);
            // An unknown command is echoed back in full after the prefix.
            Assert.Equal("Unknown command: Nonsense.Command 1", console.Answer.Text);
        }

        // The debug key lists the game's debug screens; each opens from its button.
        [Fact]
        public void EachDebugScreenOpensFromTheList()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.F4);
            var list = MyScreenManager.GetFirstScreenOfType<MyGuiScreenDebugScreens>();
            // Only the list screen's direct buttons are counted.
            var buttons = list.Controls.OfType<MyGuiControlButton>().ToArray();
            Assert.Equal(16, buttons.Length);

            foreach (var button in buttons)
            {
                // Each button must open a screen on top derived from MyGuiScreenDebugBase; Escape
                // closes it so the list is on top for the next click.
                Gui.InGameScreensTests.Click(button);
                run.Frames(2);
                var screen = MyScreenManager.Screens.Last();
                Assert.IsAssignableFrom<MyGuiScreenDebugBase>(screen);
                Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Escape);
            }
        }

        // The Env. items debug screen (the list's "Env. items") adds an item of the chosen type
        // where the player looks down at the ground, on a click of the primary button.
        [Fact]
        public void TheEnvironmentItemsScreenAddsAnItemWhereThePlayerLooks()
        {
            using var run = GameRun.Start(new[] { "SeedBag.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            // The character is turned to look down by π/4 so its targeting hits the ground;
            // Detected is read after one frame.
            ToolsTests.Turn(character, 0, -MathHelper.PiOver4);
            run.Frames(1);
            // Detected keeps the hit point and entity used at the end to find the stored item.
            var detected = character.Components.Get<MyTargetingComponentBase>().Detected;
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.F4);
            Gui.InGameScreensTests.Click(MyScreenManager.GetFirstScreenOfType<MyGuiScreenDebugScreens>().Controls.OfType<MyGuiControlButton>().Single(b => b.Text == "Medieval / Env. items"));
            run.Frames(1);
            // The item type list opened and its first type picked.
            var types = MyScreenManager.Screens.Last().Controls.OfType<MyGuiControlCombobox>().Single();
            Gui.InGameScreensTests.Click(types);
            // The offset is in units of the combobox's size: (0.5, 1.5) is the middle of the row
            // just below the box, which the assertion confirms is entry 0.
            Gui.InGameScreensTests.Click(types, new Vector2(0.5f, 1.5f));
            Assert.Equal(0, types.GetSelectedIndex());

            // Mouse down and up on separate frames make one primary click, which adds the item.
            MyInput.Static.SetMouseButton(MyMouseButtons.Left, true);
            run.Frames(1);
            MyInput.Static.SetMouseButton(MyMouseButtons.Left, false);
            run.Frames(1);

            var planet = (MyPlanet)detected.Entity;
            // The screen stores it in the sector of the camera (at the character's eyes).
            var eyes = Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(character).Translation;
            // The sector is looked up by the eye position relative to the planet's centre; its
            // first logical sector holds the items.
            var storage = planet.Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(eyes - planet.PositionComp.GetPosition()).DataView.LogicalSectors[0];
            // A closest-item index within 2 m of the hit point proves an item was added there.
            Assert.InRange(storage.GetClosestItemInside(detected.Position, 2f), 0, storage.Items.Count - 1);
        }

        [Fact]
        public void TheBannerEditorOpensFromTheWorkstationAndStoresALayerOnThePlayersBanner()
        {
            using var run = GameRun.Start(new[] { "BannerWorkstation.xml" }, "-quicklaunch");
            run.Frames(3);
            CraftingStationTests.InSight("BannerWorkstation", @"Models\BannerWorkstation.mwm", "bannerworkstation");
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.E);

            var editor = MyScreenManager.GetFirstScreenOfType<MyBannerEditorScreen>();
            Assert.NotNull(editor);
            var menus = editor.Controls.OfType<MyContextMenu>().ToList();
            // menus[0] holds the colour sliders: index 0 hue, index 1 saturation.
            var sliders = Descendants(menus[0]).OfType<MyGuiControlSlider>().ToList();
            // Hue (0-360) dragged from its thumb to a third of its rail, saturation's thumb dragged past the end of its rail.
            Gui.InGameScreensTests.Drag(sliders[0], new Vector2(sliders[0].Ratio, 0.5f), new Vector2(1 / 3f, 0.5f));
            Gui.InGameScreensTests.Drag(sliders[1], new Vector2(sliders[1].Ratio, 0.5f), new Vector2(1.2f, 0.5f));
            // The first layer's button (after its menu), its first pattern clicked, then the next by the pattern key (D), which moves
            // only the shown layer's.
            var banner = MyBannerComponent.Static.TryGetBanner(MySession.Static.LocalIdentityId);
            // Layer 2's pattern is kept to show the edits reach only layer 1.
            var second = banner.GetLayer(2).Pattern;
            // The control right after menus[1] in the editor's control list is the first layer's
            // button.
            Gui.InGameScreensTests.Click(editor.Controls[editor.Controls.IndexOf(menus[1]) + 1]);
            Gui.InGameScreensTests.ClickSlot(Descendants(menus[1]).OfType<Sandbox.Gui.Controls.MyGrid>().Single(), 0);
            // D steps the shown layer's pattern; two frames let it apply before Escape.
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.D);
            run.Frames(2);
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Escape);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyBannerEditorScreen>());

            Assert.Equal(new Color(0, 255, 0), banner.BackgroundColor);
            Assert.Equal("Chevron", banner.GetLayer(1).Pattern.String);
            Assert.Equal(second, banner.GetLayer(2).Pattern);
        }

        // A banner of the player's stands in the world: the colour edited at the workstation shows on it, also once
        // the world is saved from the in-game menu and loaded back.
        [Fact]
        public void ABannerEditShowsOnThePlayersBannerAndIsKeptWithTheWorld()
        {
            using var run = GameRun.Start(new[] { "BannerWorkstation.xml" }, "-quicklaunch");
            run.Frames(3);
            var me = MySession.Static.LocalIdentityId;
            // Owned by the player, as a banner they built is.
            var placed = MySession.Static.Scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Banner"));
            placed.Get<MyEntityOwnershipComponent>().OwnerId = me;
            placed.PositionComp.SetPosition(MySession.Static.LocalCharacter.GetPosition() + new Vector3D(2, 0, 0));
            MySession.Static.Scene.ActivateEntity(placed);
            CraftingStationTests.InSight("BannerWorkstation", @"Models\BannerWorkstation.mwm", "bannerworkstation");
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.E);
            var editor = MyScreenManager.GetFirstScreenOfType<MyBannerEditorScreen>();
            var saturation = Descendants(editor.Controls.OfType<MyContextMenu>().First()).OfType<MyGuiControlSlider>().ElementAt(1);
            // Only saturation is raised to full, hue left untouched; the colour asserted after
            // loading is pure red.
            Gui.InGameScreensTests.Drag(saturation, new Vector2(saturation.Ratio, 0.5f), new Vector2(1.2f, 0.5f));
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Escape);
            var texture = MyBannerComponent.Static.TryGetBanner(me).Texture3D;
            // The banner in the world must show the texture the banner component holds for the
            // player.
            Assert.Equal(texture, ShownOnBanner());

            run.Frames(60);
            SaveLoadTests.PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            // Saving asks to confirm; after Yes, CurrentPath names the saved world.
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            var saved = MySession.Static.CurrentPath;
            SaveLoadTests.PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
            var saves = MyScreenManager.GetFirstScreenOfType<MyLoadWorldScreen>().Controls.OfType<MyGuiControlListbox>().Single();
            // The save is found by the list row whose UserData is that path, and a double click
            // loads it.
            Gui.InGameScreensTests.ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == saved), clicks: 2);
            run.Frames(3);

            Assert.Equal(new Color(255, 0, 0), MyBannerComponent.Static.TryGetBanner(me).BackgroundColor);
            // After loading, the banner in the world must still show the same texture as before
            // saving.
            Assert.Equal(texture, ShownOnBanner());
        }

        /// <summary>
        /// Returns the texture the render proxy holds under the live banner's render object id and
        /// the "Banner" material, or null when none is set; Single requires exactly one banner not
        /// marked for close.
        /// </summary>
        private static string ShownOnBanner()
        {
            var banner = MySession.Static.Scene.Entities.Single(e => e.Definition?.Id.SubtypeName == "Banner" && !e.MarkedForClose);
            return VRageRender.MyRenderProxy.MaterialTextures.TryGetValue((banner.Render.GetRenderObjectID(), "Banner"), out var texture) ? texture : null;
        }

        [Fact]
        public void ADeathNoticeReachesTheChat()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var stats = MySession.Static.LocalCharacter.Components.Get<MyEntityStatComponent>();

            // Health set to 0 kills the character; the notice is checked at once, with no frame
            // run.
            stats.GetHealth().Current = 0;

            // Sender 0 marks a system message; the text is the general death message formatted
            // with the local player's name.
            Assert.Contains(MyChatSystem.Static.ReceivedMessages, m => m.Channel == MyChatSystem.SystemChannel && m.Sender == 0 && m.Message == MyTexts.GetString(MyMedievalTexts.DeathMessage_General, MyPlayers.Static.LocalPlayer.DisplayName));
        }

        // In the admin menu (F10, admin mode ticked), the page list's Trash page: the player distance typed (100 m); a grid beyond it
        // stays until removal is ticked there (the menu opens again on that page), and goes then; the one near the player stays.
        [Fact]
        public void TrashRemovalTakesSmallGridsFarFromPlayersOnceEnabled()
        {
            using var run = GameRun.Start(new[] { "Building.xml" }, "-quicklaunch");
            run.Frames(3);
            // Three timber supply the material for the timber frame placed from the toolbar near
            // the character.
            MySession.Static.LocalCharacter.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 3);
            var near = ToolsTests.PlaceFromToolbar(run, "timber frame").Entity;
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.F10);
            var admin = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MyMedievalMasterScreen>();
            // The control focused on opening is the admin-mode checkbox, ticked by this click.
            Gui.InGameScreensTests.Click(admin.FocusedControl);
            var pages = Gui.InGameScreensTests.Descendants(admin).OfType<MyGuiControlCombobox>().First();
            Gui.InGameScreensTests.Click(pages);
            // 3.5 rows down is the third entry of the open page list, the Trash page.
            Gui.InGameScreensTests.Click(pages, new Vector2(0.5f, 3.5f));
            // The distance box is the last text box on that page; it is cleared and set to 100.
            var distance = Gui.InGameScreensTests.Descendants(admin).OfType<MyGuiControlTextbox>().Last();
            Gui.InGameScreensTests.Click(distance);
            Gui.InGameScreensTests.Type(run, new string('\b', distance.Text.Length) + "100");
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Escape);
            // A grid far from the player (where none could place it), as the world holds one of a single block: beyond the
            // removal's distance, within the world's loaded range.
            var far = Grid(MySession.Static.LocalCharacter.GetPosition() + new Vector3D(0, 0, 140));
            run.Frames(30);
            // Thirty frames with removal still off leave the far grid in place.
            Assert.False(far.MarkedForClose);

            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.F10);
            // The Enabled flag's name formatted with an empty argument matches the label beside
            // the removal checkbox.
            var enabled = string.Format(MyTrashRemoval.GetName(MyTrashRemovalFlags.Enabled), string.Empty);
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MyMedievalMasterScreen>())
                .OfType<Sandbox.Game.GUI.Controls.MyHorizontalAnchoredControlParent>().Single(p => ((MyGuiControlLabel)p.LeftControl).Text == enabled).RightControl);
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.Escape);
            run.Frames(10);

            // Ten frames after enabling, the far grid is marked for close while the near one is
            // kept.
            Assert.True(far.MarkedForClose);
            Assert.False(near.MarkedForClose);
        }

        // The admin menu's Grids page (F10, admin mode ticked, its page list): First visits the first of three large grids of one block (the
        // spectator camera bound to it), Next the one after it; its filter's "Large only" and "Small only" each go to a grid of that size.
        [Fact]
        public void TheGridsPageStepsForwardByNextAndFiltersBySize()
        {
            using var run = GameRun.Start(new[] { "Building.xml" }, "-quicklaunch");
            run.Frames(3);
            var at = MySession.Static.LocalCharacter.GetPosition();
            // Three large grids at 20, 40 and 60 m along z and one small one 20 m behind; grids[3]
            // is the small one.
            var grids = new[] { 20, 40, 60, -20 }.Select(z => Grid(at + new Vector3D(0, 0, z), z < 0 ? "Small" : "Large")).ToArray();
            run.Frames(2);
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.F10);
            var admin = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MyMedievalMasterScreen>();
            Gui.InGameScreensTests.Click(admin.FocusedControl);
            var pages = Gui.InGameScreensTests.Descendants(admin).OfType<MyGuiControlCombobox>().First();
            Gui.InGameScreensTests.Click(pages);
            // 2.5 rows down picks the second entry of the page list, the Grids page.
            Gui.InGameScreensTests.Click(pages, new Vector2(0.5f, 2.5f));

            // First binds the spectator camera to grids[0], then Next to grids[1].
            Gui.InGameScreensTests.Press(admin, "First");
            Assert.Equal(grids[0], Sandbox.Game.SessionComponents.MySessionComponentSpectator.Static.BoundEntity);
            Gui.InGameScreensTests.Press(admin, "Next");
            Assert.Equal(grids[1], Sandbox.Game.SessionComponents.MySessionComponentSpectator.Static.BoundEntity);
            // The size filter is the second combobox on the page.
            var filter = Gui.InGameScreensTests.Descendants(admin).OfType<MyGuiControlCombobox>().ElementAt(1);
            for (var i = 0; i < 2; i++)
            {
                Gui.InGameScreensTests.Click(filter);
                // Offset 2.5 picks Large only and 3.5 Small only; each checks only that the bound
                // grid has that size, not which one it is.
                Gui.InGameScreensTests.Click(filter, new Vector2(0.5f, 2.5f + i));
                Assert.Contains(Sandbox.Game.SessionComponents.MySessionComponentSpectator.Static.BoundEntity, i == 0 ? grids.Take(3) : grids.Skip(3));
            }
        }

        [Fact]
        public void OfTwoUniqueEntitiesOnlyOneIsLeftWhenTheWorldLoads()
        {
            using var run = GameRun.Start(new[] { "Unique.xml" }, "-quicklaunch");
            run.Frames(3);
            var scene = MySession.Static.Scene;
            var position = MySession.Static.LocalCharacter.GetPosition();
            // Two Portal entities 1 m apart, 2 m ahead along z, so loading has a duplicate to
            // drop.
            for (var i = 0; i < 2; i++)
            {
                var portal = scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Portal"));
                portal.PositionComp.SetPosition(position + new Vector3D(i, 0, 2));
                scene.ActivateEntity(portal);
            }
            run.Frames(60);
            // Save must report success before its CurrentPath is used to load.
            Assert.True(MySession.Static.Save());
            var saved = MySession.Static.CurrentPath;

            // Loading replaces the session, so the scene is read again through MySession.Static.
            VRage.Session.MySession.Load(saved);
            run.Frames(3);

            // Only one live Portal is left after the load.
            Assert.Single(MySession.Static.Scene.Entities, e => e.Definition?.Id.SubtypeName == "Portal" && !e.MarkedForClose);
        }

        /// <summary>
        /// Builds a one-block grid in code: entity definition "LargeGrid" or "SmallGrid" from size,
        /// a grid data component whose subtype is size, and one TimberFrame block, placed at
        /// position facing forward; LoadEntity puts it in the scene and returns it.
        /// </summary>
        private static MyEntity Grid(Vector3D position, string size = "Large")
        {
            var grid = new MyObjectBuilder_EntityBase { EntityDefinitionId = new SerializableDefinitionId(typeof(MyObjectBuilder_EntityBase), size + "Grid"), PositionAndOrientation = new MyPositionAndOrientation(position, Vector3.Forward, Vector3.Up), ComponentContainer = new MyObjectBuilder_ComponentContainer() };
            var data = new MyObjectBuilder_GridDataComponent { SubtypeName = size };
            data.Blocks.Add(new MyObjectBuilder_Block { DefinitionId = new MyDefinitionId(typeof(MyObjectBuilder_Block), "TimberFrame") });
            grid.ComponentContainer.AddComponent(data);
            return MySession.Static.Scene.LoadEntity(grid);
        }

        /// <summary>
        /// Depth-first walk that yields each control before its children, recursing into every
        /// MyGuiControlParent.
        /// </summary>
        private static IEnumerable<MyGuiControlBase> Descendants(MyGuiControlParent parent)
            => parent.Controls.SelectMany(c => new[] { c }.Concat(c is MyGuiControlParent p ? Descendants(p) : Enumerable.Empty<MyGuiControlBase>()));
    }
}
