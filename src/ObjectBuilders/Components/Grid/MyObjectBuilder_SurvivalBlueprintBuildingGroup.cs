/*
 * Saved state of a survival blueprint building group. It holds lists of entity and group builders,
 * a control block id, an optional owner identity, a descriptor, a remapper state and a building
 * status. Nested types hold the descriptor and the status. They also define the grid-plus-block
 * ids that the status lists are made of.
 */
using System.Collections.Generic;
using VRage;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Scene;
using VRage.Serialization;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SurvivalBlueprintBuildingGroup : MyObjectBuilder_Group
  {
    public bool NeedsConverting;
    public MySerializableList<MyObjectBuilder_EntityBase> OriginalEntities;
    public MySerializableList<MyObjectBuilder_Group> OriginalGroups;
    public EntityId ControlBlockId;
    /// <summary>
    /// Null when no owner identity id is stored, which is distinct from any id value.
    /// </summary>
    public long? OwnerIdentityId;
    public BlueprintDescriptor Descriptor;
    public MyRemapperEditable.State RemapperState;
    public BlueprintBuildingStatus BuildingStatus;

    public enum BlueprintBuildingStage
    {
      Static,
      /// <summary>
      /// StaticLayer is an alias of Static, so both are 0; DynamicLayer is 1 and Finalizing is 2. A
      /// Stage field on a new status starts at Static.
      /// </summary>
      StaticLayer = Static,
      DynamicLayer,
      Finalizing
    }

    /// <summary>
    /// Names a block by the id of its grid together with its uint block id within that grid.
    /// </summary>
    public struct AbsoluteBlockId
    {
      public long GridId;
      public uint BlockId;

      public AbsoluteBlockId(long gridId, uint blockId)
      {
        GridId = gridId;
        BlockId = blockId;
      }
    }

    public class BlueprintDescriptor
    {
      public string Name;
      public string Description;
      public string Image;
      public ulong? AuthorId;
      public string[] Tags;
      public ulong? WorkshopItemId;
      public string GridSize;
      public uint NumberOfBlocks;
    }

    public class BlueprintBuildingStatus
    {
      public BlueprintBuildingStage Stage;
      /// <summary>
      /// All four block lists use the same grid-plus-block id, so one block can be compared across
      /// them by both parts.
      /// </summary>
      public MySerializableList<AbsoluteBlockId> CurrentLayerStaged;
      public MySerializableList<AbsoluteBlockId> CurrentLayerConstruction;
      public MySerializableList<AbsoluteBlockId> CurrentLayerFinished;
      public MySerializableList<AbsoluteBlockId> Finished;
      public SerializableDictionary<SerializableDefinitionId, int> MissingResources;
      public uint RequiredRopeCountForGroups;
    }
  }
}
