// Stand-in for the engine's Sandbox.Game.Entities.Inventory.Constraints: inventory constraints that accept items by id, by tag, or by any of several constraints.
using System.Collections.Generic;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Inventory;
using VRage.Utils;

namespace Sandbox.Game.Entities.Inventory.Constraints
{
    [MyDefinitionType(typeof(MyObjectBuilder_InventoryConstraint))]
    public class MyInventoryConstraint : MyDefinitionBase
    {
        public bool IsWhitelist = true;
        protected HashSet<MyDefinitionId> m_ids = new HashSet<MyDefinitionId>();
        protected HashSet<MyStringHash> m_tags = new HashSet<MyStringHash>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_InventoryConstraint)builder;
            IsWhitelist = ob.IsWhitelist;
            if (ob.Entries != null)
                foreach (var entry in ob.Entries)
                    m_ids.Add(entry);
            if (ob.Tags != null)
                foreach (var tag in ob.Tags)
                    m_tags.Add(MyStringHash.GetOrCompute(tag));
        }

        public void Add(MyDefinitionId id) => m_ids.Add(id);

        public void Add(MyStringHash tag) => m_tags.Add(tag);

        public virtual bool Check(MyDefinitionId itemId)
        {
            var listed = m_ids.Contains(itemId);
            if (!listed && m_tags.Count > 0)
            {
                var definition = MyDefinitionManager.Get<MyInventoryItemDefinition>(itemId);
                if (definition != null)
                    listed = definition.Tags.Overlaps(m_tags);
            }
            return IsWhitelist == listed;
        }

        public virtual MyInventoryConstraint Clone()
        {
            var clone = (MyInventoryConstraint)MemberwiseClone();
            clone.m_ids = new HashSet<MyDefinitionId>(m_ids);
            clone.m_tags = new HashSet<MyStringHash>(m_tags);
            return clone;
        }
    }

    public class MyItemTypeConstraint : MyInventoryConstraint
    {
    }

    public class MyItemTagConstraint : MyInventoryConstraint
    {
    }

    public class MyCompositeInventoryConstraint : MyInventoryConstraint
    {
        private List<MyInventoryConstraint> m_constraints = new List<MyInventoryConstraint>();

        public IReadOnlyList<MyInventoryConstraint> Constraints => m_constraints;

        public void Add(MyInventoryConstraint constraint) => m_constraints.Add(constraint);

        public override bool Check(MyDefinitionId itemId)
        {
            foreach (var constraint in m_constraints)
                if (constraint.Check(itemId))
                    return true;
            return false;
        }

        public override MyInventoryConstraint Clone()
        {
            var clone = new MyCompositeInventoryConstraint { Id = Id };
            foreach (var constraint in m_constraints)
                clone.Add(constraint.Clone());
            return clone;
        }
    }
}
