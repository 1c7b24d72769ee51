// Stand-in for the engine's VRage.Definitions.Components.Entity.CubeGrid: the grid data component definition (block size of a grid) and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Components.Entity.CubeGrid
{
    public class MyObjectBuilder_GridDataComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public float Size = 1f;
        public float Diagonal => Size * (float)System.Math.Sqrt(3);
    }

    [MyDefinitionType(typeof(MyObjectBuilder_GridDataComponentDefinition))]
    public class MyGridDataComponentDefinition : MyEntityComponentDefinition
    {
        public float Size = 1f;

        public float Diagonal => Size * (float)System.Math.Sqrt(3);

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Size = ((MyObjectBuilder_GridDataComponentDefinition)builder).Size;
        }
    }
}
