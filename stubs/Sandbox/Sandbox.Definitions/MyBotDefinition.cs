// Stand-in for the engine's Sandbox.Definitions: bot (with its entity's container), agent, humanoid (with the equipment it carries) and animal bot definitions (kept as data) and the event raised before a bot is spawned.
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.ObjectBuilders;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_BotDefinition : MyObjectBuilder_DefinitionBase
    {
        // The container definition of the bot's entity; by default the EntityBase container of the bot's subtype.
        public SerializableDefinitionId? Entity;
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
        public SerializableDefinitionId[] IdleEquipment;
        public SerializableDefinitionId[] CombatEquipment;
    }

    public class MyObjectBuilder_AnimalBotDefinition : MyObjectBuilder_AgentDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_BotDefinition))]
    public class MyBotDefinition : MyVisualDefinitionBase
    {
        public static event Action<MyEntity, MyBotDefinition> OnBeforeBotSpawned;

        public MyDefinitionId Entity;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Entity = ((MyObjectBuilder_BotDefinition)builder).Entity ?? new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), Id.SubtypeName);
        }

        // Told before the bot's entity enters the scene, so that its components know the bot they make.
        public static void RaiseBeforeBotSpawned(MyEntity entity, MyBotDefinition definition) => OnBeforeBotSpawned?.Invoke(entity, definition);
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
        public readonly List<MyDefinitionId> IdleEquipment = new List<MyDefinitionId>();
        public readonly List<MyDefinitionId> CombatEquipment = new List<MyDefinitionId>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_HumanoidBotDefinition)builder;
            FactionTag = ob.FactionTag;
            BaseAttackWindow = ob.BaseAttackWindow;
            BlockDelayWindow = ob.BlockDelayWindow;
            AttackDecisionWindow = ob.AttackDecisionWindow;
            if (ob.IdleEquipment != null)
                IdleEquipment.AddRange(ob.IdleEquipment.Select(id => (MyDefinitionId)id));
            if (ob.CombatEquipment != null)
                CombatEquipment.AddRange(ob.CombatEquipment.Select(id => (MyDefinitionId)id));
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AnimalBotDefinition))]
    public class MyAnimalBotDefinition : MyAgentDefinition
    {
    }
}
