/*
 * A transmission component that passes mechanical power along. It keeps its definition under the
 * transmission definition type and draws a debug label; the switch component builds on it.
 */
using Medieval.Definitions.MechanicalPower;
using Medieval.ObjectBuilders.Components.MechanicalPower;
using VRage.Game;
using VRage.Game.Components;
using VRage.Utils;
using VRageMath;

namespace Medieval.MechanicalPower
{
    [MyComponent(typeof(MyObjectBuilder_MechanicalTransmissionComponent))]
    public class MyMechanicalTransmissionComponent : MyMechanicalComponentBase
    {
        protected MyMechanicalTransmissionComponentDefinition Definition;

        public override string DebugName => "Mechanical Power Transmission";
        
        /// <inheritdoc />
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            
            // A definition of another type leaves Definition null, so derived classes that read it
            // must allow for null.
            Definition = definition as MyMechanicalTransmissionComponentDefinition;
        }

        /// <inheritdoc />
        public override void DebugDraw()
        {
            base.DebugDraw();
            
            if (Entity == null)
                return;
            
            // Draws a label starting with T that shows the rotation. It uses the group's node
            // color, or DodgerBlue when the component has no group.
            VRageRender.MyRenderProxy.DebugDrawText3D(
                Entity.WorldMatrix.Translation,
                $"T (R:{Rotation})",
                Group != null ? Group.NodeColor : Color.DodgerBlue, 0.5f);
        }
    }
}
