/*
 * Saved crafting state with a production queue. Each entry names a recipe, an optional amount, and
 * the requests of individual crafters with their amounts.
 */
using System.Collections.Generic;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingComponentQueued : MyObjectBuilder_CraftingComponentBase
  {
    public List<ProductionQueueEntry> ProductionQueue;

    public struct ProductionQueueEntry
    {
      public SerializableDefinitionId Recipe;
      public int? Amount;
      public List<ProductionQueueRequest> Requests;

      public struct ProductionQueueRequest
      {
        public long CrafterId;
        public int Amount;
      }
    }
  }
}
