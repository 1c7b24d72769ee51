// Stand-in for the engine's VRage.Game: the session's saved state (checkpoint, sector, identities, players with their toolbars, session components, world generator operations).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_SessionComponent : MyObjectBuilder_Base
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Identity : MyObjectBuilder_Base
    {
        public long IdentityId;
        public string DisplayName;
        public long CharacterEntityId;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_IdentityCollection : MyObjectBuilder_SessionComponent
    {
        public struct IdentityDescriptor
        {
            public long IdentityId;
            public long EntityId;
            public string DisplayName;
        }

        public List<IdentityDescriptor> Identities = new List<IdentityDescriptor>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Player : MyObjectBuilder_Base
    {
        public struct PlayerId
        {
            public ulong ClientId;
            public int SerialId;
        }

        // A toolbar item by its index.
        public struct ToolbarSlot
        {
            [XmlAttribute] public int Index;
            public MyObjectBuilder_ToolbarItem Data;
        }

        public PlayerId Id;
        public long IdentityId;
        public string DisplayName;
        public List<ToolbarSlot> Toolbar = new List<ToolbarSlot>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_WorldGeneratorOperation : MyObjectBuilder_Base
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Sector : MyObjectBuilder_Base
    {
        public List<MyObjectBuilder_EntityBase> SectorObjects = new List<MyObjectBuilder_EntityBase>();
        public List<MyObjectBuilder_SessionComponent> SessionComponents = new List<MyObjectBuilder_SessionComponent>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Checkpoint : MyObjectBuilder_Base
    {
        public string SessionName;
        public string Description;
        public string GameVersion;
        public ulong? WorkshopId;
        public DateTime LastSaveTime;
        public long ElapsedGameTime;
        public long ControlledEntityId;
        public MyObjectBuilder_SessionSettings Settings = new MyObjectBuilder_SessionSettings();
        public List<SerializableModReference> Mods = new List<SerializableModReference>();
        public MyObjectBuilder_IdentityCollection IdentityCollection;
        public List<MyObjectBuilder_Identity> Identities;
        public List<MyObjectBuilder_Player> PlayerData;
        public List<MyObjectBuilder_SessionComponent> SessionComponents = new List<MyObjectBuilder_SessionComponent>();
        public Vector3I CurrentSector;

        [XmlIgnore]
        public Sandbox.Engine.Networking.MyModSetup ModSetup => new Sandbox.Engine.Networking.MyModSetup { Mods = Mods };

        public List<MyObjectBuilder_Player> GetPlayerData() => PlayerData;
    }
}
