/*
 * Tracks large grids on a planet entity through its area contents component. When added to the
 * scene, it subscribes to the area visit enter and leave events and the grid added and removed
 * events, and it unsubscribes when removed from the scene. Both steps return early when the entity
 * has no MyPlanetAreaContentsComponent. A dictionary keeps a reference count for each grid,
 * changed by Ref and Unref. Only grids whose container holds a classic structural integrity
 * component are counted.
 */
using System.Collections.Generic;
using Medieval.Entities.Components.Planet;
using Medieval.Entities.Components.Grid.StructuralIntegrityClassic;
using ObjectBuilders.Components;
using Sandbox.Game.Gui;
using VRage.Components.Entity.CubeGrid;
using VRage.Game.Components;
using VRage.ModAPI;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_PlanetGridIntegrityComponent))]
    public class MyPlanetGridIntegrityComponent : MyEntityComponent
    {
        /// <summary>
        /// Keyed by grid data component; an entry exists only while its count is above zero.
        /// </summary>
        private Dictionary<MyGridDataComponent, int> m_references = new Dictionary<MyGridDataComponent, int>();

        public override string DebugName => "MyPlanetGridRefreshComponent";

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (!Entity.Components.Contains<MyPlanetAreaContentsComponent>())
                return;

            var contents = Entity.Components.Get<MyPlanetAreaContentsComponent>();
            contents.AreaVisitEnter += OnAreaVisitEnter;
            contents.AreaVisitLeave += OnAreaVisitLeave;
            contents.GridAddedToVisitedArea += OnGridAddedToVisitedArea;
            contents.GridRemovedFromVisitedArea += OnGridRemovedFromVisitedArea;
        }

        /// <summary>
        /// Detaches the same four handlers attached in OnAddedToScene, so the contents component
        /// keeps no references to this component after removal.
        /// </summary>
        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            if (!Entity.Components.Contains<MyPlanetAreaContentsComponent>())
                return;

            var contents = Entity.Components.Get<MyPlanetAreaContentsComponent>();
            contents.AreaVisitEnter -= OnAreaVisitEnter;
            contents.AreaVisitLeave -= OnAreaVisitLeave;
            contents.GridAddedToVisitedArea -= OnGridAddedToVisitedArea;
            contents.GridRemovedFromVisitedArea -= OnGridRemovedFromVisitedArea;
        }

        #region SI logic

        private void Ref(MyGridDataComponent gridData)
        {
            if (gridData.Container.Get<MyGridSIComponentClassic>() == null)
                return;

            int oldCount;
            // A missing key leaves oldCount at 0, so the first Ref stores 1.
            m_references.TryGetValue(gridData, out oldCount);
            m_references[gridData] = oldCount + 1;
        }

        private void Unref(MyGridDataComponent gridData)
        {
            if (gridData.Container.Get<MyGridSIComponentClassic>() == null)
                return;

            int oldCount;
            m_references.TryGetValue(gridData, out oldCount);
            // Example: a count of 2 becomes 1 and is stored. A count of 1 drops to 0, and a grid
            // never referenced drops to -1; in both cases the entry is removed, so stored counts
            // never go negative.
            oldCount--;

            if (oldCount <= 0)
            {
                m_references.Remove(gridData);
            }
            else
            {
                m_references[gridData] = oldCount;
            }
        }
        #endregion

        private void OnGridAddedToVisitedArea(MyPlanetAreaContentsComponent.AreaContents areaContents, MyGridDataComponent grid)
        {
        }

        private void OnGridRemovedFromVisitedArea(MyPlanetAreaContentsComponent.AreaContents areaContents, MyGridDataComponent grid)
        {
        }

        private void OnAreaVisitLeave(MyPlanetAreaContentsComponent.AreaContents areaContents)
        {
            foreach (MyGridDataComponent g in areaContents.LargeGrids)
            {
            }
        }

        private void OnAreaVisitEnter(MyPlanetAreaContentsComponent.AreaContents areaContents)
        {
            foreach (MyGridDataComponent g in areaContents.LargeGrids)
            {
            }
        }


    }
}
