/*
 * Session component that saves factions, each with an ID, tag, name, public and private info,
 * membership flags, applicant IDs, ranks with titles and int permissions, and members with player
 * IDs and rank indexes.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FactionManager : MyObjectBuilder_SessionComponent
  {
    /// <summary>
    /// Unlike most lists here it has no initializer, so it stays null until it is assigned or read
    /// from XML.
    /// </summary>
    public List<Faction> Factions;

    public class Faction
    {
      public long Id;
      public string Tag;
      public string Name;
      public string PublicInfo;
      public string PrivateInfo;
      public bool AcceptsMembers;
      public bool AutoAcceptMembers;
      public List<long> Applicants;
      public List<Rank> Ranks;
      public List<Member> Members;

      public class Rank
      {
        public string Title;
        public int Permissions;
      }

      public class Member
      {
        public long PlayerId;
        public int RankIndex;
      }
    }
  }
}
