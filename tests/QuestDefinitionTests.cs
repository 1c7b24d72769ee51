using System;
using System.Collections.Generic;
using Medieval.Definitions.Quests;
using Medieval.Definitions.Quests.Actions;
using Medieval.Definitions.Quests.Conditions;
using VRage.Game;
using VRage.Logging;
using Xunit;

namespace Medieval.Game.Tests
{
    public class QuestDefinitionTests
    {
        // Conditions and actions below a definition's root are read by their xsi:type (an action with its weight), and the vigor, signpost and
        // dynamic constraint builders are readable; an entry of an abstract
        // definition class is dropped with an error.
        [Fact]
        public void QuestWithItsConditionAndActionsIsReadFromData()
        {
            var errors = new List<string>();
            Action<MyLogSeverity, string> onLine = (severity, message) => { if (severity >= MyLogSeverity.Error) errors.Add(message); };
            MyLog.Default.LineWritten += onLine;
            using var run = GameRun.Start(new[] { "Quests.xml" });
            MyLog.Default.LineWritten -= onLine;
            Assert.Contains(errors, e => e.Contains("PlacementRuleDefinition/Abstract"));

            var quest = MyDefinitionManager.Get<MyQuestDefinition>("Second");
            Assert.NotNull(quest);
            Assert.IsType<MyQuestConditionQuestCompletedDefinition>(quest.SuccessCondition);
            Assert.Equal(2f, Assert.IsType<MyQuestActionShowNotificationDefinition>(Assert.Single(quest.SuccessActions)).Weight);
            Assert.Equal("Vigor", MyDefinitionManager.Get<Medieval.Definitions.Stats.MyVigorEffectDefinition>("Rest").Stat.String);
            Assert.NotNull(MyDefinitionManager.Get<Medieval.Definitions.Components.MySignpostComponentDefinition>("Sign"));
            Assert.NotNull(MyDefinitionManager.Get<Medieval.Inventory.MyDynamicItemConstraint>("Any"));
        }
    }
}
