/*
 * An inventory constraint that accepts only one exact item id when UniqueId is set, and any item
 * when it is null. UniqueId is read from the definition builder, written back by GetObjectBuilder,
 * and carried over by Clone.
 */
using Medieval.ObjectBuilders.Inventory;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;

namespace Medieval.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_DynamicItemConstraint))]
    public class MyDynamicItemConstraint : Sandbox.Game.Entities.Inventory.Constraints.MyInventoryConstraint
    {
        public MyDefinitionId? UniqueId;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var objectBuilder = builder as MyObjectBuilder_DynamicItemConstraint;
            UniqueId = objectBuilder.UniqueId;
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var baseOb = base.GetObjectBuilder();
            (baseOb as MyObjectBuilder_DynamicItemConstraint).UniqueId = UniqueId;
            return baseOb;
        }

        public override Sandbox.Game.Entities.Inventory.Constraints.MyInventoryConstraint Clone()
        {
            // The new instance receives only Id and UniqueId.
            return new MyDynamicItemConstraint()
            {
                Id = Id,
                UniqueId = UniqueId
            };
        }

        /// <summary>
        /// With UniqueId null, every item passes. With UniqueId set to some id X, only X passes and
        /// any other id is rejected.
        /// </summary>
        public override bool Check(MyDefinitionId itemId)
        {
            if (UniqueId != null && itemId != UniqueId)
                return false;
            return true;
        }
    }
}
