/*
 * Session component that saves diplomatic relations, each between two parties given as an int type
 * and a long ID, with a status string.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DiplomacyManager : MyObjectBuilder_SessionComponent
  {
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    public List<DiplomaticRelation> Relations = new List<DiplomaticRelation>();

    public class DiplomaticRelation
    {
      public int Type1;
      public long Id1;
      public int Type2;
      public long Id2;
      public string Status;
    }
  }
}
