using System.Linq;
using Medieval.Entities.Components.Quests;
using Medieval.GUI.Hud;
using Sandbox.Graphics.GUI;
using VRage.Game;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRage.Utils;
using Xunit;

namespace Medieval.Game.Tests
{
    public class QuestTests
    {
        // The character's quest component starts its initial quest once the player controls it, the HUD's tracker
        // shows its first step and the quest log key lists it; a log in the inventory meets the first step's gather
        // condition, its notification shows and the tracker moves to the second step; a log picked up from the ground
        // with Use meets that one and its notification shows; a hammer taken up by its toolbar key meets the last,
        // the quest is completed and its success action starts the next quest, whose first step has no condition and is shown.
        [Fact]
        public void InitialQuestStartsAndCompletesWhenItsItemsAreGathered()
        {
            using var run = GameRun.Start(new[] { "Pickup.xml", "Quest.xml", "Tools.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var quests = character.Components.Get<MyQuestEntityComponent>();
            var quest = Assert.Single(quests.ActiveQuests);
            Assert.Equal("GatherLogs", quest.Definition.Id.SubtypeName);
            Assert.Contains("Gather a log", HudTexts());
            Gui.InGameScreensTests.Tap(run, MyKeys.L);
            var questLog = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Common.MyHandbookScreen>();
            Assert.Contains("Gather logs", Gui.InGameScreensTests.Descendants(questLog).OfType<MyGuiControlImageButton>().Select(b => b.Text));
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);

            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            character.GetInventory().AddItems(log, 1);
            run.Frames(1);
            Assert.Equal(1, quest.CurrentStepIndex);
            Assert.Contains("First log", HudTexts());
            Assert.Contains("Gather two logs", HudTexts());
            PickupTests.PickUpBeforeCharacter(run, log, 1);
            Assert.Contains("Equip the hammer", HudTexts());
            ToolsTests.TakeUp(run, "Hammer");

            Assert.True(quest.IsSuccessful);
            Assert.Contains(MyStringHash.GetOrCompute("GatherLogs"), quests.CompletedQuests);
            Assert.Equal("Next", Assert.Single(quests.ActiveQuests).Definition.Id.SubtypeName);
            Assert.Contains("Logs gathered", HudTexts());
            Assert.DoesNotContain("Equip the hammer", HudTexts());
            Assert.Contains("Rest a while", HudTexts());
        }

        // The initial quest starts a second (QuestLog.xml); the quest log key lists both, the first shown beside. The second's name
        // row clicked shows it; its Track button clicked unticks it (no longer tracked), clicked again ticks it.
        [Fact]
        public void QuestLogRowShowsItsQuestAndTrackButtonTogglesTracking()
        {
            using var run = GameRun.Start(new[] { "QuestLog.xml" }, "-quicklaunch");
            run.Frames(3);
            var fire = MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>().ActiveQuests.Single(q => q.Definition.Id.SubtypeName == "LightAFire");
            Gui.InGameScreensTests.Tap(run, MyKeys.L);
            var book = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Common.MyHandbookScreen>()).ToArray();
            var info = book.OfType<Medieval.GUI.Ingame.QuestLog.MyQuestInformationPage>().Single();
            string[] Shown() => Gui.InGameScreensTests.Descendants(info).OfType<MyGuiControlLabel>().Select(l => l.Text).ToArray();
            Assert.Contains("Find the well", Shown());
            var buttons = book.OfType<MyGuiControlImageButton>().Where(b => b.UserData is System.Tuple<Definitions.Quests.MyQuestDefinition, MyQuest> t && t.Item2 == fire).ToArray();
            Gui.InGameScreensTests.Click(buttons.Single(b => b.Text == "Light a fire"));
            Assert.Contains("Light a fire", Shown());
            var track = buttons.Single(b => b.Text == "");
            Gui.InGameScreensTests.Click(track);
            Assert.False(fire.IsTracked);
            Gui.InGameScreensTests.Click(track);
            Assert.True(fire.IsTracked);
        }

        // A step's condition of either a log gathered, a quest that is not loaded completed, or a composite with no conditions
        // (QuestComposite.xml): the quest starts, a log in the inventory meets the step, and the quest log key shows the done step
        // with its completed conditions, the quest not loaded named as unspecified.
        [Fact]
        public void AStepOfAnyOfItsConditionsIsShownDoneInTheQuestLog()
        {
            using var run = GameRun.Start(new[] { "Pickup.xml", "QuestComposite.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var quest = Assert.Single(character.Components.Get<MyQuestEntityComponent>().ActiveQuests);
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log"), 1);
            run.Frames(1);
            Assert.Equal(1, quest.CurrentStepIndex);
            Gui.InGameScreensTests.Tap(run, MyKeys.L);
            var info = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Common.MyHandbookScreen>())
                .OfType<Medieval.GUI.Ingame.QuestLog.MyQuestInformationPage>().Single();
            var shown = Gui.InGameScreensTests.Descendants(info).OfType<MyGuiControlLabel>().Select(l => l.Text).ToArray();
            Assert.Contains("Gather a log or wait", shown);
            Assert.Contains(string.Format(VRage.MyTexts.GetString(MyMedievalTexts.QuestCondition_QuestCompleted_Completed),
                VRage.MyTexts.GetString(MyMedievalTexts.QuestCondition_UnspecifiedQuest)), shown.SelectMany(t => t.Split('\n')));
        }

        // A log picked up from the ground meets the first step; the world saved and loaded back from the in-game menu (and saved as
        // another and continued) keeps the second step's count at the one log held: the quest still asks for two logs.
        [Fact]
        public void AGatherStepKeepsItsCountWhenTheWorldIsLoaded()
        {
            using var run = GameRun.Start(new[] { "Pickup.xml", "Quest.xml" }, "-quicklaunch");
            run.Frames(3);
            PickupTests.PickUpBeforeCharacter(run, new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log"), 1);
            Assert.Contains("Gather two logs", HudTexts());
            SaveLoadTests.SaveLoadAndContinue(run, () =>
            {
                var quest = Assert.Single(MySession.Static.LocalCharacter.Components.Get<MyQuestEntityComponent>().ActiveQuests);
                Assert.Equal(1, quest.CurrentStepIndex);
                Assert.Contains("Gather two logs", HudTexts());
            });
        }

        private static string[] HudTexts() => Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>())
            .OfType<MyGuiControlLabel>().Where(l => l.Visible).Select(l => l.Text).ToArray();
    }
}
