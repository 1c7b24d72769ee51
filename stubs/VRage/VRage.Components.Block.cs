// Stand-in for the engine's VRage.Components.Block: the component of an entity that stands for a grid block (its grid and block).
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game.Components;

namespace VRage.Components.Block
{
    public class MyBlockComponent : MyEntityComponent
    {
        public MyGridDataComponent GridData { get; set; }
        public MyBlock Block { get; set; }
    }
}
