// Stand-in for the engine's Sandbox.Definitions: bot, agent, humanoid and animal bot definitions (kept as data) and the event raised before a bot is spawned.
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_BotDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_AgentDefinition : MyObjectBuilder_BotDefinition
    {
        public BotAlignment Alignment;
        public int MaxAITolerance;
    }

    public class MyObjectBuilder_HumanoidBotDefinition : MyObjectBuilder_AgentDefinition
    {
        public string FactionTag;
        public int BaseAttackWindow;
        public int BlockDelayWindow;
        public int AttackDecisionWindow;
    }

    public class MyObjectBuilder_AnimalBotDefinition : MyObjectBuilder_AgentDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_BotDefinition))]
    public class MyBotDefinition : MyDefinitionBase
    {
        public static event Action<MyEntity, MyBotDefinition> OnBeforeBotSpawned;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AgentDefinition))]
    public class MyAgentDefinition : MyBotDefinition
    {
        public BotAlignment Alignment;
        public int MaxAITolerance;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_AgentDefinition)builder;
            Alignment = ob.Alignment;
            MaxAITolerance = ob.MaxAITolerance;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_HumanoidBotDefinition))]
    public class MyHumanoidBotDefinition : MyAgentDefinition
    {
        public string FactionTag;
        public int BaseAttackWindow;
        public int BlockDelayWindow;
        public int AttackDecisionWindow;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_HumanoidBotDefinition)builder;
            FactionTag = ob.FactionTag;
            BaseAttackWindow = ob.BaseAttackWindow;
            BlockDelayWindow = ob.BlockDelayWindow;
            AttackDecisionWindow = ob.AttackDecisionWindow;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AnimalBotDefinition))]
    public class MyAnimalBotDefinition : MyAgentDefinition
    {
    }
}
