// Stand-in for the engine's VRage.Entity.Block: a block of a grid, named by block definitions.
namespace VRage.Entity.Block
{
    public class MyBlock
    {
    }
}
