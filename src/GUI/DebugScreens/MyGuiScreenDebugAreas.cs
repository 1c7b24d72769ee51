/*
 * Debug screen for a planet's area grid. Its checkboxes and slider set private fields, and Update
 * reads them every frame to draw areas, their large grids and a text summary through the render
 * proxy. The first planet from MyPlanets is cached together with its areas and area-contents
 * components, and is looked up again whenever it is missing or closed. Most drawing starts from
 * the active camera position made relative to the planet origin, which is the form GetArea takes.
 * The Select Area button stores the area under the camera, and Update then reports the Manhattan
 * distance from that area.
 */
using System.Text;
using VRage.Input;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRageMath;
using VRage;
using VRage.Utils;
using VRage.Game;

namespace Medieval.GUI.DebugScreens
{
    using Medieval.Entities.Components.Planet;
    using Medieval.GameSystems;
    using Sandbox.Game.World;
    using System;
    using System.Linq;
    using VRage.Game.Components;
    using VRageRender;

    [MyDebugScreen("Medieval", "Areas")]
    public class MyGuiScreenDebugAreas : MyGuiScreenDebugBase
    {
        public MyGuiScreenDebugAreas()
          : base(new Vector4?(), false)
        {
            this.RecreateControls(true);
        }

        #region Screen
        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugOwnership";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Places the first control near the top-left corner. The screen centre is the origin,
            // so minus half the size is the corner, inset by 0.02 across and 0.13 down.
            this.m_currentPosition = -this.m_size.Value / 2f + new Vector2(0.02f, 0.13f);
            this.AddShareFocusHint();
            this.Spacing = 0.01f;

            this.AddCaption("Ownership System", new Vector4?(Color.Yellow.ToVector4()), new Vector2?(), 1f);

            this.AddLabel("Debug Draw Options:", Color.White, 1f);

            this.AddCheckBox("Debug Draw Nearby Areas", () => m_debugDrawNearby, x => m_debugDrawNearby = x);
            // Update uses this value as the half-extent in metres of a box around the camera's
            // surface point, so 10 gives a 20 m cube. The exponential scale spans 0.5 to 1000.
            this.AddSlider("Nearby Area Distance", new MyGuiSliderPropertiesExponential(0.5f, 1000f, 10f, false, "{0:N0}m"), () => m_nearbyAreaCount, x => m_nearbyAreaCount = x);
            this.AddCheckBox("Debug Draw Area Contents", () => m_debugDrawContents, x => m_debugDrawContents = x);
            this.AddCheckBox("Debug Draw Visited Areas", () => m_debugDrawVisited, x => m_debugDrawVisited = x);
            this.AddCheckBox("Debug Draw Neigbours", () => m_debugDrawNeighbours, x => m_debugDrawNeighbours = x);

            // Records the area under the camera on the first planet. It also overwrites m_areas,
            // so the distance readout uses the planet this button found.
            this.AddButton("Select Area", x =>
            {
                var planet = MyPlanets.GetPlanets().FirstOrDefault();
                if (planet != null)
                {
                    m_areas = planet.Components.Get<MyPlanetAreasComponent>();
                    var localPosition = MySector.ActiveCamera.GetPosition() - planet.PositionComp.GetPosition();
                    m_selectedArea = m_areas.GetArea(localPosition);
                }
            });


            // The label is kept so Update can rewrite its text each frame once an area is
            // selected.
            m_distanceLabel = AddLabel("Distance to selected area:", Color.White);
        }
        #endregion

        private MyGuiControlLabel m_distanceLabel;

        /// <summary>
        /// -1 means nothing is selected. Update shows a distance only when this is greater than
        /// zero, so an area id of 0 also leaves the label unchanged.
        /// </summary>
        private long m_selectedArea = -1;
        private bool m_debugDrawContents;
        private float m_nearbyAreaCount = 1;

        private MyPlanet m_planet;
        private MyPlanetAreasComponent m_areas;
        private MyPlanetAreaContentsComponent m_areaContent;

        public override bool Update(bool hasFocus)
        {
            // Looks up the planet again when none is cached or the cached one has closed. Both
            // components are fetched together so they match the newly cached planet.
            if (m_planet == null || m_planet.Closed)
            {
                m_planet = MyPlanets.GetPlanets().FirstOrDefault();
                if (m_planet == null)
                    return true;

                m_areas = m_planet.Components.Get<MyPlanetAreasComponent>();
                m_areaContent = m_planet.Components.Get<MyPlanetAreaContentsComponent>();
            }

            if (m_selectedArea > 0)
            {
                var localPosition = MySector.ActiveCamera.GetPosition() - m_areas.Entity.PositionComp.GetPosition();
                var currentArea = m_areas.GetArea(localPosition);
                // The areas component computes the Manhattan distance between the two area ids,
                // and the result is written into the label.
                var distance = m_areas.CalculateManhattanDistance(m_selectedArea, currentArea);

                m_distanceLabel.SetText($"Distance to selected area: {distance}");
            }
            

            // Builds a text summary: the count of visited areas and of areas with content, then
            // one line per area with content, marked with "> " when it is the camera's area. After
            // that it highlights the camera's area and outlines its large grids.
            if (m_debugDrawContents)
            {
                StringBuilder sb = new StringBuilder();
                var contents = m_areaContent.AreasWithContents;
                var visited = m_areaContent.Visited;

                sb.AppendFormat("Currently Visited: {0}.\n", visited.Count);
                sb.AppendFormat("Areas with content: {0}.\n", contents.Count);

                var localPosition = MySector.ActiveCamera.GetPosition() - m_areas.Entity.PositionComp.GetPosition();
                var currentArea = m_areas.GetArea(localPosition);
                foreach (var content in contents)
                {
                    int face, x, y;
                    // Area ids are packed values. Unpacking gives the face and the x/y cell, which
                    // are printed in the form "f2 x5 y7".
                    MyPlanetAreasComponent.UnpackAreaId(content.AreaId, out face, out x, out y);
                    sb.AppendFormat("{3}Area f{0} x{1} y{2} : {4} grids.\n", face, x, y, content.AreaId == currentArea ? "> " : "  ", content.LargeGrids.Count);
                }

                m_areas.DebugDrawArea(currentArea, new Color(Color.Green, 0.2f));
                var result = m_areaContent.GetAreaContents(currentArea);
                // A null result skips the outline pass for the current area.
                if (result != null)
                {
                    foreach (var gridData in result.LargeGrids)
                    {
                        // The box is built from the grid's local bounds and placed by its world
                        // matrix, so rotated grids are outlined along their own axes.
                        var obb = new OrientedBoundingBoxD(gridData.Entity.PositionComp.LocalAABB, gridData.Entity.PositionComp.WorldMatrix);
                        MyRenderProxy.DebugDrawOBB(obb, Color.Orange, 0.1f, true, true, false);
                    }
                }

                // The summary text is anchored at the top-left of the screen.
                MyRenderProxy.DebugDrawText2D(Vector2.Zero, sb.ToString(), Color.White, 1f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, false, default(VRageRender.Messages.SpriteBatchMode));
            }

            if (m_debugDrawVisited)
            {
                foreach (var visited in m_areaContent.Visited)
                {
                    // Only visited areas that have a contents record are highlighted. Each of
                    // their large grids gets an outline and a line from the area centre to the
                    // centre of the grid's box.
                    var result = m_areaContent.GetAreaContents(visited);
                    if (result != null)
                    {
                        m_areas.DebugDrawArea(visited, new Color(Color.Green, 0.2f));
                        var areaCenter = m_areas.CalculateAreaCenter(visited);
                        foreach (var gridData in result.LargeGrids)
                        {
                            var obb = new OrientedBoundingBoxD(gridData.Entity.PositionComp.LocalAABB, gridData.Entity.PositionComp.WorldMatrix);
                            MyRenderProxy.DebugDrawOBB(obb, Color.Orange, 0.1f, true, true, false);
                            MyRenderProxy.DebugDrawLine3D(areaCenter, obb.Center, Color.Green, Color.Orange, true);
                        }
                    }
                }
            }


            if (m_debugDrawNearby)
            {
                var localPosition = MySector.ActiveCamera.GetPosition() - m_areas.Entity.PositionComp.GetPosition();
                // Snaps the camera point to the planet surface, so the box is centred on the
                // ground even when the camera is high above it.
                localPosition = ((MyPlanet)m_areas.Entity).GetClosestSurfacePointLocal(localPosition);

                var radius = m_nearbyAreaCount;
                // The box stays in planet-local coordinates for the cell iteration and is
                // translated to world space only for drawing.
                var worldAabb = new BoundingBoxD(localPosition - radius, localPosition + radius);
                MyRenderProxy.DebugDrawAABB(worldAabb.Translate(m_areas.Entity.PositionComp.GetPosition()), Color.Orange, 0.1f, 1f, true);

                // The helper reports cells as (x, y, face) for this box at the planet's area
                // count. Each cell is packed back into an area id, taking arguments in x, y, face
                // order, and highlighted.
                MyEnvironmentCubemapHelper.IterateSurfaceCells(worldAabb, m_areas.AreaCount, (x, y, face) =>
                {
                    var id = MyPlanetAreasComponent.PackAreaId(x, y, face);
                    m_areas.DebugDrawArea(id, new Color(Color.Green, 0.2f));
                });

            }

            if (m_debugDrawNeighbours)
            {
                var localPosition = MySector.ActiveCamera.GetPosition() - m_areas.Entity.PositionComp.GetPosition();
                var centerArea = m_areas.GetArea(localPosition);

                // Transforms are recalculated before the neighbour lookups that follow.
                MyEnvironmentCubemapHelper.RecalculateTransfroms();
                m_areas.DebugDrawArea(centerArea, new Color(Color.Green, 0.2f));
                // Four directions, 0 to 3. The centre area is drawn green and each neighbour
                // orange.
                for (int dir = 0; dir < 4; dir++)
                {
                    var neighbourArea = m_areas.GetNeighbour(centerArea, dir);
                    m_areas.DebugDrawArea(neighbourArea, new Color(Color.Orange, 0.2f));
                }
            }

            return base.Update(hasFocus);
        }

        #region ScreenUiHelpers
        /// <summary>
        /// Toggle state for the checkboxes, read by Update every frame.
        /// </summary>
        private bool m_debugDrawNearby;
        private bool m_debugDrawVisited;
        private bool m_debugDrawNeighbours;
        #endregion
    }
}
