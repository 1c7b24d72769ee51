/*
 * Ties a grid into its building group as a node and requires the grid's data, hierarchy, voxel
 * support, connectivity, small-large and render components. When the grid enters the scene, its
 * rendering is dithered and each of its blocks is hidden.
 */
using Medieval.ObjectBuilders.Components.Grid;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Scene;

namespace Medieval.Entities.Components.Grid
{
    [MyComponent(typeof(MyObjectBuilder_SurvivalBlueprintBuildingComponent))]
    [MyDependency(typeof(MyGridDataComponent))]
    [MyDependency(typeof(MyGridHierarchyIdsComponent))]
    [MyDependency(typeof(MyGridBlueprintVoxelSupportComponent))]
    [MyDependency(typeof(MyGridConnectivityComponent))]
    [MyDependency(typeof(MyGridSmallLargeComponent))]
    [MyDependency(typeof(MyRenderComponentGrid))]
    public class MySurvivalBlueprintBuildingComponent : MyEntityComponent, IMyGroupNodeComponent<MySurvivalBlueprintBuildingGroup>
    {
        /// <summary>
        /// Each Automatic field has a matching MyDependency attribute on the class, and the fields
        /// are readonly, so nothing in this class reassigns them.
        /// </summary>
        [Automatic]
        private readonly MyGridDataComponent m_gridData;

        [Automatic]
        private readonly MyGridBlueprintVoxelSupportComponent m_voxelSupport;

        [Automatic]
        private readonly MyGridHierarchyIdsComponent m_gridHierarchyIds;

        [Automatic]
        private readonly MyGridConnectivityComponent m_gridConnectivity;

        [Automatic]
        private readonly MyGridSmallLargeComponent m_gridSmallLarge;

        [Automatic]
        private readonly MyRenderComponentGrid m_render;

        /// <summary>
        /// Render is the one dependency not exposed as a property.
        /// </summary>
        public MyGridDataComponent GridData { get { return m_gridData; } }
        public MyGridHierarchyIdsComponent HierarchyIds { get { return m_gridHierarchyIds; } }
        public MyGridConnectivityComponent GridConnectivity { get { return m_gridConnectivity; } }
        public MyGridSmallLargeComponent GridSmallLarge { get { return m_gridSmallLarge; } }
        public MyGridBlueprintVoxelSupportComponent VoxelSupport { get { return m_voxelSupport; } }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            ((MyRenderComponentBase)m_render).UpdateDithering(0.5f, true);

            // Hides only blocks present in the grid data at this point; blocks added later are not
            // hidden by this method.
            foreach (var block in m_gridData.Blocks)
            {
                m_render.SetBlockVisibility(block, false);
            }
        }
    }
}
