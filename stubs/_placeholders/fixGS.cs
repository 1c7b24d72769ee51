// Placeholders of part "fixGS" for types owned by other parts (guiB2: MyBannerComponent; sesA2: faction object builders); the lead deletes this folder.
using System;
using System.Collections.Generic;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace VRage.Game
{
    public class MyObjectBuilder_FactionMember
    {
        public long PlayerId;
        public bool IsLeader;
        public bool IsFounder;
    }

    public class MyObjectBuilder_Faction : VRage.ObjectBuilders.MyObjectBuilder_Base
    {
        public long FactionId;
        public string Tag;
        public string Name;
        public string Description;
        public string PrivateInfo;
        public bool AcceptHumans;
        public bool AutoAcceptMember;
        public List<MyObjectBuilder_FactionMember> Members;
    }

    public class MyObjectBuilder_FactionCollection : VRage.ObjectBuilders.MyObjectBuilder_Base
    {
        public List<MyObjectBuilder_Faction> Factions;
    }
}
