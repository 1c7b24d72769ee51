// Stand-in for the engine's VRage.Components.Entity.CubeGrid: the grid data component, named by block definitions.
namespace VRage.Components.Entity.CubeGrid
{
    public class MyGridDataComponent
    {
    }
}
