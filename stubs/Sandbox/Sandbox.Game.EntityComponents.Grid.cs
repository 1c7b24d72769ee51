// Stand-in for the engine's Sandbox.Game.EntityComponents.Grid: a grid's rigid body and voxel support components (plain: they keep their state, simulate nothing).
using System;
using VRage.Components.Physics;
using VRage.Game.Components;

namespace Sandbox.Game.EntityComponents.Grid
{
    public class MyGridRigidBodyComponent : MyPhysicsComponentBase
    {
    }

    public class MyGridVoxelSupportComponent : MyEntityComponent
    {
    }
}
