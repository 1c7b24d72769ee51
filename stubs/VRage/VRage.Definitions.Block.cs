// Stand-in for the engine's VRage.Definitions.Block: the block definition (model, grid data, size box in cells from its first cell's corner; its fallback shape that box in metres of its grid's cells) and block side names.
using System.Collections.Generic;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Block;
using VRageMath;

namespace VRage.Definitions.Block
{
    public enum BlockSideEnum
    {
        Right,
        Top,
        Front,
        Left,
        Bottom,
        Back,
    }

    [MyDefinitionType(typeof(MyObjectBuilder_BlockDefinition))]
    public class MyBlockDefinition : MyPhysicalModelDefinition
    {
        public MyDefinitionId GridDataDefinitionId;
        public BoundingBox BoundingBox;
        public Vector3I Size = Vector3I.One;

        public Havok.HkShape GetFallbackShape() => new Havok.HkBoxShape(BoundingBox.HalfExtents * MyDefinitionManager.Get<VRage.Definitions.Components.Entity.CubeGrid.MyGridDataComponentDefinition>(GridDataDefinitionId).Size);
        public bool Visible = true;
        public List<Vector3I> Positions = new List<Vector3I> { Vector3I.Zero };
        public float Mass;
        public bool CheckNeighbouringEdges;
        public bool DamagesVoxels;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_BlockDefinition)builder;
            Model = ob.Model;
            GridDataDefinitionId = ob.GridDataDefinitionId;
            BoundingBox = new BoundingBox(Vector3.Zero, Size);
        }

        public virtual IEnumerable<string> AllLinkedModels
        {
            get
            {
                if (Model != null)
                    yield return Model;
            }
        }

        public virtual void DebugDraw(MyGridDataComponent gridData, MyBlock block)
        {
        }
    }
}
