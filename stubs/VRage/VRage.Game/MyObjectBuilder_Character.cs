// Stand-in for the engine's VRage.Game: the saved entities of old saves (character, fractured piece, planet, rope) and a player's stored character with its components (its stats' values).
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Character : MyObjectBuilder_EntityBase
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_FracturedPiece : MyObjectBuilder_EntityBase
    {
        public List<SerializableDefinitionId> BlockDefinitions = new List<SerializableDefinitionId>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Planet : MyObjectBuilder_EntityBase
    {
        public float MaximumHillRadius;
        // What a saved planet is made again from: its storage, radius and generator.
        public string StorageName;
        public float Radius;
        public SerializableDefinitionId? PlanetGenerator;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Rope : MyObjectBuilder_EntityBase
    {
    }

    // A player's character kept while the player is away: its entity with its components, and the quests it carries.
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_PlayerStorage : MyObjectBuilder_Base
    {
        public long IdentityId;
        public ulong PlayerId;
        public MyObjectBuilder_EntityBase Entity;
        public MyObjectBuilder_EntityComponent QuestData;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_PlayerStorageComponent : MyObjectBuilder_SessionComponent
    {
        public List<MyObjectBuilder_PlayerStorage> Players = new List<MyObjectBuilder_PlayerStorage>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_InventorySpawnComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_InventoryAggregate : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CorpseComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_EntityStatComponent : MyObjectBuilder_EntityComponent
    {
        [System.Xml.Serialization.XmlType("EntityStatValue")]
        public struct StatValue
        {
            [System.Xml.Serialization.XmlAttribute]
            public string Name;
            [System.Xml.Serialization.XmlAttribute]
            public float Value;
        }

        [System.Xml.Serialization.XmlArrayItem("Stat")]
        public List<StatValue> Stats = new List<StatValue>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_AIComponent : MyObjectBuilder_SessionComponent
    {
        public struct BotData
        {
            public int PlayerHandle;
            public long IdentityId;
        }

        public List<BotData> BotBrains = new List<BotData>();
    }
}
