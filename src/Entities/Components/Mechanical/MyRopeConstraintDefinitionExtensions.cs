/*
 * Creates and moves the renderer's line-based object that draws a rope between two world points.
 * CreateRender creates it with the definition's three textures and its id string, places it once,
 * and returns the render id. That id is what later UpdateRender calls need. One UpdateRender
 * overload moves an existing object to given points, and the other moves it to the two world
 * attachment positions of a rope constraint.
 */
using Medieval.Definitions.Physics;
using Medieval.Entities.Components.Grid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Models;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Physics;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.Entities.Components.Mechanical
{
    public static class MyRopeConstraintDefinitionExtensions
    {
        /// <summary>
        /// Create rope render, it isn't dependent on entity or component
        /// </summary>
        public static uint CreateRender(this MyRopeConstraintDefinition self, Vector3D from, Vector3D to, LineObjectUvLayout layout = LineObjectUvLayout.Linear)
        {
            var id = MyRenderProxy.CreateLineBasedObject(self.ColorMetalTexture, self.NormalGlossTexture, self.AddMapsTexture, self.Id.ToString());

            MyRenderProxy.UpdateLineBasedObject(id, from, to, layout);

            return id;
        }

        public static void UpdateRender(this MyRopeConstraintDefinition self, uint renderId, Vector3D from, Vector3D to, LineObjectUvLayout layout = LineObjectUvLayout.Linear)
        {
            MyRenderProxy.UpdateLineBasedObject(renderId, from, to, layout);
        }

        public static void UpdateRender(this MyRopeConstraint self, uint ropeId, LineObjectUvLayout layout = LineObjectUvLayout.Linear)
        {
            // Each side's world position is queried against the other side, with Left as the start
            // and Right as the end, matching from and to in the other overloads.
            MyRenderProxy.UpdateLineBasedObject(ropeId, self.Left.GetAttachmentPositionWorld(self.Right), self.Right.GetAttachmentPositionWorld(self.Left), layout);
        }
    }
}
