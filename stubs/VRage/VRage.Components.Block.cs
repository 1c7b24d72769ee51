// Stand-in for the engine's VRage.Components.Block: the component of an entity that stands for a grid block (its grid and block).
using System;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game.Components;

namespace VRage.Components.Block
{
    public class MyBlockComponent : MyEntityComponent
    {
        public event Action<MyBlockComponent, MyGridDataComponent> Move;

        public MyGridDataComponent GridData { get; private set; }
        public MyBlock Block { get; private set; }
        public BlockId BlockId => Block?.Id ?? BlockId.Null;

        public void SetBlock(MyGridDataComponent gridData, MyBlock block)
        {
            var moved = GridData != null && GridData != gridData;
            GridData = gridData;
            Block = block;
            if (moved)
            {
                OnMove();
                Move?.Invoke(this, gridData);
            }
        }

        protected virtual void OnMove()
        {
        }
    }
}
