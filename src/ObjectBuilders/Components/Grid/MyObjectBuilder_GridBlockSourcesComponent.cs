/*
 * Saved state for a grid component made of two lists of value records: block references and block
 * state watchers.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridBlockSourcesComponent : MyObjectBuilder_EntityComponent
  {
    public List<MyBlockReference> Blocks;
    public List<MyBlockStateWatcher> BlockStateWatchers;

    public struct MyBlockReference
    {
      public ulong Id;
      /// <summary>
      /// SourceEntityId is a signed long while both Id fields are unsigned, so these ids do not mix
      /// without a cast.
      /// </summary>
      public long SourceEntityId;
      public ulong SourceBlockId;
    }

    public struct MyBlockStateWatcher
    {
      public ulong Id;
      public long Group;
    }
  }
}
