/*
 * Block that toggles its state, exposing its world matrix and render component.
 */
using VRage.Components;
using VRageMath;

namespace Medieval.Entities.Cube;

internal interface IMySwitchableBlock
{
    Matrix WorldMatrix { get; }
    MyRenderComponentBase Render { get; }

    void SwitchState();
}
