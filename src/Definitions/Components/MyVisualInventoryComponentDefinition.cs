using Medieval.ObjectBuilders.Definitions.Components;
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_VisualInventoryComponentDefinition), null)]
  public class MyVisualInventoryComponentDefinition : MyMultiComponentDefinition
  {
    private List<Mapping> m_mappings = new List<Mapping>();

    public IReadOnlyList<Mapping> Mappings { get { return m_mappings; } }

    private HashSet<MyStringHash> m_supportedFacades = new HashSet<MyStringHash>();

    public IReadOnlyCollection<MyStringHash> SupportedFacades { get { return m_supportedFacades; } }

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      var definition = (MyObjectBuilder_VisualInventoryComponentDefinition)builder;

      // Clearing first keeps a second Init from adding entries on top of earlier ones.
      m_mappings.Clear();
      if (definition.Mappings != null)
      {
        foreach (var bMapping in definition.Mappings)
        {
          var mapping = new Mapping();
          mapping.TrackedInventory = MyStringHash.GetOrCompute(bMapping.Inventory);
          mapping.Slot = bMapping.Slot;
          mapping.AttachmentPointName = MyStringHash.GetOrCompute(bMapping.AttachmentPoint);
          mapping.OverrideDefaultEntity = bMapping.OverrideDefaultEntity;

          // Without an entity, the id stays default, which callers can test to tell that no visual
          // entity was given.
          if (bMapping.Entity.HasValue)
            mapping.VisualEntityId = bMapping.Entity.Value;
          else
            mapping.VisualEntityId = new MyDefinitionId();
          m_mappings.Add(mapping);
        }
      }

      // Facade names are stored as hashes; duplicates collapse into one entry.
      m_supportedFacades.Clear();
      if (definition.Facades != null)
      {
        foreach (var facade in definition.Facades)
          m_supportedFacades.Add(MyStringHash.GetOrCompute(facade));
      }
    }

    /// <summary>
    /// This class is a connection between item slot in certain inventory to a named attachment point.
    /// </summary>
    public class Mapping
    {
      /// <summary>
      /// Which inventory is tracked.
      /// </summary>
      public MyStringHash TrackedInventory { get; internal set; }

      /// <summary>
      /// Which slot should be checked.
      /// </summary>
      public Int32 Slot { get; internal set; }

      /// <summary>
      /// To where should the model be attached to.
      /// </summary>
      public MyStringHash AttachmentPointName { get; internal set; }

      /// <summary>
      /// Whether the default entity is overridden by the attached item.
      /// </summary>
      public Boolean OverrideDefaultEntity { get; internal set; }

      /// <summary>
      /// What entity has to be used for this item.
      /// </summary>
      public MyDefinitionId VisualEntityId { get; internal set; }
    }
  }
}
