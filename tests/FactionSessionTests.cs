/*
 * Tests of houses (factions), driven both through the game's screens and directly through the
 * faction manager. Three tests quick-launch the game with GameRun, found a stranger's house in
 * code, then work the handbook with key taps, clicks and button presses from InGameScreensTests.
 * Each then asserts on the faction manager's or the diplomacy manager's state. The last test
 * starts a bare session with no GameRun and calls RequestCreateFaction directly. Dispose clears
 * whatever session and user data folder a test leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using Medieval.Definitions.GameSystems.Factions;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Ingame.Common;
using Medieval.GUI.Ingame.Faction;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.FileSystem;
using VRage.Game;
using VRage.Input.Devices.Keyboard;
using VRage.Utils;
using Xunit;
using static Medieval.Game.Tests.Gui.InGameScreensTests;

namespace Medieval.Game.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so the field and the
    /// clean-up below apply per test.
    /// </summary>
    public class FactionSessionTests : IDisposable
    {
        // This process's user data folder (GameRun's): the game keeps paths such as the local blueprint folder in statics from the first session.
        private readonly string m_userData = new GameRun().UserDataPath;

        public void Dispose()
        {
            // The last test starts a session without a GameRun, so no GameRun.Dispose unloads it
            // here; the null check covers tests whose session is already gone.
            VRage.Session.MySession.Static?.Unload();
            // GameRun.Dispose may already have deleted this folder with its root, and
            // Directory.Delete throws on a missing folder, hence the check.
            if (Directory.Exists(m_userData))
                Directory.Delete(m_userData, true);
        }

        // The houses key (H) opens the handbook's houses: the player joins a stranger's house (which
        // takes members as they come) and leaves it, founds a house (a two-letter tag refused) and
        // declares the stranger's house hostile, each from the pages' buttons and a Yes.
        [Fact]
        public void HousesAreJoinedLeftFoundedAndDeclaredHostileFromTheScreens()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var me = MySession.Static.LocalIdentityId;
            var manager = MyFactionManager.Instance;
            // A second player, id 1002, whose identity founds the house the local player later
            // joins, leaves and declares hostile.
            var stranger = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1002), MyIdentities.Static.CreateIdentity("Stranger")).Identity.Id;
            manager.RequestCreateFaction(stranger, "ELM", "House of Elm");
            var elm = manager.GetFactionByTag("ELM");
            // Accepting members and accepting them automatically makes the Join below take effect
            // at once, which is what the assertion right after the Yes checks.
            elm.SetAcceptsMembers(stranger, true);
            elm.SetAutoAcceptMembers(stranger, true);

            Tap(run, MyKeys.H);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            var list = Descendants(handbook).OfType<MyHouseListPage>().Single();
            void Select(MyFaction house)
            {
                // The table is looked up on each call, and the row is found by the faction held as
                // its UserData, so the row's position in the list doesn't matter.
                var table = Descendants(list).OfType<MyGuiControlTable>().Single();
                ClickRow(table, table.FindIndex(r => r.UserData == house));
            }
            // Confirmations and notices open as screens on top, so the button is pressed on
            // whichever screen has focus.
            void Answer(MyStringId button) => Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(button));
            var overview = Descendants(handbook).OfType<MyHouseOverviewPage>().Single();

            Select(elm);
            Press(overview, MyTexts.GetString(MyMedievalTexts.ScreenFaction_Join));
            Answer(MyCommonTexts.Yes);
            Assert.True(elm.IsMember(me));
            // Each house action ends with a notice whose OK must be pressed before the page's
            // buttons are reached again.
            Answer(MyCommonTexts.Ok);
            Press(overview, MyTexts.GetString(MyMedievalTexts.ScreenFaction_Leave));
            Answer(MyCommonTexts.Yes);
            Assert.False(elm.IsMember(me));
            Answer(MyCommonTexts.Ok);

            Press(list, MyTexts.GetString(MyMedievalTexts.ScreenFaction_CreateLong));
            var edit = MyScreenManager.GetFirstScreenOfType<MyHouseEditScreen>();
            MyGuiControlTextbox Box(MyStringId label) => (MyGuiControlTextbox)Descendants(edit).OfType<MyLabelledControl>().Single(c => c.Label == MyTexts.GetString(label)).Child;
            // Nothing has been clicked yet, so this text goes to the edit screen's focused
            // control; the two backspaces later in the tag box remove it, which shows the tag box
            // held it.
            Gui.InGameScreensTests.Type(run, "OK");
            Click(Box(MyMedievalTexts.ScreenCreateFaction_CreateFactionName));
            Gui.InGameScreensTests.Type(run, "House of Oak");
            Press(edit, MyTexts.GetString(MyCommonTexts.Ok));
            // A two-letter tag makes OK open an error message box, which has focus.
            var refused = (MyMessageBox)MyScreenManager.GetScreenWithFocus();
            Assert.Equal(MyTexts.GetString(MyCommonTexts.MessageBoxErrorFactionsTag), refused.Text);
            Press(refused, MyTexts.GetString(MyCommonTexts.Ok));
            Assert.Null(manager.GetFactionByTag("OK"));
            Click(Box(MyMedievalTexts.ScreenCreateFaction_CreateFactionTag));
            // Two backspaces delete "OK" and typing gives the tag "OAK", three letters.
            Gui.InGameScreensTests.Type(run, "\b\bOAK");
            Press(edit, MyTexts.GetString(MyCommonTexts.Ok));
            // The founder belongs to the new house, so the player's own faction is the house just
            // created; with ?. a missing house fails the assertion rather than throwing.
            var oak = MyFactionManager.GetPlayerFaction(me);
            Assert.Equal("House of Oak", oak?.FactionName);

            Select(elm);
            // The diplomacy page is reached through the handbook's bookmark button whose
            // identifier is HouseDiplomacy, with Elm still selected.
            Click(Descendants(handbook).OfType<MyGuiControlImageButton>().Single(b => b.UserData is MyBookmark m && m.BookmarkIdentifier.String == "HouseDiplomacy"));
            var diplomacy = Descendants(handbook).OfType<MyHouseDiplomacyPage>().Single();
            // Each transition button carries its target status; this one is the button whose
            // target is Hostile.
            Click(Descendants(diplomacy).OfType<MyGuiControlImageButton>().Single(b => b.UserData is MyDiplomaticStatusDefinition.Transition t && t.Target.String == "Hostile"));
            Answer(MyCommonTexts.Yes);
            // The relation is read with Oak as the first party and Elm as the second.
            Assert.Equal("Hostile", MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(oak), new MyDiplomaticParty(elm)).Status.String);
        }

        // A world whose diplomacy holds a stranger's house hostile to the player (who has no house): saved, that relation written
        // into its file and loaded from Load World, the house's diplomacy page (H, its row, Diplomacy) shows it hostile.
        [Fact]
        public void AHouseHostileToThePlayerInTheLoadedWorldIsShownHostile()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var me = MySession.Static.LocalIdentityId;
            var stranger = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1002), MyIdentities.Static.CreateIdentity("Stranger")).Identity.Id;
            MyFactionManager.Instance.RequestCreateFaction(stranger, "ELM", "House of Elm");
            var elmId = MyFactionManager.Instance.GetFactionByTag("ELM").FactionId;
            // The save asks for confirmation, which the next line answers.
            SaveLoadTests.PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            var saved = MySession.Static.CurrentPath;
            var file = Path.Combine(saved, "Sandbox.sbc");
            // Replace edits the file only if the save holds an empty <Relations /> element;
            // otherwise the text is written back unchanged. The new element pairs the Elm faction
            // id with the local identity id.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Relations />",
                $"<Relations><DiplomaticRelation><Type1>1</Type1><Id1>{elmId}</Id1><Type2>0</Type2><Id2>{me}</Id2><Status>Hostile</Status></DiplomaticRelation></Relations>"));

            SaveLoadTests.PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
            var load = MyScreenManager.GetFirstScreenOfType<Sandbox.Game.Screens.MyLoadWorldScreen>();
            var saves = load.Controls.OfType<MyGuiControlListbox>().Single();
            // Rows of the saves list carry a world's folder path as UserData, so the row is the
            // one for the world just saved.
            ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == saved));
            Click(load.Controls.OfType<MyGuiControlButton>().Single());
            run.Frames(3);
            // The relation written into the file names this identity id, so the loaded world must
            // keep the same local identity.
            Assert.Equal(me, MySession.Static.LocalIdentityId);

            Tap(run, MyKeys.H);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            var table = Descendants(Descendants(handbook).OfType<MyHouseListPage>().Single()).OfType<MyGuiControlTable>().Single();
            // The row is matched by tag, the UserData being cast to MyFaction, rather than by a
            // faction object held from before the load.
            ClickRow(table, table.FindIndex(r => ((MyFaction)r.UserData).FactionTag == "ELM"));
            Click(Descendants(handbook).OfType<MyGuiControlImageButton>().Single(b => b.UserData is MyBookmark m && m.BookmarkIdentifier.String == "HouseDiplomacy"));
            var diplomacy = Descendants(handbook).OfType<MyHouseDiplomacyPage>().Single();
            // The page shows the status as label text; any label whose text is Hostile passes.
            Assert.Contains("Hostile", Descendants(diplomacy).OfType<MyGuiControlLabel>().Select(l => l.Text));
        }

        // As an admin (admin mode ticked), on a house's members and ranks page: a member's row clicked, Promote lists the
        // house's ranks; the officers' row clicked and OK give the member that rank.
        [Fact]
        public void AMemberIsPromotedFromTheMembersPage()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var manager = MyFactionManager.Instance;
            var stranger = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1002), MyIdentities.Static.CreateIdentity("Stranger")).Identity.Id;
            // A second stranger, id 1003, who joins Elm as a plain member for the promotion.
            var squire = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1003), MyIdentities.Static.CreateIdentity("Squire")).Identity.Id;
            manager.RequestCreateFaction(stranger, "ELM", "House of Elm");
            var elm = manager.GetFactionByTag("ELM");
            elm.SetAcceptsMembers(stranger, true);
            elm.SetAutoAcceptMembers(stranger, true);
            // Because Elm accepts members automatically, the application makes Squire a member
            // straight away.
            elm.ApplyForFaction(squire);
            ToggleAdminMode(run);

            Tap(run, MyKeys.H);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            var houses = Descendants(Descendants(handbook).OfType<MyHouseListPage>().Single()).OfType<MyGuiControlTable>().Single();
            ClickRow(houses, houses.FindIndex(r => r.UserData == elm));
            Click(Descendants(handbook).OfType<MyGuiControlImageButton>().Single(b => b.UserData is MyBookmark m && m.BookmarkIdentifier.String == "HouseMembers"));
            var page = Descendants(handbook).OfType<MyHouseMembersAndRanksPage>().Single();
            var members = Descendants(page).OfType<MyGuiControlTable>().Single();
            // The members table's rows carry identity ids as long UserData.
            ClickRow(members, members.FindIndex(r => r.UserData is long id && id == squire));
            Press(page, MyTexts.GetString(MyMedievalTexts.ScreenFaction_Promote));
            var dialog = Assert.IsType<Sandbox.Game.GUI.Dialogs.MySelectionDialog>(MyScreenManager.GetScreenWithFocus());
            var ranks = dialog.Controls.OfType<MyGuiControlListbox>().Single();
            // The dialog lists the ranks' titles in the same order as elm.Ranks.
            Assert.Equal(elm.Ranks.Select(r => r.Title), ranks.Items.Select(i => i.Text.ToString()));
            // Row 1 is the second rank, the one the final assertion expects Squire to hold.
            ClickRow(ranks, 1);
            Click(dialog.Controls.OfType<MyGuiControlButton>().Single());

            Assert.Equal(elm.Ranks[1], elm.GetMemberRank(squire));
        }

        /// <summary>
        /// Starts a bare session on the test's own base directory and user data folder, with no
        /// screens, and checks RequestCreateFaction's results for each broken rule.
        /// </summary>
        [Fact]
        public void HouseRequestsBreakingTheRulesAreRefused()
        {
            MyFileSystem.Init(AppDomain.CurrentDomain.BaseDirectory, m_userData);
            VRage.Session.MySession.Start("Houses", "", "", new MyObjectBuilder_SessionSettings(), null, null, default);
            var creator = MySession.Static.LocalIdentityId;
            var manager = MyFactionManager.Instance;

            // The checks depend on their order: each failing request must create nothing, or later
            // results would differ.
            Assert.Equal(MyFactionManager.FactionCreationResult.InvalidTagLength, manager.RequestCreateFaction(creator, "OK", "House of Oak"));
            // "OAK" is a valid tag, so this fails only on the three-letter name.
            Assert.Equal(MyFactionManager.FactionCreationResult.NameTooShort, manager.RequestCreateFaction(creator, "OAK", "Oak"));
            Assert.Null(manager.GetFactionByTag("OAK"));
            Assert.Equal(MyFactionManager.FactionCreationResult.Ok, manager.RequestCreateFaction(creator, "OAK", "House of Oak"));
            // The creator now belongs to OAK, so a second house is refused even though its tag and
            // name are free.
            Assert.Equal(MyFactionManager.FactionCreationResult.AlreadyInFaction, manager.RequestCreateFaction(creator, "ELM", "House of Elm"));
            Assert.Equal(MyFactionManager.FactionCreationResult.DuplicateName, manager.RequestCreateFaction(creator + 1, "ELM", "House of Oak"));
        }
    }
}
