using Medieval.Definitions.Quests;
using Medieval.Definitions.Quests.Actions;
using Medieval.Definitions.Quests.Conditions;
using VRage.Game;
using Xunit;

namespace Medieval.Game.Tests
{
    public class QuestDefinitionTests
    {
        // Conditions and actions below a definition's root are read by their xsi:type.
        [Fact]
        public void QuestWithItsConditionAndActionsIsReadFromData()
        {
            using var run = GameRun.Start(new[] { "Quests.xml" });

            var quest = MyDefinitionManager.Get<MyQuestDefinition>("Second");
            Assert.NotNull(quest);
            Assert.IsType<MyQuestConditionQuestCompletedDefinition>(quest.SuccessCondition);
            Assert.IsType<MyQuestActionShowNotificationDefinition>(Assert.Single(quest.SuccessActions));
        }
    }
}
