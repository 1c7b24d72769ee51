/*
 * Lists the interactions a block offers, based on its building state in the parent grid. The
 * position reported is the centre of the block's world bounding box, whatever point or shape was
 * hit. The block id comes from the block component cached when this component is added to a
 * container. That id is used to query the parent grid's building component. Null is returned
 * whenever the parent, the building component or the block state is missing.
 */
using Medieval.Entities.Components.Grid;
using System.Collections.Generic;
using VRage.Components.Block;
using VRage.Components.Entity.WorldInteraction;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Components.WorldInteraction;
using VRageMath;

namespace Medieval.Entities.Components.WorldInteraction
{
    [MyComponent(typeof(MyObjectBuilder_CubeBlockInteractionComponent))]
    public class MyCubeBlockInteractionComponent : MyEntityInteractionComponent
    {
        private MyBlockComponent m_blockComponent;

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            // Cached for GetValidWorldInteractions, which needs the block's id.
            m_blockComponent = Entity.Get<MyBlockComponent>();

            if (m_blockComponent == null)
            {
                MyLog.Default.Error("Entity is of incorrect type for MyCubeBlockInteractionComponent");
            }
        }

        protected override Vector3D GetInteractionEntityPosition(Vector3D triggeringPosition, uint shapeKey)
        {
            // The triggering position and shape key are ignored.
            return Entity.PositionComp.WorldAABB.Center;
        }

        protected override IEnumerable<MyDefinitionId> GetValidWorldInteractions(Vector3D triggeringPosition, uint shapeKey)
        {
            // With no parent entity, no grid can supply the block's state.
            if (Entity.Parent == null)
            {
                return null;
            }

            var gridBuildingComp = Entity.Parent.Get<MyGridBuildingComponent>();
            if (gridBuildingComp == null)
            {
                // If grid building comp is missing, we don't know the state of the block
                return null;
            }

            var blockState = gridBuildingComp.GetBlockState(m_blockComponent.Block.Id);
            if (blockState == null)
            {
                return null;
            }

            List<MyDefinitionId> interactions = new List<MyDefinitionId>(3);

            // For example, BuildIntegrity 100, MaxIntegrity 100 and ActualIntegrity 80 give Repair
            // and Deconstruct; BuildIntegrity 60 with MaxIntegrity 100 gives only Construct.
            if (blockState.BuildIntegrity >= blockState.MaxIntegrity)
            {
                // Full build integrity, allow repair if max integrity is more than actual integrity
                if (blockState.MaxIntegrity > blockState.ActualIntegrity)
                {
                    // Repair is offered only when the block is fully built but damaged below its
                    // max integrity.
                    interactions.Add(m_worldInteractionDefinitionIds["Repair"]);
                }
                interactions.Add(m_worldInteractionDefinitionIds["Deconstruct"]);
            }
            else
            {
                interactions.Add(m_worldInteractionDefinitionIds["Construct"]);
            }

            return interactions;
        }
    }
}
