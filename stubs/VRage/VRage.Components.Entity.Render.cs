// Stand-in for the engine's VRage.Components.Entity.Render: the plain render component of an entity.
using VRage.Components;

namespace VRage.Components.Entity.Render
{
    public class MyRenderComponent : MyRenderComponentBase
    {
    }
}
