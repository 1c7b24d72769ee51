/*
 * Saved decay system state: the ids of entities listed as protected.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components.Decay
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DecaySystem : MyObjectBuilder_SessionComponent
  {
    /// <summary>
    /// Starts as an empty list, so a freshly built instance can be added to without a null check.
    /// </summary>
    public List<ProtectedEntity> ProtectedEntities = new List<ProtectedEntity>();

    public struct ProtectedEntity
    {
      public long EntityId;

      public ProtectedEntity(long entityId)
      {
        EntityId = entityId;
      }
    }
  }
}
