// Stand-in for the engine's VRage.Game: the legacy faction object builders (factions with their members) read from old saves.
using System.Collections.Generic;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    /// <summary>
    /// Plain data fields: a member's flags, a faction with its members, a list of factions.
    /// </summary>
    public class MyObjectBuilder_FactionMember
    {
        public long PlayerId;
        public bool IsLeader;
        public bool IsFounder;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Faction : MyObjectBuilder_Base
    {
        public long FactionId;
        public string Tag;
        public string Name;
        public string Description;
        public string PrivateInfo;
        public bool AcceptHumans;
        public bool AutoAcceptMember;
        public List<MyObjectBuilder_FactionMember> Members = new List<MyObjectBuilder_FactionMember>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_FactionCollection : MyObjectBuilder_Base
    {
        public List<MyObjectBuilder_Faction> Factions = new List<MyObjectBuilder_Faction>();
    }
}
