// Stand-in for the engine's VRage.ObjectBuilders.Components.Grid: the object builders of a grid's connectivity, fracturing, physics shape, rigid body and voxel support components.
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Grid
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_GridConnectivityComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_GridBlockFracturingComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_GridPhysicsShapeComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_GridRigidBodyComponent : MyObjectBuilder_EntityComponent
    {
        public bool IsStatic;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_GridVoxelSupportComponent : MyObjectBuilder_EntityComponent
    {
        public List<ulong> BlocksInVoxel = new List<ulong>();
        public bool NeedCompat;
    }
}
